/*
 * Runs the plugin end to end: each test calls Setup.Start, sometimes with starting config text,
 * and drives the game through Game.Run commands, Game.Quit and plugin methods. It then checks the
 * written config or town file, the console output in Setup.Out, what GUI.Drawn recorded and the
 * plugin's static state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering;
using ValheimAnno;
using Xunit;

public class PluginTests
{
    [Fact]
    public void LoadWritesEverySettingAndKeepsTheFilesValues()
    {
        Setup.Start("[Siedler]\nHackSchaden = 40.5\n\n[Optik]\nMiniaturStaerke = 0.5\n");
        // The count below matches only "Key = value" lines, because Save starts each description
        // and default line with '#', so each bound entry adds exactly one match.
        var cfg = File.ReadAllText(Setup.Cfg);
        // Plugin.Awake binds 90 settings.
        Assert.Equal(90, Regex.Matches(cfg, @"^\w+ = ", RegexOptions.Multiline).Count);
        Assert.Contains("[Steuerung]", cfg);
        Assert.Contains("AnnoAnsicht = F7", cfg);
        Assert.Contains("SmallNatureWhen = CityViewOnly", cfg);
        Assert.Contains("MaxStrollingResidents = 15", cfg);
        Assert.Contains("Prefab = Dverger", cfg);
        // 40.5 survives the rewrite because Bind reads the file's value into the entry before that
        // entry's first Save.
        Assert.Contains("HackSchaden = 40.5", cfg);
        Assert.Equal(40.5f, Plugin.ChopDamage.Value);
        Assert.Equal(0.5f, Miniature.Strength);
        Assert.Single(Game.Manager.GetComponentsInChildren<AnnoMode>(true));
        Assert.Single(Game.Manager.GetComponentsInChildren<DevTools>(true));
        Assert.Contains("[Info   :Valheim City Builder] Valheim City Builder 1.7.3 geladen", Setup.Out.ToString());
    }

    [Fact]
    public void OnlyTheOldTreeHeightPairMoves()
    {
        // The stored pair 5.5 and 9 becomes 9 and 14, and the new maximum is written back to the
        // file; with 10 as the maximum, neither value changes.
        Setup.Start("[City Look]\nTreeHeightMin = 5.5\nTreeHeightMax = 9\n");
        Assert.Equal((9f, 14f), (Plugin.TreeHeightMin.Value, Plugin.TreeHeightMax.Value));
        Assert.Contains("TreeHeightMax = 14", File.ReadAllText(Setup.Cfg));
        Setup.Start("[City Look]\nTreeHeightMin = 5.5\nTreeHeightMax = 10\n");
        Assert.Equal((5.5f, 10f), (Plugin.TreeHeightMin.Value, Plugin.TreeHeightMax.Value));
    }

    [Fact]
    public void ShadowAndSmokeSettingsReachExistingPieces()
    {
        Setup.Start();
        var piece = new GameObject("House");
        var smoke = new GameObject("Fire_smoke");
        smoke.transform.SetParent(piece.transform);
        var renderer = smoke.AddComponent<Renderer>();
        // Destroying a piece after handing it to RenderTweaks leaves a destroyed object among the
        // pieces that the set commands below run over.
        var gone = new GameObject("Torn down");
        RenderTweaks.Add(piece);
        RenderTweaks.Add(gone);
        UnityEngine.Object.DestroyImmediate(gone);

        Game.Run("set Performance BuildingShadows false");
        Assert.Equal(ShadowCastingMode.Off, renderer.shadowCastingMode);
        Assert.True(smoke.activeSelf);
        Game.Run("set Performance FireSmoke false");
        Assert.False(smoke.activeSelf);
        Game.Run("set Performance BuildingShadows true");
        Assert.Equal(ShadowCastingMode.On, renderer.shadowCastingMode);
    }

    [Fact]
    public void QuitSavesTheTownAndLogsAFailedSave()
    {
        Setup.Start();
        Directory.CreateDirectory(Path.GetDirectoryName(Setup.Town("Test")));
        File.WriteAllText(Setup.Town("Test"), "Wood=5\nStone=2\n");
        Game.Run("world Test");
        // The loaded wood goes from 5 to 6, and Quit writes the lines back in their original order
        // with only the wood changed.
        Economy.Stock["Wood"]++;
        Game.Quit();
        Assert.Equal(new[] { "Wood=6", "Stone=2" }, File.ReadAllLines(Setup.Town("Test")));
        Game.Run("world Empty");
        Assert.Equal(0, Economy.Count("Wood"));

        Setup.Start();
        // A plain file where the town folder belongs makes creating that folder fail with an
        // IOException, which then appears as a caught warning in the same form Quiet writes.
        File.WriteAllText(Path.GetDirectoryName(Setup.Town("Test")), "a file where the folder goes");
        Game.Run("world Test");
        Game.Quit();
        Assert.Contains("[Warning:Valheim City Builder] [caught] Plugin.cs:153: IOException", Setup.Out.ToString());
    }

    static int Patched() => 1;
    static void Postfix() { }

    [Fact]
    public void UnloadRemovesThePluginsPatches()
    {
        Setup.Start();
        // The private harmony field is read by reflection so the test can add a patch under the
        // plugin's own Harmony id, which the next assertion shows is Plugin.Guid.
        var harmony = (Harmony)typeof(Plugin).GetField("harmony", AccessTools.all).GetValue(Game.Plugin);
        var target = AccessTools.Method(typeof(PluginTests), nameof(Patched));
        harmony.Patch(target, postfix: new HarmonyMethod(AccessTools.Method(typeof(PluginTests), nameof(Postfix))));
        Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(target).Owners);
        Game.Quit();
        Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains(Plugin.Guid));
    }

    [Fact]
    public void QuietLogsEachPlaceOnceAMinute()
    {
        Setup.Start();
        Plugin.Quiet(new InvalidOperationException("first"), "QuietTest:1");
        // The second call at the same place is not logged, while the third, at another place, is.
        Plugin.Quiet(new InvalidOperationException("second"), "QuietTest:1");
        Plugin.Quiet(new InvalidOperationException("third"), "QuietTest:2");
        var log = Setup.Out.ToString();
        Assert.Contains("[caught] QuietTest:1: InvalidOperationException: first", log);
        Assert.DoesNotContain("second", log);
        Assert.Contains("[caught] QuietTest:2: InvalidOperationException: third", log);
    }

    static string[] Texts() => GUI.Drawn.Where(d => !string.IsNullOrEmpty(d.Text)).Select(d => d.Text).ToArray();

    [Fact]
    public void ToggleKeyOpensTheCityViewWithItsSupportLinks()
    {
        Setup.Start();
        Game.Run("frame");
        Assert.Empty(Texts());
        Game.Run("key F7");
        Assert.Equal(new[] { "Ko-fi", "Discord" }, Texts());
        var kofi = GUI.Drawn.First(d => d.Text == "Ko-fi").Rect;
        // The Ko-fi label sits at the bottom left of the default 1920 by 1080 screen, which is
        // where the clicks at y 1040 below aim.
        Assert.True(kofi.x < 100 && kofi.yMax > 1000);
        Game.Run("click 60 1040");
        Game.Run("click 180 1040");
        Assert.Equal(new[] { "[OpenURL] " + Plugin.KofiUrl, "[OpenURL] " + Plugin.DiscordUrl },
            Setup.Out.ToString().Split(Environment.NewLine).Where(l => l.StartsWith("[OpenURL]")));

        Game.Run("set UI ShowSupportLink false");
        Game.Run("frame");
        Assert.Empty(Texts());

        Setup.Start();
        // With the city builder module off, F7 no longer turns the city view on.
        Game.Run("set Modules CityBuilder false");
        Game.Run("key F7");
        Assert.False(AnnoMode.On);
    }
}
