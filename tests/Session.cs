using System;
using System.IO;
using CosmeticArmor.Example;
using ExtraSlots;
using Xunit;

// The plugin and the stand-ins hold static state, and the plugin is loaded once per run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CosmeticArmor.Tests
{
    /// Loads ExtraSlots and the plugin as the start does, once; each test gets a new local player.
    public abstract class Session
    {
        protected static readonly string LoadLog;

        /// Another mod's custom slot, active only while a test says so.
        protected static bool OtherModSlotActive;

        protected readonly Player Player = Host.Spawn("Player", local: true);

        protected VisEquipment Vis => Player.GetComponent<VisEquipment>();

        static Session()
        {
            LoadLog = Logged(Host.Load);
            API.AddSlot("OtherMod_Slot", () => "Other", item => item.m_shared.m_name == "$item_othermod", () => OtherModSlotActive);
        }

        protected static string Logged(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        protected void Wear(params ItemDrop.ItemData[] items)
        {
            foreach (ItemDrop.ItemData item in items)
            {
                Player.GetInventory().AddItem(item);
                Player.EquipItem(item);
            }
        }

        protected static int Hash(ItemDrop.ItemData item) => item.m_dropPrefab.name.GetStableHashCode();
    }
}
