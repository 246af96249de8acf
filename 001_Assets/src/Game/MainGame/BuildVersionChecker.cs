/*
 * Checks, in development builds only, whether a newer build has been published. Init reads
 * platform-specific URLs from the config contents and starts a web request. Update must then be
 * called repeatedly until that request finishes. When the fetched build number differs from the
 * local one, a confirm popup offers to open the latest build's URL. The request is cleared after
 * one result, so each Init yields at most one check.
 */
using UnityEngine;

public static class BuildVersionChecker
{
    static WWW www;
    static string latestBuildURL;
    /// <summary>
    /// Created on the first mismatch and reused afterwards; it reads latestBuildURL at click time,
    /// not when it is created.
    /// </summary>
    static UIButtonClickHandler_Delegate.OnClickHandlerDelegate onConfirmPatientToUpdate;

	static BuildVersionChecker()
	{
	}
	
	public static void Init(Priralin.ConfigFileContents contents)
	{
        // in dev we'd like to verify that we're using the latest build version (when possible):
        if (!Game.releaseBuild && Priralin.BuildInfo.localVersion > 0)
        {
            string url = null;
            // Any platform other than Android uses the iOS config keys.
            if (Application.platform == RuntimePlatform.Android)
            {
                url = contents.GetString("buildinfo_url_android", null);
                latestBuildURL = contents.GetString("buildinfo_latest_build_android", null);
            }
            else
            {
                url = contents.GetString("buildinfo_url_ios", null);
                latestBuildURL = contents.GetString("buildinfo_latest_build_ios", null);
            }
            // With no URL configured, www stays null and Update does nothing.
            if (url != null && url.Length > 0)
            {
                www = new WWW(url);
            }
        }
    }
	
	public static void Update()
	{
        if (www != null && www.isDone)
        {
            // compare build on web to our latest build:
            if (www.error != null)
            {
                DEDebug.LogError("Unable to retrieve contents from URL: " + www.url + " error=" + www.error);
            }
            else if (www.error == null && www.text != null && www.text.Contains("="))
            {
                // Takes the text between the first '=' and the next ';', so "build=1234;" gives
                // "1234".
                string webBuildText = www.text.Split('=')[1].Split(';')[0];
                int webBuildVersion;
                if (int.TryParse(webBuildText, out webBuildVersion))
                {
                    // if they differ, show the update button to jump to the new build:
                    if (Priralin.BuildInfo.localVersion > 0 && webBuildVersion != Priralin.BuildInfo.localVersion)
                    {
                        string title = "Good news!";
                        string message = "You are running development build R" + Priralin.BuildInfo.localVersion + " while the latest available version is R" + webBuildVersion + ". Let's update to the latest version!";
                        if (onConfirmPatientToUpdate == null)
                        {
                            onConfirmPatientToUpdate = delegate ()
                                {
                                    Application.OpenURL(latestBuildURL);
                                };
                        }

                        PopupWindows.DisplayConfirmPopUp(title, message, onConfirmPatientToUpdate, 60, 60, "okay_exclamation");
                    }
                    else
                    {
                        Debug.Log("Build is up to date!");
                    }
                }
            }
            // Cleared after an error, a parse failure or a result alike, so the check does not
            // repeat until Init runs again.
            www = null;
        }
	}
}
