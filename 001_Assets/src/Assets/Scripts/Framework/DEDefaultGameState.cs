using UnityEngine;

public class DEDefaultGameState
{
	public static string defaultGameState = string.Empty;
	
	// A new player's town: the mansion, a builder's hut, a house, a warehouse and the prison (unit research)
	public static DEGameState Create()
	{
		DEGameState world = new DEGameState();
		
		world.lastRemovableGiven = DE.serverNow;
		Place(world, "mansion", new Vector2(25, 25));
		Place(world, "hutch", new Vector2(19.5f, 25.5f));
		Place(world, "house", new Vector2(30.5f, 25.5f));
		Place(world, "storageLifeForce", new Vector2(25, 31));
		Place(world, "prison", new Vector2(25, 17));
	    
		return world;
	}

	public static DEObject Place(DEGameState world, string objectTypeId, Vector2 position)
	{
		DEObject obj = DEObjectFactory.Create(objectTypeId);
		obj.world = world;
		obj.id = world.NextFixedObjectId();
		obj.SetPosition(position);
		obj.AlignToGrid();
		obj.RestoreHitpoints();
		world.AddObject(obj);
		return obj;
	}
}
