/*
 * Slides the chat panel group in and out horizontally, and keeps it hidden for a delay when no
 * player name is stored. OnClick toggles enabled and swaps the open/close button sprite. Update
 * forces a close when the chat window should not be open, sets up the draw calls on first use, and
 * eases the offset toward 0 when open or -80 screen-space percent when closed. It then runs the
 * visibility delay.
 */
#pragma warning disable 109
using UnityEngine;
using Priralin;

public class UIHandler_ChatOpenClose : UIControlHandler
{
	public bool enabled;
	const float chatWindowWidthSS = 80.0f;
	
	UIControl_DrawCall groupDrawCall;
	UIControl_DrawCall panelDrawCall;
	float currentPercentage;
	float visibleTimer = 0f;
	
	
	
	void Init()
	{
		if (groupDrawCall==null)
		{			
			UIControl_Container me = owner as UIControl_Container;
			// The group is the draw call two levels above the owner. Setup starts closed, at the
			// -80 offset, with the large panel hidden, and a non-null groupDrawCall marks setup as
			// done.
			groupDrawCall = me.FindParent<UIControl_DrawCall>().FindParent<UIControl_DrawCall>();
			groupDrawCall.MakeInfoUnique();
			panelDrawCall = groupDrawCall.FindControl<UIControl_DrawCall>("chat_panel_inner", true);
			panelDrawCall.MakeInfoUnique();
			currentPercentage = -80;
			enabled = false;		
			groupDrawCall.info.offset = "-"+chatWindowWidthSS+"%ss,0";
			groupDrawCall.Realign();
			groupDrawCall.FindControl<UIControl_DrawCall>("chat_large_panel", true).visible = false;
		}
	}
	
	public override void OnClick()
	{
		enabled = !enabled;
		
		string newSpriteName = (enabled?"btn_chat_close" : "btn_chat_open");
		groupDrawCall.FindControl<UIControl_Container>("openCloseButton", true).FindControl<UIControl_NineSlice>().MakeInfoUnique().spriteId = newSpriteName;
		groupDrawCall.FindControl<UIControl_Container>("openCloseButton", true).FindControl<UIControl_NineSlice>().Realign();
		
		groupDrawCall.FindControl<UIControl_Container>("openCloseButton", true).FindControl<UIControl_NineSlice>().DrawCallChanged();
		
	}
	
	public override bool Update()
	{
		if (enabled)
		{
			// Closing goes through OnClick so the button sprite stays in step. The force-close
			// flag is cleared every frame after it is read.
			if (UIGroup_ChatWindow.shouldChatWindowBeOpen == false || UIGroupState.chatWindowForceClose == true)
				OnClick();
		}
		UIGroupState.chatWindowForceClose = false;
		Init();
		float percent = -chatWindowWidthSS;
		if (enabled) percent = 0f;
		if (currentPercentage != percent )
		{
			// Each frame covers a quarter of the remaining distance: from -80 toward 0 the offset
			// goes -60, -45, -33.75, and so on, then snaps to the target once within 0.01.
			float delta = (percent-currentPercentage)*0.25f;
			currentPercentage += delta;
			if (Mathf.Abs(percent-currentPercentage) < 0.01f)
			{
				currentPercentage = percent;
			}
			
			UpdatePosition();

			// Only the exact closed value hides the large panel, and the snap above makes that
			// value reachable.
			if (currentPercentage == -chatWindowWidthSS)
			{
				groupDrawCall.FindControl<UIControl_DrawCall>("chat_large_panel", true).visible = false;
			}
			
		}
		
	
		Update_Visible();
		

		return true;
	}

	
	void Update_Visible()
	{
		//if player IS a newbie (name, ie empty string) - hide chat/alliance
		//if player is NOT a newbie (name, ie !empty string) - show chat/alliance
		string defaultNameIfNotNewbie = PlayerPrefs.GetString("playerName");
		// With no stored player name, or when the left panel is not allowed, the timer is reset to
		// the tuned delay every frame. The countdown only begins once both conditions clear.
		if(defaultNameIfNotNewbie == null || defaultNameIfNotNewbie.Length <= 0 || UIGroupState.allowLeftPanel == false)
		{
			visibleTimer = Tuning.instance.GetFloat("chatInitializeDelay"); //10 sec
		}
		
		if (visibleTimer > 0f)
		{
			if (groupDrawCall != null)
			{
				groupDrawCall.visible = false;
			}
			
				visibleTimer -= Time.deltaTime;
				// When the delay runs out, the group reappears with an alpha fade-in handler,
				// which is updated once immediately.
				if (visibleTimer <= 0f) 
				{
					groupDrawCall.visible = true;

					UIHandler_AlphaFadeIn a = new UIHandler_AlphaFadeIn();
					groupDrawCall.AddHandler(a);
					a.Update();

					visibleTimer = 0f;	//finished
				}
		}
	}
	
	void UpdatePosition()
	{
		if (panelDrawCall != null && groupDrawCall != null)
		{
			panelDrawCall.info.updateChildren = true;
			panelDrawCall.visible = true; 
			groupDrawCall.info.offset = currentPercentage.ToString()+"%ss,0";
			groupDrawCall.SetPositionFromInfo(groupDrawCall.info);
			groupDrawCall.FindControl<UIControl_DrawCall>("chat_large_panel", true).visible = true;
		}
	}	
	

}
#pragma warning restore 109
