// Stand-in for the Facebook SDK for Unity: the names of Facebook's predefined app events.
public static class FBAppEventName {
	public const string AchievedLevel = "fb_mobile_level_achieved";
	public const string CompletedTutorial = "fb_mobile_tutorial_completion";
	public const string UnlockedAchievement = "fb_mobile_achievement_unlocked";
	public const string SpentCredits = "fb_mobile_spent_credits";
}
