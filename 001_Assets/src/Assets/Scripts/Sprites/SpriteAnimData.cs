/*
 * Groups an atlas's sprites into named animations. A sprite becomes a frame when its id splits on
 * underscores into at least three parts, the first part equals the base name and the last part is
 * an integer. The frame joins the animation named by the lowercased text between the first and
 * last underscore. Frames are then ordered by that integer. GetCached loads the atlas through
 * TextureAtlasCache and keeps one instance per atlas path plus base name until ResetCache, while
 * CreateUncached builds from a given atlas without caching.
 */
using System.Collections.Generic;
using System;
using Priralin;

public class SpriteAnimData
{
	private string _baseName;
	
	public Dictionary<string, List<UISprite>> anims = new Dictionary<string, List<UISprite>>();
	
	public string atlasPath;
	
	private SpriteAnimData(string atlasPath, UISprite[] sprites, string baseName)
	{
		this.atlasPath = atlasPath;
		this._baseName = baseName;
		
		foreach (UISprite s in sprites)
		{
			if (s == null)
				continue;
			
			string []bits = s.id.Split('_');
			if (bits.Length < 3)
				continue;
			
			string name = bits[0];
			if (name != baseName)
				continue;
			
			// For "hero_Walk_Left_3" this takes "Walk_Left", which becomes "walk_left"; the middle
			// keeps its own underscores.
			string animNameTmp = s.id.Substring(s.id.IndexOf('_')+1, s.id.LastIndexOf('_') - s.id.IndexOf('_') - 1);
			string animName = animNameTmp.ToLower();
			
			int n;
			if (!Int32.TryParse(bits[bits.Length-1], out n))
				continue;
			
			if (!anims.ContainsKey(animName))
				anims[animName] = new List<UISprite>();
			
			List<UISprite> l = anims[animName];
			
			// A frame already in the list is only logged, so each list holds a given sprite at
			// most once.
			if (l.Contains(s))
			{
				DEDebug.LogWarning("Duplicated frame: " + s.id);
			}
			else
			{
				l.Add(s);
			}
		}
		
		SortAnims();
	}
	
	private static Dictionary<string, SpriteAnimData> _spriteAnimDataCache = new Dictionary<string, SpriteAnimData>();
	
	public string[] GetAnimNames()
	{
		List<string> l = new List<string>();
		foreach (KeyValuePair<string, List<UISprite>> kvp in anims)
		{
			l.Add(kvp.Key);
		}
		return l.ToArray();
	}
	
	private void SortAnims()
	{
		foreach (KeyValuePair<string, List<UISprite>> kvp in anims)
		{
			List<UISprite> l = kvp.Value;
			// Sorting runs after every frame is collected, so atlas order does not affect frame
			// order.
			l.Sort(
				(UISprite x, UISprite y) =>
				{
					string[] xbits = x.id.Split('_');
					string[] ybits = y.id.Split('_');
					if (xbits == null || xbits.Length < 3 || ybits == null || ybits.Length < 3)
					{
						DEDebug.LogWarning("Error sorting sprites " + x.id + " and " + y.id);
						return 0;
					}
					int xi;
					int yi;
					if (Int32.TryParse(xbits[xbits.Length-1], out xi) && Int32.TryParse(ybits[ybits.Length-1], out yi))
					{
						// Orders frames by number ascending, so frame 2 comes before frame 10,
						// unlike ordering by id text.
						return xi - yi;
					}
					DEDebug.LogWarning("Error sorting sprites " + x.id + " and " + y.id);
					return 0;
				});
		}
	}
	
	public override string ToString()
	{
		string s = baseName + "\n";
		foreach (KeyValuePair<string, List<UISprite>> kvp in anims)
		{
			s += "  " + kvp.Key + "\n";
			for (int i = 0; i < kvp.Value.Count; ++i)
			{
				s += "    " + kvp.Value[i].id + "\n";
			}
		}
		return s;
	}
	
	public string baseName
	{
		get { return _baseName; }
	}
	
	public List<UISprite> GetAnim(string animName)
	{
		// Keys are stored lowercased, so a name with capitals returns null, the same as a missing
		// animation.
		if (animName != null && animName.Length > 0 && anims.ContainsKey(animName))
			return anims[animName];
		
		return null;
	}
	
	public static void ResetCache()
	{
		// Swaps in a new dictionary, so instances already returned stay usable while later lookups
		// rebuild from the atlas.
		_spriteAnimDataCache = new Dictionary<string, SpriteAnimData>();
	}
	
	public static SpriteAnimData GetCached(string atlasPath, string baseName)
	{
		if (atlasPath == null || atlasPath.Length == 0 || baseName == null || baseName.Length == 0)
		{
			DEDebug.LogError("Invalid baseName");
			return null;
		}
		
		string key = atlasPath + baseName;
		// A hit returns the shared instance, so changes one caller makes to anims are seen by
		// every other caller.
		if (_spriteAnimDataCache.ContainsKey(key))
			return _spriteAnimDataCache[key];
		
		UITextureAtlas atlas = TextureAtlasCache.Get(atlasPath);
		if (atlas == null)
		{
			DEDebug.LogError("Invalid atlasPath: " + atlasPath);
			return null;
		}
		
		SpriteAnimData d = new SpriteAnimData(atlasPath, atlas.sprites, baseName);
		_spriteAnimDataCache[key] = d;
		
		return d;
	}
	
	public static SpriteAnimData CreateUncached(UITextureAtlas atlas, string baseName)
	{
		if (atlas == null || baseName == null || baseName.Length == 0)
		{
			DEDebug.LogError("Invalid parameters");
			return null;
		}
		
		// Uncached data keeps a null atlasPath.
		return new SpriteAnimData(null, atlas.sprites, baseName);
	}
}
