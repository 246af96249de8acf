/*
 * Shows another player's town: GoTo sends a retrieve request with the town id through the loading
 * screen, and OnActivate builds the world from the data that screen loaded before the base setup
 * runs. Each frame, map navigation runs only when structure movement input returns true and no UI
 * interaction is active.
 */
using UnityEngine;

public class GameScreen_Town_Visit : GameScreen_Town
{
    public static void GoTo(int townId)
    {
        var request = new DEServerRequest();
        request.SetString("action", "retrieve");
        request.SetInt("worldId_Visit", townId);
        GameScreen_Load.Go(GameScreenId.Town_Visit, request);
    }

    public override void OnActivate()
    {
        // Set before Input_StructureMovement.Init below, which is passed this world.
        world = DEGameState.FromData(GameScreen_Load.loadedData);
        base.OnActivate();

        Input_StructureMovement.Init(world, null);

        uiGroupManager.Add(new UIGroup_HomeButton(null));
        uiGroupManager.Add(new UIGroup_PlayerInfo_Visit());
        uiGroupManager.Add(new UIGroup_ResourceMeters_NoRunes());
        uiGroupManager.Add(new UIGroup_StructureOptionsPanel());
        uiGroupManager.Add(new UIGroup_ChatWindow());

        Analytics.LogScreen("visitTown");
    }

    void UpdatePartyMusic()
    {
        if (DEObject_UnitStorage.IsTherePartyGoingOn(world))
            AudioManager.Play("music_party");
        else
            AudioManager.Play("music_home");
    }

    public override void Update()
    {
        base.Update();
        if (world != null)
            world.Update();
        UpdateInput();
        DEChatClientManager.Update();

        UpdatePartyMusic();
    }

    void UpdateInput()
    {
        // Any pending interaction, open full-screen UI or positive interaction priority blocks
        // both structure movement and map navigation for this frame.
        if (UIHandler_AnyInteraction.check || UIGroupState.fullScreenUIOpen || Game.uiCurrentInteractionPriority > 0)
            return;

        if (Input_StructureMovement.Update())
        {
            Input_MapNavigation.Update();
        }
    }

    public override void OnDeactivate()
    {
        Input_StructureMovement.Shutdown();
        base.OnDeactivate();
    }

}
