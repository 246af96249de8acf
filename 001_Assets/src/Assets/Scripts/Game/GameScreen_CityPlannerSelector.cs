/*
 * Shows the saved city planner layouts as numbered cards and lets the player select one to edit or
 * apply, or copy it onto another slot. Layout data, thumbnails and usability flags are kept in
 * static arrays sized DE.maxCityPlannerLayouts, so they outlive the screen until ResetLayouts
 * clears them. Each Update sends at most one outstanding server request for the first unloaded
 * slot. It then builds at most one missing thumbnail at a time with ThumbnailCreator, which
 * renders the layout on a temporary map and captures it through a camera. Button handlers derive
 * their enabled state from the selected index and the copy-mode flag held in UIGroupState.
 */
using Priralin;
using UnityEngine;

using System.IO;
using System;

public class GameScreen_CityPlannerSelector : GameScreen
{
    /// <summary>
    /// Pending layout fetch; while non-null Update sends no new request, and ReceiveCityLayout
    /// clears it.
    /// </summary>
    private DEServerRequest currentMapRequest = null;
    private UIControl_Container container = null;
    /// <summary>
    /// Thumbnail build in progress, or null when none is running.
    /// </summary>
    private ThumbnailCreator creator = null;

    // For saving layouts

    static DEObjectData[] layouts = new DEObjectData[DE.maxCityPlannerLayouts];
    /// <summary>
    /// Cached result of IsLayoutReadyToBeUsed per slot, refreshed on activation, when a layout
    /// arrives and after a copy; unloaded slots stay false.
    /// </summary>
    static bool[] canLayoutBeUsed = new bool[DE.maxCityPlannerLayouts];
    /// <summary>
    /// Null until ThumbnailCreator captures the slot; the card handlers show whatever is here.
    /// </summary>
    static Texture2D[] thumbnails = new Texture2D[DE.maxCityPlannerLayouts];

    /// <summary>
    /// With every slot null again, the next Update re-requests layouts starting from index 0 and
    /// rebuilds each thumbnail.
    /// </summary>
    public static void ResetLayouts ()
    {
        layouts = new DEObjectData[DE.maxCityPlannerLayouts];
        thumbnails = new Texture2D[DE.maxCityPlannerLayouts];
        canLayoutBeUsed = new bool[DE.maxCityPlannerLayouts];
    }

    /// <summary>
    /// The index is not range-checked, so a value outside 0..DE.maxCityPlannerLayouts-1 throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static void SetThumbNail (int index, Texture2D thumbnail)
    {
        thumbnails[index] = thumbnail;
    }

    public static Texture2D GetThumbNail (int index)
    {
        return thumbnails[index];
    }

    /// <summary>
    /// The container must exist before Setup, SetupButtonsHandlers and SetCopyMode run, because all
    /// of them look up controls inside it.
    /// </summary>
    public override void OnActivate ()
    {

        base.OnActivate();

        container = UISystem.CreateControl<UIControl_Container>("city_planner_selector");

        Setup(container);

        Game.uiDrawCall.Add(container);

        UIHandler_CityPlannerLayoutSelector.UpdateCardColors (container.FindControl<UIControl_Container>("card_0"));

        Analytics.LogScreen("cityPlannerSelector");

        SetupButtonsHandlers();

        // Uses only layouts already cached from an earlier visit; slots still loading get their
        // flag set in ReceiveCityLayout.
        for (int i = 0; i < DE.maxCityPlannerLayouts; i++)
        {
            canLayoutBeUsed[i] = IsLayoutReadyToBeUsed(i);
        }

        // Starts in normal mode, which also clears any copy arrows and re-enables every card.
        SetCopyMode(false);

    }

    void Setup (UIControl_Container container)
    {
        container.FindControl<UIControl_Container>("sps_close_button").FindControl<UIControl_Button>().AddHandler(null, delegate(UIControl owner)
        {
            GoHome();
        });

        container.MakeInfoUnique().interactionPriority = 40;
    }

    /// <summary>
    /// Each button gets two handlers: a container delegate that recomputes whether the button is
    /// enabled from the current selection and mode, and a click delegate on the inner button.
    /// </summary>
    void SetupButtonsHandlers ()
    {
        container.FindControl<UIControl_Container>("button_edit").AddHandler(delegate(UIControl owner) {

            // Edit needs a selected, loaded slot and no copy mode; unlike copy and use, it also
            // accepts an empty layout.
            SetButtonEnabled (owner, !UIGroupState.layoutEditorSelectorCopyMode && UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex >= 0 && GetLayout(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex) != null);

            return true;
        });

        container.FindControl<UIControl_Container>("button_edit").FindControl<UIControl_Button>().AddHandler(
            null,
            delegate(UIControl owner){
            
            // Clicks are ignored in copy mode, where SetCopyMode also hides and disables this
            // button.
            if (UIGroupState.layoutEditorSelectorCopyMode == false)
            {

                Game.ActivateScreen(GameScreenId.Town_CityPlanner);

            }

        },
            null
            );




        container.FindControl<UIControl_Container>("button_copy").AddHandler(delegate(UIControl owner) {

            SetButtonEnabled (owner, UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex >= 0 && GetLayout(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex) != null && !IsLayoutEmpty(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex));

            return true;
        });

        container.FindControl<UIControl_Container> ("button_copy").FindControl<UIControl_Button>().AddHandler(
            null,
            delegate(UIControl owner) {
            
            // Toggles; while copy mode is on the same button reads "cancel" and turns it off.
            SetCopyMode(!UIGroupState.layoutEditorSelectorCopyMode);

        },
            null
        );


        container.FindControl<UIControl_Container>("button_use").AddHandler(delegate(UIControl owner) {
            // Use is the strictest check: a loaded, non-empty slot whose cached canLayoutBeUsed
            // flag is true.
            SetButtonEnabled (owner, !UIGroupState.layoutEditorSelectorCopyMode && UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex >= 0 && GetLayout(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex) != null && !IsLayoutEmpty(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex) && canLayoutBeUsed [UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex]);
            return true;});

        container.FindControl<UIControl_Container>("button_use").FindControl<UIControl_Button>().AddHandler(null,

            delegate(UIControl owner)
            {

            if (UIGroupState.layoutEditorSelectorCopyMode == false)
            {

                string title = UIText.Get("confirm");

                string confirmText = UIText.Get("confirm_use_layout");

                PopupWindows.DisplayConfirmPopUpWithTwoOptions(title, confirmText, delegate()
                {

                    // Reads the selection when the player confirms, not when the popup opened.
                    GameScreen_Town_Home.GoTo_UsingCityPlannerLayoutIndex(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex);

                });

            }

        });




        for (int i = 0; i < DE.maxCityPlannerLayouts; i++)
        {

            // A per-iteration copy, so each card's closures capture their own slot; capturing i
            // directly could leave every card seeing the loop's final value.
            int destinationIndex = i;

            UIControl_Container cardContainer = container.FindControl<UIControl_Container>("card_" + i);

            // Titles are 1-based: card_0 shows number 1.
            cardContainer.FindControl<UIControl_Label>("text_title").text = UIText.Get("city_number", (i+1).ToString());



            cardContainer.FindControl<UIControl_DrawCall>("thumbnailDrawCall").AddHandler(delegate(UIControl owner)
            {

                // The material texture is reassigned only when it differs, and the child sprite is
                // visible only while the slot has a thumbnail.
                if (thumbnails[destinationIndex] != null && (owner as UIControl_DrawCall).uniqueMaterial.mainTexture != thumbnails[destinationIndex])
                {

                    (owner as UIControl_DrawCall).uniqueMaterial.mainTexture = thumbnails[destinationIndex];

                    

                }

                (owner as UIControl_DrawCall).FindControl<UIControl_Sprite>().visible = (thumbnails[destinationIndex] != null);

                return true;

            });





            cardContainer.FindControl<UIControl_Button>().AddHandler(
                null,
                delegate(UIControl o) {
                // In normal mode a tap only selects the card.
                if (UIGroupState.layoutEditorSelectorCopyMode == false)
                {
                    UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex = destinationIndex;

                    UIHandler_CityPlannerLayoutSelector.UpdateCardColors (cardContainer);
                }
                else
                {

                    // In copy mode the tapped card is the destination and the current selection is
                    // the source, e.g. selected 0, tap card 2: the server is asked to copy 0 to 2,
                    // and slot 2 locally gets a copy of layout 0 and the same thumbnail reference
                    // before the selection moves to 2.
                    System.Action copyAction = delegate() {

                        DEServerRequest copyRequest = new DEServerRequest();
                        copyRequest.SetString("action", "cityplanner_copy");
                        copyRequest.SetInt("sourceIndex", UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex);
                        copyRequest.SetInt("destinationIndex", destinationIndex);

                        // The local copy below is made at once, without waiting for any server
                        // response.
                        Game.serverConnection.Enqueue(copyRequest);

                        layouts[destinationIndex] = layouts[UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex].GetCopy();
                        thumbnails[destinationIndex] = thumbnails[UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex]; // immutable

                        SetCopyMode(false);

                        UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex = destinationIndex;

                        UIHandler_CityPlannerLayoutSelector.UpdateCardColors (container.FindControl<UIControl_Container>("card_0"));

                        // The copied slot needs its own usability check because the flag array is
                        // per slot.
                        canLayoutBeUsed[UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex] = IsLayoutReadyToBeUsed(UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex);


                    };

                    // Overwriting a non-empty slot asks for confirmation; an empty or unloaded
                    // destination is copied straight away.
                    if (!IsLayoutEmpty(destinationIndex))
                    {

                        // Arrows are hidden while the popup is open; cancel restores them, and
                        // confirm leaves copy mode through copyAction.
                        DisableCopyArrows();

                        PopupWindows.DisplayConfirmPopUpWithTwoOptions(UIText.Get("confirm"), UIText.Get("confirm_copy_over"), delegate()
                        {

                            copyAction();
                            
                        }, onCancelDelegate: delegate()
                        {

                            EnableCopyArrows();
                            
                        });



                    }
                    else
                    {
                        copyAction();
                    }



                }



            },
                null
            );


        }

    }







    /// <summary>
    /// Central switch for copy mode: hides and disables use and edit, relabels the copy button and
    /// shows or hides the target arrows. Needs the container, so it only works while the screen is
    /// active.
    /// </summary>
    void SetCopyMode (bool copyMode)
    {

        UIGroupState.layoutEditorSelectorCopyMode = copyMode;

        // Activate/Deactivate inactive buttons
        container.FindControl<UIControl_Container>("button_use").visible = !copyMode;
        container.FindControl<UIControl_Container>("button_use").FindControl<UIControl_Button>().enabled = !copyMode;

        container.FindControl<UIControl_Container>("button_edit").visible = !copyMode;
        container.FindControl<UIControl_Container>("button_edit").FindControl<UIControl_Button>().enabled = !copyMode;

        // Change text and color of copy button

        container.FindControl<UIControl_Container>("button_copy").SetTextInChildLabels(copyMode == false? UIText.Get("copy") : UIText.Get("cancel"));
        // Green for copy, red for cancel; SetButtonEnabled recolours this background green or gray
        // when the button's enabled state flips.
        container.FindControl<UIControl_Container> ("button_copy").FindControl<UIControl_Sprite>("button_background").MakeInfoUnique ().SetColor(copyMode == false? UIColor.green : Color.red);

        // Show or hide copy arrows
        if (copyMode == false)
        {
            DisableCopyArrows();
        }
        else
        {
            EnableCopyArrows();
            
        }
        
    }

    /// <summary>
    /// The selected source card is disabled so it cannot also be picked as the destination; every
    /// other card gets a down arrow.
    /// </summary>
    void EnableCopyArrows ()
    {
        for (int i = 0; i < DE.maxCityPlannerLayouts; i++)
        {

            UIControl_Container cardContainer = container.FindControl<UIControl_Container>("card_" + i);

            if (i == UIHandler_CityPlannerLayoutSelector.currentlySelectedIndex)
            {

                cardContainer.FindControl<UIControl_Button>().enabled = false;

                continue;
            }

            IntroEvent.IndicateButton ("card_" + i, "tutorialArrow_Down", 0);

        }
    }

    /// <summary>
    /// Re-enables every card, including the source disabled by EnableCopyArrows, and removes all
    /// arrows.
    /// </summary>
    void DisableCopyArrows ()
    {
        for (int i = 0; i < DE.maxCityPlannerLayouts; i++)
        {
            
            UIControl_Container cardContainer = container.FindControl<UIControl_Container>("card_" + i);


            cardContainer.FindControl<UIControl_Button>().enabled = true;

            IntroEvent.StopIndicatingButton ("card_" + i, "tutorialArrow_Down", 0);

            
        }
    }

    /// <summary>
    /// Acts only on a change of state, so the refresh handlers can call it repeatedly without
    /// recolouring or realigning each time.
    /// </summary>
    void SetButtonEnabled (UIControl owner, bool enabledTarget)
    {
        UIControl_Button button = (owner as UIControl_Container).FindControl<UIControl_Button>();

        if (enabledTarget == true && button.enabled == false)
        {

            button.enabled = true;

            (owner as UIControl_Container).FindControl<UIControl_Sprite>("button_background").MakeInfoUnique ().SetColor (Color.green);

            container.Realign();

        }
        else if (enabledTarget == false && button.enabled == true)
        {

            button.enabled = false;

            (owner as UIControl_Container).FindControl<UIControl_Sprite>("button_background").MakeInfoUnique ().SetColor (Color.gray);

            container.Realign();

        }

    }

    /// <summary>
    /// Drops the UI and aborts any thumbnail build. The static arrays are kept, so an aborted slot
    /// keeps a null thumbnail and is rebuilt on the next visit.
    /// </summary>
    public override void OnDeactivate ()
    {
        if (container != null)
        {
            container.RemoveFromTree();
            container = null;
        }

        if (creator != null)
        {
            creator.Shutdown();
            creator = null;
        }

        base.OnDeactivate();

    }


    /// <summary>
    /// Copy mode is turned off first so the shared UIGroupState flag is not left set.
    /// </summary>
    public void GoHome ()
    {
        if (UIGroupState.layoutEditorSelectorCopyMode == true)
        {
            SetCopyMode (false);
        }

        GameScreen_Town_Home.GoTo ();
    }

    public override void Update ()
    {

        base.Update();

        // Escape first cancels copy mode; only a second press leaves the screen.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            AudioManager.Play("ui_button_click");
            if (UIGroupState.layoutEditorSelectorCopyMode == true)
            {
                SetCopyMode(false);
            }
            else
            {
                GoHome();
            }
        }


        // Request City Layout Data
        if (currentMapRequest == null)
        {

            // Requests the first null slot and stops. Example: slots 0 and 1 loaded, 2 null: index
            // 2 is requested, and after the response the next frame moves on to 3. Once every slot
            // is filled, no more requests go out.
            for (int i = 0; i < layouts.Length; i++)
            {
                if (layouts[i] == null)
                {

                    currentMapRequest = new DEServerRequest();
                    currentMapRequest.SetString("action", "retrieve_city_layout");
                    currentMapRequest.SetInt("index", i);
                    currentMapRequest.SetResponseCallback(ReceiveCityLayout);

                    Game.serverConnection.Enqueue(currentMapRequest);

                    break;
                }
            }

        }

        // Thumbnails are built only for loaded slots, one at a time, in index order.
        if (creator == null)
        {
            for (int i = 0; i < layouts.Length; i++)
            {
                if (layouts[i] != null && thumbnails[i] == null)
                {

                    creator = new ThumbnailCreator(i);

                    break;
                }
            }
        }
        else
        {
            // The creator is driven once per frame until its capture has run.
            creator.Update();
            if (creator.isDone)
            {
                creator = null;
            }
        }

    }


    /// <summary>
    /// If data is null the slot stays null, and clearing currentMapRequest makes the next Update
    /// request the same index again.
    /// </summary>
    void ReceiveCityLayout (DEObjectData data)
    {

        if (data != null)
        {
        
            // The slot comes from the response rather than the request, so it must echo the
            // requested index.
            int index = data.GetInt("index");

            layouts[index] = data.GetData("data");

            canLayoutBeUsed[index] = IsLayoutReadyToBeUsed(index);

        }

        currentMapRequest = null;
    }

    /// <summary>
    /// Stores the layout only in the local cache; nothing is sent to the server here.
    /// </summary>
    public static void SaveLayout(int index, DEObjectData layout)
    {
        layouts[index] = layout;

    }



    public static DEObjectData GetLayout(int index)
    {
        return layouts[index];

    }

    /// <summary>
    /// An unloaded slot counts as empty, and so does a loaded one without an "object0" key.
    /// </summary>
    public static bool IsLayoutEmpty (int index)
    {
        return (layouts[index] == null || !layouts[index].ContainsKey("object0"));
    }

    /// <summary>
    /// Builds a game state from the saved layout and asks whether it is a valid alternative
    /// representation of the last known home town.
    /// </summary>
    bool IsLayoutReadyToBeUsed (int layoutIndex)
    {

        DEObjectData data = layouts[layoutIndex];

        if (data == null)
        {
            return false;
        }

        DEGameState l = DEGameState.FromData(data);

        return l.IsValidAlternativeRepresentationOf (Game.lastKnownHomeTown);

    }



    /// <summary>
    /// Renders one layout off screen. The constructor resets render state, creates a map, loads the
    /// layout, removes removables and imports object states from the home town. Update captures the
    /// image on its second call, and Shutdown tears the map down again.
    /// </summary>
    public class ThumbnailCreator
    {
        /// <summary>
        /// Capture waits for the second call, so the game state and render objects have been
        /// updated twice before rendering.
        /// </summary>
        int updateCount = 0;

        DEGameState gameState;

        int layoutIndex = -1;


        public ThumbnailCreator (int layoutIndex)
        {

            this.layoutIndex = layoutIndex;

            DEObjectData data = GameScreen_CityPlannerSelector.layouts[layoutIndex];

            // With no data gameState stays null and no map is created, so isDone is true after the
            // first Update.
            if (data == null)
            {
                DEDebug.LogError("Invalid data");
                return;
            }

            DebugRender.Reset();

            RenderObject_Road.Reset ();

            Map.Create ();

            gameState = DEGameState.FromData(data);

            gameState.RemoveAllRemovables();

            gameState.ImportObjectStatesFrom(Game.lastKnownHomeTown);

        }

        public void Update ()
        {
            updateCount ++;

            if (gameState != null)
            {
                gameState.Update();
                RenderObjectManager.Update();
            }

            if (updateCount==2)
            {
                Texture2D screenshot = CaptureScreenshotOfWorld();

                // Written straight into the screen's static array, where the card handler picks it
                // up.
                GameScreen_CityPlannerSelector.thumbnails[this.layoutIndex] = screenshot;

                Shutdown ();


                // Reclaims memory after the temporary map and game state have been released.
                Resources.UnloadUnusedAssets();
                System.GC.Collect();


            }

        }

        public bool isDone
        {
            get
            {
                return (gameState == null);
            }
        }

        /// <summary>
        /// Called after capture and from OnDeactivate to abort; nulling gameState is what makes
        /// isDone report true.
        /// </summary>
        public void Shutdown ()
        {
            if (gameState != null)
            {
                gameState.Shutdown();
                gameState = null;
            }

            RenderObjectManager.Update();

            Map.Destroy ();
        }

        /// <summary>
        /// Renders once through a camera prefab loaded from Resources into its target texture. That
        /// texture is made active so ReadPixels reads from it, and the previous active render
        /// texture is restored afterwards.
        /// </summary>
        public static Texture2D CaptureScreenshotOfWorld ()
        {
            GameObject thumbnailCamera = GameObject.Instantiate ((Resources.Load ("Other/ThumbnailCamera"))) as GameObject;

            RenderTexture oldRenderTexture = RenderTexture.active;

            RenderTexture.active = thumbnailCamera.camera.targetTexture;

            thumbnailCamera.camera.Render();

            Texture2D screencap = new Texture2D(
                thumbnailCamera.camera.targetTexture.width,
                thumbnailCamera.camera.targetTexture.height
            );

            screencap.ReadPixels(new Rect(0,0, screencap.width, screencap.height), 0, 0);
            screencap.ReadPixels(new Rect(0,0, screencap.width, screencap.height), 0, 0);

            // A JPG round trip at quality 100 decodes the pixels into a new ARGB32 texture, which
            // is then edited pixel by pixel.
            byte[] rawData = screencap.EncodeToJPG(100);
            
            screencap = new Texture2D(screencap.width, screencap.height, TextureFormat.ARGB32, false);

            screencap.LoadImage(rawData);


            // The fade band is a quarter of the height and is used on all four edges, e.g. 64
            // pixels for a 256-pixel-high capture.
            float fadeOutWidth = screencap.height*0.25f;


            // Make edges fade out to give thumbnails a soft edge

            for (float i = 0; i < screencap.height; i++)
            {
                for (float j = 0; j < screencap.width; j++)
                {

                    // Per-edge ratios multiply, so corners fade from both directions. Example with
                    // a 64-pixel band: j=16 with i mid-image gives 0.25.
                    float altRatio = 1f;
                    
                    if (j < fadeOutWidth)
                    {
                        altRatio *= j/fadeOutWidth;
                    }
                        
                    if (i < fadeOutWidth)
                    {
                        altRatio *= i/fadeOutWidth;
                    }
                    
                    if (i > screencap.height - fadeOutWidth)
                    {
                        altRatio *= (screencap.height - i)/fadeOutWidth;
                    }
                    
                    if (j > screencap.width - fadeOutWidth)
                    {
                        altRatio *= (screencap.width - j)/fadeOutWidth;
                    }
                    

                    if (altRatio < 1f)
                    {
                        // The square root softens the falloff: 0.25 becomes 0.5, so that pixel
                        // keeps half its brightness, and pixels on the very edge go black.
                        altRatio = Mathf.Sqrt (altRatio);
                        Color color = screencap.GetPixel((int)j, (int)i);

                        // Scales only RGB; alpha is multiplied by 1 and stays unchanged.
                        color = color * (new Color (altRatio, altRatio, altRatio, 1.0f));

                        screencap.SetPixel((int)j, (int)i, color);
                    }




                }
            }



            // Uploads the SetPixel changes; without it the texture would not show the fade.
            screencap.Apply();

            RenderTexture.active = oldRenderTexture;

            UnityEngine.Object.Destroy (thumbnailCamera);

            return screencap;
        }


    }


    
}
