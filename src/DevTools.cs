namespace ValheimAnno
{
    /// <summary>The dev-tools component that the plugin adds.</summary>
    public class DevTools : UnityEngine.MonoBehaviour
    {
        /// <summary>Free-build mode: every cost shows as affordable.</summary>
        public static bool FreeBuild;
    }
}
