/*
 * The small button by the game's minimap that opens and closes the settings window. It is built in
 * the layer's top-right corner on first use, and shown only while the game menu is.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace QuavaVex.FastNFurious
{
    internal sealed class MinimapLauncher : IDisposable
    {
        private readonly Action toggle;
        private readonly Action<string> message;
        private readonly LauncherClickGate gate = new LauncherClickGate();
        private GameObject button;
        internal MinimapLauncher(Action toggle, Action<string> message) { this.toggle = toggle; this.message = message; }
        internal bool Blocking => button != null && button.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint((RectTransform)button.transform, Input.mousePosition);
        internal void Update(UIGameMenu menu, RectTransform layer)
        {
            if (button == null)
            {
                if (layer == null) { message("No UI layer to place the launcher in."); return; }
                button = new GameObject("Fast N Furious launcher", typeof(RectTransform), typeof(Image), typeof(Button));
                var rect = (RectTransform)button.transform;
                rect.SetParent(layer, false);
                // Left of the minimap, which fills the corner itself.
                rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(1, 1);
                rect.anchoredPosition = new Vector2(-230, -8); rect.sizeDelta = new Vector2(120, 26);
                var image = button.GetComponent<Image>(); image.color = new Color(.32f, .55f, .63f, 1f);
                var click = button.GetComponent<Button>(); click.targetGraphic = image;
                // Two clicks in one frame would open and close the window at once.
                click.onClick.AddListener(() => { if (gate.Accept(Time.frameCount)) toggle(); });
                var label = new GameObject("Text", typeof(RectTransform), typeof(Text));
                var labelRect = (RectTransform)label.transform;
                labelRect.SetParent(rect, false);
                labelRect.anchorMin = Vector2.zero; labelRect.anchorMax = new Vector2(1, 1); labelRect.sizeDelta = Vector2.zero;
                var text = label.GetComponent<Text>();
                text.text = "Fast N Furious"; text.fontSize = 14; text.alignment = TextAnchor.MiddleCenter; text.raycastTarget = false;
                // The game's own font, borrowed from any label already in the layer.
                text.font = layer.GetComponentsInChildren<Text>(true).FirstOrDefault(other => other.font != null)?.font;
            }
            button.SetActive(menu != null && menu.gameObject.activeInHierarchy);
        }
        public void Dispose() { if (button != null) UnityEngine.Object.Destroy(button); button = null; }
    }
}
