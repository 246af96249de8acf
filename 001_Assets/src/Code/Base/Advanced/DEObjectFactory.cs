/*
 * Maps object type id strings to constructors, so saved or message data can be turned into live
 * objects by name. The static constructor registers the ids listed there before first use.
 * Register stores a creator keyed by the id's string hash code; Create looks that hash up, builds
 * the object and casts it to the requested type. Several ids share a class, and the created object
 * reports the type id its class defines: DEObject_Club built from "club" reports "embassy".
 * CreateProjectile builds a projectile through Create, aims it from its owner and adds it to the
 * owner's world.
 */
using System.Collections.Generic;

public static class DEObjectFactory
{
	public delegate DEObjectBase ObjectCreator();
	
	/// <summary>
	/// Keyed by string hash code rather than by the id itself, so two ids with equal hash codes
	/// cannot both be registered.
	/// </summary>
	public static Dictionary<int, ObjectCreator> creators = new Dictionary<int, ObjectCreator>();
	
	/// <summary>
	/// The launch offset used when the owner supplies no animation point.
	/// </summary>
	private static readonly UnityEngine.Vector3 defaultProjectileOffset = new UnityEngine.Vector3(0,0,0.25f);
	
	static DEObjectFactory() {
		Register<DEObject_Unit_DerHammer>("derHammer");
		Register<DEObject_Unit_Thief>("thief");
		Register<DEObject_Unit_Wrecker>("wrecker");
		Register<DEObject_Unit_Soldier>("soldier");
		Register<DEObject_Unit_Sniper>("sniper");
		Register<DEObject_Unit_Medic>("medic");
		Register<DEObject_Unit_DemExp>("demexp");
		Register<DEObject_Unit_Grenadier>("grenadier");
		
		Register<DEObject_Wall>("wall");
		Register<DEObject_Road>("connection");
		Register<DEObject_LawOffice>("lawOffice");
		Register<DEObject_House>("barracks");
		Register<DEObject_House>("house");
		
		Register<DEObject_GuardTower>("guardtower");
		Register<DEObject_MachineGun>("machinegun");
		Register<DEObject_Mortar>("mortar");
		
		Register<DEObject_Hutch>("hutch");
		Register<DEObject_Bunker>("bunker");
		
		Register<DEObject_TopPlayerStatue>("topPlayerStatue");
		Register<DEObject_LeaderboardStatue>("leaderboardStatue");
		
		Register<DEObject_Prison>("prison");
		
		Register<DEObject_Unit_NPC_Builder>("builder");
		Register<DEObject_Removable>("removable");
		
		Register<DEObject_Trap_Jaws>("trap_jaws");
		Register<DEObject_Trap_Mine>("trap_mine");
		
		Register<DEObject_Projectile_Shot>("projectile_shot", false);
		Register<DEObject_Projectile_Grenade>("projectile_grenade", false);
		Register<DEObject_Projectile_Mortar>("projectile_mortar", false);
		
		Register<DEObject_Cannon>("cannon");
		Register<DEObject_MissileSilo>("missile_silo");
		
		Register<DEObject_Unit_Missile>("missile");
		
		Register<DEObject_Vehicle_CopCar>("copcar");
		Register<DEObject_Vehicle_CarBomb>("carbomb");
		Register<DEObject_Vehicle_BBVan>("bbvan");
		
		Register<DEObject_RoadBlock>("road_block");
		Register<DEObject_Scrapyard>("scrapyard");
		Register<DEObject_Garage>("garage");
		
		Register<DEObject_Projectile_MachineGunShot>("projectile_machinegunshot", false);
		
		Register<DEObject_Lab>("extractorLifeForce");
		Register<DEObject_Warehouse>("storageLifeForce");
		Register<DEObject_Vehicle_Van>("forcesdeployer");
		Register<DEObject_Club>("embassy");
		Register<DEObject_Shop>("extractorSilver");
		Register<DEObject_Bank>("storageSilver");
		Register<DEObject_Mansion>("highCommand");
		
		Register<DEObject_Lab>("lab");
		Register<DEObject_Warehouse>("warehouse");
		Register<DEObject_Vehicle_Van>("van");
		Register<DEObject_Club>("club");
		Register<DEObject_Shop>("shop");
		Register<DEObject_Bank>("bank");
		Register<DEObject_Mansion>("mansion");
		Register<DEObject_Shop>("extractorMetalOre");
		Register<DEObject_Bank>("storageMetalOre");
		
		Register<DEObject_Prison>("workshop");
		Register<DEObject_LawOffice>("trainingCamp");
	}
	
	/// <summary>
	/// Shorthand for the two-argument form with registerSpreadsheet set to true.
	/// </summary>
	public static bool Register<T>(string objectTypeId) where T : DEObjectBase, new()
	{
		return Register<T>(objectTypeId, true);
	}
	
	public static bool Register<T>(string objectTypeId, bool registerSpreadsheet) where T : DEObjectBase, new()
	{
		// Null ids and ids shorter than two characters are rejected with false.
		if(objectTypeId == null || objectTypeId.Length < 2) {
			DEDebug.LogError("Invalid objectTypeId");
			return false;
		}
		
		int hash = objectTypeId.GetHashCode();
		
		if(creators.ContainsKey(hash)) {
			DEDebug.LogError("Creator already registered!");
			return false;
		}
		
		// Each call of the stored creator builds a new instance, so one registration serves any
		// number of objects.
		creators.Add(hash, new ObjectCreator(delegate () {
			return new T();
		}));
		
		return true;
	}
	
	/// <summary>
	/// objectTypeId must be non-null, since its hash code is taken directly. Returns null, with a
	/// logged error, both for an unregistered id and for a registered id whose class is not a T.
	/// </summary>
	public static T Create<T>(string objectTypeId) where T : DEObject
	{
		T obj = null;
		
		int hash = objectTypeId.GetHashCode();
		
		if(creators.ContainsKey(hash)) {
			obj = creators[hash]() as T;
		}
		
		if(obj == null) {
			DEDebug.LogError("Error creating with objectTypeId='" + objectTypeId + "' as " + typeof(T).Name);
		}
		
		return obj;
	}
	
	public static DEObject Create(string objectTypeId)
	{
		return Create<DEObject>(objectTypeId);
	}
	
	/// <summary>
	/// owner must be non-null, because its spreadsheet, position and world are all used.
	/// </summary>
	public static DEObject_Projectile CreateProjectile(string objectTypeId, DEObject owner, DEObject target, bool isFromAttackingFaction)
	{
		DEObject_Projectile obj = Create<DEObject_Projectile>(objectTypeId);
		
		if(obj == null) {
			DEDebug.LogError("Unable to create projectile: " + objectTypeId);
			return null;
		}
		
		obj.owner = owner;
		obj.target = target;
		
		// Damage is read from the owner's spreadsheet once, at creation.
		obj.damageCaused = owner.spreadsheet.damagePerAttack;
		
		// Units may overwrite this offset with the "out" point of their current animation frame.
		// Other owners fire from their position shifted 0.25 on z.
		UnityEngine.Vector3 attackPointOffset = defaultProjectileOffset;
		if(owner is DEObject_Unit) {
			(owner as DEObject_Unit).animPlayer.Get3DPointFromCurrentFrame("out", ref attackPointOffset);
		}
		
		
		UnityEngine.Vector3 pos = owner.position3D + attackPointOffset;
		obj.SetPosition(pos);
		
		obj.isFromAttackingFaction = isFromAttackingFaction;
		
		// Adding to the world comes last, after owner, target, damage, position and faction are
		// set.
		owner.world.AddObject(obj);
		
		return obj;
	}
}
