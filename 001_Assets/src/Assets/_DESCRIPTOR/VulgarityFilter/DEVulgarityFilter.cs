/// <summary>
/// Loads a newline-separated word list from the "Text_Vulgarities" resource on first use,
/// lowercases each entry, and prebuilds asterisk masks for every length up to the longest entry.
/// HasVulgarity reports whether any entry appears as a substring, ignoring case. Filter overwrites
/// each occurrence with asterisks of the same length. If loading fails, the list stays null, both
/// methods treat it as empty, and the next access retries Load.
/// </summary>
public static class DEVulgarityFilter
{
	static string[] _vulgarityList;
	static string[] _replacers;

	static string[] vulgarityList
	{
		get
		{
			if (_vulgarityList == null)
			{
				Load();
			}
			return _vulgarityList;
		}
	}

	public static void Load()
	{
		if (_vulgarityList != null) return;
		if (Priralin.Spreadsheet.loadStringFromResource == null)
		{
			DEDebug.LogError("Spreadsheet.loadStringFromResource is null");
			return;
		}

		string s = Priralin.Spreadsheet.loadStringFromResource("Text_Vulgarities");
		if (s == null)
		{
			DEDebug.LogError("Unable to load vulgarity filter entries");
			return;
		}

		// Splits both ways and keeps whichever gives more pieces. For "a\r\nb" both give two
		// pieces, so the "\r\n" split wins and no stray "\r" is left.
		var winParser = new System.Collections.Generic.List<string>(s.Split(new[] { "\r\n" }, System.StringSplitOptions.RemoveEmptyEntries));
		var unixParser = new System.Collections.Generic.List<string>(s.Split(new[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries));

		var splitedString = unixParser.Count > winParser.Count ? unixParser : winParser;

		if (splitedString.Count <= 0)
		{
			DEDebug.LogError("Vulgarity filter doesn't contain any entries");
			return;
		}

		_vulgarityList = splitedString.ToArray();

		int maxLength = 0;
		for (int i = 0; i < _vulgarityList.Length; i++)
		{
			maxLength = DE.Max(_vulgarityList[i].Length, maxLength);
			_vulgarityList[i] = _vulgarityList[i].ToLower();
		}

		// _replacers[n] holds n asterisks. For example, a longest entry of 4 gives "", "*", up to
		// "****", indexed by entry length in Filter.
		_replacers = new string[maxLength + 1];

		for (int i = 0; i <= maxLength; i++)
		{
			string str = "";
			for (int j = 0; j < i; j++)
			{
				str += "*";
			}
			_replacers[i] = str;
		}

		DEDebug.Log("Vulgarity filter loaded with " + _vulgarityList.Length + " nastities");
	}

	public static bool HasVulgarity(string s)
	{
		s = s.ToLower();

		string[] vulgarityList = DEVulgarityFilter.vulgarityList;
		for (int i = 0; vulgarityList != null && i < vulgarityList.Length; i++)
		{
			if (s.Contains(vulgarityList[i]))
			{
				return true;
			}
		}

		return false;
	}

	public static string Filter(string s)
	{
		string lowerS = s.ToLower();

		string[] vulgarityList = DEVulgarityFilter.vulgarityList;
		for (int i = 0; vulgarityList != null && i < vulgarityList.Length; i++)
		{
			// Each pass masks only the first match and then rescans. Asterisks never recreate the
			// match, so the loop ends.
			while (lowerS.Contains(vulgarityList[i]))
			{
				int index = lowerS.IndexOf(vulgarityList[i]);
				if (index < 0)
				{
					DEDebug.LogError("DEVulgarityFilter - couln't locate " + vulgarityList[i] + " in string");
					break;
				}

				string before = s.Substring(0, index);
				string mask = _replacers[vulgarityList[i].Length];
				string after = s.Substring(index + vulgarityList[i].Length);

				s = before + mask + after;
				// Applying the same edit to the lowercase copy keeps its indices aligned with s.
				// For example, "BadX" with entry "bad" becomes "***X".
				lowerS = lowerS.Substring(0, index) + mask + lowerS.Substring(index + vulgarityList[i].Length);

				if (lowerS.Length != s.Length)
				{
					DEDebug.LogError("DEVulgarityFilter - strings don't have the same length!");
				}
			}
		}

		return s;
	}
}
