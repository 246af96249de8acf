/*
 * Keeps released objects in a list and hands them out last-in first-out, creating a new object
 * only when the list is empty. The optional hook runs on every object Get returns, whether new or
 * reused. Release ignores null and any object already in the list.
 */
using System.Collections.Generic;

public class DEObjectPool<T> where T: new()
{
	private List<T> availableObjects= new List<T>();

	public delegate void HookDelegate(T o);

	 public DEObjectPool() {
	}

	public DEObjectPool(HookDelegate allocateHook) {
		this.allocateHook = allocateHook;
	}

	private HookDelegate allocateHook;
	public T Get() {
		if (availableObjects.Count == 0) {
			availableObjects.Add(new T());
		}

		T res = availableObjects[availableObjects.Count - 1];
		availableObjects.RemoveAt(availableObjects.Count - 1);
		if (allocateHook != null) {
			allocateHook(res);
		}
		return res;
	}

	public void Release(T o) {
		if (o == null) {
			return;
		}
		if (availableObjects.Contains(o) == false) {
			availableObjects.Add(o);
		}
	}
}
