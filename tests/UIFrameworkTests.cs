using Priralin;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class UIFrameworkTests {
	/// <summary>
	/// The button state is set before the engine steps, so this frame's UI update reads it.
	/// </summary>
	static void Frame(UI ui, bool down) {
		Input.SetMouseButton(0, down);
		EngineLoop.Step(1f / 30f);
		ui.Update();
	}

	[Fact]
	public void ATapOnAButtonRunsItsClickHandlerOnceAndAPopupKeepsItFromTheScreenBehind() {
		Screen.width = 1000;
		Screen.height = 500;
		UI ui = new UI();
		UIControl_Container screen = UISystem.CreateControlFromXML<UIControl_Container>(
			"<control id='screen' type='Container'><control id='ok' type='Button' width='100' height='50' offset='200,100'>" +
			"<control id='caption' type='Label' text='OK' /></control></control>");
		ui.Add(screen);
		UIControl_Button ok = screen.FindControl<UIControl_Button>("ok", true);
		Assert.Equal(new Rect(200, 100, 100, 50), ok.ComputeScreenRect());
		Assert.Equal("OK", ok.FindControl<UIControl_Label>("caption", true).text);

		int clicks = 0;
		ok.AddHandler(new UIButtonClickHandler_Delegate(delegate { clicks++; }));
		// Mouse y counts up from the bottom. 500 - 125 = 375, which is y 125 in the rect 100..150,
		// and x 250 lies in 200..300.
		Input.mousePosition = new Vector3(250, 500 - 125, 0);
		Frame(ui, true);
		Frame(ui, false);
		// This extra frame with the button up shows the click is counted once and not repeated.
		Frame(ui, false);
		Assert.Equal(1, clicks);

		// With priority 10, the popup takes input ahead of the screen, so the same point must not
		// reach ok.
		UIControl_Container popup = UISystem.CreateControlFromXML<UIControl_Container>(
			"<control id='popup' type='Container' interactionPriority='10'><control id='close' type='Button' width='50' height='50' /></control>");
		ui.Add(popup);
		// This frame starts with the button up, so the press begins after the popup is added.
		Frame(ui, false);
		Frame(ui, true);
		Frame(ui, false);
		Assert.Equal(1, clicks);
	}
}
