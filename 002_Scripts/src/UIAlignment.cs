namespace Priralin {
/// <summary>
/// A closed set of instances compared by reference. The private constructor means no other values
/// exist.
/// </summary>
public sealed class UIAlignment {
	public static readonly UIAlignment none = new UIAlignment();
	public static readonly UIAlignment topLeft = new UIAlignment();
	public static readonly UIAlignment top = new UIAlignment();
	public static readonly UIAlignment topRight = new UIAlignment();
	public static readonly UIAlignment centerLeft = new UIAlignment();
	public static readonly UIAlignment center = new UIAlignment();
	public static readonly UIAlignment centerRight = new UIAlignment();
	public static readonly UIAlignment bottomLeft = new UIAlignment();
	public static readonly UIAlignment bottom = new UIAlignment();
	public static readonly UIAlignment bottomRight = new UIAlignment();

	private UIAlignment() {
	}

	// Accepts "center"/"centre", "top", "left", "top left", "left top", "bottom right", ...; anything else is none.
	public static UIAlignment FromString(string s) {
		// s must not be null. GetAlignment maps a null align to topLeft before calling.
		s = s.ToLower();
		bool t = s.Contains("top"), b = s.Contains("bottom"), l = s.Contains("left"), r = s.Contains("right");

		// Top and bottom are checked before left and right. "top bottom" gives top and "left
		// right" gives centerLeft.
		if (t)
			return l ? topLeft : (r ? topRight : top);
		if (b)
			return l ? bottomLeft : (r ? bottomRight : bottom);
		if (l)
			return centerLeft;
		if (r)
			return centerRight;

		return s.Contains("cent") ? center : none;
	}
}
}
