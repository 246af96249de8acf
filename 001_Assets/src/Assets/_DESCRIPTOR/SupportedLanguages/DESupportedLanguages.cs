/*
 * Defines a fixed list of eight languages, built once in the static constructor. Each entry pairs
 * a language id with the UI text key for its display name. Callers move between an entry's
 * position and its text key with GetLanguageIndex and GetByIndex.
 */
using System.Collections.Generic;

public static class DESupportedLanguages
{
	public struct Language
	{
		private string _languageId;
		private string _niceNameId;
		
		public Language(string name, string niceNameId)
		{
			_languageId = name;
			_niceNameId = niceNameId;
		}
		
		public string languageId
		{
			get { return _languageId; }
		}
		
		public string niceNameId
		{
			get { return _niceNameId; }
		}
	}
	
	static List<Language> supportedLanguages;
	
	static DESupportedLanguages()
	{
		supportedLanguages = new List<Language>();
		
		supportedLanguages.Add(new Language("English", "language_english"));
		supportedLanguages.Add(new Language("French", "language_french"));
		supportedLanguages.Add(new Language("Italian", "language_italian"));
		supportedLanguages.Add(new Language("German", "language_german"));
		supportedLanguages.Add(new Language("Polish", "language_polish"));
		supportedLanguages.Add(new Language("Portuguese", "language_portuguese"));
		supportedLanguages.Add(new Language("Spanish", "language_spanish"));
		supportedLanguages.Add(new Language("Russian", "language_russian"));
	}

	/// <summary>
	/// Returns the position of the first entry whose text key matches, or -1 if there is none.
	/// </summary>
	public static int GetLanguageIndex(string niceNameId)
	{
		int result = -1;

		for (int i = 0; i < supportedLanguages.Count; i++)
		{
			if (supportedLanguages[i].niceNameId == niceNameId)
			{
				result = i;
				break;
			}
		}

		return result;
	}

	public static Language GetByIndex(int index)
	{
		// An index outside 0 to count-1 makes the List indexer throw.
		return supportedLanguages[index];
	}

	public static int count
	{
		get
		{
			return supportedLanguages.Count;
		}
	}
}
