/*
 * Starts social platform sign-in at launch and gives callers a time-bounded way to wait for it.
 * Init picks a platform only when Game.isAmazonStoreVersion is set. It then authenticates the
 * local user with a callback that records the result in Game.authenticatedWithSocialPlatform, and
 * notes the start time that IsAuthenticationComplete uses.
 */
using System;
using UnityEngine;

public class DESocialPlatform
{
	private static bool gameCenterAuthenticationComplete;
	private static System.DateTime authenticationStartTime;

	public static void Init()
	{
		bool authenticated = false;

		// Use device specific login where applicable

        if (Game.isAmazonStoreVersion)
		{
			UnityEngine.Social.Active = GameCircleSocial.Instance;
			
			authenticated = true;
		}

        if (authenticated)
        {
            UnityEngine.SocialPlatforms.ILocalUser user = UnityEngine.Social.localUser;
            user.Authenticate((bool success) => {
                DEDebug.Log("Social Platform Authenticate = " + success);

                Game.authenticatedWithSocialPlatform = success;

                gameCenterAuthenticationComplete = true;
            });
        }

        // Set on every Init, including when no platform was selected.
        authenticationStartTime = System.DateTime.Now;
	}

	public static bool IsAuthenticationComplete()
	{
        gameCenterAuthenticationComplete = true;

		// Reports completion once more than four seconds have passed since Init.
		if(System.DateTime.Now.Subtract(authenticationStartTime).TotalSeconds > 4)
		{
			return true;
		}

		return gameCenterAuthenticationComplete;
	}
}
