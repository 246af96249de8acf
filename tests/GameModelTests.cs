using System.Linq;
using Priralin;
using UnityEngine;
using Xunit;

public class GameModelTests {
	public GameModelTests() {
		// as Game.Start joins the sheets to the data files
		Spreadsheet.loadStringFromResource = DERemoteSpreadsheets.LoadStringFromResource;
		// The reset drops sheets cached before the loader was set.
		SpreadsheetCache.Reset();
	}

	static DEObject Place(DEGameState world, string typeId, int level, Vector2 position) {
		DEObject obj = DEObjectFactory.Create(typeId);
		obj.level = level;
		obj.SetPosition(position);
		// The object starts at full health, so only the cannon's hit changes anything.
		obj.hitPoints = obj.CalcMaxHitPoints();
		world.AddObject(obj);
		return obj;
	}

	[Fact]
	public void AGameStateRestoresTheSameStructuresLevelsPositionsAndHitPoints() {
		DEGameState world = DEDefaultGameState.Create();
		Place(world, "wall", 2, new Vector2(10, 14));
		DEObject cannon = Place(world, "cannon", 1, new Vector2(30, 8));
		// Half damage leaves the cannon's hit points below max, which the restore must keep.
		cannon.TakeHit(cannon.hitPoints / 2, Vector2.zero, null, false);

		// Processed before writing, so the two placed structures are among the world's objects.
		world.ProcessAddAndRemoveLists();
		DEGameState restored = DEGameState.FromData(DEObjectData.FromBytes(world.ToData().ToBytes()));

		// Sorted, so the comparison does not depend on object order.
		string[] before = Structures(world).Select(Describe).OrderBy(s => s).ToArray();
		string[] after = Structures(restored).Select(Describe).OrderBy(s => s).ToArray();
		// Five default buildings plus the wall and the cannon.
		Assert.Equal(7, before.Length); // with the default town's five buildings
		Assert.Equal(before, after);
		Assert.True(Structures(restored).Single(s => s.objectTypeId == "cannon").CalcPercentageHealthy() < 1f);
	}

	static DEObject_Structure[] Structures(DEGameState world) {
		return world.GetObjects<DEObject_Structure>().Where(s => s != null).ToArray();
	}

	static string Describe(DEObject o) {
		return o.objectTypeId + " L" + o.level + " at " + o.position2D + " hp " + o.hitPoints;
	}

	[Fact]
	public void AStateIdReachedUnderTwoSpellingsSetsTheSameRegisteredState() {
		DEObject_Unit soldier = DEObjectFactory.Create<DEObject_Unit>("soldier");
		Assert.True(soldier.SetState(UnitStates.kStopPursue));
		int viaUnitStates = soldier.stateMachine.currentStateId;
		// Idle is set in between, so the last check sees a state set again rather than one left
		// over.
		Assert.True(soldier.SetState(UnitState.Idle));
		Assert.True(soldier.SetState(UnitState_IdleMove.UnitStateId));
		Assert.Equal(viaUnitStates, soldier.stateMachine.currentStateId);
	}
}
