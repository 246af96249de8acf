/// <summary>
/// Stores one single-player level's progress, serialised with protobuf member numbers 1-5: the best
/// destruction as a 0-1 fraction, and the currency available and already taken for both currencies.
/// The static helpers convert level ids 0-47 to game-state ids by adding 21, and decide unlocking
/// from the previous level's result.
/// </summary>
[System.Serializable]
[ProtoBuf.ProtoContract]
public class DESinglePlayerLevelInfo
{
    public const int firstLevelId = 21;
    public const int maxSinglePlayerLevels = 48;

    [ProtoBuf.ProtoMember(1)]
    public float bestDestruction;

    [ProtoBuf.ProtoMember(2)]
    public int currency0Available;
    [ProtoBuf.ProtoMember(3)]
    public int currency1Available;

    [ProtoBuf.ProtoMember(4)]
    public int currency0Taken;
    [ProtoBuf.ProtoMember(5)]
    public int currency1Taken;

    public int currency0Left
    {
        // The remaining amount is clamped at zero, so 100 available with 120 taken gives 0.
        get { return DE.Max(currency0Available - currency0Taken, 0); }
    }

    public int currency1Left
    {
        get { return DE.Max(currency1Available - currency1Taken, 0); }
    }

    /// <summary>
    /// Level 3 maps to 24. An id outside 0-47 is logged with a stack trace and returns -1.
    /// </summary>
    public static int LevelIdToGameStateId(int levelId)
    {
        if (!IsValidLevelId(levelId))
        {
            DEDebug.LogErrorWithStackTrace("Invalid level id: " + levelId);
            return -1;
        }

        return levelId + firstLevelId;
    }

    public static bool IsSinglePlayerLevel(int gameStateId)
    {
        // The range is inclusive at both ends, so ids 21 through 69 are accepted.
        return firstLevelId <= gameStateId && gameStateId <= firstLevelId + maxSinglePlayerLevels;
    }

    public static bool IsValidLevelId(int levelId)
    {
        return 0 <= levelId && levelId < maxSinglePlayerLevels;
    }

    public DESinglePlayerLevelInfo GetCopy()
    {
        // This is a field-by-field copy, so editing the copy leaves the original unchanged.
        DESinglePlayerLevelInfo copy = new DESinglePlayerLevelInfo();
        copy.bestDestruction = bestDestruction;
        copy.currency0Available = currency0Available;
        copy.currency1Available = currency1Available;
        copy.currency0Taken = currency0Taken;
        copy.currency1Taken = currency1Taken;
        return copy;
    }

    public override string ToString()
    {
        return 
            "bestDestruction=" + bestDestruction + 
            " currency0Available=" + currency0Available +
            " currency1Available=" + currency1Available +
            " currency0Taken=" + currency0Taken +
            " currency1Taken=" + currency1Taken + 
            " currency0Left=" + currency0Left + 
            " currency1Left=" + currency1Left;
    }

    /// <summary>
    /// A level above 0 unlocks once the previous entry's bestDestruction reaches 0.5; for example,
    /// level 2 needs singlePlayerLevelInfo[1] at 0.5 or more. Negative indices, missing stats or a
    /// short array all return false.
    /// </summary>
    public static bool IsLevelUnlocked(DEGameState gameState, int levelIndex)
    {
        // First level is always unlocked
        if (levelIndex == 0)
            return true;

        // Check previous level - unlocked after it's beaten
        return
            levelIndex > 0 &&
            gameState != null &&
            gameState.gameStats != null &&
            gameState.gameStats.singlePlayerLevelInfo != null &&
            gameState.gameStats.singlePlayerLevelInfo.Length > (levelIndex - 1) &&
            gameState.gameStats.singlePlayerLevelInfo[levelIndex - 1] != null &&
            gameState.gameStats.singlePlayerLevelInfo[levelIndex - 1].bestDestruction >= 0.5f;
    }
}
