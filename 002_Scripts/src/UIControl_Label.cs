using UnityEngine;

namespace Priralin {
// Holds its text in its info: info.text, else the localized info.textId
public class UIControl_Label : UIControl_Container {

	public string text {
		get {
			if (info.text != null)
				return info.text;
			// A textId with no text row shows the id itself, because UIText.Get returns the id
			// when it finds no text.
			return (info.textId != null) ? UIText.Get(info.textId) : string.Empty;
		}
		set {
			// An equal value skips both MakeInfoUnique and the redraw.
			if (info.text != value) {
				MakeInfoUnique().text = value;
				DrawCallChanged();
			}
		}
	}


	protected internal override void AddQuads(UIControl_DrawCall drawCall) {
		if (text.Length > 0)
			drawCall.AddQuad(ComputeRenderRect(), -info.sortOrder, Vector2.zero, Vector2.zero, info.GetColor(Color.white), false);
	}
}
}
