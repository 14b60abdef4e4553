/*
 * Builds and runs a settings window parented to the game's lower UI layer, reached through a
 * launcher that calls Toggle. Edits go into a draft dictionary keyed by config entry; fields and
 * step buttons change only the draft, and the Apply button passes the whole draft to the plugin.
 * Update must be called every frame with the current UIGame. It tears everything down when that
 * object changes, handles Escape, and re-renders captions one frame after opening. Build runs once
 * per UIGame on first open, and DestroyPanel clears every list that holds closures over the built
 * controls.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuavaVex.FastNFurious
{
    internal sealed class FastWindow : IDisposable
    {
        private readonly Plugin plugin;
        /// <summary>
        /// Staged values shown by the window, refilled from each entry's current BoxedValue on
        /// every open, so edits not applied are dropped when the window closes.
        /// </summary>
        private readonly Dictionary<ConfigEntryBase, object> draft = new Dictionary<ConfigEntryBase, object>();
        /// <summary>
        /// Callbacks that copy draft values back into the controls; Toggle runs them all after
        /// refilling the draft.
        /// </summary>
        private readonly List<Action> updateLabels = new List<Action>();
        private readonly List<InputField> fields = new List<InputField>();
        /// <summary>
        /// Controls with a fixed non-empty caption, kept so Update can reassign their text after
        /// opening.
        /// </summary>
        private readonly List<(Text Control, string Title)> captions = new List<(Text, string)>();
        private MinimapLauncher launcher;
        private GameObject panel;
        private RectTransform rect;
        private TitleBarDrag titleBarDrag;
        private Font font;
        private Image buttonSkin;
        private Text status;
        private UIGame owner;
        private bool opened;
        /// <summary>
        /// Frame number at which captions are reassigned; -1 means no refresh is pending.
        /// </summary>
        private int refreshCaptionsAt = -1;
        internal FastWindow(Plugin plugin)
        {
            this.plugin = plugin;
            // The launcher opens or closes the window through Toggle; its message callback does
            // nothing.
            launcher = new MinimapLauncher(Toggle, message => { });
        }
        /// <summary>
        /// True while the launcher reports blocking, or while the open window is being dragged or
        /// has the mouse over its rectangle.
        /// </summary>
        internal bool Blocking => launcher.Blocking || (opened && rect != null && (titleBarDrag.Dragging || RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition)));
        /// <summary>
        /// True while any number field has keyboard focus.
        /// </summary>
        internal bool Editing => opened && fields.Exists(input => input.isFocused);
        internal void Update(UIGame game)
        {
            // A different UIGame, including null, discards the panel and launcher state built for
            // the old one; the panel is rebuilt lazily on the next open.
            if (owner != game) { DestroyPanel(); launcher.Dispose(); owner = game; }
            if (game == null) return;
            launcher.Update(game.gameMenu, game.lowGroup);
            // Escape is ignored while a field is focused, so pressing it inside a field does not
            // close the window.
            if (opened && !Editing && Input.GetKeyDown(KeyCode.Escape)) Close();
            // One frame after opening, every fixed caption gets its text reassigned and all its
            // graphics marked dirty, forcing a re-render.
            if (opened && refreshCaptionsAt >= 0 && Time.frameCount >= refreshCaptionsAt)
            {
                refreshCaptionsAt = -1;
                foreach (var caption in captions) caption.Control.text = caption.Title;
                foreach (var caption in captions) caption.Control.SetAllDirty();
            }
        }
        private void Toggle()
        {
            if (opened) { Close(); return; }
            // Build reads lowGroup and controlPanelWindow, so opening is refused until both exist.
            if (owner == null || owner.lowGroup == null || owner.controlPanelWindow == null) return;
            if (panel == null) Build();
            foreach (var entry in plugin.Settings) draft[entry] = entry.BoxedValue;
            foreach (var update in updateLabels) update();
            status.text = "Changes take effect when you click Apply.";
            panel.SetActive(true);
            // Moving to the last sibling makes the window draw above the other children of
            // lowGroup.
            panel.transform.SetAsLastSibling();
            opened = true;
            refreshCaptionsAt = Time.frameCount + 1;
        }
        private void Close() { if (panel != null) panel.SetActive(false); opened = false; }
        private void Build()
        {
            var source = owner.controlPanelWindow;
            // Falls back to the font of the control panel's empty-tip label when FONT_SAIRASB is
            // not set.
            font = source.FONT_SAIRASB != null ? source.FONT_SAIRASB : source.leftEmptyTip.font;
            // Takes the Image of the first entry prefab that has a select button; stays null if
            // none exists, and Button then keeps its default sprite.
            buttonSkin = source.objectEntryPrefabs?.FirstOrDefault(entry => entry != null && entry.selectButton != null)?.selectButton.GetComponent<Image>();
            panel = new GameObject("Fast N Furious window", typeof(RectTransform), typeof(Image));
            // Kept inactive until Toggle shows it.
            panel.SetActive(false);
            rect = (RectTransform)panel.transform;
            rect.SetParent(owner.lowGroup, false);
            // Centred in lowGroup at 760 by 560; every child is placed from the top-left corner by
            // Place.
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(.5f, .5f);
            rect.sizeDelta = new Vector2(760, 560);
            var background = panel.GetComponent<Image>();
            background.color = new Color(.10f, .19f, .24f, .97f);
            background.raycastTarget = true;
            // The copied backdrop is added first so that the surfaces created after it draw on top
            // of it.
            CopyBackdrop((RectTransform)source.transform);
            Surface(1, 1, 758, 558, new Color(.06f, .13f, .18f, .78f));
            var titleBar = Surface(1, 1, 758, 47, new Color(.19f, .31f, .39f, .86f));
            titleBar.raycastTarget = true;
            titleBarDrag = titleBar.gameObject.AddComponent<TitleBarDrag>();
            titleBarDrag.Window = rect;
            Surface(14, 54, 732, 407, new Color(.06f, .12f, .17f, .68f));
            Label("Fast N Furious", rect, 22, 14, 360, 31, 25);
            Button("×", 707, 14, 32, 28, Close);
            // Columns come from plugin.Settings order: the first seven factory entries plus the
            // deuterium chance, the remaining factory entries, then all generator entries.
            var settings = plugin.Settings.ToArray();
            var chance = PluginConfig.DeuteriumChancePercent;
            var factory = settings.Where(entry => entry.Definition.Section == "1. Factory" && entry != chance).ToArray();
            var generator = settings.Where(entry => entry.Definition.Section == "2. Generator").ToArray();
            var groups = new[] {
                factory.Take(7).Concat(new ConfigEntryBase[] { chance }).ToArray(),
                factory.Skip(7).ToArray(), generator };
            var headers = new[] { "Production", "Launch and logistics", "Power generation" };
            for (int group = 0; group < groups.Length; group++)
            {
                // Columns start at x 20, 262 and 504. Rows start at y 96 + 44 × index, so the
                // eighth row (index 7) spans 404 to 444, inside the column surface ending at 455.
                float x = 20 + group * 242;
                Surface(x, 60, 236, 395, new Color(.11f, .20f, .25f, .73f));
                Surface(x + 6, 66, 224, 25, new Color(.19f, .32f, .40f, .76f));
                Label(headers[group], rect, x + 13, 66, 210, 25, 17);
                for (int index = 0; index < groups[group].Length; index++)
                {
                    float y = 96 + index * 44;
                    Surface(x + 6, y, 224, 40, new Color(.23f, .40f, .47f, .48f));
                    AddSetting(groups[group][index], x + 12, y);
                }
            }
            // Single throws unless exactly one bool entry exists; that entry drives the enable
            // toggle.
            var enabled = settings.OfType<ConfigEntry<bool>>().Single();
            // Declared before assignment so the click lambda can capture the label that Button
            // returns.
            Text enabledText = null;
            enabledText = Button("", 22, 475, 185, 30, () =>
            {
                draft[enabled] = !(bool)draft[enabled];
                enabledText.text = (bool)draft[enabled] ? "Overclock enabled" : "Overclock disabled";
            });
            updateLabels.Add(() => enabledText.text = (bool)draft[enabled] ? "Overclock enabled" : "Overclock disabled");
            status = Label("", rect, 22, 518, 660, 26, 15);
            Button("Apply", 601, 475, 137, 32, () =>
            {
                try
                {
                    // Focused fields are deactivated before Apply reads the draft; any exception
                    // leaves the draft intact and is reported in the status line.
                    foreach (var input in fields) if (input.isFocused) input.DeactivateInputField(true);
                    plugin.Apply(draft);
                    status.text = "Settings saved and applied.";
                }
                catch (Exception exception) { status.text = "Apply failed: " + exception.Message; }
            });
        }
        private void AddSetting(ConfigEntryBase entry, float x, float y)
        {
            string key = entry.Definition.Key;
            // Layout per row: name on top, then minus at x+50, field at x+79, unit sign at x+132
            // and plus at x+149.
            Label(DisplayName(key), rect, x, y, 212, 18, 16);
            bool decimalValue = entry.SettingType == typeof(double);
            bool isChance = entry == PluginConfig.DeuteriumChancePercent;
            var field = NumberField(x + 79, y + 18, decimalValue);
            Label(isChance ? "%" : "×", rect, x + 132, y + 18, 14, 20, 14);
            // Uses invariant culture, so doubles always show a dot as the decimal separator, which
            // the parser below also expects.
            Action refresh = () => field.SetTextWithoutNotify(Convert.ToString(draft[entry], System.Globalization.CultureInfo.InvariantCulture));
            updateLabels.Add(refresh);
            field.onEndEdit.AddListener(input =>
            {
                // Commas become dots so "1,5" reads as 1.5. No sign is allowed, so negative text
                // fails to parse. Parsed values are clamped to the entry's acceptable values.
                if (decimalValue && double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out var number))
                    draft[entry] = entry.Description.AcceptableValues.Clamp(number);
                else if (!decimalValue && int.TryParse(input, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var integer))
                    draft[entry] = entry.Description.AcceptableValues.Clamp(integer);
                // Always runs, so rejected input is replaced by the draft value that was kept.
                refresh();
            });
            void Step(int direction)
            {
                // For a list, steps to the neighbouring allowed value and stops at the ends. With
                // values {1, 2, 4} and draft 2, plus gives 4 and a second plus stays at 4. A value
                // missing from the list gives index -1, so either button lands on the first value.
                if (entry.Description.AcceptableValues is AcceptableValueList<int> choices)
                {
                    int[] values = choices.AcceptableValues;
                    int index = Array.IndexOf(values, (int)draft[entry]); draft[entry] = values[Mathf.Clamp(index + direction, 0, values.Length - 1)];
                }
                else if (entry.Description.AcceptableValues is AcceptableValueRange<int> range)
                {
                    // Launcher entries step no higher than 10, although typed values are clamped
                    // only to the range's own maximum.
                    int upper = Plugin.IsLauncher(entry) ? 10 : range.MaxValue;
                    draft[entry] = Mathf.Clamp((int)draft[entry] + direction, range.MinValue, upper);
                }
                else if (entry.Description.AcceptableValues is AcceptableValueRange<double> decimalRange)
                {
                    // Steps by 1 for the chance and 0.1 otherwise, rounded to one decimal so
                    // repeated steps such as 1.2 + 0.1 give exactly 1.3, then clamped to the
                    // range.
                    double next = Math.Round((double)draft[entry] + direction * (isChance ? 1.0 : .1), 1);
                    draft[entry] = Math.Min(decimalRange.MaxValue, Math.Max(decimalRange.MinValue, next));
                }
                refresh();
            }
            Button("-", x + 50, y + 18, 24, 20, () => Step(-1));
            Button("+", x + 149, y + 18, 24, 20, () => Step(1));
        }
        private InputField NumberField(float x, float y, bool decimalValue)
        {
            // Creates a 50 by 20 field whose text child is inset 3 units and centred.
            var go = new GameObject("Multiplier", typeof(RectTransform), typeof(Image), typeof(InputField));
            var fieldRect = Place(go, rect, x, y, 50, 20);
            var image = go.GetComponent<Image>();
            image.color = new Color(.06f, .14f, .20f, .94f);
            var text = Label("", fieldRect, 3, 0, 44, 20, 15);
            text.alignment = TextAnchor.MiddleCenter;
            var input = go.GetComponent<InputField>();
            input.targetGraphic = image; input.textComponent = text; input.lineType = InputField.LineType.SingleLine;
            // The content type limits typing to integer or decimal characters; onEndEdit still
            // parses and clamps the result.
            input.contentType = decimalValue ? InputField.ContentType.DecimalNumber : InputField.ContentType.IntegerNumber;
            input.characterLimit = 7;
            // Registered so Editing and the Apply handler can find focused fields.
            fields.Add(input);
            return input;
        }
        private static string DisplayName(string key)
        {
            // Maps config keys to column labels; an unknown key is shown as written.
            switch (key)
            {
                case "smeltMultiplier": return "Smelter output / speed";
                case "chemicalMultiplier": return "Chemical plant output / speed";
                case "refineMultiplier": return "Refinery output / speed";
                case "assembleMultiplier": return "Assembler output / speed";
                case "particleMultiplier": return "Collider output / speed";
                case "labMultiplier": return "Matrix output / research";
                case "fractionateMultiplier": return "Fractionator power";
                case "deuteriumChancePercent": return "Deuterium chance (0 = recipe)";
                case "ejectorMultiplier": return "EM Rail Ejectors";
                case "siloMultiplier": return "Launching silos";
                case "gammaMultiplier": return "Ray receivers";
                case "miningMultiplier": return "Miners";
                case "sorterMultiplier": return "Sorters";
                case "turretMultiplier": return "Turrets";
                case "beltMultiplier": return "Belts";
                case "drawMultipler": return "Power draw";
                case "generatorWindMultiplier": return "Wind turbines";
                case "generatorSolarMultiplier": return "Solar panels";
                case "generatorGeothermalMultiplier": return "Geothermal plants";
                case "generatorThermalMultiplier": return "Thermal plants";
                case "generatorFusionMultiplier": return "Fusion plants";
                case "generatorArtificialStarMultiplier": return "Artificial stars";
                case "generatorExchangerMultiplier": return "Energy exchangers";
                default: return key;
            }
        }
        /// <summary>
        /// Returns the button's label so callers can change its text later, as the enable toggle
        /// does.
        /// </summary>
        private Text Button(string title, float x, float y, float width, float height, Action click)
        {
            var go = new GameObject(title, typeof(RectTransform), typeof(Image), typeof(Button));
            var buttonRect = Place(go, rect, x, y, width, height);
            var image = go.GetComponent<Image>();
            // Copies the sprite and image type of the game's button skin when one was found; the
            // tint is always set below.
            if (buttonSkin != null) { image.sprite = buttonSkin.sprite; image.type = buttonSkin.type; }
            image.color = new Color(.32f, .55f, .63f, 1f);
            var button = go.GetComponent<Button>(); button.targetGraphic = image; button.onClick.AddListener(() => click());
            var text = Label(title, buttonRect, 0, 0, width, height, 16); text.alignment = TextAnchor.MiddleCenter;
            return text;
        }
        private Text Label(string title, RectTransform parent, float x, float y, float width, float height, int size)
        {
            var go = new GameObject("Text", typeof(RectTransform), typeof(Text));
            Place(go, parent, x, y, width, height);
            var text = go.GetComponent<Text>();
            text.font = font; text.fontSize = size; text.color = Color.white; text.alignment = TextAnchor.MiddleLeft;
            // Labels ignore raycasts so clicks pass through to the buttons and fields under them.
            text.raycastTarget = false;
            text.horizontalOverflow = HorizontalWrapMode.Overflow; text.verticalOverflow = VerticalWrapMode.Overflow;
            // Only non-empty titles are registered; the status line, the toggle label and the
            // field text start empty because code sets their text later.
            if (title.Length > 0) captions.Add((text, title));
            return text;
        }
        private Image Surface(float x, float y, float width, float height, Color color)
        {
            var go = new GameObject("Panel surface", typeof(RectTransform), typeof(Image));
            Place(go, rect, x, y, width, height);
            // Surfaces ignore raycasts; Build turns raycasts back on only for the title bar so it
            // can receive drags.
            var image = go.GetComponent<Image>(); image.color = color; image.raycastTarget = false;
            return image;
        }
        /// <summary>
        /// Copies the large images of the game's control panel window into this panel as
        /// non-interactive backing, scaled to the same relative position.
        /// </summary>
        private void CopyBackdrop(RectTransform source)
        {
            var sourceRect = source.rect;
            // A zero-sized source would cause division by zero in the anchor maths below.
            if (sourceRect.width <= 0 || sourceRect.height <= 0) return;
            Vector3[] corners = new Vector3[4];
            foreach (var graphic in source.GetComponentsInChildren<Graphic>(true))
            {
                if (!graphic.enabled || !(graphic is Image || graphic is RawImage)) continue;
                var graphicRect = graphic.rectTransform;
                graphicRect.GetWorldCorners(corners);
                var minimum = source.InverseTransformPoint(corners[0]);
                var maximum = source.InverseTransformPoint(corners[2]);
                // Skips graphics covering less than 90% of the source width or 80% of its height,
                // so only window-sized backgrounds are copied.
                if (Mathf.Abs(maximum.x - minimum.x) < sourceRect.width * .9f ||
                    Mathf.Abs(maximum.y - minimum.y) < sourceRect.height * .8f) continue;
                bool visible = true;
                // Checks activeSelf on each transform up to the source, so graphics under an
                // inactive parent are skipped even though GetComponentsInChildren included them.
                for (Transform transform = graphicRect; transform != null && transform != source; transform = transform.parent)
                    if (!transform.gameObject.activeSelf) { visible = false; break; }
                if (!visible) continue;
                var copy = new GameObject("Native window backing", typeof(RectTransform));
                var copyRect = (RectTransform)copy.transform;
                copyRect.SetParent(rect, false);
                // Anchors are the graphic's corners as fractions of the source rect. For a source
                // spanning x -500 to 500 and a graphic starting at -450, anchorMin.x is (-450 +
                // 500) / 1000 = 0.05.
                copyRect.anchorMin = new Vector2((minimum.x - sourceRect.xMin) / sourceRect.width,
                                                 (minimum.y - sourceRect.yMin) / sourceRect.height);
                copyRect.anchorMax = new Vector2((maximum.x - sourceRect.xMin) / sourceRect.width,
                                                 (maximum.y - sourceRect.yMin) / sourceRect.height);
                // Zero offsets make the copy fill exactly its anchor box, so it scales with this
                // 760 by 560 panel.
                copyRect.offsetMin = copyRect.offsetMax = Vector2.zero;
                Graphic target;
                if (graphic is Image sourceImage)
                {
                    var image = copy.AddComponent<Image>();
                    image.sprite = sourceImage.sprite; image.type = sourceImage.type;
                    image.fillCenter = sourceImage.fillCenter; target = image;
                }
                else
                {
                    var sourceRaw = (RawImage)graphic;
                    var raw = copy.AddComponent<RawImage>(); raw.texture = sourceRaw.texture;
                    raw.uvRect = sourceRaw.uvRect; target = raw;
                }
                target.color = graphic.color; target.material = graphic.material; target.raycastTarget = false;
            }
        }
        private static RectTransform Place(GameObject go, RectTransform parent, float x, float y, float width, float height)
        {
            var transform = (RectTransform)go.transform;
            transform.SetParent(parent, false);
            // Pivot and anchors sit at the parent's top-left, so y counts downward from the top
            // edge and is negated.
            transform.pivot = transform.anchorMin = transform.anchorMax = new Vector2(0, 1);
            transform.anchoredPosition = new Vector2(x, -y); transform.sizeDelta = new Vector2(width, height);
            return transform;
        }
        /// <summary>
        /// Clears every list because their entries refer to the destroyed controls; the next Toggle
        /// builds a fresh panel.
        /// </summary>
        private void DestroyPanel() { Close(); if (panel != null) UnityEngine.Object.Destroy(panel); panel = null; rect = null; titleBarDrag = null; updateLabels.Clear(); captions.Clear(); fields.Clear(); draft.Clear(); }
        public void Dispose() { DestroyPanel(); launcher.Dispose(); }
    }

    /// <summary>
    /// Moves the window by the title-bar drag while keeping it on screen; Dragging feeds the
    /// window's Blocking check.
    /// </summary>
    internal sealed class TitleBarDrag : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        internal RectTransform Window;
        internal bool Dragging { get; private set; }
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Dragging = true;
        }
        public void OnDrag(PointerEventData eventData)
        {
            // Only left-button drags that started with OnBeginDrag move the window.
            if (!Dragging || eventData.button != PointerEventData.InputButton.Left) return;
            var layer = (RectTransform)Window.parent;
            var camera = eventData.pressEventCamera;
            // Maps the current and previous pointer positions and the two screen corners into the
            // parent's local space; if any mapping fails, this drag event is ignored.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(layer, eventData.position, camera, out var pointer) ||
                !RectTransformUtility.ScreenPointToLocalPointInRectangle(layer, eventData.position - eventData.delta, camera, out var previous) ||
                !RectTransformUtility.ScreenPointToLocalPointInRectangle(layer, Vector2.zero, camera, out var lower) ||
                !RectTransformUtility.ScreenPointToLocalPointInRectangle(layer, new Vector2(Screen.width, Screen.height), camera, out var upper)) return;
            // New position = current position + pointer movement in parent space.
            var target = (Vector2)Window.localPosition + pointer - previous;
            var bounds = Window.rect;
            // Bounds keep the window's edges between the screen corners.
            float minX = lower.x - bounds.xMin, maxX = upper.x - bounds.xMax;
            float minY = lower.y - bounds.yMin, maxY = upper.y - bounds.yMax;
            // If the window is wider than the screen the range is empty, so it is centred
            // horizontally instead.
            target.x = minX <= maxX ? Mathf.Clamp(target.x, minX, maxX) : (minX + maxX) * .5f;
            // If the window is taller than the screen, the lower bound drops to maxY, which keeps
            // the top edge, and so the title bar, at the screen top.
            target.y = Mathf.Clamp(target.y, Mathf.Min(minY, maxY), maxY);
            // Applies the clamped change as a delta to anchoredPosition, which moves together with
            // localPosition.
            Window.anchoredPosition += target - (Vector2)Window.localPosition;
        }
        public void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Dragging = false;
        }
        /// <summary>
        /// Clears Dragging if the window is hidden mid-drag, since OnEndDrag may then never arrive.
        /// </summary>
        private void OnDisable() { Dragging = false; }
    }

    /// <summary>
    /// Accepts at most one call per frame number: the first call for a frame returns true and later
    /// ones return false. Starting at -1 means frame 0 is accepted.
    /// </summary>
    internal sealed class LauncherClickGate
    {
        private int lastFrame = -1;
        public bool Accept(int frame)
        {
            if (lastFrame == frame) return false;
            lastFrame = frame;
            return true;
        }
    }
}
