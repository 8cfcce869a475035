/*
 * Checks, through the example host, what happens to items in the plugin's cosmetic slots: the
 * weight they report, and where they go when the player's inventory moves to a grave, asserting on
 * the items and on the log text that Logged returns.
 */
using System.Linq;
using CosmeticArmor.Example;
using ExtraSlots;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace CosmeticArmor.Tests
{
    public class InventoryTests : Session
    {
        private readonly ItemDrop.ItemData _crown = Host.Item("CrownHelmet", ItemType.Helmet, 2f);
        private readonly ItemDrop.ItemData _robe = Host.Item("RobeChest", ItemType.Chest, 5f);
        private readonly ItemDrop.ItemData _wood = Host.Item("Wood", ItemType.Material);

        [Fact]
        public void CosmeticItemWeighsNothing()
        {
            Host.PutIn(Player, "CosmeticArmor_Helmet", _crown);
            var spare = Host.Item("CrownHelmet", ItemType.Helmet, 2f);
            spare.m_stack = 3;
            Player.GetInventory().AddItem(spare);
            // The spare is the same prefab outside a slot and weighs 2 × 3 = 6, so the zero comes
            // from the slot, not from the item kind.
            Assert.Equal(0f, _crown.GetWeight());
            Assert.Equal(6f, spare.GetWeight());
        }

        [Fact]
        public void CosmeticItemsStayWithYouOnDeath()
        {
            Player.GetInventory().AddItem(_wood);
            Host.PutIn(Player, "CosmeticArmor_Helmet", _crown);
            Host.PutIn(Player, "CosmeticArmor_Chest", _robe);
            var grave = new Inventory(8, 4);
            string log = Logged(() => grave.MoveInventoryToGrave(Player.GetInventory()));
            // Only the wood moves; both cosmetic items are still in their slots.
            Assert.Equal(new[] { _wood }, grave.GetAllItems());
            Assert.Same(_crown, API.FindSlot("CosmeticArmor_Helmet").Item);
            Assert.Same(_robe, API.FindSlot("CosmeticArmor_Chest").Item);
            Assert.Contains("death: 2 cosmetic item(s) stayed with you", log);
        }

        [Fact]
        public void CosmeticItemsToGraveKeepWhatDoesNotFitAndCreaturesMoveWhole()
        {
            Player.GetInventory().AddItem(_wood);
            Host.PutIn(Player, "CosmeticArmor_Helmet", _crown);
            Host.PutIn(Player, "CosmeticArmor_Chest", _robe);
            Host.Set("General", "CosmeticItemsToGrave", true);
            // The setting is shared by every test through the single loaded plugin, so finally
            // puts it back even when an assertion fails.
            try
            {
                // Two cells: the wood takes the first, the crown the second, and the robe finds
                // none and, as asserted, stays with the player.
                var grave = new Inventory(2, 1);
                string log = Logged(() => grave.MoveInventoryToGrave(Player.GetInventory()));
                Assert.Equal(new[] { _wood, _crown }, grave.GetAllItems());
                Assert.Equal(new[] { _robe }, Player.GetInventory().GetAllItems());
                Assert.Contains("death: 1 cosmetic item(s) went to the grave, 1 stayed with you", log);
            }
            finally { Host.Set("General", "CosmeticItemsToGrave", false); }

            // With the setting back off, a creature's inventory, which has no cosmetic slots,
            // still moves to its grave whole.
            Host.PutIn(Player, "CosmeticArmor_Helmet", Host.Item("CrownHelmet", ItemType.Helmet));
            var creature = new Inventory(8, 4);
            creature.AddItem(Host.Item("Hide", ItemType.Material));
            var creatureGrave = new Inventory(8, 4);
            creatureGrave.MoveInventoryToGrave(creature);
            Assert.Empty(creature.GetAllItems());
            Assert.Equal("Hide", creatureGrave.GetAllItems().Single().m_dropPrefab.name);
        }
    }
}
