// Working replacement for the ExtraSlots mod, written from what the plugin calls: equipment slots that
// are cells in extra rows of the player's inventory, a few free custom slots for other mods, the
// equipment panel that lays the slots out, and its patches of the game (Harmony id shudnal.ExtraSlots).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

namespace ExtraSlots
{
    [BepInPlugin(Guid, "ExtraSlots", "1.0.0")]
    public class ExtraSlotsPlugin : BaseUnityPlugin
    {
        public const string Guid = "shudnal.ExtraSlots";

        private void Awake() => new Harmony(Guid).PatchAll(typeof(ExtraSlotsPlugin).Assembly);

        /// A player's inventory gets the slots' rows below its own.
        [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
        private static class AddRows
        {
            private static void Postfix(Player __instance) => __instance.GetInventory().m_height = Slots.FirstRow + Slots.Rows;
        }

        /// A slot's cell takes only what the slot fits.
        [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), typeof(ItemDrop.ItemData), typeof(int), typeof(int))]
        private static class OnlyFittingItems
        {
            private static bool Prefix(ItemDrop.ItemData item, int x, int y, ref bool __result)
            {
                Slots.Slot slot = Slots.All.Find(s => s.GridPosition == new Vector2i(x, y));
                if (slot == null || slot.ItemFits(item)) return true;
                __result = false;
                return false;
            }
        }

        /// The body shows the items in the extra utility slots.
        [HarmonyPatch(typeof(Humanoid), "SetupVisEquipment")]
        private static class ShowExtraUtility
        {
            private static void Postfix(Humanoid __instance, VisEquipment visEq)
            {
                List<Slots.Slot> utility = Slots.All.FindAll(s => s.Kind == Slots.Kind.ExtraUtility);
                for (int index = 0; index < utility.Count; index++)
                {
                    Vector2i cell = utility[index].GridPosition;
                    visEq.SetCustomItemState(index, __instance.GetInventory().GetItemAt(cell.x, cell.y)?.m_dropPrefab?.name ?? "");
                }
            }
        }

        /// The player's grid: the panel is laid out the first time, then each slot's element stands on it.
        [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateGui))]
        private static class PlaceElements
        {
            private static void Postfix(InventoryGrid __instance, List<InventoryElement> ___m_elements)
            {
                if (InventoryGui.instance == null || __instance != InventoryGui.instance.m_playerGrid) return;
                if (EquipmentPanel.equipmentBackground == null)
                {
                    EquipmentPanel.Create(__instance.transform);
                    API.UpdateSlots();
                }
                foreach (Slots.Slot slot in Slots.All)
                {
                    InventoryElement element = ___m_elements.Find(e => e.Position == slot.GridPosition);
                    if (element == null) continue;
                    element.gameObject.SetActive(slot.IsActive);
                    var rect = (RectTransform)element.transform;
                    rect.SetParent(EquipmentPanel.equipmentBackground, false);
                    rect.anchorMin = rect.anchorMax = Vector2.zero;
                    rect.anchoredPosition = slot.Position;
                }
            }
        }
    }

    public static class API
    {
        public static bool AddSlot(string slotID, Func<string> getName, Func<ItemDrop.ItemData, bool> itemIsValid, Func<bool> isActive)
            => Slots.Add(slotID, Slots.Kind.Custom, getName, itemIsValid, isActive);

        public static Slots.Slot FindSlot(string slotID) => Slots.All.Find(s => s.ID == slotID);

        /// The game's six armor slots, the two extra utility slots, then the custom slots.
        public static List<Slots.Slot> GetEquipmentSlots() => Slots.All.FindAll(s => s.Kind <= Slots.Kind.Custom);
        public static List<Slots.Slot> GetFoodSlots() => Slots.All.FindAll(s => s.Kind == Slots.Kind.Food);
        public static List<Slots.Slot> GetAmmoSlots() => Slots.All.FindAll(s => s.Kind == Slots.Kind.Ammo);
        public static List<Slots.Slot> GetMiscSlots() => Slots.All.FindAll(s => s.Kind == Slots.Kind.Misc);
        public static List<Slots.Slot> GetQuickSlots() => Slots.All.FindAll(s => s.Kind == Slots.Kind.Quick);

        public static void UpdateSlots()
        {
            EquipmentPanel.SetSlotsPositions();
            EquipmentPanel.UpdateBackground();
        }
    }

    public static class Slots
    {
        internal enum Kind { Armor, ExtraUtility, Custom, Food, Ammo, Misc, Quick }

        internal const int FirstRow = 4, Width = 8, Rows = 4, FreeCustomSlots = 8;

        /// Every slot, its index giving its cell.
        internal static readonly List<Slot> All = new();

        static Slots()
        {
            foreach (ItemType type in new[] { ItemType.Helmet, ItemType.Chest, ItemType.Legs, ItemType.Shoulder, ItemType.Utility, ItemType.Trinket })
                Add(type.ToString(), Kind.Armor, () => type.ToString(), item => item.m_shared.m_itemType == type, () => true);
            foreach (string id in new[] { "ExtraUtility1", "ExtraUtility2" })
                Add(id, Kind.ExtraUtility, () => id, item => item.m_shared.m_itemType == ItemType.Utility && !IsCustomSlotItem(item), () => true);
            foreach ((Kind kind, int count, Func<ItemDrop.ItemData, bool> fits) in new (Kind, int, Func<ItemDrop.ItemData, bool>)[] {
                (Kind.Food, 3, item => item.m_shared.m_itemType == ItemType.Consumable),
                (Kind.Ammo, 3, item => item.m_shared.m_itemType == ItemType.Ammo),
                (Kind.Misc, 2, item => item.m_shared.m_itemType == ItemType.Misc),
                (Kind.Quick, 3, item => true) })
                for (int i = 1; i <= count; i++)
                {
                    string id = kind.ToString() + i;
                    Add(id, kind, () => id, fits, () => true);
                }
        }

        /// False for a taken id, or a custom slot when the free ones are used up.
        internal static bool Add(string id, Kind kind, Func<string> getName, Func<ItemDrop.ItemData, bool> itemIsValid, Func<bool> isActive)
        {
            if (All.Exists(s => s.ID == id) || (kind == Kind.Custom && GetCustomSlots(false).Count >= FreeCustomSlots)) return false;
            All.Add(new Slot(id, kind, new Vector2i(All.Count % Width, FirstRow + All.Count / Width), getName, itemIsValid, isActive));
            return true;
        }

        public static List<Slot> GetCustomSlots(bool onlyActive) => All.FindAll(s => s.Kind == Kind.Custom && (!onlyActive || s.IsActive));

        /// Some active custom slot fits the item.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsCustomSlotItem(ItemDrop.ItemData item) => GetCustomSlots(true).Exists(s => s.ItemFits(item));

        public class Slot
        {
            private readonly Func<string> _getName;
            private readonly Func<ItemDrop.ItemData, bool> _itemIsValid;
            private readonly Func<bool> _isActive;
            private Vector2 _position;
            internal readonly Kind Kind;

            internal Slot(string id, Kind kind, Vector2i gridPosition, Func<string> getName, Func<ItemDrop.ItemData, bool> itemIsValid, Func<bool> isActive)
            {
                ID = id;
                Kind = kind;
                GridPosition = gridPosition;
                _getName = getName;
                _itemIsValid = itemIsValid;
                _isActive = isActive;
            }

            public string ID { get; }
            public string Name => _getName();
            public Vector2i GridPosition { get; }
            public Vector2 Position { get => _position; internal set => _position = value; }
            public bool IsActive => _isActive();
            public ItemDrop.ItemData Item => Player.m_localPlayer?.GetInventory().GetItemAt(GridPosition.x, GridPosition.y);
            public bool ItemFits(ItemDrop.ItemData item) => item?.m_shared != null && _itemIsValid(item);
        }
    }

    public static class EquipmentPanel
    {
        private const float Tile = 70f;
        private const int RowsHigh = 3;

        public static RectTransform equipmentBackground;
        public static RectTransform selectedFrame;

        private static int _columns;

        internal static void Create(Transform parent)
        {
            // In this stub the panel and frame are bare RectTransforms with no image, so nothing
            // is drawn behind the slots, unlike ExtraSlots, whose panel shows a background and a
            // selection frame.
            equipmentBackground = (RectTransform)new GameObject("ExtraSlotsEquipmentBackground", typeof(RectTransform)).transform;
            equipmentBackground.SetParent(parent, false);
            selectedFrame = (RectTransform)new GameObject("ExtraSlotsSelectedFrame", typeof(RectTransform)).transform;
            selectedFrame.SetParent(parent, false);
        }

        /// The active slots on the panel's grid, from its lower left corner: the equipment column by
        /// column three rows high, custom slots last, then a column group each for food, ammo, misc and quick.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetSlotsPositions()
        {
            _columns = 0;
            foreach (List<Slots.Slot> group in new[] { API.GetEquipmentSlots(), API.GetFoodSlots(), API.GetAmmoSlots(), API.GetMiscSlots(), API.GetQuickSlots() })
            {
                List<Slots.Slot> active = group.FindAll(s => s.IsActive);
                for (int i = 0; i < active.Count; i++)
                    active[i].Position = new Vector2(Tile / 2f + (_columns + i / RowsHigh) * Tile, Tile / 2f + (RowsHigh - 1 - i % RowsHigh) * Tile);
                _columns += (active.Count + RowsHigh - 1) / RowsHigh;
            }
        }

        /// Sized from the columns and rows laid out, the frame 26 px larger.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateBackground()
        {
            if (equipmentBackground == null) return;
            equipmentBackground.sizeDelta = new Vector2(_columns * Tile, RowsHigh * Tile);
            selectedFrame.sizeDelta = equipmentBackground.sizeDelta + Vector2.one * 26f;
            selectedFrame.anchoredPosition = equipmentBackground.anchoredPosition;
        }
    }

    public static class VisEquipmentExtensions
    {
        /// What each body shows at each custom item index.
        public static readonly Dictionary<(VisEquipment, int), string> CustomItemStates = new();

        /// <summary>
        /// In this stub the prefab name is only recorded in CustomItemStates, keyed by body and
        /// index, and nothing is attached to the character's model, unlike ExtraSlots, which shows
        /// the item on the body. An empty slot's empty name is stored the same way.
        /// </summary>
        public static void SetCustomItemState(this VisEquipment visEquipment, int index, string prefabName)
            => CustomItemStates[(visEquipment, index)] = prefabName;
    }
}
