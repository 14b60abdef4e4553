/*
 * The host's part, as the game and the mod loader do it: builds a loaded game's HUD, creates the
 * plug-in, then runs one frame per line of standard input. Commands: show, click N, type N TEXT,
 * focus N TEXT, key Escape, mouse X Y, drag X Y DX DY, leave, load, quit; an empty line is a frame
 * with no input.
 */
using QuavaVex.FastNFurious;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

UIRoot.instance = new UIRoot { uiGame = UIGame.Build() };
var loader = new GameObject("BepInEx manager");
loader.AddComponent<Plugin>();
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ');
    VFInput.onGUI = VFInput.inputing = false;
    Input.keyDown = KeyCode.None;
    var layer = UIRoot.instance.uiGame?.lowGroup;
    // Buttons and fields, numbered in the order show prints them.
    var controls = layer?.GetComponentsInChildren<Selectable>() ?? new Selectable[0];
    try
    {
        switch (words[0])
        {
            case "click": ((Button)controls[int.Parse(words[1])]).onClick.Invoke(); break;
            case "type": case "focus":
                var field = (InputField)controls[int.Parse(words[1])];
                field.ActivateInputField(); field.text = string.Join(" ", words.Skip(2));
                if (words[0] == "type") field.DeactivateInputField();
                break;
            case "key": Input.keyDown = Enum.Parse<KeyCode>(words[1]); break;
            case "mouse": Input.mousePosition = new Vector2(float.Parse(words[1]), float.Parse(words[2])); break;
            case "drag": Drag(layer, new Vector2(float.Parse(words[1]), float.Parse(words[2])), new Vector2(float.Parse(words[3]), float.Parse(words[4]))); break;
            case "leave": UIRoot.instance.uiGame = null; break;
            case "load": UIRoot.instance.uiGame = UIGame.Build(); break;
            case "quit": UnityEngine.Object.Destroy(loader); return;
            case "show": case "": break;
            default: Console.WriteLine("Unknown command: " + line); break;
        }
    }
    catch (Exception exception) { Console.WriteLine("Bad command: " + exception.Message); }
    Time.frameCount++;
    loader.SendMessage("Update");
    if (words[0] == "show") Show(layer);
}

// Left-drags with whatever drag handler the topmost active raycast target under the point holds.
static void Drag(RectTransform layer, Vector2 from, Vector2 delta)
{
    var hit = layer.GetComponentsInChildren<Graphic>().LastOrDefault(graphic => graphic.enabled && graphic.raycastTarget && RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, from));
    var pointer = new PointerEventData { button = PointerEventData.InputButton.Left, position = from };
    hit?.GetComponent<IBeginDragHandler>()?.OnBeginDrag(pointer);
    pointer.position = from + delta; pointer.delta = delta;
    hit?.GetComponent<IDragHandler>()?.OnDrag(pointer);
    hit?.GetComponent<IEndDragHandler>()?.OnEndDrag(pointer);
    Input.mousePosition = pointer.position;
}

static void Show(RectTransform layer)
{
    if (layer == null) Console.WriteLine("No game loaded.");
    else
    {
        var corners = new Vector3[4];
        foreach (var rect in layer.GetComponentsInChildren<RectTransform>().Where(rect => rect.parent == layer))
        {
            rect.GetWorldCorners(corners);
            Console.WriteLine($"{rect.gameObject.name}: {corners[0].x},{corners[0].y} to {corners[2].x},{corners[2].y}");
        }
        int number = 0;
        foreach (var part in layer.GetComponentsInChildren<Component>())
            if (part is Button) Console.WriteLine($"[{number++}] button {part.GetComponentsInChildren<Text>()[0].text}");
            else if (part is InputField field) Console.WriteLine($"[{number++}] field {field.text}");
            else if (part is Text text && text.text != "" && text.transform.parent.GetComponent<Selectable>() == null) Console.WriteLine(text.text);
    }
    Console.WriteLine($"Pointer on UI: {VFInput.onGUI}; typing: {VFInput.inputing}");
}
