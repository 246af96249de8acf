/*
 * Pairs a currency type with an integer amount and parses it from short text such as 250c.
 * DECurrencyTypeName supplies the localized name, icon name and color code for each type, and
 * DECurrencyAmount's properties and ToUIString read them.
 */
using System;
using UnityEngine;
using Priralin;

public class DECurrencyAmount
{
	DECurrencyType _ct;
	int _amount;

    DECurrencyAmount(DECurrencyType ct, int amount) {
		_ct = ct;
		_amount = amount;
	}

    public int amount { get {return _amount;} }

    public string iconName {
        get { return DECurrencyTypeName.IconName(_ct); }
    }

	public DECurrencyType currencyType { 
		get {
			return _ct;
		}
	}

	public string currencyName {
		get {
			return DECurrencyTypeName.Name(_ct);
		}
	}

	public string currencyColorString {
		get {
			return DECurrencyTypeName.GetColor(_ct);
		}
	}

	/// <summary>
	/// Parses a number marked with one letter, ignoring case. The letters c, b and g are tried in
	/// that order, and every copy of the first one found is removed before the rest is trimmed and
	/// parsed. So 250C gives 250 of Currency0. Plain 12, with no letter, logs and returns null, and
	/// so does 5b c, where removing c leaves 5b.
	/// </summary>
	public static DECurrencyAmount FromString(string encodedAmount) {
        string s = encodedAmount;    

        if (s == null || s.Length <= 0) {
            return null;
        }
		
		DECurrencyType ct = DECurrencyType.INVALID;
		s = s.ToLower();
		if (s.Contains("c")) {
			ct = DECurrencyType.Currency0;
			s = s.Replace("c","");
		} else if (s.Contains("b")) {
			ct = DECurrencyType.LifeForce;
			s = s.Replace("b","");
		} else if (s.Contains("g")) {
            ct = DECurrencyType.CurrencyP;
            s = s.Replace("g", "");
		}
        int amount = 0;
		if (ct != DECurrencyType.INVALID && int.TryParse(s.Trim(),out amount))
        {
            return new DECurrencyAmount(ct, amount);
		}
		
		DEDebug.LogError("DECurrencyAmount - Unable to parse encoded amount string: " + encodedAmount);
		return null;
	}

	public static DECurrencyAmount Create(DECurrencyType ct, int amount) {
		// Only types below the _Count marker are accepted; any other type logs with a stack trace
		// and returns null.
		if (ct < DECurrencyType._Count) {
			return new DECurrencyAmount(ct,amount);
        } else {
			DEDebug.LogErrorWithStackTrace("DECurrencyAmount: Invalid DECurrencyType: " + ct);
            return null;
        }
	}

	public string ToUIString() {
		// The name is preceded by its currency color code and followed by a fixed color code. For
		// an unknown type the color is null, which concatenates as nothing.
		return this.amount + " " + this.currencyColorString + this.currencyName + "#FFFFFFFF";
	}
}

public class DECurrencyTypeName {
	/// <summary>
	/// Types without a case return (invalid) here and in ShortName, and null from IconName and
	/// GetColor.
	/// </summary>
	public static string Name(DECurrencyType t) {
		switch (t) {
            case DECurrencyType.Currency0:
                return Priralin.UIText.Get("silver");
            case DECurrencyType.LifeForce:
                return Priralin.UIText.Get("life_force");
            case DECurrencyType.CurrencyP:
                return Priralin.UIText.Get("crystals");
		}
		return "(invalid)";
	}

    /// <summary>
    /// Differs from Name only for LifeForce, which uses a shorter text key.
    /// </summary>
    public static string ShortName(DECurrencyType t) {
        switch (t) {
            case DECurrencyType.Currency0:
                return Priralin.UIText.Get("silver");
            case DECurrencyType.LifeForce:
                return Priralin.UIText.Get("life_force_short");
            case DECurrencyType.CurrencyP:
                return Priralin.UIText.Get("crystals");
        }
        return "(invalid)";
    }

	public static string IconName(DECurrencyType t) {
		switch (t) {
            case DECurrencyType.Currency0:
                return "icon_cash";
            case DECurrencyType.LifeForce:
                return "icon_badblue";
            case DECurrencyType.CurrencyP:
                return "icon_gold";
		}
		return null;
	}

	public static string GetColor(DECurrencyType t) {
		switch (t) {
            case DECurrencyType.Currency0:
                return "#DEE5C4FF";
            case DECurrencyType.LifeForce:
                return "#9DFCFCFF";
            case DECurrencyType.CurrencyP:
                return "#FFFF00FF";
		}
		return null;
	}
}
