/*
 * Checks memory maps against blockware 91: only maps listed in its COMPATIBLE_MEMORY_MAP_VERSIONS
 * are offered, an adjusted definition takes the chosen map's limits, and the shipped map 1 holds
 * the layouts read elsewhere.
 */
using System.Collections.Generic;
using System.Linq;
using BelviLia;

namespace VelvaVio.Tests.BelviLiaTests
{
    [Collection("BelviLia ItemDefs")]
    public class FSCMemModifierTests
    {
        public FSCMemModifierTests() { ItemDefFiles.Ensure(); }

        [Fact]
        public void MapsListedByTheDefinitionAdjustItsLimits()
        {
            FSCMemModifier modifier = new FSCMemModifier(FSCItemDef.GetItemDef(ItemDefFiles.Blockware));
            try
            {
                // Map 92's file exists but isn't listed, so only maps 1 and 93 appear.
                Assert.Equal(new[] { 1, 93 }, modifier.getAvailableMaps().Select(m => m.Version).OrderBy(v => v));

                FSCItemDef def = FSCItemDef.GetMemAdjustedItemDef(ItemDefFiles.Blockware, modifier.GetMemMap(93));

                Assert.Equal(93, def.MEMORY_MAP_VERSION);
                // The map's 40 replaces the definition's 100. The value " 0.25 " is trimmed, and
                // the list broken across lines splits into two names.
                Assert.Equal(40, def.MAX_NUM_BLOCKS);
                Assert.Equal(0.25, def.VOLATILE_DISCRETE_BYTES);
                Assert.Equal(new[] { "COM1Baud", "COM1Parity" }, def.SYSTEM_PARAMETER_FORMAT);
                Assert.Equal("typedef int tERROR;", def.tERROR);
            }
            finally
            {
                // Clears the loaded definitions so that later tests in the collection load them
                // afresh.
                FSCItemDef.clearItemDefs();
            }
        }

        [Fact]
        public void MapNotListedByTheDefinitionIsRefused()
        {
            FSCMemModifier modifier = new FSCMemModifier(FSCItemDef.GetItemDef(ItemDefFiles.Blockware));
            // The maps are listed before GetMemMap is called, as in the test above.
            modifier.getAvailableMaps();

            Assert.Throws<KeyNotFoundException>(() => modifier.GetMemMap(92));
        }

        [Fact]
        public void ShippedMapHoldsTheLayoutsTheConfigurationCodeReads()
        {
            FSCMemoryMap map = new FSCMemoryMap(1);

            Assert.Equal("Memory Map 1", map.ReleaseName);
            Assert.Equal(22, map.CONFIG_INFO_FORMAT.Distinct().Count());
            Assert.Equal("ConfigCRC", map.CONFIG_INFO_FORMAT[0]);
            Assert.Equal(8, map.SYSTEM_PARAMETER_FORMAT.Length);
            Assert.Equal(0.125, map.RETENTIVE_DISCRETE_BYTES);
            Assert.EndsWith("} tERROR;", map.tERROR);
        }
    }
}
