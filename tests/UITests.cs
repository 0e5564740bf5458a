/*
 * Tests the UI layer by running single OnGUI passes through Game.Gui, with UI.Begin and UI.End
 * around the drawing, then reading UI's scale state, GUI.Drawn and widget results. The constructor
 * gives each test real input and no covers; Pass converts top-left pixels to the input system's
 * bottom-left origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using ValheimAnno;
using Xunit;

public class UITests
{
    public UITests()
    {
        Setup.Start();
        In.Fake = false;
        // The three lists hold one cover per index (a rect, its layer and a third value), so they
        // are always cleared together.
        UI.AboveR.Clear(); UI.AboveL.Clear(); UI.AboveO.Clear();
    }

    // One OnGUI pass with the mouse at a screen pixel (top-left origin), drawing between Begin and End.
    static void Pass(EventType type, Action draw, float x = 0, float y = 0)
    {
        Mouse.current.position.value = new Vector2(x, Screen.height - y);
        GUI.Drawn.Clear();
        Game.Gui(type, () => { UI.Begin(); draw(); UI.End(); });
    }

    static Drawn[] Labels() => GUI.Drawn.Where(d => !string.IsNullOrEmpty(d.Text)).ToArray();

    [Fact]
    public void BeginScalesTheLayoutToTheScreen()
    {
        (float S, float W, float H, bool Portrait) Begin(int w, int h, bool rot = false)
        {
            Screen.SetResolution(w, h, true);
            Rot.On = rot;
            (float, float, float, bool) got = default;
            Pass(EventType.Layout, () =>
            {
                got = (UI.S, UI.W, UI.H, UI.Portrait);
                // With rot set, the screen's sides are swapped before scaling, so a turned 1080 by
                // 1920 screen scales like 1920 by 1080.
                Assert.Equal(UI.S, rot ? UI.ScaleFor(h, w) : UI.ScaleFor(w, h), 4);
            });
            return got;
        }

        Assert.Equal((1f, 1920f, 1080f, false), Begin(1920, 1080));
        var big = Begin(2560, 1440);
        // 2560 by 1440 scales by 2560 / 1920 = 4/3, which leaves a 1920 by 1080 layout.
        Assert.Equal(4f / 3f, big.S, 4);
        Assert.Equal((1920f, 1080f), (MathF.Round(big.W), MathF.Round(big.H)));
        Plugin.UiScale.Value = 1.5f;
        // UiScale multiplies in: 1.5 on a 1920 by 1080 screen gives S = 1.5.
        Assert.Equal(1.5f, Begin(1920, 1080).S, 4);
        Plugin.UiScale.Value = 1f;
        var portrait = Begin(1080, 1920);
        Assert.True(portrait.Portrait);
        // An upright 1080 by 1920 screen switches to the portrait layout, which is 760 units wide.
        Assert.Equal(760f, portrait.W, 2);
        Assert.Equal((1f, 1920f, 1080f, false), Begin(1080, 1920, rot: true));

        // Turned, the pointer over a drawn label lands inside its GUI rect.
        var label = new Rect(100, 50, 200, 40);
        // Rot.On and the 1080 by 1920 screen from the last Begin stay in force, so this label is
        // drawn turned.
        Pass(EventType.Repaint, () => { GUI.color = new Color(1f, 0f, 0f); UI.Text(label, "Turned", UI.Txt); });
        var onScreen = GUI.Drawn.Single().Rect;
        Pass(EventType.Layout, () => Assert.True(label.Contains(UI.MouseFromInput())), onScreen.x + onScreen.width / 2, onScreen.y + onScreen.height / 2);
        // After the passes, GUI.matrix has no move, turn or scale left, and the red set while
        // drawing did not carry over into GUI.color.
        Assert.Equal((0f, 0f, 1f, 1f, 1f), (GUI.matrix.m03, GUI.matrix.m01, GUI.matrix.m00, GUI.color.g, GUI.color.b));
    }

    [Fact]
    public void ARigPassDrawsOffScreenAndPutsTheScreenBack()
    {
        var rig = new Rig(1520, 2800) { CursorPos = new Vector2(300, 400) };
        var screenTarget = new RenderTexture(1920, 1080, 24);
        RenderTexture.active = screenTarget;
        Screen.SetResolution(2560, 1440, true);
        Pass(EventType.MouseDown, () =>
        {
            var before = (UI.S, UI.W, UI.H, UI.Portrait, Event.current.mousePosition, GUI.matrix);
            UI.Begin(rig);
            Assert.Same(rig.RT, RenderTexture.active);
            // Inside the 1520 by 2800 rig, S is 2, so the layout is 760 wide and portrait, and the
            // rig cursor (300, 400) becomes the mouse at (150, 200); the screen press at (500,
            // 500) does not reach it.
            Assert.Equal((2f, 760f, true, new Vector2(150, 200)), (UI.S, UI.W, UI.Portrait, Event.current.mousePosition));
            Assert.False(UI.Click(new Rect(0, 0, 2000, 2000)));
            UI.End(rig);
            Assert.Equal(before, (UI.S, UI.W, UI.H, UI.Portrait, Event.current.mousePosition, GUI.matrix));
            Assert.Same(screenTarget, RenderTexture.active);
        }, 500, 500);
    }

    [Fact]
    public void ClicksCountOnceInsideAndNotUnderACover()
    {
        var r = new Rect(100, 100, 200, 50);
        var hits = new List<bool>();
        // The first button takes the click, a second check of the same rect in the same event gets
        // false, and a press at x 50 misses the rect.
        Pass(EventType.MouseDown, () => { hits.Add(UI.Button(r, "OK")); hits.Add(UI.Button(r, "OK")); }, 150, 120);
        Pass(EventType.MouseDown, () => hits.Add(UI.Button(r, "OK")), 50, 120);
        Assert.Equal(new[] { true, false, false }, hits);

        // A cover one layer above the current one, over the same rect, blocks both hover and
        // click.
        UI.AboveR.Add(r); UI.AboveL.Add(UI.Layer + 1); UI.AboveO.Add(0);
        Pass(EventType.MouseDown, () => { Assert.False(UI.Hover(r)); Assert.False(UI.Click(r)); }, 150, 120);
        UI.AboveR.Clear(); UI.AboveL.Clear(); UI.AboveO.Clear();

        In.Fake = true;
        // The fake pointer is given in the input system's bottom-left origin: 1080 - 120 = 960.
        In.FakePos = new Vector2(150, 1080 - 120);
        In.FakeClick = true;
        Pass(EventType.Layout, () => { Assert.True(UI.Click(r)); Assert.False(UI.Click(r)); });
    }

    [Fact]
    public void TheSkinIsBuiltWithTheGamesRegularSerifOrTheBuiltInFont()
    {
        var ready = typeof(UI).GetField("ready", BindingFlags.NonPublic | BindingFlags.Static);
        ready.SetValue(null, false);
        UI.Serif = null;
        var bold = new Font("AveriaSerifLibre-Bold");
        var regular = new Font("AveriaSerifLibre-Regular");
        Pass(EventType.Layout, () => { });
        Assert.Same(regular, UI.Serif);
        Assert.Same(regular, UI.Title.font);
        Assert.Equal(25, UI.Title.fontSize);
        Assert.Equal(0.95f, UI.Panel.GetPixel(32, 32).a, 2);

        UnityEngine.Object.DestroyImmediate(bold);
        UnityEngine.Object.DestroyImmediate(regular);
        ready.SetValue(null, false);
        UI.Serif = null;
        Pass(EventType.Layout, () => { });
        Assert.Equal("LegacyRuntime", UI.Serif.name);
    }

    [Fact]
    public void WidgetsDrawAndToggle()
    {
        var row = new Rect(100, 100, 300, 30);
        bool on = false;
        // The point (350, 115) lies inside the row's area of 100 to 400 by 100 to 130, so one
        // press turns the box on.
        Pass(EventType.MouseDown, () => on = UI.Checkbox(row, on, "Roads"), 350, 115);
        Assert.True(on);

        Pass(EventType.Repaint, () =>
        {
            UI.Checkbox(row, on, "Roads");
            UI.Button(new Rect(100, 200, 120, 40), "Build");
            UI.Bar(new Rect(0, 300, 104, 20), 0.5f);
            UI.GoodSlot(new Rect(0, 400, 64, 64), null, "12", 1);
            UI.TextShadow(new Rect(0, 500, 200, 30), "<color=#f5d07a>Gold</color> 5", UI.Txt);
        });
        // Each texture keeps the border it is drawn with.
        Assert.Equal(6, GUI.Drawn.First(d => d.Texture == UI.Slot && d.Rect.y >= 100 && d.Rect.y < 130).Style.border.left);
        Assert.Equal(9, GUI.Drawn.First(d => d.Texture == UI.Slot && d.Rect.y == 200).Style.border.left);
        Assert.Equal(50, GUI.Drawn.Single(d => d.Texture == UI.Fill).Rect.width);
        Assert.Equal(2, Labels().Count(d => d.Text == "12"));
        Assert.Contains(GUI.Drawn, d => d.Texture == UI.Check && d.Color.Equals(UI.Green) && d.Rect.y < 400);
        var shadow = Labels().Single(d => d.Text == "Gold 5");
        // The shadow copy drops the color tags, sits 1.5 right and down and has alpha 0.75, while
        // the tagged text itself stays at x 0.
        Assert.Equal((1.5f, 501.5f, 0.75f), (shadow.Rect.x, shadow.Rect.y, shadow.Color.a));
        Assert.Contains(Labels(), d => d.Text == "<color=#f5d07a>Gold</color> 5" && d.Rect.x == 0);
    }

    [Fact]
    public void CostRowMarksWhatTheWarehouseLacks()
    {
        Economy.Stock.Clear();
        Economy.Stock["Wood"] = 10;
        var sheet = new Texture2D(64, 32, TextureFormat.RGBA32, false);
        Sprite.Create(sheet, new Rect(32, 0, 32, 32), Vector2.one).name = "Wood";
        var cost = new Dictionary<string, int> { { "Wood", 5 }, { "Stone", 3 } };
        float end = 0;
        Pass(EventType.Repaint, () => end = UI.CostRow(10, 0, cost));
        // Wood is in stock (10 against a cost of 5) and shows in the normal color; Stone is not in
        // stock at all and shows in red.
        Assert.Equal(new[] { "<color=#efe6cf>5</color>", "<color=" + UI.RedHex + ">3</color>" }, Labels().Select(d => d.Text));
        // The Wood sprite covers the right half of the 64 by 32 sheet: 32 / 64 = 0.5 across and 32
        // / 32 = 1 high.
        Assert.Equal(new Rect(0.5f, 0, 0.5f, 1), GUI.Drawn.Single(d => d.Texture == sheet).TexCoords);
        Assert.Equal(Labels().Last().Rect.xMax + 6, end);

        DevTools.FreeBuild = true;
        Pass(EventType.Repaint, () => UI.CostRow(10, 0, cost));
        DevTools.FreeBuild = false;
        // With FreeBuild on, every cost shows in the normal color, even the missing Stone.
        Assert.All(Labels(), d => Assert.StartsWith("<color=#efe6cf>", d.Text));
    }

    [Fact]
    public void FmtGroupsThousands() => Assert.Equal("1,234,567", UI.Fmt(1234567));
}
