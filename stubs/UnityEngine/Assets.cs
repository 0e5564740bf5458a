// Stand-in for the Unity engine's textures, sprites and fonts: only the members the plugin calls.
// Textures keep their pixels; nothing is uploaded or rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        /// <summary>
        /// In this stub, coordinates outside the texture index the array directly, which reads
        /// another row or throws, whereas Unity clamps or repeats them according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, textureRect = rect };
    }

    public struct CharacterInfo
    {
        public int advance;
        public int glyphWidth;
    }

    public class Font : Object
    {
        /// <summary>The fonts this stand-in's OS has installed: none unless set.</summary>
        public static string[] OSFonts = new string[0];

        readonly HashSet<char> requested = new HashSet<char>();

        public Font(string name) { this.name = name; }

        public static string[] GetOSInstalledFontNames() => (string[])OSFonts.Clone();
        public static Font CreateDynamicFontFromOSFont(string name, int size) => new Font(name);
        /// <summary>
        /// This stub always takes the first name, whether or not it is installed; Unity uses the
        /// first name in the list that the OS actually has.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(string[] names, int size) => new Font(names[0]);

        public void RequestCharactersInTexture(string characters, int size) => requested.UnionWith(characters);

        /// <summary>Only characters requested into the texture have info, as in the engine.</summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            bool known = requested.Contains(ch);
            info = known ? new CharacterInfo { advance = size / 2, glyphWidth = size / 2 } : default;
            return known;
        }
    }
}
