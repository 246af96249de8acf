/*
 * A life-force extractor on a 4x4 footprint. It answers the collect message, chooses one of three
 * collect sounds by the collected fraction, and reports a life-force storage message. Its
 * production bonus comes from the henchman multiplier. In battle it explodes once, when its hit
 * points drop to zero.
 */
using UnityEngine;

public class DEObject_Lab : DEObject_Extractor
{
    /// <summary>
    /// Holds the previous frame's hit points, used to detect the change from alive to dead. Because
    /// it starts at 100, a lab that is already dead on its first battle Update also explodes.
    /// </summary>
    private float previousHitPoints = 100;

    public DEObject_Lab()
        : base(DECurrencyType.LifeForce)
    {
        shape = new FShape_Rect(new Vector2(4, 4));
    }

    public override string objectTypeId
    {
        get
        {
            return "extractorLifeForce";
        }
    }

    public override string spreadsheetName
    {
        get
        {
            return "Structure_Lab";
        }
    }

    public override Vector2 gridArea
    {
        get { return new Vector2(4, 4); }
    }

    protected override int CalcHourlyProductionBonus()
    {
        // Bad Blue henchman increases your production if you are mean to him
        int badBlueBonus = 0;
        if (world.henchman != null && world.henchman.badBlueProductionBonusMultiplier>1)
        {
            // Computes the extra above the base rate. For example, 400 per hour with a multiplier
            // of 1.5 gives (int)600 - 400 = 200.
            badBlueBonus = (int)(spreadsheet.productionPerHour*world.henchman.badBlueProductionBonusMultiplier) - spreadsheet.productionPerHour;
        }

        return badBlueBonus + base.CalcHourlyProductionBonus();
    }

    public override bool ProcessMessage(DEObjectData message)
    {        
        // if message to collect, do it
        if (message.GetString("id") == "collect")
        {
            ProcessCollectMessage(DECurrencyType.LifeForce);
            return true;
        }

        return base.ProcessMessage(message);
    }

    protected override void PlayCollectSound(float percentageCollected)
    {
        // Above two thirds plays the third sound, above one third the second, and anything else
        // the first.
        if (percentageCollected > 0.66666666f)
        {
            AudioManager.Play("collect_badblue_3"); // EXTRACTOR COLLECT SOUND
        }
        else if (percentageCollected > 0.33333333f)
        {
            AudioManager.Play("collect_badblue_2"); // EXTRACTOR COLLECT SOUND
        }
        else
        {
            AudioManager.Play("collect_badblue_1"); // EXTRACTOR COLLECT SOUND
        }
    }

    protected override void ReportNeedStorage()
    {
        UserMessages.ReportId("need_lifeforce_storage");
    }

    public override void Update()
    {
        base.Update();

        if (hitPoints <= 0 && previousHitPoints > 0 && world.battleMode)
        {
            DEExplosion.Create(world, position3D, (float)spreadsheet.GetInt("destructionExplosionHitpoints", 100), spreadsheet.GetFloat("destructionExplosionRadius", 5), null, "lab_explode", true, 3, this, false, true, false);
            RenderObjectManager.CameraShakeEffect();
        }

        // Updated after the check, so the explosion fires only on the frame where hit points cross
        // to zero.
        previousHitPoints = hitPoints;
    }
}
