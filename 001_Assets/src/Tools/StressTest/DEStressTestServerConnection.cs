/*
 * Server connection whose player key and game state id are read from the DEStressTestClient given
 * to its constructor.
 */
using UnityEngine;

public class DEStressTestServerConnection : DEServerConnection
{
	private DEStressTestClient stressTestClient;

    public DEStressTestServerConnection(ClientSession clientSession, DEStressTestClient stressTestClient) : base(clientSession)
    {
		this.stressTestClient = stressTestClient;
    }

    protected override int GetPlayersGameStateId()
    {
		return stressTestClient.GetGameStateId();
    }

    protected override string GetPlayerKey()
    {
		return stressTestClient.GetPlayerKey();
    }
}
