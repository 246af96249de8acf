using System;
using System.Collections.Generic;
using System.Globalization;

namespace Priralin
{
	// A tab-separated sheet: the header names the columns (first cell = key column), each further line is a row key and its cells.
	public class Spreadsheet
	{
		public static Func<string, string> loadStringFromResource;

		public readonly string name;
		Dictionary<string, int> columns = new Dictionary<string, int>();
		Dictionary<string, string[]> rows = new Dictionary<string, string[]>();

		public Spreadsheet(string name, string text)
		{
			this.name = name;
			string[] header = null;
			foreach (string rawLine in text.Split('\n')) {
				string line = rawLine.TrimEnd('\r');
				if (line.Trim().Length == 0)
					continue;
				string[] cells = line.Split('\t');
				if (header == null) {
					header = cells;
					for (int i = 0; i < header.Length; i++)
						columns[header[i]] = i;
				} else {
					rows[cells[0]] = cells;
				}
			}
		}

		// The cell's text, or null when the row, the column or the text is missing.
		public string GetString(string row, string column)
		{
			string[] cells;
			int index;
			if (row == null || column == null || !rows.TryGetValue(row, out cells) || !columns.TryGetValue(column, out index) || index >= cells.Length || cells[index].Length == 0)
				return null;
			return cells[index];
		}

		public bool ContainsKey(string row, string column)
		{
			return GetString(row, column) != null;
		}

		public int GetInt(string row, string column)
		{
			return GetInt(row, column, 0);
		}

		public int GetInt(string row, string column, int defaultValue)
		{
			int value;
			return int.TryParse(GetString(row, column), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public float GetFloat(string row, string column, float defaultValue)
		{
			float value;
			return float.TryParse(GetString(row, column), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public bool GetBool(string row, string column, bool defaultValue)
		{
			string s = GetString(row, column);
			if (s == null)
				return defaultValue;
			return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
		}

		// A time span cell holds seconds ("90") or colon-separated [[[days:]hours:]minutes:]seconds ("1:00:00:00" = one day).
		public TimeSpan GetTimeSpan(string row, string column, TimeSpan defaultValue)
		{
			string s = GetString(row, column);
			if (s == null)
				return defaultValue;
			string[] parts = s.Split(':');
			double[] unitSeconds = { 1, 60, 3600, 86400 };
			double seconds = 0;
			for (int i = 0; i < parts.Length; i++) {
				double part;
				if (parts.Length > unitSeconds.Length || !double.TryParse(parts[parts.Length - 1 - i], NumberStyles.Float, CultureInfo.InvariantCulture, out part))
					return defaultValue;
				seconds += part * unitSeconds[i];
			}
			return TimeSpan.FromSeconds(seconds);
		}
	}
}
