using UnityEngine;
using UnityEngine.InputSystem;

namespace ValheimAnno
{
    /// <summary>The input UI reads: the real mouse, or a faked pointer and click while Fake is on.</summary>
    public static class In
    {
        public static bool Fake;
        /// <summary>The faked pointer in screen pixels, bottom-left origin.</summary>
        public static Vector2 FakePos;
        public static bool FakeClick;

        /// <summary>The pointer in screen pixels, bottom-left origin.</summary>
        public static Vector2 MousePos => Fake ? FakePos : Mouse.current.position.ReadValue();

        /// <summary>While faking, a faked click inside r is reported once and used up.</summary>
        public static bool GuiClick(Rect r)
        {
            if (!Fake || !FakeClick || !r.Contains(UI.MouseFromInput())) return false;
            FakeClick = false;
            return true;
        }
    }
}
