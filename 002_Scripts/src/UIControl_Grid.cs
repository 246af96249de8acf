using UnityEngine;
using System.Collections.Generic;

namespace Priralin {
// Lays its visible children out row by row in info.columns columns (or in info.rows rows; one column when neither is set),
// each column as wide and each row as high as its largest cell, separated by info.spacing ("x,y" or one value for both).
// With info.fitChildren the grid takes the size of its cells.
public class UIControl_Grid : UIControl_Container {

	/// <summary>
	/// Any added child re-lays out the whole grid.
	/// </summary>
	protected override void RealignAddedChild(UIControl c) {
		Realign();
	}


	public override void Pack() {
		// Children realign first, so their sizes are current when measured.
		base.Pack();

		List<UIControl> cells = new List<UIControl>();
		for (int i = 0; i < children.Count; i++) {
			if (children[i].visible)
				cells.Add(children[i]);
		}

		int columns = info.columns;
		if (columns <= 0)
			columns = (info.rows > 0) ? Mathf.Max(1, (cells.Count + info.rows - 1) / info.rows) : 1;
		// No visible cells gives 0 rows.
		int rows = (cells.Count + columns - 1) / columns;

		string spacingString = info.spacing;
		// "4" becomes "4,4".
		if (spacingString != null && !spacingString.Contains(","))
			spacingString = spacingString + "," + spacingString;
		Vector2 spacing = CalcOffsetFromEncodedString(spacingString);

		float[] columnWidths = new float[columns];
		float[] rowHeights = new float[rows];
		for (int i = 0; i < cells.Count; i++) {
			columnWidths[i % columns] = Mathf.Max(columnWidths[i % columns], cells[i].width);
			rowHeights[i / columns] = Mathf.Max(rowHeights[i / columns], cells[i].height);
		}

		float totalWidth = 0.0f;
		float y = 0.0f;
		for (int row = 0; row < rows; row++) {
			float x = 0.0f;
			for (int col = 0; col < columns && row * columns + col < cells.Count; col++) {
				cells[row * columns + col].position = new Vector2(x, y);
				x += columnWidths[col] + spacing.x;
			}
			// The spacing after the last column is not counted.
			totalWidth = Mathf.Max(totalWidth, x - spacing.x);
			y += rowHeights[row] + spacing.y;
		}

		if (info.fitChildren) {
			width = totalWidth;
			height = (rows > 0) ? y - spacing.y : 0.0f;
			Reposition();
		}
	}
}
}
