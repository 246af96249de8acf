/*
 * Runs the end-of-raid results popup. UIHandler_RaidEnded builds the popup on its first update. It
 * sets the won or lost title, flattens the stars that were not earned and starts count-up
 * animations on the loot, points and destruction labels. It then closes the popup once the current
 * screen is no longer a battle screen. Both the home button and cancel go through LeaveScreen,
 * which may show an unlock popup or a rating request before returning home.
 * UIHandler_RaidEnded_StarScale pops each star in on a delay taken from its container id, and
 * UIHandler_RateUsWindow turns a star choice into either a feedback mail or a store page.
 */
using Priralin;
using System;
using UnityEngine;


public class UIHandler_RaidEnded : UIControlHandler
{
    /// <summary>
    /// When this is null, every figure falls back to a fixed value (3 stars, 9999, 8888, 20, 98%)
    /// and the won title is used.
    /// </summary>
    public DEBattleSummary battleSummary;

    /// <summary>
    /// Set after the first Update so that Initialise runs only once for this handler.
    /// </summary>
    private bool initialised;

    /// <summary>
    /// Returns false only once it has started the closing animation because the screen has left
    /// battle; otherwise it returns true.
    /// </summary>
    public override bool Update()
    {
        if (!this.initialised)
        {
            this.Initialise();
            this.initialised = true;
        }
        // This is checked on every update, so leaving the battle screen by any route starts
        // closing the popup.
        if (!(Game.currentScreen is GameScreen_Town_Battle))
        {
            UIControl_Container window = base.owner as UIControl_Container;
            window.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
            return false;
        }
        return true;
    }

    private void Initialise()
    {
        // The delegates below capture popUpWindow, so later clicks and cancels act on this same
        // window.
        UIControl_Container popUpWindow = base.owner as UIControl_Container;
        if (popUpWindow.FindControl<UIControl_Sprite>("additional_stone", true) != null)
        {
            popUpWindow.FindControl<UIControl_Sprite>("additional_stone", true).RemoveFromTree();
        }
        popUpWindow.FindHandler<UIHandler_PopUpCloser>().rootControlId = popUpWindow.id;
        PopupWindows.AdjustStoneImageToFullWidth(popUpWindow);
        UIControl_Container homeButton = UIGroup_HomeButton.CreateHomeButtonTemplate();
        homeButton.MakeInfoUnique().size = "100%,100%";
        UIGroup.TintButton(homeButton, new Color(0f, 150f, 0f));
        popUpWindow.FindControl<UIControl_Container>("homeButtonContents", true).Add<UIControl_Container>(homeButton, true, -1);
        homeButton.FindControl<UIControl_DrawCall>(true).GetGameObject().transform.Rotate(Vector3.forward, 11f);
        // Cancel and a home-button click both end in LeaveScreen with the same summary, so either
        // one runs the unlock, rating and home logic.
        popUpWindow.FindHandler<UIHandler_PopUpCloser>().onCancelDelegate = delegate
        {
            UIHandler_RaidEnded.LeaveScreen(this.battleSummary);
        };
        // Two separate click handlers go on the same button: this one leaves the screen, and the
        // next one starts the popup's closing animation.
        homeButton.FindControl<UIControl_Button>(true).AddHandler(null, delegate (UIControl c)
        {
            UIHandler_RaidEnded.LeaveScreen(this.battleSummary);
        }, null);
        homeButton.FindControl<UIControl_Button>(true).AddHandler(null, delegate (UIControl a)
        {
            popUpWindow.FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(false);
        }, null);
        // The lost layout is used only when a summary exists and reports that the attacker did not
        // win. Rays are removed and the window is realigned before the title is set.
        if (this.battleSummary != null && !this.battleSummary.attackerWon)
        {
            popUpWindow.FindControl<UIControl_Container>("rays", true).RemoveFromTree();
            popUpWindow.Realign();
            PopupWindows.SetTitle(popUpWindow, UIText.Get("battle_lost"));
        }
        else
        {
            PopupWindows.SetTitle(popUpWindow, UIText.Get("battle_won"));
        }
        // Star i is flattened when i + 1 exceeds starsAwarded. For example, 1 star flattens star1
        // and star2 and leaves star0 as it is. A value of 0 or less flattens all three, and 3 or
        // more flattens none.
        int starsAwarded = (this.battleSummary != null) ? this.battleSummary.starsAwarded : 3;
        for (int i = 0; i < 3; i++)
        {
            if (i + 1 > starsAwarded)
            {
                UIControl_Sprite starSprite = popUpWindow.FindControl<UIControl_Container>("star" + i, true).FindControl<UIControl_Sprite>(true);
                starSprite.MakeInfoUnique().spriteId = "star_flat";
                starSprite.Realign();
            }
        }
        // Each label counts up from 0 to its target through SetupTextAnimation.
        this.SetupTextAnimation("cashText", (this.battleSummary != null) ? this.battleSummary.currencyATaken : 9999, false, false);
        this.SetupTextAnimation("badBlueText", (this.battleSummary != null) ? this.battleSummary.currencyBTaken : 8888, false, false);
        this.SetupTextAnimation("honourText", (this.battleSummary != null) ? this.battleSummary.attackersPointChange : 20, false, false);
        // percentageDestroyed is a fraction that is truncated to a whole percent, so 0.874 gives
        // 87. The count sound is requested only for this label, and only when a summary exists
        // with destruction above zero.
        this.SetupTextAnimation("destructionText", (this.battleSummary != null) ? ((int)(this.battleSummary.percentageDestroyed * 100f)) : 98, true, this.battleSummary != null && this.battleSummary.percentageDestroyed > 0f);
        // Single-player attacks drop the honour panel entirely.
        if (Game.currentScreen is GameScreen_Town_Battle_Attack_SinglePlayer)
        {
            popUpWindow.FindControl<UIControl_Container>("honourPanel", true).RemoveFromTree();
        }
    }

    /// <summary>
    /// timer and soundHandler are locals captured by the closure, so each label keeps its own clock
    /// and sound handle. The value rises linearly over 2.5 seconds: with a target of 500, timer 1.0
    /// gives progress 0.4 and shows 200. The lootPanel is realigned on every tick because the text
    /// width changes.
    /// </summary>
    private void SetupTextAnimation(string controlId, int targetValue, bool addPercentSign = false, bool doSoundEffect = false)
    {
        float timer = 0f;
        int soundHandler = -1;
        (base.owner as UIControl_Container).FindControl<UIControl_Label>(controlId, true).AddHandler(delegate (UIControl label)
        {
            timer += Time.unscaledDeltaTime;
            float progress = Mathf.Clamp01(timer / 2.5f);
            int displayedValue = (int)(targetValue * progress);
            (label as UIControl_Label).text = (displayedValue.ToString() + ((!addPercentSign) ? string.Empty : "%"));
            (base.owner as UIControl_Container).FindControl<UIControl_Container>("lootPanel", true).Realign();
            bool stillAnimating = timer < 2.5f;
            // soundHandler stays at -1 until the looping count sound is started, so it is started
            // once per label.
            if (stillAnimating && doSoundEffect && soundHandler < 0)
            {
                soundHandler = AudioManager.Play("results_count");
            }
            else if (!stillAnimating && soundHandler >= 0)
            {
                AudioManager.Stop(soundHandler);
                AudioManager.Play("results_count_end");
            }
            return stillAnimating;
        }, null, null);
    }

    /// <summary>
    /// The order matters here. Count sounds are stopped first. A henchman unlock in single-player
    /// then takes priority and returns without going home, because home is reached from that
    /// popup's cancel. Next comes the rating request, and otherwise the player goes straight home.
    /// </summary>
    public static void LeaveScreen(DEBattleSummary summary)
    {
        AudioManager.StopAll("results_count");
        GameScreen_Town_Battle_Attack_SinglePlayer singlePlayerScreen = Game.currentScreen as GameScreen_Town_Battle_Attack_SinglePlayer;
        if (singlePlayerScreen != null)
        {
            // summary is dereferenced here and in the rating condition with no null check, so
            // callers must pass a non-null summary.
            DEHenchman unlockedHenchman = DEHenchmen.GetUnlockedHenchman(Game.lastKnownHomeTown, GameScreen_Town_Battle_Attack_SinglePlayer.levelId, summary.percentageDestroyed);
            if (unlockedHenchman != null)
            {
                AudioManager.Play("henchman_unlocked");
                UIControl_Container bossInfoPopUp = PopupWindow_BossSelect.DisplayBossInfoPopUp(unlockedHenchman, false, true);
                // If the popup or its closer is missing, no route home is set, but the method
                // still returns.
                if (bossInfoPopUp != null)
                {
                    UIHandler_PopUpCloser closer = bossInfoPopUp.FindHandler<UIHandler_PopUpCloser>();
                    if (closer != null)
                    {
                        closer.onCancelDelegate = delegate
                        {
                            GameScreen_Town_Home.GoTo();
                        };
                    }
                }
                return;
            }
        }
        // The rating request is considered only when the setting is on, the attacker won with more
        // than 90% destroyed, RecommendedGame is not 1, and the current screen is still a battle
        // screen.
        if (DE.settings.enableRatingRequestWindow && summary.attackerWon && summary.percentageDestroyed > 0.9f && PlayerPrefs.GetInt("RecommendedGame", 0) != 1 && Game.currentScreen is GameScreen_Town_Battle)
        {
            int recommendCounter = PlayerPrefs.GetInt("RecommendedGameCounter");
            // The counter cycles 1, 2, 0, so the request shows on every third qualifying raid. A
            // missing key reads as 0, so the first qualifying raid stores 1; a stored 2 becomes 0
            // and shows the window.
            recommendCounter = (recommendCounter + 1) % 3;
            PlayerPrefs.SetInt("RecommendedGameCounter", recommendCounter);
            if (recommendCounter == 0)
            {
                // Going home is deferred to the popup's callback instead of happening now.
                PopupWindow_LoveCrimeCoast.Display(delegate
                {
                    GameScreen_Town_Home.GoTo();
                });
                return;
            }
        }
        GameScreen_Town_Home.GoTo();
    }
}

public class UIHandler_RaidEnded_StarScale : UIControlHandler
{
    private const float startDelay = 0.5f;

    private const float totalTime = 0.2f;

    private float timer;

    private bool playedEffect;

    public override bool Update()
    {
        float popTime = 0f;
        // The star number comes from the parent id with "star" removed. For "star2", popTime =
        // 0.718 + 0.582 × 2 = 1.882 seconds. If parsing fails, the error is logged on every update
        // and the handler keeps returning true.
        if (float.TryParse(base.owner.parent.id.Replace("star", string.Empty), out popTime))
        {
            popTime = 0.718f + 0.582f * popTime;
            this.timer += Time.unscaledDeltaTime;
            // Before its pop time, the star is held at scale 0, so it stays hidden.
            if (this.timer < popTime)
            {
                this.Animate(0f);
            }
            else
            {
                // Inside the 0.2-second window the scale grows from 0 to 1. For star2 at timer
                // 1.982, (1.982 − 1.882) / 0.2 = 0.5.
                if (this.timer - popTime < totalTime)
                {
                    // Sound and effect play only for stars still showing their earned sprite, so
                    // flattened stars scale in silently. playedEffect limits this to once per
                    // star.
                    if (!this.playedEffect && ((base.owner as UIControl_Container).FindControl<UIControl_Sprite>(true).info.spriteId != "star_flat"))
                    {
                        string name = "results_" + base.owner.parent.info.id;
                        AudioManager.Play(name);
                        base.owner.parent.Add<UIControl_Prefab>(RenderObjectManager.CreateUIEffect("Effects/UI/RaidEndedAwaredStar_" + base.owner.parent.id.Replace("star", string.Empty), 2f), true, -1);
                        this.playedEffect = true;
                    }
                    this.Animate((this.timer - popTime) / totalTime);
                    return true;
                }
                // After the window the star snaps to full size and the handler returns false.
                this.Animate(1f);
                return false;
            }
        }
        else
        {
            Debug.LogError("Unable to parse star number");
        }
        return true;
    }

    /// <summary>
    /// time is used directly as a uniform scale, so 0 hides the owner and 1 shows it at full size.
    /// The owner must be a draw call.
    /// </summary>
    private void Animate(float time)
    {
        float scale = time;
        (base.owner as UIControl_DrawCall).GetGameObject().transform.localScale = new Vector3(scale, scale, scale);
    }
}

public class UIHandler_RateUsWindow : UIControlHandler
{
    private UIControl_Container container;

    /// <summary>
    /// Stays at -1 until a star is tapped. The action button is disabled until then, so
    /// ActionButtonHandler only sees values 0 to 4.
    /// </summary>
    private int selectedStarIndex = -1;

    private void Setup()
    {
        this.container = (base.owner as UIControl_Container);
        this.container.FindControl<UIControl_Container>("btn_later", true).FindControl<UIControl_Sprite>("button_background", true).MakeInfoUnique().SetColor(Color.blue);
        this.container.FindControl<UIControl_Container>("btn_later", true).FindControl<UIControl_Button>(true).AddHandler(null, delegate (UIControl c)
        {
            this.ClosePopUp();
        }, null);
        UIControl_Button actionButton = this.container.FindControl<UIControl_Container>("btn_action", true).FindControl<UIControl_Button>(true);
        (actionButton.FindControl<UIControl_Sprite>("button_background", true)).MakeInfoUnique().SetColor(new Color(1f, 1f, 1f, 0.5f));
        actionButton.AddHandler(null, new UIControlHandler_Delegate.ClickDelegateFunc(this.ActionButtonHandler), null);
        actionButton.enabled = false;
        for (int i = 0; i < 5; i++)
        {
            UIControl_Button starButton = this.container.FindControl<UIControl_Container>("star_" + i, true).FindControl<UIControl_Button>(true);
            // The copy gives each closure its own star number; capturing the loop variable would
            // leave every closure reading 5.
            int index = i;
            starButton.AddHandler(null, delegate (UIControl btn)
            {
                // Stars 0 through index are coloured and the rest are flat, so tapping star_2
                // colours stars 0 to 2 and flattens 3 and 4.
                for (int j = 0; j < 5; j++)
                {
                    string spriteId = "star_flat";
                    if (j <= index)
                    {
                        spriteId = "star_colour";
                    }
                    UIControl_Sprite starSprite = this.container.FindControl<UIControl_Sprite>("star_" + j, true);
                    starSprite.MakeInfoUnique().spriteId = spriteId;
                    starSprite.DrawCallChanged();
                }
                // Indexes 0 to 3 switch the button to a red feedback mode. Index 4, the fifth
                // star, switches it to a green rate mode and adds an effect.
                if (index < 4)
                {
                    actionButton.SetTextInChildLabels(UIText.Get("rate_us_send_us_feedback"));
                    (actionButton.FindControl<UIControl_Sprite>("button_background", true)).MakeInfoUnique().SetColor(Color.red);
                    this.container.FindControl<UIControl_Label>("rate_us_text", true).text = UIText.Get("rate_us_improve");
                    AudioManager.Play("recommend_select_few_stars");
                }
                else
                {
                    actionButton.SetTextInChildLabels(UIText.Get("rate_us_go"));
                    (actionButton.FindControl<UIControl_Sprite>("button_background", true)).MakeInfoUnique().SetColor(UIColor.green);
                    this.container.FindControl<UIControl_Label>("rate_us_text", true).text = UIText.Get("rate_us_text");
                    // The effect target star_4 is looked up from the global UI root, not from this
                    // container.
                    Game.uiDrawCall.FindControl<UIControl_Container>("star_4", true).Add<UIControl_Prefab>(RenderObjectManager.CreateUIEffect("Effects/UI/Recommend_5_Stars", 2f), true, -1);
                    AudioManager.Play("recommend_select_5_stars");
                }
                actionButton.Realign();
                actionButton.enabled = true;
                this.selectedStarIndex = index;
                base.owner.Realign();
            }, null);
        }
    }

    private void ActionButtonHandler(UIControl c)
    {
        // Fewer than five stars sends a feedback mail whose subject carries the stored player name
        // and home town id.
        if (this.selectedStarIndex < 4)
        {
            UIButtonClickHandler_EmailSupport.SendEmail("feedback@studio.example", "Crime Coast Feedback (" + PlayerPrefs.GetString("playerName") + ", " + PlayerPrefs.GetInt("HomeTownID") + ")", string.Empty);
        }
        else
        {
            // Five stars opens a platform rating call or a configured store URL. On Android the
            // Android key is used, and the store-version key replaces it when that flag is set.
            if (Application.platform == RuntimePlatform.WP8Player)
            {
                OnePF.WP8.RatingSystem.Go();
            }
            else
            {
                string url = Game.configFileContents.GetString("url_recommend");
                if (Application.platform == RuntimePlatform.Android)
                {
                    url = Game.configFileContents.GetString("url_recommend_android");
                    if (Game.isAmazonStoreVersion)
                    {
                        url = Game.configFileContents.GetString("url_recommend_amazon");
                    }
                }
                Application.OpenURL(url);
            }
            // Set only on the five-star path, where it stops LeaveScreen from offering the rating
            // request again. The feedback path leaves it unset.
            PlayerPrefs.SetInt("RecommendedGame", 1);
        }
        this.ClosePopUp();
    }

    /// <summary>
    /// Removes every handler on the owner, this one included, and then closes the enclosing
    /// popUpWindow.
    /// </summary>
    private void ClosePopUp()
    {
        base.owner.RemoveAllHandlers();
        this.container.FindParent<UIControl_Container>("popUpWindow").FindHandler<UIHandler_PopUpCloser>().StartClosingAnimation(true);
    }

    /// <summary>
    /// Runs Setup and returns false immediately.
    /// </summary>
    public override bool Update()
    {
        this.Setup();
        return false;
    }
}
