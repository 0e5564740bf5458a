using System.IO;
using System.Linq;

namespace ValheimAnno
{
    /// <summary>
    /// The town of the world loaded last, kept in &lt;config&gt;/ValheimCityBuilder/&lt;world&gt;.txt
    /// as one item=count a line.
    /// </summary>
    public static class AnnoWorld
    {
        static string world;

        static string FileOf(string name) => Path.Combine(BepInEx.Paths.ConfigPath, Plugin.DataFolder, name + ".txt");

        /// <summary>Reads the world's warehouse stock; a world with no file starts as an empty town.</summary>
        public static void Load(string name)
        {
            world = name;
            Economy.Stock.Clear();
            var file = FileOf(name);
            if (!File.Exists(file)) return;
            foreach (var line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0) Economy.Stock[line.Substring(0, eq)] = int.Parse(line.Substring(eq + 1));
            }
        }

        /// <summary>Writes the stock back to the loaded world's file; nothing while no world is loaded.</summary>
        public static void SaveLast()
        {
            if (world == null) return;
            var file = FileOf(world);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, Economy.Stock.Select(p => p.Key + "=" + p.Value));
        }
    }
}
