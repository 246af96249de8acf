/*
 * Holds one player's world: its object list, currencies, group membership, shield, henchman and
 * battle settings, and converts it to and from DEObjectData. Changes arrive as message records
 * through ProcessMessages and ProcessMessage, which dispatch on the "id" string either to a
 * ProcessMessage_ handler or to the object named by "objectId". AddObject and Remove only queue
 * objects into pending lists. ProcessAddAndRemoveLists flushes those lists at the start of Update,
 * the retreat and kill passes, and after loading. Time rules read the now property, so battle mode
 * and forced times use their own clock. Soft currencies live in storage objects and are summed or
 * withdrawn across them; the premium currency is the gold field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class DEGameState {
    
    /// <summary>
    /// Starts at 100, and FromData uses the same default when "totalPoints" is missing.
    /// </summary>
    public int    totalPoints  = 100;
    /// <summary>
    /// -1 means no group. Update clears the three protection ids while this stays negative, and
    /// ProcessMessage_JoinGroup accepts only ids above zero.
    /// </summary>
    public int    groupId      = -1;
    
    /// <summary>
    /// Counter behind NextFixedObjectId. It is pre-incremented, so the first fixed id is 1 and ids
    /// grow upward. FromData raises it to the largest loaded id so later creations do not reuse
    /// one.
    /// </summary>
    public int    lastFixedStructureId = 0;
    
    /// <summary>
    /// Counter behind NextTemporaryObjectId. It is pre-decremented, so temporary ids run -1, -2,
    /// ... and never meet the positive fixed ids. ToData does not write it, so it starts again at 0
    /// after every load.
    /// </summary>
    public int    lastTemporaryObjectId  = 0;

    public string        groupName             = null;

    /// <summary>
    /// Promote and demote step this enum between its _Min and _Max members, and a kick resets it to
    /// _Min.
    /// </summary>
    public PlayerSummary.GroupStatus groupStatus = PlayerSummary.GroupStatus._Min;

    /// <summary>
    /// Premium balance. It changes only through SpendGold and GiveGold. FromData reads it from
    /// "gold", or from "runes" when "gold" is absent.
    /// </summary>
    private int _gold = 0;
    public int gold {
        get {
            return _gold;
        }
    }

    public string playerName = null;

    /// <summary>
    /// While set, the now property returns battleDateTime instead of server time. ToData writes
    /// this flag and battleDateTime only while it is true.
    /// </summary>
    public bool battleMode = false;

    /// <summary>
    /// Set to true by StartRetreat after the non-friendly units have been switched to the retreat
    /// state.
    /// </summary>
    public bool retreatStarted = false;

    public bool singlePlayerMission = false;

    /// <summary>
    /// Shield cooldown end times, indexed by DEProtectionType.id. Null means no cooldown is
    /// running. StartShieldCooldown creates the array, and ToData sets it back to null once every
    /// entry has passed.
    /// </summary>
    public DateTime[] shieldCooldownExpiries;

    public DateTime lastRemovableGiven = DateTime.MinValue;

    public DEGameState attacker = null;

    /// <summary>
    /// Descriptor list read by ProcessMessage_DeployReinforcements. It must be set before a
    /// "deployReinforcements" message, or that handler logs an error and deploys nothing.
    /// </summary>
    public DEObjectData reinforcementsData;

    /// <summary>
    /// Holds delivered order ids in consecutive slots "order_0", "order_1", .... The first empty or
    /// missing slot ends the list for every reader.
    /// </summary>
    private DEObjectData deliveredPurchases = null;

    private DEBattleSummary _battleSummary = null;

    private DEObjectives _objectives = null;

    public int flockingPointCounter = 0;

    /// <summary>
    /// The clock used in battle mode. It is saved only while battleMode is set.
    /// </summary>
    public DateTime battleDateTime = DateTime.MinValue;

    /// <summary>
    /// ToData writes this only while it is still in the future, so an expired shield loads back as
    /// DateTime.MinValue.
    /// </summary>
    public DateTime shieldExpiresOn = DateTime.MinValue;

    /// <summary>
    /// Saved only while still in the future, like shieldExpiresOn; once passed, it loads back as
    /// DateTime.MinValue.
    /// </summary>
    public DateTime bannedFromChatUntil = DateTime.MinValue;
    
    /// <summary>
    /// Saved and loaded under the key "dateFirstPlayed", not under its field name.
    /// </summary>
    public DateTime dateCreated = DateTime.MinValue;

    /// <summary>
    /// Zero once the shield has expired, never negative. It is measured against now, so battle time
    /// applies in battle mode.
    /// </summary>
    public TimeSpan shieldTimeLeft{ get { 
        return shieldExpiresOn > now ? shieldExpiresOn.Subtract(now) : TimeSpan.Zero; 
    }}

    public bool isBannedFromChat{ get { 
        return bannedFromChatUntil > now;
    }}

    /// <summary>
    /// Created on first read. GetFinalBattleSummary works on a copy rather than on this instance.
    /// </summary>
    public DEBattleSummary  battleSummary {
        get {
            if ( _battleSummary == null ) {
                _battleSummary = new DEBattleSummary();
            }

            return _battleSummary;
        }
    }

    /// <summary>
    /// Created on first read. ToData checks the backing field, so "objectives" is written only
    /// after something has touched this property or a load has filled it.
    /// </summary>
    public DEObjectives objectives {
        get {
            if ( _objectives == null ) {
                _objectives = new DEObjectives();
            }
            return _objectives;
        }
    }

    /// <summary>
    /// Parsed from the first mansion's spreadsheet string "raidCost", with "0 G" as the fallback.
    /// With no mansion it is parsed from "0 C". Each read parses the string again, so code that
    /// reads it twice parses it twice.
    /// </summary>
    public DECurrencyAmount   raidCost{ get {
        DEObject_Mansion mansion = RetrieveFirst< DEObject_Mansion >();
        if ( mansion != null ) {
            return DECurrencyAmount.FromString( mansion.spreadsheet.GetString( "raidCost", "0 G" ) );
        }
        else {
            return DECurrencyAmount.FromString( "0 C" );
        }
    } }

    /// <summary>
    /// FromData replaces this only for worlds that are not single-player levels and have a
    /// "gameStats" entry; otherwise the fresh instance stays.
    /// </summary>
    public DEGameStats             gameStats = new DEGameStats();

    private int    _updateCount    = 0;

    /// <summary>
    /// Incremented once at the end of each Update. SetUpdateCount overwrites it directly.
    /// </summary>
    public int    updateCount{ get {
        return _updateCount;
    }}

    public void SetUpdateCount( int c ) {
        _updateCount = c;
    }

    /// <summary>
    /// The flags and ids from here through disableChatReporting live in attachedData instead of
    /// fields. They persist through ToData's "attachedData" entry without keys of their own, and
    /// each getter supplies its own default when the key is missing.
    /// </summary>
    public bool unlimitedBuildings{ get {
        return attachedData.GetBool( "unlimitedBuildings", false );
    } set {
        attachedData.SetBool( "unlimitedBuildings", value );
    } }

    public bool unlockAllUnits{ get {
        return attachedData.GetBool( "unlockAllUnits", false );
    } set {
        attachedData.SetBool( "unlockAllUnits", value );
    } }

    public bool unlockAllHenchmen{ get {
        return attachedData.GetBool( "unlockAllHenchmen", false );
    } set {
        attachedData.SetBool( "unlockAllHenchmen", value );
    } }

    /// <summary>
    /// The only flag in this group whose default is true, so troops lost in battle are deducted
    /// unless the flag is cleared.
    /// </summary>
    public bool deductKilledTroops{ get {
        return attachedData.GetBool( "deductKilledTroops", true );
    } set {
        attachedData.SetBool( "deductKilledTroops", value );
    } }

    public bool unlimitedUnits{ get {
        return attachedData.GetBool( "unlimitedUnits", false );
    } set {
        attachedData.SetBool( "unlimitedUnits", value );
    } }


    public bool forceLeaveDefendingUnits{ get {
        return attachedData.GetBool( "forceLeaveDefendingUnits", false );
    } set {
        attachedData.SetBool( "forceLeaveDefendingUnits", value );
    } }

    /// <summary>
    /// The three protection ids default to -1, and Update forces all three back to -1 on every tick
    /// while groupId is negative.
    /// </summary>
    public int protectorId{ get {
        return attachedData.GetInt( "protectorId", -1 );
    } set {
        attachedData.SetInt( "protectorId", value );
    } }

    public int protectorHenchmanId{ get {
        return attachedData.GetInt( "protectorHenchmanId", -1 );
    } set {
        attachedData.SetInt( "protectorHenchmanId", value );
    } }

    public int protectedId{ get {
        return attachedData.GetInt( "protectedId", -1 );
    } set {
        attachedData.SetInt( "protectedId", value );
    } }

    public bool disableChatReporting{ get {
        return attachedData.GetBool( "disableChatReporting", false );
    } set {
        attachedData.SetBool( "disableChatReporting", value );
    } }

    /// <summary>
    /// The mansion level times the watch-back multiplier, truncated. For example, level 5 with a
    /// multiplier of 1.5 gives 7. With no mansion the result is 0. CalcUnitsToSendToProtect spends
    /// this value as a housing-space budget.
    /// </summary>
    public int numberOfGangstersToSendWhenProtecting { get {
        DEObject_Mansion mansion = RetrieveFirst< DEObject_Mansion >();
        if ( mansion == null ) {
            return 0;
        }
        return (int)( mansion.level * DE.settings.watchBackUnitsToSendMultiplier );
    } }

    public int               worldId    = -1;

    /// <summary>
    /// -2 is the starting value. ProcessMessage_HireHenchman moves it to -1 when a
    /// tutorial-complete message arrives, and values of zero or more are the hired henchman's id.
    /// ToData saves it only when it differs from -2, so FromData's default of -2 restores the
    /// unsaved case.
    /// </summary>
    private int              _henchmanId = -2;

    public int               henchmanId{ get { return _henchmanId; } }

    /// <summary>
    /// Null for both -2 and -1; DEHenchmen is consulted only for ids of zero or more.
    /// </summary>
    public DEHenchman        henchman{ get { return 
        _henchmanId < 0 ? null : DEHenchmen.Get( _henchmanId );
    } }

    public DateTime          lastTimeSnitched{ get { 
        return attachedData.GetDate( "lastTimeSnitched" );
    } set { 
        attachedData.SetDate( "lastTimeSnitched", value );
    } }

    public bool              goldSecretAwarded{ get { 
        return attachedData.GetBool( "goldSecretAwarded" );
    } set { 
        attachedData.SetBool( "goldSecretAwarded", value );
    } }

    /// <summary>
    /// Becomes negative once the interval has passed. It uses DE.serverNow directly rather than
    /// now, so battle mode and forced time do not affect it.
    /// </summary>
    public TimeSpan          snitchCooldownTimeLeft{ get { 
        DateTime d = lastTimeSnitched;
        return d.Add( DE.snitchTimeInterval ).Subtract( DE.serverNow );
    } }

    private DEObjectData         _attachedData = null;

    /// <summary>
    /// Created empty on first read. SetAttachedData replaces it wholesale, and FromData leaves it
    /// null when the key is absent, so it is recreated here when next read.
    /// </summary>
    public DEObjectData          attachedData{ get {
        if ( _attachedData == null ) {
            _attachedData = new DEObjectData();
        }
        return _attachedData;
    } }

    public void SetAttachedData( DEObjectData data ) {
        _attachedData = data;
    }

    /// <summary>
    /// Checks only the first slot, which MarkOrderAsDelivered always fills before any other.
    /// </summary>
    public bool hasMadePurchases{ get {
        return deliveredPurchases != null && deliveredPurchases.GetString( "order_0" ) != null;
    } }

    /// <summary>
    /// Battle mode takes priority over forceTime. forcedTime is used only outside battle mode with
    /// forceTime set; otherwise the server clock is used.
    /// </summary>
    public DateTime          now{ get {
        if ( battleMode ) {
            return battleDateTime;
        }
        return forceTime ? forcedTime : DE.serverNow;
    } }

    public DateTime forcedTime         = DateTime.MinValue;

    public bool      forceTime         = false;

    private DERandom _random         = null;

    public  DERandom random{ get {
        if ( _random == null ) {
            _random = new DERandom();
        }
        return _random;
    } }

    /// <summary>
    /// A fixed grid of 2500 entries holding the structure that covers each tile, indexed through
    /// Map.PositionToTileIndex. Structures write into it through UpdateNavigationGrid, and
    /// IsWalkable reads it. A null cell is open ground.
    /// </summary>
    private DEObject_Structure[] _navigationGrid = new DEObject_Structure[ 2500 ];

    public  DEObject_Structure[] navigationGrid {
        get {
            return _navigationGrid;
        }
    }
    
    /// <summary>
    /// Pending lists are flushed first, so newly added objects are updated this tick. Objects
    /// created during the loop go into addList and wait for the next tick. Objects removed during
    /// the loop are skipped through the _markedAsRemoved flag that Remove sets at once.
    /// </summary>
    public virtual void Update() {
        ProcessAddAndRemoveLists();

        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObjectBase obj = objects[ x ];
            if ( !obj._markedAsRemoved ) {
                obj.Update();
            }
        }
        
        // Without a group there can be no protector links, so the three attachedData ids are reset
        // on every tick.
        if ( groupId < 0 ) {
            protectedId      = -1;
            protectorId      = -1;
            protectorHenchmanId = -1;
        }
        
        _updateCount++;
    }

    /// <summary>
    /// Uses the same flush-then-loop pattern as Update, but only for NPC units, and without the
    /// group reset or the update counter.
    /// </summary>
    public virtual void UpdateNPCs() {
        ProcessAddAndRemoveLists();

        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObjectBase obj = objects[ x ];
            if ( obj is DEObject_Unit_NPC && !obj._markedAsRemoved ) {
                obj.Update();
            }
        }
    }

    /// <summary>
    /// Only units that are not friendly, not marked for removal and still alive switch to the
    /// retreat state. The flag is set even when no unit qualified.
    /// </summary>
    public void StartRetreat() {
        ProcessAddAndRemoveLists();

        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Unit unit = objects[ x ] as DEObject_Unit;
            if ( unit != null && !unit._markedAsRemoved && !unit.friendly && unit.hitPoints > 0 ) {
                unit.stateMachine.SetState( DEObject_UnitState.Retreat );
            }
        }
        retreatStarted = true;
    }


    /// <summary>
    /// Uses the same filter as StartRetreat. Hit points are set to zero before the death state is
    /// entered.
    /// </summary>
    public void KillAttackingUnits() {
        ProcessAddAndRemoveLists();

        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Unit unit = objects[ x ] as DEObject_Unit;
            if ( unit != null && !unit._markedAsRemoved && !unit.friendly && unit.hitPoints > 0 ) {
                unit.hitPoints = 0;
                unit.stateMachine.SetState( DEObject_UnitState.Death );
            }
        }
    }

    /// <summary>
    /// Passes this state as the raiding world with battle id -1, which gets past
    /// GetFinalBattleSummary's check that rejects only 0 and null. Friendly units get Victory when
    /// the summary's win flag is set and non-friendly units get the opposite. Units with no hit
    /// points keep their state. Unlike the retreat and kill passes, this one does not flush the
    /// pending lists.
    /// </summary>
    public void SetUnitsBattleEndedState() {
        bool          attackerVictory = GetFinalBattleSummary( this, -1, 0, 0 ).attackerWon;
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Unit unit = objects[ x ] as DEObject_Unit;
            if ( unit != null && unit.hitPoints > 0 ) {
                if ( unit.friendly ) {
                    unit.stateMachine.SetState( attackerVictory ? DEObject_UnitState.Victory : DEObject_UnitState.Defeat );
                } else {
                    unit.stateMachine.SetState( attackerVictory ? DEObject_UnitState.Defeat : DEObject_UnitState.Victory );
                }
            }
        }
    }

    /// <summary>
    /// The main list. Searches, counts, saves and currency moves walk it in order, so its order
    /// decides which storage is filled or drained first and which object RetrieveFirst returns.
    /// </summary>
    private List< DEObjectBase > objects = new List< DEObjectBase >();

    /// <summary>
    /// A mirror of the units in objects, kept in step by ProcessAddAndRemoveLists and DoRemove.
    /// UnitCount and GetUnitByIndex read it, so they see only flushed units.
    /// </summary>
    private List< DEObject_Unit > objects_Units = new List< DEObject_Unit >();

    /// <summary>
    /// Pending additions. Null when empty; AddObject creates it on demand.
    /// </summary>
    private List< DEObjectBase > addList    = null;

    /// <summary>
    /// Pending removals. Null when empty; Remove creates it on demand.
    /// </summary>
    private List< DEObjectBase > removeList = null;

    /// <summary>
    /// Unit storages are inserted at the front of the main list and everything else goes at the
    /// back, so storages come before other objects in every later scan. Additions are applied
    /// before removals, so an object added and removed in the same batch ends up gone. Each pending
    /// list is set to null after use.
    /// </summary>
    public void ProcessAddAndRemoveLists() {
        if ( addList != null ) {
            for ( int x = 0 ; x < addList.Count ; x++ ) {
                DEObjectBase obj = addList[ x ];
                if ( obj is DEObject_UnitStorage ) {
                    objects.Insert( 0, obj );
                }
                else {
                    objects.Add( obj );
                }
                if ( obj is DEObject_Unit ) {
                    objects_Units.Add( obj as DEObject_Unit );
                }
            }
            addList = null;
        }
        if ( removeList != null ) {
            for ( int x = 0 ; x < removeList.Count ; x++ ) {
                DEObjectBase obj = removeList[ x ];
                DoRemove( obj );
            }
            removeList = null;
        }
    }

    /// <summary>
    /// For example, with lastFixedStructureId at 7 this returns 8 and leaves the counter at 8.
    /// </summary>
    public int   NextFixedObjectId(){
        return ++lastFixedStructureId;
    }
    /// <summary>
    /// Starting from 0, successive calls return -1, then -2, and so on.
    /// </summary>
    public int   NextTemporaryObjectId(){
        return --lastTemporaryObjectId;
    }

    /// <summary>
    /// Uses outer bounds, so a structure's surrounding margin counts as occupying the area.
    /// </summary>
    public bool HasStructures( FShape area ) {
        return GetObjectInArea< DEObject_Structure >( area, true ) != null;
    }

    public delegate bool DeploymentFunc( Vector2 position );

    /// <summary>
    /// When set, it replaces the whole CanDeployUnitAt check, including the map-edge rule.
    /// </summary>
    public DeploymentFunc customDeploymentFunc = null;

    /// <summary>
    /// Positions on the map edge are always allowed. Otherwise a position is refused when it lies
    /// inside any non-navigable structure's outer bounds with their size grown by 2 on each axis.
    /// Navigable structures never block deployment.
    /// </summary>
    public bool CanDeployUnitAt( Vector2 position ) {

        if ( customDeploymentFunc != null ) {
            return customDeploymentFunc( position );
        }

        if ( Map.IsOnMapEdge( position ) ) {
            return true;
        }
        
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Structure s = objects[ x ] as DEObject_Structure;
            if ( s != null && !s.isNavigable ) {
                FShape_Rect rect = s.outerBounds;
                rect.size += Vector2.one * 2;
                if ( rect.ContainsPoint( position ) ) {
                    return false;
                }
            }
        }
        
        return true;
    }

    /// <summary>
    /// Returns true when any structure other than obj collides with obj's outer bounds. obj itself
    /// is excluded, so the result is the same whether or not obj is already in the world. Null
    /// gives false.
    /// </summary>
    public bool HasOverlappingStructures( DEObject_Structure obj ) {
        if ( obj == null ) {
            return false;
        }
        
        List< DEObject_Structure > structures = GetObjectsInArea< DEObject_Structure >( obj.outerBounds, true );
        if ( structures != null ) {
            for ( int x = 0 ; x < structures.Count ; x++ ) {
                DEObject_Structure structure = structures[ x ];
                if ( structure != obj ) {
                    return true;
                }
            }
        }
        
        return  false;
    }

    /// <summary>
    /// Returns the first match in list order, not the nearest one. Pending additions are not
    /// searched.
    /// </summary>
    public T GetObjectInArea< T >( FShape area, bool useOuterBounds ) where T : DEObject {
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            T obj = objects[ x ] as T;
            if ( obj != null ) {
                FShape shape  = useOuterBounds ? obj.outerBounds : obj.shape;
                if ( shape.Collide( area ) ) {
                    return obj;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null rather than an empty list when nothing collides, so callers must check for null
    /// before iterating.
    /// </summary>
    public List< T > GetObjectsInArea< T >( FShape area, bool userOuterBounds ) where T : DEObject {
        List<T> output = null;
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObjectBase obj = objects[ x ];
            T typedObj = obj as T;
            if ( typedObj != null ) {
                FShape shape  = userOuterBounds ? typedObj.outerBounds : typedObj.shape;
                if ( shape.Collide( area ) ) {
                    if ( output == null ) {
                        output = new List<T>();
                    }
                    output.Add( typedObj );
                }
            }
        }
        return output;
    }

    /// <summary>
    /// Uses the shape rather than the outer bounds, unlike the point queries below.
    /// </summary>
    public T GetObjectInArea< T >( FShape area ) where T : DEObject {
        return GetObjectInArea< T >( area, false );
    }

    public DEObject GetObjectInArea( FShape area ) {
        return GetObjectInArea< DEObject >( area );
    }

    /// <summary>
    /// A point query is a 1 by 1 rectangle at p tested against outer bounds.
    /// </summary>
    public DEObject GetObjectAtPosition( Vector2 p ) {
        return GetObjectInArea< DEObject >( new FShape_Rect( p, new Vector2( 1, 1 ) ), true ); 
    }

    public T GetObjectAtPosition< T >( Vector2 p ) where T : DEObject {
        return GetObjectInArea< T >( new FShape_Rect( p, new Vector2( 1, 1 ) ), true ); 
    }

    /// <summary>
    /// Like GetObjectAtPosition but returns every hit inside a square of squareSize; it also
    /// returns null rather than an empty list.
    /// </summary>
    public List< T > GetObjectsAtPosition< T >( Vector2 p, float squareSize = 1 ) where T : DEObject {
        return GetObjectsInArea< T >( new FShape_Rect( p, new Vector2( squareSize, squareSize ) ), true );
    }

    public delegate bool FindClosestObjectCriteria< T >( DEObject o ) where T : DEObject; 

    /// <summary>
    /// Scans objects of type T and skips navigable structures. For each candidate that passes del,
    /// it measures the squared distance from p to the closest point of the candidate's shape;
    /// squared values keep the same order without square roots. On a tie the earlier object is
    /// kept, and null is returned when nothing matches.
    /// </summary>
    public T FindClosestNonConnectionObjectMatchingCriteria< T >( Vector2 p, FindClosestObjectCriteria< T > del ) where T : DEObject {
        float closestSqrDistance = float.MaxValue;
        T     closestObject      = null;
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            T obj = objects[ x ] as T;
            DEObject_Structure s = obj as DEObject_Structure;
            if ( obj != null && ( s == null || !s.isNavigable ) ) {
                if ( del( obj ) ) {
                    float sqrDist = ( obj.shape.ClosestPoint( p ) - p ).sqrMagnitude;
                    if ( sqrDist < closestSqrDistance ) {
                        closestObject      = obj;
                        closestSqrDistance = sqrDist;
                    }
                }
            }
        }
        return closestObject;
    }

    /// <summary>
    /// A criterion that accepts every object; FindClosestObject uses it to find the nearest
    /// non-navigable T.
    /// </summary>
    static bool MatchAny<T>( DEObject o ) where T : DEObject { return true; }

    public T FindClosestObject< T >( Vector2 p ) where T : DEObject {
        return FindClosestNonConnectionObjectMatchingCriteria< T >( p, MatchAny< T > );
    }

    public T[] GetObjects< T >( T[] output = null ) where T : DEObject {
        return GetObjects< T >( output, -1 );
    }

    /// <summary>
    /// Collects every T from the main list and then from addList into an array that grows by
    /// doubling. The array is returned even when it is longer than the number of matches, so slots
    /// after the last match are null and callers stop at the first null. For example, knownSize -1
    /// starts at length 2, and five matches grow it to 4 and then 8, leaving slots 5 to 7 null.
    /// </summary>
    public T[] GetObjects< T >( T[] output, int knownSize ) where T : DEObject {
        if ( output == null ) {
            if ( knownSize > 0 ) {
                output = new T[ knownSize ];
            } else {
                output = new T[ 2 ];
            }
        }

        int count = 0;
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            T obj = objects[ x ] as T;
            if ( obj != null ) {
                if ( output.Length < count + 1 ) {
                    T[] grown = new T[ output.Length * 2 ];
                    output.CopyTo( grown, 0 );
                    output = grown;
                }
                output[ count ] = obj;
                count++;
            }
        }

        for ( int x = 0 ; addList != null && x < addList.Count ; x++ ) {
            T obj = addList[ x ] as T;
            if ( obj != null ) {
                if ( output.Length < count + 1 ) {
                    T[] grown = new T[ output.Length * 2 ];
                    output.CopyTo( grown, 0 );
                    output = grown;
                }
                output[ count ] = obj;
                count++;
            }
        }

        return output;
    }

    /// <summary>
    /// Clears the object's world link and takes it out of both the main list and the unit mirror.
    /// Null is ignored. Only ProcessAddAndRemoveLists calls this.
    /// </summary>
    private void DoRemove( DEObjectBase o ) {
        if ( o == null ) {
            return;
        }
        o.world = null;
        objects.Remove( o );
        if ( o is DEObject_Unit ) {
            objects_Units.Remove( o as DEObject_Unit );
        }
    }

    /// <summary>
    /// Calls Shutdown on every object in the main list; objects still waiting in addList are not
    /// touched.
    /// </summary>
    public void Shutdown() {
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            objects[ x ].Shutdown();
        }
    }

    /// <summary>
    /// Writes the scalar fields first, then the optional entries only when they are set, then every
    /// object with isSavedWithGameState under "object0", "object1", .... Only objects already
    /// flushed into the main list are written.
    /// </summary>
    public DEObjectData ToData() {
        DEObjectData data = new DEObjectData();
        data.SetInt(    "lastFixedStructureId", lastFixedStructureId );

        if ( battleMode ) {
            data.SetBool( "battleMode", battleMode );
        }
        if ( singlePlayerMission ) {
            data.SetBool( "singlePlayerMission", true );
        }
        // -2 is left out so that FromData's default of -2 brings it back.
        if ( henchmanId != -2 ) {
            data.SetInt( "henchmanId", henchmanId );
        }
        data.SetInt(    "gold", gold );
        data.SetInt(    "worldId", worldId );
        data.SetString( "playerName", playerName );
        data.SetInt(    "totalPoints", totalPoints );
        data.SetData(   "deliveredPurchases", deliveredPurchases );
        data.SetDate(   "lastRemovableGiven", lastRemovableGiven );
        data.SetInt(    "groupId", groupId );
        data.SetString( "groupName", groupName );
        data.SetData(   "gameStats", DEObjectData.ToData( gameStats ) );
        data.SetInt(    "groupStatus", (int)groupStatus );
        data.SetDate(   "dateFirstPlayed", dateCreated );

        if ( _objectives != null ) {
            data.SetData( "objectives", _objectives.ToData() );
        }

        // Expired dates are omitted, and FromData then falls back to DateTime.MinValue.
        if ( shieldExpiresOn > now ) {
            data.SetDate( "shieldExpiresOn", shieldExpiresOn );
        }
        if ( bannedFromChatUntil > now ) {
            data.SetDate( "bannedFromChatUntil", bannedFromChatUntil );
        }
        if ( battleMode ) {
            data.SetDate( "battleDateTime", battleDateTime );
        }
        if ( !attachedData.isEmpty ) {
            data.SetData( "attachedData", attachedData );
        }

        // Once every entry is at or before now, the cooldown array is set to null on the state
        // itself, not only left out of the output. A null array counts as all expired.
        bool allExpired = true;
        for ( int x = 0 ; shieldCooldownExpiries != null && x < shieldCooldownExpiries.Length ; x++ ) {
            if ( shieldCooldownExpiries[ x ] > now ) {
                allExpired = false;
                break;
            }
        }

        if ( allExpired ) {
            shieldCooldownExpiries = null;
        }

        if ( shieldCooldownExpiries != null ) {
            data.SetData( "shieldCooldownExpiries", DEObjectData.ToData( shieldCooldownExpiries ) );
        }

        // index counts only saved objects, so keys stay consecutive even when some objects are
        // skipped. FromData depends on this because it stops at the first missing number.
        int index = 0;
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject obj = objects[ x ] as DEObject;

            if ( obj.isSavedWithGameState ) {
                DEObjectData dataObj = obj.Save();
                data.SetData( "object" + index, dataObj );
                index++;
            }
        }

        return data;
    }

    /// <summary>
    /// Returns null for null data, for an object entry that is not data, or for an unknown
    /// objectTypeId. An object whose Restore fails is only logged and left out. Loaded objects are
    /// queued through AddObject and flushed once at the end, and then every structure writes its
    /// cells into the navigation grid.
    /// </summary>
    public static DEGameState FromData( DEObjectData data ) {

        if ( data == null ) {
            return null;
        }

        DEGameState state = new DEGameState();
        state.battleMode          = data.GetBool( "battleMode" );
        state.singlePlayerMission = data.GetBool( "singlePlayerMission" );
        state.battleDateTime      = data.GetDate( "battleDateTime" );
        state.lastFixedStructureId= data.GetInt(  "lastFixedStructureId" );
        // Older saves keep the premium balance under "runes", which is read only when "gold" is
        // absent.
        state._gold         = !data.ContainsKey( "gold" ) ? data.GetInt( "runes" ) : data.GetInt( "gold" );
        state.worldId             = data.GetInt( "worldId", -1 );
        state.playerName          = data.GetString( "playerName" );
        state.totalPoints         = data.GetInt( "totalPoints", 100 );
        state.deliveredPurchases  = data.GetData( "deliveredPurchases" );
        state.groupId             = data.GetInt( "groupId", -1 );
        state.groupName           = data.GetString( "groupName" );
        state.groupStatus         = (PlayerSummary.GroupStatus)data.GetInt( "groupStatus" );
        state.lastRemovableGiven  = data.GetDate( "lastRemovableGiven" );
        state.bannedFromChatUntil = data.GetDate( "bannedFromChatUntil", DateTime.MinValue );
        state.shieldExpiresOn     = data.GetDate( "shieldExpiresOn", DateTime.MinValue );

        // A missing key gives -2, the same starting value a new state has.
        state._henchmanId         = data.GetInt( "henchmanId", -2 );
        state._attachedData       = !data.ContainsKey( "attachedData" ) ? null : data.GetData( "attachedData" );
        state._objectives         = !data.ContainsKey( "objectives" )   ? null : DEObjectives.FromData( data.GetData( "objectives" ) );


        state.dateCreated = data.GetDate( "dateFirstPlayed", DateTime.MinValue );
        // Single-player levels always keep fresh stats. A "gameStats" entry that fails to convert
        // also leaves a new DEGameStats instead of null.
        if ( !DESinglePlayerLevelInfo.IsSinglePlayerLevel( state.worldId ) && data.ContainsKey( "gameStats" ) ) {
            state.gameStats = DEObjectData.FromData< DEGameStats >( data.GetData( "gameStats" ) );
            if ( state.gameStats == null ) {
                state.gameStats = new DEGameStats();
            }
        }
        
        DEObjectData shieldCooldownExpiriesData = data.GetData( "shieldCooldownExpiries" );
        if ( shieldCooldownExpiriesData != null ) {
            state.shieldCooldownExpiries = DEObjectData.FromData< DateTime[] >( shieldCooldownExpiriesData );
        }
        
        // lastId holds the largest id read so far. A duplicate id is found through RetrieveObject,
        // which also searches the pending addList where earlier objects wait. The duplicate is
        // replaced by lastId + 1, which is written back into the object's data before Restore. For
        // example, ids 5, 3, 5 load as 5, 3, 6.
        int lastId = 0;
        for ( int x = 0 ; data.ContainsKey( "object" + x ) ; x++ ) {
            DEObjectData oData = data.GetData( "object" + x );
            if ( oData == null ) {
                DEDebug.LogError( "Invalid object data (0)" );
                return null;
            }

            int          id    = oData.GetInt( "id" );

            if ( state.RetrieveObject( id ) != null ) {
                lastId++;
                DEDebug.LogWarning( "Reassigning id for object with duplicated id=" + id + " new id=" + lastId + " gameStateId=" + state.worldId );
                id = lastId;
                oData.SetInt( "id", lastId );
            }

            if ( id > lastId ) {
                lastId = id;
            }

            string       oType = oData.GetString( "objectTypeId" );
            
            DEObject obj   = DEObjectFactory.Create( oType );

            // An unknown type aborts the whole load, including objects already read.
            if ( obj == null ) {
                return null;
            }

            obj.world = state;
            
            if ( obj.Restore( oData ) ) {
                state.AddObject( obj );
            } else {
                DEDebug.LogError( "Invalid object data (1)" );
            }
            
        }
        
        // Keeps NextFixedObjectId above every loaded id. For example, a saved counter of 4 with an
        // object whose id is 6 becomes 6.
        if ( state.lastFixedStructureId < lastId ) {
            DEDebug.LogWarning( "Updating lastFixedStructureId to " + lastId + " gameStateId=" + state.worldId );
            state.lastFixedStructureId = lastId;
        }

        // Moves the queued objects into the main list so that ObjectCount and GetObjectByIndex
        // below can see them.
        state.ProcessAddAndRemoveLists();
        
        for ( int x = 0 ; x < state.ObjectCount() ; x++ ) {
            DEObject_Structure obj = state.GetObjectByIndex( x ) as DEObject_Structure;
            if ( obj != null ) {
                obj.UpdateNavigationGrid();
            }
        }
        
        return state;
    } 

    /// <summary>
    /// Null or empty strings, and strings that do not parse into data, give null.
    /// </summary>
    public static DEGameState FromString( string s ) {

        if ( s != null && s.Length > 0 ) {
            DEObjectData data = DEObjectData.FromString( s );
            if ( data != null ) {
                return DEGameState.FromData( data );
            }
        }
        return null;
    }

    /// <summary>
    /// Checks pending additions, the unit mirror and the main list. Objects queued for removal
    /// still count until the lists are flushed.
    /// </summary>
    public bool HasObject( DEObjectBase o ) {
        if ( addList != null && addList.Contains( o ) ) {
            return true;
        }
        if ( o is DEObject_Unit && objects_Units.Contains( o as DEObject_Unit ) ) {
            return true;
        }
        return objects.Contains( o );
    }

    /// <summary>
    /// Sets the world link at once. Any DEObject with id 0 gets a negative temporary id, with a
    /// warning logged for structures. The object is then queued and joins the main list on the next
    /// ProcessAddAndRemoveLists.
    /// </summary>
    public void AddObject( DEObjectBase o ) {
        o.world = this;
        
        if ( o is DEObject && ( o as DEObject ).id == 0 ) {
            if ( o is DEObject_Structure ) {
                DEDebug.LogWarning( "Assigning a temporary id to structure " + o );
            }
            ( o as DEObject ).id = NextTemporaryObjectId();
        }
        
        if ( addList == null ) {
            addList = new List< DEObjectBase >();
        }
        
        addList.Add( o );
    }

    /// <summary>
    /// The mark takes effect at once, so Update and the unit passes skip the object before it is
    /// flushed. A null argument still creates the list but adds nothing to it.
    /// </summary>
    public void Remove( DEObjectBase o ) {
        if ( removeList == null ) {
            removeList = new List< DEObjectBase >();
        }
        if ( o != null ) {
            removeList.Add( o );
            o._markedAsRemoved = true;
        }
    }

    /// <summary>
    /// Also finds objects still waiting in addList.
    /// </summary>
    public DEObject RetrieveObject( int id ) {
        return RetrieveObject< DEObject >( id );
    }
    
    public int ObjectCount() {
        return objects.Count;
    }

    /// <summary>
    /// Counts objects by type id string but leaves out roads whose ownerId is zero or more. Only
    /// roads without an owner count toward the connection limit checked in
    /// ProcessMessage_ImportFromOtherGameState.
    /// </summary>
    public int CountObjectsWithId( string objectTypeId ) {
        int count = 0;
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject obj = objects[ x ] as DEObject;
            if ( obj != null && obj.objectTypeId == objectTypeId ) {
                if ( obj is DEObject_Road && ( obj as DEObject_Road ).ownerId >= 0 ) {
                    continue;
                }
                count++;
            }
        }
        
        return count;
    }
    
    public int CountObjectsOfType< T >() where T : DEObjectBase {
        int count = 0;
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            if ( objects[ x ] is T ) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// n is zero-based. Returns null when fewer than n + 1 objects match.
    /// </summary>
    public T GetNTHObjectOfType< T >( int n ) where T : DEObjectBase {
        int count = 0;
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            T o = objects[ x ] as T;
            if ( o != null ) {
                if ( count == n ) {
                    return o;
                }
                count++;
            }
        }
        return null;
    }
    
    /// <summary>
    /// An index at or past the count is logged and gives null.
    /// </summary>
    public DEObjectBase GetObjectByIndex( int index ) {
        if ( index < objects.Count ) {
            return objects[ index ];
        }
        else {
            DEDebug.LogError( "Invalid object index." );
            return null;
        }
    }

    /// <summary>
    /// Searches the main list first and then the pending additions, so when an id appears in both,
    /// the flushed object is returned.
    /// </summary>
    public T RetrieveObject< T >( int id ) where T : DEObject {
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            T obj = objects[ x ] as T;
            if ( obj != null && obj.id == id ) {
                return obj;
            }
        }

        for ( int x = 0 ; addList != null && x < addList.Count ; x++ ) {
            T obj = addList[ x ] as T;
            if ( obj != null && obj.id == id ) {
                return obj;
            }
        }

        return null;
    }

    /// <summary>
    /// Searches only the main list, so a just-added object is not found until flushed. The
    /// mansion-based values and the club lookups depend on this.
    /// </summary>
    public T RetrieveFirst< T >() where T : DEObjectBase {
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            T o = objects[ x ] as T;
            if ( o != null ) {
                return o;
            }
        }
        return null;
    }

    /// <summary>
    /// Messages are read under the keys "0", "1", ... until the first missing key, and Update runs
    /// before each one, so every message sees the world one tick later. Failed messages are retried
    /// afterwards. For example, if message A fails because it needs B, and B then succeeds, the
    /// retry pass processes A and the call returns true.
    /// </summary>
    public bool ProcessMessages( DEObjectData messages ) {
        if ( messages == null ) {
            return false;
        }
        
        List< DEObjectData > failedMessages = null;
        
        int                  messageIndex   = 0;
        DEObjectData         message;
        while ( messages.ContainsKey( messageIndex.ToString() ) ) {
            Update();
            message = messages.GetData( messageIndex.ToString() );
            if ( !ProcessMessage( message ) ) {
                if ( failedMessages == null ) {
                    failedMessages = new List< DEObjectData >();
                }
                failedMessages.Add( message );
            }
            messageIndex++;
        }

        // Attempt to process failed commands - they often depend on the order of execution 
        bool loopDetectionFlag = false;
        // Each pass retries the failed messages in order until one succeeds, then removes it and
        // starts a new pass. loopDetectionFlag stays true only when a whole pass succeeded none,
        // which ends the loop. The result is true only when no failed message remains.
        while ( failedMessages != null && failedMessages.Count > 0 && !loopDetectionFlag ) {

            DEDebug.Log( "Attempting to process failed messages. Count=" + failedMessages.Count );

            loopDetectionFlag = true;

            for ( int x = 0 ; x < failedMessages.Count ; x++ ) {
                if ( ProcessMessage( failedMessages[ x ] ) ) {
                    failedMessages.RemoveAt( x );
                    loopDetectionFlag = false;
                    break;
                }
            }
        }

        return failedMessages == null || failedMessages.Count == 0;
    }

    /// <summary>
    /// Dispatches on the "id" string. Any id not listed here is passed to the object whose id is in
    /// "objectId", and only when that object is missing does this log and return false. The kill,
    /// retreat and reinforcement branches return true whatever their handlers do.
    /// </summary>
    public bool ProcessMessage( DEObjectData message ) {
        string id = message.GetString( "id" );
        
        if ( id == "create" ) {
            return ProcessMessage_Create( message );
        }
        else if ( id == "importFromOtherGameState" ) {
            return ProcessMessage_ImportFromOtherGameState( message );
        } else if ( id == "killAttackingUnits" ) {
            KillAttackingUnits();
            return true;
        } else if ( id == "retreat" ) {
            StartRetreat();
            return true;
        } else if ( id == "restoreAllStructs" ) {
            return ProcessMessage_RestoreAllStructs( message );
        } else if ( id == "fillCurrencyStorage" ) {
            return ProcessMessage_FillCurrencyStorage( message );
        } else if ( id == "buySoftCurrency" ) {
            return ProcessMessage_BuySoftCurrency( message );
        } else if ( id == "setPlayerName" ) {
            return ProcessMessage_SetPlayerName( message );
        } else if ( id == "inAppPurchase" ) {
            return ProcessMessage_InAppPurchase( message );
        } else if ( id == "claimObjective" ) {
            return objectives.ClaimById( this, message.GetInt( "objectiveId" ) );
        } else if ( id == "group_promote" ) {
            return ProcessMessage_GroupPromote( message );
        } else if ( id == "group_demote" ) {
            return ProcessMessage_GroupDemote( message );
        } else if ( id == "group_kick" ) {
            return ProcessMessage_GroupKick( message );
        } else if ( id == "receive_troops" ) {
            return ProcessMessage_ReceiveTroops( message );
        } else if ( id == "bulk_move" ) {
            return ProcessMessage_BulkMove( message );
        }
        else if ( id == "purchase_shield" ) {
            return ProcessMessage_PurchaseShield( message );
        }
        else if ( id == "hire_henchman" ) {
            return ProcessMessage_HireHenchman( message );
        }
        else if ( id == "fire_henchman" ) {
            return ProcessMessage_FireHenchman( message );
        } 
        else if ( id == "join_group" ) {
            return ProcessMessage_JoinGroup( message );
        } else if ( id == "got_snitched_on" ) {
            return ProcessMessage_GotSnitchedOn( message );
        }
        else if ( id == "did_snitch" ) {
            return ProcessMessage_DidSnitch( message );
        }
        else if ( id == "facebook_liked" || id == "twitter_followed" ) {
            if ( !attachedData.GetBool( id, false ) ) {
                attachedData.SetBool( id, true );
                DepositCurrency( DE.currencyToLikeOrFollow, "settings", id );
                AudioManager.Play( "ui_spend_gold" );
            }
            return true;
        }
        else if ( id == "send_units_to_protect" ) {
            return ProcessMessage_SendUnitsToProtect( message );
        }
        else if ( id == "deployReinforcements" ) {
            ProcessMessage_DeployReinforcements( message );
            return true;
        }
        else if ( id == "removeAll" ) {
            return ProcessMessage_RemoveAll( message );
        }
        else if ( id == "gold_secret" ) {
            return ProcessMessage_GoldSecret( message );
        }
        else if ( id == "protector_henchman_changed" ) {
            return ProcessMessage_ProtectorsHenchmanChanged( message );
        }
        else {
            DEObject obj = RetrieveObject( message.GetInt( "objectId" ) );

            if ( obj != null ) {
                return obj.ProcessMessage( message );
            }
        }

        DEDebug.LogError( "Failed to process message id=" + id );

        return false;
    }

    /// <summary>
    /// Shows a message only when the henchman id actually changes, then stores the new value. A
    /// missing "henchmanId" reads as -1.
    /// </summary>
    private bool ProcessMessage_ProtectorsHenchmanChanged( DEObjectData message ) {

        int    newHenchId    = message.GetInt( "henchmanId", -1 );
        string protectorName = message.GetString( "protectorName" );

        if ( newHenchId != protectorHenchmanId ) {
            UserMessages.Report( UIText.Get( "player_name_helps_unlock_units", protectorName ) );
        }

        DEDebug.Log( "Protected informed of henchman change" );

        protectorHenchmanId = newHenchId;

        return true;
    }

    private bool ProcessMessage_ResetGameState() {
        DEGameState state = DEDefaultGameState.Create();
        Shutdown();
        objects = state.objects;
        return true;
    }

    private bool ProcessMessage_UpgradeAll(int amount) {
        return ProcessMessage_UpgradeAll( amount, null );
    }

    private bool ProcessMessage_UpgradeAll(int amount, string objectTypeId ) {
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Structure s = objects[ x ] as DEObject_Structure;
            if ( s != null && !( s is DEObject_Removable ) ) {
                if ( objectTypeId == null || objectTypeId == s.objectTypeId ) {
                    s.level = DE.Clamp( s.level + amount, 1, s.spreadsheet.maxLevel );
                }
            }
        }
        return true;
    }
    
    private bool ProcessMessage_ResetObjectives() {
        _objectives = new DEObjectives();
        return true;
    }

    private bool ProcessMessage_ResetStats() {
        EmptyCurrencyStorages( DECurrencyType.LifeForce );
        EmptyCurrencyStorages( DECurrencyType.Currency0 );
        gameStats.ResetAll();
        return true;
    }

    private bool ProcessMessage_CreateRemovable() {
        DEObject_Removable.CreateRandomRemovable( this );
        return true;
    }

    /// <summary>
    /// Every check runs before anything changes: validation, a non-empty order id, not already
    /// delivered, a known product and a non-zero amount. Gold is given and the order recorded in
    /// the same call, so a repeated order id is refused by HasOrderBeenDelivered.
    /// </summary>
    private bool ProcessMessage_InAppPurchase( DEObjectData message ) {
        if ( !InAppPurchaseValidator.Validate( message, worldId ) ) {
            DEDebug.LogError( "Validation of in app purchase failed: " + message );
            return false;
        }
        
        string orderId = message.GetString( "orderId" );
        if ( orderId == null || orderId.Length == 0 ) {
            DEDebug.LogError( "Invalid order id" );
            return false;
        }

        if ( HasOrderBeenDelivered( orderId ) ) {
            DEDebug.LogError( "Order has already been delivered:" + orderId );
            return false;
        }
        
        string productId = message.GetString( "productId" );
        
        DEInAppPurchases.IAPData data = DEInAppPurchases.GetData( productId );
        if ( data == null ) {
            DEDebug.LogError( "Could not locate product in catalog: " + productId );
            return false;
        }
        
        int runesToDeliver = data.runes;

        if ( runesToDeliver == 0 ) {
            DEDebug.LogError( "Runes to deliver = 0" );
            return false;
        }
        
        GiveGold( runesToDeliver, "purchaseIAP", "purchaseIAP:" + productId );

        MarkOrderAsDelivered( orderId );

        UserMessages.Report( UIText.Get( "received_crystals", runesToDeliver.ToString() ) );

        AudioManager.Play( "ui_spend_gold" );
        
        return true;
    }

    /// <summary>
    /// The message is rejected only when the status is already at _Max or beyond. Otherwise the
    /// status steps up one member and the promoting player's name is shown.
    /// </summary>
    private bool ProcessMessage_GroupPromote( DEObjectData message ) {
        if ( groupId < 0 || groupName == null || groupName.Length == 0 ) {
            DEDebug.LogError( "Cannot promote a player that's not in a group. gameStateId=" + worldId );
        }
        
        if ( groupStatus >= PlayerSummary.GroupStatus._Max ) {
            DEDebug.LogError( "Cannot promote player further! gameStateId=" + worldId );
            return false;
        }

        groupStatus++;

        UserMessages.Report( UIText.Get( "player_promoted_by", message.GetString( "otherPlayerName" ) ) );
        
        return true;
    }

    /// <summary>
    /// Mirrors the promotion: rejected only at _Min or below, otherwise the status steps down one
    /// member.
    /// </summary>
    private bool ProcessMessage_GroupDemote( DEObjectData message ) {
        if ( groupId < 0 || groupName == null || groupName.Length == 0 ) {
            DEDebug.LogError( "Cannot demote a player that's not in a group. gameStateId=" + worldId );
        }
        
        if ( groupStatus <= PlayerSummary.GroupStatus._Min ) {
            DEDebug.LogError( "Cannot demote player further! gameStateId=" + worldId );
            return false;
        }
        
        groupStatus--;
        
        UserMessages.Report( UIText.Get( "player_demoted_by", message.GetString( "otherPlayerName" ) ) );
        
        return true;
    }

    /// <summary>
    /// The kick message is built from the old groupName before the membership fields are cleared.
    /// Clearing also happens when the player already seemed to be outside a group.
    /// </summary>
    private bool ProcessMessage_GroupKick( DEObjectData message ) {
        if ( groupId < 0 || groupName == null || groupName.Length == 0 ) {
            DEDebug.LogWarning( "User kicked user didn't seem to belong to a group. gameStateId=" + worldId );
        }
        
        UserMessages.Report( UIText.Get( "kicked_got", groupName, message.GetString( "otherPlayerName" ) ) );
        
        groupId     = -1;
        groupName   = null;
        groupStatus = PlayerSummary.GroupStatus._Min;
        
        return true;
    }

    /// <summary>
    /// Two passes. First, every listed structure clears its grid cells and is parked at (-1000,
    /// -1000), off the map, so the structures being moved cannot block one another. Second, each
    /// structure goes to its new position and must pass CanExistAtCurrentPosition. A missing or
    /// non-structure id, or a blocked spot, returns false at once.
    /// </summary>
    private bool ProcessMessage_BulkMove( DEObjectData message ) {
        int      i = 0;
        DEObject_Structure s = null;

        for ( i = 0 ; message.ContainsKey( "objectId" + i ) ; i++ ) {
            int objectId = message.GetInt( "objectId" + i );
            s = RetrieveObject( objectId ) as DEObject_Structure;
            if ( s == null ) {
                return false;
            }

            s.UpdateNavigationGrid( false );
            s.SetPosition( new Vector2( -1000, -1000 ) );
        }

        for ( i = 0 ; message.ContainsKey( "objectId" + i ) ; i++ ) {

            int     objectId = message.GetInt( "objectId" + i );
            Vector2 position = message.GetVector2( "position" + i );
            
            s = RetrieveObject( objectId ) as DEObject_Structure;

            s.SetPosition( position );

            if ( !s.CanExistAtCurrentPosition() ) {
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// Forwards the message to the first club object and returns false when there is none.
    /// </summary>
    private bool ProcessMessage_ReceiveTroops( DEObjectData message ) {
        DEObject_Club embasy = RetrieveFirst< DEObject_Club>();

        if ( embasy != null ) {
            return embasy.ProcessMessage( message );
        }

        DEDebug.LogError( "Unable to process receive_troops message: embasy not found!" );

        return false;
    } 

    /// <summary>
    /// Scans consecutive slots until the first empty one. A null deliveredPurchases means nothing
    /// has been delivered. For example, with order_0 = A and order_1 = B, looking for C stops at
    /// order_2 and returns false.
    /// </summary>
    public bool HasOrderBeenDelivered( string orderId ) {
        for ( int x = 0 ; deliveredPurchases != null ; x++ ) {
            string storedOrderId = deliveredPurchases.GetString( "order_" + x );
            if ( storedOrderId == null || storedOrderId.Length == 0 ) {
                return false;
            } else if ( storedOrderId == orderId ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Writes into the first empty slot, so filled slots always stay consecutive from order_0.
    /// </summary>
    private void MarkOrderAsDelivered( string orderId ) {
        if ( deliveredPurchases == null ) {
            deliveredPurchases = new DEObjectData();
        }
        for ( int x = 0 ; ; x++ ) {
            string key = "order_" + x;
            string storedOrderId = deliveredPurchases.GetString( key );
            if ( storedOrderId == null || storedOrderId.Length == 0 ) {
                deliveredPurchases.SetString( key, orderId );
                return;
            }
        }
    }

    /// <summary>
    /// Returns the number of consecutive filled slots, or 0 when no data exists.
    /// </summary>
    public int CountDeliveredPurchases() {
        for ( int x = 0 ; ; x++ ) {
            string key = "order_" + x;
            string storedOrderId = deliveredPurchases == null ? null : deliveredPurchases.GetString( key );
            if ( storedOrderId == null || storedOrderId.Length == 0 ) {
                return x;
            }
        }
    }

    /// <summary>
    /// The name is trimmed before validation, and the cost is taken only for a valid name. Only
    /// after payment succeeds are the name stored, copied into PlayerPrefs and the change counter
    /// incremented.
    /// </summary>
    private bool ProcessMessage_SetPlayerName( DEObjectData message ) {        

        string name = message.GetString( "playerName" );

        if ( name != null ) {
            name = name.Trim();
        }

        if ( !IsValidName( name ) ) {
            UserMessages.ReportId( "invalid_player_name" );
            DEDebug.LogErrorWithStackTrace( "Invalid player name: '" + name + "'" );
            return false;
        }

        if ( DeductCurrency( ComputeCostToChangeName(), "fakeId", "fakeId" ) ) {
            this.playerName = name;
            PlayerPrefs.SetString( "playerName", this.playerName );
            attachedData.SetInt( "numberOfTimesNameSet", attachedData.GetInt( "numberOfTimesNameSet", 0 ) + 1 );
            return true;
        } else {
            UserMessages.ReportId( "not_enough_cash_fake_id" );
        }
        
        return false;
    }

    /// <summary>
    /// The first two changes are free (count 0 or 1). After that the price is 250 times (count - 1)
    /// in the premium currency, capped at 2000. For example, count 2 costs 250, count 5 costs 1000,
    /// and from count 9 onward the price stays at 2000.
    /// </summary>
    public DECurrencyAmount ComputeCostToChangeName() {
        int correctedCountOfTimesNameSetWasChanged = attachedData.GetInt( "numberOfTimesNameSet", 0 );
        if ( correctedCountOfTimesNameSetWasChanged < 2 ) {
            return DECurrencyAmount.Create( DECurrencyType.CurrencyP, 0 );
        }
        return DECurrencyAmount.Create( DECurrencyType.CurrencyP, DE.Min( 250 * ( correctedCountOfTimesNameSetWasChanged - 1 ), 2000 ) );
    }

    /// <summary>
    /// A valid name has at least three characters, and every character is in the allowed set.
    /// Failures are logged with a stack trace.
    /// </summary>
    public static bool IsValidName( string name ) {
        if ( name != null && name.Length > 2 && AreAllCharactersValid( name ) ) {
            return true;
        }
        
        DEDebug.LogErrorWithStackTrace( "invalid name:  '" + name + "'" );
        
        return false;
    }

    /// <summary>
    /// The allowed-character string is loaded once from the "_validChars" resource under lockObject
    /// and cached in the static field. The lock covers only that load and the read, and the scan
    /// below uses the local copy.
    /// </summary>
    private static object lockObject = new object();
    private static string validChars = null;
    public static bool AreAllCharactersValid( string name ) {

        string validChars = null;
        lock( lockObject ) {
            if ( DEGameState.validChars == null ) {
                DEGameState.validChars = Priralin.Spreadsheet.loadStringFromResource( "_validChars" );
            }
            validChars = DEGameState.validChars;
        }

        // For each character of the name, the whole allowed string is scanned. The first character
        // not found is logged and ends the check with false.
        for ( int x = 0 ; x < name.Length ; x++ ) {
            bool charOK = false;
            for ( int y = 0 ; y < validChars.Length ; y++ ) {
                if ( name[ x ] == validChars[ y ] ) {
                    charOK = true;
                    break;
                }
            }
            if ( !charOK ) {
                DEDebug.Log( "Invalid char:" + name[ x ] );
                return false;
            }
        }
        return true;
    }

    private bool ProcessMessage_RestoreAllStructs( DEObjectData message ) {
        RestoreStructureHitpoints();
        return true;
    }

    private bool ProcessMessage_GiveCurrency( DEObjectData message ) {
        GiveGold( ( message.GetInt( "runes" ) < 0 ? 0 : _gold + message.GetInt( "runes" ) ), "debugGiveCurrency", "debugGiveCurrency" );

        if ( message.GetInt( "currencyB" ) >= 0 ) {
            DepositCurrency( DECurrencyAmount.Create( DECurrencyType.LifeForce, message.GetInt( "currencyB" ) ), "debugGiveCurrency", "debugGiveCurrency" );
        } else {
            EmptyCurrencyStorages( DECurrencyType.LifeForce );
        }
        if ( message.GetInt( "currencyA" ) >= 0 ) {
            DepositCurrency( DECurrencyAmount.Create( DECurrencyType.Currency0, message.GetInt( "currencyA" ) ), "debugGiveCurrency", "debugGiveCurrency" );
        } else {
            EmptyCurrencyStorages( DECurrencyType.Currency0 );
        }

        return true;
    }

    private bool ProcessMessage_SetScore( DEObjectData message ) {
        totalPoints = message.GetInt( "score" );
        return true;
    }

    /// <summary>
    /// The currency type must be below _Count and the amount positive. The amount is cut to the
    /// free capacity; for example, with capacity 1000 and 900 stored, a request for 500 buys 100. A
    /// conversion cost of zero is refused. Gold is checked before anything is spent, then spent,
    /// then the currency is deposited.
    /// </summary>
    private bool ProcessMessage_BuySoftCurrency( DEObjectData message ) {
        DECurrencyType currencyType = message.GetCurrencyType( "currencyType" );
        if ( currencyType >= DECurrencyType._Count ) {
            DEDebug.LogError( "Invalid currency type" );
            return false;
        }

        int amount = message.GetInt( "amount" );
        if ( amount <= 0 ) {
            DEDebug.LogError( "Invalid amount to buy" );
            return false;
        }

        int totalStored;
        int totalCapacity;
        CalcTotalCurrency( currencyType, out totalStored, out totalCapacity );
        if ( amount > ( totalCapacity - totalStored ) ) {
            amount = totalCapacity - totalStored;
        }

        int specialCurrencyCost = DECurrencyCalculator.CurrencyToPremiumCurrency( DECurrencyAmount.Create( currencyType, amount ) );
        if ( specialCurrencyCost == 0 ) {
            DEDebug.LogError( "specialCurrencyCost = 0" );
            return false;
        }

        if ( gold < specialCurrencyCost ) {
            UserMessages.ReportId( "not_enough_crystals" );
            DEDebug.LogError( "Not enough special currency!!" );
            return false;
        }
        
        SpendGold( specialCurrencyCost, "buySoftCurrency", "buySoftCurrency: " + currencyType + " " + amount );
        DepositCurrency( DECurrencyAmount.Create( currencyType, amount ), "buySoftCurrency", "buySoftCurrency:" + currencyType );

        return true;
    }

    /// <summary>
    /// The percentage must lie within 0 to 1. ComputeRunesForStorageFill gives the amount and its
    /// price. A zero amount is reported as full storage, and the gold check comes before spending
    /// and depositing.
    /// </summary>
    private bool ProcessMessage_FillCurrencyStorage( DEObjectData message ) {
        DECurrencyType currencyType = message.GetCurrencyType( "currencyType" );
        if ( currencyType >= DECurrencyType._Count ) {
            DEDebug.LogError( "Invalid currency type" );
            return false;
        }
        float percentage = message.GetFloat( "percentage" );
        if ( percentage > 1f || percentage < 0f ) {
            DEDebug.LogError( "Invalid percentage to fill storage by" );
            return false;
        }

        int runeCost;
        int currencyAmount;

        ComputeRunesForStorageFill( currencyType, percentage, out runeCost, out currencyAmount );

        if ( currencyAmount == 0 ) {
            UserMessages.ReportId( "storages_full" );
            return false;
        }

        if ( gold < runeCost ) {
            UserMessages.ReportId( "not_enough_crystals" );
            return false;
        }

        SpendGold( runeCost, "fillStorage", "fillStorage:" + currencyType );
        DepositCurrency( DECurrencyAmount.Create( currencyType, currencyAmount ), "fillStorage", "fillStorage:" + currencyType );

        return true;
    }

    /// <summary>
    /// The source world is the city planner's current city. Either a new road or a copy of one of
    /// the source's structures is placed into this world.
    /// </summary>
    private bool ProcessMessage_ImportFromOtherGameState( DEObjectData message ) {
        DEGameState source = null;

        source = GameScreen_Town_CityPlanner.currentCity;

        if ( source == null ) {
            DEDebug.LogErrorWithStackTrace( "Unable to load gamestate" );
            return false;
        }

        DEObject_Structure s = null;

        // A new level-1 road is allowed only while the count of unowned connections is below the
        // mansion's limit. Its id of -1 makes the shared code below give it a fixed id.
        if ( message.GetString( "objectTypeId" )  == "connection" ) {
            DEObject_Mansion mansion   = source.RetrieveFirst< DEObject_Mansion >();
            if ( mansion == null ) {
                DEDebug.LogErrorWithStackTrace( "Unable to retrieve mansion!" );
                return false;
            }

            int              delta     = mansion.MaxNumberOfObjects( "connection" ) - CountObjectsWithId( "connection" );
            if ( delta <= 0 ) {
                DEDebug.LogErrorWithStackTrace( "Cannot build anymore roads!" );
                return false;
            }

            DEObject_Road road = DEObjectFactory.Create< DEObject_Road >( "connection" );
            
            if ( road == null ) {
                DEDebug.LogErrorWithStackTrace( "Unable to create road object!" );
                return false;
            }

            road.id     = -1;
            road.level  = 1;

            s = road;
        } else {
            // Otherwise the structure named by objectId is copied from the source. A road in this
            // world with that id is moved to a new fixed id so the id can be reused, while any
            // other type with that id is a conflict. The copy goes through Save and Restore into a
            // new instance, so the source world's object is not shared.
            int objectId = message.GetInt( "objectId" );

            if ( objectId < 0 ) {
                return false;
            }

            DEObject o = RetrieveObject( objectId );
            if ( o != null ) {
                if ( o is DEObject_Road ) {
                    o.id = NextFixedObjectId();
                } else {
                    DEDebug.LogError( "object id=" + objectId + " type=" + o.objectTypeId + " already exists in target world" );
                    return false;
                }
            }

            s = source.RetrieveObject( objectId ) as DEObject_Structure;

            if ( s == null ) {
                DEDebug.LogError( "ObjectId=" + objectId + " doesn't exist in source world" );
                return false;
            }

            DEObjectData od= s.Save();
            s  = DEObjectFactory.Create< DEObject_Structure >( s.objectTypeId );
            s.Restore( od );

        }



        // Shared tail: link to this world, position, grid alignment and full hit points, then the
        // buildable-bounds and obstruction checks, a fixed id if the id is still negative,
        // queuing, and surrounding with roads. If surrounding fails, false is returned after the
        // structure has already been queued.
        s.world = this;

        Vector2 pos = message.GetVector2( "pos" );
        s.SetPosition( pos );
        s.AlignToGrid();

        s.RestoreHitpoints();

        if ( !Map.IsWithinBuildableBounds( s ) ) {
            UserMessages.ReportId( "out_of_bounds" );
            return false;
        }

        if ( !s.CanExistAtCurrentPosition() ) {
            UserMessages.ReportId( "cannot_create_obstructed" );
            return false;
        }

        if ( s.id < 0 ) {
            s.id = NextFixedObjectId();
        }

        AddObject( s );

        if ( !s.SurroundWithConnectionsIfNecessary() ) {
            DEDebug.LogError( "Failed surrounding with roads." );
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Checks run in this order: a known type, bounds (the buildable area for structures, the map
    /// for units), the deployment spot for units unless allowDeployAnywhere, obstruction, the
    /// quantity limit, builders, and finally currency. Currency is taken only after all other
    /// checks pass.
    /// </summary>
    private bool ProcessMessage_Create( DEObjectData message ) {
        string obType = message.GetString( "objectTypeId" );

        DEObject obj = DEObjectFactory.Create( obType ); 

        if ( obj == null ) {
            DEDebug.LogError( "Couldn't create object with objectTypeId='" + obType + "'" );
            return false;
        }
        
        obj.world = this;

        Vector2 pos = message.GetVector2( "pos" );
        obj.SetPosition( pos );
        obj.AlignToGrid();


        if ( obj is DEObject_Structure && !Map.IsWithinBuildableBounds( obj ) ) {
            UserMessages.ReportId( "out_of_bounds" );
            return false;
        }

        if ( obj is DEObject_Unit && !Map.IsWithinBounds( obj.position2D ) ) {
            UserMessages.ReportId( "out_of_bounds" );
            return false;
        }
        
        if ( obj is DEObject_Unit && !obj.spreadsheet.allowDeployAnywhere && !CanDeployUnitAt( obj.position2D ) ) {
            return false;
        }
        
        if ( obj is DEObject_Structure && !( obj as DEObject_Structure ).CanExistAtCurrentPosition() ) {
            obj.Shutdown();
            UserMessages.ReportId( "cannot_create_obstructed" );
            return false;
        }
        
        DEObject_Structure structure = obj as DEObject_Structure;

        if ( structure != null && structure.HasMaxQuantityBeenReached() ) {
            UserMessages.ReportId( "exceeded_number_of_structures" );
            return false;
        }

        if ( structure != null && !HasBuildersToBuildOrUpgrade( structure ) ) {
            UserMessages.ReportId( "not_enough_builders" );
            return false;
        }

        if ( structure != null && !DeductCurrencyForBuildOrUpgrade( structure ) ) {
            return false;
        }

        // Only objects saved with the game state get a fixed id. Others keep 0, and AddObject then
        // gives them a temporary negative id.
        obj.id = ( obj.isSavedWithGameState ) ? NextFixedObjectId() : 0;

        AddObject( obj );

        // A new structure starts at level 0 and begins upgrading. A "level" key in the message
        // overrides the level afterwards.
        if ( structure != null ) {
            structure.level = 0;
            structure.RestoreHitpoints();
            structure.StartUpgrading();
            structure.SurroundWithConnectionsIfNecessary();

            if ( message.ContainsKey( "level" ) ) {
                structure.level = message.GetInt( "level" );
            }
        }

        DEObject_Unit unit = obj as DEObject_Unit;

        // Unit level comes from the message and houseId defaults to -1. The deployment effect and
        // sound play only when "createEffect" is set.
        if ( unit != null ) {
            unit.level = message.GetInt( "level" );
            unit.houseId = message.GetInt( "houseId", -1 );

            unit.RestoreHitpoints();

            if ( message.GetBool( "createEffect", false ) ) {
                RenderObjectManager.CreateUISystemEffect( unit.spreadsheet.deploymentEffect, pos );
                AudioManager.Play( unit.spreadsheet.deploymentAudioId, pos );
            }
        }

        return true;
    }

    /// <summary>
    /// Costs are taken in order: LifeForce (currencyBCost), Currency0 (currencyACost), then premium
    /// through SpendGold. For hutches, the premium price is read with level set to one more than
    /// the current hutch count and then put back to 0. The structure is not yet in the list, so
    /// with two hutches the level-3 price is used.
    /// </summary>
    public bool DeductCurrencyForBuildOrUpgrade( DEObject_Structure structure ) {

        if ( structure.spreadsheet.currencyBCost > 0 && !DeductCurrency( DECurrencyType.LifeForce, structure.spreadsheet.currencyBCost ) ) {
            UserMessages.Report( UIText.Get( "cannot_afford_structure_life_force", structure.spreadsheet.currencyBCost.ToString() ) );
            DEDebug.LogErrorWithStackTrace( "Error: not enough currency A" );
            return false;
        }

        if ( structure.spreadsheet.currencyACost > 0 && !DeductCurrency( DECurrencyType.Currency0, structure.spreadsheet.currencyACost ) ) {
            UserMessages.Report( UIText.Get( "cannot_afford_structure_silver", structure.spreadsheet.currencyACost.ToString() ) );
            DEDebug.LogErrorWithStackTrace( "Error: not enough currency B" );
            return false;
        }

        int cost = structure.spreadsheet.currencyPCost;

        if ( structure is DEObject_Hutch ) {
            structure.level = 1 + CountObjectsOfType< DEObject_Hutch >();
            cost = structure.spreadsheet.currencyPCost;
            structure.level = 0;
        }

        if ( cost > 0 && !SpendGold( cost, "purchaseBuilding", "purchaseBuilding:" + structure.objectTypeId ) ) {
            DEDebug.LogError( "Error: not enough currency P. Cost=" + cost + " Available=" + gold + " Structure=" + structure.objectTypeId );
            return false;
        }

        return true;
    }

    /// <summary>
    /// Succeeds only when the balance covers the amount, and reports the spend to Analytics on
    /// success.
    /// </summary>
    public bool SpendGold( int amount, string analyticsCategory, string analyticsSubCategory ) {
        if ( gold >= amount ) {
            _gold -= amount;
            Analytics.TrackVirtualCurrencySpent( analyticsCategory, analyticsSubCategory, amount, "Gold", 1, false );
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds the amount to the balance.
    /// </summary>
    public void GiveGold( int amount, string analyticsCategory, string analyticsSubCategory ) {
        _gold += amount;
    }

    public void RestoreStructureHitpoints() {
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Structure structure = objects[ x ] as DEObject_Structure;
            if ( structure != null ) {
                structure.RestoreHitpoints();
            }
        }
    }

    /// <summary>
    /// For the premium currency, the stored amount is the gold balance and capacity is
    /// int.MaxValue. Every other type is summed across all storage objects.
    /// </summary>
    public void CalcTotalCurrency( DECurrencyType currencyType, out int totalStored, out int totalStorage ) {
        
        if ( currencyType == DECurrencyType.CurrencyP ) {
            totalStored  = gold;
            totalStorage = int.MaxValue;
            return;
        }
        
        totalStored  = 0;
        totalStorage = 0;
        
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Storage obj = objects[ x ] as DEObject_Storage;
            if ( obj != null ) {
                totalStored  += obj.GetUnitsStored( currencyType );
                totalStorage += obj.GetMaxStorage( currencyType );
            }
        }
    }

    /// <summary>
    /// Unlike CalcTotalCurrency, this also counts what extractors currently hold.
    /// </summary>
    public void CalcTotalCurrencyAvailableForLoot( DECurrencyType currencyType, out int totalStored, out int totalStorage ) {
        totalStored  = 0;
        totalStorage = 0;

        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObjectBase obj = objects[ x ];
            if ( obj is DEObject_Storage ) {
                DEObject_Storage objStorage = obj as DEObject_Storage;
                if ( objStorage != null ) {
                    totalStored += objStorage.GetUnitsStored( currencyType );
                    totalStorage += objStorage.GetMaxStorage( currencyType );
                }
            }
            if ( obj is DEObject_Extractor ) {
                DEObject_Extractor objExt = obj as DEObject_Extractor;
                if ( objExt != null ) {
                    totalStored += objExt.GetCurrentStorage( currencyType );
                    totalStorage += objExt.GetMaxStorage( currencyType );
                }
            }
        }
    }

    /// <summary>
    /// Compares what is stored in the raid cost's currency with the raid cost amount. raidCost is
    /// parsed once for the type and once for the amount.
    /// </summary>
    public bool HasCurrencyForAttack() {
        int totalStored  = 0; 
        int totalStorage = 0;
        CalcTotalCurrency( raidCost.currencyType, out totalStored, out totalStorage );
        return totalStored >= raidCost.amount;
    }

    /// <summary>
    /// Premium amounts go to SpendGold; other types are withdrawn from storages.
    /// </summary>
    public bool DeductCurrency( DECurrencyAmount amount, string analyticsCategory, string analyticsSubcategory ) {
        if ( amount.currencyType == DECurrencyType.CurrencyP ) {
            return SpendGold( amount.amount, analyticsCategory, analyticsSubcategory );
        }
        return DeductCurrency( amount.currencyType, amount.amount );
    }

    /// <summary>
    /// Amounts of zero or less succeed with no change. The total is checked first, so nothing is
    /// withdrawn when the full amount cannot be paid. Storages are then drained in list order,
    /// subtracting what each Withdraw returns, until the amount is covered. For example, paying 500
    /// from storages holding 300 and 400 takes 300 and then 200. Only Currency0 and LifeForce
    /// spending is added to gameStats.
    /// </summary>
    public bool DeductCurrency( DECurrencyType currencyType, int amount ) {
        if ( amount <= 0 ) {
            return true;
        }

        int originalAmountPrior   = amount;

        int totalStored;
        int totalStorage;
        
        CalcTotalCurrency( currencyType, out totalStored, out totalStorage );
        
        if ( totalStored >= amount ) {
            for ( int x = 0 ; x < objects.Count ; x++ ) {
                DEObject_Storage obj = objects[ x ] as DEObject_Storage;
                if ( obj != null ) {
                    amount -= obj.Withdraw( currencyType, amount );
                    if ( amount <= 0 ) {
                        if ( currencyType == DECurrencyType.Currency0 ) {
                            gameStats.totalCurrencyASpend += originalAmountPrior;
                        }
                        if ( currencyType == DECurrencyType.LifeForce ) {
                            gameStats.totalCurrencyBSpend += originalAmountPrior;
                        }
                        return true;
                    }
                }
            }
            DEDebug.LogError( "Deducted currency but didn't conclude transaction!" );
        }
        return false;
    }

    /// <summary>
    /// difference is the free capacity for soft currencies and 0 for premium, which always has
    /// room.
    /// </summary>
    public bool HasSpaceToDeposit( DECurrencyAmount currencyAmount, out int difference ) {
        difference = 0;

        if ( currencyAmount.currencyType == DECurrencyType.CurrencyP ) {
            return true;
        }

        int totalStored  = 0;
        int totalStorage = 0;
        
        CalcTotalCurrency( currencyAmount.currencyType, out totalStored, out totalStorage );
        
        difference = totalStorage - totalStored;

        return difference >= currencyAmount.amount;
    }

    /// <summary>
    /// Each storage withdraws everything it holds of the given type. The method always returns
    /// true.
    /// </summary>
    public bool EmptyCurrencyStorages( DECurrencyType currencyType ) {
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Storage obj = objects[ x ] as DEObject_Storage;
            if ( obj != null ) {
                obj.Withdraw( currencyType, obj.GetUnitsStored( currencyType ) );
            }
        }
        return true;
    }

    /// <summary>
    /// Premium goes to gold and returns 0. A soft currency fills storages in list order, and the
    /// part that did not fit is returned. For example, depositing 500 into storages with 200 and
    /// 100 free returns 200.
    /// </summary>
    public int DepositCurrency( DECurrencyAmount ca, string analyticsCategory, string analyticsSubcategory ) {
        if ( ca.currencyType == DECurrencyType.CurrencyP ) {
            GiveGold( ca.amount, analyticsCategory, analyticsSubcategory );
            return 0;
        }
        
        int remaining = ca.amount;
        
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Storage obj = objects[ x ] as DEObject_Storage;
            if ( obj != null ) {
                remaining -= obj.Deposit( ca.currencyType, remaining );
                if ( remaining <= 0 ) {
                    break;
                }
            }
        }
        
        return remaining;
    }

    /// <summary>
    /// Adds the loot recorded in the summary to this world's storages, Currency0 first. Null stats
    /// give false.
    /// </summary>
    public bool DepositLoot( DEBattleSummary stats ) {
        if ( stats != null ) {
            DepositCurrency( DECurrencyAmount.Create( DECurrencyType.Currency0, stats.currencyATaken ), "battleLoot", "battleLoot" );
            DepositCurrency( DECurrencyAmount.Create( DECurrencyType.LifeForce, stats.currencyBTaken ), "battleLoot", "battleLoot" );
            return true;
        }
        return false;
    }

    /// <summary>
    /// Takes the recorded loot out of this world's storages, the counterpart of DepositLoot. Null
    /// stats give false.
    /// </summary>
    public bool ExtractLoot( DEBattleSummary stats ) {
        if ( stats != null ) {
            DeductCurrency( DECurrencyType.Currency0, stats.currencyATaken );
            DeductCurrency( DECurrencyType.LifeForce, stats.currencyBTaken );
            return true;
        }
        return false;
    }

    /// <summary>
    /// For each housed unit with a house id, asks that storage for the unit with true as the second
    /// argument, and counts the successes. Entries with no house, or whose house is missing or not
    /// a unit storage, are logged and skipped.
    /// </summary>
    public int ExtractUnits( HousedUnits housedUnits ) {
        int successfulExtractions = 0;

        for ( int x = 0 ; x < housedUnits.Size() ; x++ ) {
            HousedUnit hunit = housedUnits.GetAt( x );

            if ( hunit != null && hunit.houseId >= 0 ) {
                DEDebug.Log( "Retrieving houseId=" + hunit.houseId + " from worldId=" + worldId );

                DEObject_UnitStorage house = RetrieveObject( hunit.houseId ) as DEObject_UnitStorage;

                if ( house != null  ) {
                    if ( house.HasUnit( hunit, true ) ) {
                        successfulExtractions++;
                    } else {
                        DEDebug.LogWarning( "Unable to remove unit '" + hunit + "' from house '" + house + "'. gameStateId=" + worldId );
                    }
                } else {
                    DEDebug.LogError( "House for unit couldn't be found or cast to DEObject_UnitStorage: " + hunit );
                }
            } else {
                DEDebug.LogWarning( "Unable to retrieve housed unit: " + hunit );
            }
        }

        return successfulExtractions;
    }

    /// <summary>
    /// GetObjects pads its array with nulls, so the loop stops at the first null. Only storages
    /// whose spreadsheet allows deployment contribute. Optionally one more entry typed
    /// "forcesdeployer" stands for the club's whole troop set, carrying the club's id and level.
    /// </summary>
    public List< HousedUnit > ListAvailableUnits( bool includeForcesDeployer ) {
        List< HousedUnit > units = new List< HousedUnit >();

        DEObject_UnitStorage[] hs = GetObjects< DEObject_UnitStorage >( null, 4 );
        if ( hs != null ) {
            for ( int x = 0 ; x < hs.Length && hs[ x ] != null ; x++ ) {
                DEObject_UnitStorage h = hs[ x ];
                if ( h.spreadsheet.allowUnitDeployment ) {
                    foreach ( HousedUnit unit in h.housedUnits ) {
                        units.Add( unit );
                    }
                }
            }
        }

        if ( includeForcesDeployer ) {
            DEObject_Club forcesDeployer = RetrieveFirst< DEObject_Club >();
            
            if ( forcesDeployer != null && forcesDeployer.housedUnits.totalHousingSpaceUsed > 0 ) {
                HousedUnit unit = new HousedUnit();

                unit.houseId      = forcesDeployer.id;
                unit.level        = forcesDeployer.level;
                unit.objectTypeId = "forcesdeployer";
                units.Add( unit );
            }
        }

        return units;
    }

    public bool DeductCurrencyForAttack() {
        return DeductCurrency( raidCost, "deductCurrencyForAttack", "deductCurrencyForAttack" );
    }

    /// <summary>
    /// Deployable storages are searched first. A "forcesdeployer" entry is consumed whole: with
    /// removeIt set and an unused, non-empty club, the club is marked used and emptied. The result
    /// is the club's hasUsedAttack flag, so it is true after consumption or an earlier use, and
    /// false for a check without removeIt on an unused club.
    /// </summary>
    public bool HasUnit( DEObjectDescriptor unit, bool removeIt ) {
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_UnitStorage s = objects[ x ] as DEObject_UnitStorage;
            if ( s != null && s.spreadsheet.allowUnitDeployment ) {
                if ( s.HasUnit( unit, removeIt ) ) {
                    return true;
                }
            }
        }

        if ( unit.objectTypeId == "forcesdeployer" ) {
            DEObject_Club forcesDeployer = RetrieveFirst< DEObject_Club >();
            if ( forcesDeployer != null ) {

                if ( !forcesDeployer.hasUsedAttack && forcesDeployer.housedUnits.totalHousingSpaceUsed > 0 ) {
                    if ( removeIt ) {
                        forcesDeployer.hasUsedAttack = true;
                        forcesDeployer.housedUnits.RemoveAll();
                    }
                }

                return forcesDeployer.hasUsedAttack;
            }
        }

        return false;
    }

    /// <summary>
    /// Only "create" commands consume stock. The descriptor copies the fields ProcessMessage_Create
    /// reads, and the unit is removed through HasUnit.
    /// </summary>
    public void DeductItemsForBattleMessage( DEObjectData command ) {

        if ( command == null ) {
            DEDebug.LogError( "Couldn't process null command!" );
            return;
        }

        if ( command.GetString( "id" ) == "create" ) {

            DEObjectDescriptor od = new DEObjectDescriptor();
            od.objectTypeId = command.GetString( "objectTypeId" );
            od.level        = command.GetInt(    "level" );
            od.houseId      = command.GetInt(    "houseId", -1 );

            HasUnit( od, true );
        }
    }

    /// <summary>
    /// Counts any non-friendly unit in the main list, whether alive or dead.
    /// </summary>
    public bool HasAttackingUnits() {
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Unit unit = objects[ x ] as DEObject_Unit;
            if ( unit != null && !unit.friendly ) {
                return true;
            }
        }
        return false;
    }

    public int CountUpgradingBuildings() {
        int upgradingBuildings = 0;
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Structure obj = objects[ x ] as DEObject_Structure;
            if ( obj != null && obj.upgrading ) {
                upgradingBuildings++;
            }
        }
        return upgradingBuildings;
    }

    /// <summary>
    /// A new structure that needs no builder passes at once. Everything else needs a free builder,
    /// meaning fewer structures upgrading than there are hutches. For example, 2 hutches with 2
    /// upgrades in progress gives false. Null gives false.
    /// </summary>
    public bool HasBuildersToBuildOrUpgrade( DEObject_Structure structure ) {
        if ( structure == null ) {
            return false;
        }

        if ( !structure.spreadsheet.requiresBuilderToBuild && structure.level == 0 ) {
            return true;
        }
        
        int hutches          = CountObjectsOfType< DEObject_Hutch >();

        int upgradingBuildings = CountUpgradingBuildings();

        return upgradingBuildings < hutches;
    }

    public bool HasObjectsOfType< T >() where T : DEObjectBase {
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            if ( objects[ x ] is T ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Clamps the percentage to 0 to 1, then fills that fraction of the free capacity, truncated.
    /// For example, 400 stored of 1000 with 0.5 gives 300 units. A zero amount gives a zero price
    /// without calling the converter.
    /// </summary>
    public void ComputeRunesForStorageFill( DECurrencyType currencyType, float percentage, out int runeCost, out int currencyAmount ) {
        percentage = DE.Clamp01( percentage );

        int totalStored;
        int totalStorage;
        CalcTotalCurrency( currencyType, out totalStored, out totalStorage );

        int remainingStorageCapacity = totalStorage - totalStored;

        int amountToRestore = (int)( percentage * remainingStorageCapacity );
        
        currencyAmount = amountToRestore;

        if ( currencyAmount == 0 ) {
            runeCost = 0;
            return;
        }

        runeCost       = DECurrencyCalculator.CurrencyToPremiumCurrency( DECurrencyAmount.Create( currencyType, currencyAmount ) );
    }

    /// <summary>
    /// Gives a position only on the home town screen after the leaderboard has arrived; otherwise
    /// the position stays -1 and the result is false.
    /// </summary>
    public bool GetLeaderboardPosition( out int leaderboardPosition ) {
        leaderboardPosition = -1;
        if ( Game.currentScreen is GameScreen_Town_Home && Leaderboard.HasReceivedLeaderboard() ) {
            leaderboardPosition = Leaderboard.GetPositionInLeaderboard( worldId );
            return true;
        }
        return false;
    }

    /// <summary>
    /// n is the target's power minus this world's power. A stronger target costs maxCost per 1000
    /// points of difference, a weaker one maxCost per 200. The result is clamped to [minCost,
    /// maxCost] and truncated. For example, with min 10 and max 100, n = 500 gives 50, n = -100
    /// gives 50 and n = 0 gives 10.
    /// </summary>
    public int ComputeCostToAttackPlayerWithPower( int targetsPower ) {
        float minCost = DE.settings.individualRaidMinCost;
        float maxCost = DE.settings.individualRaidMaxCost;
        float n       = targetsPower - ComputePower();
        float cost;
        if ( n >= 0 ) {
            cost = (float)( n / 1000.0 * maxCost );
        } else {
            cost = (float)( ( -1.0 * ( n / 200.0 ) ) * maxCost );
        }
        return (int)DE.Clamp( cost, minCost, maxCost );
    }

    public bool IsWalkable( Vector2 position ) {
        return IsWalkable( Map.PositionToTileIndex( position ) );
    }

    /// <summary>
    /// Indices outside the grid are never walkable. Inside it, a tile is walkable when it is empty,
    /// covered by a navigable structure, or covered by one with no hit points left.
    /// </summary>
    public bool IsWalkable( int tileIndex ) {
        if ( tileIndex < navigationGrid.Length && tileIndex >= 0 ) {
            return navigationGrid[ tileIndex ] == null || navigationGrid[ tileIndex ].isNavigable || navigationGrid[ tileIndex ].hitPoints <= 0;
        }
        return false;
    }

    /// <summary>
    /// totalHousingSpace chooses capacity over used space, and housesOnly limits the sum to house
    /// objects.
    /// </summary>
    public int CalcHousingSpace( bool totalHousingSpace, bool housesOnly ) {
        int sum = 0;
        for ( int x = 0 ; objects != null && x < objects.Count ; x++ ) {
            DEObject_UnitStorage obj = objects[ x ] as DEObject_UnitStorage;

            if ( obj != null ) {
                if ( housesOnly && obj is DEObject_House == false ) {
                    continue;
                }
                if ( totalHousingSpace ) {
                    sum += obj.CalcHousingSpace();
                } else {
                    sum += obj.usedHousingSpace;
                }
            }
        }
        return sum;
    }

    /// <summary>
    /// A battle id of 0 or a null raiding world is rejected. The live summary is copied through a
    /// ToData and FromData round trip, so filling in the result leaves battleSummary unchanged. The
    /// destroyed fraction comes from this world's structures, and the point change from the given
    /// min and max.
    /// </summary>
    public DEBattleSummary GetFinalBattleSummary( DEGameState attackingWorld, int battleId, int minSkulls, int maxSkulls ) {

        if ( battleId == 0 || attackingWorld == null ) {
            DEDebug.LogError( "GetFinalBattleSummary - invalid params" );
            return null;
        }

        DEBattleSummary stats = DEBattleSummary.FromData( battleSummary.ToData() );
        stats.id                  = battleId;
        stats.percentageDestroyed = CalcPercentageOfDestroyedStructures();

        stats.attackersPointChange = CalcBattlePointChangeMinMaxSkulls( minSkulls, maxSkulls, stats.percentageDestroyed );

        stats.attackerName        = attackingWorld.playerName;
        stats.attackerId          = attackingWorld.worldId;
        stats.attackerGroupId     = attackingWorld.groupId;
        stats.attackerGroupName   = attackingWorld.groupName;
        stats.attackerTotalPoints = attackingWorld.totalPoints;
        stats.attackersPower      = attackingWorld.ComputePower();
        
        stats.defenderName        = playerName;
        stats.defenderId          = worldId;
        stats.defenderGroupId     = groupId;
        stats.defenderGroupName   = groupName;
        stats.defenderTotalPoints = totalPoints;
        stats.defendersPower      = ComputePower();
        
        return stats;
    }

    /// <summary>
    /// Each non-navigable structure receives a running index starting at 0, in list order.
    /// </summary>
    public void InvalidateNetworkPowerCaches() {
        int numbersOfNetworkObjects = 0;
        for ( int x = 0 ; x < ObjectCount() ; x++ ) {
            DEObject_Structure s = GetObjectByIndex( x ) as DEObject_Structure;
            if ( s != null && !s.isNavigable ) {
                s.InvalidateNetworkPowerCache( numbersOfNetworkObjects++ );
            }
        }
    }

    /// <summary>
    /// The cooldown is checked before the cost. While a shield is active, the new days are added to
    /// its current end; otherwise the shield runs from now. For example, 2 days left plus a 3-day
    /// shield ends 5 days out. The type's cooldown then starts from now.
    /// </summary>
    private bool ProcessMessage_PurchaseShield( DEObjectData message ) {
        int               shieldId = message.GetInt( "shieldId" );
        DEProtectionType type     = DEProtectionTypes.GetById( shieldId );

        if ( type == null ) {
            DEDebug.LogError( "Unable to find protectionId=" + shieldId );
            return false;
        }
        
        if ( !CanPurchaseShield( type ) ) {
            DEDebug.LogError( "Can't purchase shield as it hasn't cooled down yet: " + shieldId );
            return false;
        }
        
        if ( DeductCurrency( type.cost, "purchaseProtection", "purchaseProtection" ) ) {
            if ( shieldTimeLeft.TotalMinutes > 0 ) {
                shieldExpiresOn = shieldExpiresOn.AddDays( type.days );
            } else {
                shieldExpiresOn = now.AddDays( type.days );
            }
            
            StartShieldCooldown( type );
            
            return true;
        }
        DEDebug.LogError( "Unable to purchase shield. Hack attempt?" );
        return false;
    }

    /// <summary>
    /// A tutorial-complete message only moves -2 to -1 and always succeeds. Otherwise the henchman
    /// must exist, differ from the current one, be unlocked, and be paid for before the id is
    /// stored.
    /// </summary>
    private bool ProcessMessage_HireHenchman( DEObjectData message ) {

        if ( message.GetBool( "henchmanTutorialComplete" ) ) {
            if ( henchmanId == -2 ) {
                _henchmanId = -1;
            }
            return true;
        }

        DEHenchman henchman = DEHenchmen.Get( message.GetInt( "henchmanId", -1 ) );
        if ( henchman == null ) {
            DEDebug.LogError( "Unable to retrieve henchman!" );
            return false;
        }

        if ( henchman == this.henchman ) {
            DEDebug.LogError( "This henchman is already hired!" );
            return false;
        }

        if ( !henchman.UnlockConditionMet( this ) ) {
            DEDebug.LogError( "Henchman is not unlocked!" );
            return false;
        }

        if ( DeductCurrency( henchman.cost, "hireHenchman", "hireHenchman_" + henchman.id ) ) {
            this._henchmanId = henchman.id;

            InformProtectedOfNewHenchman( this._henchmanId );
            
            return true;
        }
        DEDebug.LogError( "Unable to purchase shield. Hack attempt?" );
        return false;
    }

    /// <summary>
    /// Both fields are set from the message before the check, so a rejected message still
    /// overwrites them. It is accepted only with an id above zero and a non-empty name.
    /// </summary>
    private bool ProcessMessage_JoinGroup( DEObjectData message ) {
        groupId   = message.GetInt( "groupId", -1 );

        groupName = message.GetString( "groupName" );

        if ( groupId > 0 && groupName != null && groupName.Length > 0 ) {
            UserMessages.Report( UIText.Get( "join_you_were_accepted", groupName ) );
            return true;
        } 

        DEDebug.LogError( "Invalid groupId or groupName" );

        return false;
    }

    /// <summary>
    /// Removes a fraction of what is stored: the commission doubled and clamped to 0 to 1. For
    /// example, a commission of 0.1 with 5000 Currency0 stored removes 1000. Currency0 goes first,
    /// and if its deduction fails LifeForce is not touched.
    /// </summary>
    private bool ProcessMessage_GotSnitchedOn( DEObjectData message ) {
        float inversePercentageOfLoot = DE.Clamp01( DE.settings.snitchComissionPercent * 2 );

        int   availableCurrencyA;
        int   availableCurrencyB;
        int   totalStorage;

        CalcTotalCurrency( DECurrencyType.Currency0, out availableCurrencyA, out totalStorage );

        if ( !DeductCurrency( DECurrencyType.Currency0, (int)( availableCurrencyA * inversePercentageOfLoot ) ) ) {
            return false;
        }
        
        CalcTotalCurrency( DECurrencyType.LifeForce, out availableCurrencyB, out totalStorage );
        
        if ( !DeductCurrency( DECurrencyType.LifeForce, (int)( availableCurrencyB * inversePercentageOfLoot ) ) ) {
            return false;
        }
        
        string whoSnitched = message.GetString( "whoSnitched" );
        if ( whoSnitched != null && whoSnitched.Length > 0 ) {
            UserMessages.Report( UIText.Get( "snitch_you_got_snitched_know_who", whoSnitched ) );
        } else {
            UserMessages.ReportId( "snitch_you_got_snitched" );
        }
        
        AudioManager.Play( "snitch" );
        
        gameStats.snitchedOnCount++;
        
        return true;
    }

    /// <summary>
    /// Thirty days minus the time since the last snitch on this target, measured with DateTime.Now.
    /// With no record the stored date is MinValue, which gives a large negative span and so allows
    /// a snitch.
    /// </summary>
    public TimeSpan GetSnitchTimerForTarget( int targetId ) {
        DateTime lastSnitchedDate = attachedData.GetDate( "lastSnitchedDate_" + targetId, DateTime.MinValue );
        TimeSpan thirtyDays = new TimeSpan( 30, 0, 0, 0, 0 );
        return thirtyDays.Subtract( DateTime.Now.Subtract( lastSnitchedDate ) );
    }

    /// <summary>
    /// Blocked while any positive hours remain for the target. The reward is the commission share
    /// of the reported totals, truncated; for example, 0.1 of 5000 gives 500. Afterwards it records
    /// the global snitch time, the gotAway flag and the per-target date.
    /// </summary>
    private bool ProcessMessage_DidSnitch( DEObjectData message ) {
        int gsIdSnitchedOn = message.GetInt( "gameStateIdSnitchedOn" );

        if ( GetSnitchTimerForTarget( gsIdSnitchedOn ).TotalHours > 0 ) {
            DEDebug.LogError( "Cannot snitch yet!" );
            return false;
        }

        int withheldCurrencyA = (int)( message.GetInt( "totalCurrency0", 0 ) * DE.settings.snitchComissionPercent );
        int withheldCurrencyB = (int)( message.GetInt( "totalCurrency1", 0 ) * DE.settings.snitchComissionPercent );

        DepositCurrency( DECurrencyAmount.Create( DECurrencyType.Currency0, withheldCurrencyA ),    "snitch", "snitch" );
        DepositCurrency( DECurrencyAmount.Create( DECurrencyType.LifeForce, withheldCurrencyB ), "snitch", "snitch" );
        
        UserMessages.Report( UIText.Get( "snitch_you_did", withheldCurrencyA.ToString(), withheldCurrencyB.ToString() ) );
        
        AudioManager.Play( "snitch" );
        
        attachedData.SetDate(  "lastTimeSnitched",                                DE.serverNow );

        attachedData.SetBool( "lastSnitchGotAway",                                message.GetBool( "gotAway" ) );

        attachedData.SetDate(  "lastSnitchedDate_" + gsIdSnitchedOn,              DE.serverNow );

        gameStats.snitchCount++;
        
        return true;
    }

    public bool InformProtectedOfNewHenchman( int henchmanId ) {
        return true;
    }

    /// <summary>
    /// A hired henchman is released to -1. At -1 the error is logged, and the starting value -2
    /// returns false without a log.
    /// </summary>
    private bool ProcessMessage_FireHenchman( DEObjectData message ) {
        if ( this._henchmanId >= 0 ) {
            this._henchmanId = -1;
            
             InformProtectedOfNewHenchman( this._henchmanId );
            
            return true;
        } else if ( this._henchmanId == -1 ) {
            DEDebug.LogError( "No henchman to fire!" );
        }
        
        return false;
    }

    /// <summary>
    /// Allowed once the remaining cooldown is zero or negative minutes.
    /// </summary>
    public bool CanPurchaseShield( DEProtectionType type ) {
        return GetShieldCoolDown( type ).TotalMinutes <= 0;
    }

    /// <summary>
    /// Resizes first, so a type id added after the array was saved still has a slot. A null array
    /// means no cooldown.
    /// </summary>
    public TimeSpan GetShieldCoolDown( DEProtectionType type ) {
        FixupShieldCooldownArraySize();
        if ( shieldCooldownExpiries == null ) {
            return TimeSpan.Zero;
        }
        if ( shieldCooldownExpiries[ type.id ] > now ) {
            return shieldCooldownExpiries[ type.id ].Subtract( now );
        }
        return TimeSpan.Zero;
    }

    /// <summary>
    /// Creates the array at the current type count when needed, resizes older arrays, then sets
    /// this type's end time from now.
    /// </summary>
    private void StartShieldCooldown( DEProtectionType type ) {
        if ( shieldCooldownExpiries == null ) {
            shieldCooldownExpiries = new DateTime[ DEProtectionTypes.count ];
        }
        FixupShieldCooldownArraySize();
        shieldCooldownExpiries[ type.id ] = now.AddDays( type.coolDownDays );
    }

    /// <summary>
    /// Grows the array to DEProtectionTypes.count, keeping existing entries. New slots hold
    /// default(DateTime), which equals DateTime.MinValue and so counts as expired. The array never
    /// shrinks.
    /// </summary>
    private void FixupShieldCooldownArraySize() {
        if ( shieldCooldownExpiries == null ) {
            return;
        }
        if ( shieldCooldownExpiries.Length < DEProtectionTypes.count ) {
            DateTime[] resized = new DateTime[ DEProtectionTypes.count ];
            Array.Copy( shieldCooldownExpiries, resized, shieldCooldownExpiries.Length );
            shieldCooldownExpiries = resized;
        }
    }

    /// <summary>
    /// Counts only units already flushed into the unit mirror.
    /// </summary>
    public int UnitCount() {
        return objects_Units.Count;
    }

    public DEObject_Unit GetUnitByIndex( int index ) {
        return objects_Units[ index ];
    }

    /// <summary>
    /// Pays once; the goldSecretAwarded flag in attachedData turns later messages into false.
    /// </summary>
    public bool ProcessMessage_GoldSecret( DEObjectData message ) {
        if ( !goldSecretAwarded ) {
            GiveGold( DE.settings.goldSecret_GoldAmount, "goldSecret", "goldSecret" );
            goldSecretAwarded = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each pass sends a "remove" message to the last object and then flushes the pending lists, so
    /// the list shrinks from the end when the object queues its own removal. The main list is
    /// replaced with a new one at the end.
    /// </summary>
    public bool ProcessMessage_RemoveAll( DEObjectData message ) {
        DEObjectData removeMessage = new DEObjectData();
        removeMessage.SetString( "id", "remove" );

        while ( objects.Count > 0 ) {
            DEObjectBase obj = objects[ objects.Count - 1 ];
            if ( obj is DEObject ) {
                ( obj as DEObject ).ProcessMessage( removeMessage );
            }
            ProcessAddAndRemoveLists();
        }

        objects = new List< DEObjectBase >();

        return true;
    }

    /// <summary>
    /// Builds friendly units with no house from reinforcementsData. The first vehicle among them
    /// becomes the carrier that the others enter. Only that carrier is added to the world.
    /// </summary>
    public bool ProcessMessage_DeployReinforcements( DEObjectData message ) {

        if ( reinforcementsData == null ) {
            DEDebug.LogError( "ProcessMessage_DeployReinforcements - reinforcementsData is null!" );
            return false;
        }

        DEObjectDescriptorList< DEObjectDescriptor > reinforcements = new DEObjectDescriptorList<DEObjectDescriptor>();

        if ( !reinforcements.Restore( reinforcementsData ) ) {
            DEDebug.LogError( "Unable to restore reinforcements list!" );
            return false;
        }

        if ( reinforcements.Size() == 0 ) {
            DEDebug.Log( "No reinforcements to deploy!" );
            return true;
        }

        List< DEObject_Unit > army = new List< DEObject_Unit >();

        DEObject_Vehicle vehicle = null;

        for ( int x = 0 ; x < reinforcements.Size() ; x++ ) {
            DEObjectDescriptor d = reinforcements.GetAt( x );
            if ( d != null ) {
                DEObject_Unit unit = d.InstantiateAsUnit();

                unit.houseId = -1;

                if ( unit is DEObject_Vehicle && vehicle == null ) {
                    vehicle = unit as DEObject_Vehicle;
                }

                unit.friendly = true;
                army.Add( unit );
            }
        }

        // With no vehicle in the list, a new level-1 friendly van is created to carry everyone.
        if ( vehicle == null ) {
            vehicle = new DEObject_Vehicle_Van();
            vehicle.InitEmptyContainer();
            vehicle.level = 1;
            vehicle.friendly = true;
        }

        for ( int x = 0 ; x < army.Count ; x++ ) {
            if ( army[ x ] != vehicle ) {
                vehicle.Enter( army[ x ] );
            }
        }

        // A position outside the map falls back to (0.5, 0.5).
        Vector2 pos = message.GetVector2( "position" );
        if ( !Map.IsWithinBounds( pos ) ) {
            pos = new Vector2( 0.5f, 0.5f );
        } 

        vehicle.SetPosition( pos );
        
        AddObject( vehicle );

        AudioManager.Play( "music_reinforcements_arrived" );

        UIHandler_ScrollingMessage.CreateMessage( UIText.Get( "watch_back_reinforcements" ), Color.red );

        return true;
    }

    /// <summary>
    /// An empty list still succeeds, with a message saying no troops are sent. Each descriptor goes
    /// to the first house that accepts it, and refusals are only warned about.
    /// </summary>
    public bool ProcessMessage_SendUnitsToProtect( DEObjectData message ) {
        DEObjectDescriptorList< DEObjectDescriptor > unitsToSend = new DEObjectDescriptorList<DEObjectDescriptor>();
        DEObjectData   unitsData = message.GetData( "unitDescriptorList" );
        if ( !unitsToSend.Restore( unitsData ) ) {
            return false;
        }

        if ( unitsToSend.Size() == 0 ) {
            UserMessages.Report( UIText.Get( "watch_back_no_troops_to_send_to", message.GetString( "protectedName" ) ) );
        } else {
            UserMessages.Report( UIText.Get( "watch_back_sending_units_to", message.GetString( "protectedName" ) ) );

            for ( int x = 0 ; x < unitsToSend.Size() ; x++ ) {
                if ( !SendReinforcementUnit( unitsToSend.GetAt( x ) ) ) {
                    DEDebug.LogWarning( "Warning - unable to send reinforcement: " + unitsToSend.GetAt( x ) );
                }
            }
        }

        return true;
    }

    private bool SendReinforcementUnit( DEObjectDescriptor descriptor ) {

        if ( descriptor == null ) {
            DEDebug.LogError( "SendReinforcementUnit - descriptor is null" );
            return false;
        }

        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_House h = objects[ x ] as DEObject_House;
            if ( h != null ) {
                if ( h.SendAsReinforcement( descriptor ) ) {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The budget comes from numberOfGangstersToSendWhenProtecting. First, at most one friendly
    /// vehicle that is not a car bomb and fits the budget is taken. Then passes over friendly
    /// non-NPC characters that are not embarking or busy add each one that fits and subtract its
    /// housing space. For example, a budget of 7 with a vehicle of space 4 and characters of space
    /// 2 leaves 3, then 1.
    /// </summary>
    public DEObjectData CalcUnitsToSendToProtect() {
        int numberOfGangstersToSendWhenProtecting = this.numberOfGangstersToSendWhenProtecting;

        DEObjectDescriptorList< DEObjectDescriptor > unitsToSend = new DEObjectDescriptorList<DEObjectDescriptor>();

        for ( int x = 0 ; x < objects.Count ; x++ ) {
            if ( objects[ x ] is DEObject_Vehicle && !( objects[ x ] is DEObject_Vehicle_CarBomb ) ) {
                DEObject_Vehicle vehicle = objects[ x ] as DEObject_Vehicle;
                if ( vehicle != null && vehicle.spreadsheet.housingSpace <= numberOfGangstersToSendWhenProtecting && vehicle.friendly ) {
                    DEObjectDescriptor d = new DEObjectDescriptor();
                    
                    d.houseId      = vehicle.houseId;
                    d.level        = vehicle.level;
                    d.objectTypeId = vehicle.objectTypeId;
                    
                    unitsToSend.Add( d );
                    
                    numberOfGangstersToSendWhenProtecting -= vehicle.spreadsheet.housingSpace;

                    break;
                }
            }
        }


        int lastValue = -1;

        // The loop ends when the budget reaches zero or a whole pass changes nothing, which
        // lastValue detects.
        while ( numberOfGangstersToSendWhenProtecting > 0 && lastValue != numberOfGangstersToSendWhenProtecting ) {

            lastValue = numberOfGangstersToSendWhenProtecting;

            for ( int x = 0 ; x < objects.Count && numberOfGangstersToSendWhenProtecting > 0 ; x++ ) {
                if ( objects[ x ] is DEObject_Unit_Character && !( objects[ x ] is DEObject_Unit_NPC ) ) {
                    DEObject_Unit_Character unit = objects[ x ] as DEObject_Unit_Character;
                    if ( unit != null && unit.spreadsheet.housingSpace <= numberOfGangstersToSendWhenProtecting && unit.friendly && unit.stateMachine.currentStateId != DEObject_UnitState.Embark && unit.stateMachine.currentStateId != DEObject_UnitState.Busy ) {
                        DEObjectDescriptor d = new DEObjectDescriptor();

                        d.houseId      = unit.houseId;
                        d.level        = unit.level;
                        d.objectTypeId = unit.objectTypeId;

                        unitsToSend.Add( d );

                        numberOfGangstersToSendWhenProtecting -= unit.spreadsheet.housingSpace;
                    }
                }
            }
        }

        DEDebug.Log( "CalcUnitsToSendToProtect - list has " + unitsToSend.Size() + " elements! World=" + playerName );

        return unitsToSend.Save();
    }

    /// <summary>
    /// Sums ComputePower over every structure in the main list.
    /// </summary>
    public int ComputePower() {
        int sum = 0;
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Structure structure = objects[ x ] as DEObject_Structure;
            if ( structure != null ) {
                sum += structure.ComputePower();
            }
        }
        return sum;
    }

    /// <summary>
    /// Every structure in other that is not a road or removable must exist here with the same id
    /// and type. Extra structures here are ignored.
    /// </summary>
    public bool IsValidAlternativeRepresentationOf( DEGameState other ) {
        for ( int x = 0 ; x < other.ObjectCount() ; x++ ) {
            DEObject_Structure o = other.GetObjectByIndex( x ) as DEObject_Structure;
            if ( o != null && !( o is DEObject_Road ) && !( o is DEObject_Removable ) ) {
                DEObject_Structure s = RetrieveObject< DEObject_Structure >( o.id );
                if ( s == null || s.objectTypeId != o.objectTypeId ) {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Takes removables straight out of the main list without going through Remove. x is stepped
    /// back so the element that shifted into the freed index is checked too.
    /// </summary>
    public void RemoveAllRemovables() {
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            if ( objects[ x ] is DEObject_Removable ) {
                objects.RemoveAt( x );
                x--;
            }
        }
    }

    /// <summary>
    /// Existing removables are cleared first. Each removable in other is copied into a new instance
    /// with a fresh fixed id at a free spot. The lists are flushed after each one so it is in the
    /// main list before the next location search. The copying stops at the first removable with no
    /// free spot.
    /// </summary>
    public void ImportRemovablesFrom( DEGameState other ) {
        RemoveAllRemovables();
        for ( int x = 0 ; other != null && x < other.ObjectCount() ; x++ ) {
            DEObject_Removable r = other.GetObjectByIndex( x ) as DEObject_Removable;
            if ( r != null ) {
                Vector2 pos;
                if ( DEObject_Removable.FindLocationForRemovable( this, out pos ) ) {
                    DEObjectData od = r.Save();
                    DEObject_Removable newRemovable = new DEObject_Removable();
                    newRemovable.Restore( od );
                    newRemovable.id = NextFixedObjectId();
                    newRemovable.SetPosition( pos );
                    AddObject( newRemovable );
                    ProcessAddAndRemoveLists();
                } else {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Assigns the list reference, so both states share one list afterwards. The pending lists and
    /// the unit mirror are not changed.
    /// </summary>
    public void UseObjectsFrom( DEGameState other ) {
        if ( other == null || other.objects == null ) {
            DEDebug.LogErrorWithStackTrace( "UseObjectsFrom: invalid pointer(s)" );
            return;
        }
        objects = other.objects;
    }

    /// <summary>
    /// Each structure here that is not a road or removable is replaced by a fresh copy of the
    /// structure with the same id in other, keeping this one's position and linked to this world. A
    /// missing or differently typed counterpart returns false at that point.
    /// </summary>
    public bool ImportObjectStatesFrom( DEGameState other ) {
        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Structure s = objects[ x ] as DEObject_Structure;
            if ( s != null && !( s is DEObject_Removable ) && !( s is DEObject_Road ) ) {
                DEObject_Structure o = other.RetrieveObject( s.id ) as DEObject_Structure;
                if ( o == null || o.objectTypeId != s.objectTypeId ) {
                    DEDebug.LogErrorWithStackTrace( "Invalid structure id=" + s.id );
                    return false;
                }
                DEObject_Structure newInstance = DEObjectFactory.Create<DEObject_Structure>( o.objectTypeId );
                DEObjectData data = o.Save();
                newInstance.Restore( data );
                newInstance.SetPosition( s.position3D );
                newInstance.world = this;
                objects[ x ] = newInstance;
            }
           
        }
        return true;
    }

    /// <summary>
    /// Scale is min + (1 - min) times the healthy fraction. For example, a min of 0.3 with half
    /// health gives 0.65, and full destruction gives 0.3. Banks and warehouses are skipped unless
    /// the flag includes them.
    /// </summary>
    public void DepleteDestroyedResourceHoldersToPercentage( float minPercentage, bool includeBanksAndWarehouses ) {
        for ( int x = 0 ; x < ObjectCount() ; x++ ) {
            DEObject_ResourceHolder r = GetObjectByIndex( x ) as DEObject_ResourceHolder;
            if ( r != null ) {
                if ( !includeBanksAndWarehouses && ( r is DEObject_Bank || r is DEObject_Warehouse ) ) {
                    continue;
                }
                float percentageDestroyed = r.CalcPercentageHealthy();
                float scaleFactor         = minPercentage + ( 1f - minPercentage ) * percentageDestroyed;
                DEDebug.Log( "Depleting object id=" + r.id + " to " + scaleFactor );
                r.DepleteToPercentage( scaleFactor );
            }
        }
    }

    /// <summary>
    /// Counts targetable structures other than walls and the share with no hit points. When a
    /// mansion exists, that share is halved and the mansion's own destruction adds 0.5. For
    /// example, 10 structures with 4 destroyed including the mansion give 0.4 times 0.5 plus 0.5 =
    /// 0.7. No targets give 0.
    /// </summary>
    public float CalcPercentageOfDestroyedStructures() {

        float totalScore         = 0;
        float totalPossibleScore = 0;

        bool  mansionDestroyed = false;
        bool  foundMansion     = false;

        for ( int x = 0 ; x < objects.Count ; x++ ) {
            DEObject_Structure s = objects[ x ] as DEObject_Structure;
            if ( s is DEObject_Mansion ) {
                foundMansion = true;
            }
            if ( s != null && !( s is DEObject_Wall ) && s.isTargetable ) {
                totalPossibleScore++;
                if ( s.hitPoints <= 0 ) {
                    totalScore++;
                    if ( s is DEObject_Mansion ) {
                        mansionDestroyed = true;
                    }
                }
            }
        }

        float percentageDestroyed = totalPossibleScore > 0 ? totalScore / totalPossibleScore : 0;

        if ( foundMansion ) {
            percentageDestroyed *= 0.5f;
            if ( mansionDestroyed ) {
                percentageDestroyed += 0.5f;
            }
        }

        return percentageDestroyed;
    }

    /// <summary>
    /// The defender's skulls are raised to 30 when below 30 with power under 500. The power
    /// threshold is 2000, or 100000 from a power of 1500 up. A power lead adds up to -20 to the
    /// loss, and a deficit up to +20. The gain is loss + 40, capped at the defender's skulls. For
    /// example, power 1000 against 500 gives a difference of 500, an extra -5, a loss of -25 and a
    /// gain of 15.
    /// </summary>
    public static void CalcAvailableSkullsForAttack( int attackerPower, int defenderPower, int attackerGroup, int defenderGroup, int attackersSkulls, int defendersSkulls, out int lossPoints, out int victoryPoints ) {

        const int minimumSkullsInLowPowerBattle = 30;

        if ( defendersSkulls < minimumSkullsInLowPowerBattle && defenderPower < 500 ) {
            defendersSkulls = minimumSkullsInLowPowerBattle;
        }

        int extremeDifferenceInPowerTreshold = 2000;

        if ( attackerPower >= 1500 ) {
            DEDebug.Log( "Using special threshold: ap=" + attackerPower + " dp= " + defenderPower );
            extremeDifferenceInPowerTreshold = 100000;
        }

        int powerDifference = attackerPower - defenderPower;

        float additionalSkullLoss = 0;

        if ( powerDifference > 0 ) {
            additionalSkullLoss = -20 * DE.Clamp01( (float)( powerDifference ) / extremeDifferenceInPowerTreshold );
        } else {
            additionalSkullLoss = 20 * DE.Clamp01( (float)( -powerDifference ) / extremeDifferenceInPowerTreshold );
        }

        lossPoints    = (int)( -20 + additionalSkullLoss );
        victoryPoints = lossPoints + 40;

        if ( victoryPoints > defendersSkulls ) {
            victoryPoints = defendersSkulls;
        }
        
        // The loss never takes the player below zero skulls; with 5 skulls a loss of -25 becomes
        // -5.
        if ( attackersSkulls + lossPoints < 0 ) {
            lossPoints = -attackersSkulls;
        }

        // The loss stays at least -1 and the gain at least 1. For example, a deficit of 2000 or
        // more gives an extra +20, a loss of 0 raised to -1, and a gain of 40.
        if ( lossPoints >= 0 ) {
            lossPoints = -1;
        }

        if ( victoryPoints <= 0 ) {
            victoryPoints = 1;
        }

        // Players sharing a group with an id above zero neither win nor lose skulls.
        if ( attackerGroup > 0 && attackerGroup == defenderGroup ) {
            lossPoints    = 0;
            victoryPoints = 0;
        }
    }

    /// <summary>
    /// From 0.5 destroyed upward, the change scales from 0 to maxSkulls; below 0.5 it scales from
    /// minSkulls at 0 to 0 at 0.5. For example, with -20 and 20, 0.75 gives 10 and 0.25 gives -10.
    /// Math.Round uses its default midpoint-to-even rounding.
    /// </summary>
    public static int CalcBattlePointChangeMinMaxSkulls( int minSkulls, int maxSkulls, float percentageDestroyed ) {
        percentageDestroyed = DE.Clamp01( percentageDestroyed );
        if ( percentageDestroyed >= 0.5f ) {
            return (int)Math.Round( maxSkulls * ( percentageDestroyed - 0.5f ) / 0.5f );
        } else {
            return (int)Math.Round( minSkulls * ( 1.0f - percentageDestroyed / 0.5f ) );
        }
    }

    /// <summary>
    /// The loss and gain from CalcAvailableSkullsForAttack become the min and max for the scaling,
    /// and victory means at least half destroyed.
    /// </summary>
    public static int CalcBattlePointChange( int attackerPower, int targetPower, int attackerGroupId, int targetGroupId, int attackerSkulls, int targetSkulls, float percentageDestroyed, out bool attackerVictory ) {
        int minSkulls;
        int maxSkulls;
        CalcAvailableSkullsForAttack( attackerPower, targetPower, attackerGroupId, targetGroupId, attackerSkulls, targetSkulls, out minSkulls, out maxSkulls );
        int pointChange = CalcBattlePointChangeMinMaxSkulls( minSkulls, maxSkulls, percentageDestroyed );
        attackerVictory = percentageDestroyed >= 0.5f;
        return pointChange;
    }
} 
