/*
 * Checks where the cosmetic slots sit on the equipment panel and how the panel is sized around
 * them, under both the plugin's own layout and the ExtraSlots layout. Other tests cover the title
 * drawn above the cosmetic group and what the Enabled switch does to the slots, the panel and the
 * worn look. Settings are changed with Host.Set inside try blocks and restored in finally, so a
 * failed assertion cannot leave them changed for later tests.
 */
using System.Linq;
using CosmeticArmor.Example;
using ExtraSlots;
using TMPro;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace CosmeticArmor.Tests
{
    public class PanelTests : Session
    {
        /// <summary>
        /// Reads the x position from ExtraSlots, so every check follows the layout currently
        /// applied.
        /// </summary>
        private static float X(string id) => API.FindSlot(id).Position.x;

        [Fact]
        public void CosmeticGroupStandsRightOfTheOtherSlotsAndThePanelGrows()
        {
            Host.OpenGrid();
            API.UpdateSlots();
            // The rightmost x among all equipment and quick slots that do not belong to this
            // plugin.
            float others = API.GetEquipmentSlots().Concat(API.GetQuickSlots()).Where(s => !Layout.IsOurs(s.ID)).Max(s => s.Position.x);
            Assert.All(CosmeticSlots.Parts, part => Assert.True(X(CosmeticSlots.SlotId(part)) > others));
            // The six parts form two columns of three, 70 apart at 539 and 609, while the food
            // slots stay at 245.
            Assert.Equal(new[] { 539f, 539f, 539f, 609f, 609f, 609f }, CosmeticSlots.Parts.Select(p => X(CosmeticSlots.SlotId(p))));
            Assert.Equal(245f, X("Food1"));
            // The background grows to 644 by 230, and the selection frame is 26 larger in each
            // direction at 670 by 256.
            Assert.Equal(new Vector2(644f, 230f), EquipmentPanel.equipmentBackground.sizeDelta);
            Assert.Equal(new Vector2(670f, 256f), EquipmentPanel.selectedFrame.sizeDelta);
            // In the plugin's own layout the slot name is the bare part name.
            Assert.Equal("Helmet", API.FindSlot("CosmeticArmor_Helmet").Name);

            // Under the ExtraSlots layout the helmet moves to x 175, food moves to 385, the
            // background is 630 by 210 and slot names gain a Cosmetic prefix.
            Host.Set("Layout", "UseExtraSlotsLayout", true);
            try
            {
                Assert.Equal(175f, X("CosmeticArmor_Helmet"));
                Assert.Equal(385f, X("Food1"));
                Assert.Equal(new Vector2(630f, 210f), EquipmentPanel.equipmentBackground.sizeDelta);
                Assert.Equal("Cosmetic helmet", API.FindSlot("CosmeticArmor_Helmet").Name);
            }
            finally { Host.Set("Layout", "UseExtraSlotsLayout", false); }
        }

        [Fact]
        public void TitleStandsAboveTheGroupWhileShown()
        {
            Host.OpenGrid();
            // The title is a child of the equipment background and is found by name.
            Transform title = EquipmentPanel.equipmentBackground.Find("CosmeticArmor_Title");
            Assert.True(title.gameObject.activeSelf);
            Assert.Equal("Cosmetic", title.GetComponent<TMP_Text>().text);
            Vector3[] helmet = Corners(Host.Element(API.FindSlot("CosmeticArmor_Helmet").GridPosition).transform);
            Vector3[] cape = Corners(Host.Element(API.FindSlot("CosmeticArmor_Cape").GridPosition).transform);
            Vector3[] box = Corners(title);
            // World corners run bottom-left, top-left, top-right, bottom-right, so the title's
            // bottom edge must sit Title.Lift above the helmet's top edge, to three decimals.
            Assert.Equal(helmet[1].y + Title.Lift, box[0].y, 3);
            // The title's horizontal centre must match the midpoint between the helmet's left edge
            // and the cape's right edge.
            Assert.Equal((helmet[0].x + cape[2].x) / 2f, (box[0].x + box[2].x) / 2f, 3);

            Host.Set("Layout", "ShowTitle", false);
            try
            {
                // Hiding the title drops the background height from 230 to 210 without a redraw;
                // the title itself is checked after the grid is drawn again.
                Assert.Equal(210f, EquipmentPanel.equipmentBackground.sizeDelta.y);
                Host.OpenGrid();
                Assert.False(title.gameObject.activeSelf);
            }
            finally { Host.Set("Layout", "ShowTitle", true); }
            Host.OpenGrid();
            Assert.True(title.gameObject.activeSelf);
        }

        [Fact]
        public void EnabledOffRestoresTheWornLookAndHidesTheSlots()
        {
            var helmet = Host.Item("IronHelmet", ItemType.Helmet);
            Wear(helmet);
            var crown = Host.Item("CrownHelmet", ItemType.Helmet);
            Host.PutIn(Player, "CosmeticArmor_Helmet", crown);
            Host.OpenGrid();
            // Turning Enabled off restores the worn helmet and deactivates the slot; after a
            // redraw the slot's element and the title are hidden, and the cosmetic item stays in
            // the inventory.
            Host.Set("General", "Enabled", false);
            try
            {
                Assert.Equal(Hash(helmet), Vis.m_helmetItem);
                Assert.False(API.FindSlot("CosmeticArmor_Helmet").IsActive);
                Host.OpenGrid();
                Assert.False(Host.Element(API.FindSlot("CosmeticArmor_Helmet").GridPosition).gameObject.activeSelf);
                Assert.False(EquipmentPanel.equipmentBackground.Find("CosmeticArmor_Title").gameObject.activeSelf);
                Assert.True(Player.GetInventory().ContainsItem(crown));
            }
            finally { Host.Set("General", "Enabled", true); }
            // Turning Enabled back on restores the cosmetic look without a redraw.
            Assert.Equal(Hash(crown), Vis.m_helmetItem);
        }

        /// <summary>
        /// Returns the four world corners of a UI element; the cast throws if the transform is not
        /// a RectTransform.
        /// </summary>
        private static Vector3[] Corners(Transform transform)
        {
            var corners = new Vector3[4];
            ((RectTransform)transform).GetWorldCorners(corners);
            return corners;
        }
    }
}
