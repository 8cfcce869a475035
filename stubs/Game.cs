// Stand-in for the game's own classes (global namespace): items, the player and what its body shows,
// inventories and the inventory screen, plainly, with the members the plugin and the host's part use.
// Methods that Harmony patches are never inlined, so each patch takes effect.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public struct Vector2i
{
    public int x, y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
    public override bool Equals(object obj) => obj is Vector2i other && this == other;
    public override int GetHashCode() => x * 397 ^ y;
}

public static class StringExtensionMethods
{
    /// The same number for the same text in every run (FNV-1a), unlike string.GetHashCode.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = (int)2166136261;
            foreach (char c in str) hash = (hash ^ c) * 16777619;
            return hash;
        }
    }
}

public class ItemDrop
{
    public class ItemData
    {
        public SharedData m_shared = new();
        public GameObject m_dropPrefab;
        public int m_variant;
        public int m_quality = 1;
        public int m_stack = 1;
        public Vector2i m_gridPos;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetWeight() => m_shared.m_weight * m_stack;

        public class SharedData
        {
            public string m_name;
            public ItemType m_itemType;
            public float m_weight;
        }

        public enum ItemType { Material, Consumable, Ammo, Misc, Helmet, Chest, Legs, Shoulder, Utility, Trinket }
    }
}

public class Humanoid : MonoBehaviour
{
    protected Inventory m_inventory = new(8, 4);
    protected VisEquipment m_visEquipment;

    protected ItemDrop.ItemData m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_trinketItem;

    /// The body is a VisEquipment added to the same object before the character.
    protected void Awake() => m_visEquipment = GetComponent<VisEquipment>();

    public Inventory GetInventory() => m_inventory;

    /// Wears the item in the place its type takes, and the body shows it.
    public void EquipItem(ItemDrop.ItemData item)
    {
        // Sets no m_equipped flag and unequips nothing first, as the game's EquipItem does; here a
        // new item of a type simply replaces the old one in its field.
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Helmet: m_helmetItem = item; break;
            case ItemDrop.ItemData.ItemType.Chest: m_chestItem = item; break;
            case ItemDrop.ItemData.ItemType.Legs: m_legItem = item; break;
            case ItemDrop.ItemData.ItemType.Shoulder: m_shoulderItem = item; break;
            case ItemDrop.ItemData.ItemType.Utility: m_utilityItem = item; break;
            case ItemDrop.ItemData.ItemType.Trinket: m_trinketItem = item; break;
        }
        SetupVisEquipment(m_visEquipment, false);
    }

    public bool IsItemEquiped(ItemDrop.ItemData item)
        => item != null && new[] { m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem, m_trinketItem }.Contains(item);

    private static int Hash(ItemDrop.ItemData item) => item?.m_dropPrefab == null ? 0 : item.m_dropPrefab.name.GetStableHashCode();

    /// Tells the body each worn item: its prefab hash (0 for none), the trinket by prefab name ("" for none).
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void SetupVisEquipment(VisEquipment visEq, bool isRagdoll)
    {
        visEq.SetHelmetItem(Hash(m_helmetItem));
        visEq.SetChestItem(Hash(m_chestItem));
        visEq.SetLegItem(Hash(m_legItem));
        visEq.SetShoulderItem(Hash(m_shoulderItem), m_shoulderItem?.m_variant ?? 0, m_shoulderItem?.m_quality ?? 0);
        visEq.SetUtilityItem(Hash(m_utilityItem));
        visEq.SetTrinketItem(m_trinketItem?.m_dropPrefab?.name ?? "");
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public Dictionary<string, string> m_customData = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned() => SetupVisEquipment(m_visEquipment, false);
}

/// What the body shows, per part.
public class VisEquipment : MonoBehaviour
{
    public int m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_shoulderVariant, m_shoulderQuality, m_utilityItem;
    public string m_trinketItem = "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetHelmetItem(int itemHash) => m_helmetItem = itemHash;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetChestItem(int itemHash) => m_chestItem = itemHash;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetLegItem(int itemHash) => m_legItem = itemHash;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetShoulderItem(int itemHash, int variant, int quality)
    {
        m_shoulderItem = itemHash;
        m_shoulderVariant = variant;
        m_shoulderQuality = quality;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetUtilityItem(int itemHash) => m_utilityItem = itemHash;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetTrinketItem(string name) => m_trinketItem = name;
}

public class Inventory
{
    public int m_width, m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    public Action m_onChanged;

    public Inventory(int width, int height) { m_width = width; m_height = height; }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    /// Into the first free cell, row by row; false when none takes it.
    public bool AddItem(ItemDrop.ItemData item)
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (AddItem(item, x, y)) return true;
        return false;
    }

    /// Puts the item in a free cell; an item of this inventory moves there.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool AddItem(ItemDrop.ItemData item, int x, int y)
    {
        if (x < 0 || y < 0 || x >= m_width || y >= m_height || GetItemAt(x, y) != null) return false;
        if (!m_inventory.Contains(item)) m_inventory.Add(item);
        item.m_gridPos = new Vector2i(x, y);
        Changed(false, false);
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (!m_inventory.Remove(item)) return false;
        Changed(false, false);
        return true;
    }

    public ItemDrop.ItemData GetItemAt(int x, int y) => m_inventory.Find(i => i.m_gridPos == new Vector2i(x, y));

    public bool ContainsItem(ItemDrop.ItemData item) => m_inventory.Contains(item);

    /// The stand-in does not use the two flags the plugin passes.
    private void Changed(bool a, bool b) => m_onChanged?.Invoke();

    /// Called on the grave's inventory: takes every item from the dead one's; what does not fit is lost.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveInventoryToGrave(Inventory original)
    {
        foreach (ItemDrop.ItemData item in original.m_inventory.ToList())
        {
            original.m_inventory.Remove(item);
            AddItem(item);
        }
        original.Changed(false, false);
    }
}

public class UITooltip : MonoBehaviour
{
    public string m_text = "";
    public string m_topic = "";
    public GameObject m_tooltipPrefab;
}

/// <summary>
/// A component on each cell's object here; in the game the grid's elements are a plain class nested
/// in InventoryGrid.
/// </summary>
public class InventoryElement : MonoBehaviour
{
    public Vector2i Position;
    public Image m_icon;
    public TMP_Text m_quality;
    public UITooltip m_tooltip;
}

public class InventoryGrid : MonoBehaviour
{
    private const float Tile = 70f;
    private static readonly TMP_FontAsset Font = new() { name = "GameFont" };
    private static readonly GameObject TooltipPrefab = new("InventoryTooltip");

    private readonly List<InventoryElement> m_elements = new();

    /// Keeps one element per cell of the player's inventory, showing the item that lies there.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateGui(Player player)
    {
        Inventory inventory = player.GetInventory();
        if (m_elements.Count != inventory.m_width * inventory.m_height)
        {
            m_elements.ForEach(e => e.transform.SetParent(null, false));
            m_elements.Clear();
            for (int y = 0; y < inventory.m_height; y++)
                for (int x = 0; x < inventory.m_width; x++)
                    m_elements.Add(CreateElement(x, y));
        }
        foreach (InventoryElement element in m_elements)
        {
            ItemDrop.ItemData item = inventory.GetItemAt(element.Position.x, element.Position.y);
            element.m_icon.enabled = item != null;
            element.m_icon.color = Color.white;
            element.m_quality.text = item == null ? "" : item.m_quality.ToString();
        }
    }

    private InventoryElement CreateElement(int x, int y)
    {
        var go = new GameObject("Element", typeof(RectTransform), typeof(InventoryElement), typeof(UITooltip));
        var rect = (RectTransform)go.transform;
        rect.SetParent(transform, false);
        rect.sizeDelta = new Vector2(64f, 64f);
        rect.anchoredPosition = new Vector2(x * Tile, -y * Tile);
        var element = go.GetComponent<InventoryElement>();
        element.Position = new Vector2i(x, y);
        element.m_icon = Child(rect, "icon").AddComponent<Image>();
        element.m_quality = Child(rect, "quality").AddComponent<TextMeshProUGUI>();
        element.m_quality.font = Font;
        element.m_tooltip = go.GetComponent<UITooltip>();
        element.m_tooltip.m_tooltipPrefab = TooltipPrefab;
        return element;
    }

    private static GameObject Child(Transform parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public InventoryGrid m_playerGrid;

    private void Awake()
    {
        instance = this;
        m_playerGrid = new GameObject("PlayerGrid", typeof(RectTransform), typeof(InventoryGrid)).GetComponent<InventoryGrid>();
        m_playerGrid.transform.SetParent(transform, false);
    }
}
