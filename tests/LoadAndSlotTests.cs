/*
 * Checks the plugin's startup and its slot rules through the shared Session fixture. It covers the
 * default values of the bound settings, the registered cosmetic slots and Harmony patches, and
 * which items a cosmetic slot accepts. It also covers how the ExtraSlots API refuses duplicate or
 * surplus slots. Each test drives the game through Host helpers and reads results back through the
 * ExtraSlots API and the config.
 */
using CosmeticArmor.Example;
using ExtraSlots;
using HarmonyLib;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace CosmeticArmor.Tests
{
    public class LoadAndSlotTests : Session
    {
        [Fact]
        public void Load_BindsSettingsRegistersSlotsAndPatches()
        {
            var config = Host.Plugin.Config;
            // Binding a key that is already bound returns the existing entry, so each default
            // passed here is the opposite of the expected value; the assertion passes only if the
            // plugin's own binding set that value.
            Assert.True(config.Bind("General", "Enabled", false, "").Value);
            Assert.False(config.Bind("General", "CosmeticItemsToGrave", true, "").Value);
            Assert.False(config.Bind("Layout", "UseExtraSlotsLayout", true, "").Value);
            Assert.True(config.Bind("Layout", "ShowTitle", false, "").Value);
            Assert.False(config.Bind("Debug", "LogLooks", true, "").Value);
            // Every part in CosmeticSlots.Parts must have a slot whose ID is the CosmeticArmor_
            // prefix followed by the part name.
            Assert.All(CosmeticSlots.Parts, part => Assert.NotNull(API.FindSlot("CosmeticArmor_" + part)));
            // Owners holds the Harmony IDs that patched a method, so these checks prove the
            // plugin's own patches are applied to both methods.
            Assert.Contains(Plugin.ModGuid, Harmony.GetPatchInfo(AccessTools.Method(typeof(VisEquipment), "SetHelmetItem")).Owners);
            Assert.Contains(Plugin.ModGuid, Harmony.GetPatchInfo(AccessTools.Method(typeof(Slots), "IsCustomSlotItem")).Owners);
            Assert.Contains("[Info   :CosmeticArmor] CosmeticArmor 1.0.2 loaded", LoadLog);
            // Any warning during loading fails the test, not only errors.
            Assert.DoesNotContain("Warning", LoadLog);
        }

        [Fact]
        public void CosmeticSlotTakesOnlyItsOwnTypeAndNoWornItem()
        {
            var worn = Host.Item("IronHelmet", ItemType.Helmet);
            Wear(worn);
            var crown = Host.Item("CrownHelmet", ItemType.Helmet);
            // The helmet slot rejects a chest item and the helmet already being worn before it
            // accepts a second helmet of the right type.
            Assert.False(Host.PutIn(Player, "CosmeticArmor_Helmet", Host.Item("RobeChest", ItemType.Chest)));
            Assert.False(Host.PutIn(Player, "CosmeticArmor_Helmet", worn));
            Assert.True(Host.PutIn(Player, "CosmeticArmor_Helmet", crown));
            Assert.Same(crown, API.FindSlot("CosmeticArmor_Helmet").Item);
        }

        [Fact]
        public void CosmeticOnlyItemIsNoCustomSlotItemSoExtraUtilitySlotTakesIt()
        {
            var torch = Host.Item("TorchBelt", ItemType.Utility);
            // The cosmetic item is not reported as a custom-slot item, and it still fits the
            // ExtraUtility1 slot.
            Assert.False(Slots.IsCustomSlotItem(torch));
            Assert.True(Host.PutIn(Player, "ExtraUtility1", torch));

            // OtherModSlotActive is shared Session state, so finally resets it even if the
            // assertion fails and later tests are not affected.
            OtherModSlotActive = true;
            try { Assert.True(Slots.IsCustomSlotItem(Host.Item("OtherMod", ItemType.Utility))); }
            finally { OtherModSlotActive = false; }
        }

        [Fact]
        public void AddSlotRefusesTakenIdsAndSlotsBeyondTheFreeOnes()
        {
            // Registering a second time must refuse every part, because the IDs are already taken,
            // and log one refusal line per part.
            string log = Logged(CosmeticSlots.Register);
            Assert.All(CosmeticSlots.Parts, part => Assert.Contains("ExtraSlots refused the slot CosmeticArmor_" + part, log));

            // AddSlot returns false once no slot can be added, which ends the loop; the
            // custom-slot count must then stand at 8 however many fillers fitted.
            int added = 0;
            while (API.AddSlot("Filler" + added, () => "Filler", _ => false, () => false)) added++;
            Assert.Equal(8, Slots.GetCustomSlots(false).Count);
        }
    }
}
