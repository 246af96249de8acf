/*
 * Toggles login through FBManager on click based on FB.IsLoggedIn, and every Update recolors the
 * button (blue logged in, red logged out) with the matching localized label.
 */
using UnityEngine;

public class UIHandler_SettingsButton_FacebookLogin : UIHandler_SettingsButton
{
	/// <summary>
	/// Both labels are looked up once per instance, so Update only swaps between the two strings.
	/// </summary>
	private string loggedIn = Priralin.UIText.Get("logged_in");
	private string loggedOut = Priralin.UIText.Get("logged_out");

	public override void OnClick_Impl()
	{
		if (FB.IsLoggedIn)
		{
			FBManager.Logout();
		}
		else
		{
			FBManager.Login("email");
		}
	}

	public override bool Update()
	{
		base.Update();

		if (FB.IsLoggedIn)
		{
			SetButtonColor(Color.blue);
			label.text = loggedIn;
		}
		else
		{
			SetButtonColor(Color.red);
			label.text = loggedOut;
		}

		return true;
	}
}
