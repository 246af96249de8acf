using UnityEngine;

namespace Priralin {
public class UISprite3DPoint {
	public string id;
	public Vector3 point;

	/// <summary>
	/// Vector3 is a struct, so this returns a copy of point.
	/// </summary>
	public Vector3 Get() {
		return point;
	}
}
}
