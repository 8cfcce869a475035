/*
 * Runs after ExtraSlots sets up equipment visuals. For the local player only, it blanks the first
 * four custom item visuals whenever the utility part shows anything but Armor: Hidden, or Cosmetic
 * with an item in the slot.
 */
using System;
using ExtraSlots;
using HarmonyLib;

namespace CosmeticArmor
{
    /// <summary>
    /// Clears the custom item visuals ExtraSlots adds to the local player's
    /// equipment while the utility look is not Armor.
    /// </summary>
    internal static class ExtraUtilityLooks
    {
        internal static Action<VisEquipment, int> Clear = (vis, index) => vis.SetCustomItemState(index, "");

        private const int ExtraVisuals = 4;

        [HarmonyPatch(typeof(Humanoid), "SetupVisEquipment")]
        [HarmonyAfter(Plugin.ExtraSlotsGuid)]
        private static class AfterSetup
        {
            private static void Postfix(Humanoid __instance, VisEquipment visEq)
            {
                if (visEq == null || __instance == null || __instance != Player.m_localPlayer || !Plugin.Enabled.Value || !HideExtras())
                {
                    return;
                }
                for (int index = 0; index < ExtraVisuals; index++)
                {
                    Clear(visEq, index);
                }
                // Only the first hiding of the session is logged, unless look logging is on; then
                // every setup is logged.
                if (_loggedOnce && !Plugin.LogLooks.Value)
                {
                    return;
                }
                _loggedOnce = true;
                Plugin.Log.LogInfo("extra utility items hidden (" + CosmeticSlots.Shown(Part.Utility) + ")");
            }
        }

        internal static bool HideExtras()
        {
            return CosmeticSlots.Shown(Part.Utility) != Look.Armor;
        }

        private static bool _loggedOnce;
    }
}
