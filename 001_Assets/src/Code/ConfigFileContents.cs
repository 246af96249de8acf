using System.Collections.Generic;
using System.Globalization;

namespace Priralin
{
	public class ConfigFileContents
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		ConfigFileContents defaults;

		public ConfigFileContents(ConfigFileContents defaults)
		{
			this.defaults = defaults;
		}

		internal void Set(string key, string value)
		{
			values[key] = value;
		}

		public bool ContainsKey(string key)
		{
			return values.ContainsKey(key) || (defaults != null && defaults.ContainsKey(key));
		}

		public string GetString(string key)
		{
			return GetString(key, null);
		}

		public string GetString(string key, string defaultValue)
		{
			string value;
			if (values.TryGetValue(key, out value))
				return value;
			return defaults != null ? defaults.GetString(key, defaultValue) : defaultValue;
		}

		public int GetInt(string key, int defaultValue)
		{
			int value;
			return int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public float GetFloat(string key, float defaultValue)
		{
			float value;
			return float.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}
	}
}
