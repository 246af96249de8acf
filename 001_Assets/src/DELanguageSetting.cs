/*
 * Stores the game language as an index into DESupportedLanguages under one PlayerPrefs key.
 * InitDefaultLanguage writes that index once, from the device's system language, when no value is
 * stored yet. The two readers turn the stored index back into a display name or a language id, and
 * use entry 0 when the index is past the end of the list. CycleLanguages steps the stored index
 * forward and wraps around.
 */
using UnityEngine;

using Priralin;

public static class DELanguageSetting
{
	private const string prefsKey = "game_current_language";
	
	private static void SetLanguageById(string niceNameId)
	{
		// A result of -1 means the id is not in the supported list; the stored index is then left
		// as it was.
		int languageIndex = DESupportedLanguages.GetLanguageIndex(niceNameId);
		if(languageIndex != -1){
			PlayerPrefs.SetInt(prefsKey, languageIndex);
			DEDebug.Log("Game language set to "+niceNameId);
		}else{
			DEDebug.LogError("Invalid language niceNameId");
		}
	}
	
	public static void InitDefaultLanguage()
	{
		// This only runs when nothing is stored yet, so a language the player picked later is not
		// overwritten on the next start.
		if(!PlayerPrefs.HasKey(prefsKey)){
			switch (Application.systemLanguage)
			{
				case SystemLanguage.Portuguese:
					SetLanguageById("language_portuguese");
					break;
				case SystemLanguage.Spanish:
					SetLanguageById("language_spanish");
					break;
				case SystemLanguage.German:
					SetLanguageById("language_german");
					break;
				case SystemLanguage.French:
					SetLanguageById("language_french");
					break;
				default:
					SetLanguageById("language_english");
					break;
			}
		}
	}
	
	public static string CurrentLanguageNiceName()
	{
		// With no stored key this reads 0, the first supported language.
		int index = PlayerPrefs.GetInt(prefsKey, 0);
		if(index < DESupportedLanguages.count){
			var language = DESupportedLanguages.GetByIndex(index);
			return UIText.Get(language.niceNameId);
		}else{
			DEDebug.LogError("Invalid language index.");
			return DESupportedLanguages.GetByIndex(0).languageId;
		}
	}
	
	public static string CurrentLanguageId()
	{
		int index = PlayerPrefs.GetInt(prefsKey, 0);
		if(index < DESupportedLanguages.count){
			var language = DESupportedLanguages.GetByIndex(index);
			return language.languageId;
		}else{
			DEDebug.LogError("Invalid language index.");
			return DESupportedLanguages.GetByIndex(0).languageId;
		}
	}
	
	public static void CycleLanguages()
	{
		int index = PlayerPrefs.GetInt(prefsKey, 0);
		// Wraps around at the end of the list, e.g. with 5 languages index 4 becomes 0.
		index = (index + 1) % DESupportedLanguages.count;
		PlayerPrefs.SetInt(prefsKey, index);
	}
}
