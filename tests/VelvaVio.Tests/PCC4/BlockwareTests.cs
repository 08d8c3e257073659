using System.IO;
using System.Linq;
using DraveZa_Library;
using VelvaVio.LibraryInterfaces;
using VelvaVio.Tests.DraveZaLibrary;

namespace VelvaVio.Tests.PCC4
{
    // The blockware the program ships (ItemDefs\dingodef1A with its spec firmspec1_1), loaded as a
    // new or opened drawing loads it and generated as the factory job generates it. Copied in under
    // version 71, beside the library tests' fixture.
    [Collection("ItemDefs")]
    public class BlockwareTests : System.IDisposable
    {
        readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public BlockwareTests()
        {
            BlockwareFixture.Write("dingodef71A", BlockwareFixture.Shipped("dingodef1A"));
            BlockwareFixture.Write("firmspec71_1", BlockwareFixture.Shipped("firmspec1_1"));
            DingoItemDef.clearItemDefs();
        }

        public void Dispose()
        {
            BlockwareFixture.Delete("dingodef71A");
            BlockwareFixture.Delete("firmspec71_1");
            DingoItemDef.clearItemDefs();
            foreach (string name in new[] { "Blockdef.h", "Blockdef.c" })
                File.Delete(dir + "\\" + name);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void OpeningADrawingLoadsItsBlockwareAndMemoryMap()
        {
            Assert.True(ItemDefInterface.openBlockwareVersion(out DingoItemDef def, out FirmwareSpecs specs, "71", "1"));

            Assert.Equal(71, def.Version);
            Assert.Equal(1, specs.Version);
            // The config image takes the major version from the release name, and the write fills
            // gaps in the block numbers with blckNOP and looks up blckPB for the panel buttons.
            Assert.Equal("1", def.VersionString.Substring(0, def.VersionString.IndexOf('.')));
            Assert.NotNull(def.GetBlockItem("blckNOP"));
            Assert.NotNull(def.GetBlockItem("blckPB"));
        }

        [Fact]
        public void AMissingBlockwareOrMemoryMapLoadsNothing()
        {
            Assert.False(ItemDefInterface.openBlockwareVersion(out DingoItemDef def, out FirmwareSpecs specs, "71", "2"));
            Assert.Null(def);
            Assert.Null(specs);
            Assert.False(ItemDefInterface.openBlockwareVersion(out def, out specs, "72", "1"));
            Assert.Null(def);
        }

        // The terminals the canvas draws for I/O blocks come from their first inputs' names, and
        // the generated C names password levels the firmware spec defines.
        [Fact]
        public void ShippedBlockwareGeneratesForItsFirmware()
        {
            ItemDefInterface.openBlockwareVersion(out DingoItemDef def, out FirmwareSpecs specs, "71", "1");
            Assert.Equal(("OPTION BOARD", "INPUT CHANNEL"), (def.GetBlockItem("blckAIN").InputList[0].DisplayName, def.GetBlockItem("blckAIN").InputList[1].DisplayName));
            Assert.Equal("OUTPUT CHANNEL", def.GetBlockItem("blckDOUT").InputList[2].DisplayName);

            Assert.True(Generators.generateCFile(def, specs, dir));
            string c = File.ReadAllText(dir + "\\Blockdef.c");
            Assert.Contains("BlockFunctions[BLOCK_FUNC_DEF_ARRAY_SIZE] = {NOP,AIN,AOUT,DIN,DOUT,PB,ADD};", c);
            Assert.All(def.GetAllBlocks().Cast<Block>().SelectMany(b => b.InputList.Concat(b.OutputList)),
                i => Assert.Contains(i.PasswordLevel.Substring(1), specs.PASSWORD_LEVEL_ENUMS));
        }
    }
}
