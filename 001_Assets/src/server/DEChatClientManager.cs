/*
 * Holds one public and one group chat client statically, recreating both on Reset and updating
 * them together.
 */
using Priralin;

public static class DEChatClientManager
{
	private static DEChatClient _publicClient;
	private static DEChatClient _groupClient;

	public static DEChatClient publicClient { get { return _publicClient; } }
	public static DEChatClient groupClient { get { return _groupClient; } }
	
	public static void Reset()
	{
		// The constructor flag is the only difference between the two clients.
		_publicClient = new DEChatClient(true);
		_groupClient = new DEChatClient(false);
	}

	public static void Update()
	{
		// While the boot screen is current, neither client updates.
		if(Game.currentScreen is GameScreen_Boot)
		{
		}
		else
		{
			groupClient.Update();
			publicClient.Update();
		}
	}
}
