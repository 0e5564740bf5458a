/*
 * Entry point of the BepInEx plugin. On load it binds every user setting to a static ConfigEntry
 * in the plugin's config file, applies the Harmony patches, and attaches the AnnoMode and DevTools
 * components to its own GameObject. Other code reaches these settings, and the instance I, through
 * the static fields. Awake must finish before any of them are used, and it binds all entries
 * before patching and before adding the components. On quit the last world is saved, and on
 * destroy the patches are removed. Log, Warn and Quiet send text to the BepInEx logger, and Quiet
 * limits warnings to one per call site per minute.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System.Collections.Generic;

namespace ValheimAnno
{
    /// <summary>
    /// BepInEx reads this attribute to identify and load the plugin. It takes the constants below,
    /// so changing Guid changes the plugin's identity and also the Harmony id created in Awake.
    /// </summary>
    [BepInPlugin(Guid, DisplayName, Version)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used twice: as the plugin id in the attribute and as the Harmony instance id.
        /// UnpatchSelf relies on that id to remove only this plugin's patches.
        /// </summary>
        public const string Guid = "examplemaker.valheimcitybuilder";
        public const string DisplayName = "Valheim City Builder";
        public const string DataFolder = "ValheimCityBuilder";
        /// <summary>
        /// Shared section name for the look entries bound near the end of Awake, from SmallNature
        /// to HumanVikings, so they appear under one heading in the config file.
        /// </summary>
        public const string LookSection = "City Look";
        public const string FlatDefault = "";
        public const string Version = "1.7.3";

        /// <summary>
        /// Set as the first step of Awake. Log and Warn check it for null and drop their message
        /// until then, so calls made before the plugin loads are lost without an error.
        /// </summary>
        public static Plugin I;

        /// <summary>
        /// Every ConfigEntry field stays null until Awake binds it, so reading .Value on one before
        /// the plugin has loaded throws a NullReferenceException.
        /// </summary>
        public static ConfigEntry<UnityEngine.InputSystem.Key> ToggleKey;
        public static ConfigEntry<UnityEngine.InputSystem.Key> ItemRuleKey;
        public static ConfigEntry<UnityEngine.InputSystem.Key> HeroKey;

        public static ConfigEntry<string> SettlerPrefab;
        public static ConfigEntry<float> ChopDamage;
        public static ConfigEntry<float> WorkRadius;
        public static ConfigEntry<int> CarryMax;
        public static ConfigEntry<int> ActiveArea;
        public static ConfigEntry<bool> SwingAnimation;
        public static ConfigEntry<bool> MiniOn;
        public static ConfigEntry<bool> AlwaysDay;
        public static ConfigEntry<float> DayTime;
        public static ConfigEntry<float> AnnoFov;
        public static ConfigEntry<bool> ClearWeather;
        public static ConfigEntry<bool> HideHud;
        public static ConfigEntry<bool> SupportLink;
        public const string KofiUrl = "https://ko-fi.com/examplemaker";
        public const string DiscordUrl = "https://discord.gg/EXAMPLE";
        public static ConfigEntry<string> FlatWorlds;
        public static ConfigEntry<bool> FlatAll;
        public static ConfigEntry<bool> FlatNewWorlds;
        public static ConfigEntry<float> FlatFactor;
        public static ConfigEntry<float> FlatRange;
        public static ConfigEntry<float> FieldGrow;
        public static ConfigEntry<bool> RegrowOn;
        public static ConfigEntry<bool> FogOn;
        public static ConfigEntry<bool> RaidsOn;
        public static ConfigEntry<bool> BossCamps;
        public static ConfigEntry<bool> EventsOn;
        public static ConfigEntry<float> UiScale;
        public static ConfigEntry<float> RegrowTime;
        public static ConfigEntry<bool> RoadsRequired;
        public static ConfigEntry<bool> Walkers;
        public static ConfigEntry<float> ResidentWork;
        public static ConfigEntry<bool> ClearStumps;
        public static ConfigEntry<int> MaxWalkers;
        public static ConfigEntry<int> CityPhysicsRate;
        public static ConfigEntry<bool> BuildingShadows;
        public static ConfigEntry<bool> FireSmoke;
        public static ConfigEntry<bool> GridOn;
        public static ConfigEntry<float> GridSize;
        public static ConfigEntry<float> MiniStrength;
        public static ConfigEntry<bool> SmallNature;
        /// <summary>
        /// Enum-typed entries are stored in the config file by member name. Renaming a member of
        /// NatureScale or TerrainStyle therefore no longer matches values already saved by users.
        /// </summary>
        public static ConfigEntry<NatureScale> NatureMode;
        public static ConfigEntry<TerrainStyle> NewWorldTerrain;
        public const bool TerrainUpdate = true;
        public static ConfigEntry<float> RoadWidth;
        public static ConfigEntry<float> BrushSize;
        public static ConfigEntry<float> BrushStrength;
        public static ConfigEntry<bool> BrushSquare;
        public static ConfigEntry<float> BrushAngle;
        public static ConfigEntry<bool> PlayerWar;
        public static ConfigEntry<bool> SquadBanners;
        public static ConfigEntry<float> EdAmount;
        public static ConfigEntry<float> EdStepH;
        public static ConfigEntry<float> EdDensity;
        public static ConfigEntry<string> EdTree;
        public static ConfigEntry<string> EdPaint;
        public static ConfigEntry<string> EdLine;
        public static ConfigEntry<bool> EdClearTrees;
        public static ConfigEntry<bool> EdClearBushes;
        public static ConfigEntry<bool> EdClearRocks;
        public static ConfigEntry<bool> EdClearItems;
        public static ConfigEntry<bool> EdClearPieces;
        public static ConfigEntry<bool> EdRealSize;
        public static ConfigEntry<bool> CreatorOn;
        public static ConfigEntry<bool> CityOn;
        public static ConfigEntry<bool> CrLeftHidden;
        public static ConfigEntry<bool> CrRightHidden;
        public static ConfigEntry<int> CrViewDist; // 0 normal, 1 far, 2 extreme
        public static ConfigEntry<bool> CrPathAdapt;
        public static ConfigEntry<float> CrLeftWidth;
        public static ConfigEntry<float> CrRightWidth;
        public static ConfigEntry<UnityEngine.InputSystem.Key> CrPanelsKey;
        public static ConfigEntry<UnityEngine.InputSystem.Key> CreatorKey;
        public static ConfigEntry<string> CrFence;
        public static ConfigEntry<string> CrFenceSides;
        public static ConfigEntry<string> CrVegPreset;
        public static ConfigEntry<string> CrRockPreset;
        public static ConfigEntry<bool> CrFenceCurve;
        public static ConfigEntry<int> CrFenceRows;
        public static ConfigEntry<int> CrFenceGap;
        public static ConfigEntry<float> CrFenceWidth;
        public static ConfigEntry<float> CrFenceSpacing;
        public static ConfigEntry<string> WorldTerrain;
        public static ConfigEntry<float> GentleFactor;
        public static ConfigEntry<float> TerrainMaxChange;
        /// <summary>
        /// Three entries declared together. Awake binds them and then checks whether the two height
        /// values need rewriting.
        /// </summary>
        public static ConfigEntry<float> TreeHeightMin, TreeHeightMax, GrassScale;
        public static ConfigEntry<bool> AnnoLight;
        public static ConfigEntry<bool> HumanSettlers;
        public static ConfigEntry<bool> AutoDefense;
        /// <summary>
        /// A plain static flag rather than a config entry, so it is never written to the file and
        /// starts false in each session.
        /// </summary>
        public static bool UiHidden;

        /// <summary>
        /// Kept so OnDestroy can unpatch. It stays null if Awake stops before the Harmony instance
        /// is created.
        /// </summary>
        Harmony harmony;

        void Awake()
        {
            I = this;

            // The section and key strings together identify each entry in the config file.
            // Changing either one makes BepInEx treat it as a new setting that starts from its
            // default, while the old value stays unused in the file. Each description is written
            // as a comment above its entry in the file.
            ToggleKey = Config.Bind("Steuerung", "AnnoAnsicht", UnityEngine.InputSystem.Key.F7, "Key that switches between the top-down city view and the Viking view");
            ItemRuleKey = Config.Bind("Steuerung", "ItemRule", UnityEngine.InputSystem.Key.L, "In the inventory: hover an item and press this key to choose whether it stays with your Viking or goes to the warehouse in the city view");
            HeroKey = Config.Bind("Steuerung", "Helden", UnityEngine.InputSystem.Key.H, "In the normal game: all your heroes nearby follow you, press again and they wait");

            // The default must be a prefab name the game knows; the string is stored as written
            // and is not checked here.
            SettlerPrefab = Config.Bind("Siedler", "Prefab", "Dverger", "Vanilla-Prefab, das als Siedler-Modell benutzt wird");
            ChopDamage = Config.Bind("Siedler", "HackSchaden", 25f, "Hack-Schaden pro Schlag eines Holzfaellers");
            WorkRadius = Config.Bind("Siedler", "Arbeitsradius", 35f, "Radius um die Huette, in dem gearbeitet wird (Meter)");
            CarryMax = Config.Bind("Siedler", "Traglast", 20, "Wie viel Holz ein Arbeiter traegt, bevor er ins Lager geht");
            // The default of 2 counts 64 m zones around the player, and the description gives the
            // range this covers. Raising it adds simulated zones, which the description warns
            // costs performance.
            ActiveArea = Config.Bind("Welt", "AktiverBereich", 2,
                "How many 64 m zones around your Viking are fully simulated (Valheim: 1). 2 = soldiers, scouts and creatures up to ~160 m from your Viking keep moving. Higher costs performance.");
            SwingAnimation = Config.Bind("Siedler", "SchlagAnimation", true, "Siedler spielen beim Hacken ihre Angriffsanimation");
            MiniOn = Config.Bind("Optik", "Miniatur", true, "Tilt-Shift-Miniatur-Look in der Stadtansicht (F9)");
            MiniStrength = Config.Bind("Optik", "MiniaturStaerke", 1f, "Staerke des Miniatur-Looks (0.2 - 1.5)");
            AlwaysDay = Config.Bind("Welt", "ImmerTag", true, "Haelt die Tageszeit auf Mittag");
            DayTime = Config.Bind("Welt", "Tageszeit", 0.42f, "Feste Tageszeit fuer ImmerTag (0.5 = Mittag, 0.42 = Vormittag mit schoenen Schatten)");
            AnnoFov = Config.Bind("Optik", "Sichtfeld", 32f, "Kamera-Sichtfeld in der Stadtansicht (klein = Teleobjektiv-Look)");
            ClearWeather = Config.Bind("Optik", "KlaresWetter", true, "In der Stadtansicht immer klares Wetter");
            HideHud = Config.Bind("Optik", "ValheimHudAus", true, "Valheims HUD in der Stadtansicht ausblenden");
            SupportLink = Config.Bind("UI", "ShowSupportLink", true, "Show the Ko-fi and Discord buttons at the bottom left of the city view");
            FlatWorlds = Config.Bind("Welt", "FlacheWelten", FlatDefault, "Extra world names with flat terrain (comma separated). Names containing flat or flach are flat automatically. Only for NEW worlds!");
            FlatAll = Config.Bind("Welt", "AlleWeltenFlach", false, "Jede Welt flach machen (Vorsicht bei bestehenden Welten)");
            FlatNewWorlds = Config.Bind("Welt", "NeueWeltenFlach", true, "Worlds you create while this mod is installed get flat terrain automatically (their names are added to FlacheWelten). Existing worlds stay untouched.");
            // The default is Gentle. How strongly Gentle flattens hills is controlled separately
            // by GentleFactor, which is bound further down.
            NewWorldTerrain = Config.Bind("Welt", "NewWorldTerrainStyle", TerrainStyle.Gentle, "Terrain for worlds you create with the mod: Gentle = rolling hills, easy to build on (default, see GentleFactor). Valheim = natural Valheim terrain, your Vikings level village zones for your town. Flat = easy building, mountains stay");
            RoadWidth = Config.Bind("Bauen", "RoadWidth", 0f,
                "Width of freehand roads in meters (0 = Valheim's normal width). Freehand = grid off (G). In the city view: [ and ] or the buttons in the Roads bar");
            BrushSize = Config.Bind("Welt", "TerrainBrushSize", 6f, "Terrain tools: brush radius in meters (2 - 60)");
            BrushStrength = Config.Bind("Welt", "TerrainBrushStrength", 0.5f, "Terrain tools: brush strength (0.1 - 4)");
            BrushSquare = Config.Bind("Welt", "TerrainBrushSquare", false, "Terrain tools: square brush instead of round (B)");
            BrushAngle = Config.Bind("Welt", "TerrainBrushAngle", 0f, "World editor: angle of the square brush in degrees (R / Shift+R). 0 and 45 run straight along the terrain grid");
            PlayerWar = Config.Bind("Multiplayer", "AllowWarBetweenPlayers", true, "Other players can declare war on you (and you on them). Off: nobody can declare war on you, your town stays protected");
            EdAmount = Config.Bind("Welt", "EditorAmount", 15f, "World editor: height/depth in meters for raise, lower, mountain, hill, mesa, crater, wall, canyon (1 - 100)");
            EdStepH = Config.Bind("Welt", "EditorTerraceStep", 4f, "World editor: terrace step height in meters (1 - 20)");
            EdDensity = Config.Bind("Welt", "EditorDensity", 0.6f, "World editor: forest/rock density (0.1 - 2)");
            EdTree = Config.Bind("Welt", "EditorTreeType", "Biome", "World editor: tree type for the forest brush (Biome, Beech, Oak, Birch, Fir, Pine)");
            EdPaint = Config.Bind("Welt", "EditorPaint", "Grass", "World editor: paint type (Grass, Dirt, Paved, Cultivated)");
            EdLine = Config.Bind("Welt", "EditorLineMode", "Ramp", "World editor: line tool mode (Ramp, Wall, Canyon, River)");
            EdClearTrees = Config.Bind("Welt", "EditorClearTrees", true, "World editor: the clear brush removes trees, logs and stumps");
            EdClearBushes = Config.Bind("Welt", "EditorClearBushes", true, "World editor: the clear brush removes bushes and plants");
            EdClearRocks = Config.Bind("Welt", "EditorClearRocks", true, "World editor: the clear brush removes rocks");
            EdClearItems = Config.Bind("Welt", "EditorClearItems", true, "World editor: the clear brush removes items lying on the ground (wood, stone, drops)");
            EdClearPieces = Config.Bind("Welt", "EditorClearPieces", false, "World editor: the clear brush also removes built pieces (fences, walls, single pieces). City buildings stay - demolish them in the city view");
            EdRealSize = Config.Bind("Welt", "EditorRealSize", true, "World editor: show trees and rocks at their real size while the editor is open");
            CreatorOn = Config.Bind("Creator", "Enabled", true, "Creator mode: the full world editor with its own interface (for building whole maps). Off = the key does nothing");
            CreatorKey = Config.Bind("Creator", "Key", UnityEngine.InputSystem.Key.F6, "Key that opens and closes the Creator mode");
            CityOn = Config.Bind("Modules", "CityBuilder", true, "City builder (city view with economy, settlers, buildings). Off = the city key does nothing, e.g. if you only build maps with the Creator. Towns you already have keep running");
            CrPanelsKey = Config.Bind("Creator", "PanelsKey", UnityEngine.InputSystem.Key.H, "Key that hides and shows all Creator panels at once (free view)");
            CrLeftWidth = Config.Bind("Creator", "LeftPanelWidth", 238f, "Width of the tool palette on the left (64 = icons only). Drag its edge in the game");
            CrRightWidth = Config.Bind("Creator", "RightPanelWidth", 380f, "Width of the settings panel on the right. Drag its edge in the game");
            CrLeftHidden = Config.Bind("Creator", "LeftPanelHidden", false, "Tool palette hidden");
            CrRightHidden = Config.Bind("Creator", "RightPanelHidden", false, "Settings panel hidden");
            CrPathAdapt = Config.Bind("Creator", "PathsAdaptToTerrain", true, "Creator: paths adapt to the terrain - ramps cut into hills, a stone tunnel where it gets too steep, bridges over gaps and water. Also after you change the terrain on a path");
            CrViewDist = Config.Bind("Creator", "ViewDistance", 1, "Creator view distance: 0 = normal (like the game), 1 = far, 2 = extreme (needs a strong PC). Only while the Creator is open");
            CrFence = Config.Bind("Creator", "LineType", "Wood fence", "Creator line tool: what is placed along the line");
            CrFenceCurve = Config.Bind("Creator", "LineCurved", true, "Creator line tool: smooth curves through the points (true) or straight pieces with corners (false)");
            CrFenceSides = Config.Bind("Creator", "LineSides", "Line", "Creator line tool: on the line itself (Line) or on both sides of it (Both), e.g. along a path");
            CrFenceWidth = Config.Bind("Creator", "LineSideDistance", 3f, "Creator line tool: distance of each side from the line when both sides are used, in meters");
            CrFenceRows = Config.Bind("Creator", "LineRows", 1, "Creator line tool: how many rows high walls are stacked");
            CrFenceGap = Config.Bind("Creator", "LineGapEvery", 0, "Creator line tool: leave a gap (or a gate) every N pieces, 0 = closed");
            CrFenceSpacing = Config.Bind("Creator", "LineSpacing", 6f, "Creator line tool: distance between torches, lanterns and posts in meters");
            CrVegPreset = Config.Bind("Creator", "VegetationPreset", "Meadow mix", "Creator vegetation brush: name of the preset in use");
            CrRockPreset = Config.Bind("Creator", "RockPreset", "Boulders", "Creator rock brush: preset in use");
            WorldTerrain = Config.Bind("Welt", "WorldTerrain", "", "Terrain style per world (filled in automatically when you create a world, e.g. MyWorld=Gentle). Only change this for worlds you have not built in yet!");
            // The default is 100 m, against the 8 m that the description gives for the unmodified
            // game.
            TerrainMaxChange = Config.Bind("Welt", "TerrainMaxHeightChange", 100f, "How far the terrain tools can raise or lower the ground from its original height, in meters (Valheim itself allows only 8). Everyone on a server needs the mod; without it the ground shows at most 8 m of change");
            GentleFactor = Config.Bind("Welt", "GentleFactor", 0.35f, "Gentle terrain: how much of the hills stays (0.35 = 35% of the normal height)");
            FlatFactor = Config.Bind("Welt", "FlachFaktor", 0.01f, "Wie stark Huegel im Flachland bleiben (0.2 = auf 20% gestaucht)");
            FlatRange = Config.Bind("Welt", "FlachBis", 70f, "Bis zu dieser Hoehe ueber dem Meer wird gestaucht, darueber bleiben Berge hoch");
            FieldGrow = Config.Bind("Felder", "Wachstumszeit", 150f, "Sekunden bis eine Feldpflanze reif ist");
            UiScale = Config.Bind("Interface", "UiScale", 1f, "Size of the city-builder interface (1 = automatic for your resolution)");
            FogOn = Config.Bind("Welt", "Nebel", true, "Unexplored land is covered by clouds in the city view (scouts uncover it)");
            RaidsOn = Config.Bind("Welt", "Ueberfaelle", true, "Clans at war and hostile tribes raid your settlement");
            EventsOn = Config.Bind("Welt", "Ereignisse", true, "Random events: fire, harvest festival, travelling merchant, thief, blood moon, treasure");
            BossCamps = Config.Bind("Welt", "BossLager", true, "Bosses live in guarded camps and are defeated with your army (summoning at the altar is off)");
            RegrowOn = Config.Bind("Wirtschaft", "Nachwachsen", true, "Baeume, Steine, Beeren und Wild kommen rund um die Huetten nach");
            RegrowTime = Config.Bind("Wirtschaft", "BaumWachstum", 240f, "Sekunden bis ein nachgewachsener Setzling ein Baum ist");
            RoadsRequired = Config.Bind("Wirtschaft", "Strassenpflicht", true, "Gebaeude brauchen einen Weg zum Lager");
            Walkers = Config.Bind("Wirtschaft", "BewohnerLaufen", true, "Bewohner spazieren durch die Siedlung");
            ResidentWork = Config.Bind("Wirtschaft", "BewohnerRaeumTempo", 0.5f, "How fast free residents clear marked areas compared to trained workers (0.5 = half speed)");
            ClearStumps = Config.Bind("Bauen", "StuempfeEntfernen", true, "Clearing an area also removes the stumps of felled trees (lumberjacks regrow trees on stumps)");
            MaxWalkers = Config.Bind("Performance", "MaxStrollingResidents", 15, "How many residents stroll through town at most (they are only decoration, fewer = more FPS)");
            CityPhysicsRate = Config.Bind("Performance", "CityViewPhysicsRate", 30, "Physics steps per second in the city view (Valheim uses 50). Lower = more FPS in big towns. 0 = don't change");
            SquadBanners = Config.Bind("Militaer", "SquadBanners", true, "City view: a clickable banner above each of your squads. Click selects the whole squad, Shift+click adds it");
            AutoDefense = Config.Bind("Militaer", "AutoVerteidigung", true, "Idle soldiers attack raiders and monsters that come close to your buildings on their own");
            BuildingShadows = Config.Bind("Performance", "BuildingShadows", true, "The mod's building pieces cast shadows. Off saves a lot in big towns (the sun's shadow map draws every piece a second time)");
            FireSmoke = Config.Bind("Performance", "FireSmoke", true, "Fires and torches in the mod's buildings make smoke. Off saves physics objects");
            // These subscriptions make a change to either entry while the game runs call
            // RenderTweaks.ApplyAll at once. Both hooks call the same method, so one call applies
            // both settings.
            BuildingShadows.SettingChanged += (s, e) => RenderTweaks.ApplyAll();
            FireSmoke.SettingChanged += (s, e) => RenderTweaks.ApplyAll();
            GridOn = Config.Bind("Bauen", "Raster", true, "Gebaeude am Raster ausrichten (G)");
            GridSize = Config.Bind("Bauen", "RasterGroesse", 2f, "Rastergroesse in Metern");
            SmallNature = Config.Bind(LookSection, "SmallNature", true, "City-builder scale: small trees, smaller rocks and bushes, short grass");
            NatureMode = Config.Bind(LookSection, "SmallNatureWhen", NatureScale.CityViewOnly, "When trees, rocks and grass are small: CityViewOnly = small in the city view, full Valheim size when you play your Viking. Always = small everywhere. Off = never");
            TreeHeightMin = Config.Bind(LookSection, "TreeHeightMin", 9f, "Smallest tree height in meters");
            TreeHeightMax = Config.Bind(LookSection, "TreeHeightMax", 14f, "Tallest tree height in meters");
            GrassScale = Config.Bind(LookSection, "GrassScale", 0.5f, "Grass height factor (1 = Valheim default)");
            AnnoLight = Config.Bind(LookSection, "AnnoLight", true, "Warm sunlight, less fog and saturated colors in the city view");
            // Runs after both entries are bound, so it sees the stored values. Approximately
            // tolerates float rounding from the text file. Both values must match: 5.5 and 9
            // become 9 and 14, while 5.5 and 12 are left alone. Once the new pair is stored, the
            // check no longer matches on later starts.
            if (UnityEngine.Mathf.Approximately(TreeHeightMin.Value, 5.5f) && UnityEngine.Mathf.Approximately(TreeHeightMax.Value, 9f))
            {
                TreeHeightMin.Value = 9f;
                TreeHeightMax.Value = 14f;
            }
            HumanSettlers = Config.Bind(LookSection, "HumanVikings", true, "Settlers and residents are human Vikings (clothes by tier) instead of Dvergr");
            // These values are copied once at load. In this file no SettingChanged handler links
            // MiniOn or MiniStrength to Miniature, unlike the shadow and smoke entries above.
            Miniature.Enabled = MiniOn.Value;
            Miniature.Strength = MiniStrength.Value;

            // Created only after every entry is bound, so patched methods that read settings find
            // them assigned. The Guid id ties these patches to UnpatchSelf in OnDestroy.
            harmony = new Harmony(Guid);
            Patches.Apply(harmony);

            // Both components live on the plugin's own GameObject and share its lifetime. Unity
            // calls a component's Awake as it is added to an active object, which is why this step
            // comes after the config binding.
            gameObject.AddComponent<AnnoMode>();
            gameObject.AddComponent<DevTools>();

            // Logged last, so this line appears only if all the earlier steps ran without
            // throwing.
            Logger.LogInfo($"{DisplayName} {Version} geladen");
        }

        /// <summary>
        /// Unity calls this before the application closes.
        /// </summary>
        void OnApplicationQuit()
        {
            // A failing save is caught and passed to Quiet with a fixed place tag, so the
            // exception is logged as a warning and does not escape during shutdown.
            try { AnnoWorld.SaveLast(); } catch (System.Exception e) { Quiet(e, "Plugin.cs:153"); }
        }

        /// <summary>
        /// The ?. check covers the case where harmony was never created.
        /// </summary>
        void OnDestroy()
        {
            // Removes only the patches registered under this plugin's Harmony id; patches made by
            // other plugins on the same methods stay in place.
            harmony?.UnpatchSelf();
        }

        public static void Log(string s) { if (I != null) I.Logger.LogInfo(s); }
        /// <summary>
        /// Maps each place tag to the TickCount from which its next warning is allowed. There is
        /// one key per distinct where string, and entries are never removed.
        /// </summary>
        static readonly Dictionary<string, int> quietNext = new Dictionary<string, int>();
        /// <summary>
        /// Logs a caught exception at most once per minute for each where tag. For example, the
        /// first call for a tag at TickCount 1000 logs and stores 61000. A call at 30000 gives
        /// 30000 - 61000 &lt; 0 and returns without logging. From 61000 on the difference is 0 or
        /// more, so it logs again and stores the new time plus 60000.
        /// </summary>
        public static void Quiet(System.Exception e, string where)
        {
            // Everything inside is wrapped, including the logger call, so Quiet never throws back
            // into the catch block that called it.
            try
            {
                // TickCount wraps from int.MaxValue to negative values. Comparing the difference
                // instead of now < next stays correct across the wrap, because the subtraction and
                // the + 60000 both wrap in unchecked arithmetic.
                int now = System.Environment.TickCount;
                // Dictionary is not thread-safe, so the read and the update happen under one lock.
                // This also stops two threads from both logging for the same tag.
                lock (quietNext)
                {
                    if (quietNext.TryGetValue(where, out int next) && now - next < 0) return;
                    quietNext[where] = now + 60000; // at most once a minute per place
                }
                // Only the exception's type name and message are written, not its stack trace, and
                // the where tag shows the caller.
                Warn("[caught] " + where + ": " + e.GetType().Name + ": " + e.Message);
            }
            catch { }
        }
        public static void Warn(string s) { if (I != null) I.Logger.LogWarning(s); }
    }
} // namespace
