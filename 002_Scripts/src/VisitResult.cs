namespace Priralin {
/// <summary>
/// The names in each group share one value, so only three results exist (0, 1, 2).
/// </summary>
public enum VisitResult {
	Continue,
	CONTINUE = Continue,
	KeepVisiting = Continue,
	VISIT_SUBTREE = Continue,
	AcceptDescendants = Continue,
	searchingChildren = Continue,

	DontDescend,
	SKIP_SUBTREE = DontDescend,
	SUPPRESS_SUBTREE = DontDescend,
	STOP = DontDescend,

	Abort
}
}
