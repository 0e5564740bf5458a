using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ValheimAnno
{
    /// <summary>
    /// Applies the BuildingShadows and FireSmoke settings to the plugin's building pieces: their
    /// renderers cast shadows only while BuildingShadows is on, and their smoke objects are active
    /// only while FireSmoke is on.
    /// </summary>
    public static class RenderTweaks
    {
        static readonly List<GameObject> pieces = new List<GameObject>();

        /// <summary>Takes a piece the city has built and applies the settings to it.</summary>
        public static void Add(GameObject piece)
        {
            pieces.Add(piece);
            Apply(piece);
        }

        public static void ApplyAll()
        {
            pieces.RemoveAll(p => p == null);
            foreach (var p in pieces) Apply(p);
        }

        static void Apply(GameObject piece)
        {
            foreach (var r in piece.GetComponentsInChildren<Renderer>(true))
                r.shadowCastingMode = Plugin.BuildingShadows.Value ? ShadowCastingMode.On : ShadowCastingMode.Off;
            foreach (var t in piece.GetComponentsInChildren<Transform>(true))
                if (t.name.ToLowerInvariant().Contains("smoke")) t.gameObject.SetActive(Plugin.FireSmoke.Value);
        }
    }
}
