public enum MapMode
{
	/// <summary>
	/// The value 4 is explicit, so keep it if other members are added.
	/// </summary>
	BasicUtility = 4
}
