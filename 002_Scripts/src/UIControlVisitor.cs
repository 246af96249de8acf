namespace Priralin {
public interface UIControlVisitor {
	/// <summary>
	/// Continue descends into the children, DontDescend skips them and Abort ends the whole walk.
	/// </summary>
	VisitResult Visit(UIControl c, int depth);
}
}
