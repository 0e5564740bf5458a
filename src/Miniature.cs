namespace ValheimAnno
{
    /// <summary>
    /// The city view's tilt-shift miniature look. Plugin.Awake copies MiniOn and MiniStrength in
    /// once; the effect itself is drawn by the game's renderer.
    /// </summary>
    public static class Miniature
    {
        public static bool Enabled;
        public static float Strength;
    }
}
