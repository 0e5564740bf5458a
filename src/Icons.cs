using System.Linq;
using UnityEngine;

namespace ValheimAnno
{
    public static class Icons
    {
        /// <summary>The sprite of that item among the sprites the game has loaded, null when there is none.</summary>
        public static Sprite Item(string name) => Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s => s.name == name);

        /// <summary>Draws the sprite's part of its texture into the rect.</summary>
        public static void Draw(Rect r, Sprite s)
        {
            var t = s.texture;
            var tr = s.textureRect;
            GUI.DrawTextureWithTexCoords(r, t, new Rect(tr.x / t.width, tr.y / t.height, tr.width / t.width, tr.height / t.height));
        }
    }
}
