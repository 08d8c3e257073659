/*
 * Loads the blockware 91 fixture definition and checks how it is parsed: block input and output
 * lists, numbering by kind, converted limits and version lists, enumerations, lookup failures, and
 * that library copies are independent of the definition.
 */
using System.Collections.Generic;
using System.Linq;
using BelviLia;

namespace VelvaVio.Tests.BelviLiaTests
{
    [Collection("BelviLia ItemDefs")]
    public class FSCItemDefTests
    {
        public FSCItemDefTests() { ItemDefFiles.Ensure(); }

        [Fact]
        public void DefinitionFileGivesBlocksWithTheirInputsAndOutputs()
        {
            FSCItemDef def = FSCItemDef.GetItemDef(ItemDefFiles.Blockware);

            Assert.Equal("Test Blockware 91", def.ReleaseName);
            Block add = def.GetBlockItem("blckAdd");
            Assert.Equal("Add", add.DisplayName);
            Assert.Equal(4, add.FunctionNum);
            // The fixture separates the input names with commas, spaces and a line break, and all
            // three split names.
            Assert.Equal(new[] { "inA", "parP", "inX" }, add.InputNames);
            Assert.Equal(new[] { "outQ", "outY" }, add.OutputNames);
        }

        [Fact]
        public void InputsAndOutputsAreNumberedByKind()
        {
            Block add = FSCItemDef.GetItemDef(ItemDefFiles.Blockware).GetBlockItem("blckAdd");

            // Inputs count from 1 in list order. Parameter numbers skip inX, which is marked
            // persistent="false", and only parP, the one volatile input, gets a volatile number.
            Assert.Equal(new[] { 1, 2, 3 }, add.InputList.Select(i => i.inputNumber));
            Assert.Equal(new[] { 1, 2, 0 }, add.InputList.Select(i => i.parameterNumber));
            Assert.Equal(new[] { 0, 1, 0 }, add.InputList.Select(i => i.volatileNumber));
            Assert.Equal(new[] { 1, 2 }, add.OutputList.Select(o => o.outputNumber));
            // outQ is Bit and outY is Analog, so there is one digital and one analog output.
            Assert.Equal(1, add.NumberDouts);
            Assert.Equal(1, add.NumberAouts);
        }

        [Fact]
        public void LimitsDefaultsAndVersionsAreConverted()
        {
            FSCItemDef def = FSCItemDef.GetItemDef(ItemDefFiles.Blockware);
            Input inA = def.GetInputItem("inA");

            // INT_MIN and UINT_MAX become 16-bit bounds. Below, 0x1F becomes 31 and the major
            // version is the first entry of "3,2".
            Assert.Equal("-32768", inA.Min1);
            Assert.Equal("65535", inA.Max1);
            Assert.Equal("7", def.GetInputItem("parP").Value);
            Assert.Equal("Bit", def.GetInputItem("inX").ValueType);
            Assert.Equal(31, def.PRODUCT_CODE);
            Assert.Equal(3, def.FIRMWARE_MAJOR_VERSION);
            Assert.Equal(new[] { 1, 93 }, def.COMPATIBLE_MEMORY_MAP_VERSIONS);
        }

        [Fact]
        public void EnumerationsAreNumberedInOrderAndFoundByIdentifier()
        {
            FSCItemDef def = FSCItemDef.GetItemDef(ItemDefFiles.Blockware);

            // Enum values count from 0 in file order, so On is 1. The identifier is "e" plus the
            // group name plus the enum id.
            Assert.Equal(1, def.GetEnumByIdentifier("eModeOn").Value);
            Assert.Equal("Switched off", def.GetEnum("Mode", "Off").DisplayName);
            Assert.Throws<KeyNotFoundException>(() => def.GetEnumByIdentifier("eModeMissing"));
        }

        [Fact]
        public void UnknownVersionsAndNamesAreReported()
        {
            FSCItemDef def = FSCItemDef.GetItemDef(ItemDefFiles.Blockware);

            // An unknown version gives null, while unknown names throw.
            Assert.Null(FSCItemDef.GetItemDef(999));
            Assert.Throws<ItemNotFoundException>(() => def.GetNewBlockItem("blckMissing"));
            Assert.Throws<ItemNotFoundException>(() => def.GetInputItem("inMissing"));
        }

        [Fact]
        public void BlockLibraryHoldsCopiesThatLeaveTheDefinitionAlone()
        {
            FSCItemDef def = FSCItemDef.GetItemDef(ItemDefFiles.Blockware);
            Block copy = def.NewBlockLibrary().GetBlockItem("blckAdd");

            // inA has no Default in the file, so its value in the definition stays "0".
            copy.InputList[0].Value = "9";

            Assert.Equal("0", def.GetBlockItem("blckAdd").InputList[0].Value);
        }
    }
}
