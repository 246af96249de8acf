using UnityEngine;
using Priralin;

public class UIHandler_SpriteAnim : UIControlHandler {

	public UIHandler_SpriteAnim() {}
	private SpriteAnimPlayer player;
	private UISprite currentFrame;

	private void Init()
	{
		var atlas = owner.FindParent<UIControl_DrawCall>().atlas;
		var metadata = owner.info.metadata.Split('_');

		if (metadata.Length >= 2)
		{
			player = SpriteAnimPlayer.CreateUncached(atlas, metadata[0]);
			player.SetAnim(metadata[1]);
		}
	}
	
	public override bool Update ()
	{
		if (player == null)
		{
			Init();
		}

		if (player != null)
		{
			player.Update(null);
			//the player who calls update is the current cached frame (the instance may be cached only for the current frame)
			//so in this handler we need to update our own copy of the current drawn frame
			
			if (currentFrame != player.GetCurrentFrame())
			{
				currentFrame = player.GetCurrentFrame();
				owner.MakeInfoUnique();
				owner.info.spriteId = currentFrame.id;
				owner.info.size = currentFrame.originalWidth + "%h, " + currentFrame.originalHeight + "%h";
				owner.info.offset = (-currentFrame.GetXOffset()) + "%h, " + (-currentFrame.GetYOffset()) + "%h";
				owner.DrawCallChanged();
				owner.Realign();
			}
		}

		return true;
	}
}
