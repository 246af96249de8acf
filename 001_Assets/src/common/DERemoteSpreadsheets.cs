using System;
using System.Linq;
using System.Text;
using UnityEngine;

public static class DERemoteSpreadsheets
{
	private static bool wasInitCalled = false;
	
	private static AssetBundle assetBundle;
	
	private static WWW www;
	private static bool shouldIncrementVersion = false;
	private static string currentCRC;

	public static bool initialisationError = false;
	
	public static void Reset()
	{
		wasInitCalled = false;

		www = null;
		hackWWW = null;		

		shouldIncrementVersion = false;
		currentCRC = null;

		initialisationError = false;
		
		if(assetBundle != null)
		{
			assetBundle.Unload(true);
		}
		assetBundle = null;
	}

	private static string lastDownloadedSpreadsheetCRC
	{
		get{ return PlayerPrefs.GetString("lastDownloadedSpreadsheetCRC", "0"); }
		set{ PlayerPrefs.SetString("lastDownloadedSpreadsheetCRC", value); }
	}

	private static int currentVersion
	{
		get{ return PlayerPrefs.GetInt("spreadsheetVersion", 0); }
		set{ PlayerPrefs.SetInt("spreadsheetVersion", value); }
	}

	public static void Init(DEObjectData response)
	{
		wasInitCalled = true;

		initialisationError = false;

#if UNITY_IPHONE
		string spreadsheetUrlKey = "spreadsheet_ios";
		string spreadsheetCRCKey = "spreadsheet_crc_ios";
#else
		string spreadsheetUrlKey = "spreadsheet_android";
		string spreadsheetCRCKey = "spreadsheet_crc_android";
#endif

		currentCRC = response.GetString(spreadsheetCRCKey);

		if(lastDownloadedSpreadsheetCRC != currentCRC)
		{
			shouldIncrementVersion = true;
			DEDebug.Log("shouldIncrementVersion = true;");
		}

		uint crc;
		if(UInt32.TryParse(currentCRC, out crc))
		{
			int targetVersion = currentVersion + (shouldIncrementVersion ? 1 : 0);
			string url = response.GetString(spreadsheetUrlKey) + "?targetVersion=" + targetVersion;
			DEDebug.Log("Downloading spreadsheet: "+url);
			www = WWW.LoadFromCacheOrDownload(url, targetVersion, crc);
			hackWWW = www;
		}
		else
		{
			DEDebug.LogError("Unable to parse CRC: "+currentCRC);
			initialisationError = true;
		}
	}

	private static WWW hackWWW;
	
	public static bool UpdateInitialise()
	{
		if(www != null)
		{
			if(www.error != null)
			{
				DEDebug.LogError("Error downloading remote spreadsheet: "+www.url + "\nLocal / current version will be used! Error: "+www.error);

				www = null;

				initialisationError = true;

				return false;
			}
			else if(www.isDone)
			{
				if(www.assetBundle == null)
				{
					DEDebug.LogError("Unable to download asset bundle!");

					initialisationError = true;
				}
				else
				{
					assetBundle = www.assetBundle;

					if(shouldIncrementVersion)
					{
						currentVersion++;
						lastDownloadedSpreadsheetCRC = currentCRC;
						DEDebug.LogWarning("Updated spreadsheets to version: "+currentCRC);
					}
				}

				www = null;

				return false;
			}
			else
			{
				return false;
			}
		}

		return wasInitCalled && initialisationError == false;
	}

	public static string GetStatusText()
	{
		return hackWWW == null? "" : "wasInitCalled=" + wasInitCalled + " initialisationError=" + initialisationError + " www.isDone=" + hackWWW.isDone + " www.error=" + hackWWW.error;
	}

	public static string LoadStringFromResource(string resourceName)
	{
		if(resourceName != null && resourceName.Contains("Spreadsheets"))
		{
			return null;
		}
		
		TextAsset asset = null;
		
		if(PlayerPrefs.GetInt("UseRemoteSpreadsheets", 1) == 1)
		{
			if(assetBundle != null)
			{
				asset = assetBundle.Load(resourceName) as TextAsset;
			}
		}
		
		if(asset == null)
		{
			DEDebug.LogWarning("Remote spreadsheet not found: "+resourceName + " - attempting to load local version instead");
			asset = Resources.Load("Spreadsheets/"+resourceName) as TextAsset;
		}

		if(asset != null)
		{
			return asset.text;
		}

		return null;
	}
}
