/*
 * A slower variant of the subtree fade that waits 10 frames and then fades over 2.5 seconds.
 */
using Priralin;
using UnityEngine;

public class UIHandler_FadeOutSubtreeAndDie_Slow : UIHandler_FadeOutSubtreeAndDie {
	public UIHandler_FadeOutSubtreeAndDie_Slow() {
		waitFrames = 10;
		totalTime = 2.5f;
	}
}
