namespace Priralin {
public enum UISystemQualitySettings {
	eUISystemQualitySettings_Low,
	eUISystemQualitySettings_Standard,
	eUISystemQualitySettings_High,
	/// <summary>
	/// HIGH is another name for eUISystemQualitySettings_High (2), not a fourth level.
	/// </summary>
	HIGH = eUISystemQualitySettings_High
}
}
