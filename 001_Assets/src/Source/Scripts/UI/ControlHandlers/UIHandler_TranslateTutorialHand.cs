/*
 * While the owner's first sprite is tutorial_hand_0, moves the owner around a circle of radius 70.
 * The circle is centred on the owner's position at the first Update, and the hand advances three
 * radians per second.
 */
using UnityEngine;
using Priralin;

public class UIHandler_TranslateTutorialHand : UIControlHandler {

	private float timer;
	private Vector2 initialPosition;
	private bool firstUpdate = true;

	public override bool Update()
	{
		if(firstUpdate)
		{
			initialPosition = owner.position;
			firstUpdate = false;
		}

		// This expects the owner to be a UIControl_Container holding a UIControl_Sprite.
		var spawner = (owner as UIControl_Container).FindControl<UIControl_Sprite>();
		if(spawner.info.spriteId == "tutorial_hand_0")
		{
			timer += Time.deltaTime * 3;
			float mag = 70;
			Vector2 pos = initialPosition + new Vector2(Mathf.Sin(timer) * mag,	Mathf.Cos(timer) * mag);
			
			owner.position = pos;

			owner.MakeInfoUnique().offset = pos.x+","+pos.y;

			owner.Realign();
		}
			
		return true;
	}
}
