/*
 * Plain data classes describe a UI setup of fonts, texture atlases, controls, colors and
 * alternative setups, which UIConfigXMLReader builds from XML text, and a null input yields null
 * instead of a parsed config.
 */
namespace Priralin
{
	public class UITextureAtlasInfo {
		public string id;
		public string resourcePath;
	}

	public class UIBitmapFontInfo
	{	
		public string resourcePath;
		public string spriteId;
		public float spacingX;
		public float spacingY;
		public float rangeMin;
		public float rangeMax;
	}

	public class UIFontInfo	{
		public string id;
		public UIBitmapFontInfo[] sizes;
	}

	public class UIColorInfo {
		/// <summary>
		/// The color string is parsed again on every read, with white passed as the fallback value.
		/// </summary>
		public UnityEngine.Color unityColor { get { return UIControlInfo.ParseColorString(this.color, UnityEngine.Color.white); } }
		public string id;
		public string color;
	}

	public class UIConfig
	{
		/// <summary>
		/// All arrays start null.
		/// </summary>
		public UIFontInfo[] fonts = null;
		public UITextureAtlasInfo[] atlases = null;
		public UIControlInfo[] controls = null;
		public UIColorInfo[] colors = null;
		public UIControlInfo[] altSetups = null;
		
		public static UIConfig LoadFromXMLText(string xmlText)
		{
			return (xmlText != null) ? UIConfigXMLReader.Load(xmlText) : null;
		}

		/// <summary>
		/// A null asset returns null; otherwise its text goes through LoadFromXMLText.
		/// </summary>
		public static UIConfig Load(UnityEngine.TextAsset asset)
		{
			return (asset != null) ? UIConfig.LoadFromXMLText(asset.text) : null;
		}
	}
}
