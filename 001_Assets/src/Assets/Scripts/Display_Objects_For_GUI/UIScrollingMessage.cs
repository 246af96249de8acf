/*
 * Shows one banner message at a time. CreateMessage adds a battle_message control to the UI root
 * unless one is already there. The handler slides the banner's offset in, holds it, slides it out,
 * and removes it after 3 seconds.
 */
using Priralin;
using UnityEngine;

public class UIHandler_ScrollingMessage : UIControlHandler
{
    private const float interval = 0.15f;
    public float timer;

    public override bool Update()
    {
        // Uses scaled Time.deltaTime, so the banner's timing follows Time.timeScale.
        this.timer += Time.deltaTime;
        if (this.timer < interval)
        {
            // The slide-in goes from 100% to 0: at timer 0.075 the offset is "50%,0".
            base.owner.MakeInfoUnique().offset = (100f - this.timer / interval * 100f) + "%,0";
        }
        else if (this.timer < 0.6f)
        {
            base.owner.MakeInfoUnique().offset = "0,0";
        }
        else
        {
            // After the hold ends at 0.6 s, the offset keeps going negative, reaching "-50%,0" at
            // 0.675, until the banner is removed at 3 s.
            base.owner.MakeInfoUnique().offset = ((this.timer - 0.6f) / interval * -100f) + "%,0";
        }
        base.owner.Realign();
        if ((double)this.timer > 3.0)
        {
            base.owner.RemoveFromTree();
        }
        return true;
    }

    public static void CreateMessage(string text)
    {
        CreateMessage(text, Color.white);
    }

    public static void CreateMessage(string text, Color c)
    {
        // A call made while a banner exists is dropped, along with its text and colour.
        if (Game.uiDrawCall.FindControl<UIControl_Container>("battle_message", true) == null)
        {
            UIControl_Container banner = Game.uiDrawCall.Add<UIControl_Container>(UISystem.CreateControl<UIControl_Container>("battle_message"), true, -1);
            banner.FindControl<UIControl_Label>(true).text = text;
            banner.FindControl<UIControl_Label>(true).MakeInfoUnique().SetColor(c);
        }
    }
}
