using UnityEngine;
using System.Collections.Generic;

public static class DEJenkinsHash
{
	/// <summary>
	/// Maps each hash to the first string that produced it. It grows with every distinct key and is
	/// never cleared.
	/// </summary>
	static Dictionary<int, string> allStrings = new Dictionary<int, string>();
 
    public static int ComputeHash(string key) {
		int hash = _ComputeHash(key);
		int hashKey = hash;

		if (allStrings.ContainsKey(hashKey)) {
			string a = allStrings[hashKey];
			// On a collision the error is only logged, and both strings still get the same hash.
			if (a != key) {
				DEDebug.LogErrorWithStackTrace("ERROR: Hash collision with strings: "
				+ "a=" + a + " "
				+ "b=" + key);
			}
		}
		else {
			allStrings.Add(hashKey, key);
		}
		return hash;
	}
    //computes the joaats hash for the string Key, generating a 32 bit value, assuming char are 8 bit
    private static int _ComputeHash(string key) {
		//hash function: mostly bit shifting operations
		uint hash = 0;
		for (int i = 0; i < key.Length; i++) {
		    // Only the low 8 bits of each char are used, so chars above U+00FF fold onto lower
		    // values.
		    hash += (byte)(key[i]);
		    hash += (hash << 10);
		    hash ^= (hash >> 6);			
		}
		
        hash += (hash << 3);
        hash ^= (hash >> 11);
        hash += (hash << 15);
		
		return (int)hash;
    } //end ComputeHash()
}
