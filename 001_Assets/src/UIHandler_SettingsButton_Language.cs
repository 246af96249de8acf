public class UIHandler_SettingsButton_Language : UIHandler_SettingsButton
{
	public override void OnClick_Impl()
	{
		DELanguageSetting.CycleLanguages();
		// the popup's texts are read as it is made: make it again in the new language
		PopupWindows.CloseAllPopUpWindows();
		PopupWindows.DisplaySettingsPopUp();
	}

	public override bool Update()
	{
		// The base result is ignored; this handler always returns true.
		base.Update();
		label.text = DELanguageSetting.CurrentLanguageNiceName();
		return true;
	}
}
