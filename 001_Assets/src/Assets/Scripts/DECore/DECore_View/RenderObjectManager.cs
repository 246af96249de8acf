/*
 * Keeps a registry of view objects built for simulation objects, drives their per-frame updates,
 * and offers helpers that spawn UI controls, particle prefabs and camera shake on the map. Create
 * asks the replaceable createFunc for a view and stores it in a slot list, writing the slot index
 * back to the view's _listIndex. Remove clears that slot and queues it for reuse, while Update and
 * RecreateAll walk the list and skip empty slots. The enabled flag gates creation, updating and
 * most effect helpers.
 */
using UnityEngine;
using System.Collections.Generic;

public static class RenderObjectManager
{
    public delegate RenderObject CreateFunc(DEObject o);

    /// <summary>
    /// When false, Create returns null and Update, RecreateAll and most effect helpers do nothing;
    /// CreateGiveCurrencyEffect and CreateUIEffect do not check it.
    /// </summary>
    public static bool enabled = true;

    /// <summary>
    /// A view's _listIndex is its position here, and a null entry marks a slot freed by Remove.
    /// </summary>
    private static List<RenderObject> objects = new List<RenderObject>();
    /// <summary>
    /// Stack of freed indices into objects; Create pops the most recently freed one before
    /// appending.
    /// </summary>
    private static List<int> availableSlots = new List<int>();

    /// <summary>
    /// Factory used by Create; the static constructor points it at DefaultCreateFunc, and callers
    /// may assign another.
    /// </summary>
    public static CreateFunc createFunc = null;

    /// <summary>
    /// Frame of the last hit effect that passed the throttle in CreateTakeHitEffect, shared by all
    /// objects.
    /// </summary>
    private static int frameLastCreated = 0;

    static RenderObjectManager()
    {
        createFunc = new CreateFunc(DefaultCreateFunc);
    }

    public static RenderObject Create(DEObject o)
    {
        if (!enabled)
            return null;

        // A null result is logged and returned without taking a slot.
        RenderObject result = createFunc(o);
        if (result == null)
            Debug.LogError("Unable to create render object for " + o.objectTypeId);
        else if (availableSlots.Count > 0)
        {
            // Reuses the last freed slot. Example: after views at indices 3 then 7 are removed,
            // the next Create takes 7 and the one after takes 3.
            int slotAvailable = availableSlots[availableSlots.Count - 1];
            availableSlots.RemoveAt(availableSlots.Count - 1);
            objects[slotAvailable] = result;
            result._listIndex = slotAvailable;
        }
        else
        {
            objects.Add(result);
            result._listIndex = objects.Count - 1;
        }

        return result;
    }

    /// <summary>
    /// Maps a simulation object to its view through a chain of independent type checks rather than
    /// else-if, so when an object matches several checks the last matching line decides. An
    /// unmatched type returns null, which Create logs. Shots come from a pool, and the grenade,
    /// mortar shell and C4 bomb get a generic sprite animation whose atlas, sprite, animation and
    /// material names are passed inline.
    /// </summary>
    public static RenderObject DefaultCreateFunc(DEObject o)
    {
        RenderObject ro = null;

        if (o is DEObject_UnitProducer)
            ro = new RenderObject_UnitProducer(o as DEObject_UnitProducer);
        if (o is DEObject_House)
            ro = new RenderObject_Structure(o as DEObject_House);
        if (o is DEObject_Wall)
            ro = new RenderObject_Wall(o as DEObject_Wall);
        if (o is DEObject_Road)
            ro = new RenderObject_Road(o as DEObject_Road);
        if (o is DEObject_GuardTower)
            ro = new RenderObject_GuardTower(o as DEObject_GuardTower);
        if (o is DEObject_MachineGun)
            ro = new RenderObject_MachineGun(o as DEObject_MachineGun);
        if (o is DEObject_Mortar)
            ro = new RenderObject_Mortar(o as DEObject_Mortar);
        if (o is DEObject_Projectile_Shot)
            ro = RenderObject_Projectile_Shot.GetFromPool(o as DEObject_Projectile_Shot);
        if (o is DEObject_Projectile_Grenade)
            ro = new RenderObject_SpriteAnim_SimpleAnim(o, "Atlases/units1Atlas", "grenade", "roll", "Atlases/units1Material", true, 20, 0.5f);
        if (o is DEObject_Projectile_Mortar)
            ro = new RenderObject_SpriteAnim_SimpleAnim(o, "Atlases/buildings2Atlas", "mortar", "fly", "Atlases/buildings2Material", true, 15, 0);
        if (o is DEObject_C4Bomb)
            ro = new RenderObject_SpriteAnim_SimpleAnim(o, "Atlases/buildings2Atlas", "c4bomb", "flash", "Atlases/buildings2Material", false, 20, 0);
        if (o is DEObject_Bank)
            ro = new RenderObject_Bank(o as DEObject_Bank);
        if (o is DEObject_Warehouse)
            ro = new RenderObject_StorageLifeForce(o as DEObject_Warehouse);
        if (o is DEObject_Lab)
            ro = new RenderObject_ExtractorLifeForce(o as DEObject_Lab);
        if (o is DEObject_Shop)
            ro = new RenderObject_Shop(o as DEObject_Shop);
        if (o is DEObject_Mansion)
            ro = new RenderObject_HighCommand(o as DEObject_Mansion);
        if (o is DEObject_Hutch)
            ro = new RenderObject_Structure(o as DEObject_Hutch);
        if (o is DEObject_Prison)
            ro = new RenderObject_Prison(o as DEObject_Prison);
        if (o is DEObject_Garage)
            ro = new RenderObject_ResearchFacility(o as DEObject_Garage);
        if (o is DEObject_Removable)
            ro = new RenderObject_Removable(o as DEObject_Removable);
        if (o is DEObject_TopPlayerStatue)
            ro = new RenderObject_Structure(o as DEObject_TopPlayerStatue);
        if (o is DEObject_LeaderboardStatue)
            ro = new RenderObject_Structure(o as DEObject_LeaderboardStatue);
        if (o is DEObject_Bunker)
            ro = new RenderObject_Bunker(o as DEObject_Bunker);
        if (o is DEObject_Club)
            ro = new RenderObject_Club(o as DEObject_Club);
        if (o is DEObject_Unit_DemExp)
            ro = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_DemExp);
        if (o is DEObject_Unit_Thief)
            ro = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Thief);
        if (o is DEObject_Unit_DerHammer)
            ro = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_DerHammer);
        if (o is DEObject_Unit_Wrecker)
            ro = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Wrecker);
        if (o is DEObject_Unit_Soldier)
            ro = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Soldier);
        if (o is DEObject_Unit_Sniper)
            ro = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Sniper);
        if (o is DEObject_Unit_Grenadier)
            ro = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Grenadier);
        if (o is DEObject_Unit_Medic)
            ro = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_Medic);
        if (o is DEObject_Unit_NPC_Builder)
            ro = new RenderObject_SpriteAnim_Unit(o as DEObject_Unit_NPC_Builder);
        if (o is DEObject_Vehicle_Van)
            ro = new RenderObject_SpriteAnim_Unit(o as DEObject_Vehicle_Van);
        // Both trap kinds are passed as the shared type DEObject_Trap to the same view class.
        if (o is DEObject_Trap_Jaws)
            ro = new RenderObject_Structure_Trap(o as DEObject_Trap);
        if (o is DEObject_Trap_Mine)
            ro = new RenderObject_Structure_Trap(o as DEObject_Trap);
        return ro;
    }

    public static void Remove(RenderObject o)
    {
        // Setting _listIndex to -1 makes a second Remove of the same view a no-op; null or
        // unregistered views are ignored.
        if (o != null && o._listIndex >= 0)
        {
            objects[o._listIndex] = null;
            availableSlots.Add(o._listIndex);
            o._listIndex = -1;
        }
    }

    public static void Update()
    {
        if (!enabled)
            return;
        // Count is re-read on every pass, so views appended during the loop are updated in this
        // same pass.
        for (int i = 0; i < objects.Count; i++)
        {
            if (objects[i] != null)
                objects[i].Update();
        }
    }

    public static Priralin.UIControl_Prefab CreatePrefabEffect(string prefabPath, Vector3 mapPosition, float duration)
    {
        if (enabled)
        {
            // The UI coordinates are written into the control's offset as an "x, y" string.
            Vector2 controlPosition = Map.MapToUI(mapPosition);
            Priralin.UIControl_Prefab effect = Priralin.UISystem.CreateControl<Priralin.UIControl_Prefab>("prefab_template");
            effect.MakeInfoUnique();
            effect.info.resourcePath = prefabPath;
            effect.info.zOffset = RenderZOffsets.PARTICLE_EFFECTS_GAME;
            effect.info.offset = controlPosition.x + ", " + controlPosition.y;
            UIHandler_AutoRemove autoRemove = effect.AddHandler<UIHandler_AutoRemove>();
            autoRemove.timer = duration;
            Map.mapRoot.Add(effect);
            return effect;
        }
        return null;
    }

    public static void CreateUISystemEffect(string controlId, Vector2 mapPosition)
    {
        if (enabled)
        {
            Priralin.UIControl control = Priralin.UISystem.CreateControl(controlId);
            // If CreateControl returns null, the effect is silently skipped.
            if (control != null)
            {
                Vector2 uiPos = Map.MapToUI(mapPosition);
                control.MakeInfoUnique().offset = uiPos.x + "," + uiPos.y;
                Map.mapRoot.Add(control);
            }
        }
    }

    /// <summary>
    /// This overload sets no offset; a follow handler is attached only when the unit is non-null.
    /// </summary>
    public static void CreateUISystemEffect(string controlId, DEObject_Unit objectToFollow)
    {
        if (enabled)
        {
            Priralin.UIControl control = Priralin.UISystem.CreateControl(controlId);
            if (control != null)
            {
                if (objectToFollow != null)
                {
                    UIHandler_FollowUnit followHandler = new UIHandler_FollowUnit(objectToFollow);
                    control.AddHandler(followHandler);
                }
                Map.mapRoot.Add(control);
            }
        }
    }

    public static void CameraShakeEffect()
    {
        if (enabled)
        {
            // Only one shake handler is kept on the map root, so repeated calls restart its timer
            // instead of stacking.
            UIHandler_CameraShakeEffect handler = Map.mapRoot.FindHandler<UIHandler_CameraShakeEffect>();
            if (handler == null)
                handler = Map.mapRoot.AddHandler<UIHandler_CameraShakeEffect>();
            handler.ResetTimer();
        }
    }

    public static void RecreateAll()
    {
        if (enabled)
        {
            for (int i = 0; objects != null && i < objects.Count; i++)
            {
                if (objects[i] != null)
                    objects[i].Recreate();
            }
        }
    }

    /// <summary>
    /// Builds the "giveSpecialCurrency" control at the converted position. It passes the amount and
    /// the currency's color prefix to the effect handler and sets the currency icon on the sprite
    /// found under the control.
    /// </summary>
    public static void CreateGiveCurrencyEffect(Vector2 worldPos, DECurrencyType currencyType, int amount)
    {
        Priralin.UIControl_DrawCall control = Priralin.UISystem.CreateControl<Priralin.UIControl_DrawCall>("giveSpecialCurrency");
        if (control != null)
        {
            Vector2 pos = Map.MapToUI(worldPos);
            control.MakeInfoUnique();
			control.info.offset = pos.x + "," + pos.y;
			control.info.zOffset = -1021;
			control.position = pos;
			control.FindHandler<UIHandler_GiveSpecialCurrencyEffect>().amount = amount;
			control.FindHandler<UIHandler_GiveSpecialCurrencyEffect>().stringPrefix = DECurrencyTypeName.GetColor(currencyType);
			control.FindControl<Priralin.UIControl_Sprite>(true).MakeInfoUnique().spriteId = DECurrencyTypeName.IconName(currencyType);
			Map.mapRoot.Add(control);
        }
    }
    
    public static void CreateTakeHitEffect(DEObject hitObject, Vector2 hitDirection)
    {
        // A global throttle allows at most one hit effect every 25 frames across all objects.
        // Example: after an effect at frame 100, a call at frame 110 returns early, and one at
        // frame 125 goes ahead because 125 - 100 is not below 25.
        if (Time.frameCount - frameLastCreated < 25)
            return;

        frameLastCreated = Time.frameCount;

		// Plays the object's hit sound, spawns its hit particle at position3D, then rotates the
		// particle toward hitDirection.
		AudioManager.Play(hitObject.takeHitSoundEffectType, hitObject);
		GameObject effect = Create3DEffect(hitObject.takeHitParticleEffectType, hitObject.position3D);
        if (effect != null)
            Update3DEffectPositionAndDirection(effect, hitObject.position3D, hitDirection);
    }

    public static GameObject Create3DEffect(string prefabPath, Vector3 worldPosition)
    {
        if (enabled)
        {
            // The new object goes under the scene object named "3D Objects" and takes its layer.
            // It is placed at worldPosition relative to that parent, with identity rotation and
            // unit scale.
            GameObject obj = Priralin.UIControl_Prefab.InstantiateRandomPrefab(prefabPath);
            GameObject objectsContainer = GameObject.Find("3D Objects");
            obj.transform.parent = objectsContainer.transform;
            obj.layer = objectsContainer.layer;
            obj.transform.localPosition = worldPosition;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = Vector3.one;
            return obj;
        }
        return null;
    }

    public static GameObject Create3DEffectWithDirection(string prefabPath, Vector3 worldPosition, Vector3 direction)
    {
        GameObject obj = Create3DEffect(prefabPath, worldPosition);
        if (obj != null)
            Update3DEffectPositionAndDirection(obj, worldPosition, direction);
        return obj;
    }

    /// <summary>
    /// Resets the transform, then turns the object about Z so its local up axis points along the
    /// x,y of direction; z is ignored. A direction whose squared length is 0.0001 or less (length
    /// 0.01 or less) leaves the rotation at identity.
    /// </summary>
    public static void Update3DEffectPositionAndDirection(GameObject obj, Vector3 worldPosition, Vector3 direction)
    {
        obj.transform.localPosition = worldPosition;
        obj.transform.localRotation = Quaternion.identity;
        obj.transform.localScale = Vector3.one;
        if (direction.sqrMagnitude > 0.0001f)
        {
            direction = direction.normalized;
            // Example: direction (1,0) gives atan2(1,0) = 90 degrees, so z = -90; direction (0,1)
            // gives 0 and no turn.
            Vector3 angs = new Vector3(0, 0, -Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg);
            obj.transform.localRotation *= Quaternion.Euler(angs);
        }
    }

    /// <summary>
    /// Builds a centered effect with offset "50%,50%" and size "1,1" that its auto-remove handler
    /// removes after duration. Unlike CreatePrefabEffect, it does not attach the control to the map
    /// root and returns it unparented.
    /// </summary>
    public static Priralin.UIControl_Prefab CreateUIEffect(string resourcePath, float duration)
    {
        Priralin.UIControl_Prefab effect = Priralin.UISystem.CreateControl<Priralin.UIControl_Prefab>("prefab_template");
        effect.MakeInfoUnique().resourcePath = resourcePath;
        effect.info.zOffset = -10;
        effect.info.offset = "50%,50%";
        effect.info.size = "1,1";
        UIHandler_AutoRemove autoRemove = new UIHandler_AutoRemove();
        autoRemove.timer = duration;
        effect.AddHandler(autoRemove);
        return effect;
    }    
}
