/// <summary>
/// The game client's binding for the default game state (DEFrameworkBindings.Init). The client uses DEDefaultGameState as it is:
/// DEDefaultGameState.Create() builds the offline town and nothing reads DEDefaultGameState.defaultGameState, so there is nothing to set.
/// </summary>
public static class GCDefaultGameState
{
	public static void Init()
	{
	}
}
