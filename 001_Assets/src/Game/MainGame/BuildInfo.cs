namespace Priralin
{
	// The development build number: the revision part of the game assembly's version (0 on release builds).
	public static class BuildInfo
	{
		public static readonly int localVersion = System.Math.Max(0, typeof(BuildInfo).Assembly.GetName().Version.Revision);
	}
}
