/*
 * Caches texture atlases by path, loading each on first request until Reset empties the cache.
 */
using Priralin;
using System.Collections.Generic;

public static class TextureAtlasCache
{
	private static Dictionary<string, UITextureAtlas> atlases = new Dictionary<string, UITextureAtlas>();
	
	public static UITextureAtlas Get(string path)
	{
		if (atlases.ContainsKey(path))
			return atlases[path];
		
		UITextureAtlas atlas = DE.LoadTextureAtlas(path);
		// A failed load returns null and is not cached, so later calls retry it.
		if (atlas != null)
		{
			DEDebug.Log("Created atlas: " + path);
			lock (atlases)
			{
				if (!atlases.ContainsKey(path))
				{
					atlases.Add(path, atlas);
				}
			}
		}
		return atlas;
	}

	public static void Reset()
	{
		atlases = new Dictionary<string, UITextureAtlas>();
	}
}
