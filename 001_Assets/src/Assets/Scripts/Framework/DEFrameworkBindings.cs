/*
 * Startup hook that only forwards to GCDefaultGameState.Init.
 */
using Priralin;

public static class DEFrameworkBindings
{
	public static void Init()
	{
		GCDefaultGameState.Init();
	}
}
