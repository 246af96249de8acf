using Priralin;

/// <summary>
/// A tab of PopupWindow_Tabbed: its button id, title and default state, and the contents it creates when selected.
/// </summary>
public interface PopUpTabI
{
	UIControl_Container CreateContents();
	string GetTitle();
	string GetControlId();
	/// <summary>
	/// Decides whether the tab's button starts enabled.
	/// </summary>
	bool EnabledByDefault();
}
