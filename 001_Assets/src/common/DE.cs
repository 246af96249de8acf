/*
 * Holds shared game constants and settings, plus small math and parsing helpers used across the
 * client code. Settings come from InitSettings; reading settings before that call logs an error
 * and substitutes defaults. The helpers are stateless, except random, which hands out one shared
 * System.Random.
 */
using System;
using System.Linq;
using UnityEngine;
using Priralin;

public class DE
{
	/// <summary>
	/// One sixtieth of a second.
	/// </summary>
	public const float gameFrameLength = 0.016666668f;
	public const int leaderboardSize = 50;
	public const float SQRT2 = 1.41421356f;
	public const int maxMembersPerGroup = 50;
	public const int maxCityPlannerLayouts = 3;
	private static DEGameSettings _settings = null;

	public static readonly string newSessionIdentifier = "a71278";
	public static readonly string sessionIdIdentifier = "s71278";
	private static System.Random _random = new System.Random();
	
	/// <summary>
	/// Fixed values for this client build.
	/// </summary>
	public static bool isGC{ get{ return true; } } // This is set at compile time
	public static bool isServer{ get{ return false; } } // This is set at compile time
	
	public static DateTime serverNow{ get{ return ServerTime.now; } } 
	
	public static UITextureAtlas LoadTextureAtlas(string path)
	{
		return UITextureAtlas.CreateFromResourcePath(path);
	}
	
	public static DEGameSettings settings
	{
		get
		{
			// The first read without InitSettings creates default settings and passes them through
			// KeepValuesSafe; later reads reuse that object.
			if (_settings == null)
			{
				DEDebug.LogError("Error: no settings! Initializing with default values");

				_settings = new DEGameSettings();
				_settings.KeepValuesSafe();
			}

			return _settings;
		}
	}
	
	public static void InitSettings(DEGameSettings settings)
	{
		DE._settings = settings;
	}
		
	public static DECurrencyAmount currencyToLikeOrFollow
	{
		get{ return DECurrencyAmount.Create(DECurrencyType.CurrencyP, 10); }
	}

	// Might be changed from config in future:
	public static TimeSpan snitchTimeInterval
	{
		// Built from whole hours in settings, so a value of 6 gives a six-hour span.
		get{ return new TimeSpan(DE.settings.snitchTimeIntervalHours, 0, 0); }
	}

	public static System.Random random
	{
		get{ return _random; }
	}

	/// <summary>
	/// Three parabolic arcs across 0..1, split at firstBouncePoint and secondBouncePoint, each
	/// peaking at half its height argument. Example: t 0.25 with firstBouncePoint 0.5 maps to 0.5
	/// inside the first arc, giving 0.5*firstBounceHeight. Outside the open range 0..1 the result
	/// is 0.
	/// </summary>
	public static float BounceFunction(float t, float firstBouncePoint, float firstBounceHeight, float secondBouncePoint, float secondBounceHeight, float thirdBounceHeight)
	{
		float h = 0.0f;

		if(0 < t && t < 1)
		{
			if(t < firstBouncePoint)
			{
				t /= firstBouncePoint;
				h = (-Mathf.Pow((2*t-1), 2) + 1) * 0.5f * firstBounceHeight;
			}
			else if(t <= secondBouncePoint)
			{
				// The divisor simplifies to secondBouncePoint minus firstBouncePoint, the width of
				// the middle arc.
				t = (t - firstBouncePoint) / (1 - firstBouncePoint - (1 - secondBouncePoint));
				h = (-Mathf.Pow((2*t-1), 2) + 1) * 0.5f * secondBounceHeight;
			}
			else
			{
				t = (t - secondBouncePoint) / (1 - secondBouncePoint);
				h = (-Mathf.Pow((2*t-1), 2) + 1) * 0.5f * thirdBounceHeight;
			}

			if(h < 0)
			{
				h = 0;
			}
		}

		return h;
	}

	/// <summary>
	/// Period-4 triangle wave between -1 and 1, symmetric about 0: x 0 gives 1, x 1 gives 0 and x 2
	/// gives -1.
	/// </summary>
	public static float TriangleWaveP4(float x)
	{
		if(x < 0)
		{
			x = -x;
		}
		
		float mod = x % 4 - 2;
		if(mod < 0)
		{
			mod = -mod;
		}
		return mod - 1;
	}


	public static float Clamp(float a, float min, float max)
	{
		if(a < min)
		{
			return min;
		}
		
		if(a > max)
		{
			return max;
		}
		
		return a;
	}

	public static int Clamp(int a, int min, int max)
	{
		if(a < min)
		{
			return min;
		}
		
		if(a > max)
		{
			return max;
		}
		
		return a;
	}

	public static float Clamp01(float a)
	{
		return Clamp(a, 0f, 1f);
	}

	/// <summary>
	/// True when f has no fractional part, such as 3.0 but not 3.5.
	/// </summary>
	public static bool IsRound(float f)
	{
		float remainder = f % 1;
		return remainder == 0;
	}
	
	/// <summary>
	/// Rounds halves up for positive input: 2.5 gives 3 and 2.4 gives 2.
	/// </summary>
	public static float Round(float val)
	{
		float remainder = val % 1;
		if(remainder >= 0.5f)
		{
			return val - remainder + 1;
		}
		else
		{
			return val - remainder;
		}
	}

  public static float Abs (float f)
  {
    return (f >= 0)? f : -f;
  }

	public static int Abs(int i)
	{
		return (i >= 0)? i : -i;
	}

  public static float SmoothStep(
    float a, float b, float x)
  {
    if (x < a) return 0f;
    if (x >= b) return 1f;

	// Normalizes x into 0..1 before applying the cubic 3x²-2x³; with a 0, b 1 and x 0.5 the result
	// is 0.5.
	x = (x-a)/(b-a);

    return x*x*(3-2*x);
  }

  public static float SInterpolate(float a, float b, float t)
  {
    // Because t is clamped, values outside 0..1 return exactly a or b.
    t = Clamp01(t);
    return a + (b - a) * SmoothStep(0f, 1f, t);
  }

  public static Vector2 SInterpolate(Vector2 a, Vector2 b, float t)
  {
    t = Clamp01(t);
    return a + (b - a) * SmoothStep(0f, 1f, t);
  }

  public static float Interpolate(float a, float b, float t)
  {
    t = Clamp01(t);
    return a + (b - a) * t;
  }

  public static Vector2 Interpolate(Vector2 a, Vector2 b, float t)
  {
    t = Clamp01(t);
    return a + (b - a) * t;
  }

	public static int Max(int a, int b)
	{
		if(a>b) return a; else return b;
	}

	public static long Max (long a, long b)
	{
		if (a > b) {
			return a; 
		} else {
			return b;
		}
	}

	public static float Max(float a, float b)
	{
		if(a>b) return a; else return b;
	}

  public static int Min(int a, int b)
  {
    if(a<b) return a; else return b;
  }

	public static long Min (long a, long b)
	{
		if (a < b) {
			return a; 
		} else {
			return b;
		}
	}

  public static float Min(float a, float b)
  {
    if (a < b) return a; else return b;
  }

  public static Vector2 Rotate (Vector2 v, float radians)
  {
    float c = Mathf.Cos (radians);
    float s = Mathf.Sin (radians);
    // Standard counter-clockwise rotation by the given angle in radians.
    return new Vector2(v.x*c-v.y*s,v.x*s+v.y*c);
  }

  public static Vector2 ParseVector2(string s)
  {
      return ParseVector2(s, Vector2.zero);
  }

  /// <summary>
  /// Reads "x,y", so "1.5,2" gives (1.5, 2), and any fields after the second are ignored. Null or
  /// empty input returns defaultValue silently, while unparseable input logs an error first.
  /// </summary>
  public static Vector2 ParseVector2(string s, Vector2 defaultValue)
  {
      if (s != null && s.Length > 0)
      {
		  string[] format = s.Split(new char[] { ',' });
		  if(format != null && format.Length >= 2)
          {
              Single x = 0;
              Single y = 0;
              if (Single.TryParse(format[0], out x))
              {
                  if (Single.TryParse(format[1], out y))
                  {
					  return new Vector2(x, y);
                  }
              }
          }
          
          DEDebug.LogError("Error parsing Vector2: " + s);
      }
      return defaultValue;
  }
  
  /// <summary>
  /// Splits on ';' and parses each part with Vector2.zero as the fallback, so "1,2;bad" yields
  /// (1,2) and (0,0). Null or empty input returns null rather than an empty array.
  /// </summary>
  public static Vector2[] ParseVector2List(string s)
  {
      if(s != null && s.Length > 0)
      {
          string[] Vector2s = s.Split(new char[] {';'});
          Vector2[] result = new Vector2[Vector2s.Length];
          for(int i=0; i<Vector2s.Length; i++)
          {
              ref Vector2 point = ref result[i];
              point = ParseVector2(Vector2s[i]);
          }
          
          return result;
      }
      
      return null;
  }
}
