/*
 * Base for one-per-world decorations tied to the player's leaderboard rank. Outside battle, the
 * first Update where a rank is available compares it with requiredLeaderboardPosition. It then
 * switches between a full statue (level 1) and a partial statue (level 2) and resets hit points
 * for that level. It also adds up how long the full statue has been held, across saves, using
 * monumentState, dateObtained and previousTimeHeld.
 */
using System;
using UnityEngine;
using Priralin;

public abstract class DEObject_Monument : DEObject_Decoration
{
    enum MonumentState
    {
        NotSet,
        FullStatue,
        PartialStatue,
    }

    /// <summary>
    /// MaxValue means the full statue was never obtained.
    /// </summary>
    DateTime dateObtained = DateTime.MaxValue;
    TimeSpan previousTimeHeld = TimeSpan.Zero;
    MonumentState monumentState;
    /// <summary>
    /// Once set, the rank check is skipped for the rest of this instance's life.
    /// </summary>
    bool updatedMonument = false;

    public DEObject_Monument()
    {
        shape = new FShape_Rect(new Vector2(1, 1));
    }

    TimeSpan totalTimeHeld
    {
        get
        {
            // Full: stored time plus the current stretch. With 2 hours stored, obtained 30 minutes
            // ago, the result is 2 hours 30 minutes.
            if (monumentState == MonumentState.FullStatue)
            {
                return previousTimeHeld.Add(world.now.Subtract(dateObtained));
            }
            else return previousTimeHeld;
        }
    }
    public override Vector2 gridArea
    {
        get
        {
            return new Vector2(1, 1);
        }
    }

    public override DEObjectData Save()
    {
        DEObjectData data = base.Save();
        data.SetInt("monumentState", (int)monumentState);
        data.SetDate("dateObtained", dateObtained);
        data.SetTimeSpan("previousTimeHeld", previousTimeHeld);
        return data;
    }

    public override bool Restore(DEObjectData data)
    {
        if (!base.Restore(data))
        {
            return false;
        }

        // Missing keys fall back to NotSet and MaxValue, matching a fresh monument.
        monumentState = (MonumentState)data.GetInt("monumentState", (int)MonumentState.NotSet);
        dateObtained = data.GetDate("dateObtained", DateTime.MaxValue);
        previousTimeHeld = data.GetTimeSpan("previousTimeHeld");

        return true;
    }

    public abstract int requiredLeaderboardPosition
    {
        get;
    }

    public override bool HasMaxQuantityBeenReached()
    {
        // Only one monument of each type may exist.
        if (world.CountObjectsWithId(objectTypeId) > 0)
        {
            return true;
        }

        int position = -1;
        world.GetLeaderboardPosition(out position);
        // A negative position (unranked) or a number larger than required blocks purchase. With
        // required 10, position 12 blocks it.
        if ((position < 0 || position > requiredLeaderboardPosition))
        {
            return true;
        }

        return false;
    }

    public override string GetShopWindowText()
    {
        if (world.CountObjectsWithId(objectTypeId) > 0)
        {
            return UIText.Get("monument_already_acquired");
        }

        // Null when none is owned yet.
        return null;
    }

    public override void Update()
    {
        base.Update();
        
        if (!world.battleMode)
        {
            UpdateMonumentState();
        }
    }

    private void UpdateMonumentState()
    {
        MonumentState newState = MonumentState.FullStatue;
        int position;
        // Until the world reports a position, the check is retried on each update.
        if (!updatedMonument && world.GetLeaderboardPosition(out position))
        {
            if (position < 0 || position > requiredLeaderboardPosition)
            {
                newState = MonumentState.PartialStatue;
            }
            else
            {
                newState = MonumentState.FullStatue;
            }

            if (newState != monumentState)
            {
                if (newState == MonumentState.FullStatue)
                {
                    dateObtained = world.now;
                    level = 1;
                    hitPoints = CalcMaxHitPoints();
                }
                if (newState == MonumentState.PartialStatue)
                {
                    // If dateObtained is still MaxValue, duration is negative and nothing is
                    // added.
                    TimeSpan duration = world.now.Subtract(dateObtained);
                    if (duration.TotalMinutes > 0)
                    {
                        previousTimeHeld = previousTimeHeld.Add(duration);
                    }
                    level = 2;
                    hitPoints = CalcMaxHitPoints();
                }
                monumentState = newState;
            }
            updatedMonument = true;
        }
        
    }

    public override void PopulateInfoGrid(DEObject.PopulateInfoGridDelegate addContentLine, bool forUpgrade)
    {
        base.PopulateInfoGrid(addContentLine, forUpgrade);
      
        // The lambda is evaluated when invoked, so the displayed time reflects the moment of
        // display.
        addContentLine(UIText.Get("time_held"), ()=>{            
            return RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(totalTimeHeld, true);
        }, false);
    }
}
