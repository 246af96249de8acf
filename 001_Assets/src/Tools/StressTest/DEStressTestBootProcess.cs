/// <summary>
/// Boot process for a stress test client: the device identifier, player key and game state id that
/// the boot reads and writes are all delegated to the DEStressTestClient passed in, not stored
/// here.
/// </summary>
public class DEStressTestBootProcess : DEBootProcess
{
	private DEStressTestClient stressTestClient;
	
	public DEStressTestBootProcess(DEServerConnection serverConnection, DEStressTestClient stressTestClient) : base(serverConnection)
	{
		this.stressTestClient = stressTestClient;
	}
	
	protected override string GetDeviceIdentifier()
	{
		return stressTestClient.GetDeviceIdentifier();
	}
	
	protected override void SetGameStateId(int gameStateId)
	{
		stressTestClient.SetGameStateId(gameStateId);
	}
	
	protected override void SetPlayerKey(string playerKey)
	{
		stressTestClient.SetPlayerKey(playerKey);
	}
	
	protected override string GetPlayerKey()
	{
		return stressTestClient.GetPlayerKey();
	}
	
	protected override int GetGameStateId()
	{
		return stressTestClient.GetGameStateId();
	}
}
