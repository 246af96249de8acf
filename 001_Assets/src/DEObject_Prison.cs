/*
 * A 6x6 research-facility structure that spawns prisoner characters on any update where its
 * prisoner list is empty, it is alive and its level is positive. The prisoners stay tied to it.
 * They move by the same offset when it moves and receive its "remove" message once the base
 * accepts it. They are set to die while its hit points are at or below zero.
 */
using System.Collections.Generic;

/// <summary>
/// Utility structure: DEObject_Prison (Unit Storage is core gameplay on this structure)
/// </summary>
public class DEObject_Prison : DEObject_ResearchFacility
{
    /// <summary>
    /// Spawning reruns whenever this list is empty, so it must keep the created characters.
    /// </summary>
    public List<DEObject_Unit_Character> prisoners = new List<DEObject_Unit_Character>();

    public DEObject_Prison()
    {
        shape = new FShape_Rect(new UnityEngine.Vector2(6, 6));     
    }

    public override UnityEngine.Vector2 gridArea { get { return new UnityEngine.Vector2(6, 6); } }

    public override string objectTypeId
	{
		get	{ return "prison"; }
	}

	public override string spreadsheetName
	{
		get { return "Structure_Prison"; }
	}
   
    public override void Update()
    {
        base.Update();
        UpdatePrisoners();
    }

    /// <summary>
    /// Places the unit 3 units along y from the prison's position.
    /// </summary>
    public void CommissionUnit(DEObject_Unit unit)
    {
        unit.SetPosition(position2D + new UnityEngine.Vector2(0, 3));
    }

    void UpdatePrisoners()
    {
        if (prisoners.Count == 0 && hitPoints > 0 && level > 0)
        {            
            // Spawns level + 2 characters, and later checks override earlier ones. For level 5 (i
            // = 0..6): thief, grenadier, derHammer, thief, derHammer, grenadier, soldier; at i = 6
            // the i == 6 rule beats both modulo rules.
            for (int i = 0; i < level + 2; i++)
            {
                string character = "grenadier";

                if (i % 2 == 0)
                {
					character = "derHammer";
                }
				if (i % 3 == 0)
				{
					character = "thief";
				}
				if (i == 6)
				{
					character = "soldier";
				}

                DEObject_Unit_Character prisoner = DEObjectFactory.Create<DEObject_Unit_Character>(character);
                world.AddObject(prisoner);
                prisoners.Add(prisoner);
                prisoner.SetPosition(position2D);
                prisoner.friendly = true;
                prisoner.SetState(DEObject_Unit_Character.STATE_PRISONER);
                // Example: a level 8 prison gives level 6 prisoners.
                prisoner.level = level <= 6 ? level : 6; // Cap units at level 6.
            }
        }

        // destroy prisoners if the prison is destroyed
        if (hitPoints <= 0)
        {
            // Runs on every update while the prison is dead. Only free or still-imprisoned
            // characters are switched to the die state; those in other states are left alone.
            for (int i = 0; i < prisoners.Count; i++)
            {
                DEObject_Unit_Character character = prisoners[i];
                if (character.stateMachine.currentStateId == DEObject_Unit_Character.STATE_FREE ||
                    character.stateMachine.currentStateId == DEObject_Unit_Character.STATE_PRISONER)
                {
                    character.SetState(DEObject_Unit.STATE_DIE);
                }
            }
        }
    }

    public override bool ProcessMessage(DEObjectData message)
    {
        string messageId = message.GetString("id");
        if (messageId == "remove")
        {
            // Prisoners get the same message only after the base accepts it, and their own results
            // are ignored.
            if (base.ProcessMessage(message))
            {
                for (int i = 0; i < prisoners.Count; i++)
                {
                    prisoners[i].ProcessMessage(message);
                }
                return true;
            }

            return false;
        }
        else
        {
            return base.ProcessMessage(message);
        }
    }

    public override void SetPosition(UnityEngine.Vector2 newPos)
    {
        // The delta must be taken before base.SetPosition changes position2D. Prisoners follow
        // only while the prison has hit points.
        UnityEngine.Vector2 delta = newPos - position2D;
        base.SetPosition(newPos);
        for (int i = 0; hitPoints > 0 && i < prisoners.Count; i++)
        {
            prisoners[i].SetPosition(prisoners[i].position2D + delta);
        }
    }
}
