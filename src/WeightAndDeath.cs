/*
 * Makes cosmetic items weightless and, unless configured otherwise, keeps them out of the grave on
 * death. The weight postfix runs last, after ExtraSlots, and zeroes the result for cosmetic items.
 * The grave prefix collects the cosmetic items, removes them from the player's item list unless
 * grave mode is on, and hands the list to the postfix through Harmony's __state. The postfix puts
 * back every item that is missing from the player and, in grave mode, also not in the grave, then
 * marks the inventory changed.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;

namespace CosmeticArmor
{
    internal static class WeightAndDeath
    {
        /// Weight: cosmetic items cost nothing, whatever they are made of.
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetWeight))]
        [HarmonyAfter(Plugin.ExtraSlotsGuid)]
        [HarmonyPriority(Priority.Last)]
        private static class NoWeight
        {
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                // Weightless items skip the IsCosmeticItem check.
                if (__result != 0f && CosmeticSlots.IsCosmeticItem(__instance)) __result = 0f;
            }
        }

        /// <summary>
        /// A replaceable delegate. By default it yields the local player's inventory, or null when
        /// there is no player.
        /// </summary>
        internal static Func<Inventory> PlayerInventory = () => Player.m_localPlayer?.GetInventory();

        private static readonly AccessTools.FieldRef<Inventory, List<ItemDrop.ItemData>> ItemsRef =
            AccessTools.FieldRefAccess<Inventory, List<ItemDrop.ItemData>>("m_inventory");

        /// <summary>
        /// Invokes the private Changed(false, false) so the inventory registers items that were
        /// added straight to its list.
        /// </summary>
        private static readonly Action<Inventory> Changed = inventory =>
            Traverse.Create(inventory).Method("Changed", new[] { typeof(bool), typeof(bool) }).GetValue(false, false);

        /// Death: by default the grave takes everything except the cosmetic items.
        /// Toggle in the config to send them to the grave too.
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.MoveInventoryToGrave))]
        [HarmonyPriority(Priority.VeryHigh)]
        private static class KeepOnDeath
        {
            private static void Prefix(Inventory original, ref List<ItemDrop.ItemData> __state)
            {
                // Only the player's own inventory is handled. Other graves run untouched with
                // __state left null.
                if (original == null || original != PlayerInventory()) return;
                var cosmetic = CosmeticSlots.CosmeticItems();
                // Stored even in grave mode, so the postfix can recover items the grave could not
                // hold.
                __state = cosmetic;
                if (cosmetic.Count == 0 || Plugin.ToGrave.Value) return;
                // Removes the items from the private list directly, so the grave move never sees
                // them.
                ItemsRef(original).RemoveAll(cosmetic.Contains);
            }

            private static void Postfix(Inventory __instance, Inventory original, List<ItemDrop.ItemData> __state)
            {
                // Null for other inventories, and empty when the player had no cosmetic items.
                if (__state == null || __state.Count == 0) return;
                var stash = ItemsRef(original);
                var kept = 0;
                foreach (var item in __state)
                {
                    // Still with the player, so nothing to restore.
                    if (stash.Contains(item)) continue;
                    // In grave mode anything that did not make it into the grave (it was full)
                    // stays with you rather than vanishing.
                    if (Plugin.ToGrave.Value && __instance.ContainsItem(item)) continue;
                    stash.Add(item);
                    kept++;
                }
                // For example, grave mode with 3 cosmetic items where the grave took 2 gives kept
                // = 1 and logs "2 … went to the grave, 1 stayed". In keep mode every removed item
                // is re-added, so kept equals the count.
                if (kept > 0) Changed(original);
                Plugin.Log.LogInfo(Plugin.ToGrave.Value
                    ? $"death: {__state.Count - kept} cosmetic item(s) went to the grave, {kept} stayed with you"
                    : $"death: {kept} cosmetic item(s) stayed with you");
            }
        }
    }
}
