// The start: does the host's part, as the game and BepInEx do (load ExtraSlots, then the plugin, on a
// manager object; make the local player and the inventory screen; spawn), then plays one short session
// on items it makes and prints what the character shows.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using ExtraSlots;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using ItemType = ItemDrop.ItemData.ItemType;

namespace CosmeticArmor.Example
{
    /// <summary>
    /// Plays the host's part for the example and the tests: it loads the plugins, spawns
    /// characters, makes items and reads back what the game objects hold.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// Maps each made item's prefab hash back to its name, because VisEquipment holds hashes;
        /// Item fills it and Name reads it.
        /// </summary>
        private static readonly Dictionary<int, string> Prefabs = new();

        public static BaseUnityPlugin Plugin { get; private set; }

        /// BepInEx loads ExtraSlots first, the plugin's hard dependency; the game makes its inventory screen.
        public static void Load()
        {
            // Later calls, for instance one per test, return here, so there is only one plugin
            // instance and one set of settings.
            if (Plugin != null) return;
            var manager = new GameObject("BepInEx_Manager");
            // AddComponent runs each Awake at once, so ExtraSlots has finished its Awake before
            // the plugin's begins.
            manager.AddComponent<ExtraSlotsPlugin>();
            Plugin = manager.AddComponent<CosmeticArmor.Plugin>();
            // Its Awake sets InventoryGui.instance and makes the player grid that OpenGrid, Button
            // and Element go through.
            new GameObject("InventoryGui", typeof(RectTransform), typeof(InventoryGui));
        }

        public static Player Spawn(string name, bool local)
        {
            // Types are added in order, so VisEquipment already exists when Player's Awake looks
            // it up.
            var player = new GameObject(name, typeof(VisEquipment), typeof(Player)).GetComponent<Player>();
            // Set before OnSpawned, so that call already sees this character as the local player.
            if (local) Player.m_localPlayer = player;
            player.OnSpawned();
            return player;
        }

        public static ItemDrop.ItemData Item(string prefab, ItemType type, float weight = 1f, int variant = 0, int quality = 1)
        {
            // For "IronHelmet" the display name is "$item_ironhelmet" and the drop prefab is named
            // IronHelmet, the name the body's hash is made from; registering a prefab again
            // rewrites the same name.
            Prefabs[prefab.GetStableHashCode()] = prefab;
            return new ItemDrop.ItemData
            {
                m_shared = { m_name = "$item_" + prefab.ToLowerInvariant(), m_itemType = type, m_weight = weight },
                m_dropPrefab = new GameObject(prefab),
                m_variant = variant,
                m_quality = quality,
            };
        }

        /// Puts the item into a slot's cell of the player's inventory.
        public static bool PutIn(Player player, string slotId, ItemDrop.ItemData item)
        {
            // ExtraSlots gives the slot's cell, and the result is whatever AddItem answers for
            // that cell.
            Vector2i cell = API.FindSlot(slotId).GridPosition;
            return player.GetInventory().AddItem(item, cell.x, cell.y);
        }

        /// A setting as the host reaches it: binding the bound key again.
        public static void Set(string section, string key, bool value) => Plugin.Config.Bind(section, key, false, "").Value = value;

        /// <summary>
        /// UpdateGui builds the elements on its first call, so Button and Element find nothing
        /// before it has run; call it again to refresh them.
        /// </summary>
        public static void OpenGrid() => InventoryGui.instance.m_playerGrid.UpdateGui(Player.m_localPlayer);

        public static Transform Button(Part part)
        {
            // Slot to cell, cell to element, element to its child CosmeticArmor_Look; a missing
            // child gives null.
            Vector2i cell = API.FindSlot(CosmeticSlots.SlotId(part)).GridPosition;
            return Element(cell).transform.Find("CosmeticArmor_Look");
        }

        /// <summary>
        /// m_elements is private, so Traverse reads it; with no element on the cell the result is
        /// null.
        /// </summary>
        public static InventoryElement Element(Vector2i cell)
            => Traverse.Create(InventoryGui.instance.m_playerGrid).Field<List<InventoryElement>>("m_elements").Value.Find(e => e.Position == cell);

        /// <summary>
        /// 0 is an empty part; a hash not made through Item shows as "?".
        /// </summary>
        public static string Name(int hash) => hash == 0 ? "nothing" : Prefabs.GetValueOrDefault(hash, "?");

        public static string Shows(VisEquipment vis)
            => $"helmet {Name(vis.m_helmetItem)}, chest {Name(vis.m_chestItem)}, legs {Name(vis.m_legItem)}, "
            + $"cape {Name(vis.m_shoulderItem)} (variant {vis.m_shoulderVariant}, quality {vis.m_shoulderQuality}), "
            + $"utility {Name(vis.m_utilityItem)}, trinket {(vis.m_trinketItem == "" ? "nothing" : vis.m_trinketItem)}";
    }

    internal static class Program
    {
        private static void Main()
        {
            Host.Load();
            Player player = Host.Spawn("Player", local: true);
            Player other = Host.Spawn("Other", local: false);

            var ironHelmet = Host.Item("IronHelmet", ItemType.Helmet, 3f);
            // Both characters wear the same item objects, but only the local player holds them in
            // its inventory.
            foreach (ItemDrop.ItemData armor in new[] {
                ironHelmet, Host.Item("IronChest", ItemType.Chest, 10f), Host.Item("IronLegs", ItemType.Legs, 8f),
                Host.Item("WoolCape", ItemType.Shoulder, 4f), Host.Item("StrengthBelt", ItemType.Utility), Host.Item("BronzeTrinket", ItemType.Trinket) })
            {
                player.GetInventory().AddItem(armor);
                player.EquipItem(armor);
                other.EquipItem(armor);
            }
            Console.WriteLine("worn: " + Host.Shows(player.GetComponent<VisEquipment>()));

            var crown = Host.Item("CrownHelmet", ItemType.Helmet, 2f);
            Console.WriteLine($"worn IronHelmet into the cosmetic helmet slot: {Host.PutIn(player, "CosmeticArmor_Helmet", ironHelmet)}");
            Console.WriteLine($"chest piece into the cosmetic helmet slot: {Host.PutIn(player, "CosmeticArmor_Helmet", Host.Item("RobeChest", ItemType.Chest))}");
            // Each part gets an item of its own type; the cape's variant 2 and quality 3 show in
            // the printout if they reach the body.
            foreach ((Part part, ItemDrop.ItemData item) in new[] {
                (Part.Helmet, crown), (Part.Chest, Host.Item("RobeChest", ItemType.Chest)), (Part.Legs, Host.Item("SilkLegs", ItemType.Legs)),
                (Part.Cape, Host.Item("FeatherCape", ItemType.Shoulder, 1f, variant: 2, quality: 3)),
                (Part.Utility, Host.Item("LanternBelt", ItemType.Utility)), (Part.Trinket, Host.Item("GoldTrinket", ItemType.Trinket)) })
                Console.WriteLine($"{item.m_dropPrefab.name} into the cosmetic {part} slot: {Host.PutIn(player, CosmeticSlots.SlotId(part), item)}");
            var torch = Host.Item("TorchBelt", ItemType.Utility);
            Console.WriteLine($"TorchBelt into an extra utility slot: {Host.PutIn(player, "ExtraUtility1", torch)}");

            Console.WriteLine("shows: " + Host.Shows(player.GetComponent<VisEquipment>()));
            Console.WriteLine("other player shows: " + Host.Shows(other.GetComponent<VisEquipment>()));
            Console.WriteLine($"extra utility item shown: '{VisEquipmentExtensions.CustomItemStates[(player.GetComponent<VisEquipment>(), 0)]}'");
            Console.WriteLine($"weight: CrownHelmet {crown.GetWeight()} in its slot, IronHelmet {ironHelmet.GetWeight()}");

            Host.OpenGrid();
            Console.WriteLine("panel: " + string.Join(", ", CosmeticSlots.Parts.Select(p => API.FindSlot(CosmeticSlots.SlotId(p))).Select(s => $"{s.Name} {s.Position}"))
                + $"; background {EquipmentPanel.equipmentBackground.sizeDelta}, title '{EquipmentPanel.equipmentBackground.Find("CosmeticArmor_Title")?.GetComponent<TMPro.TMP_Text>().text}'");
            Console.WriteLine("buttons: " + string.Join(", ", CosmeticSlots.Parts.Select(p => p + " " + Host.Button(p).GetComponentInChildren<TMPro.TMP_Text>(true).text)));

            Host.Set("Debug", "LogLooks", true);
            Transform helmetButton = Host.Button(Part.Helmet);
            // Invoke runs the listeners as a click would; the grid is updated again so the label
            // is read after the click.
            helmetButton.GetComponent<Button>().onClick.Invoke();
            Host.OpenGrid();
            // m_customData is a plain dictionary, so this throws KeyNotFoundException if nothing
            // is stored under LooksKey.
            Console.WriteLine($"clicked Helmet: label {helmetButton.GetComponentInChildren<TMPro.TMP_Text>(true).text}, stored {player.m_customData[CosmeticSlots.LooksKey]}");
            Console.WriteLine("shows: " + Host.Shows(player.GetComponent<VisEquipment>()));
            Host.Set("Debug", "LogLooks", false);

            Host.Set("General", "Enabled", false);
            Console.WriteLine("Enabled off, shows: " + Host.Shows(player.GetComponent<VisEquipment>()));
            Host.Set("General", "Enabled", true);

            // The grave has 8 × 2 = 16 cells; the call is made on the grave with the player's
            // inventory, and the two lists show what moved and what stayed.
            var grave = new Inventory(8, 2);
            grave.MoveInventoryToGrave(player.GetInventory());
            Console.WriteLine("died: the grave holds " + string.Join(", ", grave.GetAllItems().Select(i => i.m_dropPrefab.name))
                + "; stayed with you " + string.Join(", ", player.GetInventory().GetAllItems().Select(i => i.m_dropPrefab.name)));
        }
    }
}
