/*
 * Shows a short stack of text messages to the user and drops the oldest one every two seconds. Do
 * queues a message, and every Update registers it again as UserMessages.messageHandler, so
 * messages reported elsewhere arrive here. Update counts the timer down and removes the oldest
 * message when it expires. It then either removes the on-screen draw call when the queue is empty
 * or rebuilds the label text through UpdateTextControl.
 */
#pragma warning disable 109
using UnityEngine;
using System.Collections.Generic;
using Priralin;

public class UIGroup_UserMessages : UIGroup
{
	/// <summary>
	/// Seconds each message stays at the front of the queue.
	/// </summary>
	private const float messageTime = 2f;
	private float timer;
	private List<string> messages;
	private UIControl_DrawCall drawCall = null;
	public int countMessages
	{
		get
		{
			return messages == null ? 0 : messages.Count;
		}
	}
	public override void Shutdown()
	{
		messages = null;
		if (drawCall != null)
			drawCall.RemoveFromTree();
	}
	public void Do(string s, bool allowRepetitions)
	{
		if (s == null || s.Length == 0)
		{
			DEDebug.LogWarning("Empty message to user?");
			return;
		}
		if (messages == null)
			messages = new List<string>();
		// Without repetitions, only a match with the newest queued message is rejected; older
		// duplicates can still be added.
		if (!allowRepetitions && messages.Count > 0 && messages[messages.Count - 1] == s)
			return;
		messages.Add(s);
		// The timer only restarts when it has run out, so a new message does not extend the time
		// of the one currently oldest.
		if (timer <= 0f)
			timer = messageTime;
		// At most five messages are kept, and the oldest are dropped first.
		while (messages.Count > 5)
			messages.RemoveAt(0);
	}
	void UpdateTextControl()
	{
		string s = null;
        for (int i = 0; i < messages.Count; i++)
		{
			// Adjacent identical messages are shown once; for example, [a, a, b] becomes two
			// lines, a and b.
			if (i > 0 && messages[i] == messages[i-1])
				continue;
			if (s == null)
				s = messages[i];
			else
				s += "\n" + messages[i];
		}
		if (drawCall == null)
		{
			drawCall = UISystem.CreateControl<UIControl_DrawCall>("userMessage");
			drawCall.info.zOffset = RenderZOffsets.UI_MESSAGES;
			Game.uiDrawCall.Add<UIControl_DrawCall>(drawCall, true, -1);
		}		
		if (drawCall != null)
		{
			if (drawCall.FindControl<UIControl_Label>().text != s) drawCall.FindControl<UIControl_Label>().text = s;
		}	
	}
	public override void Update()
	{
		base.Update();
		UserMessages.messageHandler = Do;
		if (messages == null) return;
		timer -= Time.deltaTime;
		if (timer <= 0f && messages.Count > 0)
		{
			messages.RemoveAt(0);
			timer = messageTime;
		}
		// When the queue empties, the draw call is removed and messages is reset to null, so the
		// next Do starts a fresh list.
		if (messages.Count == 0 && drawCall != null)
		{
			drawCall.RemoveFromTree();
			drawCall = null;
			messages = null;
			return;
		}
		UpdateTextControl();
	}
}
