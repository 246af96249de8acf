using UnityEngine;

// Opens the mail client with a message to support
public class UIButtonClickHandler_EmailSupport : UIButtonClickHandler
{
	public override void OnClick_Impl()
	{
		SendEmail("support@studio.example", "Crime Coast Support (" + PlayerPrefs.GetString("playerName") + ", " + PlayerPrefs.GetInt("HomeTownID") + ")", string.Empty);
	}

	public static void SendEmail(string to, string subject, string body)
	{
		Application.OpenURL("mailto:" + to + "?subject=" + System.Uri.EscapeDataString(subject) + "&body=" + System.Uri.EscapeDataString(body));
	}
}
