/// <summary>
/// Per-player counters kept with the game state (DEGameState "gameStats", protobuf-serialized).
/// singlePlayerLevelInfo is indexed by single player level index and is filled in by the server.
/// </summary>
[ProtoBuf.ProtoContract]
public class DEGameStats
{
	[ProtoBuf.ProtoMember(1)]
	public int attacksWon;
	[ProtoBuf.ProtoMember(2)]
	public int defensesWon;
	[ProtoBuf.ProtoMember(3)]
	public int revengesWon;
	[ProtoBuf.ProtoMember(4)]
	public int donatedTroops;
	[ProtoBuf.ProtoMember(5)]
	public int receivedTroops;
	[ProtoBuf.ProtoMember(6)]
	public int snitchCount;
	[ProtoBuf.ProtoMember(7)]
	public int snitchedOnCount;
	[ProtoBuf.ProtoMember(8)]
	public int totalCurrencyASpend;
	[ProtoBuf.ProtoMember(9)]
	public int totalCurrencyBSpend;
	[ProtoBuf.ProtoMember(10)]
	public int totalSpecialCurrencyCollectedFromMap;
	[ProtoBuf.ProtoMember(11)]
	public DESinglePlayerLevelInfo[] singlePlayerLevelInfo;

	public void ResetAll()
	{
		attacksWon = 0;
		defensesWon = 0;
		revengesWon = 0;
		donatedTroops = 0;
		receivedTroops = 0;
		snitchCount = 0;
		snitchedOnCount = 0;
		totalCurrencyASpend = 0;
		totalCurrencyBSpend = 0;
		totalSpecialCurrencyCollectedFromMap = 0;
		singlePlayerLevelInfo = null;
	}
}
