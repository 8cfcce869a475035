/*
 * Checks how cosmetic slots change what VisEquipment shows. Each part's look is stored in the
 * player's custom data as a comma-separated list, one number per part in CosmeticSlots.Parts
 * order: 0 for Cosmetic, 1 for Armor and 2 for Hidden. A look picks the cosmetic item, the worn
 * armor or nothing, and another player's model stays as equipped. Further tests cover the look
 * buttons on the inventory grid, refresh after an inventory change, hiding of extra utility items,
 * and the LogLooks debug lines.
 */
using System.Collections.Generic;
using CosmeticArmor.Example;
using ExtraSlots;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace CosmeticArmor.Tests
{
    public class LookTests : Session
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets fresh items.
        /// </summary>
        private readonly ItemDrop.ItemData _helmet = Host.Item("IronHelmet", ItemType.Helmet);
        private readonly ItemDrop.ItemData _crown = Host.Item("CrownHelmet", ItemType.Helmet);

        [Fact]
        public void LocalPlayerShowsCosmeticItemsOthersTheirOwn()
        {
            // Index 1 is the chest and 2 means Hidden, so the chest shows nothing even though a
            // robe sits in its cosmetic slot.
            Player.m_customData[CosmeticSlots.LooksKey] = "0,2,0,0,0,0";
            var chest = Host.Item("IronChest", ItemType.Chest);
            var legs = Host.Item("IronLegs", ItemType.Legs);
            var cape = Host.Item("WoolCape", ItemType.Shoulder);
            // Legs get no cosmetic item, so they keep the hash of the worn legs.
            Wear(_helmet, chest, legs, cape);
            var featherCape = Host.Item("FeatherCape", ItemType.Shoulder, variant: 2, quality: 3);
            Host.PutIn(Player, "CosmeticArmor_Helmet", _crown);
            Host.PutIn(Player, "CosmeticArmor_Chest", Host.Item("RobeChest", ItemType.Chest));
            Host.PutIn(Player, "CosmeticArmor_Cape", featherCape);

            Assert.Equal(Hash(_crown), Vis.m_helmetItem);
            Assert.Equal(0, Vis.m_chestItem);
            Assert.Equal(Hash(legs), Vis.m_legItem);
            // The cape takes the cosmetic item's variant and quality as well as its hash.
            Assert.Equal((Hash(featherCape), 2, 3), (Vis.m_shoulderItem, Vis.m_shoulderVariant, Vis.m_shoulderQuality));

            // A non-local player equipping the same helmet shows that helmet, because the local
            // looks do not touch other players.
            Player other = Host.Spawn("Other", local: false);
            other.EquipItem(_helmet);
            Assert.Equal(Hash(_helmet), other.GetComponent<VisEquipment>().m_helmetItem);
        }

        [Fact]
        public void TrinketShowsByModelName()
        {
            // Trinkets are matched by model name, not by hash.
            Wear(Host.Item("BronzeTrinket", ItemType.Trinket));
            Host.PutIn(Player, "CosmeticArmor_Trinket", Host.Item("GoldTrinket", ItemType.Trinket));
            Assert.Equal("GoldTrinket", Vis.m_trinketItem);

            // Two cycles go from Cosmetic to Armor to Hidden, and Hidden leaves the trinket name
            // empty.
            CosmeticSlots.Cycle(Part.Trinket);
            CosmeticSlots.Cycle(Part.Trinket);
            Assert.Equal("", Vis.m_trinketItem);
        }

        [Fact]
        public void LookButtonShowsTheLookAndAClickCyclesIt()
        {
            Wear(_helmet);
            Host.PutIn(Player, "CosmeticArmor_Helmet", _crown);
            Host.OpenGrid();
            Transform button = Host.Button(Part.Helmet);
            // Under the Cosmetic look the button reads Show. The legs have no cosmetic item, so
            // their button reads Armor.
            Assert.Equal("Show", button.GetComponentInChildren<TMP_Text>(true).text);
            Assert.Equal(LookButtons.ColorOf(Look.Cosmetic), button.GetComponent<Image>().color);
            Assert.Equal(LookButtons.Tooltip(Part.Helmet, Look.Cosmetic), button.GetComponent<UITooltip>().m_text);
            Assert.Equal("Armor", Host.Button(Part.Legs).GetComponentInChildren<TMP_Text>(true).text);

            // A click moves the helmet look to Armor, stores 1 at index 0 and puts the worn helmet
            // back on the model.
            button.GetComponent<Button>().onClick.Invoke();
            Assert.Equal("1,0,0,0,0,0", Player.m_customData[CosmeticSlots.LooksKey]);
            Assert.Equal(Hash(_helmet), Vis.m_helmetItem);
            Host.OpenGrid();
            Assert.Equal("Armor", button.GetComponentInChildren<TMP_Text>(true).text);
            InventoryElement element = Host.Element(API.FindSlot("CosmeticArmor_Helmet").GridPosition);
            // While the look is not Cosmetic, the cosmetic item's icon is drawn at 0.35 alpha.
            Assert.Equal(0.35f, element.m_icon.color.a);

            // A grid created apart from the player's equipment panel must get no look button on
            // any of its elements.
            var chestGrid = new GameObject("ChestGrid", typeof(RectTransform), typeof(InventoryGrid)).GetComponent<InventoryGrid>();
            chestGrid.UpdateGui(Player);
            // m_elements is private, so Traverse reads it by name.
            var chestElements = Traverse.Create(chestGrid).Field<List<InventoryElement>>("m_elements").Value;
            Assert.All(chestElements, e => Assert.Null(e.transform.Find("CosmeticArmor_Look")));
        }

        [Fact]
        public void InventoryChangeRefreshesTheLook()
        {
            Wear(_helmet);
            Host.PutIn(Player, "CosmeticArmor_Helmet", _crown);
            Assert.Equal(Hash(_crown), Vis.m_helmetItem);
            // Removing the item straight from the inventory, with no slot call, is enough to bring
            // back the worn helmet.
            Player.GetInventory().RemoveItem(_crown);
            Assert.Equal(Hash(_helmet), Vis.m_helmetItem);
        }

        [Fact]
        public void ExtraUtilityItemsHiddenWhileTheUtilityLookIsNotArmor()
        {
            // With the utility look left at Cosmetic, the local player's first extra utility item
            // shows an empty state.
            Host.PutIn(Player, "ExtraUtility1", Host.Item("TorchBelt", ItemType.Utility));
            Host.PutIn(Player, "CosmeticArmor_Utility", Host.Item("LanternBelt", ItemType.Utility));
            Assert.Equal("", VisEquipmentExtensions.CustomItemStates[(Vis, 0)]);

            // The other player's extra utility item keeps its name, because the local utility look
            // does not apply to it.
            Player other = Host.Spawn("Other", local: false);
            Host.PutIn(other, "ExtraUtility1", Host.Item("TorchBelt", ItemType.Utility));
            other.OnSpawned();
            Assert.Equal("TorchBelt", VisEquipmentExtensions.CustomItemStates[(other.GetComponent<VisEquipment>(), 0)]);

            // One cycle moves the utility look to Armor, and the extra utility item shows again.
            CosmeticSlots.Cycle(Part.Utility);
            Assert.Equal("TorchBelt", VisEquipmentExtensions.CustomItemStates[(Vis, 0)]);
        }

        [Fact]
        public void LogLooksWritesALineForEachLookChange()
        {
            Wear(_helmet);
            // LogLooks is on only inside try; finally turns it off so that later tests log nothing
            // extra.
            Host.Set("Debug", "LogLooks", true);
            try
            {
                string log = Logged(() => { Host.PutIn(Player, "CosmeticArmor_Helmet", _crown); CosmeticSlots.Cycle(Part.Helmet); });
                // Filling the slot logs what the helmet shows and under which look, and cycling
                // logs the new look.
                Assert.Contains("Helmet shows CrownHelmet (Cosmetic)", log);
                Assert.Contains("Helmet look set to Armor", log);
            }
            finally { Host.Set("Debug", "LogLooks", false); }
            // With the setting off, a cycle writes no look line.
            Assert.DoesNotContain("Helmet look set", Logged(() => CosmeticSlots.Cycle(Part.Helmet)));
        }
    }
}
