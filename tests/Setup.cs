using System;
using System.IO;
using BepInEx;
using UnityEngine.InputSystem;
using ValheimAnno;

// The plugin, UI and the engine stand-in keep static state.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the host in a new folder and keeps what it prints.</summary>
static class Setup
{
    public static StringWriter Out;

    public static string Cfg => Path.Combine(Paths.ConfigPath, Plugin.Guid + ".cfg");
    public static string Town(string world) => Path.Combine(Paths.ConfigPath, Plugin.DataFolder, world + ".txt");

    /// <summary>A new game folder, its config file holding the given text if any.</summary>
    public static void Start(string cfg = null)
    {
        if (Game.Manager != null) UnityEngine.Object.DestroyImmediate(Game.Manager);
        var folder = Directory.CreateTempSubdirectory("cityview").FullName;
        if (cfg != null)
        {
            Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(folder, "BepInEx", "config", Plugin.Guid + ".cfg"), cfg);
        }
        Out = new StringWriter();
        Console.SetOut(Out);
        AnnoMode.On = false;
        UnityEngine.Screen.SetResolution(1920, 1080, true);
        Rot.On = false;
        Mouse.current.position.value = default;
        Game.Start(folder);
    }
}
