/*
 * Builds a lazily cached map from ISO currency code to symbol and placement, read from the
 * CurrencySymbols spreadsheet. It uses the map to format strings such as "EUR 3.50" with a symbol,
 * or to find a currency code that starts with a country code. Rows are keyed "0", "1", "2" and so
 * on, and reading stops at the first index with no iso_code cell, so a gap ends the table.
 */
using System;
using System.Collections.Generic;
using Priralin;

public static class DECurrencySymbols
{

	class CurrencySymbolInfo
	{
		public string isoCode;
		public string symbolString;
		public string placement;
	}

	/// <summary>
	/// Stays null until allSymbols first runs; after that it serves every lookup and is never
	/// rebuilt.
	/// </summary>
	private static Dictionary<string, CurrencySymbolInfo> _allSymbols;

 	public static string debugSymbols
	{
		get
		{
			Spreadsheet sheet = SpreadsheetCache.GetByName("CurrencySymbols");
			string ret = string.Empty;
			
			// This walks the rows the same way as allSymbols but is not cached, so each read
			// re-scans the sheet and builds lines of the form "<iso> <symbol>".
			for (int i = 0; sheet != null && sheet.ContainsKey(i.ToString(), "iso_code"); ++i)
			{
				ret += sheet.GetString(i.ToString(), "iso_code") + " "
					+ sheet.GetString(i.ToString(), "symbol") + "\n";
			}

			return ret;
		}
	} 

	private static Dictionary<string, CurrencySymbolInfo> allSymbols
	{
		get
		{
			if (_allSymbols == null)
			{
				_allSymbols = new Dictionary<string, CurrencySymbolInfo>();

				Spreadsheet sheet = SpreadsheetCache.GetByName("CurrencySymbols");
			
				for (int i = 0; sheet != null && sheet.ContainsKey(i.ToString(), "iso_code"); ++i)
				{
					CurrencySymbolInfo info = new CurrencySymbolInfo();

					info.isoCode = sheet.GetString(i.ToString(), "iso_code");
					info.symbolString = sheet.GetString(i.ToString(), "symbol");
					info.placement = sheet.GetString(i.ToString(), "placement");
				
					// Rows with an empty or missing code are skipped, and a repeated code makes
					// Dictionary.Add throw.
					if (info.isoCode != null && info.isoCode.Length > 0)
						_allSymbols.Add(info.isoCode, info);
				}
			}

			return _allSymbols;
		}
	}
	
 	public static string ResolveCurrencyFromTwoLetterCountryCode(string countryCode)
	{
		if (countryCode == null || countryCode.Length < 2)
		{
			DEDebug.LogError("Invalid country code!");
			return null;
		}

		foreach (var symbol in allSymbols)
		{
			// This is a prefix match, so "US" matches "USD"; if several codes share the prefix,
			// dictionary enumeration order decides which is returned.
			if (symbol.Value != null && symbol.Value.isoCode != null && symbol.Value.isoCode.StartsWith(countryCode))
				return symbol.Value.isoCode;
		}

		return null; 
	}

	public static string FormatPrice(string isoPrice)
	{
		if (isoPrice == null || isoPrice.Length == 0)
			return isoPrice;

		// The input must be exactly "<ISO> <amount>", for example "EUR 3.50" giving tokens EUR and
		// 3.50; any other number of spaces returns the input unchanged.
		string[] tokens = isoPrice.Split(new char[]{' '}); 
		
		if (tokens.Length != 2)
			return isoPrice;

		float price;
		// The parsed float only validates the amount; the original text of tokens[1] is what gets
		// output.
		if (!float.TryParse(tokens[1], out price))
			return isoPrice;

		if (!allSymbols.ContainsKey(tokens[0]))
			return isoPrice;

		var symbol = allSymbols [tokens [0]];
	
		if (symbol.symbolString == null || symbol.symbolString.Length <= 0)
			return isoPrice;

		// Only the exact value "right" puts the amount first; any other placement, including null,
		// puts the symbol first.
		if (symbol.placement == "right")
			return tokens[1] + " " + symbol.symbolString; 
		else
			return symbol.symbolString + " " + tokens[1];
 	} 
} 
