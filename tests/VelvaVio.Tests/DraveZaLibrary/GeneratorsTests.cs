/*
 * Runs the C header and source generators on the blockware 61 fixture and spec 1, in a temporary
 * folder per test, and checks the text they write. The checks cover limits, versions, enum and
 * item lists, function tables ordered by function number, and the A5 variant. It also checks that
 * the item writer for definition files escapes XML text, and that a missing folder makes the
 * generators return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DraveZa_Library;

namespace VelvaVio.Tests.DraveZaLibrary
{
    [Collection("ItemDefs")]
    public class GeneratorsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory().FullName;
        readonly DingoItemDef def = DingoItemDef.GetItemDef(61);
        readonly FirmwareSpecs spec;

        public GeneratorsTests()
        {
            // Spec 1 supplies MAX_NUM_BLOCKS 1000 and BLOCK_DATA_SIZE 4096.
            spec = new FirmwareSpecLoader(def).getAvailableFirmwareSpecs().Single(s => s.Version == 1);
        }

        // The generators build paths with '\': the file is "{dir}\{name}" (beside dir, here).
        string Generated(string name) => File.ReadAllText(dir + "\\" + name);

        public void Dispose()
        {
            // On Linux the generated files lie beside dir, outside the recursive delete, so they
            // are removed by name first.
            foreach (string name in new[] { "Blockdef.h", "Blockdef.c", "BlockdefA5.c" })
                File.Delete(dir + "\\" + name);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void HeaderTakesLimitsFromTheSpecAndItemsFromTheDefinition()
        {
            Assert.True(Generators.generateHeaderFile(def, spec, dir));
            string h = Generated("Blockdef.h");
            Assert.Contains("#define MAX_NUM_BLOCKS 1000\n#define BLOCK_DATA_SIZE 4096\n", h);
            // Release name "2.3" gives major version 2 and minor version 3.
            Assert.Contains("#define BLOCKWARE_MAJOR_VERSION 2\n#define BLOCKWARE_MINOR_VERSION 3\n", h);
            Assert.Contains("    eBIT,\n    eUINT8,", h);
            Assert.Contains("#define NUM_PID_ITEMS 4", h);
            // Item enum names join the block name, the display name with spaces turned into
            // underscores, and the ItemID.
            Assert.Contains("{\n    ePID_Process_Variable_Long_Name_0,\n    ePID_Gain_1,\n    ePID_Reset_2,\n    ePID_Output_3,\n} tePIDItems;", h);
            Assert.Contains("WIN_DLL_EXPORT INT8U ADD_CALL PIDRulesFunc(", h);
        }

        [Fact]
        public void CFileTablesFollowFunctionNumbersWithNopInTheGaps()
        {
            Assert.True(Generators.generateCFile(def, spec, dir));
            string c = Generated("Blockdef.c");
            // The arrays are indexed by function number: AND is 1, PID is 3, and the unused slots
            // 0 and 2 get NOP.
            Assert.Contains("BlockFunctions[BLOCK_FUNC_DEF_ARRAY_SIZE] = {NOP,AND,NOP,PID};", c);
            Assert.Contains("BlockDefinitions[BLOCK_FUNC_DEF_ARRAY_SIZE] = {&NOP_Def,&AND_Def,&NOP_Def,&PID_Def};", c);
            Assert.Contains("     &PIDVersionConverter,\n     &PIDRulesFunc,\n     NUM_PID_ITEMS,", c);
            // Names cut to the header's Name[16]; inputs have IsOutput 0, outputs 1.
            Assert.Contains("{\"Process Variable\",0,0,0,eSINT32,0,0,0,{.S32 = SHRT_MIN},{.S32 = SHRT_MAX},{.S32 = 0},0,0,0,0,0,0,0,eTechnicianLevel,0,0,0,0},", c);
            // The output carries 1 in the IsOutput column, and UINT32 values go in .U32.
            Assert.Contains("{\"Output\",0,0,3,eUINT32,0,0,1,{.U32 = 0},{.U32 = 4294967295},{.U32 = 4294967295},", c);
        }

        [Fact]
        public void A5CFileKeepsWholeNamesAndMarksTheUnsignedMaximum()
        {
            Assert.True(Generators.generateA5CFile(def, spec, dir));
            string c = Generated("BlockdefA5.c");
            Assert.Contains("{\"Process Variable Long Name\",0,0,0,eSINT32,", c);
            // In this file unsigned maxima get a U suffix, and the AND block's converter and rules
            // entries are NULL.
            Assert.Contains("{.U32 = 0},{.U32 = 4294967295U},{.U32 = 4294967295U},", c);
            Assert.Contains("     NULL,\n     NULL,\n     NUM_AND_ITEMS,", c);
        }

        [Fact]
        public void A5CFileIncludesTheA5Header()
        {
            Assert.True(Generators.generateA5CFile(def, spec, dir));
            Assert.Contains("#include \"BlockdefA5.h\"\n", Generated("BlockdefA5.c"));
        }

        [Fact]
        public void DefFileItemKeepsAmpersandsAndAngleBracketsAsText()
        {
            List<string> lines = new List<string>();
            uint id = 5;
            // The lines open a BlockItem. Adding its closing tag makes a complete element to
            // parse, and escaping must bring the text back unchanged.
            Generators.AddItemStart("Level <High> & Low", "Tank A & B", "", ref id, lines);
            XElement item = XElement.Parse(string.Join("\n", lines) + "\n\t\t</BlockItem>");

            Assert.Equal("Level <High> & Low", item.Element("DisplayName").Value);
            Assert.Equal("Tank A & B", item.Element("Description").Value);
        }

        [Fact]
        public void AMissingDirectoryWritesNothing()
        {
            string missing = Path.Combine(dir, "gone");
            // Both generators report failure instead of creating the folder.
            Assert.False(Generators.generateHeaderFile(def, spec, missing));
            Assert.False(Generators.generateCFile(def, spec, missing));
            Assert.False(File.Exists(missing + "\\Blockdef.h"));
        }
    }
}
