/*
 * Settings buttons. The base class skips redundant background recolours and exposes the first
 * label. The audio button reads a named group's volume on every update to show on or off, and a
 * click toggles that volume between 0 and 1. The social buttons open a link and, while an
 * incentive is on and unclaimed, send a claim message and show a currency reward.
 */
using Priralin;
using UnityEngine;

public class UIHandler_SettingsButton : UIButtonClickHandler
{
    /// <summary>
    /// Starts as black, so a first request for black changes nothing.
    /// </summary>
    private Color previousColor = Color.black;

    protected void SetButtonColor(Color c)
    {
        if (this.previousColor != c)
        {
            UIControl_Sprite background = (base.owner as UIControl_Container).FindControl<UIControl_Sprite>("button_background", true);
            background.MakeInfoUnique().SetColor(c);
            background.DrawCallChanged();
            this.previousColor = c;
        }
    }

    protected UIControl_Label label
    {
        get
        {
            return (base.owner as UIControl_Container).FindControl<UIControl_Label>(true);
        }
    }
}

public class UIHandler_SettingsButton_Audio : UIHandler_SettingsButton
{
    protected string audioGroupName = "music";

    /// <summary>
    /// The on and off texts are looked up once, when the handler is constructed.
    /// </summary>
    private string on = UIText.Get("on");

    private string off = UIText.Get("off");

    public override bool Update()
    {
        base.Update();
        AudioChannelGroup audioChannelGroup = AudioManager.FindGroup(this.audioGroupName);
        // Any positive volume counts as on. A click sets exactly 0 or 1, so a partial volume such
        // as 0.5 switches off.
        if (audioChannelGroup.volume > 0f)
        {
            this.label.text = this.on;
            this.SetButtonColor(UIColor.green);
        }
        else
        {
            this.label.text = this.off;
            this.SetButtonColor(Color.gray);
        }
        return true;
    }

    public override void OnClick_Impl()
    {
        AudioChannelGroup audioChannelGroup = AudioManager.FindGroup(this.audioGroupName);
        audioChannelGroup.volume = ((audioChannelGroup.volume <= 0f) ? 1f : 0f);
    }
}

public class UIHandler_SettingsButton_Audio_MusicOnOff : UIHandler_SettingsButton_Audio
{
    public UIHandler_SettingsButton_Audio_MusicOnOff()
    {
        this.audioGroupName = "music";
    }
}

public class UIHandler_SettingsButton_Audio_SfxOnOff : UIHandler_SettingsButton_Audio
{
    public UIHandler_SettingsButton_Audio_SfxOnOff()
    {
        this.audioGroupName = "ui";
    }

    public override void OnClick_Impl()
    {
        base.OnClick_Impl();
        // The game group copies the ui group's new volume, so this one button mutes or unmutes
        // both.
        AudioManager.FindGroup("game").volume = AudioManager.FindGroup("ui").volume;
    }
}

public class UIHandler_SettingsButton_FacebookLike : UIHandler_SettingsButton
{
    private bool initialised;

    protected string url = "https://www.facebook.com/examplegame";

    protected string messageId = "facebook_liked";

    public override void OnClick_Impl()
    {
        // The claim message is sent only while the home town data lacks the flag and the incentive
        // setting is on. SetupButton then refreshes the layout using the same check. The link
        // opens in every case.
        if (!Game.lastKnownHomeTown.attachedData.GetBool(this.messageId) && DE.settings.enableIncentivizedTwitterAndFBLikes)
        {
            DEObjectData message = new DEObjectData();
            message.SetString("id", this.messageId);
            GameScreen_Town_Home.sendMessageFunc(message, false);
            this.SetupButton();
        }
        Application.OpenURL(this.url);
    }

    public override bool Update()
    {
        if (!this.initialised)
        {
            this.SetupButton();
            this.initialised = true;
        }
        return base.Update();
    }

    /// <summary>
    /// There are two layouts. The reward layout shows the currency amount with "+". The other
    /// removes the currency icon and text if present and centres "go" as the main text.
    /// </summary>
    private void SetupButton()
    {
        if (!Game.lastKnownHomeTown.attachedData.GetBool(this.messageId) && DE.settings.enableIncentivizedTwitterAndFBLikes)
        {
            UIHandler_SettingsButton_FakeId.SetupTextCurrencyButton(base.owner as UIControl_Container, DE.currencyToLikeOrFollow, string.Empty, "+");
        }
        else
        {
            if ((base.owner as UIControl_Container).FindControl<UIControl>("currencyIcon", true) != null)
            {
                (base.owner as UIControl_Container).FindControl<UIControl>("currencyIcon", true).RemoveFromTree();
            }
            if ((base.owner as UIControl_Container).FindControl<UIControl>("currencyText", true) != null)
            {
                (base.owner as UIControl_Container).FindControl<UIControl>("currencyText", true).RemoveFromTree();
            }
            (base.owner as UIControl_Container).FindControl<UIControl_Label>("mainText", true).text = UIText.Get("go");
            (base.owner as UIControl_Container).FindControl<UIControl_Label>("mainText", true).MakeInfoUnique().offset = string.Empty;
            (base.owner as UIControl_Container).FindControl<UIControl_Label>("mainText", true).MakeInfoUnique().align = "center";
            (base.owner as UIControl_Container).FindControl<UIControl_Label>("mainText", true).MakeInfoUnique().textAlign = "center";
            (base.owner as UIControl_Container).FindControl<UIControl_Label>("mainText", true).Realign();
        }
    }
}

public class UIHandler_SettingsButton_FollowOnTwitter : UIHandler_SettingsButton_FacebookLike
{
    /// <summary>
    /// The same behaviour with a different link and message id.
    /// </summary>
    public UIHandler_SettingsButton_FollowOnTwitter()
    {
        this.url = "https://twitter.com/examplegame";
        this.messageId = "twitter_followed";
    }
}
