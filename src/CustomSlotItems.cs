using System;
using System.Reflection;
using ExtraSlots;
using HarmonyLib;

namespace CosmeticArmor
{
    /// <summary>
    /// ExtraSlots asks Slots.IsCustomSlotItem(item) whether an item belongs
    /// in a custom slot. Items that fit only a cosmetic slot are reported as
    /// not custom, so ExtraSlots treats them as normal equipment.
    /// Other custom slot mods are unaffected: their items fit their own slot,
    /// so this only takes items that fit no other custom slot.
    /// </summary>
    internal static class CustomSlotItems
    {
        /// <summary>
        /// Replaceable for tests. Our own cosmetic slots are skipped so only other mods' slots can
        /// claim the item.
        /// </summary>
        internal static Func<ItemDrop.ItemData, bool> FitsOtherCustomSlot = item =>
        {
            foreach (ExtraSlots.Slots.Slot slot in ExtraSlots.Slots.GetCustomSlots(true))
            {
                if (slot == null || Layout.IsOurs(slot.ID))
                {
                    continue;
                }
                if (slot.ItemFits(item))
                {
                    return true;
                }
            }
            return false;
        };

        /// <summary>
        /// Limits the log to the first overridden item each session.
        /// </summary>
        private static bool _changedOnce;

        internal static void Patch(Harmony harmony)
        {
            MethodInfo isCustomSlotItem = AccessTools.Method("ExtraSlots.Slots:IsCustomSlotItem");
            if (isCustomSlotItem == null)
            {
                Plugin.Log.LogWarning("ExtraSlots.Slots.IsCustomSlotItem not found, extra utility slots may stay blocked by the cosmetic slots");
                return;
            }
            harmony.Patch(isCustomSlotItem, postfix: new HarmonyMethod(typeof(CustomSlotItems), nameof(Postfix)));
            Plugin.Log.LogInfo("custom slot check: the cosmetic slots no longer count, extra utility slots work with them");
        }

        internal static void Postfix(ItemDrop.ItemData item, ref bool __result)
        {
            // Only a true result is ever turned to false; items another custom slot accepts keep
            // their true.
            if (!__result || item?.m_shared == null || FitsOtherCustomSlot(item))
            {
                return;
            }
            __result = false;
            if (_changedOnce)
            {
                return;
            }
            _changedOnce = true;
            Plugin.Log?.LogInfo("custom slot check: " + item.m_shared.m_name + " fits only a cosmetic slot, ExtraSlots treats it as normal equipment (first time this session)");
        }
    }
}
