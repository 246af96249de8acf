/*
 * Makes sibling tabs act like radio buttons: clicking one tab's button enables that tab, disables
 * every other UIHandler_Tab found under the same parent, then fires the optional callback.
 * Enabling a tab shows its tab_enabled child and hides tab_disabled. Setup runs lazily on the
 * first update, when a tab with enabledByDefault selects itself if no tab in the group is enabled
 * yet.
 */
using UnityEngine;
using Priralin;

public class UIHandler_Tab : UIControlHandler
{
	public UIHandler_Tab() {}
 
	private bool _enabled = false;
	private UIControl_Button button;
	public bool enabledByDefault = true;
    public ClickCallback clickCallback;

	public override bool Update ()
	{
		UpdateInit();

		
		if (button != null && button.Clicked()) {
			HandleClick();
		}

		return true;
	}

	private System.Collections.Generic.List<UIHandler_Tab> FindAllTabs()
	{
		UIControl_Container parent = owner.parent;
		if (parent == null)
		{
			DEDebug.LogError("Invalid parent");
			return null;
		}
		return parent.FindHandlers<UIHandler_Tab>(true);
	}

	private void UpdateInit()
	{
		if (button == null)
		{
			button = (owner as UIControl_Container).FindControl<UIControl_Button>(true);

			System.Collections.Generic.List<UIHandler_Tab> tabs = FindAllTabs();

			bool anyEnabled = false;
			for (int i = 0; i < tabs.Count; i++)
			{
				if (tabs[i].enabled)
				{
					anyEnabled = true;
					break;
				}
			}

			// Tabs set up in update order, so the first default tab to update wins, and later ones
			// see anyEnabled and leave the selection alone.
			if (!anyEnabled && enabledByDefault)
			{
				HandleClick();
			}
		}
	}

	private void HandleClick() {
		System.Collections.Generic.List<UIHandler_Tab> tabs = FindAllTabs();
		for (int i = 0; i < tabs.Count; i++)
		{
			tabs[i].enabled = tabs[i] == this;
		}

		if (clickCallback != null)
		{
			clickCallback();
		}
	}

	public delegate void ClickCallback();

	public bool enabled {

		set
		{
			(owner as UIControl_Container).FindControl<UIControl>("tab_enabled", true).visible = value;
			(owner as UIControl_Container).FindControl<UIControl>("tab_disabled", true).visible = !value;
			_enabled = value;
		}

		get 
		{
			return _enabled;
		}

	}
}
