using UnityEngine;
using Priralin;

public class UIHandler_LevelLabel : UIControlHandler
{
	public UIHandler_LevelLabel() {}

	public override bool Update ()
	{
		//the metadata of the button is set to the level index
		int levelIndex = -1;
		if (!int.TryParse(owner.parent.parent.info.metadata, out levelIndex))
		{
			DEDebug.LogError("Unable to parse level index from metadata");
		}
		else
		{
			//otherwise, we set the label text to the localized level name
			string name = UIText.Get("level_" + levelIndex + "_title");
			(owner as UIControl_Label).info.text = name;
			(owner as UIControl_Label).text = name;
		}
		return false;
	}
}
