using UnityEngine;
using System;
using System.Collections.Generic;

namespace Priralin {
public static class UISystem {
	public delegate void AtlasChangedCallback(string atlasPath);

	public static AtlasChangedCallback atlasChangedCallback;
	public static UISystemQualitySettings qualitySetting = UISystemQualitySettings.eUISystemQualitySettings_Standard;

	private static Dictionary<string, UIControlInfo> templates = new Dictionary<string, UIControlInfo>();
	private static Dictionary<string, UIControlInfo> altSetups = new Dictionary<string, UIControlInfo>();
	private static Dictionary<string, UITextureAtlas> atlases = new Dictionary<string, UITextureAtlas>();
	private static Dictionary<string, string> atlasPaths = new Dictionary<string, string>();
	private static Dictionary<string, Color> colors = new Dictionary<string, Color>();
	private static Dictionary<string, UIFontInfo> fonts = new Dictionary<string, UIFontInfo>();


	#region Registration

	// Registration is single pass: a file may only base its controls on templates of itself or of earlier files
	public static void RegisterConfig(string resourcePath) {
		UIConfig config = UIConfig.Load(Resources.Load(resourcePath) as TextAsset);
		if (config == null) {
			Debug.LogError("Unable to load UI config " + resourcePath);
			return;
		}

		// Entries with an id already registered, from this file or an earlier one, are
		// overwritten.
		for (int i = 0; i < config.atlases.Length; i++)
			RegisterAtlas(config.atlases[i].resourcePath, config.atlases[i].id);
		for (int i = 0; i < config.colors.Length; i++)
			colors[config.colors[i].id] = config.colors[i].unityColor;
		for (int i = 0; i < config.fonts.Length; i++)
			fonts[config.fonts[i].id] = config.fonts[i];
		for (int i = 0; i < config.controls.Length; i++)
			templates[config.controls[i].id] = config.controls[i];
		// Alt setups are keyed "<altSetup>/<id>", the same key FindAltSetup builds.
		for (int i = 0; i < config.altSetups.Length; i++)
			altSetups[config.altSetups[i].altSetup + "/" + config.altSetups[i].id] = config.altSetups[i];
	}

	public static void RegisterAtlas(string resourcePath) {
		RegisterAtlas(resourcePath, MakeIdFromResourcePath(resourcePath));
	}

	// An atlas that fails to load stays registered as null, so lookups do not retry it
	public static void RegisterAtlas(string resourcePath, string id) {
		RegisterAtlas(UITextureAtlas.CreateFromResourcePath(resourcePath), resourcePath, id);
	}

	public static void RegisterAtlas(TextAsset asset, string id) {
		RegisterAtlas(UITextureAtlas.CreateFromText(asset.text, asset.name), asset.name, id);
	}

	private static void RegisterAtlas(UITextureAtlas atlas, string resourcePath, string id) {
		string previousPath;
		// The callback fires only when an id already known comes from a different path, and it
		// receives the new path.
		bool changed = atlasPaths.TryGetValue(id, out previousPath) && previousPath != resourcePath;

		// A null atlas is stored too. The atlas and path are set before the callback runs.
		atlases[id] = atlas;
		atlasPaths[id] = resourcePath;

		if (changed && atlasChangedCallback != null)
			atlasChangedCallback(resourcePath);
	}

	#endregion


	#region Lookups

	public static string MakeIdFromResourcePath(string path) {
		// "UI/Atlases/MenuAtlas" gives "MenuAtlas". A path with no '/' is its own id, since
		// LastIndexOf gives -1.
		return path.Substring(path.LastIndexOf('/') + 1);
	}

	public static UITextureAtlas GetTextureAtlas(string id, bool load = false) {
		if (id == null)
			return null;

		// The atlas is loaded from "Atlases/<id>" only when the id was never registered.
		if (load && !atlases.ContainsKey(id))
			RegisterAtlas("Atlases/" + id, id);

		UITextureAtlas atlas;
		atlases.TryGetValue(id, out atlas);
		return atlas;
	}

	public static UITextureAtlas GetAtlasFromPath(string path) {
		string id = MakeIdFromResourcePath(path);
		// An id already registered from another folder returns that atlas without loading this
		// path.
		if (!atlases.ContainsKey(id))
			RegisterAtlas(path, id);
		return GetTextureAtlas(id);
	}

	public static bool HasRegisteredColor(string id) {
		return id != null && colors.ContainsKey(id);
	}

	public static Color GetRegisteredColor(string id) {
		// An unknown id throws KeyNotFoundException, so check HasRegisteredColor first.
		return colors[id];
	}

	public static UIFontInfo GetFont(string id) {
		UIFontInfo font;
		// A null id throws ArgumentNullException from the dictionary. An unknown id gives null.
		fonts.TryGetValue(id, out font);
		return font;
	}

	internal static UIControlInfo FindTemplate(string id) {
		UIControlInfo info;
		templates.TryGetValue(id, out info);
		return info;
	}

	internal static UIControlInfo FindAltSetup(string setup, string id) {
		UIControlInfo info;
		altSetups.TryGetValue(setup + "/" + id, out info);
		return info;
	}

	#endregion


	#region Control creation

	public static UIControl CreateControl(string templateId) {
		UIControlInfo info = FindTemplate(templateId);
		if (info == null) {
			Debug.LogError("Unknown control template " + templateId);
			return null;
		}

		return CreateControl(info);
	}

	public static T CreateControl<T>(string templateId) where T : UIControl {
		// A control of another type gives null, with no error logged.
		return CreateControl(templateId) as T;
	}

	public static T CreateControlFromXML<T>(string xml) where T : UIControl {
		return CreateControl(UIConfigXMLReader.LoadControl(xml)) as T;
	}

	// The type comes from the info ("Label" or "UIControl_Label"; "Control" is a plain UIControl, none a Container)
	public static UIControl CreateControl(UIControlInfo info) {
		string typeName = info.type;
		Type type;
		// "Control" and "UIControl" map to the base class. Any other name gets the UIControl_
		// prefix if it lacks one.
		if (typeName == "Control" || typeName == "UIControl") {
			type = typeof(UIControl);
		} else {
			if (typeName == null)
				typeName = "Container";
			// A type name without an assembly is searched only in the calling assembly and
			// mscorlib.
			type = Type.GetType("Priralin." + (typeName.StartsWith("UIControl_") ? typeName : "UIControl_" + typeName));
		}

		if (type == null) {
			Debug.LogError("Unknown control type " + typeName + " for control " + info.id);
			return null;
		}

		// The type needs a public parameterless constructor. Init runs right after construction.
		UIControl c = (UIControl)Activator.CreateInstance(type);
		c.Init(info);
		return c;
	}

	#endregion
}
}
