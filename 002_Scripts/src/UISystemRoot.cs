using UnityEngine;

namespace Priralin {
public static class UISystemRoot {
	private static GameObject _root;

	// Parent of the GameObjects of DrawCalls that have no DrawCall ancestor
	public static GameObject root {
		get {
			// A destroyed root compares equal to null in Unity, so a new root is made.
			if (_root == null)
				_root = new GameObject("UISystemRoot");
			return _root;
		}
	}
}
}
