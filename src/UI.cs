/*
 * Draws the mod's immediate-mode GUI. A frame is bracketed by Begin and End, which set a uniform
 * scale matrix and the virtual size W by H, either for the screen (with width and height swapped
 * when Rot is on) or for a Rig's render texture. The rig variant saves the outer frame's scale,
 * size, portrait flag, matrix and mouse, and restores them in End(rig). The first Begin runs Init,
 * which picks a font through a fallback chain and then builds every texture and text style
 * procedurally. The drawing helpers paint only on Repaint events. Clicks go through Click, which
 * refuses input during a rig pass or when Covered finds a higher recorded rect under the mouse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ValheimAnno;

public static class UI
{
    // ==== style ==========================================================

    public static float S = 1f;
    /// <summary>
    /// Color values tint styles and textures directly; the hex strings below are for inline
    /// rich-text tags.
    /// </summary>
    public static readonly Color Cream = new Color(0.96f, 0.91f, 0.80f);
    public static readonly Color Gold  = new Color(0.98f, 0.82f, 0.48f);
    public static readonly Color Dim   = new Color(0.70f, 0.69f, 0.64f);
    public static readonly Color Red   = new Color(1f, 0.47f, 0.38f);
    public static readonly Color Green = new Color(0.62f, 0.89f, 0.47f);

    // Portrait surfaces are laid out at this width in GUI points.
    public static Vector2 MainS = Vector2.one;
    /// <summary>
    /// With 760 points across, a 1080 pixel wide portrait surface gets S = 1080 / 760 ≈ 1.42.
    /// </summary>
    public static float PortraitWidth = 760f;

    // Colours used as rich-text markup
    public const string GoldHex  = "#f5d07a";
    public const string RedHex   = "#ff7a62";
    public const string GreenHex = "#9ee377";
    public const string DimHex   = "#b3b0a3";

    /// <summary>
    /// Virtual surface size in GUI units, set by Begin to pixel size divided by S; a 2560x1440
    /// landscape screen at UiScale 1 gives S = 1440/1080 ≈ 1.333, so W = 1920 and H = 1080.
    /// </summary>
    public static float W = 1920f, H = 1080f;

    // Frame ====================================================================

    /// <summary>Begin drawing into the rig's render texture.</summary>
    public static void Begin(Rig rig)
    {
        // A null rig falls back to the screen path, and End(null) likewise only resets the matrix
        // and colour.
        if (rig == null) { Begin(); return; }
        Init();
        Pass = rig;
        // Only one level of outer state is kept, so a second Begin(rig) before End(rig) overwrites
        // it; Portrait is packed as 1 or 0 and read back with a 0.5 threshold.
        saved = new Vector4(S, W, H, Portrait ? 1f : 0f);
        savedMatrix = GUI.matrix;
        if (Event.current != null) savedMouse = Event.current.mousePosition;
        // The previously active render texture is restored by End(rig).
        passPrev = RenderTexture.active;
        RenderTexture.active = rig.RT;

        float pw = rig.W, ph = rig.H;
        // A surface counts as portrait when it is more than 1.2 times taller than wide; 1080x1920
        // qualifies because 1920 > 1296.
        Portrait = ph > pw * 1.2f;
        // Portrait surfaces scale to a fixed width, landscape ones by height and the UI scale setting.
        S = Portrait ? pw / PortraitWidth
                     : Mathf.Clamp(ph / 1080f, 0.7f, 3f) * Mathf.Clamp(Plugin.UiScale.Value, 0.5f, 2f);
        W = pw / S; H = ph / S;
        GUI.matrix = Matrix4x4.Scale(new Vector3(S, S, 1f));
        // Hover and Covered then test the rig's cursor rather than the screen mouse until End(rig)
        // puts the saved position back.
        if (Event.current != null)
            Event.current.mousePosition = rig.CursorPos / S;           // surface pixel -> surface GUI unit
    }

    /// <summary>End drawing into the rig's render texture and restore the previous state.</summary>
    public static void End(Rig rig)
    {
        if (rig == null) { End(); return; }
        GUI.matrix = savedMatrix;
        GUI.color = Color.white;
        RenderTexture.active = passPrev;
        Pass = null;
        S = saved.x; W = saved.y; H = saved.z;
        Portrait = saved.w > 0.5f;
        if (Event.current != null) Event.current.mousePosition = savedMouse;
    }

    /// <summary>
    /// Begin drawing on the screen, rotated when Rot is on.
    /// </summary>
    public static void Begin()
    {
        Init();
        Pass = null;
        // With Rot on, the screen's width and height are swapped, so a landscape screen is laid
        // out as a portrait surface and the matrix comes from Rot.GuiMatrix instead of a plain
        // scale.
        float pw = Rot.On ? Screen.height : Screen.width;
        float ph = Rot.On ? Screen.width : Screen.height;
        Portrait = ph > pw * 1.2f;
        S = Portrait ? pw / PortraitWidth
                     : Mathf.Clamp(ph / 1080f, 0.7f, 3f) * Mathf.Clamp(Plugin.UiScale.Value, 0.5f, 2f);
        W = pw / S; H = ph / S;
        GUI.matrix = Rot.On ? Rot.GuiMatrix(S) : Matrix4x4.Scale(new Vector3(S, S, 1f));
        // While the input is faked, the mouse position is taken from the input.
        if (In.Fake && Event.current != null) Event.current.mousePosition = MouseFromInput();
    }

    /// <summary>
    /// Scale factor for a screen of the given size. Same formula as Begin.
    /// </summary>
    public static float ScaleFor(float sw, float sh)
    {
        // Must stay identical to the formula in both Begin overloads. The two clamps apply
        // separately, so the product can fall below 0.7: a 1920x1080 screen with UiScale 0.4 gives
        // 1 × 0.5 = 0.5.
        return sh > sw * 1.2f ? sw / PortraitWidth
                               : Mathf.Clamp(sh / 1080f, 0.7f, 3f) * Mathf.Clamp(Plugin.UiScale.Value, 0.5f, 2f);
    }

    /// <summary>
    /// Click on a rect; ignored while drawing into a rig or when something above covers the mouse.
    /// </summary>
    public static bool Click(Rect r)
    {
        // During a rig pass every click is refused here, so surface widgets drawn into a texture
        // never trigger actions through this path.
        if (Pass != null || Covered()) return false;
        // In.GuiClick is tried first; otherwise an invisible, styleless GUI.Button detects a real
        // mouse click on the rect.
        if (In.GuiClick(r)) return true;
        return GUI.Button(r, GUIContent.none, GUIStyle.none);
    }

    /// <summary>
    /// True when a rect recorded above the current layer and order contains the mouse.
    /// </summary>
    public static bool Covered()
    {
        // Uses the mouse from MouseFromInput rather than Event.current, so the test does not
        // depend on the event's position.
        if (Pass != null || Event.current == null) return false;
        var p = MouseFromInput();
        // A rect covers the mouse if its layer is higher, or the layer is equal and its order is
        // at least the current Order. For a widget at Layer 2, Order 3, a rect recorded at layer 2
        // order 3 covers it, one at layer 2 order 2 does not, and any rect at layer 3 does. The
        // three lists are indexed together.
        for (int i = 0; i < AboveR.Count; i++)
            if (AboveR[i].Contains(p) && (AboveL[i] > Layer || (AboveL[i] == Layer && AboveO[i] >= Order)))
                return true;
        return false;
    }

    /// <summary>End the frame: reset the matrix and colour.</summary>
    public static void End()
    {
        // Unlike End(rig), nothing is restored; the matrix is simply reset to identity.
        GUI.matrix = Matrix4x4.identity;
        GUI.color = Color.white;
    }

    /// <summary>
    /// Mouse position in surface GUI units, from the real input.
    /// </summary>
    public static Vector2 MouseFromInput()
    {
        if (Pass != null) return Pass.CursorPos / S;
        if (Rot.On)
        {
            return Rot.ToPortrait(In.MousePos) / S;
        }
        // The y axis is flipped against Screen.height because IMGUI measures y downward from the
        // top.
        return new Vector2(In.MousePos.x / S, (Screen.height - In.MousePos.y) / S);
    }

    /// <summary>
    /// The drawing helpers check this so textures are painted once per frame and not again for
    /// layout or input events.
    /// </summary>
    public static bool Repaint => Event.current.type == EventType.Repaint;
    /// <summary>
    /// Hover reads the event's mouse position, which Begin may have replaced with the rig cursor or
    /// faked input.
    /// </summary>
    public static bool Hover(Rect r) => r.Contains(Event.current.mousePosition) && !Covered();

    // ==== layering =======================================================

    /// <summary>
    /// Mouse layer of the window being drawn; higher layers cover lower ones.
    /// </summary>
    public static int Layer = 99;
    /// <summary>
    /// Tie-breaker within a layer for Covered; a recorded rect with an equal or higher order covers
    /// the current widget.
    /// </summary>
    public static int Order;

    /// <summary>
    /// Rects drawn above, with their layer and order, checked by Covered.
    /// </summary>
    public static readonly List<Rect> AboveR = new List<Rect>();
    /// <summary>
    /// Parallel to AboveR; entry i of each list describes the same rect.
    /// </summary>
    public static readonly List<int>  AboveL = new List<int>();
    public static readonly List<int>  AboveO = new List<int>();

    /// <summary>
    /// The style is cached per texture and border on first use, so one texture may be drawn with
    /// several borders.
    /// </summary>
    private static readonly Dictionary<(Texture2D, int), GUIStyle> nine = new Dictionary<(Texture2D, int), GUIStyle>();

    /// <summary>
    /// TinyWrap is built from Tiny, so it must be read only after Init has run, that is after the
    /// first Begin.
    /// </summary>
    public static GUIStyle TinyWrap
    {
        get { return tinyWrap ?? (tinyWrap = new GUIStyle(Tiny) { wordWrap = true, alignment = TextAnchor.UpperLeft }); }
    }

    // ==== primitives =====================================================

    public static Texture2D Panel, Plate, Slot, SlotHi, SlotOn, Round, RoundHi, RoundOn;
    public static Texture2D Track, Fill, FillRed, FillGreen, Line, Diamond, Cross, Check, Arrow, Dot, Shadow, Badge;
    public static Texture2D White, Ring, Copy;
    public static GUIStyle Txt, TxtC, TxtR, Small, SmallC, SmallR, Head, HeadC, Title, Num, NumC, Tiny, TinyC, Field;
    private static GUIStyle tinyWrap;
    public static Font Serif;

    /// <summary>
    /// Set once by Init.
    /// </summary>
    private static bool ready;

    /// <summary>
    /// The rig currently drawn into, or null while drawing to the screen.
    /// </summary>
    public static Rig Pass;
    private static RenderTexture passPrev;
    private static Vector4 saved;
    private static Matrix4x4 savedMatrix;
    private static Vector2 savedMouse;
    public static bool Portrait;

    private static void Init()
    {
        if (ready) return;
        // The flag is set before any work, so the body runs at most once even if a later step
        // throws.
        ready = true;
        // The font must be found first, because St copies Serif into every text style it creates.
        FindFont();

        // Valheim box language: dark interior, gold hairline, inner shadow rule.
        var navy = new Color(0.15f, 0.21f, 0.29f);
        var navLo = new Color(0.07f, 0.10f, 0.15f);
        Color goldLo = new Color(0.50f, 0.36f, 0.15f), goldHi = new Color(0.98f, 0.85f, 0.52f);

        // Framed takes the size, corner radius, rim width, interior top and bottom colours, rim
        // colours and interior alpha; Panel is 64 px with radius 8 and is 9-sliced with a 16 px
        // border.
        Panel   = Framed(64, 8, 2.4f, navy, navLo, goldLo, goldHi, 0.95f);
        Plate   = Framed(32, 4, 1.3f, new Color(0.12f, 0.17f, 0.24f), new Color(0.06f, 0.09f, 0.13f), goldLo, goldHi, 0.93f);
        Slot    = Framed(48, 5, 1.4f, new Color(0.10f, 0.14f, 0.20f), new Color(0.04f, 0.06f, 0.09f), goldLo * 0.85f, goldHi * 0.8f, 0.96f);
        SlotHi  = Framed(48, 5, 1.8f, new Color(0.20f, 0.27f, 0.36f), new Color(0.09f, 0.13f, 0.19f), goldLo, goldHi, 0.98f);
        SlotOn  = Framed(48, 5, 2.4f, new Color(0.42f, 0.32f, 0.13f), new Color(0.17f, 0.12f, 0.05f), goldHi * 0.9f, Color.white, 0.98f);
        // A radius of 64 in a 128 px texture is clamped to 63.5 inside Framed, giving a full
        // circle; these round textures are drawn whole, not 9-sliced.
        Round   = Framed(128, 64, 4.5f, navy, navLo, goldLo, goldHi, 0.97f);
        RoundHi = Framed(128, 64, 5f, new Color(0.24f, 0.32f, 0.42f), new Color(0.10f, 0.15f, 0.22f), goldLo * 1.2f, Color.white, 0.98f);
        RoundOn = Framed(128, 64, 6f, new Color(0.48f, 0.36f, 0.14f), new Color(0.20f, 0.14f, 0.05f), goldHi, Color.white, 1f);

        Track     = Framed(16, 4, 1.0f, new Color(0.03f, 0.04f, 0.06f), new Color(0.06f, 0.08f, 0.11f), goldLo * 0.7f, goldLo, 0.95f);
        Fill      = Gradient(16, 3, new Color(1f, 0.88f, 0.55f), new Color(0.78f, 0.55f, 0.20f));
        FillRed   = Gradient(16, 3, new Color(1f, 0.55f, 0.45f), new Color(0.70f, 0.20f, 0.14f));
        FillGreen = Gradient(16, 3, new Color(0.72f, 0.95f, 0.55f), new Color(0.30f, 0.62f, 0.22f));
        // Radius 32 in a 64 px texture yields a circle, used as a red badge.
        Badge     = Framed(64, 32, 3, new Color(0.95f, 0.38f, 0.28f), new Color(0.55f, 0.10f, 0.07f), goldLo, goldHi, 1f);

        // Alpha peaks on the circle of radius 29 and falls to zero 2.2 px to either side, giving
        // an anti-aliased ring about 4 px thick.
        Ring    = Make(64, 64, (x, y) =>
        {
            float r = Mathf.Sqrt((x - 32f) * (x - 32f) + (y - 32f) * (y - 32f));
            float d = Mathf.Abs(r - 29f);
            return new Color(1f, 1f, 1f, Mathf.Clamp01(2.2f - d));
        });
        White   = Make(4, 4, (x, y) => Color.white);
        // Alpha falls from 1 at the centre column to 0 at both ends with exponent 2.5. Of the four
        // sampled rows (y 0.5 to 3.5), the outer two are drawn at 35% alpha.
        Line    = Make(256, 4, (x, y) => { float t = 1f - Mathf.Pow(Mathf.Abs(x - 128f) / 128f, 2.5f);
                        float cd = (y < 1f || y > 3f) ? 0.35f : 1f; return new Color(goldHi.r, goldHi.g * 0.95f, goldHi.b * 0.85f, t * cd); });
        // Uses the L1 distance from the centre: beyond 10 it is clear, from 8 to 10 a dark
        // outline, and inside a gold gradient by height; alpha is 0.5 at a = 10 and fully opaque
        // by 9.5.
        Diamond = Make(24, 24, (x, y) =>
        {
            float a = Mathf.Abs(x - 12f) + Mathf.Abs(y - 12f);
            if (a > 10f) return Color.clear;
            Color c = a > 8f ? new Color(0.08f, 0.05f, 0.02f) : Color.Lerp(goldLo, goldHi, y / 24f);
            c.a = Mathf.Clamp01(10.5f - a);
            return c;
        });
        // A white disc of radius about 13.5 with a 1 px soft edge, tinted by callers through Tex.
        Dot     = Make(32, 32, (x, y) => { float d = Mathf.Sqrt((x - 16f) * (x - 16f) + (y - 16f) * (y - 16f)); return new Color(1f, 1f, 1f, Mathf.Clamp01(13.5f - d)); });

        // Each segment is {x1, y1, x2, y2} in pixel-centre coordinates of a 32 px texture; Cross
        // is its two diagonals.
        Cross   = Glyph(32, 3.2f, new[] { new[] { 8f, 8f, 24f, 24f }, new[] { 8f, 24f, 24f, 8f } });
        Check   = Glyph(32, 3.4f, new[] { new[] { 6f, 16f, 13f, 9f }, new[] { 13f, 9f, 26f, 24f } });
        Arrow   = Glyph(32, 3.4f, new[] { new[] { 11f, 6f, 22f, 16f }, new[] { 22f, 16f, 11f, 26f } });
        // The first four segments close a square, and the next four draw a partial square offset
        // behind it.
        Copy    = Glyph(32, 2.2f, new[] { new[] { 5f, 5f, 19f, 5f }, new[] { 19f, 5f, 19f, 19f }, new[] { 19f, 19f, 5f, 19f }, new[] { 5f, 19f, 5f, 5f },
                                          new[] { 12f, 23f, 12f, 27f }, new[] { 12f, 27f, 27f, 27f }, new[] { 27f, 27f, 27f, 12f }, new[] { 27f, 12f, 23f, 12f } });

        // The box has half-size 14 and corner radius 6. Alpha is 0.55 at the centre (d = −14),
        // about 0.12 on the box edge (d = 0), and zero from 4 px outside (d = 4).
        Shadow  = Make(64, 64, (x, y) =>
        {
            float d = SdBox(x - 32f, y - 32f, 14f, 14f, 6f);
            return new Color(0, 0, 0, Mathf.Clamp01(1f - (d + 14f) / 18f) * 0.55f);
        });

        Txt    = St(16, Cream, TextAnchor.MiddleLeft);
        TxtC   = St(16, Cream, TextAnchor.MiddleCenter);
        TxtR   = St(16, Cream, TextAnchor.MiddleRight);
        Small  = St(14, Cream, TextAnchor.MiddleLeft);
        SmallC = St(14, Cream, TextAnchor.MiddleCenter);
        SmallR = St(14, Cream, TextAnchor.MiddleRight);
        Tiny   = St(12, Dim, TextAnchor.MiddleLeft);
        TinyC  = St(12, Dim, TextAnchor.MiddleCenter);
        Head   = St(19, Gold, TextAnchor.MiddleLeft); Head.fontStyle = FontStyle.Bold;
        HeadC  = St(19, Gold, TextAnchor.MiddleCenter); HeadC.fontStyle = FontStyle.Bold;
        Title  = St(25, Gold, TextAnchor.MiddleCenter); Title.fontStyle = FontStyle.Bold;
        Num    = St(17, Cream, TextAnchor.MiddleLeft); Num.fontStyle = FontStyle.Bold;
        // Lower-right alignment places item counts in the corner of a goods slot.
        NumC   = St(13, Cream, TextAnchor.LowerRight); NumC.fontStyle = FontStyle.Bold;
        // A text field that reuses the slot textures with an 8 px 9-slice border and swaps to
        // SlotHi on focus or hover.
        Field  = new GUIStyle(GUI.skin.textField) { fontSize = 15, font = Serif,
            normal  = { background = Slot, textColor = Cream },
            focused = { background = SlotHi, textColor = Color.white },
            hover   = { background = SlotHi, textColor = Cream },
            border  = new RectOffset(8, 8, 8, 8), padding = new RectOffset(10, 10, 6, 6) };
    }

    /// <summary>Under Wine, GetOSInstalledFontNames reports the Linux host's fonts, not Windows'.</summary>
    private static bool UnderWine()
    {
        try
        {
            // Only a Windows player can be running under Wine; either a Proton compat path or
            // WINEPREFIX being set counts as Wine, and any exception yields false.
            if (Application.platform != RuntimePlatform.WindowsPlayer) return false;
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("STEAM_COMPAT_DATA_PATH"))) return true;
            return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WINEPREFIX"));
        }
        catch (Exception ex) { Plugin.Quiet(ex, "UIKit.UnderWine"); return false; }
    }

    /// <summary>
    /// A font created from the OS may not render anything; probe that the letter A
    /// actually gets a glyph.
    /// </summary>
    private static bool HasGlyphs(Font f)
    {
        if (f == null) return false;
        try
        {
            // Glyphs for size 16 are requested first so that GetCharacterInfo can report them; a
            // font that yields no width or advance for A is rejected.
            f.RequestCharactersInTexture("Ag", 16);
            CharacterInfo info;
            return f.GetCharacterInfo('A', out info, 16) && info.advance > 0 && info.glyphWidth > 0;
        }
        catch (Exception ex) { Plugin.Quiet(ex, "UIKit.HasGlyphs"); return false; }
    }

    /// <summary>
    /// Tries each source in turn until Serif is set: preferred Windows serifs (skipped under Wine),
    /// then the game's Averia fonts, then common Linux serifs, then Unity's built-in fonts. If all
    /// fail, Serif stays null and the styles keep the skin's default font.
    /// </summary>
    private static void FindFont()
    {
        // Under Wine the host's font list cannot say what Windows has installed.
        if (UnderWine()) Plugin.Log("[UI] Proton/Wine erkannt, nehme Valheims eigene Schrift");
        else
        {
            try
            {
                // Matched case-insensitively; a null name list becomes empty.
                var installed = new HashSet<string>(Font.GetOSInstalledFontNames() ?? new string[0],
                    StringComparer.OrdinalIgnoreCase);
                // Takes the first installed name in this preference order; a created font without
                // glyphs is discarded.
                var pick = new[] { "Palatino Linotype", "Palatino", "Book Antiqua", "Georgia", "Times New Roman" }
                    .FirstOrDefault(installed.Contains);
                if (pick != null) Serif = Font.CreateDynamicFontFromOSFont(pick, 16);
                if (Serif != null && !HasGlyphs(Serif))
                {
                    Plugin.Log("[UI] Schrift " + pick + " hat keine Zeichen, nehme Ersatz");
                    Serif = null;
                }
            }
            catch (Exception ex) { Plugin.Quiet(ex, "UIKit.cs:192"); Serif = null; }
        }

        // Otherwise use one of the game's own Averia fonts.
        if (Serif == null)
        {
            // FindObjectsOfTypeAll also returns loaded assets that are not in a scene, and the
            // fonts are filtered by a lowercase name containing "averia".
            var averia = Resources.FindObjectsOfTypeAll<Font>()
                .Where(f => f != null && f.name.ToLowerInvariant().Contains("averia")).ToList();
            Plugin.Log("[UI] Valheim-Schriften: " + string.Join(", ", averia.Select(f => f.name).Distinct().ToArray()));
            Func<Font, string, bool> has = (f, w) => f.name.ToLowerInvariant().Contains(w);
            // Prefer a regular serif face over the bold, light or italic ones.
            Serif = averia.FirstOrDefault(f => has(f, "serif") && has(f, "regular"))
                 ?? averia.FirstOrDefault(f => has(f, "serif") && !has(f, "italic") && !has(f, "bold") && !has(f, "light"))
                 ?? averia.FirstOrDefault(f => has(f, "serif") && !has(f, "italic"))
                 ?? averia.FirstOrDefault(f => !has(f, "italic"))
                 ?? averia.FirstOrDefault();
        }

        // Then a common system serif.
        if (Serif == null)
        {
            try
            {
                var installed = Font.GetOSInstalledFontNames() ?? new string[0];
                // Unlike the first step, these names are matched case-sensitively. All matches are
                // passed together, and Unity treats the array as a fallback list.
                var pick = new[] { "DejaVu Serif", "Liberation Serif", "Noto Serif", "DejaVu Sans" }
                    .Where(n => installed.Contains(n)).ToArray();
                if (pick.Length > 0) Serif = Font.CreateDynamicFontFromOSFont(pick, 16);
                if (Serif != null && !HasGlyphs(Serif)) Serif = null;
            }
            catch (Exception ex) { Plugin.Quiet(ex, "UIKit.cs:208"); Serif = null; }
        }
        if (Serif == null)
        {
            // Each built-in name is tried in its own try block, so if the first is missing the
            // second is still attempted.
            try { Serif = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); } catch (Exception ex) { Plugin.Quiet(ex, "UIKit.cs:210"); }
        }
        if (Serif == null)
        {
            try { Serif = Resources.GetBuiltinResource<Font>("Arial.ttf"); } catch (Exception ex) { Plugin.Quiet(ex, "UIKit.cs:211"); }
        }
        Plugin.Log("[UI] Font: " + (Serif != null ? Serif.name : "default"));
    }

    /// <summary>
    /// Every text style has rich text on, no wrapping, overflow clipping (text can spill past its
    /// rect) and zero padding and margin, so the rect is exactly the text box.
    /// </summary>
    private static GUIStyle St(int size, Color c, TextAnchor a)
    {
        var s = new GUIStyle(GUI.skin.label) { fontSize = size, alignment = a, richText = true, wordWrap = false,
            clipping = TextClipping.Overflow, padding = new RectOffset(0, 0, 0, 0), margin = new RectOffset(0, 0, 0, 0) };
        if (Serif != null) s.font = Serif;
        s.normal.textColor = c;
        return s;
    }

    /// <summary>
    /// Samples f at pixel centres (x + 0.5, y + 0.5), row by row from y = 0. Clamp wrapping stops
    /// bilinear filtering from bleeding opposite edges together, and HideAndDontSave keeps the
    /// texture out of the hierarchy and from being unloaded on scene changes.
    /// </summary>
    private static Texture2D Make(int w, int h, Func<float, float, Color> f)
    {
        var t = new Texture2D(w, h, TextureFormat.RGBA32, false);
        t.wrapMode = TextureWrapMode.Clamp;
        t.filterMode = FilterMode.Bilinear;
        t.hideFlags = HideFlags.HideAndDontSave;
        var px = new Color[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                px[y * w + x] = f(x + 0.5f, y + 0.5f);
        t.SetPixels(px);
        t.Apply();
        return t;
    }

    /// <summary>
    /// Signed distance from a point to a rounded box with half-extents hx, hy and corner radius r,
    /// negative inside. At the centre of Panel (hx = 31.5, r = 8): dx = −23.5, giving 0 − 23.5 − 8
    /// = −31.5.
    /// </summary>
    private static float SdBox(float px, float py, float hx, float hy, float r)
    {
        float dx = Mathf.Abs(px) - hx + r, dy = Mathf.Abs(py) - hy + r;
        float ox = Mathf.Max(dx, 0f), oy = Mathf.Max(dy, 0f);
        return Mathf.Sqrt(ox * ox + oy * oy) + Mathf.Min(Mathf.Max(dx, dy), 0f) - r;
    }

    /// <summary>
    /// Distance from the point to the segment from a to b; the projection t is clamped to [0, 1] so
    /// the nearest point stays on the segment.
    /// </summary>
    private static float Seg(float px, float py, float ax, float ay, float bx, float by)
    {
        float dx = px - ax, dy = py - ay, ex = bx - ax, ey = by - ay;
        float t = Mathf.Clamp01((dx * ex + dy * ey) / (ex * ex + ey * ey));
        float rx = dx - ex * t, ry = dy - ey * t;
        return Mathf.Sqrt(rx * rx + ry * ry);
    }

    /// <summary>Dark interior, gold hairline, inner shadow rule; the classic Valheim box.</summary>
    private static Texture2D Framed(int size, float radius, float rim, Color top, Color bot,
                                    Color rimLo, Color rimHi, float alpha)
    {
        // Pixels are banded by inset, the depth inside the edge. Up to 1.1 is a dark line, then a
        // gold rim of the given width, then a 1.1 wide dark shadow, then the interior gradient,
        // whose first 5 units are darkened.
        float half = size / 2f;
        return Make(size, size, (x, y) =>
        {
            // The radius is capped at half − 0.5, which turns an oversized radius into a circle.
            float d = SdBox(x - half, y - half, half - 0.5f, half - 0.5f, Mathf.Min(radius, half - 0.5f));
            // Edge coverage for anti-aliasing, 1 from half a pixel inside to 0 at half a pixel
            // outside.
            float a = Mathf.Clamp01(0.5f - d);
            if (a <= 0f) return Color.clear;
            float inset = -d;
            float g = y / size;
            Color c;
            if (inset < 1.1f) c = new Color(0.07f, 0.05f, 0.02f, 1f);             // dark inner rim line
            else if (inset < 1.1f + rim) { float t = (inset - 1.1f) / rim;        // gold rim
                // The rim blend mixes height (75%) with a peak in the middle of the rim (25%): at
                // the top (g = 1) in mid-rim (t = 0.5) the factor is 1, giving pure rimHi.
                c = Color.Lerp(rimLo, rimHi, g * 0.75f + 0.25f * (1f - Mathf.Abs(t * 2f - 1f))); c.a = 1f; }
            else if (inset < 2.2f + rim) c = new Color(0.05f, 0.04f, 0.03f, 1f);  // inner shadow under the rim
            else { c = Color.Lerp(bot, top, g); float sh = inset - (2.2f + rim);
                // Brightness ramps from 70% at the rim to full 5 units inward; only the interior
                // takes the alpha argument, while the rim bands stay opaque before edge coverage.
                if (sh < 5f) c = Color.Lerp(c * 0.7f, c, sh / 5f); c.a = alpha; }
            c.a *= a;
            return c;
        });
    }

    /// <summary>
    /// A plain rounded gradient without rim bands, used for bar fills; alpha comes only from edge
    /// coverage.
    /// </summary>
    private static Texture2D Gradient(int size, float radius, Color top, Color bot)
    {
        float half = size / 2f;
        return Make(size, size, (x, y) =>
        {
            float d = SdBox(x - half, y - half, half - 0.5f, half - 0.5f, radius);
            var c = Color.Lerp(bot, top, y / size);
            c.a = Mathf.Clamp01(0.5f - d);
            return c;
        });
    }

    private static Texture2D Glyph(int size, float thick, float[][] segs)
    {
        return Make(size, size, (x, y) =>
        {
            float d = float.MaxValue;
            foreach (var s in segs) d = Mathf.Min(d, Seg(x, y, s[0], s[1], s[2], s[3]));
            // Alpha is 1 within thick − 0.5 of the nearest segment and reaches 0 at thick + 0.5;
            // for Cross (3.2) that is full within 2.7 px and clear beyond 3.7 px.
            return new Color(1f, 1f, 1f, Mathf.Clamp01(thick - d + 0.5f));
        });
    }

    // ---- 9-slice & drawing helpers ----

    /// <summary>
    /// Draw a texture as a 9-slice box with the given border, during repaint only.
    /// </summary>
    public static void Nine(Rect r, Texture2D t, int border)
    {
        if (!Repaint || t == null) return;
        // Styles are cached per texture and border pair, so repeated draws reuse one style.
        if (!nine.TryGetValue((t, border), out var st)) nine[(t, border)] = st = new GUIStyle
        {
            normal = { background = t }, border = new RectOffset(border, border, border, border),
        };
        st.Draw(r, GUIContent.none, false, false, false, false);
    }

    public static void Frame(Rect r)
    {
        // The shadow extends 12 units to each side, 8 above and 14 below, so it falls slightly
        // downward.
        Nine(new Rect(r.x - 12, r.y - 8, r.width + 24, r.height + 22), Shadow, 24);
        Nine(r, Panel, 16);
        Ornaments(r);
    }

    public static void PlateBox(Rect r) => Nine(r, Plate, 9);

    /// <summary>Corner diamonds like the game's pieces panel.</summary>
    public static void Ornaments(Rect r)
    {
        if (!Repaint) return;
        float s = 14f;
        // Each 14 unit diamond is centred 3 units inside its corner.
        GUI.DrawTexture(new Rect(r.x - s / 2 + 3, r.y - s / 2 + 3, s, s), Diamond);
        GUI.DrawTexture(new Rect(r.xMax - s / 2 - 3, r.y - s / 2 + 3, s, s), Diamond);
        GUI.DrawTexture(new Rect(r.x - s / 2 + 3, r.yMax - s / 2 - 3, s, s), Diamond);
        GUI.DrawTexture(new Rect(r.xMax - s / 2 - 3, r.yMax - s / 2 - 3, s, s), Diamond);
    }

    public static void Divider(float x, float y, float w)
    {
        if (!Repaint) return;
        // A 3 unit gold line centred on y, with a 12 unit diamond at its midpoint.
        GUI.DrawTexture(new Rect(x, y - 1.5f, w, 3), Line);
        GUI.DrawTexture(new Rect(x + w / 2 - 6, y - 6, 12, 12), Diamond);
    }

    public static void Tex(Rect r, Texture t, Color c)
    {
        if (!Repaint || t == null) return;
        // GUI.color tints the texture and is put back afterwards so later draws are unaffected.
        var o = GUI.color; GUI.color = c; GUI.DrawTexture(r, t); GUI.color = o;
    }

    public static void Icon(Rect r, Sprite s, float alpha = 1f)
    {
        if (!Repaint || s == null) return;
        var o = GUI.color; GUI.color = new Color(1, 1, 1, alpha);
        Icons.Draw(r, s); GUI.color = o;
    }

    public static void Text(Rect r, string s, GUIStyle st) => GUI.Label(r, s, st);

    /// <summary>
    /// Temporarily changes the shared style's colour and restores it before the real label. Only
    /// colour tags are stripped from the shadow copy, so it stays black while other tags still
    /// apply.
    /// </summary>
    public static void TextShadow(Rect r, string s, GUIStyle st)
    {
        var c = st.normal.textColor;
        st.normal.textColor = new Color(0, 0, 0, 0.75f);
        // Shadow drawn without colour tags, offset by 1.5 GUI units
        string plain = Regex.Replace(s, "<color=[^>]*>|</color>", "");
        GUI.Label(new Rect(r.x + 1.5f, r.y + 1.5f, r.width, r.height), plain, st);
        st.normal.textColor = c;
        GUI.Label(r, s, st);
    }

    public static void Bar(Rect r, float f, Texture2D fill = null)
    {
        Nine(r, Track, 5);
        f = Mathf.Clamp01(f);
        // The fill is inset 2 units and at least 6 wide, and nothing is drawn at 1% or less. With
        // width 104, f = 0.5 gives 50 units and f = 0.02 gives 2, widened to 6.
        if (f > 0.01f) Nine(new Rect(r.x + 2, r.y + 2, Mathf.Max(6, (r.width - 4) * f), r.height - 4), fill ?? Fill, 4);
    }

    public static bool Button(Rect r, string label, bool danger = false, bool enabled = true)
    {
        // A disabled button never shows hover or accepts clicks; the label colour checks disabled
        // first, then danger, then hover.
        bool hover = enabled && Hover(r);
        Nine(r, hover ? SlotHi : Slot, 9);
        var st = SmallC; var col = st.normal.textColor;
        st.normal.textColor = !enabled ? Dim * 0.8f : (danger ? Red : (hover ? Color.white : Cream));
        GUI.Label(r, label, st);
        st.normal.textColor = col;
        // The short circuit keeps Click from running at all for a disabled button.
        return enabled && Click(r);
    }

    public static bool Checkbox(Rect r, bool on, string label)
    {
        bool hover = Hover(r);
        // A 20 unit box is centred vertically in the row, but the whole row rect is clickable.
        var box = new Rect(r.x, r.y + (r.height - 20) / 2, 20, 20);
        Nine(box, hover ? SlotHi : Slot, 6);
        if (on) Tex(new Rect(box.x + 3, box.y + 3, 14, 14), Check, Green);
        Text(new Rect(r.x + 28, r.y + (r.height - 24) / 2, r.width - 28, 24), label, Small);
        // Returns the toggled value on a click and the unchanged value otherwise; the caller must
        // store it.
        return Click(r) ? !on : on;
    }

    /// <summary>Round production icon button: the game's build-category circles.</summary>
    public static bool RoundButton(Rect r, Sprite icon, bool on, Texture2D glyph = null, Color? glyphColor = null)
    {
        bool hover = Hover(r);
        Nine(new Rect(r.x - 4, r.y - 2, r.width + 8, r.height + 10), Shadow, 24);
        // Drawn whole rather than 9-sliced because the textures are circles; the on state takes
        // precedence over hover.
        if (Repaint) GUI.DrawTexture(r, on ? RoundOn : (hover ? RoundHi : Round));
        // Padding of 22% per side leaves the icon 56% of the button's size.
        float pad = r.width * 0.22f;
        var ir = new Rect(r.x + pad, r.y + pad, r.width - pad * 2, r.height - pad * 2);
        if (icon != null) Icon(ir, icon);
        if (glyph != null) Tex(ir, glyph, glyphColor ?? Cream);
        return Click(r);
    }

    /// <summary>Small X button next to window titles.</summary>
    public static bool CloseButton(Rect r)
    {
        bool hover = Hover(r);
        if (Repaint) GUI.DrawTexture(r, hover ? RoundHi : Round);
        Tex(new Rect(r.x + r.width * 0.25f, r.y + r.height * 0.25f, r.width * 0.5f, r.height * 0.5f),
            Cross, hover ? Color.white : Cream);
        return Click(r);
    }

    /// <summary>Goods slot with icon, count and supply badge (a green check = enough, red cross = not).</summary>
    public static void GoodSlot(Rect r, Sprite icon, string count, int state = 0, bool hi = false)
    {
        Nine(r, hi ? SlotHi : Slot, 9);
        float pad = r.width * 0.14f;
        Icon(new Rect(r.x + pad, r.y + pad, r.width - pad * 2, r.height - pad * 2), icon);
        if (!string.IsNullOrEmpty(count))
        {
            // The count is drawn twice, first in black one unit down and right as a shadow, then
            // in the style's own colour.
            var t = new Rect(r.x, r.y, r.width - 4, r.height - 2);
            var col = NumC.normal.textColor;
            NumC.normal.textColor = Color.black;
            GUI.Label(new Rect(t.x + 1, t.y + 1, t.width, t.height), count, NumC);
            NumC.normal.textColor = col;
            GUI.Label(t, count, NumC);
        }
        // A positive state shows a green check, a negative one a red cross, and zero shows no
        // badge.
        if (state != 0)
        {
            // The badge overhangs the slot's top-right corner by 5 units on each side.
            var b = new Rect(r.xMax - 15, r.y - 5, 20, 20);
            Tex(b, Dot, new Color(0.05f, 0.05f, 0.05f, 0.9f));
            Tex(new Rect(b.x + 3, b.y + 3, 14, 14), state > 0 ? Check : Cross, state > 0 ? Green : Red);
        }
    }

    /// <summary>Cost row; returns the x position after the row.</summary>
    public static float CostRow(float x, float y, Dictionary<string, int> cost, float iconSize = 20, GUIStyle st = null)
    {
        st = st ?? Small;
        foreach (var p in cost)
        {
            // Under FreeBuild every cost counts as affordable, whatever the stock.
            bool ok = DevTools.FreeBuild || Economy.Count(p.Key) >= p.Value;
            Icon(new Rect(x, y, iconSize, iconSize), Icons.Item(p.Key));
            x += iconSize + 3;
            string t = "<color=" + (ok ? "#efe6cf" : RedHex) + ">" + p.Value + "</color>";
            // Width is measured on the bare number so the colour tags do not inflate it.
            float w = st.CalcSize(new GUIContent(p.Value.ToString())).x + 2;
            GUI.Label(new Rect(x, y, w + 4, iconSize), t, st);
            // With iconSize 20 and a number 12 units wide, w = 14 and x advances 23 + 24 = 47 per
            // entry.
            x += w + 10;
        }
        return x;
    }

    /// <summary>Number with thousands separators.</summary>
    public static string Fmt(int n) => n.ToString("N0", CultureInfo.InvariantCulture);
}
