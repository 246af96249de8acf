using UnityEngine;
using System.Collections.Generic;

namespace Priralin {
public class UITextureAtlas {
	public UISprite[] sprites;
	public string texturePath;
	public string textureResourcePath;

	private int textureWidth;
	private int textureHeight;
	private Texture texture;
	private Dictionary<string, UISprite> spritesById = new Dictionary<string, UISprite>();

	public static UITextureAtlas CreateFromResourcePath(string resourcePath) {
		TextAsset asset = Resources.Load(resourcePath) as TextAsset;
		if (asset == null) {
			Debug.LogError("Unable to load texture atlas " + resourcePath);
			return null;
		}

		return CreateFromText(asset.text, resourcePath);
	}

	// Descriptor: "texture <width> <height>", then one "<spriteId> <x> <y> <width> <height> [<tags>]" a line.
	// The texture of "X/NameAtlas" is "X/NameTexture" (and its material "X/NameMaterial").
	public static UITextureAtlas CreateFromText(string descriptor, string resourcePath) {
		UITextureAtlas atlas = new UITextureAtlas();

		// "UI/MenuAtlas" gives "UI/MenuTexture" and "Assets/Resources/UI/MenuTexture.png". A path
		// not ending in "Atlas" just gets "Texture" appended.
		string basePath = resourcePath.EndsWith("Atlas") ? resourcePath.Substring(0, resourcePath.Length - "Atlas".Length) : resourcePath;
		atlas.textureResourcePath = basePath + "Texture";
		atlas.texturePath = "Assets/Resources/" + atlas.textureResourcePath + ".png";

		List<UISprite> list = new List<UISprite>();
		string[] lines = descriptor.Split('\n');
		for (int i = 0; i < lines.Length; i++) {
			// With '\r' among the separators, CRLF descriptors parse too.
			string[] f = lines[i].Split(new char[] { ' ', '\t', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
			if (f.Length == 0)
				continue;

			// Sprites use the texture size read so far, which is 0 before this line, so the
			// texture line must come first.
			if (f[0] == "texture") {
				atlas.textureWidth = int.Parse(f[1]);
				atlas.textureHeight = int.Parse(f[2]);
				continue;
			}

			// A short line or a field that is not a number throws, failing the whole atlas.
			UISprite s = new UISprite(f[0], int.Parse(f[1]), int.Parse(f[2]), int.Parse(f[3]), int.Parse(f[4]),
			                          atlas.textureWidth, atlas.textureHeight);
			// Only the sixth field is kept as tags.
			if (f.Length > 5)
				s.tags = f[5];
			list.Add(s);
			// With a duplicate id, both sprites stay in sprites, and FindSprite gives the later
			// one.
			atlas.spritesById[s.id] = s;
		}

		atlas.sprites = list.ToArray();
		return atlas;
	}

	public UISprite FindSprite(string id) {
		UISprite s;
		if (id != null && spritesById.TryGetValue(id, out s))
			return s;
		return null;
	}

	// Art is not shipped with every atlas: without a texture resource the atlas gets a blank texture of its size, made once
	public Texture LoadTexture() {
		if (texture == null) {
			// Unity's null check also catches a destroyed texture, so it is loaded again.
			texture = Resources.Load(textureResourcePath) as Texture;
			if (texture == null)
				texture = new Texture2D(textureWidth, textureHeight);
		}
		return texture;
	}
}
}
