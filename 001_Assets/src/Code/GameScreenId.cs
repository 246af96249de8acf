public enum GameScreenId
{
	INVALID,
	Boot,
	Load,
	Town_Home,
	Town_Visit,
	Town_Battle,
	Town_BattleReplay,
	Town_BattleSinglePlayer,
	Town_Intro,
	CityPlannerSelector,
	Town_CityPlanner
}
