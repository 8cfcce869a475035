/*
 * Rewrites what the local player's character visibly wears, slot by slot, by intercepting the
 * equipment display setters. Each Harmony prefix on a VisEquipment Set…Item method sends the
 * incoming item hash through Apply, along with variant and quality for the cape. Apply reads the
 * slot's state and item from CosmeticSlots, and Choose may overwrite the values. Trinkets go
 * through ChooseName with a model name instead. Only the local player's VisEquipment is affected,
 * and only while the plugin is enabled. Refresh re-runs the player's equipment setup and is hooked
 * to inventory changes when the player spawns.
 */
using HarmonyLib;

namespace CosmeticArmor
{
    /// What your character shows, per cosmetic slot.
    /// Cosmetic = the cosmetic item, Armor = what you actually wear, Hidden = nothing.
    internal enum Look { Cosmetic, Armor, Hidden }

    /// The equipment slots that have a cosmetic counterpart.
    internal enum Part { Helmet, Chest, Legs, Cape, Utility, Trinket }

    internal static class Looks
    {
        private static readonly AccessTools.FieldRef<Humanoid, VisEquipment> VisEquipmentRef =
            AccessTools.FieldRefAccess<Humanoid, VisEquipment>("m_visEquipment");

        /// <summary>
        /// False before a local player exists or for any other character's VisEquipment, so those
        /// setters pass through unchanged.
        /// </summary>
        private static bool IsLocal(VisEquipment vis)
        {
            var player = Player.m_localPlayer;
            return player != null && vis != null && VisEquipmentRef(player) == vis;
        }

        /// <summary>
        /// 0 stands for "no item": a null item or one without a drop prefab yields 0.
        /// </summary>
        internal static int HashOf(ItemDrop.ItemData item)
            => item?.m_dropPrefab == null ? 0 : item.m_dropPrefab.name.GetStableHashCode();

        /// What to show for a slot: the cosmetic item or nothing. False when there is nothing to
        /// show from - Cosmetic with an unrecognised item keeps the worn one so it never flickers.
        internal static bool Choose(Look shown, ItemDrop.ItemData cosmetic,
            ref int itemHash, ref int variant, ref int quality)
        {
            // Hidden clears hash and variant and leaves quality as it was.
            if (shown == Look.Hidden)
            {
                itemHash = 0;
                variant = 0;
                return true;
            }

            // Armor, or Cosmetic with an empty slot, falls through to false and leaves every ref
            // value as passed in, so the worn item shows.
            if (shown == Look.Cosmetic && cosmetic != null)
            {
                var hash = HashOf(cosmetic);
                // An item whose prefab hash is 0 cannot be shown, so the worn values are kept.
                if (hash == 0) return false;
                itemHash = hash;
                variant = cosmetic.m_variant;
                quality = cosmetic.m_quality;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The values are changed through the refs inside Choose. Its result only decides whether
        /// to log.
        /// </summary>
        private static void Apply(VisEquipment vis, Part part, ref int itemHash, ref int variant, ref int quality)
        {
            if (!Plugin.Enabled.Value || !IsLocal(vis)) return;

            // The incoming hash is kept so that only real changes are logged.
            var before = itemHash;
            var shown = CosmeticSlots.Shown(part);
            if (Choose(shown, CosmeticSlots.ItemIn(part), ref itemHash, ref variant, ref quality)
                && Plugin.LogLooks.Value && itemHash != before)
                Plugin.Log.LogInfo($"{part} shows {(itemHash == 0 ? "nothing" : CosmeticSlots.ItemIn(part)?.m_dropPrefab?.name)} ({shown})");
        }

        /// <summary>
        /// Calls the player's private SetupVisEquipment with its VisEquipment and false, so a new
        /// state or slot item can take effect without a change in worn equipment.
        /// </summary>
        internal static void Refresh()
        {
            var player = Player.m_localPlayer;
            if (player == null) return;
            var vis = VisEquipmentRef(player);
            if (vis != null)
                Traverse.Create(player).Method("SetupVisEquipment", new[] { typeof(VisEquipment), typeof(bool) })
                    .GetValue(vis, false);
        }

        /// <summary>
        /// For example, Hidden gives "", Cosmetic with a prefab gives that prefab's name, and Armor
        /// or an empty cosmetic slot returns the worn name unchanged.
        /// </summary>
        internal static string ChooseName(Look shown, ItemDrop.ItemData cosmetic, string worn)
        {
            if (shown == Look.Hidden) return "";
            if (shown == Look.Cosmetic && cosmetic?.m_dropPrefab != null) return cosmetic.m_dropPrefab.name;
            return worn;
        }

        [HarmonyPatch(typeof(VisEquipment), "SetHelmetItem")]
        private static class SetHelmetItem
        {
            /// <summary>
            /// Only the hash is patched. v and q are throwaway locals so the shared Apply can be
            /// used, and their changes are discarded.
            /// </summary>
            private static void Prefix(VisEquipment __instance, ref int itemHash)
            { int v = 0, q = 0; Apply(__instance, Part.Helmet, ref itemHash, ref v, ref q); }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetChestItem")]
        private static class SetChestItem
        {
            private static void Prefix(VisEquipment __instance, ref int itemHash)
            { int v = 0, q = 0; Apply(__instance, Part.Chest, ref itemHash, ref v, ref q); }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetLegItem")]
        private static class SetLegItem
        {
            private static void Prefix(VisEquipment __instance, ref int itemHash)
            { int v = 0, q = 0; Apply(__instance, Part.Legs, ref itemHash, ref v, ref q); }
        }

        [HarmonyPatch(typeof(VisEquipment), "SetShoulderItem")]
        private static class SetShoulderItem
        {
            /// <summary>
            /// The cape passes its real variant and quality, so a cosmetic cape keeps its own
            /// variant and quality.
            /// </summary>
            private static void Prefix(VisEquipment __instance, ref int itemHash, ref int variant, ref int quality)
                => Apply(__instance, Part.Cape, ref itemHash, ref variant, ref quality);
        }

        [HarmonyPatch(typeof(VisEquipment), "SetUtilityItem")]
        private static class SetUtilityItem
        {
            private static void Prefix(VisEquipment __instance, ref int itemHash)
            { int v = 0, q = 0; Apply(__instance, Part.Utility, ref itemHash, ref v, ref q); }
        }

        /// Trinkets show through a model name, not an item hash.
        [HarmonyPatch(typeof(VisEquipment), "SetTrinketItem")]
        private static class SetTrinketItem
        {
            private static void Prefix(VisEquipment __instance, ref string name)
            {
                // The same guards as Apply: disabled plugin or another character leaves the name
                // alone.
                if (!Plugin.Enabled.Value || !IsLocal(__instance)) return;

                var before = name;
                name = ChooseName(CosmeticSlots.Shown(Part.Trinket), CosmeticSlots.ItemIn(Part.Trinket), name);
                if (Plugin.LogLooks.Value && name != before)
                    Plugin.Log.LogInfo($"Trinket shows {(string.IsNullOrEmpty(name) ? "nothing" : name)} ({CosmeticSlots.Shown(Part.Trinket)})");
            }
        }

        [HarmonyPatch(typeof(Player), "OnSpawned")]
        private static class WatchInventory
        {
            private static void Postfix(Player __instance)
            {
                if (__instance != Player.m_localPlayer) return;
                var inventory = __instance.GetInventory();
                // Removing before adding keeps exactly one subscription across respawns. The
                // immediate Refresh applies the current looks right away.
                inventory.m_onChanged -= Refresh;
                inventory.m_onChanged += Refresh;
                Refresh();
            }
        }
    }
}
