using Priralin;

// A basic Yes/No state that can be toggled using the button.
public class UIHandler_TextButtonYesNo : UIControlHandler
{
	public bool state;

	/// <summary>
	/// Relabels on every update, so a state set from code also shows.
	/// </summary>
	public override bool Update()
	{
		(this.owner as UIControl_Container).FindControl<UIControl_Label>().text = state ? UIText.Get("yes") : UIText.Get("no");
		return true;
	}
	
	public override void OnClick()
	{
		state = !state;
	}
}
