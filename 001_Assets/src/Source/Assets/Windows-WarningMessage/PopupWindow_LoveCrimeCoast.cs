/*
 * Opens the rate_us contents in an 80 by 80 popup, adds it to the UI draw list, and sets the
 * caller's callback as onCloseDelegate on the window's UIHandler_PopUpCloser.
 */
using UnityEngine;
using Priralin;

public class PopupWindow_LoveCrimeCoast
{
	public PopupWindow_LoveCrimeCoast()
	{
	}

	public static UIControl_Container Display(UIButtonClickHandler_Delegate.OnClickHandlerDelegate onWindowClosed)
	{
		UIControl_Container contents = UISystem.CreateControl<UIControl_Container>("rate_us");

		UIControl_Container win = PopupWindows.CreatePopUpWindowWithContents(
			UIText.Get("rate_us_title"),
			80, 80,
			contents, null, false, 30, RenderZOffsets.POP_UPS, 0, true, true, null);


		Game.uiDrawCall.Add(win);
		win.FindHandler<UIHandler_PopUpCloser>().onCloseDelegate = onWindowClosed;

		return win;
	}
}
