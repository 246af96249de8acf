using System.Collections.Generic;

public class DEObjectArrayPool<T> where T : new()
{
	/// <summary>
	/// The list is static, so every pool of the same T shares the same free arrays.
	/// </summary>
	private static List<T[]> availableObjects = new List<T[]>();

	public T[] Get(int minSize) {
		if (availableObjects.Count == 0) {
			availableObjects.Add(new T[minSize]);
		}

		T[] res = null;

		// Returns the most recently released array whose length is at least minSize.
		for (int i = availableObjects.Count - 1; i >= 0; i--) {
			if (availableObjects[i].Length >= minSize) {
				res = availableObjects[i];
				availableObjects.RemoveAt(i);
				return res;
			}
		}

		//We didn't find a large enough array, so take the last one, and replace it with one of at least the size we need

		res = availableObjects[availableObjects.Count - 1];
		availableObjects.RemoveAt(availableObjects.Count - 1);

		// When even the last array is too small, it is dropped and a new array of exactly minSize
		// is returned.
		if (res.Length < minSize) {
			res = new T[minSize];
		}

		return res;
	}

	public void Release(T[] l) {
		if (l == null) {
			return;
		}
		// Checking with Contains stops a double release from handing out the same array twice.
		if (availableObjects.Contains(l) == false) {
			availableObjects.Add(l);
		}
	}

}
