/*
 * Runs an editor where the player arranges their home town's buildings on a selected planner
 * layout. OnActivate snapshots the home town and builds the editable world from the saved layout
 * plus the town's object states. It then installs that world as the last known home town and wires
 * the buttons, chat, panels and structure input. Edits from Input_StructureMovement pass through
 * SendMessage, which applies them to the world and queues them. Exiting saves the layout and
 * restores the snapshot as the home town.
 */
using Priralin;
using System.Collections.Generic;
using UnityEngine;

public class GameScreen_Town_CityPlanner : GameScreen_Town_Editor
{
    /// <summary>
    /// Maps "objectTypeId_level_N" keys to the pieces still placeable; RebuildStructuresBar
    /// rebuilds it from currentCity and world.
    /// </summary>
    Dictionary<string, DEObjectQuantity> _availableBuildings;
    public Dictionary<string, DEObjectQuantity> availableBuildings => _availableBuildings;

    public DEObjectQuantity selectedObjectType;
    UIGroup_CityPlannerBuildingsPanel buildingsPanel;
    /// <summary>
    /// Static, so other code can reach the real town while the planner runs; it is null again after
    /// OnDeactivate.
    /// </summary>
    public static DEGameState currentCity;
    /// <summary>
    /// Serialized home town taken on activation; OnDeactivate rebuilds the home town from it, so
    /// planner edits do not replace it.
    /// </summary>
    DEObjectData currentCityData;

    public override void OnActivate()
    {
        // currentCity is built from the serialized copy rather than taken as the home town object
        // itself.
        currentCityData = Game.lastKnownHomeTown.ToData();
        currentCity = DEGameState.FromData(currentCityData);
        currentCity.ProcessAddAndRemoveLists();
        world = DEGameState.FromData(GameScreen_CityPlannerSelector.GetLayout(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex));
        world.bannedFromChatUntil = currentCity.bannedFromChatUntil;
        world.ProcessAddAndRemoveLists();
        // Object states are imported before removables are stripped, so the layout keeps only
        // non-removable objects carrying the town's states.
        world.ImportObjectStatesFrom(currentCity);
        world.RemoveAllRemovables();

        // Gives the planner world the town's world, group and player identity.
        world.worldId = currentCity.worldId;
        world.groupId = currentCity.groupId;
        world.playerName = currentCity.playerName;
        world.groupName = currentCity.groupName;
        world.groupStatus = currentCity.groupStatus;

        // Until OnDeactivate, the home town points at the planner world.
        Game.SetLastKnownHomeTown(world);

        base.OnActivate();

        buildingsPanel = new UIGroup_CityPlannerBuildingsPanel();
        uiGroupManager.Add(buildingsPanel);
        uiGroupManager.Add(new UIGroup_ChatWindow());
        uiGroupManager.Add(new UIGroup_StructureOptionsPanel_CityPlanner());

        // First Init has no message sender; the second Init below attaches SendMessage once the
        // screen is set up.
        Input_StructureMovement.Init(world, null);

        Analytics.LogScreen("cityPlanner");

        Priralin.UIControl_Container removeAllButton = UIGroup.CreateTextButton(UIText.Get("remove_all"), UIColor.green, "25%ss, 10%ss");
        removeAllButton.MakeInfoUnique().align = "right top";
        removeAllButton.info.offset = "-1%ss,11%ss";
        // Remove-all cancels pending moves, deselects, sends "removeAll" through SendMessage, and
        // refreshes the bar. Resetting updateCount to 0 re-arms the check in Update, so an emptied
        // layout is offered the town import again.
        removeAllButton.FindControl<Priralin.UIControl_Button>().AddHandler(null, delegate (Priralin.UIControl owner)
        {
            PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("remove_all_confirm"), delegate
            {
                Input_StructureMovement.CancelStructureActions();
                Input_StructureMovement.SelectStructure(null);
                DEObjectData message = new DEObjectData();
                message.SetString("id", "removeAll");
                SendMessage(message);
                RebuildStructuresBar();
                world.SetUpdateCount(0);
            });

        
        });

        removeAllButton.MakeInfoUnique().id = "button_removeall";
        // Runs each frame, keeping the button disabled while the world is missing or empty.
        removeAllButton.FindControl<Priralin.UIControl_Button>().AddHandler(delegate (Priralin.UIControl c)
        {
            var button = c as Priralin.UIControl_Button;
            button.enabled = !(world == null || world.ObjectCount() == 0);

            return true;
        });

        removeAllButton.FindControl<Priralin.UIControl_Button>().AddHandler(new UIHandler_ColorEnableButton());
        Game.uiDrawCall.Add(removeAllButton, true);

        Priralin.UIControl_Container done_button = UIGroup.CreateTextButton(UIText.Get("done"), UIColor.green, "25%ss, 10%ss");
        done_button.MakeInfoUnique().align = "right top";
        done_button.info.offset = "-1%ss,1%ss";
        done_button.FindControl<Priralin.UIControl_Button>().AddHandler(null, delegate (Priralin.UIControl owner)
        {
            ExitCityPlanner();
        });

        done_button.MakeInfoUnique().id = "button_done";
        Game.uiDrawCall.Add(done_button, true);


        Input_StructureMovement.Init(world, SendMessage);

        // Every queued edit is tagged with the planner action and the selected layout index.
        messageQueue = new DECommandQueue();
        messageQueue.SetField("action", "cityplanner_edit_action");
        messageQueue.SetField("layoutIndex", UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex.ToString());

        RebuildStructuresBar();
    }

    void ExitCityPlanner()
    {
        Input_StructureMovement.CancelStructureActions();
        Texture2D thumbNail = GameScreen_CityPlannerSelector.ThumbnailCreator.CaptureScreenshotOfWorld();
        GameScreen_CityPlannerSelector.SetThumbNail(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex, thumbNail);
        // The load screen receives the real town, not the planner world.
        GameScreen_Load.loadedData = currentCity.ToData();
        Game.ActivateScreen(GameScreenId.CityPlannerSelector);
    }

    public void RebuildStructuresBar()
    {
        _availableBuildings = DEObjectQuantity.MakeAvailableBuildingsList(currentCity, world);
        buildingsPanel.Rebuild();
    }
    public override void Update()
    {
        base.Update();
        if (world != null)
            world.Update();
        UpdateInput();
        DEChatClientManager.Update();

        // Equality with 60 makes the offer appear once per count-up, only for an empty layout.
        // Accepting discards queued edits, replaces the world with a copy of the town stripped of
        // removables, rebinds input, and asks the server to perform the same import for this
        // layout.
        if (world.updateCount == 60 && world.ObjectCount() == 0)
            PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("info"), UIText.Get("import_layout_offer"), delegate
            {
                messageQueue.Flush();
                Input_StructureMovement.CancelStructureActions();
                world = DEGameState.FromData(currentCity.ToData());
                world.RemoveAllRemovables();
                RebuildStructuresBar();
                Input_StructureMovement.Init(world, SendMessage);

                DEServerRequest request = new DEServerRequest();
                request.SetString("action", "cityplanner_import_main_city");
                request.SetInt("layoutIndex", UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex);
                Game.serverConnection.Enqueue(request);
            });

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            ExitCityPlanner();
        }
    }

    public void StartDraggingOutBuilding(DEObjectQuantity objectQuantity, Priralin.UIControl_Container button, Vector2 position)
    {
        // Any in-progress move is committed first; if pieces are still moving, the commit did not
        // take, so they are cancelled.
        if (Input_StructureMovement.GetMovingStructures().Count > 0)
        {
            Input_StructureMovement.CommitBuild();
            if (Input_StructureMovement.GetMovingStructures().Count > 0)
            {
                Input_StructureMovement.CancelBuild();
            }
        }

        // Takes the piece out of the available stock; SendMessage puts it back if the world
        // rejects the placement.
        DEObjectDescriptor connObjDescriptor = objectQuantity.GetAndRemoveNext();
        DEObject_Structure structure = connObjDescriptor.Instantiate() as DEObject_Structure;

        Input_StructureMovement.BuildStructureAtPosition(structure, Map.TouchPosToMap(Input.mousePosition));
        Input_StructureMovement.StartMoving();
    }

    public bool SendMessage(DEObjectData message)
    {
        // Placements are rewritten as imports from the real town.
        if (message.GetString("id") == "create")
            message.SetString("id", "importFromOtherGameState");
        // Returns true only when the world accepts the message and it is also queued.
        if(world.ProcessMessage(message))
        {
            if (AddMessageToQueue(message))
                return true;
        }
        else
        {
            // A rejected import returns its piece to the stock: connections as a fresh level-1
            // descriptor, other structures rebuilt from the matching object in currentCity.
            if (message.GetString("id") == "importFromOtherGameState")
            {
                if (message.GetString("objectTypeId") == "connection")
                {

                    DEObjectQuantity quantity = GetObjectQuantity("connection", 1);
                    if (quantity != null)
                    {
                        DEObjectDescriptor item = new DEObjectDescriptor();
                        item.objectTypeId = "connection";
                        item.level = 1;
                        quantity.Add(item);
                    }
                }
                else
                {
                    DEObject_Structure structure = currentCity.RetrieveObject(message.GetInt("objectId")) as DEObject_Structure;
                    if (structure != null)
                    {
                        DEObjectQuantity quantity = GetObjectQuantity(structure.objectTypeId, structure.level);
                        if (quantity != null)
                        {
                            DEObjectDescriptor item = DEObjectDescriptor.FromObject(structure);
                            quantity.Add(item);
                        }
                    }
                }
            }
        }
        

        return false;
    }

    /// <summary>
    /// For example "connection" at level 1 looks up "connection_level_1"; an unknown key gives
    /// null.
    /// </summary>
    public DEObjectQuantity GetObjectQuantity(string objectTypeId, int level)
    {
        string key = objectTypeId + "_level_" + level;
        if (availableBuildings.ContainsKey(key))
            return availableBuildings[key];
        return null;
    }

    void UpdateInput()
    {
        // Input is ignored while a full-screen UI is open; map navigation runs only when structure
        // movement returns true.
        if (UIGroupState.fullScreenUIOpen)
            return;

        if (Input_StructureMovement.Update())
        {
            Input_MapNavigation.Update();
        }
    }

    void RemoveUIControl(string id)
    {
        Priralin.UIControl control = Game.uiDrawCall.FindControl<Priralin.UIControl>(id, true);
        if (control != null)
            control.RemoveFromTree();
    }

    public override void OnDeactivate()
    {
        RemoveUIControl("button_done");
        RemoveUIControl("button_removeall");

        // The edited layout is saved before input shuts down and the real town is restored as the
        // home town.
        GameScreen_CityPlannerSelector.SaveLayout(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex, world.ToData());
        Input_StructureMovement.Shutdown();
        base.OnDeactivate();
        buildingsPanel = null;
        currentCity = null;
        Game.SetLastKnownHomeTown(DEGameState.FromData(currentCityData));
        currentCityData = null;
    }

    /// <summary>
    /// True only when the stock for this type and level still has a next piece.
    /// </summary>
    public override bool CanBuildMoreOf(DEObject_Structure structure)
    {
        if (structure != null)
        {
            var quantity = GetObjectQuantity(structure.objectTypeId, structure.level);
            if (quantity != null)
            {
                return quantity.Peek() != null;
            }
        }
        return false;
    }


}
