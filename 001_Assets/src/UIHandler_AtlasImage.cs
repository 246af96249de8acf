/*
 * Fills a draw-call control with one sprite from a texture atlas, named by a url of the form
 * spriteName@atlasId. Update takes the url passed to the constructor or, if that is empty, the
 * owner's info.url, and passes it to SetupControlWith. That method loads the atlas on demand and
 * sets the owner's material texture and atlas id. It then points a child sprite, created if
 * absent, at the sprite's id.
 */
#pragma warning disable 109
using UnityEngine;
using Priralin;

public class UIHandler_AtlasImage : UIControlHandler
{
	string url = null;
	
	public UIHandler_AtlasImage()
	{
	}
	
	public UIHandler_AtlasImage(string url)
	{
		this.url = url;
	}
	
	public override bool Update()
	{
		if (url == null || url.Length == 0)
		{
			url = owner.info.url;
			if (url == null || url.Length == 0)
			{
				DEDebug.LogError("UIHandler_AtlasImage - URL is invalid!");
				return false;
			}
			
		}
		// A fallback url is stored in the field, so later updates reuse it. The result of
		// SetupControlWith is not used, and Update returns false either way.
		SetupControlWith(url);
		return false;
	}
	
	bool SetupControlWith(string url)
	{
		// Exactly one @ is required: "coin@hud" gives sprite coin in atlas hud, while "a@b@c" is
		// rejected.
		string[] parameters = url.Split('@');
		if (parameters.Length != 2)
		{
			Debug.LogError("url of UIHandler_AtlasImage must consist of spriteName@atlasId");
			return false;			
		}
		
		UITextureAtlas atlas = UISystem.GetTextureAtlas(parameters[1]);
		if(atlas == null) 
		{
			// An atlas that is not yet known is registered from the Atlases/ path and then looked
			// up again.
			UISystem.RegisterAtlas("Atlases/" + parameters[1]);
			atlas = UISystem.GetTextureAtlas(parameters[1]);
			if (atlas == null) 
			{
				Debug.LogError("Unable to find texture atlas: " + parameters[1]);
				return false;
			}
		}
		UISprite sprite = atlas.FindSprite(parameters[0]);
		if(sprite == null) 
		{
			Debug.LogError("Unable to find sprite " + parameters[0] + " in atlas: " + parameters[1]);
			return false;
		}
				
		(owner as UIControl_DrawCall).uniqueMaterial.mainTexture = atlas.LoadTexture();
		(owner as UIControl_DrawCall).MakeInfoUnique().atlasId = parameters[1];
		
		// The owner is cast to UIControl_DrawCall throughout, so this handler expects to sit on a
		// draw call. A sprite created here keeps its aspect ratio, fills the full height and is
		// centred.
		UIControl_Sprite displaySprite = (owner as UIControl_DrawCall).FindControl<UIControl_Sprite>(true);
		
		if (displaySprite == null)
		{
			displaySprite = new UIControl_Sprite();
			displaySprite.SetInfo(new UIControlInfo());
			displaySprite.info.preserveAspect = true;
			displaySprite.info.height = "100%";
			displaySprite.info.align = "center";
			(owner as UIControl_DrawCall).Add<UIControl_Sprite>(displaySprite, false, -1);			
		}
		displaySprite.MakeInfoUnique().spriteId = sprite.id;
		displaySprite.Realign();
		
		return true;		
    }
}
#pragma warning restore 109
