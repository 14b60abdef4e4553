/*
 * The plug-in the mod loader creates. It binds the settings, runs the settings window every frame
 * and tells the game when the window holds the pointer or the keyboard, so the world ignores them.
 */
using BepInEx;
using BepInEx.Configuration;
using System.Collections.Generic;

namespace QuavaVex.FastNFurious
{
    [BepInPlugin("QuavaVex.FastNFurious", "Fast N Furious", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        private FastWindow window;
        /// <summary>
        /// Every config entry, in the order bound.
        /// </summary>
        internal IEnumerable<ConfigEntryBase> Settings => PluginConfig.All;
        private void Awake() { PluginConfig.Bind(Config); window = new FastWindow(this); }
        private void Update()
        {
            window.Update(UIRoot.instance?.uiGame);
            // The game clears both flags each frame, so they are set again every frame they hold.
            if (window.Blocking) VFInput.onGUI = true;
            if (window.Editing) VFInput.inputing = true;
        }
        private void OnDestroy() { window.Dispose(); }
        /// <summary>
        /// Exceptions are left to the caller, which reports them in the window.
        /// </summary>
        internal void Apply(Dictionary<ConfigEntryBase, object> draft)
        {
            foreach (var pair in draft) pair.Key.BoxedValue = pair.Value;
            Config.Save();
        }
        internal static bool IsLauncher(ConfigEntryBase entry) => entry == PluginConfig.EjectorMultiplier || entry == PluginConfig.SiloMultiplier;
    }
}
