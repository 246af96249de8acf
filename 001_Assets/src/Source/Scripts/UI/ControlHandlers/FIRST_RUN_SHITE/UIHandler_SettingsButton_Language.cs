public class UIHandler_SettingsButton_Language : UIHandler_SettingsButton
{
	public override void OnClick_Impl()
	{
		DELanguageSetting.CycleLanguages();
	}

	public override bool Update()
	{
		base.Update();
		label.text = DELanguageSetting.CurrentLanguageNiceName();
		return true;
	}
}
