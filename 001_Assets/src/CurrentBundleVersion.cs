/// <summary>
/// Exposes one fixed version string that callers can read but not reassign.
/// </summary>
public static class CurrentBundleVersion {
  public static readonly string version = "31";
}
