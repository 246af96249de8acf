/*
 * Keeps a list of DataConvertible items and serializes it as a DEObjectData keyed by position, so
 * three items become keys "0", "1" and "2". Reading goes the other way, rebuilding each item
 * through the static FromData(DEObjectData) that the item type must declare.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

public class DataItemList<T> where T: DataConvertible
{
	public List<T> list = new List<T>();

	public int count
	{
		get
		{
			return list.Count;
		}
	}

	/// <summary>
	/// Null items are dropped, so count only counts stored items.
	/// </summary>
	public void Add(T item)
	{
		if(item != null)
		{
			list.Add(item);
		}
	}

	public T GetAt(int index)
	{
		if (index >= list.Count) 
		{
			DEDebug.LogError("Invalid index!");
			return default(T);
		}

		return list[index];
	}

	public DEObjectData ToData()
	{
		DEObjectData data = new DEObjectData();
		for (int i = 0; i < count; i++)
		{
			data.SetData(i.ToString(), GetAt(i).ToData());
		}

		return data;
	}

	public override string ToString()
	{
		return ToData().ToString();
	}

	public static DataItemList<T> FromData(DEObjectData data)
	{
		if (data == null)
		{
			return null;
		}

		int i = 0;
		DataItemList<T> output = new DataItemList<T>();
		// Reads keys "0", "1", and so on until the first missing one; null entries are skipped but
		// still advance the index.
		while(data.ContainsKey(i.ToString()))
		{
			DEObjectData itemData = data.GetData(i.ToString());
			if (itemData != null)
			{
				// If T lacks that static method the whole result is null, not a partial list.
				MethodInfo methodInfo = typeof(T).GetMethod("FromData", new System.Type[] {typeof(DEObjectData)});
				if (methodInfo == null)
				{
					DEDebug.LogError("methodInfo = null");
					return null;
				}
				T item = (T)methodInfo.Invoke(null, new object[] {itemData});
				if (item != null)
				{
					output.Add(item);
				}
			}

			i++;
		}

		return output;
	}

	public static DataItemList<T> FromString(string s)
	{
		DEObjectData data = DEObjectData.FromString(s);
		return DataItemList<T>.FromData(data);
	}
}
