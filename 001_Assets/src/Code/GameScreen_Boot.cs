using Priralin;
using UnityEngine;

public class GameScreen_Boot : GameScreen {
	private int updateCounter = 0;
	private DEBootProcess bootProcess;

	// standard game-state setters (static variables, to allow always on access where setting)
	public static void GoTo()
	{
		Game.ActivateScreen(GameScreenId.Boot);
	}

	public override void OnActivate()
	{
		bootProcess = null;
		updateCounter = 0;
		DEMessageClient.Reset();
		DEChatClientManager.Reset();

		if (Game.uiDrawCall.FindControl<UIControl_Container>("splashScreen") == null) {
			Game.uiDrawCall.Add(UISystem.CreateControl("splashScreen"));
		}

		GameScreen_CityPlannerSelector.ResetLayouts();
	}

	public override void Update()
	{
		base.Update();

		updateCounter++;

		// wait for 2 frames before continuing - allows animation updates to init
		if (bootProcess == null && updateCounter > 2) {
			bootProcess = new DEBootProcess(Game.serverConnection);
			bootProcess.Start();
		}

		if (bootProcess != null && bootProcess.isBootComplete) {
			Analytics.StartSession();
			if (bootProcess.isPlayersFirstSession) {
				Analytics.TrackNewUser();
				// Get it so when we start streaming new users into first session, boot, we see the intro
				GameScreen_Town_Battle_Attack_Intro.StartIntro();
			} else {
				GameScreen_Town_Home.GoTo();
			}
		}
	}

	public float PercentageComplete(out string percentageString)
	{
		percentageString = string.Empty;
		if (bootProcess == null)
			return 0f;
		return bootProcess.PercentageComplete(out percentageString);
	}
}
