using System;
using System.Linq;
using BelviLia;

namespace VelvaVio.Tests.FSC
{
    /// <summary>
    /// New FSC drawing / Select blockware and firmware: the shipped definition, firmware table and
    /// memory map, read as SelVersionForm and FSCNodeManager.OpenBlockwareVersion read them.
    /// </summary>
    [Collection("BelviLia ItemDefs")]
    public class BlockwareSelectionTests
    {
        public BlockwareSelectionTests() { FSCDataFiles.Ensure(); }

        [Fact]
        public void ShippedBlockwareOpensWithTheFirmwareAndMemoryMapItsTableNames()
        {
            try
            {
                FSCItemDef def = FSCItemDef.GetItemDef(FSCDataFiles.Blockware);
                Assert.Equal(def.Version, def.BLOCKWARE_MAJOR_VERSION);

                // The firmware table row for this blockware, found by the header names SelVersionForm looks up.
                var table = GlobalVariables.FirmwareCompatibilityTable;
                int firmware = Array.IndexOf(table[0], "Firmware"), blockware = Array.IndexOf(table[0], "Blockware"), memory = Array.IndexOf(table[0], "Memory");
                string[] row = table.Values.Skip(1).Single(r => Convert.ToInt16(r[blockware]) == def.Version);

                FSCMemModifier modifier = new FSCMemModifier(def);
                modifier.getAvailableMaps();
                FSCItemDef loaded = FSCItemDef.GetMemAdjustedItemDef(def.Version, modifier.GetMemMap(Convert.ToInt16(row[memory])));

                Assert.Equal(def.FIRMWARE_MAJOR_VERSION, Convert.ToInt16(row[firmware]));
                Assert.Equal(Convert.ToInt16(row[memory]), loaded.MEMORY_MAP_VERSION);
                Assert.NotNull(loaded.CONFIG_INFO_FORMAT);
                // Areas the write fills and the read sizes from the map: the blockware name is
                // 16 + 16 + 32 characters (GetBlockwareName), analog parameters 4 bytes each.
                Assert.Equal((64, 4, 4), (loaded.MAX_CHARS_BLOCKWARE_NAME, loaded.RETENTIVE_ANALOG_BYTES, loaded.VOLATILE_ANALOG_BYTES));
                // The blocks the configuration builder numbers first or fills gaps with (BlockNumberList).
                foreach (string fixedBlock in new[] { "blckA0", "blckA100", "blckD0", "blckD1", "blckNOP" })
                    Assert.Equal(fixedBlock, loaded.GetBlockItem(fixedBlock).Name);
                // The palette holds the persistent blocks only.
                Assert.Equal(new[] { "blckAIN", "blckAOUT", "blckDIN", "blckDOUT" },
                    ((FSCItemSet)loaded.NewBlockLibrary()).GetAllBlocks().Cast<Block>().Select(b => b.Name).OrderBy(n => n));
            }
            finally
            {
                FSCItemDef.clearItemDefs();
            }
        }
    }
}
