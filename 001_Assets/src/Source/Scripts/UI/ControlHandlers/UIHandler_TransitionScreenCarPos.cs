/*
 * On the first Update, appends " top" or " bottom" to the owner's align with even odds, then
 * realigns the owner.
 */
using UnityEngine;
using Priralin;
	
public class UIHandler_TransitionScreenCarPos : UIControlHandler
{
	public override bool Update()
	{
		float r = Random.value;
		if(r<0.5f)
		{
			owner.MakeInfoUnique().align+= " top";
		}
		else
		{
			owner.MakeInfoUnique().align+= " bottom";
		}

		owner.Realign();

		return false; // just run this once
	}
}
