/*
 * Writes a blockware 61 definition file and firmware spec files into the ItemDefs folder the
 * library reads. It then clears DingoItemDef's cache so the next lookup reads them, and deletes
 * them again when the collection finishes. The string builders produce the XML layout of blocks,
 * items and specs. Write and Delete handle both path spellings, and Shipped reads the program's
 * own data files so tests can copy them in under test names.
 */
using System;
using System.IO;
using System.Linq;
using DraveZa_Library;

namespace VelvaVio.Tests.DraveZaLibrary
{
    // DingoItemDef loads every ItemDefs file into static state when first touched, so the tests
    // that read the folder share one fixture and don't run beside other collections.
    [CollectionDefinition("ItemDefs", DisableParallelization = true)]
    public class ItemDefsCollection : ICollectionFixture<BlockwareFixture> { }

    /// <summary>
    /// Blockware 61 (dingodef61A, in the format Generators.generateDefFile writes) and its
    /// firmware specs 1 and 2, plus a spec of blockware 62.
    /// </summary>
    public class BlockwareFixture : IDisposable
    {
        // The code lists "{app}\ItemDefs" and opens "{app}\ItemDefs\{name}": on Windows one file,
        // here a folder and a file named with the backslashes in them.
        public static readonly string Dir = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\ItemDefs";
        /// <summary>
        /// Dispose removes only these names; tests that write other names delete them themselves.
        /// </summary>
        static readonly string[] Files = { "dingodef61A", "firmspec61_1", "firmspec61_2", "firmspec62_1" };

        public BlockwareFixture()
        {
            // PID has function number 3 and AND has 1, leaving 0 and 2 free. Only G and R are
            // retentive, and PV's limits are symbolic names.
            Write("dingodef61A", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Dingo>\n\t<ReleaseName>2.3</ReleaseName>\n"
                + "\t<GlobalLimits id =\"PRODUCT_CODE\">\n\t\t<Value>0xB112</Value>\n\t</GlobalLimits>\n"
                + "\t<Enumeration id=\"eOffOn\">\n\t\t<Enum id=\"Off\">OFF</Enum>\n\t\t<Enum id=\"On\">ON</Enum>\n\t</Enumeration>\n"
                + BlockXml("PID", 3,
                    Item("Process Variable Long Name", "PV", 0, "Input", "SINT32", "SHRT_MIN", "SHRT_MAX", "0", "0"),
                    Item("Gain", "G", 1, "Input", "SINT32", "0", "1000", "10", "1"),
                    Item("Reset", "R", 2, "Input", "SINT32", "0", "1000", "5", "1"),
                    Item("Output", "OUT", 3, "Output", "UINT32", "0", "4294967295", "4294967295", "0"))
                + BlockXml("AND", 1,
                    Item("In 1", "I1", 0, "Input", "BIT", "0", "1", "0", "0"),
                    Item("Out", "OUT", 1, "Output", "BIT", "0", "1", "0", "0"))
                + "</Dingo>\n");
            // Spec 1 spaces its type list unevenly and carries an extra NOT_A_SPEC entry. Spec 2
            // sets only MAX_NUM_BLOCKS.
            Write("firmspec61_1", Spec("1.0", ("MAX_NUM_BLOCKS", "1000"), ("BLOCK_DATA_SIZE", "4096"),
                ("VALUE_TYPE_ENUMS", "BIT, UINT8,SINT8,UINT16,SINT16,UINT32,SINT32,FLOAT"), ("NOT_A_SPEC", "7")));
            Write("firmspec61_2", Spec("2.0", ("MAX_NUM_BLOCKS", "500")));
            // A spec for blockware 62, which has no definition file.
            Write("firmspec62_1", Spec("9.0"));
            // Drops anything loaded before these files were written.
            DingoItemDef.clearItemDefs();
        }

        /// <summary>
        /// Builds one BlockItem element. Callers pass inOrOut as "Input" or "Output" and retentive
        /// as "0" or "1".
        /// </summary>
        public static string Item(string name, string shortName, int id, string inOrOut, string type, string min, string max, string def, string retentive)
        {
            return $"\t\t<BlockItem>\n\t\t\t<DisplayName>{name}</DisplayName>\n\t\t\t<Description>{name}</Description>\n"
                + $"\t\t\t<ShortName>{shortName}</ShortName>\n\t\t\t<ItemID>{id}</ItemID>\n\t\t\t<InternalType>{type}</InternalType>\n"
                + $"\t\t\t<InternalDecPt>0</InternalDecPt>\n\t\t\t<DefaultTagType>{type}</DefaultTagType>\n\t\t\t<DefaultTagDecPt>0</DefaultTagDecPt>\n"
                + "\t\t\t<DisplayDecPt>0</DisplayDecPt>\n\t\t\t<TagReadDivisor>0</TagReadDivisor>\n\t\t\t<TagWriteMultiplier>0</TagWriteMultiplier>\n"
                + $"\t\t\t<Min>{min}</Min>\n\t\t\t<Max>{max}</Max>\n\t\t\t<Default>{def}</Default>\n\t\t\t<InOrOut>{inOrOut}</InOrOut>\n"
                + $"\t\t\t<Retentive>{retentive}</Retentive>\n\t\t\t<PasswordLevel>eTechnicianLevel</PasswordLevel>\n\t\t</BlockItem>\n";
        }

        static string BlockXml(string name, int functionNumber, params string[] items)
        {
            // NumItems is the item count. The converter and rules function names are built from
            // the block name, for example PIDRulesFunc.
            return $"\t<Block id = \"blck{name}\">\n\t\t<LegacyController>PCC3</LegacyController>\n\t\t<DisplayName>{name}</DisplayName>\n"
                + $"\t\t<Description>NO DESCRIPTION</Description>\n\t\t<FunctionNumber>{functionNumber}</FunctionNumber>\n"
                + $"\t\t<Version>1</Version>\n\t\t<VersionConverterFunction>{name}VersionConverter</VersionConverterFunction>\n"
                + $"\t\t<RulesFunction>{name}RulesFunc</RulesFunction>\n\t\t<NumItems>{items.Length}</NumItems>\n\t\t<SingleUse>0</SingleUse>\n"
                + string.Concat(items) + "\t</Block>\n";
        }

        public static string Spec(string releaseName, params (string id, string value)[] limits)
        {
            // Writes one GlobalLimits element per id and value pair; with no pairs, only the
            // release name is written.
            return $"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<FirmwareSpec>\n\t<ReleaseName>{releaseName}</ReleaseName>\n"
                + string.Concat(limits.Select(l => $"\t<GlobalLimits id=\"{l.id}\">\n\t\t<Value>{l.value}</Value>\n\t</GlobalLimits>\n"))
                + "</FirmwareSpec>\n";
        }

        /// <summary>
        /// On Windows both paths name the same file, which is written twice. On Linux the first
        /// path is inside the folder and the second is a file whose name contains the backslash.
        /// </summary>
        public static void Write(string name, string text)
        {
            Directory.CreateDirectory(Dir);
            File.WriteAllText(Path.Combine(Dir, name), text);
            File.WriteAllText(Dir + "\\" + name, text);
        }

        // A data file the program ships (VelvaVio/ItemDefs), read from the repository.
        public static string Shipped(string name)
        {
            // Goes five levels up from the test output folder to the repository.
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../../../VelvaVio/ItemDefs", name));
        }

        /// <summary>
        /// Removes both spellings that Write creates; File.Delete doesn't fail when a file is
        /// already gone.
        /// </summary>
        public static void Delete(string name)
        {
            File.Delete(Path.Combine(Dir, name));
            File.Delete(Dir + "\\" + name);
        }

        public void Dispose()
        {
            foreach (string name in Files)
                Delete(name);
        }
    }
}
