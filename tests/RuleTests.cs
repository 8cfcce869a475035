/*
 * Checks the plugin's rules on their own: reading and writing per-part looks, the order in which a
 * look cycles, how Looks.Choose and ChooseName decide what to render, and how Layout plans slot
 * positions and grows a panel. Most tests call static methods directly with hand-built inputs
 * rather than going through the inventory.
 */
using System.Collections.Generic;
using CosmeticArmor.Example;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace CosmeticArmor.Tests
{
    public class RuleTests : Session
    {
        [Fact]
        public void StoredLooksFallBackToCosmeticAndKeepOneEntryPerPart()
        {
            Assert.Equal(Look.Cosmetic, CosmeticSlots.GetLook(Part.Helmet));
            // The stored string is too short and holds a non-number and an out-of-range value: 2
            // still reads as Hidden, while x, 7 and the missing entries all fall back to Cosmetic.
            Player.m_customData[CosmeticSlots.LooksKey] = "2,x,7";
            Assert.Equal(new[] { Look.Hidden, Look.Cosmetic, Look.Cosmetic, Look.Cosmetic }, new[] {
                CosmeticSlots.GetLook(Part.Helmet), CosmeticSlots.GetLook(Part.Chest), CosmeticSlots.GetLook(Part.Legs), CosmeticSlots.GetLook(Part.Cape) });
            // Writing one look rewrites the whole string with exactly one entry per part: 2 stays
            // at index 0, the bad and missing entries become 0, and Armor (1) lands at index 5.
            CosmeticSlots.SetLook(Part.Trinket, Look.Armor);
            Assert.Equal("2,0,0,0,0,1", Player.m_customData[CosmeticSlots.LooksKey]);
        }

        [Fact]
        public void NextCyclesShowArmorHideAndSkipsShowWithoutAnItem()
        {
            // The cycle runs Cosmetic, Armor, Hidden and back again. The second argument says
            // whether a cosmetic item exists; without one, Hidden skips Cosmetic and goes to
            // Armor.
            Assert.Equal(Look.Armor, CosmeticSlots.Next(Look.Cosmetic, true));
            Assert.Equal(Look.Hidden, CosmeticSlots.Next(Look.Armor, true));
            Assert.Equal(Look.Hidden, CosmeticSlots.Next(Look.Armor, false));
            Assert.Equal(Look.Cosmetic, CosmeticSlots.Next(Look.Hidden, true));
            Assert.Equal(Look.Armor, CosmeticSlots.Next(Look.Hidden, false));
        }

        [Fact]
        public void ChooseShowsNothingWhenHiddenAndKeepsTheWornLookWithoutAPrefab()
        {
            int hash = 5, variant = 1, quality = 2;
            // Hidden returns true and sets hash and variant to 0 even with no item.
            Assert.True(Looks.Choose(Look.Hidden, null, ref hash, ref variant, ref quality));
            Assert.Equal((0, 0), (hash, variant));

            hash = 5;
            var noPrefab = new ItemDrop.ItemData { m_shared = { m_itemType = ItemType.Helmet } };
            // An item built without a prefab, or any item under the Armor look, makes Choose
            // return false and leaves the hash at 5.
            Assert.False(Looks.Choose(Look.Cosmetic, noPrefab, ref hash, ref variant, ref quality));
            Assert.False(Looks.Choose(Look.Armor, Host.Item("CrownHelmet", ItemType.Helmet), ref hash, ref variant, ref quality));
            Assert.Equal(5, hash);

            // ChooseName follows the same rules: Hidden gives an empty name, and an item without a
            // prefab keeps the worn name.
            Assert.Equal("", Looks.ChooseName(Look.Hidden, null, "Worn"));
            Assert.Equal("Worn", Looks.ChooseName(Look.Cosmetic, noPrefab, "Worn"));
        }

        [Fact]
        public void AnItemOfTheSameTypeOutsideTheSlotIsNoCosmeticItem()
        {
            Host.PutIn(Player, "CosmeticArmor_Helmet", Host.Item("CrownHelmet", ItemType.Helmet));
            // Only the item actually in the slot counts; an equal item elsewhere is not a cosmetic
            // item.
            Assert.False(CosmeticSlots.IsCosmeticItem(Host.Item("CrownHelmet", ItemType.Helmet)));
        }

        /// <summary>
        /// Equipment set to false marks a non-equipment slot, such as a food slot.
        /// </summary>
        private static Layout.SlotPos Slot(string id, float x, float y, bool equipment = true) => new() { Id = id, Pos = new Vector2(x, y), Equipment = equipment };

        [Fact]
        public void PlanMovesNothingOffTheGridOnSharedCellsOrWithoutATile()
        {
            // Helmet and chest sit 70 apart in one column, and the cosmetic helmet is one step to
            // the right, so with a pitch of 70 a plan is produced.
            var grid = new List<Layout.SlotPos> { Slot("Helmet", 0, 0), Slot("Chest", 0, -70), Slot("CosmeticArmor_Helmet", 70, 0) };
            Assert.NotEmpty(Layout.Plan(grid, 70f, out _));
            // The plan is empty with a pitch of 0, with a slot off the 70 grid at 100 by -30, or
            // with two food slots at 140 and 140.3 sharing one cell, and in that last case width
            // comes out 0.
            Assert.Empty(Layout.Plan(grid, 0f, out _));
            Assert.Empty(Layout.Plan(new List<Layout.SlotPos>(grid) { Slot("Odd", 100, -30) }, 70f, out _));
            Assert.Empty(Layout.Plan(new List<Layout.SlotPos>(grid) { Slot("Food1", 140, 0, false), Slot("Food2", 140.3f, 0, false) }, 70f, out float width));
            Assert.Equal(0f, width);

            // Two slots 30 and 40 apart share no row or column, and Pitch returns the 70 that was
            // passed in.
            Assert.Equal(70f, Layout.Pitch(new List<Layout.SlotPos> { Slot("A", 0, 0), Slot("B", 30, 40) }, 70f));
        }

        [Fact]
        public void GrowKeepsTheLowerLeftCornerOfACentredPanel()
        {
            // The size grows by 84 by 20 to 184 by 70. With a centred pivot the position moves by
            // half the growth, to 52 by 20, so the lower-left corner stays at -40 by -15.
            Layout.Grow(new Vector2(100, 50), new Vector2(10, 10), new Vector2(0.5f, 0.5f), 84, 20, out Vector2 size, out Vector2 pos);
            Assert.Equal(new Vector2(184, 70), size);
            Assert.Equal(new Vector2(52, 20), pos);
        }
    }
}
