namespace AudioTestSpace
{
    using UnityEngine;

    public static partial class DebugMenu
    {
        // Each call draws one line at pos and moves pos down by its height
        static void DrawLabel(string text, ref Vector2 pos, Vector2 size)
        {
            GUI.Label(new Rect(pos.x, pos.y, size.x, size.y), text);
            pos.y += size.y;
        }

        static bool DrawButton(string text, ref Vector2 pos, Vector2 size)
        {
            bool pressed = GUI.Button(new Rect(pos.x, pos.y, size.x, size.y), text);
            pos.y += size.y;
            return pressed;
        }
    }
}
