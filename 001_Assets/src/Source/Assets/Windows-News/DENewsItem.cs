/// <summary>
/// One news feed entry: its id (entries with an id above PlayerPrefs "lastReadNewsMessage" are unread) and the UI XML
/// of the control that shows it.
/// </summary>
public class DENewsItem
{
	public int itemId;
	public string uiXML;
}
