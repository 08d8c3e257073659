/*
 * Checks what DingoItemDef reads from the blockware 61 fixture: blocks, items and their limits,
 * numbering, independent copies, lookups that fail, and which file names count as definitions. All
 * tests run in the ItemDefs collection, which writes the files first.
 */
using System.Linq;
using DraveZa_Library;

namespace VelvaVio.Tests.DraveZaLibrary
{
    [Collection("ItemDefs")]
    public class DingoItemDefTests
    {
        [Fact]
        public void LoadsBlocksAndItemsFromTheDefinitionFile()
        {
            DingoItemDef def = DingoItemDef.GetItemDef(61);
            Assert.Equal("2.3", def.ReleaseName);
            Assert.Equal(0xB112, def.PRODUCT_CODE);
            Assert.Equal(1, def.GetEnum("eOffOn", "On").Value);

            Block pid = def.GetBlockItem("blckPID");
            // Looking up function number 3 returns the same Block instance as looking up the name.
            Assert.Same(pid, def.GetBlockItem((ushort)3));
            // Each name is prefixed with the item's ItemID.
            Assert.Equal(new[] { "0:PV", "1:G", "2:R" }, pid.InputNames);
            Assert.Equal(new[] { "3:OUT" }, pid.OutputNames);
            // The rules function name gains a leading &.
            Assert.Equal("&PIDRulesFunc", pid.RulesFunction);

            BlockItem pv = pid.InputList[0];
            // The label keeps the symbolic name, and Min and Max hold its numeric value.
            Assert.Equal(("SHRT_MIN", "-32768", "SHRT_MAX", "32767"), (pv.MinLabel, pv.Min, pv.MaxLabel, pv.Max));
            Assert.Equal(("SINT32", "eTechnicianLevel"), (pv.InternalType, pv.PasswordLevel));
            Assert.Same(pid, pv.newOwner);
        }

        [Fact]
        public void InputsAreNumberedInFileOrderAndOnlyRetentiveOnesAsParameters()
        {
            Block pid = DingoItemDef.GetItemDef(61).GetBlockItem("blckPID");
            // Input numbers follow file order from 0. Parameter numbers count only retentive
            // inputs, so G gets 0 and R gets 1.
            Assert.Equal(new[] { 0, 1, 2 }, pid.InputList.Select(i => i.inputNumber));
            Assert.Equal(new[] { false, true, true }, pid.InputList.Select(i => i.Retentive));
            Assert.Equal(new[] { 0, 1 }, pid.InputList.Skip(1).Select(i => i.parameterNumber));
            Assert.Equal(0, pid.OutputList[0].outputNumber);
        }

        [Fact]
        public void APlacedCopyOwnsItsItems()
        {
            Block pid = DingoItemDef.GetItemDef(61).GetBlockItem("blckPID");
            // The copy's items and their EnumGroupName lists are separate from the definition's.
            Block placed = pid.Copy();
            placed.InputList[1].Value = "99";
            placed.InputList[1].EnumGroupName.Add("eOffOn");
            Assert.Equal("10", pid.InputList[1].Value);
            Assert.Empty(pid.InputList[1].EnumGroupName);
        }

        [Fact]
        public void UnknownBlocksAndVersions()
        {
            DingoItemDef def = DingoItemDef.GetItemDef(61);
            Assert.Throws<ItemNotFoundException>(() => def.GetBlockItem("blckNOPE"));
            // Function number 2 has no block: lookup by number gives null, while an unknown name
            // throws.
            Assert.Null(def.GetBlockItem((ushort)2));
            // The firmware spec files beside it are no definitions.
            Assert.Null(DingoItemDef.GetItemDef(62));
        }

        [Fact]
        public void OnlyFilesEndingInAAreDefinitions()
        {
            BlockwareFixture.Write("dingodef63B", "<Dingo><ReleaseName>6.3</ReleaseName></Dingo>");
            try
            {
                // Clears the cache so the folder is read again with dingodef63B present.
                DingoItemDef.clearItemDefs();
                // The file name ends in B, so version 63 stays unknown while 61 still loads.
                Assert.Null(DingoItemDef.GetItemDef(63));
                Assert.NotNull(DingoItemDef.GetItemDef(61));
            }
            finally
            {
                BlockwareFixture.Delete("dingodef63B");
            }
        }
    }
}
