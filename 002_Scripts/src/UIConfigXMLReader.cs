using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Priralin {
// <UIConfig> holds <atlas id resourcePath/>, <color id color/>, <font id><size .../></font>, <control ...> templates and
// <altSetup id="setupName"><control id="controlId" .../></altSetup>: property overrides applied to controls with that id
// while the setup is active (see UIControl_Container.ProcessAltSetup).
public static class UIConfigXMLReader {

	public static UIConfig Load(string xmlText) {
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xmlText);

		List<UITextureAtlasInfo> atlases = new List<UITextureAtlasInfo>();
		List<UIColorInfo> colors = new List<UIColorInfo>();
		List<UIFontInfo> fonts = new List<UIFontInfo>();
		List<UIControlInfo> controls = new List<UIControlInfo>();
		List<UIControlInfo> altSetups = new List<UIControlInfo>();
		Dictionary<string, UIControlInfo> templates = new Dictionary<string, UIControlInfo>();

		// Only direct children of the root are read. Comments and text nodes are skipped.
		foreach (XmlNode node in doc.DocumentElement.ChildNodes) {
			XmlElement e = node as XmlElement;
			if (e == null)
				continue;

			switch (e.Name) {
			case "atlas":
				atlases.Add(new UITextureAtlasInfo() { id = e.GetAttribute("id"), resourcePath = e.GetAttribute("resourcePath") });
				break;
			case "color":
				colors.Add(new UIColorInfo() { id = e.GetAttribute("id"), color = e.GetAttribute("color") });
				break;
			case "font":
				fonts.Add(ReadFont(e));
				break;
			case "control":
				// The template is registered after it is read, so base can only name controls
				// declared earlier. A later control with the same id replaces the template.
				UIControlInfo info = ReadControl(e, templates);
				templates[info.id] = info;
				controls.Add(info);
				break;
			case "altSetup":
				foreach (XmlNode c in e.ChildNodes) {
					if (c is XmlElement) {
						// Alt setup overrides can also use earlier templates as their base.
						UIControlInfo alt = ReadControl((XmlElement)c, templates);
						alt.altSetup = e.GetAttribute("id");
						altSetups.Add(alt);
					}
				}
				break;
			default:
				Debug.LogError("Unknown UIConfig element " + e.Name);
				break;
			}
		}

		return new UIConfig() {
			atlases = atlases.ToArray(),
			colors = colors.ToArray(),
			fonts = fonts.ToArray(),
			controls = controls.ToArray(),
			altSetups = altSetups.ToArray()
		};
	}

	// A single <control ...> element (news items); its base must be a registered template
	public static UIControlInfo LoadControl(string xmlText) {
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xmlText);
		// Passing null templates means base resolves only through UISystem.FindTemplate.
		return ReadControl(doc.DocumentElement, null);
	}

	private static UIFontInfo ReadFont(XmlElement e) {
		List<UIBitmapFontInfo> sizes = new List<UIBitmapFontInfo>();
		foreach (XmlElement s in e.GetElementsByTagName("size")) {
			sizes.Add(new UIBitmapFontInfo() {
				resourcePath = s.GetAttribute("resourcePath"),
				spriteId = s.GetAttribute("spriteId"),
				spacingX = ParseFloat(s.GetAttribute("spacingX")),
				spacingY = ParseFloat(s.GetAttribute("spacingY")),
				rangeMin = ParseFloat(s.GetAttribute("rangeMin")),
				rangeMax = ParseFloat(s.GetAttribute("rangeMax"))
			});
		}
		return new UIFontInfo() { id = e.GetAttribute("id"), sizes = sizes.ToArray() };
	}

	private static UIControlInfo ReadControl(XmlElement e, Dictionary<string, UIControlInfo> templates) {
		UIControlInfo info = new UIControlInfo();

		foreach (XmlAttribute a in e.Attributes) {
			if (a.Name == "base") {
				// File-local templates are tried first, then the global ones. An unknown base is
				// logged and leaves baseInfo null.
				if (templates == null || !templates.TryGetValue(a.Value, out info.baseInfo))
					info.baseInfo = UISystem.FindTemplate(a.Value);
				if (info.baseInfo == null)
					Debug.LogError("Unknown base control " + a.Value);
				continue;
			}

			// Attribute names must match a public writable UIControlInfo property exactly. Unknown
			// names are logged and skipped.
			PropertyInfo p = typeof(UIControlInfo).GetProperty(a.Name);
			if (p == null || !p.CanWrite) {
				Debug.LogError("Unknown control attribute " + a.Name);
				continue;
			}
			p.SetValue(info, ParseValue(p.PropertyType, a.Value), null);
		}

		List<UIControlInfo> children = new List<UIControlInfo>();
		foreach (XmlNode node in e.ChildNodes) {
			XmlElement c = node as XmlElement;
			// Only nested control elements become children. When there are none, children is left
			// unset.
			if (c != null && c.Name == "control")
				children.Add(ReadControl(c, templates));
		}
		if (children.Count > 0)
			info.children = children.ToArray();

		return info;
	}

	private static object ParseValue(Type type, string s) {
		if (type == typeof(string))
			return s;

		if (type == typeof(Vector4)) {
			string[] v = s.Split(',');
			// Vector4 is written as "x,y,z,w"; fewer than four parts throws.
			return new Vector4(ParseFloat(v[0]), ParseFloat(v[1]), ParseFloat(v[2]), ParseFloat(v[3]));
		}

		// Invariant culture means numbers use a dot, whatever the device locale: "1.5", not "1,5".
		return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
	}

	private static float ParseFloat(string s) {
		// A missing attribute reads as an empty string and yields 0.
		return (s == null || s.Length == 0) ? 0.0f : float.Parse(s, CultureInfo.InvariantCulture);
	}
}
}
