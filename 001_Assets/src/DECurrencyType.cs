public enum DECurrencyType
{
	INVALID = -1,
	Currency0 = 0,
	/// <summary>
	/// Cash, Coins and Gold alias Currency0 and share value 0.
	/// </summary>
	Cash = Currency0,
	Coins = Currency0,
	Gold = Currency0,
	LifeForce = 1,
	CurrencyP = 2,
	_Count = 3,
	MAX = _Count,
	SENTINEL = _Count
}
