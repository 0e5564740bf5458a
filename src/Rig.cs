using UnityEngine;

namespace ValheimAnno
{
    /// <summary>An off-screen surface that UI draws into between UI.Begin(rig) and UI.End(rig).</summary>
    public class Rig
    {
        public Rig(int w, int h)
        {
            W = w;
            H = h;
            RT = new RenderTexture(w, h, 24);
        }

        public readonly RenderTexture RT;
        public readonly int W, H;
        /// <summary>The cursor on the surface in pixels, top-left origin.</summary>
        public Vector2 CursorPos;
    }
}
