using UnityEngine;

namespace ValheimAnno
{
    /// <summary>
    /// Turns the UI for a portrait layout on a landscape screen: the portrait surface is
    /// Screen.height wide and Screen.width high, its top edge along the screen's right edge.
    /// </summary>
    public static class Rot
    {
        public static bool On;

        /// <summary>Scales by s, then turns the surface by 90° to fill the screen.</summary>
        public static Matrix4x4 GuiMatrix(float s)
        {
            var m = Matrix4x4.identity;
            m.m00 = 0f; m.m01 = -s; m.m03 = Screen.width;
            m.m10 = s; m.m11 = 0f;
            return m;
        }

        /// <summary>A point of the real input (screen pixels, bottom-left origin) on the portrait surface, in pixels, top-left origin.</summary>
        public static Vector2 ToPortrait(Vector2 p) => GuiMatrix(1f).inverse.MultiplyPoint(new Vector2(p.x, Screen.height - p.y));
    }
}
