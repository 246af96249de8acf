/*
 * Downloads an image from a URL and shows it on the owning draw call. Textures go into a static
 * cache keyed by URL, so later handlers with the same URL skip the download. Returning false marks
 * every finished path: success, cache hit, error or missing URL.
 */
using UnityEngine;
using Priralin;
using System.Collections.Generic;

public class UIHandler_WWWImage : UIControlHandler
{
	/// <summary>
	/// The cache is shared by all instances and entries are never removed.
	/// </summary>
	private static Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

	private WWW www = null;
	private string url;

	public UIHandler_WWWImage () {}
	public UIHandler_WWWImage (string url)
	{
		this.url = url;
	}

	public override bool Update ()
	{
		if (url == null || url.Length == 0)
		{
			// If the constructor gave no URL, the control's own info.url is used.
			url = owner.info.url;
			if (url == null || url.Length == 0)
			{
				DEDebug.LogError("UIHandler_ImageDownloader - URL is invalid!");
				return false;
			}
		}

		if (cache.ContainsKey(url))
		{
			SetupControlWith(cache[url]);
			return false;
		}

		if (www == null)
		{
			// The request is created once and then polled on later updates until isDone.
			www = new WWW(url);
		}

		if (www.isDone)
		{
			if (www.error != null)
			{
				DEDebug.LogError("UIHandler_ImageDownloader: Error downloading image: " + www.error);
				// On an error the request is dropped and the handler stops without retrying.
				www = null;
				return false;
			}

			if (www.texture != null)
			{
				cache[www.url] = www.texture;
				SetupControlWith(cache[url]);
			}
			else
			{
				DEDebug.LogError("UIHandler_ImageDownloader: texture is null!");
			}

			return false;
		}

		return true;
	}

	private void SetupControlWith(Texture2D texture)
	{
		(owner as UIControl_DrawCall).uniqueMaterial.mainTexture = texture;
		(owner as UIControl_DrawCall).Add<UIControl>(UISystem.CreateControl("whole_texture_sprite"));
	}
}
