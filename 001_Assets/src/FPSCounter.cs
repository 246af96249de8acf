/*
 * Computes frames per second from the realtime clock in a static Update that is called once per
 * frame. It also draws the value as a debug label. While the town screen is shown, it logs an FPS
 * analytics event every 120 seconds. A persisted flag toggled from a debug menu records whether
 * the counter is on.
 */
using UnityEngine; 
using Priralin; 

public class FPSCounter 
{ 
	const float analyticsSendInterval = 120f;
	const float interval = 1.0f;
	static int frameCount = 0;
	static float nextUpdate = 0;
	static float currentFPS = 0;
	static float analyticsNextSendTime = analyticsSendInterval;
	
	public static float fps { get { return currentFPS; } }

	public static void DrawFPS () 
	{
		Matrix4x4 originalGUIMatrix = GUI.matrix;
		Color originalGUIColor = GUI.contentColor;
		// The label is drawn at 2x scale in yellow. The GUI matrix and color are restored
		// afterwards so later GUI calls are unaffected.
		GUI.matrix = Matrix4x4.Scale(Vector3.one*2f);
		GUI.contentColor = Color.yellow;
		DebugGUI.Label(new Rect(10, 10, 100, 30), "" + currentFPS);
		GUI.matrix = originalGUIMatrix;
		GUI.contentColor = originalGUIColor;
	}
	
	public static void Update()
	{
		++frameCount;
		float time = Time.realtimeSinceStartup;
		
		if (time > nextUpdate) 
		{
			// nextUpdate was set to the previous window's start plus 1 s, so this gives the real
			// time since that start. E.g. start 10.0, now 11.05 and 60 frames gives 60/1.05 ≈ 57.1
			// fps.
			float timePassed = time - nextUpdate + interval;
			currentFPS = frameCount / timePassed;	
			nextUpdate = time + interval;
			frameCount = 0;
		}
		
		if( Game.currentScreen is GameScreen_Town && time > analyticsNextSendTime ){
			Analytics.LogFPSScore("performance", Game.currentScreenId.ToString());
			analyticsNextSendTime = time + analyticsSendInterval;
		}
	}
	
	public static void DebugMenuOption(out string buttonText, bool pressed, ref string text)
	{
		int fpsFlag = PersistentData.GetInt("Priralin.FPSCounter", 0);
	
		if(pressed)
		{
			// Flips 0 and 1 and saves the result, so the button text below already shows the new
			// state.
			fpsFlag = (fpsFlag == 0) ? 1 : 0;
			PersistentData.SetInt("Priralin.FPSCounter", fpsFlag);
		}
	
		if(fpsFlag == 1)
			buttonText = "FPS ON";
		else
			buttonText = "FPS OFF";
	}
}
