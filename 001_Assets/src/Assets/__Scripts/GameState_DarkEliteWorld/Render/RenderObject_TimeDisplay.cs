/*
 * Turns a TimeSpan into short display text and shows it as a countdown label.
 * SimplifiedTimeDisplay returns an amount and a localized unit using the largest whole unit.
 * TimeSpanToUserFriendlyString returns compact forms such as "3h 20m". SetTimeLeft writes that
 * compact form, with an optional prefix, into the inherited label when one exists.
 */
using System;
using Priralin;
using UnityEngine;

public class RenderObject_TimeDisplay : RenderObject_Text
{
	public RenderObject_TimeDisplay(DEObject obj) : base(obj)
	{
	}

	public static void SimplifiedTimeDisplay(TimeSpan timeSpan, out string partA, out string partB)
	{
		// Amounts are truncated, and values that round down to exactly one use the singular key:
		// 50 hours gives "2" with time_days, 36 hours gives "1" with time_day, and 90 minutes
		// gives "1" with time_hour.
		if (timeSpan.TotalDays >= 2.0)
		{
			partB = UIText.Get("time_days");
			partA = ((int)timeSpan.TotalDays).ToString();
		}
		else if (timeSpan.TotalDays >= 1.0)
		{
			partB = UIText.Get("time_day");
			partA = "1";
		}
		else if (timeSpan.TotalHours >= 2.0)
		{
			partB = UIText.Get("time_hours");
			partA = ((int)timeSpan.TotalHours).ToString();
		}
		else if (timeSpan.TotalHours >= 1.0)
		{
			partB = UIText.Get("time_hour");
			partA = "1";
		}
		else if (timeSpan.TotalMinutes >= 2.0)
		{
			partB = UIText.Get("time_minutes");
			partA = ((int)timeSpan.TotalMinutes).ToString();
		}
		else if (timeSpan.TotalMinutes >= 1.0)
		{
			partB = UIText.Get("time_minute");
			partA = "1";
		}
		else
		{
			partB = UIText.Get("time_seconds");
			partA = ((int)timeSpan.TotalSeconds).ToString();
		}
	}

	public static string SimplifiedTimeDisplay(TimeSpan timeSpan)
	{
		string amount;
		string unit;
		// partA carries the amount and partB the unit, so the amount comes first in the joined
		// text.
		RenderObject_TimeDisplay.SimplifiedTimeDisplay(timeSpan, out amount, out unit);
		return amount + " " + unit;
	}

	public static string TimeSpanToUserFriendlyString(TimeSpan timeSpan, bool includeSeconds = true)
	{
		// For example, 8.5 days gives "8d", 1 day 5 hours gives "1d 5h", 21.5 hours gives "21h",
		// 3h 20m gives "3h 20m", 45 minutes gives "45m", and 12m 30s gives "12m 30s".
		if (timeSpan.TotalDays >= 7.0)
		{
			int days = Mathf.FloorToInt((float)timeSpan.TotalDays);
			return days.ToString() + "d";
		}
		if (timeSpan.TotalDays >= 1.0)
		{
			int days = Mathf.FloorToInt((float)timeSpan.TotalDays);
			return days.ToString() + "d " + Mathf.FloorToInt((float)timeSpan.TotalHours % 24f).ToString() + "h";
		}
		if (timeSpan.TotalHours >= 20.0)
		{
			int hours = Mathf.FloorToInt((float)timeSpan.TotalHours);
			return hours.ToString() + "h";
		}
		if (timeSpan.TotalHours >= 1.0)
		{
			int hours = Mathf.FloorToInt((float)timeSpan.TotalHours);
			return hours.ToString() + "h " + Mathf.FloorToInt((float)timeSpan.TotalMinutes % 60f).ToString() + "m";
		}
		if (timeSpan.TotalMinutes >= 30.0)
		{
			int minutes = Mathf.FloorToInt((float)timeSpan.TotalMinutes);
			return minutes.ToString() + "m";
		}
		if (timeSpan.TotalMinutes >= 10.0)
		{
			int minutes = Mathf.FloorToInt((float)timeSpan.TotalMinutes);
			// With includeSeconds false, the result keeps its trailing space, as in "12m ".
			return minutes.ToString() + "m " + ((!includeSeconds) ? string.Empty : (Mathf.FloorToInt((float)timeSpan.TotalSeconds % 60f).ToString() + "s"));
		}
		if (timeSpan.TotalMinutes >= 1.0)
		{
			int minutes = Mathf.FloorToInt((float)timeSpan.TotalMinutes);
			return minutes.ToString() + "m " + ((!includeSeconds) ? string.Empty : (Mathf.FloorToInt((float)timeSpan.TotalSeconds % 60f).ToString() + "s"));
		}
		// Anything under a minute, including negative spans, falls through to whole seconds; for
		// example, -5 seconds gives "-5s".
		return Mathf.FloorToInt((float)timeSpan.TotalSeconds).ToString() + "s";
	}

	protected void SetTimeLeft(TimeSpan timeSpan, string prefix = null)
	{
		if (this.drawCall != null)
		{
			if (prefix == null)
			{
				this.SetText(RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(timeSpan, true));
			}
			else
			{
				this.SetText(prefix + RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(timeSpan, true));
			}
		}
	}
}
