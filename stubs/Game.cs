/*
 * Stand-in for the game's own UI types that the plug-in reads, and for the HUD that the game builds
 * when a game is loaded. Only the fields the plug-in reads are here; the game's logic is not.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRoot { public static UIRoot instance; public UIGame uiGame; }
/// <summary>
/// The game clears both flags at the start of each frame: onGUI makes the world ignore the pointer,
/// inputing makes it ignore hotkeys.
/// </summary>
public static class VFInput { public static bool onGUI, inputing; }
public class UIGameMenu : MonoBehaviour { }
public class UIControlPanelObjectEntry : MonoBehaviour { public Button selectButton; }
public class UIControlPanelWindow : MonoBehaviour
{
    public Font FONT_SAIRASB;
    public Text leftEmptyTip;
    public UIControlPanelObjectEntry[] objectEntryPrefabs;
}

public class UIGame : MonoBehaviour
{
    public UIGameMenu gameMenu;
    public RectTransform lowGroup;
    public UIControlPanelWindow controlPanelWindow;
    /// <summary>
    /// Builds a loaded game's HUD: a screen-sized lowGroup, an active game menu, and a closed
    /// control panel window of 1000 by 700 holding a window-sized background, a smaller icon and an
    /// empty-tip label, whose object entry prefab has a select button with a sprite.
    /// </summary>
    public static UIGame Build()
    {
        Vector2 centre = new Vector2(.5f, .5f), one = new Vector2(1, 1);
        var game = Add<UIGame>("Game UI", null, Vector2.zero, one, Vector2.zero);
        game.lowGroup = Add<RectTransform>("Low group", game.transform, Vector2.zero, one, Vector2.zero);
        game.gameMenu = Add<UIGameMenu>("Game menu", game.transform, centre, centre, new Vector2(400, 60));
        var window = game.controlPanelWindow = Add<UIControlPanelWindow>("Control panel window", game.lowGroup, centre, centre, new Vector2(1000, 700));
        Add<Image>("Background", window.transform, Vector2.zero, one, Vector2.zero).sprite = new Sprite();
        Add<Image>("Icon", window.transform, centre, centre, new Vector2(200, 100)).sprite = new Sprite();
        window.leftEmptyTip = Add<Text>("Empty tip", window.transform, centre, centre, new Vector2(300, 30));
        window.leftEmptyTip.font = new Font();
        window.gameObject.SetActive(false);
        var entry = Add<UIControlPanelObjectEntry>("Object entry", null, centre, centre, new Vector2(300, 40));
        var skin = Add<Image>("Select button", entry.transform, Vector2.zero, one, Vector2.zero);
        skin.sprite = new Sprite(); skin.type = Image.Type.Sliced;
        entry.selectButton = skin.gameObject.AddComponent<Button>();
        entry.gameObject.SetActive(false);
        window.objectEntryPrefabs = new[] { entry };
        return game;
    }
    private static T Add<T>(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 size) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rect = (RectTransform)go.transform;
        rect.SetParent(parent, false);
        rect.anchorMin = anchorMin; rect.anchorMax = anchorMax; rect.sizeDelta = size;
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }
}
