/// <summary>
/// A UIHandler_ButtonScaler whose largeScale is set to 1 when it is constructed.
/// </summary>
public class UIHandler_TabButtonScaler : UIHandler_ButtonScaler
{

	public UIHandler_TabButtonScaler()
	{
		largeScale = 1f;
	}
}
