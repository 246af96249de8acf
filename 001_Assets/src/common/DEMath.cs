using System.Globalization;
using UnityEngine;

public static class DEMath
{
	// The same direction with the given length (a zero vector stays zero).
	public static Vector2 MakeLength(this Vector2 v, float length)
	{
		float magnitude = v.magnitude;
		return magnitude > 0f ? v * (length / magnitude) : v;
	}

	// Reads "x,y", also in Vector2.ToString()'s "(x, y)" form.
	public static bool TryParse(string s, out Vector2 v)
	{
		v = Vector2.zero;
		if (s == null)
			return false;
		string[] parts = s.Trim().TrimStart('(').TrimEnd(')').Split(',');
		float x, y;
		if (parts.Length != 2
			|| !float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
			|| !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			return false;
		v = new Vector2(x, y);
		return true;
	}
}
