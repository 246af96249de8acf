using UnityEngine;

namespace Priralin
{
	// Reads a text resource of "key=value" lines; lines starting with '#' and blank lines are skipped.
	public static class ConfigFileParser
	{
		public static ConfigFileContents ParseTextResource(string resourcePath, ConfigFileContents defaults = null)
		{
			ConfigFileContents contents = new ConfigFileContents(defaults);
			TextAsset asset = Resources.Load(resourcePath) as TextAsset;
			if (asset == null) {
				DEDebug.LogError("Config file not found: " + resourcePath);
				return contents;
			}
			foreach (string rawLine in asset.text.Split('\n')) {
				string line = rawLine.Trim();
				int equals = line.IndexOf('=');
				if (line.StartsWith("#") || equals < 0)
					continue;
				contents.Set(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
			}
			return contents;
		}
	}
}
