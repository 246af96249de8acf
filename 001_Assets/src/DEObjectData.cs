/*
 * A keyed value store that turns each string key into an int with DEJenkinsHash.ComputeHash and
 * keeps values in six typed dictionaries: strings, ints, floats, longs, nested DEObjectData and
 * byte arrays. It also serializes the whole tree to a compact binary form. Setters hash the key
 * and create their dictionary on first use. Getters hash again and return a default when nothing
 * is found, and GetLong, GetFloat and GetString also look in other dictionaries. Bools, currency
 * types, dates and time spans are stored as ints or longs, and a Vector2 takes two float entries.
 * ToBytes writes a version byte and then the section layout of WriteBytes, FromBytes reads the
 * version and picks the matching reader, and ToString/FromString wrap this in Base64.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using System.Text;
using ProtoBuf;

[Serializable]
public class DEObjectData
{
	/// <summary>
	/// Written as the first byte by ToBytes(). FromBytes only understands 0 and 1, so raising this
	/// needs a new case there and a matching reader and writer.
	/// </summary>
	private const int dataLayoutVersion = 1;
	
    /// <summary>
    /// Every dictionary is keyed by the hash of the caller's key, never by the key itself. Original
    /// names can't be recovered, and two keys with the same hash share one slot. Each dictionary
    /// stays null until its first set, and every reader checks for null before use.
    /// </summary>
    public Dictionary<int, string> strings = null;
    public Dictionary<int, int> ints = null;
    public Dictionary<int, float> floats = null;
    public Dictionary<int, long> longs = null;
    /// <summary>
    /// Nested objects form a tree. WriteBytes and FromBytes_V1 walk it recursively, writing each
    /// child inline after its key hash.
    /// </summary>
    public Dictionary<int, DEObjectData> dataDict = null;
    public Dictionary<int, byte[]> byteArrays = null;
	
	public DEObjectData()
	{

	}
	
	/// <summary>
	/// Drops the six dictionaries instead of clearing them. A caller that still holds one of the
	/// old dictionaries keeps its entries, while this object reports isEmpty afterwards.
	/// </summary>
	public void RemoveAll()
	{
		strings = null;
		ints = null;
		floats = null;
		longs = null;
		dataDict = null;
		byteArrays = null;
	}
	
	public bool isEmpty
	{
		get
		{
			// A nested entry that is itself empty still counts as content, because only the count
			// of each dictionary is checked.
			return (strings == null || strings.Count <= 0) &&
				   (floats == null || floats.Count <= 0) &&
				   (ints == null || ints.Count <= 0) &&
				   (longs == null || longs.Count <= 0) &&
				   (dataDict == null || dataDict.Count <= 0) &&
				   (byteArrays == null || byteArrays.Count <= 0);
		}
	}

	public bool ContainsKey(string key)
	{
		// Null or empty keys are never hashed and never stored, so false is correct here.
		if (key == null || key.Length == 0)
			return false;

		int hash = DEJenkinsHash.ComputeHash(key);
		
		// The stored type is not checked. A key set with any setter matches, including a Vector2
		// key, whose X half is stored under the plain key's hash.
		return (strings != null && strings.ContainsKey(hash)) ||
			(floats != null && floats.ContainsKey(hash)) ||
			(ints != null && ints.ContainsKey(hash)) ||
			(longs != null && longs.ContainsKey(hash)) ||
			(dataDict != null && dataDict.ContainsKey(hash)) ||
			(byteArrays != null && byteArrays.ContainsKey(hash));
	}
	
	/// <summary>
	/// One key can hold values of several types at once, for example after SetInt and SetString
	/// with the same key. Every dictionary is therefore tried, and true comes back if any of them
	/// had the hash.
	/// </summary>
	public bool RemoveKey(string key)
	{
		if (key == null || key.Length == 0)
			return false;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		
		bool didRemove = false;
		
		if (strings != null)
		{
			if (strings.Remove(hash)) didRemove = true;
		}
		
		if (ints != null)
		{
			if (ints.Remove(hash)) didRemove = true;
		}
		
		if (longs != null)
		{
			if (longs.Remove(hash)) didRemove = true;
		}
		
		if (dataDict != null)
		{
			if (dataDict.Remove(hash)) didRemove = true;
		}
		
		if (byteArrays != null)
		{
			if (byteArrays.Remove(hash)) didRemove = true;
		}

		// A float under this key may be the X half of a Vector2, so the matching Y entry under the
		// suffixed key is removed as well. The Y entry is only looked for when an X float was
		// found.
		if (floats != null)
		{
			if (floats.Remove(hash))
			{
				didRemove = true;

				hash = DEJenkinsHash.ComputeHash(key + "_deobjectDataV2Y");
				floats.Remove(hash);
			}
		}
		
		return didRemove;
	}
	
	/// <summary>
	/// Returns hashes, not names, of the nested data entries. The list is empty, never null, when
	/// there are none, and it is a new list each call, so editing it does not touch this object.
	/// </summary>
	public List<int> GetAllDataKeyHashes()
	{
		List<int> keysList = new List<int>();
		if (dataDict != null)
		{
			foreach (KeyValuePair<int, DEObjectData> pair in dataDict)
			{
				keysList.Add(pair.Key);
			}
		}
		return keysList;
	}

	/// <summary>
	/// Used together with GetAllDataKeyHashes to walk nested data without knowing key names.
	/// Returns null for an unknown hash or when there is no nested data at all.
	/// </summary>
	public DEObjectData GetDataByKeyHash(int keyHash)
	{
		if (dataDict != null)
		{
			if (dataDict.ContainsKey(keyHash))
			{
				return dataDict[keyHash];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Copies every entry of other into this object, one type at a time. On an equal hash the value
	/// from other replaces the existing one, with a warning only when warnOnDuplicates is set. A
	/// dictionary is created here only when other has entries of that type. Returns false only for
	/// a null other.
	/// </summary>
	public bool MergeWith(DEObjectData other, bool warnOnDuplicates)
	{
		if (other == null)
			return false;
		
		if (other.strings != null)
		{
			if (strings == null)
				strings = new Dictionary<int, string>();
			
			foreach (var entry in other.strings)
			{
				if (!strings.ContainsKey(entry.Key))
				{
					strings.Add(entry.Key, entry.Value);
				}
				else
				{
					if (warnOnDuplicates)
					{
						DEDebug.LogWarning("DEObjectData.MergeWith() - Item '" + entry.Key + "' already in object data. It will be replaced.");
					}
					strings[entry.Key] = entry.Value;
				}
			}
		}
		
		if (other.floats != null)
		{
			if (floats == null)
				floats = new Dictionary<int, float>();
			
			foreach (var entry in other.floats)
			{
				if (!floats.ContainsKey(entry.Key))
				{
					floats.Add(entry.Key, entry.Value);
				}
				else
				{
					if (warnOnDuplicates)
					{
						DEDebug.LogWarning("DEObjectData.MergeWith() - Item '" + entry.Key + "' already in object data. It will be replaced.");
					}
					floats[entry.Key] = entry.Value;
				}
			}
		}
		
		if (other.ints != null)
		{
			if (ints == null)
				ints = new Dictionary<int, int>();
			
			foreach (var entry in other.ints)
			{
				if (!ints.ContainsKey(entry.Key))
				{
					ints.Add(entry.Key, entry.Value);
				}
				else
				{
					if (warnOnDuplicates)
					{
						DEDebug.LogWarning("DEObjectData.MergeWith() - Item '" + entry.Key + "' already in object data. It will be replaced.");
					}
					ints[entry.Key] = entry.Value;
				}
			}
		}
		
		if (other.longs != null)
		{
			if (longs == null)
				longs = new Dictionary<int, long>();
			
			foreach (var entry in other.longs)
			{
				if (!longs.ContainsKey(entry.Key))
				{
					longs.Add(entry.Key, entry.Value);
				}
				else
				{
					if (warnOnDuplicates)
					{
						DEDebug.LogWarning("DEObjectData.MergeWith() - Item '" + entry.Key + "' already in object data. It will be replaced.");
					}
					longs[entry.Key] = entry.Value;
				}
			}
		}
		
		if (other.dataDict != null)
		{
			if (dataDict == null)
				dataDict = new Dictionary<int, DEObjectData>();
			
			foreach (var entry in other.dataDict)
			{
				if (!dataDict.ContainsKey(entry.Key))
				{
					// Nested objects are added as the same instance, so a later change made
					// through either parent is seen by both. Byte arrays below are cloned instead.
					dataDict.Add(entry.Key, entry.Value);
				}
				else
				{
					if (warnOnDuplicates)
					{
						DEDebug.LogWarning("DEObjectData.MergeWith() - Item (DEObjectData) already in object data. It will be replaced.");
					}
					dataDict[entry.Key] = entry.Value;
				}
			}
		}
		
		if (other.byteArrays != null)
		{
			if (byteArrays == null)
				byteArrays = new Dictionary<int, byte[]>();
			
			foreach (var entry in other.byteArrays)
			{
				if (!byteArrays.ContainsKey(entry.Key))
				{
					// Cloning gives this object its own array, so later writes into other's array
					// do not reach it.
					byteArrays.Add(entry.Key, (byte[])entry.Value.Clone());
				}
				else
				{
					if (warnOnDuplicates)
					{
						DEDebug.LogWarning("DEObjectData.MergeWith() - Item '" + entry.Key + "' already in object data. It will be replaced.");
					}
					byteArrays[entry.Key] = (byte[])entry.Value.Clone();
				}
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// A deep copy made by a full ToBytes/FromBytes round trip. Nested objects and byte arrays
	/// become new instances, at the cost of a complete serialize and parse.
	/// </summary>
	public DEObjectData GetCopy()
	{
		return DEObjectData.FromBytes(ToBytes());
	}
	
	/// <summary>
	/// Returns the same list as GetAllDataKeyHashes: nested data key hashes, empty when there are
	/// none.
	/// </summary>
	public List<int> GetAllDataKeysHashes()
	{
		List<int> keysList = new List<int>();
		if (dataDict != null)
		{
			foreach (KeyValuePair<int, DEObjectData> pair in dataDict)
			{
				keysList.Add(pair.Key);
			}
		}
		return keysList;
	}

	/// <summary>
	/// Grid cells use the key "col_row", for example col 3 and row 7 give "3_7". This is then
	/// hashed like any other key, and SetString/GetString with col and row build the same format.
	/// </summary>
	public bool ContainsKey(int col, int row)
	{
		string key = col + "_" + row;
		return ContainsKey(key);
	}
	
	/// <summary>
	/// Looks in longs first, then in ints, widening the int. A value set with SetInt or SetBool can
	/// therefore be read as a long, and GetDate and GetTimeSpan rely on this path.
	/// </summary>
	public long GetLong(string key, long defaultValue)
	{
		if (key == null || key.Length == 0)
			return defaultValue;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		if (longs != null && longs.ContainsKey(hash))
		{
			return longs[hash];
		}
		else if (ints != null && ints.ContainsKey(hash))
		{
			return ints[hash];
		}
		else
		{
			return defaultValue;
		}
	}
	
	public long GetLong(string key)
	{
		return GetLong(key, 0);
	}

	/// <returns>Returns defaultValue if key not contained.</summary>
	public int GetInt(string key, int defaultValue)
	{
		// Reads only from ints. A value set with SetLong or SetFloat under the same key is not
		// found, and defaultValue comes back. The early return also covers an object that has
		// never had an int.
		if (key == null || key.Length == 0 || ints == null)
			return defaultValue;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		if (ints.ContainsKey(hash))
		{
			return ints[hash];
		}
		else
		{
			return defaultValue;
		}
	}

	/// <returns> Returns zero if key not contained.</summary>
	public int GetInt(string key)
	{
		// Zero is the default here, so a stored 0 and a missing key look the same. Use ContainsKey
		// to tell them apart.
		return GetInt(key, 0);
	}

	/// <summary>
	/// Overwrites any earlier int under the key. Values from 0 to 255 are later written as single
	/// bytes by WriteBytes and come back as ints.
	/// </summary>
	public void SetInt(string key, int i)
	{
		if (key != null && key.Length > 0)
		{
			int hash = DEJenkinsHash.ComputeHash(key);

			if (ints == null)
				ints = new Dictionary<int, int>();
			
			ints[hash] = i;
		}
	}

	public void SetLong(string key, long l)
	{
		if (key != null && key.Length > 0)
		{
			int hash = DEJenkinsHash.ComputeHash(key);
			if (longs == null)
				longs = new Dictionary<int, long>();

			longs[hash] = l;
		}
	}

	/// <summary>
	/// Keeps the caller's array itself, not a copy. Later changes to that array show up here and in
	/// the next ToBytes.
	/// </summary>
	public void SetBytes(string key, byte[] bytes)
	{ 
		if (key != null && key.Length > 0)
		{
			int hash = DEJenkinsHash.ComputeHash(key);
			if (byteArrays == null)
				byteArrays = new Dictionary<int, byte[]>();
			
			byteArrays[hash] = bytes;
		}
	}

	/// <summary>
	/// Returns the stored array itself, so writing into it changes this object's data.
	/// </summary>
	public byte[] GetBytes(string key)
	{
		if (key == null || key.Length == 0 || byteArrays == null)
			return null;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		if (byteArrays.ContainsKey(hash))
		{
			return byteArrays[hash];
		}
		else
		{
			return null;
		}
	}

	/// <returns>Returns defaultValue if key not contained.</summary>
	public bool GetBool(string key, bool defaultValue)
	{
		// Only a stored 1 reads as true. Any other int, for example 2 set through SetInt, reads as
		// false.
		if (key == null || key.Length == 0 || ints == null)
			return defaultValue;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		if (ints.ContainsKey(hash))
		{
			return ints[hash] == 1 ? true : false;
		}
		else
		{
			return defaultValue;
		}
	}

	/// <returns> Returns false if key not contained.</summary>
	public bool GetBool(string key)
	{
		return GetBool(key, false);
	}

	/// <summary>
	/// Stored as 1 or 0 in ints, so GetInt on the same key returns 1 or 0, and WriteBytes writes it
	/// as a single byte.
	/// </summary>
	public void SetBool(string key, bool b)
	{
		if (key != null && key.Length > 0)
		{
			int hash = DEJenkinsHash.ComputeHash(key);
			if (ints == null)
				ints = new Dictionary<int, int>();
			
			ints[hash] = (!b) ? 0 : 1;
		}
	}

	/// <returns>Returns defaultValue if key not contained.</summary>
	public string GetString(string key, string defaultValue)
	{
		// Tries strings, ints, floats, longs, nested data and byte arrays in that order and
		// converts the first hit to text. For example, SetInt("a", 5) followed by GetString("a")
		// gives "5". Numbers use their default ToString formatting, and a nested object gives its
		// Base64 form through the ToString override below.
		if (key == null || key.Length == 0)
			return defaultValue;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		if (strings != null && strings.ContainsKey(hash))
		{
			return strings[hash];
		}
		else if (ints != null && ints.ContainsKey(hash))
		{
			return ints[hash].ToString();
		}
		else if (floats != null && floats.ContainsKey(hash))
		{
			return floats[hash].ToString();
		}
		else if (longs != null && longs.ContainsKey(hash))
		{
			return longs[hash].ToString();
		}
		else if (dataDict != null && dataDict.ContainsKey(hash))
		{
			return dataDict[hash].ToString();
		}
		else if (byteArrays != null && byteArrays.ContainsKey(hash))
		{
			return byteArrays[hash].ToString();
		}
		else
		{
			return defaultValue;
		}
	}

	/// <returns> Returns empty string if key not contained.</summary>
	public string GetString(string key)
	{
		// An empty string is the default, so a stored "" and a missing key look the same.
		return GetString(key, string.Empty);
	}

	/// <summary>
	/// Overwrites only the string slot. Entries of other types under the same key stay, but
	/// GetString sees the string first.
	/// </summary>
	public void SetString(string key, string s, bool checkChars)
	{
		if (key != null && key.Length > 0)
		{
			int hash = DEJenkinsHash.ComputeHash(key);
			if (strings == null)
				strings = new Dictionary<int, string>();
			
			strings[hash] = s;
		}
	}
	
	public void SetString(string key, string s)
	{
		SetString(key, s, true);
	}

	/// <summary>
	/// Looks in floats first, then widens an int, so a value set with SetInt can be read as a
	/// float.
	/// </summary>
	public float GetFloat(string key, float defaultValue)
	{
		if (key == null || key.Length == 0)
			return defaultValue;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		if (floats != null && floats.ContainsKey(hash))
		{
			return floats[hash];
		}
		else if (ints != null && ints.ContainsKey(hash))
		{
			return ints[hash];
		}
		else
		{
			return defaultValue;
		}
	}

	public float GetFloat(string key)
	{
		return GetFloat(key, 0f);
	}

	public void SetFloat(string key, float b)
	{
		if (key != null && key.Length > 0)
		{
			int hash = DEJenkinsHash.ComputeHash(key);
			if (floats == null)
				floats = new Dictionary<int, float>();

			floats[hash] = b;
		}
	}

	/// <summary>
	/// Needs both halves: X under the plain key's hash and Y under the hash of key plus the suffix.
	/// If either is missing, defaultValue comes back. Ints are not consulted here.
	/// </summary>
	public Vector2 GetVector2(string key, Vector2 defaultValue)
	{
		if (key == null || key.Length == 0 || floats == null)
			return defaultValue;

		int hashX = DEJenkinsHash.ComputeHash(key);
		int hashY = DEJenkinsHash.ComputeHash(key + "_deobjectDataV2Y");

		if (floats.ContainsKey(hashX) && floats.ContainsKey(hashY))
		{
			float x = floats[hashX];
			float y = floats[hashY];
			return new Vector2(x, y);
		}
		return defaultValue;
	}

	public Vector2 GetVector2(string key)
	{
		return GetVector2(key, Vector2.zero);
	}

	/// <summary>
	/// X goes under the plain key, so GetFloat(key) also returns v.x. Y goes under the suffixed
	/// key, and RemoveKey removes both.
	/// </summary>
	public void SetVector2(string key, Vector2 v)
	{
		if (key != null && key.Length > 0)
		{
			int hashX = DEJenkinsHash.ComputeHash(key);
			int hashY = DEJenkinsHash.ComputeHash(key + "_deobjectDataV2Y");
			
			if (floats == null)
				floats = new Dictionary<int, float>();
			
			floats[hashX] = v.x;
			floats[hashY] = v.y;
		}
	}

	public void SetCurrencyType(string key, DECurrencyType currencyType)
	{
		// The enum is stored as its int value in ints.
		SetInt(key, (int)currencyType);
	}
	
	public DECurrencyType GetCurrencyType(string key)
	{
		DECurrencyType defaultValue = DECurrencyType.INVALID;
		
		return GetCurrencyType(key, defaultValue);
	}
	
	/// <summary>
	/// defaultValue is kept only when the key is absent from every dictionary. Otherwise the value
	/// read by GetInt is cast to the enum.
	/// </summary>
	public DECurrencyType GetCurrencyType(string key, DECurrencyType defaultValue)
	{
		DECurrencyType ret = defaultValue;
		
		if (ContainsKey(key))
			ret = (DECurrencyType)GetInt(key);
		
		return ret;
	}

	public void SetString(int col, int row, string s)
	{
		string key = col + "_" + row;
		SetString(key, s);
	}

	/// <summary>
	/// Returns null, not an empty string, for a missing cell, unlike GetString(key).
	/// </summary>
	public string GetString(int col, int row)
	{
		string key = col + "_" + row;
		
		if (ContainsKey(key))
			return GetString(key);
		else
			return null;
	}

	public void SetDate(string key, System.DateTime date)
	{
		// Only Ticks is stored, so a DateTime rebuilt from it by GetDate has Kind Unspecified.
		SetLong(key, date.Ticks);
	}

	public System.DateTime GetDate(string key)
	{
		return GetDate(key, DateTime.MinValue);
	}
	/// <summary>
	/// A missing key makes GetLong return defaultValue.Ticks, which gives back an equal
	/// defaultValue. Negative tick counts are logged and replaced by defaultValue.
	/// </summary>
	public System.DateTime GetDate(string key, DateTime defaultValue)
	{
		long dateTicks = GetLong(key, defaultValue.Ticks);
		
		if (dateTicks < 0)
		{
			DEDebug.LogError("Invalid date!");
			return defaultValue;
		}
		else
		{
			return new System.DateTime(dateTicks);
		}
	}

	public void SetTimeSpan(string key, System.TimeSpan timeSpan)
	{
		SetLong(key, timeSpan.Ticks);
	}

	public System.TimeSpan GetTimeSpan(string key, TimeSpan defaultValue)
	{
		// Negative tick counts are valid for TimeSpan, so unlike GetDate there is no range check.
		long timeTicks = GetLong(key, defaultValue.Ticks);

		return new TimeSpan(timeTicks);
	}

	public System.TimeSpan GetTimeSpan(string key)
	{
		return GetTimeSpan(key, TimeSpan.Zero);
	}

	/// <summary>
	/// Returns the stored instance, not a copy, so changes to it are part of this object. Returns
	/// null for a missing key, an empty key or no nested data at all.
	/// </summary>
	public DEObjectData GetData(string key)
	{
		if (key == null || key.Length == 0 || dataDict == null)
			return null;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		if (dataDict.ContainsKey(hash))
		{
			return dataDict[hash];
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// A null data removes the entry instead of storing null, so nested values set through this
	/// method are never null when WriteBytes recurses into them. The dictionary is created even
	/// when data is null.
	/// </summary>
	public void SetData(string key, DEObjectData data)
	{
		if (key != null && key.Length > 0)
		{
			int hash = DEJenkinsHash.ComputeHash(key);
			if (dataDict == null)
				dataDict = new Dictionary<int, DEObjectData>();

			if (data != null)
			{
				dataDict[hash] = data;
			}
			else if (dataDict.ContainsKey(hash))
			{
				dataDict.Remove(hash);
			}
		}
	}
	
	/// <summary>
	/// Counts keys name+"0", name+"1" and so on until the first gap. For example, "item0", "item1"
	/// and "item3" give 2. A key of any type counts.
	/// </summary>
	public int CountItems(string name)
	{
		int count = 0;
		while (ContainsKey(name + count))
		{
			count++;
		}
		return count;
	}
	
	/// <summary>
	/// Remove the given indexed data item, at index. All items in arrays are re-indexed to maintain indexed array integrity. 
	/// This function will only work for indexed items (like those given by the serializer): "0", "1", "2", etc.
	/// </summary>
	public bool RemoveIndexedDataItem(int index)
	{
		// Shifts nested data down one slot, with index+1 moving to index, index+2 to index+1 and
		// so on, until the next slot is missing. For keys "0", "1" and "2" with index 1, "2" is
		// copied into "1", the loop ends at 3, and "2" is removed, leaving "0" and "1".
		int curIndex = index + 1;
		while (ContainsKey("" + index) &&
			   ContainsKey("" + curIndex))
		{
			DEObjectData data = GetData("" + curIndex);
			if (data != null)
			{
				SetData((curIndex - 1) + "", data);
			}
			else
			{
				// Entries already shifted before this point stay shifted, so the indices can now
				// hold a duplicate.
				DEDebug.LogError("RemoveIndexedDataItem can only be used for indexed data elements. Object may be in an invalid state!!!");
				return false;
			}
			curIndex++;
		}
		
		// curIndex-1 is the last slot reached. After a shift it holds a copy of its neighbour, and
		// with nothing to shift it is the index itself, which is removed if present. A false
		// result means index was not there.
		if (ContainsKey("" + (curIndex - 1)))
		{
			RemoveKey("" + (curIndex - 1));
			return true;
		}
		else
		{
			return false;
		}
	}
	
	//*** Standardized (de)serialization techniques ***//
	
	private class DataContained
	{
		/// <summary>
		/// Bits of the flag byte that starts every object in the binary form. Each set bit means a
		/// section of that kind follows, in the fixed order the readers expect. Bytes marks ints
		/// from 0 to 255 stored as single bytes, which are read back into ints.
		/// </summary>
		public const byte UTF8Strings 	= 1 << 0;
		public const byte UTF16Strings 	= 1 << 1;
		public const byte Ints 			= 1 << 2;
		public const byte Longs 		= 1 << 3;
		public const byte Floats 		= 1 << 4;
		public const byte DataDicts 	= 1 << 5;
		public const byte Bytes			= 1 << 6;
		public const byte BytesArrays 	= 1 << 7;
	}

	/// <summary>
	/// Serializes obj with ProtoBuf and keeps the result as one byte array under "serializedBytes"
	/// in a new object. A null obj gives null.
	/// </summary>
	public static DEObjectData ToData<T>(T obj)
	{
		if (obj == null)
			return null;
		
		MemoryStream stream = new MemoryStream();
		Serializer.Serialize<T>(stream, obj);
		// MemoryStream.ToArray still works after Close, so taking the bytes after closing is fine.
		stream.Close();
		
		DEObjectData data = new DEObjectData();
		byte[] bytes = stream.ToArray();
		data.SetBytes("serializedBytes", bytes);

		return data;
	}

	/// <summary>
	/// Reverses ToData. Null data, no "serializedBytes" entry or a ProtoBuf exception is logged and
	/// gives default(T).
	/// </summary>
	public static T FromData<T>(DEObjectData data)
	{
		if (data == null)
		{
			DEDebug.LogError("data is null");
			return default(T);
		}
		
		byte[] bytes = data.GetBytes("serializedBytes");
		if (bytes != null)
		{
			try
			{
				MemoryStream stream = new MemoryStream(bytes);
				T obj = Serializer.Deserialize<T>(stream);
				
				return obj;
			}
			catch(Exception e)
			{
				DEDebug.LogErrorWithStackTrace("Unable to deserialize data with ProtoBuf. Exception: " + e.ToString());
				return default(T);
			}
		}
		else
		{
			DEDebug.LogError("Deserialization error");
			return default(T);
		}
	}
	
	/// <summary>
	/// Base64 of ToBytes(), so FromString(ToString()) rebuilds an equal tree. GetString also uses
	/// this to show nested data.
	/// </summary>
	override public string ToString()
	{
		byte[] bytes = ToBytes();
		return Convert.ToBase64String(bytes);
	}
	
	/// <summary>
	/// Null or empty input gives null. Text that is not valid Base64 makes Convert.FromBase64String
	/// throw a FormatException.
	/// </summary>
	public static DEObjectData FromString(string s)
	{
		if (s != null && s.Length > 0)
		{
			byte[] bytes = Convert.FromBase64String(s);
			return FromBytes(bytes);
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Reads only the first byte, the format version, without parsing the rest. Null or empty input
	/// gives -1.
	/// </summary>
	public static int GetDataVersion(byte[] bytes)
	{
		if (bytes != null && bytes.Length > 0)
		{
			DEBufferReader reader = new DEBufferReader(bytes);
			return reader.ReadByte();
		}else{
			return -1;
		}
	}
	/// <summary>
	/// The version byte selects the reader. An unknown version is logged and null is returned, so
	/// callers must handle null.
	/// </summary>
	public static DEObjectData FromBytes(byte[] bytes)
	{
		DEObjectData data = null;
		
		DEBufferReader reader = new DEBufferReader(bytes);
		byte version = reader.ReadByte();

		switch (version)
		{
			case 0:
				data = FromBytes_V0(reader);
				break;
			case 1:
				data = FromBytes_V1(reader);
				break;
			default:
				DEDebug.LogErrorWithStackTrace("Invalid DEObjectData Version: " + version + " unable to deserialize!");
				break;
		}
		
		return data;
	}

	/// <summary>
	/// 0 selects the legacy layout with a warning, and any other number gives the current layout.
	/// </summary>
	public byte[] ToBytes(int versionFormat)
	{
		switch (versionFormat)
		{
			case 0:
			{
				//Legacy support for older formats (useful if you need to deploy a downgrade)
				DEDebug.LogWarning("Encoding data in version 0");
				return ToBytes_V0();
			}
			default:
			{
				//Default to latest format
				return ToBytes();
			}
		}
	}

	/// <summary>
	/// The writer comes from a pool and goes back through Release, so the bytes are taken with
	/// GetBytes before the writer is released.
	/// </summary>
	public byte[] ToBytes()
	{
		DEBufferWriter writer = DEBufferWriter.Get();
		writer.AddByte(dataLayoutVersion);
		WriteBytes(writer);
		byte[] bytes = writer.GetBytes();
		DEBufferWriter.Release(writer);
		return bytes;
	}

	/// <summary>
	/// Layout: one flag byte, then for each present section an int count followed by that many
	/// entries of an int key and a value. Nested objects recurse into the same writer, each with
	/// its own flag byte and no version byte.
	/// </summary>
	void WriteBytes(DEBufferWriter writer)
	{
		// The flag byte is not known until all sections are written, so a zero byte is reserved
		// here and overwritten at this position at the end.
		int dataContainedPos = writer.GetBuffer().nextPos;
		byte dataContained = 0;
		writer.AddByte(0);
		
		if (strings != null && strings.Count > 0)
		{
			writer.AddInt(strings.Count);
			dataContained |= DataContained.UTF8Strings;
			
			foreach (var entry in strings)
			{
				writer.AddInt(entry.Key);
				writer.AddStringAsUTF8(entry.Value);
			}
		}
		// Splits ints by value. 200 goes into the Bytes section as one byte, while 300 or -1 goes
		// into the Ints section as a full int. Both are read back into ints.
		if (ints != null && ints.Count > 0)
		{
			List<KeyValuePair<int, int>> intList = null;
			List<KeyValuePair<int, int>> byteList = null;
			foreach (var entry in ints)
			{
				if (entry.Value >= 0 && entry.Value < 256)
				{
					if (byteList == null)
						byteList = new List<KeyValuePair<int, int>>();
					byteList.Add(entry);
				}
				else
				{
					if (intList == null)
						intList = new List<KeyValuePair<int, int>>();
					intList.Add(entry);
				}
			}
			
			if (intList != null && intList.Count > 0)
			{
				writer.AddInt(intList.Count);
				dataContained |= DataContained.Ints;
				
				for (int i = 0; i < intList.Count; i++)
				{
					writer.AddInt(intList[i].Key);
					writer.AddInt(intList[i].Value);
				}
			}
			
			if (byteList != null && byteList.Count > 0)
			{
				writer.AddInt(byteList.Count);
				dataContained |= DataContained.Bytes;
				
				for (int i = 0; i < byteList.Count; i++)
				{
					writer.AddInt(byteList[i].Key);
					writer.AddByte((byte)byteList[i].Value);
				}
			}
		}
		if (floats != null && floats.Count > 0)
		{
			writer.AddInt(floats.Count);
			dataContained |= DataContained.Floats;
			
			foreach (var entry in floats)
			{
				writer.AddInt(entry.Key);
				writer.AddFloat(entry.Value);
			}
		}
		if (longs != null && longs.Count > 0)
		{
			writer.AddInt(longs.Count);
			dataContained |= DataContained.Longs;
			
			foreach (var entry in longs)
			{
				writer.AddInt(entry.Key);
				writer.AddLong(entry.Value);
			}
		}
		// Each nested object writes its own flag byte and sections inline, right after its key.
		if (dataDict != null && dataDict.Count > 0)
		{
			writer.AddInt(dataDict.Count);
			dataContained |= DataContained.DataDicts;
			
			foreach (var entry in dataDict)
			{
				writer.AddInt(entry.Key);
				entry.Value.WriteBytes(writer);
			}
		}
		// Each array is written as its length followed by its bytes one at a time.
		if (byteArrays != null && byteArrays.Count > 0)
		{
			writer.AddInt(byteArrays.Count);
			dataContained |= DataContained.BytesArrays;
			
			foreach (var entry in byteArrays)
			{
				writer.AddInt(entry.Key);
				writer.AddInt(entry.Value.Length);
				for (int i = 0; i < entry.Value.Length; i++)
				{
					writer.AddByte(entry.Value[i]);
				}
			}
		}
		
		writer.GetBuffer().SetByteAtPos(dataContainedPos, dataContained);
	}

	/// <summary>
	/// Reads sections in exactly the order WriteBytes writes them: UTF-8 strings, ints, byte-sized
	/// ints, floats, longs, nested data and byte arrays. Any change to that order must be made in
	/// both places.
	/// </summary>
	private static DEObjectData FromBytes_V1(DEBufferReader reader)
	{
		DEObjectData data = new DEObjectData();
		byte dataContained = reader.ReadByte();
		
		// The current writer never sets UTF16Strings, so this bit is only logged here.
		if ((dataContained & DataContained.UTF16Strings) != 0)
		{
			DEDebug.LogErrorWithStackTrace("V1 doesn't support UTF16 strings!");
		}
		if ((dataContained & DataContained.UTF8Strings) != 0)
		{
			int numTotalStrings = reader.ReadInt();
			for (int i = 0; i < numTotalStrings; i++)
			{
				int key = reader.ReadInt();
				string value = reader.ReadStringStoredAsUTF8();
				
				if (data.strings == null)
					data.strings = new Dictionary<int, string>();
				// The indexer is used instead of Add, so a repeated key in the input keeps its
				// last value instead of throwing.
				data.strings[key] = value;
			}
		}
		if ((dataContained & DataContained.Ints) != 0)
		{
			int numTotalInts = reader.ReadInt();
			for (int i = 0; i < numTotalInts; i++)
			{
				int key = reader.ReadInt();
				int value = reader.ReadInt();
				
				if (data.ints == null)
					data.ints = new Dictionary<int, int>();
				data.ints[key] = value;
			}
		}
		if ((dataContained & DataContained.Bytes) != 0)
		{
			int numTotalBytes = reader.ReadInt();
			for (int i = 0; i < numTotalBytes; i++)
			{
				int key = reader.ReadInt();
				// Byte-sized values go back into the same ints dictionary as the Ints section, so
				// callers never see the split.
				int value = reader.ReadByte();

				if (data.ints == null)
					data.ints = new Dictionary<int, int>();
				data.ints[key] = value;
			}
		}
		if ((dataContained & DataContained.Floats) != 0)
		{
			int numTotalFloats = reader.ReadInt();
			for (int i = 0; i < numTotalFloats; i++)
			{
				int key = reader.ReadInt();
				float value = reader.ReadFloat();
				
				if (data.floats == null)
					data.floats = new Dictionary<int, float>();
				data.floats[key] = value;
			}
		}
		if ((dataContained & DataContained.Longs) != 0)
		{
			int numTotalLongs = reader.ReadInt();
			for (int i = 0; i < numTotalLongs; i++)
			{
				int key = reader.ReadInt();
				long value = reader.ReadLong();
				
				if (data.longs == null)
					data.longs = new Dictionary<int, long>();
				data.longs[key] = value;
			}
		}
		if ((dataContained & DataContained.DataDicts) != 0)
		{
			int numTotalDataDicts = reader.ReadInt();
			for (int i = 0; i < numTotalDataDicts; i++)
			{
				int key = reader.ReadInt();
				// The child's flag byte and sections follow inline in the same reader, with no
				// version byte, so V1 is called directly.
				DEObjectData dataDictElem = DEObjectData.FromBytes_V1(reader);
				
				if (data.dataDict == null)
					data.dataDict = new Dictionary<int, DEObjectData>();
				data.dataDict[key] = dataDictElem;
			}
		}
		if ((dataContained & DataContained.BytesArrays) != 0)
		{
			int numTotalByteArrays = reader.ReadInt();
			for (int i = 0; i < numTotalByteArrays; i++)
			{
				int key = reader.ReadInt();
				int numElems = reader.ReadInt();
				// A pooled list collects the bytes and is copied out with ToArray before it is
				// released, so the stored array does not share storage with the pool.
				List<byte> bytes = DEObjectPools.byteListPool.Get();
				for (int j = 0; j < numElems; j++)
				{
					bytes.Add(reader.ReadByte());
				}
				
				if (data.byteArrays == null)
					data.byteArrays = new Dictionary<int, byte[]>();
				data.byteArrays[key] = bytes.ToArray();
				DEObjectPools.byteListPool.Release(bytes);
			}
		}
		
		return data;
	}

	/// <summary>
	/// Legacy reader. It matches FromBytes_V1 except that a UTF-16 string section comes first and
	/// both string sections use the legacy string readers. Nested objects recurse with V0.
	/// </summary>
	private static DEObjectData FromBytes_V0(DEBufferReader reader)
	{
		DEObjectData data = new DEObjectData();
		byte dataContained = reader.ReadByte();
		
		if ((dataContained & DataContained.UTF16Strings) != 0)
		{
			int numTotalStrings = reader.ReadInt();
			for (int i = 0; i < numTotalStrings; i++)
			{
				int key = reader.ReadInt();
				string value = reader.ReadStringStoredAsUnicode_Legacy();
				
				if (data.strings == null)
					data.strings = new Dictionary<int, string>();
				data.strings[key] = value;
			}
		}
		if ((dataContained & DataContained.UTF8Strings) != 0)
		{
			int numTotalStrings = reader.ReadInt();
			for (int i = 0; i < numTotalStrings; i++)
			{
				int key = reader.ReadInt();
				string value = reader.ReadStringStoredAsUTF8_Legacy();
				
				if (data.strings == null)
					data.strings = new Dictionary<int, string>();
				data.strings[key] = value;
			}
		}
		if ((dataContained & DataContained.Ints) != 0)
		{
			int numTotalInts = reader.ReadInt();
			for (int i = 0; i < numTotalInts; i++)
			{
				int key = reader.ReadInt();
				int value = reader.ReadInt();
				
				if (data.ints == null)
					data.ints = new Dictionary<int, int>();
				data.ints[key] = value;
			}
		}
		if ((dataContained & DataContained.Bytes) != 0)
		{
			int numTotalBytes = reader.ReadInt();
			for (int i = 0; i < numTotalBytes; i++)
			{
				int key = reader.ReadInt();
				int value = reader.ReadByte();

				if (data.ints == null)
					data.ints = new Dictionary<int, int>();
				data.ints[key] = value;
			}
		}
		if ((dataContained & DataContained.Floats) != 0)
		{
			int numTotalFloats = reader.ReadInt();
			for (int i = 0; i < numTotalFloats; i++)
			{
				int key = reader.ReadInt();
				float value = reader.ReadFloat();
				
				if (data.floats == null)
					data.floats = new Dictionary<int, float>();
				data.floats[key] = value;
			}
		}
		if ((dataContained & DataContained.Longs) != 0)
		{
			int numTotalLongs = reader.ReadInt();
			for (int i = 0; i < numTotalLongs; i++)
			{
				int key = reader.ReadInt();
				long value = reader.ReadLong();
				
				if (data.longs == null)
					data.longs = new Dictionary<int, long>();
				data.longs[key] = value;
			}
		}
		if ((dataContained & DataContained.DataDicts) != 0)
		{
			int numTotalDataDicts = reader.ReadInt();
			for (int i = 0; i < numTotalDataDicts; i++)
			{
				int key = reader.ReadInt();
				DEObjectData dataDictElem = DEObjectData.FromBytes_V0(reader);
				
				if (data.dataDict == null)
					data.dataDict = new Dictionary<int, DEObjectData>();
				data.dataDict[key] = dataDictElem;
			}
		}
		if ((dataContained & DataContained.BytesArrays) != 0)
		{
			int numTotalByteArrays = reader.ReadInt();
			for (int i = 0; i < numTotalByteArrays; i++)
			{
				int key = reader.ReadInt();
				int numElems = reader.ReadInt();
				List<byte> bytes = DEObjectPools.byteListPool.Get();
				for (int j = 0; j < numElems; j++)
				{
					bytes.Add(reader.ReadByte());
				}
				
				if (data.byteArrays == null)
					data.byteArrays = new Dictionary<int, byte[]>();
				data.byteArrays[key] = bytes.ToArray();
				DEObjectPools.byteListPool.Release(bytes);
			}
		}
		
		return data;
	}

	/// <summary>
	/// Writes version byte 0 and the legacy layout, which FromBytes reads back through
	/// FromBytes_V0.
	/// </summary>
	public byte[] ToBytes_V0()
	{
		DEBufferWriter writer = DEBufferWriter.Get();
		writer.AddByte(0);
		WriteBytes_V0(writer);
		byte[] bytes = writer.GetBytes();
		DEBufferWriter.Release(writer);
		return bytes;
	}

	/// <summary>
	/// Same flag-byte layout as WriteBytes, except that strings are split into a UTF-16 section and
	/// a UTF-8 section using the legacy encoders.
	/// </summary>
	void WriteBytes_V0(DEBufferWriter writer)
	{
		int dataContainedPos = writer.GetBuffer().nextPos;
		byte dataContained = 0;
		writer.AddByte(0);
		
		if (strings != null)
		{
			int UTF8StringCount = 0;
			int UTF16StringCount = 0;
			
			// Pooled arrays requested at length 1 grow by doubling. For example, 5 strings grow 1,
			// 2, 4, 8, and the counters, not the lengths, mark the filled slots.
			KeyValuePair<int, string>[] UTF8StringArr = DEObjectPools.intStringKeyPairArrayPool.Get(1);
			KeyValuePair<int, string>[] UTF16StringArr = DEObjectPools.intStringKeyPairArrayPool.Get(1);
			
			foreach (var entry in strings)
			{
				// Strings the legacy UTF-8 check accepts go to the UTF-8 section and the rest go
				// to the UTF-16 section. The UTF-16 section is written first because FromBytes_V0
				// reads it first.
				if (DEBufferWriter.CanBeRepresentedAsUTF8_Legacy(entry.Value))
				{
					if (UTF8StringArr.Length < UTF8StringCount + 1)
					{
						Array.Resize(ref UTF8StringArr, UTF8StringArr.Length * 2);
					}
					UTF8StringArr[UTF8StringCount++] = entry;
				}
				else
				{
					if (UTF16StringArr.Length < UTF16StringCount + 1)
					{
						Array.Resize(ref UTF16StringArr, UTF16StringArr.Length * 2);
					}
					UTF16StringArr[UTF16StringCount++] = entry;
				}
			}
			
			if (UTF16StringCount > 0)
			{
				writer.AddInt(UTF16StringCount);
				dataContained |= DataContained.UTF16Strings;
				for (int i = 0; i < UTF16StringCount; i++)
				{
					writer.AddInt(UTF16StringArr[i].Key);
					writer.AddStringAsUnicode_Legacy(UTF16StringArr[i].Value);
				}
			}
			if (UTF8StringCount > 0)
			{
				writer.AddInt(UTF8StringCount);
				dataContained |= DataContained.UTF8Strings;
				for (int i = 0; i < UTF8StringCount; i++)
				{
					writer.AddInt(UTF8StringArr[i].Key);
					writer.AddStringAsUTF8_Legacy(UTF8StringArr[i].Value);
				}
			}
			
			// The arrays go back to the pool only after both sections are written, since they are
			// read until then.
			DEObjectPools.intStringKeyPairArrayPool.Release(UTF8StringArr);
			DEObjectPools.intStringKeyPairArrayPool.Release(UTF16StringArr);
		}
		if (ints != null && ints.Count > 0)
		{
			List<KeyValuePair<int, int>> intList = null;
			List<KeyValuePair<int, int>> byteList = null;
			foreach (var entry in ints)
			{
				if (entry.Value >= 0 && entry.Value < 256)
				{
					if (byteList == null)
						byteList = new List<KeyValuePair<int, int>>();
					byteList.Add(entry);
				}
				else
				{
					if (intList == null)
						intList = new List<KeyValuePair<int, int>>();
					intList.Add(entry);
				}
			}
			
			if (intList != null && intList.Count > 0)
			{
				writer.AddInt(intList.Count);
				dataContained |= DataContained.Ints;
				
				for (int i = 0; i < intList.Count; i++)
				{
					writer.AddInt(intList[i].Key);
					writer.AddInt(intList[i].Value);
				}
			}
			
			if (byteList != null && byteList.Count > 0)
			{
				writer.AddInt(byteList.Count);
				dataContained |= DataContained.Bytes;
				
				for (int i = 0; i < byteList.Count; i++)
				{
					writer.AddInt(byteList[i].Key);
					writer.AddByte((byte)byteList[i].Value);
				}
			}
		}
		if (floats != null && floats.Count > 0)
		{
			writer.AddInt(floats.Count);
			dataContained |= DataContained.Floats;
			
			foreach (var entry in floats)
			{
				writer.AddInt(entry.Key);
				writer.AddFloat(entry.Value);
			}
		}
		if (longs != null && longs.Count > 0)
		{
			writer.AddInt(longs.Count);
			dataContained |= DataContained.Longs;
			
			foreach (var entry in longs)
			{
				writer.AddInt(entry.Key);
				writer.AddLong(entry.Value);
			}
		}
		if (dataDict != null && dataDict.Count > 0)
		{
			writer.AddInt(dataDict.Count);
			dataContained |= DataContained.DataDicts;
			
			foreach (var entry in dataDict)
			{
				writer.AddInt(entry.Key);
				// Children use the V0 writer too, so the whole tree is in the legacy layout that
				// FromBytes_V0 expects.
				entry.Value.WriteBytes_V0(writer);
			}
		}
		if (byteArrays != null && byteArrays.Count > 0)
		{
			writer.AddInt(byteArrays.Count);
			dataContained |= DataContained.BytesArrays;
			
			foreach (var entry in byteArrays)
			{
				writer.AddInt(entry.Key);
				writer.AddInt(entry.Value.Length);
				for (int i = 0; i < entry.Value.Length; i++)
				{
					writer.AddByte(entry.Value[i]);
				}
			}
		}
		
		writer.GetBuffer().SetByteAtPos(dataContainedPos, dataContained);
	}
}
