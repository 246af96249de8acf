using UnityEngine;

namespace Priralin {
/// <summary>
/// Shared UI colours, with RGBA components in the 0 to 1 range.
/// </summary>
public static class UIColor {
	public static readonly Color green = new Color(0.35f, 0.75f, 0.2f, 1.0f);
}
}
