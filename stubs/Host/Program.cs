// Stand-in for the game with the BepInEx mod loader, as far as the plugin sees them: it loads the
// plugin as the loader does, then runs the commands read from standard input, one a line:
//   frame | key NAME | click X Y | screen W H | set SECTION KEY VALUE | world NAME | quit
using System;
using System.IO;
using BepInEx;
using UnityEngine;
using UnityEngine.InputSystem;
using ValheimAnno;

public static class Game
{
    public static GameObject Manager;
    public static Plugin Plugin;

    static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : Directory.GetCurrentDirectory());
        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try { Run(line); }
            catch (Exception e) { Console.WriteLine(e); }
        }
        Quit();
    }

    /// <summary>Sets the config folder under the game folder and adds the plugin as the loader does.</summary>
    public static void Start(string folder)
    {
        Paths.ConfigPath = Path.Combine(folder, "BepInEx", "config");
        Manager = new GameObject("BepInEx_Manager");
        Plugin = Manager.AddComponent<Plugin>();
    }

    public static void Run(string line)
    {
        var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return;
        switch (a[0])
        {
            case "frame": Frame(false); break;
            case "key": Press(Keyboard.current[Enum.Parse<Key>(a[1], true)], false); break;
            case "click":
                Mouse.current.position.value = new Vector2(float.Parse(a[1]), Screen.height - float.Parse(a[2]));
                Press(Mouse.current.leftButton, true);
                break;
            case "screen": Screen.SetResolution(int.Parse(a[1]), int.Parse(a[2]), true); break;
            case "set": Set(a); break;
            case "world": AnnoWorld.Load(a[1]); break;
            default: Console.WriteLine("unknown command: " + a[0]); break;
        }
    }

    public static void Quit()
    {
        Manager.SendMessage("OnApplicationQuit");
        UnityEngine.Object.DestroyImmediate(Manager);
    }

    // The control is down during one frame, which runs.
    static void Press(ButtonControl c, bool click)
    {
        c.isPressed = c.wasPressedThisFrame = true;
        Frame(click);
        c.isPressed = c.wasPressedThisFrame = false;
    }

    /// <summary>Update on every component, then OnGUI for layout, the mouse-down if any and repaint, which is printed.</summary>
    public static void Frame(bool click)
    {
        Action onGui = () => Manager.SendMessage("OnGUI");
        Manager.SendMessage("Update");
        Gui(EventType.Layout, onGui);
        if (click) Gui(EventType.MouseDown, onGui);
        GUI.Drawn.Clear();
        Gui(EventType.Repaint, onGui);
        foreach (var d in GUI.Drawn)
            if (!string.IsNullOrEmpty(d.Text)) Console.WriteLine($"[draw] \"{d.Text}\" at {d.Rect}");
    }

    /// <summary>One OnGUI pass of the event type, with the mouse where Mouse.current has it.</summary>
    public static void Gui(EventType type, Action onGui)
    {
        GUI.matrix = Matrix4x4.identity;
        GUI.color = Color.white;
        var mouse = Mouse.current.position.ReadValue();
        Event.current = new Event { type = type, mousePosition = new Vector2(mouse.x, Screen.height - mouse.y) };
        onGui();
    }

    // The section may hold spaces, the key never does: the first split that names a bound setting wins.
    static void Set(string[] a)
    {
        for (int i = 2; i < a.Length - 1; i++)
        {
            var entry = Plugin.Config[string.Join(" ", a, 1, i - 1), a[i]];
            if (entry == null) continue;
            entry.SetSerializedValue(string.Join(" ", a, i + 1, a.Length - i - 1));
            return;
        }
        Console.WriteLine("no such setting: " + string.Join(" ", a));
    }
}
