/*
 * Connects the Facebook SDK login to the game server's account records, keeping its progress in
 * PlayerPrefs so it survives restarts. Init starts the SDK, and on the first completed init of an
 * install it reports app activation. Update has to be called repeatedly: once the SDK is logged in
 * while the saved state is LoggedOut, it queues a single fb_login request with the access token,
 * and LoginCallBack handles the server's answer. Login and its callback record the requested
 * permission names, which HasPermission later reads.
 */
using Priralin;
using System;
using UnityEngine;

public static class FBManager
{
	private enum FBManagerState
	{
		LoggedOut,
		WaitingServerValidation,
		ServerValidationPassed
	}

	private const string requestedPermissionsPrefs = "fbRequestedPermissions";

	private static string requestedPermissions;

	static FBManager()
	{
	}

	public static void Init()
	{
		FB.Init(OnFBInitComplete, OnFBHideUnity, null);
	}

	private static void OnFBInitComplete()
	{
		Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
		// The saved flag keeps ActivateApp to the first init after install rather than every
		// launch.
		if (PlayerPrefs.GetInt("FBActivatedApp", 0) == 0)
		{
			FB.ActivateApp();
			PlayerPrefs.SetInt("FBActivatedApp", 1);
		}
	}

	private static void OnFBHideUnity(bool isGameShown)
	{
		Debug.Log("Is game showing? " + isGameShown);
	}

	public static void Update()
	{
		// Moving the state to WaitingServerValidation right after queueing stops this branch from
		// sending the request again on later calls.
		if (PlayerPrefs.GetInt("FBManagerState", (int)FBManagerState.LoggedOut) == (int)FBManagerState.LoggedOut && FB.IsLoggedIn && FB.AccessToken != null && FB.AccessToken.Length > 0)
		{
			DEServerRequest loginRequest = new DEServerRequest();
			loginRequest.SetString("action", "fb_login");
			loginRequest.SetString("access_token", FB.AccessToken);
			loginRequest.SetResponseCallback(LoginCallBack);
			Game.serverConnection.Enqueue(loginRequest);
			PlayerPrefs.SetInt("FBManagerState", (int)FBManagerState.WaitingServerValidation);
		}
		// Any SDK logout resets the state, so the next login is validated again.
		if (!FB.IsLoggedIn)
		{
			PlayerPrefs.SetInt("FBManagerState", (int)FBManagerState.LoggedOut);
		}
	}

	private static void LoginCallBack(DEObjectData data)
	{
		DEDebug.Log("Received data from server:" + data);
		// Taken when the server returns a player key for a game state other than the saved home
		// town. Yes adopts that town and reboots; No offers to reassign the Facebook id to this
		// game state instead.
		if (data.GetInt("gameStateId") != PlayerPrefs.GetInt("HomeTownID") && data.GetString("playerKey") != null)
		{
			PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("facebook_login"), UIText.Get("facebook_login_warning"), delegate
			{
				PlayerPrefs.SetInt("HomeTownID", data.GetInt("gameStateId"));
				PlayerPrefs.SetString("playerKey", data.GetString("playerKey"));
				GameScreen_Boot.GoTo();
			}, 60, 60, "yes", "no", delegate
			{
				PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("facebook_login"), UIText.Get("facebook_login_overwrite"), delegate
				{
					string fbId = data.GetString("fbId");
					DEServerRequest reassignRequest = new DEServerRequest();
					reassignRequest.SetString("action", "fb_reassign");
					reassignRequest.SetString("fbId", fbId);
					reassignRequest.SetResponseCallback(delegate(DEObjectData responseData)
					{
						// On failure both buttons log out, which resets the state so a later login
						// retries fb_login.
						if (responseData.GetString("status") == "OK")
						{
							DEDebug.Log("Reassigned facebook ID to this GameStateId success");
						}
						else
						{
							DEDebug.Log("Reassigned facebook ID to this GameStateId failed");
							PopupWindows.DisplayConfirmPopUp(UIText.Get("error"), UIText.Get("facebook_login_overwrite_error"), delegate
							{
								FB.Logout();
							}, 60, 60, "okay_exclamation", delegate
							{
								FB.Logout();
							}, true, true, null);
						}
					});
					Game.serverConnection.Enqueue(reassignRequest);
				}, 60, 60, "yes", "cancel", delegate
				{
					FB.Logout();
				}, true, true, null);
			}, true, true, null);
		}
		else if (data.GetString("playerKey") != PlayerPrefs.GetString("playerKey"))
		{
			// Reached when the game state matches or no key came back, yet the key differs from
			// the saved one; nothing is changed.
			DEDebug.LogError("Player keys don't match. How?");
		}
	}

	public static void Logout()
	{
		FB.Logout();
		PlayerPrefs.SetString("fbRequestedPermissions", null);
	}

	public static void Login(string permissions)
	{
		if (permissions == null)
		{
			DEDebug.LogError("permissions is null");
		}
		else
		{
			// Kept for FBLoginCallback, which records it only on a successful login and then
			// clears it.
			requestedPermissions = permissions;
			FB.Login(permissions, FBLoginCallback);
		}
	}

	private static void FBLoginCallback(FBResult result)
	{
		DEDebug.Log(result.Text);
		string message = null;
		if (result.Error != null)
		{
			message = "Error Response:\n" + result.Error;
		}
		else if (!FB.IsLoggedIn)
		{
			message = "Login cancelled by Player";
		}
		else
		{
			AddPermissions(requestedPermissions);
			requestedPermissions = null;
			message = "Login was successful!";
		}
		DEDebug.Log(message);
	}

	private static void AddPermissions(string p)
	{
		if (p != null && p.Length > 0)
		{
			// Example: "email, user_friends" is split and trimmed, and each missing name is
			// appended with a leading comma, giving ",email,user_friends" from an empty value;
			// empty entries are skipped.
			string[] permissions = p.Split(',');
			for (int i = 0; i < permissions.Length; i++)
			{
				string permission = permissions[i].Trim();
				if (permission.Length > 0 && !PlayerPrefs.GetString("fbRequestedPermissions").Contains(permission))
				{
					PlayerPrefs.SetString("fbRequestedPermissions", PlayerPrefs.GetString("fbRequestedPermissions") + "," + permission);
					DEDebug.Log("requestedPermissionsPrefs is now " + PlayerPrefs.GetString("fbRequestedPermissions"));
				}
			}
		}
	}

	public static bool HasPermission(string permission)
	{
		// Checks the recorded request list with a substring match, not the grants reported by the
		// SDK.
		return PlayerPrefs.GetString("fbRequestedPermissions", string.Empty).Contains(permission);
	}
}
