public class DEDefaultGameState
{
	public static string defaultGameState = string.Empty;
	
	public static DEGameState Create()
	{
		DEGameState world = new DEGameState();
		
		world.lastRemovableGiven = DE.serverNow;
	    
		return world;
	}
}
