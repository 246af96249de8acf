using UnityEngine;

namespace Priralin {
// A sprite stretched in nine parts: its corners keep info.borderSize, the edges and centre stretch
public class UIControl_NineSlice : UIControl_Sprite {

	protected internal override void AddQuads(UIControl_DrawCall drawCall) {
		UISprite sprite = GetSprite();
		float border = 0.0f;
		// With no sprite, an unreadable border, or a border of zero or less, the plain sprite is
		// drawn instead.
		if (sprite == null || !ReadEncodedDimension(info.borderSize, dimensions, true, ref border) || border <= 0.0f) {
			base.AddQuads(drawCall);
			return;
		}

		Rect r = ComputeRenderRect();
		Vector2 uvMin = sprite.GetMinUVs();
		Vector2 uvMax = sprite.GetMaxUVs();
		// The pixel border becomes a UV border. A border of 8 on a 64-pixel sprite spanning 0.25
		// in U gives 8 * 0.25 / 64 = 0.03125.
		float borderU = border * (uvMax.x - uvMin.x) / sprite.originalWidth;
		float borderV = border * (uvMax.y - uvMin.y) / sprite.originalHeight;

		float[] xs = { r.xMin, r.xMin + border, r.xMax - border, r.xMax };
		float[] ys = { r.yMin, r.yMin + border, r.yMax - border, r.yMax };
		float[] us = { uvMin.x, uvMin.x + borderU, uvMax.x - borderU, uvMax.x };
		// Rows run from yMin while V runs bottom-up, so the first row takes the top of the sprite
		// and vs falls.
		float[] vs = { uvMax.y, uvMax.y - borderV, uvMin.y + borderV, uvMin.y };
		Color color = info.GetColor(Color.white);

		for (int row = 0; row < 3; row++) {
			for (int col = 0; col < 3; col++) {
				// Because vs falls, a cell's lower V is vs[row + 1].
				drawCall.AddQuad(new Rect(xs[col], ys[row], xs[col + 1] - xs[col], ys[row + 1] - ys[row]), -info.sortOrder,
				                 new Vector2(us[col], vs[row + 1]), new Vector2(us[col + 1], vs[row]), color, alphaGradient);
			}
		}
	}
}
}
