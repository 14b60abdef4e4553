/*
 * One test a job of the settings window, run the way the game runs the plug-in: the HUD from the
 * game stand-in, the Plugin added to a GameObject, a frame per Update sent, clicks through onClick
 * and typing through the InputField. The engine's state is static, so all tests stay in this one
 * class, whose tests xunit runs one at a time.
 */
using BepInEx;
using QuavaVex.FastNFurious;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xunit creates a new instance for each test and disposes it afterwards, so every test starts with
/// its own empty config folder, a fresh HUD and a newly loaded Plugin.
/// </summary>
public sealed class WindowTests : IDisposable
{
    private const string Launcher = "Fast N Furious";
    /// <summary>
    /// Each instance gets its own temporary folder, and Dispose deletes it recursively, so a config
    /// file written in one test never reaches the next.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private GameObject loader;

    public WindowTests()
    {
        // The config path points at the empty folder before the Plugin loads, so the Plugin starts
        // from its defaults; the Apply test later reads the saved file from here.
        Paths.ConfigPath = folder;
        // Input is static, so the mouse position is reset here in case an earlier test moved it.
        Input.mousePosition = default;
        UIRoot.instance = new UIRoot { uiGame = UIGame.Build() };
        Load();
    }
    public void Dispose() { UnityEngine.Object.Destroy(loader); Directory.Delete(folder, true); }

    private static UIGame Game => UIRoot.instance.uiGame;
    /// <summary>
    /// Lists every component under the HUD's lowGroup in hierarchy order; GetComponentsInChildren
    /// skips inactive objects, so a hidden or torn-down window drops out of every helper below.
    /// </summary>
    private static Component[] Shown => Game.lowGroup.GetComponentsInChildren<Component>();
    private static string[] Texts => Shown.OfType<Text>().Select(text => text.text).ToArray();
    private static bool Open => Texts.Contains("Power generation");
    private void Load()
    {
        // Destroys the previous loader so only one Plugin receives Updates; the Apply test calls
        // Load again to read back what it saved.
        if (loader != null) UnityEngine.Object.Destroy(loader);
        loader = new GameObject("Loader");
        loader.AddComponent<Plugin>();
        // One frame runs straight away so the Plugin's first Update happens before a test looks
        // for the launcher.
        Frame();
    }
    /// <summary>
    /// Both input flags are cleared before Update, so any true value seen afterwards was set during
    /// this frame; the frame counter advances so per-frame guards can tell frames apart.
    /// </summary>
    private void Frame(KeyCode key = KeyCode.None) { VFInput.onGUI = VFInput.inputing = false; Input.keyDown = key; Time.frameCount++; loader.SendMessage("Update"); }
    /// <summary>
    /// The label is taken from the button's first Text child; First throws when no shown button has
    /// that label, which fails the test.
    /// </summary>
    private static Button Button(string label) => Shown.OfType<Button>().First(button => button.GetComponentsInChildren<Text>()[0].text == label);
    /// <summary>
    /// The frame after the click matters: the launcher test shows that two clicks in one frame
    /// toggle the window only once, so the change is seen only after Update.
    /// </summary>
    private void Click(string label) { Button(label).onClick.Invoke(); Frame(); }
    /// <summary>
    /// The controls after a row's name: its field, then its minus and plus buttons.
    /// </summary>
    private static T After<T>(string label, int skip = 0) => Shown.SkipWhile(part => !(part is Text text && text.text == label)).OfType<T>().ElementAt(skip);
    private string Enter(string row, string input)
    {
        var field = After<InputField>(row);
        // The field is focused, given its text and unfocused; the value returned is read after the
        // frame, so it shows what the window wrote back after parsing.
        field.ActivateInputField(); field.text = input; field.DeactivateInputField();
        Frame();
        return field.text;
    }
    /// <summary>
    /// A positive direction presses the plus button (skip 1) and any other value presses minus
    /// (skip 0), then the field text is read after the frame.
    /// </summary>
    private string Step(string row, int direction) { After<Button>(row, direction > 0 ? 1 : 0).onClick.Invoke(); Frame(); return After<InputField>(row).text; }
    /// <summary>
    /// Returns a tuple so Assert.Equal compares both coordinates in one check.
    /// </summary>
    private static (float, float) Position(string label) { var place = Shown.OfType<Text>().First(text => text.text == label).rectTransform.anchoredPosition; return (place.x, place.y); }

    [Fact]
    public void LauncherTogglesTheWindowOncePerFrameWhileTheMenuShows()
    {
        Assert.False(Open);
        // Two invocations within one frame count as a single toggle, so the window ends up open.
        Button(Launcher).onClick.Invoke(); Button(Launcher).onClick.Invoke(); Frame();
        Assert.True(Open);
        Click(Launcher);
        Assert.False(Open);
        // Once the game menu is hidden, the launcher itself is no longer shown.
        Game.gameMenu.gameObject.SetActive(false); Frame();
        Assert.DoesNotContain(Launcher, Texts);
    }

    [Fact]
    public void ColumnsShowEverySettingAndReopeningDropsEditsNotApplied()
    {
        Click(Launcher);
        var headers = new[] { "Production", "Launch and logistics", "Power generation" };
        Assert.Equal(headers, Texts.Intersect(headers));
        // The x positions 32, 274 and 516 are 242 apart, one for each of the three columns.
        Assert.Equal((32f, -404f), Position("Deuterium chance (0 = recipe)"));
        Assert.Equal((274f, -360f), Position("Belts"));
        Assert.Equal((516f, -360f), Position("Energy exchangers"));
        Assert.Equal("0", After<InputField>("Deuterium chance (0 = recipe)").text);
        Assert.Equal("7", Enter("Smelter output / speed", "7"));
        // Closing and reopening without Apply drops the draft, so the field shows the saved 1
        // again.
        Click(Launcher); Click(Launcher);
        Assert.Equal("1", After<InputField>("Smelter output / speed").text);
    }

    [Fact]
    public void TypedValuesAreParsedClampedOrRejected()
    {
        Click(Launcher);
        // A comma is accepted as the decimal separator: "1,5" becomes "1.5".
        Assert.Equal("1.5", Enter("Power draw", "1,5"));
        Assert.Equal("100", Enter("Smelter output / speed", "500"));
        // Empty, non-numeric and negative input are each rejected, and the field falls back to the
        // last accepted value.
        foreach (var input in new[] { "", "abc", "-3" }) Assert.Equal("1.5", Enter("Power draw", input));
        Assert.Equal("100", Enter("Smelter output / speed", "-3"));
    }

    [Fact]
    public void StepButtonsKeepToListsRangesAndOneDecimal()
    {
        Click(Launcher);
        // Belts step through a fixed list: 1 to 2 to 4, stay at 4, then 2 and 1, stopping at 1.
        Assert.Equal(new[] { "2", "4", "4", "2", "1", "1" }, new[] { 1, 1, 1, -1, -1, -1 }.Select(direction => Step("Belts", direction)));
        Assert.Equal("1", Step("Miners", -1));
        Enter("Miners", "100");
        Assert.Equal("100", Step("Miners", 1));
        Enter("EM Rail Ejectors", "9");
        // From 9, one step reaches the cap of 10 and the next stays at 10.
        Assert.Equal(new[] { "10", "10" }, new[] { Step("EM Rail Ejectors", 1), Step("EM Rail Ejectors", 1) });
        Enter("Power draw", "1.1");
        // Stepping up from 1.1 gives 1.2, so values keep one decimal place.
        Assert.Equal("1.2", Step("Power draw", 1));
        Assert.Equal("1", Step("Deuterium chance (0 = recipe)", 1));
    }

    [Fact]
    public void EnableToggleFlipsTheDraftAndItsLabel()
    {
        Click(Launcher);
        Click("Overclock enabled");
        Assert.Contains("Overclock disabled", Texts);
        Click("Overclock disabled");
        Click("Overclock enabled");
        Click(Launcher); Click(Launcher);
        Assert.Contains("Overclock enabled", Texts);
        // Toggling only changes the draft; nothing reaches disk until Apply.
        Assert.Empty(Directory.GetFiles(folder));
    }

    [Fact]
    public void ApplySavesTheDraftForTheNextLoadOrReportsWhyNot()
    {
        Click(Launcher);
        Step("Belts", 1);
        var field = After<InputField>("Miners");
        // The field is left focused with its new text, so Apply must read the field's current
        // text.
        field.ActivateInputField(); field.text = "3";
        Click("Apply");
        Assert.Contains("Settings saved and applied.", Texts);
        Assert.Contains("miningMultiplier = 3", File.ReadAllLines(Path.Combine(folder, "QuavaVex.FastNFurious.cfg")));
        // After a fresh Load, the window shows the values read back from the saved file.
        Load(); Click(Launcher);
        Assert.Equal(("3", "2"), (After<InputField>("Miners").text, After<InputField>("Belts").text));
        // A file where the config folder should be makes saving fail.
        Paths.ConfigPath = Path.Combine(folder, "QuavaVex.FastNFurious.cfg");
        Load(); Click(Launcher);
        Step("Belts", 1);
        Click("Apply");
        Assert.Contains(Texts, text => text.StartsWith("Apply failed: "));
        Assert.Equal("2", After<InputField>("Belts").text);
    }

    [Fact]
    public void EscapeClosesUnlessAFieldHasFocusAndSoDoesTheCloseButton()
    {
        Click(Launcher);
        var field = After<InputField>("Miners");
        // While a field has focus, Escape does not close the window.
        field.ActivateInputField(); Frame(KeyCode.Escape);
        Assert.True(Open);
        field.DeactivateInputField(); Frame(KeyCode.Escape);
        Assert.False(Open);
        Click(Launcher); Click("×");
        Assert.False(Open);
    }

    [Fact]
    public void TitleBarDragMovesTheWindowAndKeepsItOnScreen()
    {
        Click(Launcher);
        var bar = Shown.OfType<IDragHandler>().Single();
        var window = (RectTransform)((Component)bar).transform.parent;
        void Drag(float x, float y, bool end = true)
        {
            // The pointer position is offset from a fixed point by the same amount as the delta,
            // which is the movement the window should follow.
            var pointer = new PointerEventData { position = new Vector2(960 + x, 800 + y), delta = new Vector2(x, y) };
            ((IBeginDragHandler)bar).OnBeginDrag(pointer); bar.OnDrag(pointer);
            if (end) ((IEndDragHandler)bar).OnEndDrag(pointer);
        }
        Drag(100, 50);
        Assert.Equal((100f, 50f), (window.anchoredPosition.x, window.anchoredPosition.y));
        Drag(-5000, 0);
        // The x of -5000 is clamped to -580 to keep the window on screen, while y stays at 50.
        Assert.Equal((-580f, 50f), (window.anchoredPosition.x, window.anchoredPosition.y));
        // The drag begins but never ends; closing and reopening must still leave onGUI false.
        Drag(10, 0, end: false);
        Click("×"); Click(Launcher);
        Assert.False(VFInput.onGUI);
    }

    [Fact]
    public void InputFlagsFollowThePointerAndTheFocusedField()
    {
        Click(Launcher);
        // With the pointer over the open window, onGUI is set but inputing is not, since no field
        // has focus.
        Input.mousePosition = new Vector2(960, 540); Frame();
        Assert.Equal((true, false), (VFInput.onGUI, VFInput.inputing));
        Input.mousePosition = new Vector2(5, 5); Frame();
        Assert.False(VFInput.onGUI);
        After<InputField>("Miners").ActivateInputField(); Frame();
        Assert.True(VFInput.inputing);
        // Closing the window also ends the field's focus, so inputing goes back to false.
        Click("×");
        Assert.False(VFInput.inputing);
        Input.mousePosition = new Vector2(1630, 1059); Frame();
        Assert.True(VFInput.onGUI);
    }

    [Fact]
    public void AnotherGameTearsTheWindowDownAndTheNextOpenRebuildsIt()
    {
        Click(Launcher);
        var old = Game.lowGroup;
        // A new UIGame counts as another game: the old window's texts are destroyed and the window
        // is closed.
        UIRoot.instance.uiGame = UIGame.Build(); Frame();
        Assert.Empty(old.GetComponentsInChildren<Text>());
        Assert.False(Open);
        Click(Launcher);
        Assert.True(Open);
        UIRoot.instance.uiGame = null; Frame();
        // Without a control panel window, the launcher opens nothing, since the window copies its
        // backdrop and font from that panel.
        UIRoot.instance.uiGame = UIGame.Build(); Game.controlPanelWindow = null; Frame();
        Click(Launcher);
        Assert.False(Open);
    }

    [Fact]
    public void WindowCopiesTheControlPanelsBackdropAndFont()
    {
        Click(Launcher);
        // Exactly one image named "Native window backing" must be shown.
        var backing = Assert.Single(Shown.OfType<Image>(), image => image.gameObject.name == "Native window backing");
        // The sprite is the first Image of the control panel, inactive ones included.
        Assert.Same(Game.controlPanelWindow.GetComponentsInChildren<Image>(true)[0].sprite, backing.sprite);
        Assert.Equal((0f, 1f), (backing.rectTransform.anchorMin.x, backing.rectTransform.anchorMax.y));
        Assert.Same(Game.controlPanelWindow.leftEmptyTip.font, Shown.OfType<Text>().First(text => text.text == "Production").font);
    }
}
