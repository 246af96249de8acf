/// <summary>
/// Holds one protection option read from the Protection spreadsheet: its id, duration in days,
/// cooldown days, currency cost and text id, all set at construction and exposed read-only.
/// </summary>
public class DEProtectionType
{
	private int _id;
	private int _days;
	private int _coolDownDays;
	private string _textId;
	private DECurrencyAmount _cost;
	
	public DEProtectionType(int id, int days, int coolDownDays, DECurrencyAmount cost, string textId)
	{
		_id = id;
		_days = days;
		_cost = cost;
		_coolDownDays = coolDownDays;
		_textId = textId;
	}

	public int id
	{
		get { return _id; }
	}

	public int days
	{
		get { return _days; }
	}
	
	public int coolDownDays
	{
		get { return _coolDownDays; }
	}

	public string textId
	{
		get { return _textId; }
	}
	
	public DECurrencyAmount cost
	{
		get { return _cost; }
	}
}
