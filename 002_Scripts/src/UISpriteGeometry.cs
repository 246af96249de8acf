using System.Collections.Generic;

namespace Priralin {
public class UISpriteGeometry {
	public List<UISprite3DPoint> points = new List<UISprite3DPoint>();

	public int pointCount {
		get { return points.Count; }
	}

	public UISprite3DPoint GetPointByIndex(int index) {
		// An out-of-range index throws, as List indexing does.
		return points[index];
	}

	public UISprite3DPoint GetPointById(string id) {
		// The first point with the id wins. No match gives null.
		for (int i = 0; i < points.Count; i++) {
			if (points[i].id == id)
				return points[i];
		}
		return null;
	}
}
}
