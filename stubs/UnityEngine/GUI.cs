// Stand-in for the Unity engine's immediate-mode GUI: only the members the plugin calls. It
// renders nothing: what a repaint draws, each label and texture with its rect in screen pixels,
// is kept in GUI.Drawn for the host to print and for tests to read.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, Repaint = 7, Layout = 8, Used = 12 }

    public class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        /// <summary>In GUI units of the current GUI.matrix.</summary>
        public Vector2 mousePosition { get; set; }
        public void Use() => type = EventType.Used;
    }

    public enum TextAnchor { UpperLeft = 0, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerRight = 8 }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
        internal GUIStyleState Copy() => (GUIStyleState)MemberwiseClone();
    }

    public class GUIStyle
    {
        public static readonly GUIStyle none = new GUIStyle();

        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), focused = new GUIStyleState();
        public RectOffset border = new RectOffset(), padding = new RectOffset(), margin = new RectOffset();
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public TextClipping clipping;
        public bool richText, wordWrap;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy(); hover = other.hover.Copy(); focused = other.focused.Copy();
            border = other.border; padding = other.padding; margin = other.margin; font = other.font;
            fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            clipping = other.clipping; richText = other.richText; wordWrap = other.wordWrap;
        }

        /// <summary>Draws the normal background, stretched over the rect by its border.</summary>
        public void Draw(Rect r, GUIContent content, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) =>
            GUI.Record(r, normal.background, content.text, GUI.color, this);

        /// <summary>About half the font size a character, and one line high.</summary>
        public Vector2 CalcSize(GUIContent content)
        {
            int size = fontSize > 0 ? fontSize : 13;
            return new Vector2(content.text.Length * size * 0.5f + padding.left + padding.right, size * 1.25f + padding.top + padding.bottom);
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle { normal = { textColor = Color.white } };
        public GUIStyle textField = new GUIStyle { normal = { textColor = Color.white } };
    }

    /// <summary>One label or texture drawn in a repaint. Rect is in screen pixels.</summary>
    public class Drawn
    {
        public Rect Rect;
        public Texture Texture;
        public string Text;
        public Color Color;
        public GUIStyle Style;
        public Rect TexCoords;
    }

    public static class GUI
    {
        static Matrix4x4 m = Matrix4x4.identity;

        public static readonly List<Drawn> Drawn = new List<Drawn>();
        public static GUISkin skin { get; } = new GUISkin();
        public static Color color { get; set; } = Color.white;

        /// <summary>Setting it maps the event's mouse position into the new GUI units.</summary>
        public static Matrix4x4 matrix
        {
            get => m;
            set
            {
                if (Event.current != null) Event.current.mousePosition = value.inverse.MultiplyPoint(m.MultiplyPoint(Event.current.mousePosition));
                m = value;
            }
        }

        public static void Label(Rect r, string text, GUIStyle style) => Record(r, null, text, style.normal.textColor * color, style);
        public static void DrawTexture(Rect r, Texture t) => Record(r, t, null, color, null);
        public static void DrawTextureWithTexCoords(Rect r, Texture t, Rect texCoords) => Record(r, t, null, color, null, texCoords);

        /// <summary>True for a mouse-down inside the rect, which it uses up.</summary>
        public static bool Button(Rect r, GUIContent content, GUIStyle style)
        {
            var e = Event.current;
            if (e == null || e.type != EventType.MouseDown || !r.Contains(e.mousePosition)) return false;
            e.Use();
            return true;
        }

        internal static void Record(Rect r, Texture t, string text, Color c, GUIStyle style, Rect texCoords = default)
        {
            if (Event.current?.type != EventType.Repaint) return;
            Vector2 a = m.MultiplyPoint(new Vector2(r.x, r.y)), b = m.MultiplyPoint(new Vector2(r.xMax, r.yMax));
            var screen = Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
            Drawn.Add(new Drawn { Rect = screen, Texture = t, Text = text, Color = c, Style = style, TexCoords = texCoords });
        }
    }
}
