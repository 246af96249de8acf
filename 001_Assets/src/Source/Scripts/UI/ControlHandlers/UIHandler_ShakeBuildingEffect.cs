/*
 * Shakes the nearest UIControl_DrawCall for 0.3 seconds after Start is called. Each frame it
 * offsets the draw call from its remembered position by Perlin noise, and puts it back when the
 * timer runs out.
 */
using UnityEngine;
using Priralin;

public class UIHandler_ShakeBuildingEffect : UIControlHandler {

	UIControl_DrawCall drawCall;
	float timer;
	Vector2 originalPosition;
	/// <summary>
	/// The random y starts each instance on its own noise row, so two shakes don't move in step.
	/// </summary>
	Vector2 currentNoisePos = new Vector2(0,Random.value*15);

	public UIHandler_ShakeBuildingEffect() {
	}
	
	public override bool Update()
	{
		if (drawCall == null)
		{
			if(owner is UIControl_DrawCall)
			{
				drawCall = owner as UIControl_DrawCall;
			}
			else
			{
				drawCall = owner.FindParent<UIControl_DrawCall>();
			}
			// A draw call without a game object is dropped, and the search runs again on the next
			// Update.
			if (drawCall != null && drawCall.GetGameObject() == null) {
				drawCall = null;			
			}
			if(drawCall != null)
			{
				originalPosition = drawCall.position;
			}
		}
		
		if (drawCall != null && timer > 0f)
		{
			timer -= Time.deltaTime;
					
			if (timer <= 0f) {
				timer = 0f;
				drawCall.position = originalPosition;
				return false;
			}
			else
			{
			currentNoisePos.x += Time.deltaTime * 22.5f;
				drawCall.position = originalPosition + PerlinDisplacement(currentNoisePos); 
			}
		}
		
		return true;
	}

	private Vector2 PerlinDisplacement(Vector2 v)
	{
		// return the perlin noise,
		Vector2 p = new Vector2(Mathf.PerlinNoise(v.x, v.y),Mathf.PerlinNoise(v.y, v.x)); // produces [0-1]-ish
		// For example, p of (0.5, 0.75) gives (0, 1), and halving y then gives (0, 0.5), so the
		// vertical shake is half the horizontal.
		Vector2 amp = (-Vector2.one*2) + p*4; // amplify to [-2 2]
		amp.y /= 2;
		return amp;
	}

	public void Start()
	{
		// Calling Start during a running shake does not lengthen it.
		if(timer<=0f)
		{
			timer = 0.3f;
		}
	}
}
