using UnityEngine;

namespace Priralin
{
	public static class DebugGUI
	{
		/// <summary>
		/// Wraps GUI.Label, so like any Unity GUI call it only draws inside OnGUI.
		/// </summary>
		public static void Label(Rect position, string text)
		{
			GUI.Label(position, text);
		}
	}
}
