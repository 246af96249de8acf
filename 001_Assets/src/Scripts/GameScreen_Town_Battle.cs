/*
 * Town screen variant that, by default, reports its battle as started and never ended.
 */
using UnityEngine;
using Priralin;

public class GameScreen_Town_Battle : GameScreen_Town
{
	public DEGameState attackerWorld;

	public virtual bool HasBattleStarted()
	{
		return true;
	}

	public virtual bool HasBattleEnded()
	{
		return false;
	}
}
