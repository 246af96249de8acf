/// <summary>
/// Tuning values, read from the config file (Config/Config, key=value).
/// </summary>
public class Tuning
{
	public static readonly Tuning instance = new Tuning();

	public float GetFloat(string key)
	{
		// A missing key reads as 0 instead of raising an error.
		return Game.configFileContents.GetFloat(key, 0f);
	}
}
