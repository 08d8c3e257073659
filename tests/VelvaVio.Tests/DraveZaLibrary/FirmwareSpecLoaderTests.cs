/*
 * Checks that FirmwareSpecLoader finds the spec files of the definition's blockware version and
 * reads their limits. Also checks that the spec the program ships keeps its memory sizes
 * consistent with its tag counts.
 */
using System.IO;
using System.Linq;
using DraveZa_Library;

namespace VelvaVio.Tests.DraveZaLibrary
{
    [Collection("ItemDefs")]
    public class FirmwareSpecLoaderTests
    {
        [Fact]
        public void ReadsTheSpecsOfTheGivenBlockwareVersion()
        {
            // Only firmspec61_* files belong to blockware 61, and the number after the underscore
            // becomes Version. The list is sorted so the asserts don't depend on file order.
            var specs = new FirmwareSpecLoader(DingoItemDef.GetItemDef(61)).getAvailableFirmwareSpecs()
                .OrderBy(s => s.Version).ToList();
            Assert.Equal(new[] { 1, 2 }, specs.Select(s => s.Version));
            Assert.Equal(new[] { "1.0", "2.0" }, specs.Select(s => s.ReleaseName));
            Assert.Equal(new[] { 1000, 500 }, specs.Select(s => s.MAX_NUM_BLOCKS));
            Assert.Equal(4096, specs[0].BLOCK_DATA_SIZE);
            // The unevenly spaced list in the fixture comes back trimmed.
            Assert.Equal(new[] { "BIT", "UINT8", "SINT8", "UINT16", "SINT16", "UINT32", "SINT32", "FLOAT" }, specs[0].VALUE_TYPE_ENUMS);
        }

        // The spec the program ships for blockware 1 holds what the generated headers and the
        // config image need.
        [Fact]
        public void TheShippedSpecFitsTheFirmware()
        {
            // The shipped spec for blockware 1 is copied in under blockware 61's name, so the
            // loader reads it as version 9.
            BlockwareFixture.Write("firmspec61_9", BlockwareFixture.Shipped("firmspec1_1"));
            try
            {
                FirmwareSpecs s = new FirmwareSpecLoader(DingoItemDef.GetItemDef(61)).getAvailableFirmwareSpecs().Single(f => f.Version == 9);
                Assert.Equal(1000, s.MAX_NUM_BLOCKS);
                // Discrete counts must fill whole bytes. For analog temporary tags, the count
                // divided by 8 (integer division) must itself be a multiple of 8.
                Assert.All(new[] { s.MAX_NUM_DISCRETE_TAGS, s.MAX_NUM_DISCRETE_SYS_TAGS, s.MAX_NUM_DISCRETE_TEMP_TAGS, s.MAX_NUM_ANALOG_TEMP_TAGS / 8 },
                    n => Assert.Equal(0, n % 8));
                // Each analog tag takes 4 bytes, and each discrete tag takes one bit, eight to a
                // byte.
                Assert.Equal(s.MAX_NUM_ANALOG_TAGS * 4, s.ANALOG_TAGS_MEMORY_SIZE_BYTES);
                Assert.Equal(s.MAX_NUM_ANALOG_SYS_TAGS * 4, s.ANALOG_SYS_TAGS_MEMORY_SIZE_BYTES);
                Assert.Equal(s.MAX_NUM_ANALOG_TEMP_TAGS * 4, s.ANALOG_TEMP_TAGS_MEMORY_SIZE_BYTES);
                Assert.Equal(s.MAX_NUM_DISCRETE_TAGS / 8, s.DISCRETE_TAGS_MEMORY_SIZE_BYTES);
                Assert.Equal(s.MAX_NUM_DISCRETE_SYS_TAGS / 8, s.DISCRETE_SYS_TAGS_MEMORY_SIZE_BYTES);
                Assert.Equal(s.MAX_NUM_DISCRETE_TEMP_TAGS / 8, s.DISCRETE_TEMP_TAGS_MEMORY_SIZE_BYTES);
                Assert.Equal(s.NUM_MESSAGES * s.NUM_BYTES_IN_MESSAGE, s.MESSAGE_MEMORY_SIZE_BYTES);
                Assert.Equal(new[] { "BIT", "UINT8", "SINT8", "UINT16", "SINT16", "UINT32", "SINT32", "FLOAT" }, s.VALUE_TYPE_ENUMS);
                Assert.Equal(new[] { "LoggedOut", "OperatorLevel", "TechnicianLevel", "EngineerLevel", "FactoryLevel" }, s.PASSWORD_LEVEL_ENUMS);
            }
            finally
            {
                BlockwareFixture.Delete("firmspec61_9");
            }
        }
    }
}
