namespace Priralin {
/// <summary>
/// invalid is the first member, so a default-initialised UIAxis is invalid.
/// </summary>
public enum UIAxis {
	invalid,
	horizontal,
	vertical,
	both
}
}
