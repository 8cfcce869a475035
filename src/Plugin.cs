/*
 * Entry point that binds the configuration, registers the cosmetic slots with ExtraSlots and
 * applies every Harmony patch. Awake binds all entries first, then registers the slots, then
 * patches. The attribute patches in this assembly come from PatchAll; Layout and CustomSlotItems
 * patch through explicit calls. Changing the layout options or Enabled asks ExtraSlots to rebuild
 * its slots, and Enabled also refreshes the character's looks.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using ExtraSlots;
using HarmonyLib;
using System.Reflection;

namespace CosmeticArmor
{
    /// <summary>
    /// BepInEx refuses to load this plugin without ExtraSlots, or when any plugin listed below is
    /// present.
    /// </summary>
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency(ExtraSlotsGuid, BepInDependency.DependencyFlags.HardDependency)]
    // Other wardrobe mods that change the same looks.
    [BepInIncompatibility("Transmog")]
    [BepInIncompatibility("vanity")]
    [BepInIncompatibility("vktr.vanityoutfit")]
    [BepInIncompatibility("advize.Armoire")]
    public class Plugin : BaseUnityPlugin
    {
        public const string ModGuid = "eldero.CosmeticArmor";
        public const string ModName = "CosmeticArmor";
        public const string ModVersion = "1.0.2";
        /// <summary>
        /// Used both for the dependency and for HarmonyAfter ordering in the GUI and weight
        /// patches.
        /// </summary>
        internal const string ExtraSlotsGuid = "shudnal.ExtraSlots";

        /// <summary>
        /// Shared logger that the other classes write through.
        /// </summary>
        internal static ManualLogSource Log;

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> ToGrave;
        internal static ConfigEntry<bool> LogLooks;
        internal static ConfigEntry<bool> UseExtraSlotsLayout;
        internal static ConfigEntry<bool> ShowTitle;

        private void Awake()
        {
            Log = Logger;

            Enabled = Config.Bind("General", "Enabled", true,
                "Cosmetic slots change how your armor looks. Off shows your worn armor again and hides the slots (their items stay safe in your inventory).");
            ToGrave = Config.Bind("General", "CosmeticItemsToGrave", false,
                "Off: cosmetic items stay with you when you die. On: they go to your grave like everything else (anything that does not fit stays with you).");
            UseExtraSlotsLayout = Config.Bind("Layout", "UseExtraSlotsLayout", false,
                "Fallback. Off: the cosmetic slots sit in their own group to the right of the food slots. "
                + "On: ExtraSlots places them itself, in the armor grid with its other slots (use this if the group looks wrong after an ExtraSlots update).");
            // Slot placement depends on this option, so ExtraSlots rebuilds its slots whenever it
            // changes.
            UseExtraSlotsLayout.SettingChanged += (_, _) => API.UpdateSlots();
            ShowTitle = Config.Bind("Layout", "ShowTitle", true,
                "Shows a \"Cosmetic\" title above the cosmetic group (the panel gets a little taller at the top). "
                + "Off: no title, the panel keeps ExtraSlots' height.");
            ShowTitle.SettingChanged += (_, _) => API.UpdateSlots();
            LogLooks = Config.Bind("Debug", "LogLooks", false,
                "Writes a log line whenever a cosmetic slot changes what your character shows.");
            // Turning Enabled off rebuilds the slots and calls Looks.Refresh, so the worn armor
            // can show again without waiting for the next equipment change.
            Enabled.SettingChanged += (_, _) => { API.UpdateSlots(); Looks.Refresh(); };

            CosmeticSlots.Register();

            var harmony = new Harmony(ModGuid);
            harmony.PatchAll(Assembly.GetExecutingAssembly());
            // These two classes patch through explicit calls instead of attributes, so PatchAll
            // does not cover them.
            Layout.Patch(harmony);
            CustomSlotItems.Patch(harmony);

            Log.LogInfo($"{ModName} {ModVersion} loaded");
        }
    }
}
