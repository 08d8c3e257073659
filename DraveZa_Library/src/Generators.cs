/*
 * Generates firmware source text from block definitions: two C header variants, two C source
 * variants, and an XML definition file. The header and C generators read blocks and their input
 * and output items from a DingoItemDef, and sizes and type names from FirmwareSpecs. Each
 * generator collects lines in a list, joins them with newlines and writes one file into the given
 * directory. The C files use the macros, enums and struct layouts of their matching header, so
 * initializer order must follow field order. The XML generator reads PCC3_Block records and writes
 * items through the AddItem helpers, which share a running item ID by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DraveZa_Library
{
	/// <summary>
	/// Stateless static class. Each generator builds its own line list and writes its own file, so
	/// the generators can be called in any order. The pairs have to be used together, though:
	/// Blockdef.c includes Blockdef.h and BlockdefA5.c includes BlockdefA5.h, and each C file
	/// refers to NUM_..._ITEMS macros, enum names and struct types that only the matching header
	/// declares.
	/// </summary>
	public static class Generators
	{
		#region PRIVATE METHODS
		/// <summary>
		/// Converts g2 item type enumeration into union enumeration.
		/// </summary>
		/// <param name="type">Name of type as stored in g2 dingodef file.</param>
		/// <returns>Type enumeration in union format.</returns>
		private static string generateTypeString(string type)
		{
			// Default for any type name not listed below, so an unrecognized type produces an
			// empty member designator instead of throwing.
			string val = "";

			// Callers pass "e" plus the item's InternalType, so an item typed UINT16 arrives as
			// "eUINT16" and gets ".U16[0]". The result goes inside C designated initializers such
			// as "{.U16[0] = 100}" in the generated C files.
			switch (type)
			{
				case "eBIT":
					// The bit, 8-bit and 16-bit members are indexed with [0], so the initializer
					// sets only the first element of those union members.
					val = ".B[0]";
					break;
				case "eUINT8":
					val = ".U8[0]";
					break;
				case "eSINT8":
					val = ".S8[0]";
					break;
				case "eUINT16":
					val = ".U16[0]";
					break;
				case "eSINT16":
					val = ".S16[0]";
					break;
				case "eUINT32":
					// The 32-bit integer and float cases name the union member itself, with no
					// index, because the value fills the whole 32-bit member.
					val = ".U32";
					break;
				case "eSINT32":
					val = ".S32";
					break;
				case "eFLOAT":
					val = ".F32";
					break;
			}

			return val;
		}

		/// <summary>
		/// Converts g2 enumeration string to int.
		/// </summary>
		/// <param name="enumString">Enumeration name to look up as string.</param>
		/// <param name="firmSpec">Firmware specification object.</param>
		/// <returns>Integer number of Data Type from g2.</returns>
		private static int findEnumValueType(string enumString, FirmwareSpecs firmSpec)
		{
			// Stays 0 when nothing matches, so a missing name and a name at position 0 both return
			// 0.
			int index = 0;
			for (int i = 0; i < firmSpec.VALUE_TYPE_ENUMS.Length; i++)
			{
				// The loop does not stop at a match, so if a name appears twice in
				// VALUE_TYPE_ENUMS, the index of the last copy is returned.
				if (firmSpec.VALUE_TYPE_ENUMS[i] == enumString)
				{
					index = i;
				}
			}
			return index;
		}
		#endregion

		#region GENERATORS
        #region GENERATE HEADER
		/// <summary>
		/// Returns C Header bool.
		/// </summary>
		/// <param name="provDef">Dingo Item Definitions class filled from eventual dingodef1a</param>
		/// <returns>Bool of success.</returns>
		public static bool generateA5HeaderFile(DingoItemDef provDef, FirmwareSpecs firmSpec, String TempDirectory)
		{
            // Used only to clean item display names before they become parts of C enumerator
            // identifiers.
            Common comm = new Common();
            String path = TempDirectory;
			if (Directory.Exists(path))
			{
                // The file name is joined with a backslash, so the path uses Windows separators.
                // An existing file at this path is handed to FileIO.WriteToTextFile to overwrite.
                String fullPath = path + "\\BlockdefA5.h";
                // Starts as null. The single += below concatenates null with a string, which C#
                // treats as the empty string, so fullText ends up equal to the joined text.
                String fullText = null;
                List<String> list = new List<String>();

                //add the header guards
                list.Add("#ifndef BLOCKDEF_H");
                list.Add("#define BLOCKDEF_H");
                list.Add("");
                // Under _WIN32, WIN_DLL_EXPORT and ADD_CALL expand to dllexport and cdecl.
                // Elsewhere they expand to nothing. This header emits no prototypes that use them,
                // but the macros keep it matching Blockdef.h.
                list.Add("#ifdef _WIN32");
                list.Add("    #define WIN_DLL_EXPORT __declspec(dllexport)");
                list.Add("    #define ADD_CALL __cdecl");
                list.Add("#else");
                list.Add("    #define WIN_DLL_EXPORT");
                list.Add("    #define ADD_CALL");
                list.Add("#endif");
                // A "\n" entry is joined with "\n" on both sides, so it produces two blank lines.
                // An empty "" entry produces one. For example, ["#endif", "\n", "x"] becomes
                // "#endif\n\n\nx".
                list.Add("\n");
                //Add the number of blocks to the header
                list.Add("#define MAX_NUM_BLOCKS " + firmSpec.MAX_NUM_BLOCKS);
                list.Add("#define BLOCK_DATA_SIZE " + firmSpec.BLOCK_DATA_SIZE);
                list.Add("\n");
                //Add the block ware version info
                list.Add("#define BLOCKWARE_MAJOR_VERSION " + provDef.VersionString.Substring(0, provDef.VersionString.IndexOf('.')));
                list.Add("#define BLOCKWARE_MINOR_VERSION " + provDef.VersionString.Substring(provDef.VersionString.IndexOf('.') + 1,
                        provDef.VersionString.Length - (provDef.VersionString.IndexOf('.') + 1)));
                list.Add("\n");
                //Add the data type enumeration
                list.Add("typedef enum");
                list.Add("{");
                // Enumerators follow VALUE_TYPE_ENUMS order, so each C value equals its index,
                // which is the index findEnumValueType returns. The C files write "e" plus an
                // item's InternalType, so every InternalType must be one of these names for the
                // generated C to compile.
                for (int i = 0; i < firmSpec.VALUE_TYPE_ENUMS.Length; i++)
                {
                    list.Add("    e" + firmSpec.VALUE_TYPE_ENUMS[i] + ",");
                }
                list.Add("} teDrawDataTypes;");
                list.Add("\n");
                //Add the remote or local type
                list.Add("typedef enum");
                list.Add("{");
                list.Add("\teSourceSelf,");
                list.Add("    eSourceLocal,");
                list.Add("    eSourceRemote,");
                list.Add("} teRemoteLocalSourceTypes;");
                list.Add("\n");
                //Add the Block Source structure
                list.Add("typedef struct");
                list.Add("{");
                // Here RemoteLocal is a plain INT8U, while Blockdef.h declares it as
                // teRemoteLocalSourceTypes. The two headers therefore do not promise the same size
                // for this field.
                list.Add("    INT8U RemoteLocal;");
                list.Add("    INT8U Alignment1;");
                list.Add("    INT16U SourceBlockNum;");
                list.Add("    INT16U SourceBlockItem;");
                list.Add("    INT16U Alignment2;");
                list.Add("} BlockItemSource;");
                list.Add("\n");
                //RUNTIME
                //Add the Block Item Structure
                list.Add("typedef struct");
                list.Add("{");
                // The generated header uses INT8U, INT16U, INT32S and t32Union without defining
                // them. Both generated C files include Types.h before this header so those names
                // already exist.
                list.Add("    t32Union Value;");
                list.Add("    t32Union InverseValue;");
                list.Add("    INT16U WatchBufferPosition;");
                list.Add("    INT8U ExportForWatch;");
                list.Add("    INT8U Force;");
                list.Add("    INT16U CRC;");
                list.Add("    BlockItemSource Source;");
                list.Add("    INT16U ItemID;");
                list.Add("    INT16U TagBufferPosition;");
                list.Add("    INT8U ReadOnly;");
                list.Add("\tINT8U Retentive;");
                list.Add("\tINT8U IsTagged;");
                // The Alignment members are ordinary named fields, so the padding is written into
                // the layout explicitly. Keep them when editing so the field offsets stay as
                // declared.
                list.Add("\tINT8U Alignment1;");
                list.Add("\tINT8U Alignment2;");
                list.Add("\tINT8U Alignment3;");
                list.Add("} BlockItemRuntime;");
                list.Add("\n");
                //Add the Block Runtime Structure
                list.Add("typedef struct");
                list.Add("{");
                list.Add("\tINT8U FirstRun;");
                list.Add("\tINT8U Updating;");
                list.Add("\tINT8U Message[16];");
                list.Add("\tINT8U NullTerminator1;");
                list.Add("\tINT8U Alignment1;");
                list.Add("\tINT16U CRC;");
                list.Add("\tINT8U UniqueID[16];");
                list.Add("\tINT8U Name[16];");
                list.Add("\tINT8U NullTerminator2;");
                list.Add("\tINT8U Alignment2;");
                list.Add("\tINT16U BlockFuncNum;");
                list.Add("\tINT16U NumItems;");
                list.Add("\tINT8U BlockVersion;");
                list.Add("\tINT8U Alignment3;");
                list.Add("\tINT8U Alignment4;");
                list.Add("\tINT8U Alignment5;");
                // Items[1] is the last member so each block's runtime record can be followed by
                // further item records in the same memory. NumItems above says how many there are.
                list.Add("\tBlockItemRuntime Items[1];");
                list.Add("} BlockRuntime;");
                list.Add("\n");
                //Add the config Structure
                list.Add("typedef struct");
                list.Add("{");
                list.Add("\tINT8U Updating;");
                list.Add("\tINT8U Error;");
                // This member is written commented out, so it is not part of tsConfig.
                // Uncommenting it would move every following field.
                list.Add("//\tINT8U Message[16];");
                list.Add("\tINT16U CRC;");
                list.Add("\tINT8U Name[64];");
                list.Add("\tINT8U NullTerminator;");
                list.Add("\tINT8U PLINK_IA_Enabled;");
                list.Add("\tINT8U UserVersion;");
                list.Add("\tINT8U Blockware_Maj_Ver;");
                list.Add("\tINT16U LastBlock;");
                list.Add("\tINT16U TagsLayoutID;");
                list.Add("\tINT16U BlockDataCRC;");
                list.Add("\tINT16U ModbusPanelCRC;");
                // Both array sizes come from the defines written near the top, so those defines
                // must stay above this struct.
                list.Add("\tINT8U BlockData[BLOCK_DATA_SIZE];");
                list.Add("\tBlockRuntime *BlockRuntimePointers[MAX_NUM_BLOCKS];");
                list.Add("}tsConfig;");
                list.Add("\n");
                //DEFINITIONS
                list.Add("typedef void(*VoidFuncPtr)(void);");
                // The function-pointer typedefs take tsConfig* and BlockRuntime*, so they must
                // come after both structs. BlockDef further down uses VersionFuncPtr and
                // ValueCheckPtr.
                list.Add("typedef void(*VersionFuncPtr)(tsConfig*, BlockRuntime*);");
                list.Add("typedef INT8U(*ValueCheckPtr)(tsConfig*,BlockRuntime*, INT8U, INT8U, INT32S, INT8U*, INT16U);");
                list.Add("typedef void(*BlockFuncPtr)(tsConfig*, BlockRuntime*);");
                list.Add("\n");
                //Add the Block Item Definition
                list.Add("typedef struct");
                list.Add("{");
                // This variant gives item names 64 bytes. generateA5CFile writes item display
                // names untruncated, while generateCFile cuts them to 16 characters to fit the
                // Name[16] in Blockdef.h.
                list.Add("    INT8U Name[64];");
                list.Add("    INT8U NullTerminator;");
                list.Add("    INT8U Alignment1;");
                list.Add("    INT16U ItemID;");
                // Item initializers fill this field with "e" plus InternalType, which must name an
                // enumerator of teDrawDataTypes declared above.
                list.Add("\tteDrawDataTypes InternalType;");
                list.Add("\tINT8U LegacyParameterID;");
                list.Add("\tINT8U ROIfNotInSM;");
                list.Add("\tINT8U IsOutput;");
                list.Add("\tt32Union Min;");
                list.Add("\tt32Union Max;");
                list.Add("\tt32Union Default;");
                list.Add("\tINT8U InternalDecPt;");
                list.Add("\tINT8U DisplayDecPt;");
                list.Add("\tINT8U Retentive;");
                list.Add("\tINT8U RetentiveOverridable;");
                list.Add("\tINT8U ReadOnly;");
                list.Add("\tINT8U Restricted;");
                list.Add("\tINT8U Private;");
                list.Add("\tINT8U PasswordLevel;");
                list.Add("\tINT8U Hidden;");
                list.Add("\tINT8U Tagable;");
                list.Add("\tINT8U EditableOnline;");
                list.Add("\tINT8U Forceable;");
                list.Add("} BlockItemDef;");
                list.Add("\n");
                //Add the Block definition structure
                list.Add("typedef struct");
                list.Add("{");
                list.Add("    INT8U Name[16];");
                list.Add("    INT8U NullTerminator;");
                list.Add("\tINT8U FuncNum;");
                list.Add("\tINT8U Version;");
                list.Add("\tINT8U Alignment1;");
                // BlockDef's positional initializers in the C files fill these members in order.
                // generateA5CFile writes NULL for both pointers, and generateCFile writes the
                // block's converter and rules function names.
                list.Add("\tVersionFuncPtr VersionConverter;");
                list.Add("\tValueCheckPtr RuleFunc;");
                list.Add("\tINT16U NumItems;");
                list.Add("\tINT8U Alignment2;");
                list.Add("\tINT8U Alignment3;");
                // Items[] is a flexible array member, so each BlockDef instance is sized by the
                // brace list of items in its C initializer.
                list.Add("\tBlockItemDef Items[];");
                list.Add("} BlockDef;");
                list.Add("\n");
                //Add the block pointers
                list.Add("typedef struct");
                list.Add("{");
                list.Add("\tBlockItemDef *ItemDef;");
                list.Add("\tBlockItemRuntime *ItemRuntime;");
                list.Add("} ItemInfo;");
                list.Add("\n");
                //Generate the number of items for each block
                foreach (Block b in provDef.GetAllBlocks())
                {
                    list.Add("#define NUM_" + removeblck(b.Name) + "_ITEMS " + (b.InputList.Count + b.OutputList.Count));
                }
                //Generate enumerations
                foreach (Block b in provDef.GetAllBlocks())
                {
                    // One enum per block lists inputs first, then outputs. This is the same order
                    // the C files use for the Items array, so each enumerator's value is that
                    // item's index in its block.
                    list.Add("typedef enum");
                    list.Add("{");
                    foreach (BlockItem i in b.InputList)
                    {
                        // Each enumerator is "e", the stripped block name, an underscore, the
                        // display name after Common's cleanup, an underscore and the item ID.
                        // Appending the ID separates items whose cleaned names would otherwise
                        // match.
                        list.Add("    e" + removeblck(b.Name) + "_" + comm.removeAllWhitespaceandIllegalCCharacters(i.DisplayName) + "_" + i.itemID.ToString() + ",");
                    }
                    foreach (BlockItem i in b.OutputList)
                    {
                        list.Add("    e" + removeblck(b.Name) + "_" + comm.removeAllWhitespaceandIllegalCCharacters(i.DisplayName) + "_" + i.itemID.ToString() + ",");
                    }
                    list.Add("} te" + removeblck(b.Name) + "Items;");
                    list.Add("\n");
                }
                list.Add("\n");
                //Add the func num define
                list.Add("#define BLOCK_FUNC_DEF_ARRAY_SIZE 128");
                list.Add("extern const BlockFuncPtr BlockFunctions[BLOCK_FUNC_DEF_ARRAY_SIZE];");
                list.Add("extern const BlockDef *BlockDefinitions[BLOCK_FUNC_DEF_ARRAY_SIZE];");
                list.Add("\n");
                //Externs and const
                foreach (Block b in provDef.GetAllBlocks())
                {
                    // Declares each block's definition constant. The C files define one
                    // "<name>_Def" per block, using the same removeblck name.
                    list.Add("extern const BlockDef " + removeblck(b.Name) + "_Def;");
                }
                list.Add("\n");

                list.Add("#endif");

                // Lines are joined with "\n" only, so the file gets Unix line endings and no
                // trailing newline after "#endif".
                fullText += String.Join("\n", list.ToArray());

                FileIO.WriteToTextFile(fullPath, fullText);

				// Returns true once WriteToTextFile returns. An exception thrown while writing is
				// not caught here, so it reaches the caller.
				return true;
			}
			else
			{
				// When the target directory does not exist, nothing is created or written.
				return false;	
			}
		}


        /// <summary>
        /// Returns C Header bool.
        /// </summary>
        /// <param name="provDef">Dingo Item Definitions class filled from eventual dingodef1a</param>
        /// <returns>Bool of success.</returns>
        public static bool generateHeaderFile(DingoItemDef provDef, FirmwareSpecs firmSpec, String TempDirectory)
        {
            Common comm = new Common();
            String path = TempDirectory;
            if (Directory.Exists(path))
            {
                // Differs from generateA5HeaderFile in three places: RemoteLocal has the enum
                // type, BlockItemDef.Name holds 16 bytes, and there are exported prototypes for
                // each block's run, version-converter and rules functions.
                String fullPath = path + "\\Blockdef.h";
                String fullText = null;
                List<String> list = new List<String>();

                //add the header guards
                list.Add("#ifndef BLOCKDEF_H");
                list.Add("#define BLOCKDEF_H");
                list.Add("");
                list.Add("#ifdef _WIN32");
                list.Add("    #define WIN_DLL_EXPORT __declspec(dllexport)");
                list.Add("    #define ADD_CALL __cdecl");
                list.Add("#else");
                list.Add("    #define WIN_DLL_EXPORT");
                list.Add("    #define ADD_CALL");
                list.Add("#endif");
                list.Add("\n");
                //Add the number of blocks to the header
                list.Add("#define MAX_NUM_BLOCKS " + firmSpec.MAX_NUM_BLOCKS);
                list.Add("#define BLOCK_DATA_SIZE " + firmSpec.BLOCK_DATA_SIZE);
                list.Add("\n");
                //Add the block ware version info
                list.Add("#define BLOCKWARE_MAJOR_VERSION " + provDef.VersionString.Substring(0, provDef.VersionString.IndexOf('.')));
                list.Add("#define BLOCKWARE_MINOR_VERSION " + provDef.VersionString.Substring(provDef.VersionString.IndexOf('.') + 1,
                        provDef.VersionString.Length - (provDef.VersionString.IndexOf('.') + 1)));
                list.Add("\n");
                //Add the data type enumeration
                list.Add("typedef enum");
                list.Add("{");
                for (int i = 0; i < firmSpec.VALUE_TYPE_ENUMS.Length; i++)
                {
                    list.Add("    e" + firmSpec.VALUE_TYPE_ENUMS[i] + ",");
                }
                list.Add("} teDrawDataTypes;");
                list.Add("\n");
                //Add the remote or local type
                list.Add("typedef enum");
                list.Add("{");
                list.Add("\teSourceSelf,");
                list.Add("    eSourceLocal,");
                list.Add("    eSourceRemote,");
                list.Add("} teRemoteLocalSourceTypes;");
                list.Add("\n");
                //Add the Block Source structure
                list.Add("typedef struct");
                list.Add("{");
                // An enum-typed field, whose size depends on the C compiler, unlike the fixed
                // INT8U used in the A5 header.
                list.Add("    teRemoteLocalSourceTypes RemoteLocal;");
                list.Add("    INT8U Alignment1;");
                list.Add("    INT16U SourceBlockNum;");
                list.Add("    INT16U SourceBlockItem;");
                list.Add("    INT16U Alignment2;");
                list.Add("} BlockItemSource;");
                list.Add("\n");
                //RUNTIME
                //Add the Block Item Structure
                list.Add("typedef struct");
                list.Add("{");
                list.Add("    t32Union Value;");
                list.Add("    t32Union InverseValue;");
                list.Add("    INT16U WatchBufferPosition;");
                list.Add("    INT8U ExportForWatch;");
                list.Add("    INT8U Force;");
                list.Add("    INT16U CRC;");
                list.Add("    BlockItemSource Source;");
                list.Add("    INT16U ItemID;");
                list.Add("    INT16U TagBufferPosition;");
                list.Add("    INT8U ReadOnly;");
                list.Add("\tINT8U Retentive;");
                list.Add("\tINT8U IsTagged;");
                list.Add("\tINT8U Alignment1;");
                list.Add("\tINT8U Alignment2;");
                list.Add("\tINT8U Alignment3;");
                list.Add("} BlockItemRuntime;");
                list.Add("\n");
                //Add the Block Runtime Structure
                list.Add("typedef struct");
                list.Add("{");
                list.Add("\tINT8U FirstRun;");
                list.Add("\tINT8U Updating;");
                list.Add("\tINT8U Message[16];");
                list.Add("\tINT8U NullTerminator1;");
                list.Add("\tINT8U Alignment1;");
                list.Add("\tINT16U CRC;");
                list.Add("\tINT8U UniqueID[16];");
                list.Add("\tINT8U Name[16];");
                list.Add("\tINT8U NullTerminator2;");
                list.Add("\tINT8U Alignment2;");
                list.Add("\tINT16U BlockFuncNum;");
                list.Add("\tINT16U NumItems;");
                list.Add("\tINT8U BlockVersion;");
                list.Add("\tINT8U Alignment3;");
                list.Add("\tINT8U Alignment4;");
                list.Add("\tINT8U Alignment5;");
                list.Add("\tBlockItemRuntime Items[1];");
                list.Add("} BlockRuntime;");
                list.Add("\n");
                //Add the config Structure
                list.Add("typedef struct");
                list.Add("{");
                list.Add("\tINT8U Updating;");
                list.Add("\tINT8U Error;");
                list.Add("//\tINT8U Message[16];");
                list.Add("\tINT16U CRC;");
                list.Add("\tINT8U Name[64];");
                list.Add("\tINT8U NullTerminator;");
                list.Add("\tINT8U PLINK_IA_Enabled;");
                list.Add("\tINT8U UserVersion;");
                list.Add("\tINT8U Blockware_Maj_Ver;");
                list.Add("\tINT16U LastBlock;");
                list.Add("\tINT16U TagsLayoutID;");
                list.Add("\tINT16U BlockDataCRC;");
                list.Add("\tINT16U ModbusPanelCRC;");
                list.Add("\tINT8U BlockData[BLOCK_DATA_SIZE];");
                list.Add("\tBlockRuntime *BlockRuntimePointers[MAX_NUM_BLOCKS];");
                list.Add("}tsConfig;");
                list.Add("\n");
                //DEFINITIONS
                list.Add("typedef void(*VoidFuncPtr)(void);");
                list.Add("typedef void(*VersionFuncPtr)(tsConfig*, BlockRuntime*);");
                list.Add("typedef INT8U(*ValueCheckPtr)(tsConfig*,BlockRuntime*, INT8U, INT8U, INT32S, INT8U*, INT16U);");
                list.Add("typedef void(*BlockFuncPtr)(tsConfig*, BlockRuntime*);");
                list.Add("\n");
                //Add the Block Item Definition
                list.Add("typedef struct");
                list.Add("{");
                // 16 bytes here. generateCFile truncates item display names longer than 16
                // characters to fit this array.
                list.Add("    INT8U Name[16];");
                list.Add("    INT8U NullTerminator;");
                list.Add("    INT8U Alignment1;");
                list.Add("    INT16U ItemID;");
                list.Add("\tteDrawDataTypes InternalType;");
                list.Add("\tINT8U LegacyParameterID;");
                list.Add("\tINT8U ROIfNotInSM;");
                list.Add("\tINT8U IsOutput;");
                list.Add("\tt32Union Min;");
                list.Add("\tt32Union Max;");
                list.Add("\tt32Union Default;");
                list.Add("\tINT8U InternalDecPt;");
                list.Add("\tINT8U DisplayDecPt;");
                list.Add("\tINT8U Retentive;");
                list.Add("\tINT8U RetentiveOverridable;");
                list.Add("\tINT8U ReadOnly;");
                list.Add("\tINT8U Restricted;");
                list.Add("\tINT8U Private;");
                list.Add("\tINT8U PasswordLevel;");
                list.Add("\tINT8U Hidden;");
                list.Add("\tINT8U Tagable;");
                list.Add("\tINT8U EditableOnline;");
                list.Add("\tINT8U Forceable;");
                list.Add("} BlockItemDef;");
                list.Add("\n");
                //Add the Block definition structure
                list.Add("typedef struct");
                list.Add("{");
                list.Add("    INT8U Name[16];");
                list.Add("    INT8U NullTerminator;");
                list.Add("\tINT8U FuncNum;");
                list.Add("\tINT8U Version;");
                list.Add("\tINT8U Alignment1;");
                list.Add("\tVersionFuncPtr VersionConverter;");
                list.Add("\tValueCheckPtr RuleFunc;");
                list.Add("\tINT16U NumItems;");
                list.Add("\tINT8U Alignment2;");
                list.Add("\tINT8U Alignment3;");
                list.Add("\tBlockItemDef Items[];");
                list.Add("} BlockDef;");
                list.Add("\n");
                //Add the block pointers
                list.Add("typedef struct");
                list.Add("{");
                list.Add("\tBlockItemDef *ItemDef;");
                list.Add("\tBlockItemRuntime *ItemRuntime;");
                list.Add("} ItemInfo;");
                list.Add("\n");
                //Generate the number of items for each block
                foreach (Block b in provDef.GetAllBlocks())
                {
                    list.Add("#define NUM_" + removeblck(b.Name) + "_ITEMS " + (b.InputList.Count + b.OutputList.Count));
                }
                //Generate enumerations
                foreach (Block b in provDef.GetAllBlocks())
                {
                    list.Add("typedef enum");
                    list.Add("{");
                    foreach (BlockItem i in b.InputList)
                    {
                        list.Add("    e" + removeblck(b.Name) + "_" + comm.removeAllWhitespaceandIllegalCCharacters(i.DisplayName) + "_" + i.itemID.ToString() + ",");
                    }
                    foreach (BlockItem i in b.OutputList)
                    {
                        list.Add("    e" + removeblck(b.Name) + "_" + comm.removeAllWhitespaceandIllegalCCharacters(i.DisplayName) + "_" + i.itemID.ToString() + ",");
                    }
                    list.Add("} te" + removeblck(b.Name) + "Items;");
                    list.Add("\n");
                }
                //Externs and const
                foreach (DingoItem d in provDef.GetAllBlocks())
                {
                    // Declares the block's run function under the stripped name. BlockFunctions in
                    // Blockdef.c lists these same names, so a prototype is needed for every block
                    // placed in the table.
                    list.Add("WIN_DLL_EXPORT void ADD_CALL " + removeblck(d.Name) + "(tsConfig *Config, BlockRuntime *Block);");
                }
                list.Add("\n");
                foreach (DingoItem d in provDef.GetAllBlocks())
                {
                    // The "<name>VersionConverter" and "<name>RulesFunc" names match what
                    // generateDefFile writes into VersionConverterFunction and RulesFunction.
                    // generateCFile copies those fields into each BlockDef initializer.
                    list.Add("WIN_DLL_EXPORT void ADD_CALL " + removeblck(d.Name) + "VersionConverter(tsConfig *Config, BlockRuntime *Block);");
                }
                list.Add("\n");
                foreach (DingoItem d in provDef.GetAllBlocks())
                {
                    // The rules function parameter list must stay in step with the ValueCheckPtr
                    // typedef above, since BlockDef.RuleFunc holds a pointer to it.
                    list.Add("WIN_DLL_EXPORT INT8U ADD_CALL " + removeblck(d.Name) + "RulesFunc(tsConfig *Config, BlockRuntime *Block, INT8U ItemChangeRequest, INT8U ItemNum, INT32S NewVal, INT8U *Message, INT16U BlockNum);");
                }
                list.Add("\n");
                //Add the func num define
                list.Add("#define BLOCK_FUNC_DEF_ARRAY_SIZE 128");
                list.Add("extern const BlockFuncPtr BlockFunctions[BLOCK_FUNC_DEF_ARRAY_SIZE];");
                list.Add("extern const BlockDef *BlockDefinitions[BLOCK_FUNC_DEF_ARRAY_SIZE];");
                list.Add("\n");
                //Externs and const
                foreach (DingoItem d in provDef.GetAllBlocks())
                {
                    list.Add("extern const BlockDef " + removeblck(d.Name) + "_Def;");
                }
                list.Add("\n");

                list.Add("#endif");

                fullText += String.Join("\n", list.ToArray());

                FileIO.WriteToTextFile(fullPath, fullText);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the first four characters whenever "blck" appears anywhere in the string, so
        /// callers pass names that start with it. For example, "blckPID" gives "PID", while "PID"
        /// is returned unchanged. A null argument throws on Contains.
        /// </summary>
        public static String removeblck(String inString)
        {
            if (inString.Contains("blck"))
            {
                inString = inString.Remove(0, 4);
            }
            return inString;
        }
        #endregion

        #region GENERATE C-FILE
        /// <summary>
        /// Returns C file bool
        /// </summary>
        /// <param name="provDef">Dingo Item Definitions class filled from eventual dingodef1a</param>
        /// <returns>Bool of success</returns>
        public static bool generateCFile(DingoItemDef provDef, FirmwareSpecs firmSpec, String TempDirectory)
		{
			String path = TempDirectory;
			if (Directory.Exists(path))
			{
				String fullPath = path + "\\Blockdef.c";
				String fullText = null;
				List<String> list = new List<String>();

				// Blockdef.h must come after Types.h, because the header uses the integer and
				// union types without defining them.
				list.Add("#include \"mqx.h\"");
				list.Add("#include \"Types.h\"");
				list.Add("#include <limits.h>");
				list.Add("#include \"Blockdef.h\"");
				list.Add("#include \"password_levels.h\"");
				list.Add("\n");

				//Create the functions list in order of their function number. Missing numbers are replaced with NOP (for quick change)
				List<String> blockNames = new List<String>();

				// Starts as null, and null plus the joined string gives just the joined string.
				String functionsList = null;

				List<Block> unsortedList = new List<Block>();
				//Copy the blocks into a list
				foreach(Block b in provDef.GetAllBlocks())
				{
					// The blocks are copied into a list so the selection pass below can scan them
					// repeatedly and check which ones are already sorted.
					unsortedList.Add(b);
				}

				//Create a sorted list of all of the blocks
				List<Block> sortedBlocks = new List<Block>();
				//Iterate over the entire unsorted list of blocks
				for (int j = 0; j < unsortedList.Count; j++)
				{
					//Block with lowest func num
					Block lowest = null;
					//Search the block list for the lowest number that hasn't been sent to the sorted list
					foreach (Block b in unsortedList)
					{
						//First check if it's been added yet
						if (!sortedBlocks.Contains(b))
						{
							//Case 1: If the result is null, add it right away
							//Case 2: We have found the lowest
							if (lowest == null)
							{
								// Each outer pass picks the unsorted block with the smallest
								// FunctionNumber and appends it, so n blocks take n passes of up
								// to n comparisons each.
								lowest = b;
							}
							else if (b.FunctionNumber < lowest.FunctionNumber)
							{
								// The comparison is strict, so among blocks with the same
								// FunctionNumber the one that comes first in GetAllBlocks order is
								// taken first.
								lowest = b;
							}
						}
					}
					//Add the lowest block to the sorted list
					if (!sortedBlocks.Contains(lowest))
					{
						// Each pass finds one block not yet sorted, so after the loop every block
						// is in sortedBlocks, ordered by rising function number.
						sortedBlocks.Add(lowest);
					}
				}

				//We should now have a sorted list of all of the blocks
				for (int i = 0; i <= sortedBlocks[sortedBlocks.Count - 1].FunctionNumber; i++)
				{
					// The table runs from 0 to the highest function number, so the last sorted
					// block sets its length. With no blocks, sortedBlocks[-1] throws
					// ArgumentOutOfRangeException. Blocks numbered 0, 2 and 3 named A, B and C
					// give ["A","NOP","B","C"].
					Boolean add = false;

					foreach (Block b in sortedBlocks)
					{
						if (b.FunctionNumber == i)
						{
							// A block is added for each match, so two blocks sharing a number both
							// land in the list and shift every later entry one slot from its
							// function number.
							blockNames.Add(removeblck(b.Name));
							add = true;
						}
					}

					if (!add)
					{
						// Unused function numbers get "NOP" so that array index equals function
						// number. This generator emits no NOP function or NOP_Def, so the C build
						// has to define both for the tables to link.
						blockNames.Add("NOP");
					}
				}

				// Produces text such as "A,NOP,B,C". C zero-fills the rest of the 128-entry array
				// past the last listed function.
				functionsList += String.Join(",", blockNames.ToArray());
				list.Add("const BlockFuncPtr BlockFunctions[BLOCK_FUNC_DEF_ARRAY_SIZE] = {" + functionsList + "};");

				String funcDefs = null;
                String[] temp = blockNames.ToArray();
                for(int i = 0; i < temp.Length; i++)
                {
                    // Turns each name into the address of its definition constant, so "NOP"
                    // becomes "&NOP_Def" and "PID" becomes "&PID_Def". This keeps BlockDefinitions
                    // index-aligned with BlockFunctions.
                    temp[i] = "&" + temp[i] + "_Def";
                }
				funcDefs += String.Join(",", temp);
				list.Add("const BlockDef *BlockDefinitions[BLOCK_FUNC_DEF_ARRAY_SIZE] = {" + funcDefs + "};");
				list.Add("\n");
				list.Add("\n");
				foreach (DingoItem d in provDef.GetAllBlocks())
				{
					// The definitions are written in GetAllBlocks order, not sorted order. That is
					// harmless because the tables refer to them by name.
					Block b = d as Block;

					list.Add("const BlockDef " + removeblck(d.Name) + "_Def =");
                    list.Add("{");
                    // Positional initializer following BlockDef's field order: Name,
                    // NullTerminator, FuncNum, Version, Alignment1, VersionConverter, RuleFunc,
                    // NumItems, Alignment2, Alignment3, Items. Adding or moving a header field
                    // requires the same change here.
                    list.Add("     \"" + b.DisplayName + "\",");
                    list.Add("     0,");
                    list.Add("     " + b.FunctionNumber + ",");
                    list.Add("     " + b.BlockVersion + ",");
                    list.Add("     0,");
                    // The converter and rules function names come from the block's definition and
                    // are written verbatim as C identifiers. They must match the prototypes
                    // Blockdef.h declares for each block.
                    list.Add("     " + b.VersionConverterFunction + ",");
                    list.Add("     " + b.RulesFunction + ",");
                    // Uses the header's per-block count macro instead of a literal, so NumItems
                    // agrees with the item enum for the same block.
                    list.Add("     NUM_" + removeblck(b.Name) + "_ITEMS,");
                    list.Add("     0,");
                    list.Add("     0,");
                    list.Add("     {");
                    // A block with no items still gets an empty "{ }" item list. Only the entries
                    // inside are skipped.
                    if ((b.InputList.Count + b.OutputList.Count) > 0)
                    {
                        String name = "";
						foreach (BlockItem i in b.InputList)
						{
							// Display names longer than 16 characters are cut to their first 16 so
							// the literal fits BlockItemDef.Name[16]. A 20-character name keeps
							// only characters 0 to 15.
							if (i.DisplayName.Length > 16)
							{
								name = i.DisplayName.Substring(0, 16);
							}
							else
							{
								name = i.DisplayName;
							}

							// Each entry fills BlockItemDef in order. The two zeros are
							// NullTerminator and Alignment1, followed by ItemID, the type
							// enumerator, LegacyParameterID and ROIfNotInSM. The literal 0 that
							// follows is IsOutput for inputs. Booleans become 1 or 0, and Min, Max
							// and Default use generateTypeString designators.
							list.Add("         {\"" + name + "\",0,0," + i.itemID + ",e" + i.InternalType + "," + i.LegacyParamID + "," + (i.ROIfNotInSM == true ? 1 : 0) + ",0,"
								+ "{" + generateTypeString("e" + i.InternalType) + " = " + i.MinLabel + "},"
								+ "{" + generateTypeString("e" + i.InternalType) + " = " + i.MaxLabel + "},"
								+ "{" + generateTypeString("e" + i.InternalType) + " = " + i.Default + "}," + i.InternalDecPt + "," + i.DisplayDecPt + "," + (i.Retentive == true ? 1 : 0)
								+ "," + (i.RetentiveOverridable == true ? 1 : 0) + "," + (i.ReadOnly == true ? 1 : 0) + "," + (i.Restricted == true ? 1 : 0) + "," + (i.Private == true ? 1 : 0)
								+ "," + i.PasswordLevel + "," + (i.Hidden == true ? 1 : 0) + "," + (i.Tagable == true ? 1 : 0) + "," + (i.EditableOnline == true ? 1 : 0) + "," + (i.Forceable == true ? 1 : 0) + "},");
						}

						foreach (BlockItem i in b.OutputList)
						{
							if (i.DisplayName.Length > 16)
							{
								name = i.DisplayName.Substring(0, 16);
							}
							else
							{
								name = i.DisplayName;
							}

							// The same layout as the input entries, except IsOutput is 1. Outputs
							// come after inputs, matching the order of the header's item enum.
							list.Add("         {\"" + name + "\",0,0," + i.itemID + ",e" + i.InternalType + "," + i.LegacyParamID + "," + (i.ROIfNotInSM == true ? 1 : 0) + ",1,"
								+ "{" + generateTypeString("e" + i.InternalType) + " = " + i.MinLabel + "},"
								+ "{" + generateTypeString("e" + i.InternalType) + " = " + i.MaxLabel + "},"
								+ "{" + generateTypeString("e" + i.InternalType) + " = " + i.Default + "}," + i.InternalDecPt + "," + i.DisplayDecPt + "," + (i.Retentive == true ? 1 : 0)
								+ "," + (i.RetentiveOverridable == true ? 1 : 0) + "," + (i.ReadOnly == true ? 1 : 0) + "," + (i.Restricted == true ? 1 : 0) + "," + (i.Private == true ? 1 : 0)
								+ "," + i.PasswordLevel + "," + (i.Hidden == true ? 1 : 0) + "," + (i.Tagable == true ? 1 : 0) + "," + (i.EditableOnline == true ? 1 : 0) + "," + (i.Forceable == true ? 1 : 0) + "},");
						}
                    }
                    list.Add("     }");
					list.Add("};");
				}

				// Joined with "\n" like the headers, so the last "};" has no newline after it.
				fullText += String.Join("\n", list.ToArray());

				FileIO.WriteToTextFile(fullPath, fullText);

				return true;
			}
			else
			{
				return false;
			}
		}


        /// <summary>
        /// Returns C file bool
        /// </summary>
        /// <param name="provDef">Dingo Item Definitions class filled from eventual dingodef1a</param>
        /// <returns>Bool of success</returns>
        public static bool generateA5CFile(DingoItemDef provDef, FirmwareSpecs firmSpec, String TempDirectory)
        {
            String path = TempDirectory;
            if (Directory.Exists(path))
            {
                // Differs from generateCFile in several ways: it targets BlockdefA5.h, keeps item
                // names at full length for its Name[64], writes NULL for both function pointers,
                // leaves BlockFunctions commented out, and adds a U suffix to a 4294967295 Max or
                // Default.
                String fullPath = path + "\\BlockdefA5.c";
                String fullText = null;
                List<String> list = new List<String>();

                // The mqx.h include is written commented out, so this file compiles without that
                // header.
                list.Add("//#include \"mqx.h\"");
                list.Add("#include \"Types.h\"");
                list.Add("#include <limits.h>");
                list.Add("#include \"BlockdefA5.h\"");
                list.Add("#include \"password_levels.h\"");
                list.Add("\n");
                // Defined here so the NULL pointers in each BlockDef initializer compile without a
                // standard header that provides NULL.
                list.Add("#define NULL ((void *)0)");
                list.Add("\n");

                //Create the functions list in order of their function number. Missing numbers are replaced with NOP (for quick change)
                List<String> blockNames = new List<String>();

                String functionsList = null;

                List<Block> unsortedList = new List<Block>();
                //Copy the blocks into a list
                foreach (Block b in provDef.GetAllBlocks())
                {
                    unsortedList.Add(b);
                }

                //Create a sorted list of all of the blocks
                List<Block> sortedBlocks = new List<Block>();
                //Iterate over the entire unsorted list of blocks
                for (int j = 0; j < unsortedList.Count; j++)
                {
                    //Block with lowest func num
                    Block lowest = null;
                    //Search the block list for the lowest number that hasn't been sent to the sorted list
                    foreach (Block b in unsortedList)
                    {
                        //First check if it's been added yet
                        if (!sortedBlocks.Contains(b))
                        {
                            //Case 1: If the result is null, add it right away
                            //Case 2: We have found the lowest
                            if (lowest == null)
                            {
                                lowest = b;
                            }
                            else if (b.FunctionNumber < lowest.FunctionNumber)
                            {
                                lowest = b;
                            }
                        }
                    }
                    //Add the lowest block to the sorted list
                    if (!sortedBlocks.Contains(lowest))
                    {
                        sortedBlocks.Add(lowest);
                    }
                }

                //We should now have a sorted list of all of the blocks
                for (int i = 0; i <= sortedBlocks[sortedBlocks.Count - 1].FunctionNumber; i++)
                {
                    Boolean add = false;

                    foreach (Block b in sortedBlocks)
                    {
                        if (b.FunctionNumber == i)
                        {
                            blockNames.Add(removeblck(b.Name));
                            add = true;
                        }
                    }

                    if (!add)
                    {
                        blockNames.Add("NOP");
                    }
                }

                functionsList += String.Join(",", blockNames.ToArray());
                // The function table is emitted as a comment. Only BlockDefinitions is defined in
                // this file, even though BlockdefA5.h declares both arrays extern.
                list.Add("//const BlockFuncPtr BlockFunctions[BLOCK_FUNC_DEF_ARRAY_SIZE] = {" + functionsList + "};");

                String funcDefs = null;
                String[] temp = blockNames.ToArray();
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = "&" + temp[i] + "_Def";
                }
                funcDefs += String.Join(",", temp);
                // Built from the same sorted, NOP-filled name list as the table above, so index i
                // still holds the definition for function number i.
                list.Add("const BlockDef *BlockDefinitions[BLOCK_FUNC_DEF_ARRAY_SIZE] = {" + funcDefs + "};");
                list.Add("\n");
                list.Add("\n");
                foreach (DingoItem d in provDef.GetAllBlocks())
                {
                    Block b = d as Block;

                    list.Add("const BlockDef " + removeblck(d.Name) + "_Def =");
                    list.Add("{");
                    list.Add("     \"" + b.DisplayName + "\",");
                    list.Add("     0,");
                    list.Add("     " + b.FunctionNumber + ",");
                    list.Add("     " + b.BlockVersion + ",");
                    list.Add("     0,");
                    // Both function pointers are NULL in this variant, so no per-block converter
                    // or rules function is referenced.
                    list.Add("     NULL,");
                    list.Add("     NULL,");
                    list.Add("     NUM_" + removeblck(b.Name) + "_ITEMS,");
                    list.Add("     0,");
                    list.Add("     0,");
                    list.Add("     {");
                    if ((b.InputList.Count + b.OutputList.Count) > 0)
                    {
                        foreach (BlockItem i in b.InputList)
                        {
                            // In C, an unsuffixed decimal 4294967295 takes a wider signed type,
                            // while the U suffix makes it unsigned. Only an exact match gets the
                            // suffix, so "4294967295 " or a hex form is written unchanged. Min is
                            // never suffixed.
                            String defName = i.Default;
                            if (i.Default == "4294967295")
                            {
                                defName += "U";
                            }
                            String maxName = i.MaxLabel;
                            if (i.MaxLabel == "4294967295")
                            {
                                maxName += "U";
                            }
                            // Unlike generateCFile, the display name is written at full length,
                            // because BlockdefA5.h gives BlockItemDef.Name 64 bytes.
                            list.Add("         {\"" + i.DisplayName + "\",0,0," + i.itemID + ",e" + i.InternalType + "," + i.LegacyParamID + "," + (i.ROIfNotInSM == true ? 1 : 0) + ",0,"
                                + "{" + generateTypeString("e" + i.InternalType) + " = " + i.MinLabel + "},"
                                + "{" + generateTypeString("e" + i.InternalType) + " = " + maxName + "},"
                                + "{" + generateTypeString("e" + i.InternalType) + " = " + defName + "}," + i.InternalDecPt + "," + i.DisplayDecPt + "," + (i.Retentive == true ? 1 : 0)
                                + "," + (i.RetentiveOverridable == true ? 1 : 0) + "," + (i.ReadOnly == true ? 1 : 0) + "," + (i.Restricted == true ? 1 : 0) + "," + (i.Private == true ? 1 : 0)
                                + "," + i.PasswordLevel + "," + (i.Hidden == true ? 1 : 0) + "," + (i.Tagable == true ? 1 : 0) + "," + (i.EditableOnline == true ? 1 : 0) + "," + (i.Forceable == true ? 1 : 0) + "},");
                        }

                        foreach (BlockItem i in b.OutputList)
                        {
                            String defName = i.Default;
                            if (i.Default == "4294967295")
                            {
                                defName += "U";
                            }
                            String maxName = i.MaxLabel;
                            if (i.MaxLabel == "4294967295")
                            {
                                maxName += "U";
                            }
                            // Output entries differ from input entries only in the IsOutput value
                            // 1 after ROIfNotInSM.
                            list.Add("         {\"" + i.DisplayName + "\",0,0," + i.itemID + ",e" + i.InternalType + "," + i.LegacyParamID + "," + (i.ROIfNotInSM == true ? 1 : 0) + ",1,"
                                + "{" + generateTypeString("e" + i.InternalType) + " = " + i.MinLabel + "},"
                                + "{" + generateTypeString("e" + i.InternalType) + " = " + maxName + "},"
                                + "{" + generateTypeString("e" + i.InternalType) + " = " + defName + "}," + i.InternalDecPt + "," + i.DisplayDecPt + "," + (i.Retentive == true ? 1 : 0)
                                + "," + (i.RetentiveOverridable == true ? 1 : 0) + "," + (i.ReadOnly == true ? 1 : 0) + "," + (i.Restricted == true ? 1 : 0) + "," + (i.Private == true ? 1 : 0)
                                + "," + i.PasswordLevel + "," + (i.Hidden == true ? 1 : 0) + "," + (i.Tagable == true ? 1 : 0) + "," + (i.EditableOnline == true ? 1 : 0) + "," + (i.Forceable == true ? 1 : 0) + "},");
                        }
                    }

                    list.Add("     }");
                    list.Add("};");
                }

                fullText += String.Join("\n", list.ToArray());

                FileIO.WriteToTextFile(fullPath, fullText);

                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region GENERATE DEF FILE
        //Items must be added in proper order. Inputs, intercycles, tempRam, params, volram, hidden, outputs

        /// <summary>
        /// Adds an item to the def file string list
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Description"></param>
        /// <param name="SName"></param>
        /// <param name="ItemID"></param>
        /// <param name="headerFile"></param>
        public static void AddItemStart(String Name, String Description, String SName, ref uint ItemID, List<String> headerFile)
        {
            // Backslashes are stripped from names and descriptions before they are written into
            // XML text. Other XML-special characters are escaped in the written name and
            // description, and removed from the generated short name.
            Name = Name.Trim().Replace(@"\", "");
            Description = Description.Trim().Replace(@"\", "");
            headerFile.Add("\t\t<BlockItem>");
            headerFile.Add("\t\t\t<DisplayName>" + System.Security.SecurityElement.Escape(Name) + "</DisplayName>");
            headerFile.Add("\t\t\t<Description>" + System.Security.SecurityElement.Escape(Description) + "</Description>");

            // A short name given by the caller is kept after trimming, so only an empty or
            // all-space SName falls back to deriving one from Name.
            String temp = SName.Trim();
            if (temp.Length < 1)//missing shortname
            {
                // Keeps at most the first three characters left after stripping. "Flow Rate"
                // becomes "FlowRate" and then "Flo", "Ab" stays "Ab", and a name made only of
                // stripped characters gives an empty short name.
                temp = Name.Replace(" ", "").Replace("?","").Replace("<", "").Replace(">", "").Replace("&", "").Replace("'", "");
                int shortLength = 3;
                if (temp.Length < shortLength)
                {
                    shortLength = temp.Length;
                }
                temp = temp.Substring(0, shortLength);
            }
            headerFile.Add("\t\t\t<ShortName>" + temp + "</ShortName>");
            // Writes the current ID, then increments the caller's counter through ref. If ItemID
            // is 4 on entry, the element reads 4 and the caller sees 5 afterwards, so consecutive
            // items in a block get consecutive IDs.
            headerFile.Add("\t\t\t<ItemID>" + ItemID++ + "</ItemID>");
        }
        /// <summary>
        /// Adds item type info to list
        /// </summary>
        /// <param name="IntType"></param>
        /// <param name="IntDecPt"></param>
        /// <param name="DefTagType"></param>
        /// <param name="DefDecPt"></param>
        /// <param name="DisplayDecPt"></param>
        /// <param name="trd"></param>
        /// <param name="twm"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="def"></param>
        /// <param name="headerFile"></param>
        public static void AddItemType(String IntType, String IntDecPt, String DefTagType, String DefDecPt,
            String DisplayDecPt, String trd, String twm, String min, String max, String def, List<String> headerFile)
        {
            // All values are inserted as given, with no escaping, so callers pass plain numbers
            // and type names. Elements are written in a fixed order after the item's start
            // elements and before AddItemEnd's flags.
            headerFile.Add("\t\t\t<InternalType>" + IntType + "</InternalType>");
            headerFile.Add("\t\t\t<InternalDecPt>" + IntDecPt + "</InternalDecPt>");
            headerFile.Add("\t\t\t<DefaultTagType>" + DefTagType + "</DefaultTagType>");
            headerFile.Add("\t\t\t<DefaultTagDecPt>" + DefDecPt + "</DefaultTagDecPt>");
            headerFile.Add("\t\t\t<DisplayDecPt>" + DisplayDecPt + "</DisplayDecPt>");
            headerFile.Add("\t\t\t<TagReadDivisor>" + trd + "</TagReadDivisor>");
            headerFile.Add("\t\t\t<TagWriteMultiplier>" + twm + "</TagWriteMultiplier>");
            headerFile.Add("\t\t\t<Min>" + min + "</Min>");
            headerFile.Add("\t\t\t<Max>" + max + "</Max>");
            headerFile.Add("\t\t\t<Default>" + def + "</Default>");
        }
        /// <summary>
        /// Adds the ending of the item list for the def file.
        /// </summary>
        /// <param name="InOrOut"></param>
        /// <param name="Retentive"></param>
        /// <param name="RetentiveOverridable"></param>
        /// <param name="ReadOnly"></param>
        /// <param name="Restricted"></param>
        /// <param name="Private"></param>
        /// <param name="PasswordLevel"></param>
        /// <param name="Hidden"></param>
        /// <param name="Tagable"></param>
        /// <param name="EditableOnline"></param>
        /// <param name="ROIfNotInSM"></param>
        /// <param name="Forceable"></param>
        /// <param name="headerFile"></param>
        public static void AddItemEnd(String InOrOut, String Retentive, String RetentiveOverridable, String ReadOnly, String Restricted,
            String Private, String PasswordLevel, String Hidden, String Tagable, String EditableOnline, String ROIfNotInSM, String Forceable, List<String> headerFile)
        {
            // Closes the BlockItem element opened by AddItemStart, so every item needs Start, then
            // Type, then End, in that order, with any legacy-ID element placed between Start and
            // Type.
            headerFile.Add("\t\t\t<InOrOut>" + InOrOut + "</InOrOut>");
            headerFile.Add("\t\t\t<Retentive>" + Retentive + "</Retentive>");
            headerFile.Add("\t\t\t<RetentiveOverridable>" + RetentiveOverridable + "</RetentiveOverridable>");
            headerFile.Add("\t\t\t<ReadOnly>" + ReadOnly + "</ReadOnly>");
            headerFile.Add("\t\t\t<Restricted>" + Restricted + "</Restricted>");
            headerFile.Add("\t\t\t<Private>" + Private + "</Private>");
            headerFile.Add("\t\t\t<PasswordLevel>" + PasswordLevel + "</PasswordLevel>");
            headerFile.Add("\t\t\t<Hidden>" + Hidden + "</Hidden>");
            headerFile.Add("\t\t\t<Tagable>" + Tagable + "</Tagable>");
            headerFile.Add("\t\t\t<EditableOnline>" + EditableOnline + "</EditableOnline>");
            headerFile.Add("\t\t\t<ROIfNotInSM>" + ROIfNotInSM + "</ROIfNotInSM>");
            headerFile.Add("\t\t\t<Forceable>" + Forceable + "</Forceable>");
            headerFile.Add("\t\t</BlockItem>");
        }
        /// <summary>
        /// Adds all of the inputs to the block
        /// </summary>
        /// <param name="Block">XML Block to gather inputs from</param>
        /// <param name="headerFile">List of strings of the entire def file</param>
        public static void AddInputs(PCC3_Block Block, List<String> headerFile, ref uint ItemID)
        {
            // One item per entry in InputList, in list order. Each gets the next ItemID from the
            // shared counter.
            foreach(PCC3_Input input in Block.InputList)
            {
                // The input's Description serves as both display name and description, and
                // shortName becomes the short name, or a derived one when it is blank.
                AddItemStart(input.Description, input.Description, input.shortName, ref ItemID, headerFile);
                // Written between the start elements and the type elements, so LegacyInputID sits
                // right after ItemID in the XML.
                headerFile.Add("\t\t\t<LegacyInputID>" + input.inputNum + "</LegacyInputID>");
                if(input.Type == 1)
                {//1 = FLOAT
                    // Any Type other than 1 falls to the BIT branch, so unknown input types are
                    // written as digital inputs with range 0 to 1.
                    AddItemType("SINT32", "3", "SINT16", "2", "2", "10", "10", "-327680", "327670", "0", headerFile);
                }
                else
                {//0 = DIGITAL/INT
                    AddItemType("BIT", "0", "BIT", "0", "0", "0", "0", "0", "1", "0", headerFile);
                }
                // Inputs are not retentive but retentive-overridable. They are tagable, editable
                // online and forceable, at technician level, and not read-only, restricted,
                // private or hidden.
                AddItemEnd("Input", "0", "1", "0", "0", "0", "eTechnicianLevel", "0", "1", "1", "0", "1", headerFile);
            }
        }
        /// <summary>
        /// Adds all of the intercycle items
        /// </summary>
        /// <param name="Block">XML Block to gather inputs from.</param>
        /// <param name="Name">The Name of the block.</param>
        /// <param name="headerFile">List of strings of the entire def file.</param>
        /// <param name="ItemID">The current ItemID.</param>
        public static void AddIntercycle(PCC3_Block Block, String Name, List<String> headerFile, ref uint ItemID)
        {
            // Runs from 1 through Icycle inclusive, so Icycle 3 gives three items with short names
            // I1, I2 and I3, and Icycle 0 adds none.
            for (uint i = 1; i <= Block.Icycle; i++)
            {
                // Produces placeholder names such as "PIDIntercycle1RENAMEME" for both display
                // name and description.
                AddItemStart(Name + "Intercycle" + i + "RENAMEME", Name + "Intercycle" + i + "RENAMEME", "I" + i, ref ItemID, headerFile);
                // A UINT32 item covering 0 to 4294967295 with default 0 and no decimal places.
                AddItemType("UINT32", "0", "SINT16", "2", "0", "0", "0", "0", "4294967295", "0", headerFile);
                // Intercycle items are read-only, restricted, private and hidden at factory level.
                // They are not retentive, tagable, editable online or forceable.
                AddItemEnd("Input", "0", "0", "1", "1", "1", "eFactoryLevel", "1", "0", "0", "0", "0", headerFile);
            }
        }
        /// <summary>
        /// Adds all of the parameters
        /// </summary>
        /// <param name="Block"></param>
        /// <param name="Name"></param>
        /// <param name="headerFile"></param>
        /// <param name="ItemID"></param>
        public static void AddParams(PCC3_Block Block, String Name, List<String> headerFile, ref uint ItemID)
        {
            int pc = 0; //this is so the legacy param ID still increases. Sometimes new blocks have zero/less params than legacy. We need the legacy with the true PC param ID
            foreach (PCC3_Param param in Block.ParamList)
            {
                // Only the first numOfParams entries of ParamList are written. If the list is
                // longer the rest are skipped, and with numOfParams 0 no parameter items appear.
                if (pc < Block.numOfParams)
                {
                    pc++;
                    // The short name is "P" plus the parameter number, so paramNum 7 gives "P7".
                    // The same number is written as LegacyParameterID on the next line.
                    AddItemStart(param.Name, param.Description, "P" + param.paramNum, ref ItemID, headerFile);
                    headerFile.Add("\t\t\t<LegacyParameterID>" + param.paramNum + "</LegacyParameterID>");
                    if (param.Type == 1)
                    {
                        // Float parameters (Type 1) get three internal decimals and the
                        // parameter's own display decimals. Min, Max and Default come from the
                        // parameter converted to strings.
                        AddItemType("SINT32", "3", "SINT16", "2", "" + param.Decimal, "10", "10", "" + param.Min, "" + param.Max, "" + param.Default, headerFile);
                    }
                    else
                    {
                        // Every other Type is written as a whole-number SINT32 with no decimals,
                        // using the parameter's own limits.
                        AddItemType("SINT32", "0", "SINT16", "0", "0", "0", "0", "" + param.Min, "" + param.Max, "" + param.Default, headerFile);
                    }

                    String param_vis = "eFactoryLevel";
                    // Security 0 and 1 map to operator level, 2 to technician, 3 to engineer, and
                    // 4 or any other value to factory level.
                    switch (param.Security)
                    {
                        case 0:
                        case 1:
                            param_vis = "eOperatorLevel";
                            break;
                        case 2:
                            param_vis = "eTechnicianLevel";
                            break;
                        case 3:
                            param_vis = "eEngineerLevel";
                            break;
                        case 4:
                            param_vis = "eFactoryLevel";
                            break;
                        default:
                            param_vis = "eFactoryLevel";
                            break;
                    }

                    // ROIfNotInSM defaults to "0". The switch below sets it to "1" only for the
                    // listed parameter numbers of the named blocks, such as parameters 7, 8 and 9
                    // of PID.
                    String roini = "0";

                    switch (Name)
                    {
                        case "ROUT":
                            if (param.paramNum == 1 || param.paramNum == 2)
                            {
                                roini = "1";
                            }
                            break;
                        case "DOUT":
                            if (param.paramNum == 1 || param.paramNum == 2)
                            {
                                roini = "1";
                            }
                            break;
                        case "OPLR":
                            if (param.paramNum == 1)
                            {
                                roini = "1";
                            }
                            break;
                        case "AABO":
                            if (param.paramNum == 1)
                            {
                                roini = "1";
                            }
                            break;
                        case "ZAIN":
                            if (param.paramNum == 1 || param.paramNum == 2)
                            {
                                roini = "1";
                            }
                            break;
                        case "PID":
                            if (param.paramNum == 7 || param.paramNum == 8 || param.paramNum == 9)
                            {
                                roini = "1";
                            }
                            break;
                        case "AOUT":
                            if (param.paramNum == 1 || param.paramNum == 2)
                            {
                                roini = "1";
                            }
                            break;
                        case "TOUT":
                            if (param.paramNum == 1 || param.paramNum == 2 || param.paramNum == 3 || param.paramNum == 8)
                            {
                                roini = "1";
                            }
                            break;
                        case "DIN":
                            if (param.paramNum == 1 || param.paramNum == 2)
                            {
                                roini = "1";
                            }
                            break;
                        case "DABO":
                            if (param.paramNum == 1)
                            {
                                roini = "1";
                            }
                            break;
                        case "PB":
                            if (param.paramNum == 1)
                            {
                                roini = "1";
                            }
                            break;
                        default:
                            break;
                    }

                    // Parameters are retentive, tagable and editable online, not forceable,
                    // read-only, restricted, private or hidden. The security level and ROIfNotInSM
                    // come from above.
                    AddItemEnd("Input", "1", "0", "0", "0", "0", param_vis, "0", "1", "1", roini, "0", headerFile);
                }
            }
        }
        /// <summary>
        /// Adds all of the volram items
        /// </summary>
        /// <param name="Block"></param>
        /// <param name="Name"></param>
        /// <param name="headerFile"></param>
        public static void AddVolRam(PCC3_Block Block, String Name, List<String> headerFile, ref uint ItemID)
        {
            // Same shape as the intercycle items, with short names V1, V2 and so on. The
            // difference is that these are written with Retentive set to 1.
            for (uint i = 1; i <= Block.VolRam; i++)
            {
                AddItemStart(Name + "VolRam" + i + "RENAMEME", Name + "VolRam" + i  + "RENAMEME", "V" + i, ref ItemID, headerFile);
                AddItemType("UINT32", "0", "SINT16", "2", "0", "0", "0", "0", "4294967295", "0", headerFile);
                AddItemEnd("Input", "1", "0", "1", "1", "1", "eFactoryLevel", "1", "0", "0", "0", "0", headerFile);
            }
        }
        /// <summary>
        /// Adds all of the hidden items
        /// </summary>
        /// <param name="Block"></param>
        /// <param name="Name"></param>
        /// <param name="headerFile"></param>
        public static void AddHidden(PCC3_Block Block, String Name, List<String> headerFile, ref uint ItemID)
        {
            // Like the volram items, with short names H1, H2 and so on, also retentive, read-only,
            // restricted, private and hidden at factory level.
            for (uint i = 1; i <= Block.hidden; i++)
            {
                AddItemStart(Name + "Hidden" + i + "RENAMEME", Name + "Hidden" + i + "RENAMEME", "H" + i, ref ItemID, headerFile);
                AddItemType("UINT32", "0", "SINT16", "2", "0", "0", "0", "0", "4294967295", "0", headerFile);
                AddItemEnd("Input", "1", "0", "1", "1", "1", "eFactoryLevel", "1", "0", "0", "0", "0", headerFile);
            }
        }
        /// <summary>
        /// Adds the output element
        /// </summary>
        /// <param name="Block"></param>
        /// <param name="Name"></param>
        /// <param name="headerFile"></param>
        public static void AddMainOutput(PCC3_Block Block, String Name, List<String> headerFile, ref uint ItemID)
        {
            // Every emitted block gets exactly one main output, display and short name
            // "Output"/"OUT", placed after all input-side items.
            AddItemStart("Output", "Output", "OUT", ref ItemID, headerFile);
            // FType 1 gives the scaled SINT32 form, and any other value gives a BIT output.
            if (Block.FType == 1)
            {//1 = FLOAT
                AddItemType("SINT32", "3", "SINT16", "2", "2", "10", "10", "-327680", "327670", "0", headerFile);
            }
            else
            {//0 = DIGITAL/INT
                AddItemType("BIT", "0", "BIT", "0", "0", "0", "0", "0", "1", "0", headerFile);
            }
            String param_vis = "eTechnicianLevel";
            // Function numbers 38, 55 and 98 get operator level, 5 and 97 get eLoggedOut, and all
            // others stay at technician level.
            switch (Block.FuncNum)
            {
                case 38:
                case 55:
                case 98:
                    param_vis = "eOperatorLevel";
                    break;
                case 5:
                case 97:
                    param_vis = "eLoggedOut";
                    break;
                default:
                    break;
            }
            AddItemEnd("Output", "0", "0", "0", "0", "0", param_vis, "0", "1", "1", "0", "1", headerFile);
        }
        /// <summary>
        /// Adds all of the outputs after the main block.
        /// </summary>
        /// <param name="Block"></param>
        /// <param name="Name"></param>
        /// <param name="headerFile"></param>
        public static void AddAuxOutputs(PCC3_Block Block, String Name, List<String> headerFile, ref uint ItemID)
        {
            // Only the AOUT, TOUT and ZAIN block names get extra outputs. Any other name adds
            // nothing. Each extra output is written at engineer level with the same flags as the
            // main output.
            if (Name == "AOUT")
            {
                AddItemStart("SM", "SM", "SM", ref ItemID, headerFile);
                AddItemType("BIT", "0", "BIT", "0", "0", "0", "0", "0", "1", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);
            }
            else if (Name == "TOUT")
            {
                // TOUT adds three outputs in this order: TCODE as SINT32, then TTRIP and SM as
                // bits.
                AddItemStart("TCODE", "TCODE", "TCODE", ref ItemID, headerFile);
                AddItemType("SINT32", "3", "SINT16", "2", "2", "10", "10", "-327680", "327670", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);

                AddItemStart("TTRIP", "TTRIP", "TTRIP", ref ItemID, headerFile);
                AddItemType("BIT", "0", "BIT", "0", "0", "0", "0", "0", "1", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);

                AddItemStart("SM", "SM", "SM", ref ItemID, headerFile);
                AddItemType("BIT", "0", "BIT", "0", "0", "0", "0", "0", "1", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);
            }
            else if (Name == "ZAIN")
            {
                // ZAIN adds eleven outputs: five SINT32 values (FGT, TEMP, OHMS, HRS, DIAG)
                // followed by six bits (NORM, CAL, PASS, FAIL, LOGAS, HIGAS).
                AddItemStart("Flue Gas Temp", "Flue Gas Temperature", "FGT", ref ItemID, headerFile);
                AddItemType("SINT32", "3", "SINT16", "2", "2", "10", "10", "-327680", "327670", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);

                AddItemStart("Cell Temp", "Cell Temperature", "TEMP", ref ItemID, headerFile);
                AddItemType("SINT32", "3", "SINT16", "2", "2", "10", "10", "-327680", "327670", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);

                AddItemStart("Cell Impedance", "Cell Impedance", "OHMS", ref ItemID, headerFile);
                AddItemType("SINT32", "3", "SINT16", "2", "2", "10", "10", "-327680", "327670", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);

                AddItemStart("AC Hours", "Hours Until Next Auto Cal", "HRS", ref ItemID, headerFile);
                AddItemType("SINT32", "3", "SINT16", "2", "2", "10", "10", "-327680", "327670", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);

                AddItemStart("Diagnostic Code", "Diagnostic Code", "DIAG", ref ItemID, headerFile);
                AddItemType("SINT32", "3", "SINT16", "2", "2", "10", "10", "-327680", "327670", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);

                AddItemStart("Normal Operation", "Normal Operation", "NORM", ref ItemID, headerFile);
                AddItemType("BIT", "0", "BIT", "0", "0", "0", "0", "0", "1", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);

                AddItemStart("Cal In Progress", "Cal In Progress", "CAL", ref ItemID, headerFile);
                AddItemType("BIT", "0", "BIT", "0", "0", "0", "0", "0", "1", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);

                AddItemStart("Auto Cal Passed", "Auto Cal Passed", "PASS", ref ItemID, headerFile);
                AddItemType("BIT", "0", "BIT", "0", "0", "0", "0", "0", "1", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);

                AddItemStart("Auto Cal Failed", "Auto Cal Failed", "FAIL", ref ItemID, headerFile);
                AddItemType("BIT", "0", "BIT", "0", "0", "0", "0", "0", "1", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);

                AddItemStart("Open Low Cal Gas", "Open Low Cal Gas", "LOGAS", ref ItemID, headerFile);
                AddItemType("BIT", "0", "BIT", "0", "0", "0", "0", "0", "1", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);

                AddItemStart("Open High Cal Gas", "Open High Cal Gas", "HIGAS", ref ItemID, headerFile);
                AddItemType("BIT", "0", "BIT", "0", "0", "0", "0", "0", "1", "0", headerFile);
                AddItemEnd("Output", "0", "0", "0", "0", "0", "eEngineerLevel", "0", "1", "1", "0", "1", headerFile);
            }
        }
        /// <summary>
        /// Returns def1a generation bool.
        /// </summary>
        /// <param name="TempDirectory">File path to folder to save generated file in.</param>
        /// <returns></returns>
        public static bool generateDefFile(String TempDirectory)
		{
            Common comm = new Common();
            String path = TempDirectory;
			if (Directory.Exists(path))
			{
				// The output file name has no extension, and as in the other generators it is
				// joined with a backslash.
				String fullPath = path + "\\dingoDef1A";
                AccessDBReader dbr = new AccessDBReader("");
                // The block list comes from the reader's PCC4FunctionDefs property. Blocks are
                // written in the order of that list.
                List<PCC3_Block> XMLBlocks = dbr.PCC4FunctionDefs;
				String fullText = null;
				List<String> list = new List<String>();

				// The XML preamble, release name, product-code value and the two enumerations are
				// fixed text, written the same way on every run.
				list.Add("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
				list.Add("<Dingo>");
				list.Add("\t<ReleaseName>1.0</ReleaseName>");
				list.Add("\t<GlobalLimits id =\"PRODUCT_CODE\">");
				list.Add("\t\t<Value>0xB112</Value>");
				list.Add("\t</GlobalLimits>");
				list.Add("\t<Enumeration id=\"eFalseTrue\">");
				list.Add("\t\t<Enum id=\"False\">FALSE</Enum>");
				list.Add("\t\t<Enum id=\"True\">TRUE</Enum>");
				list.Add("\t</Enumeration>");
				list.Add("\t<Enumeration id=\"eOffOn\">");
				list.Add("\t\t<Enum id=\"Off\">OFF</Enum>");
				list.Add("\t\t<Enum id=\"On\">ON</Enum>");
				list.Add("\t</Enumeration>");

				foreach (PCC3_Block XMLBlock in XMLBlocks)
				{
					String displayName = XMLBlock.IDName;

					String noSpaces = null;
					// noSpaces keeps slashes and parentheses, while displayName below also removes
					// them. An IDName of "blckRATE (A)" gives a DisplayName of "RATE(A)" but an id
					// and function prefix of "RATEA".
					noSpaces = displayName.Replace(" ", "").Replace("blck", "");
					//Remove illegal characters
					displayName = displayName.Replace(" ", "").Replace("/", "").Replace("(", "").Replace(")", "").Replace("blck", "");
                 
					//PLINK
					String PLINK = "PLINK";
					String SM = "SM";
					String AABO = "AABO";
					String DABO = "DABO";
					String TCODE = "TCODE";
					String TTRIP = "TTRIP";

					//Illegal blocks, look for, and if found, don't add
					if (displayName != PLINK && displayName != SM && displayName != AABO && displayName != DABO && displayName != TCODE && displayName != TTRIP)
					{
						// The id gets the "blck" prefix back, which removeblck strips again when
						// the C generators build identifiers from it.
						list.Add("\t<Block id = \"blck" + displayName + "\">");
						list.Add("\t\t<LegacyController>PCC3</LegacyController>");
						list.Add("\t\t<DisplayName>" + noSpaces + "</DisplayName>");
						list.Add("\t\t<Description>NO DESCRIPTION</Description>");
						// FunctionNumber and LegacyFunctionNumber are both written from FuncNum,
						// so the new table position equals the legacy number.
						list.Add("\t\t<FunctionNumber>" + XMLBlock.FuncNum + "</FunctionNumber>");
						list.Add("\t\t<LegacyFunctionNumber>" + XMLBlock.FuncNum + "</LegacyFunctionNumber>");
						list.Add("\t\t<Version>" + "1" + "</Version>");
						// These names match the "<name>VersionConverter" and "<name>RulesFunc"
						// prototypes that generateHeaderFile writes for each block.
						list.Add("\t\t<VersionConverterFunction>" + displayName + "VersionConverter" + "</VersionConverterFunction>");
						list.Add("\t\t<RulesFunction>" + displayName + "RulesFunc" + "</RulesFunction>");
						// Sums the counts from the record. Icycle 2, VolRam 1, numOfInputs 3,
						// numOfParams 4 and hidden 0 give 2+1+3+4+0+1 = 11.
						uint numItems = XMLBlock.Icycle + XMLBlock.VolRam + XMLBlock.numOfInputs + XMLBlock.numOfParams + XMLBlock.hidden + 1; //Plus one for the output
						list.Add("\t\t<NumItems>" + numItems + "</NumItems>"); //Plus one for the output
						list.Add("\t\t<SingleUse>" + XMLBlock.single + "</SingleUse>");

						// Item IDs restart at 0 for every block and are shared by reference across
						// all the Add calls below, so IDs within a block are consecutive in write
						// order.
						uint ItemID = 0;

						AddInputs(XMLBlock, list, ref ItemID);
						AddIntercycle(XMLBlock, displayName, list, ref ItemID);

						//Always add the TempRAM if the block is a block that saves information
						if (displayName == "RDIN" || displayName == "PB" || displayName == "ZAIN" || displayName == "HIALM" || displayName == "LOALM" 
							|| displayName == "DEVALM" || displayName == "RATE" || displayName == "FF" || displayName == "ASW" || displayName == "FPTH" 
							|| displayName == "RAIN" || displayName == "TOUT" || displayName == "TCODE")
						{
							// A single TempRAM item, short name TR1, is added after the intercycle
							// items for the block names listed in the condition. It has the same
							// flags as the intercycle items.
							AddItemStart(displayName + "TempRAM_RENAMEME", displayName + "TempRAM_RENAMEME", "TR1", ref ItemID, list);
							AddItemType("UINT32", "0", "SINT16", "2", "0", "0", "0", "0", "4294967295", "0", list);
							AddItemEnd("Input", "0", "0", "1", "1", "1", "eFactoryLevel", "1", "0", "0", "0", "0", list);
						}

						//Do a second temp ram if needed
						if (displayName == "ASW" || displayName == "FPTH" || displayName == "TOUT" || displayName == "RDIN" || displayName == "ZAIN")
						{
							// A second TempRAM item, TR2, is added for the smaller set of names,
							// right after TR1.
							AddItemStart(displayName + "TempRAM2_RENAMEME", displayName + "TempRAM2_RENAMEME", "TR2", ref ItemID, list);
							AddItemType("UINT32", "0", "SINT16", "2", "0", "0", "0", "0", "4294967295", "0", list);
							AddItemEnd("Input", "0", "0", "1", "1", "1", "eFactoryLevel", "1", "0", "0", "0", "0", list);
						}

						// Parameters, volram, hidden, main output and auxiliary outputs follow in
						// this order. This order decides each item's ID.
						AddParams(XMLBlock, displayName, list, ref ItemID);
						AddVolRam(XMLBlock, displayName, list, ref ItemID);
						AddHidden(XMLBlock, displayName, list, ref ItemID);
						AddMainOutput(XMLBlock, displayName, list, ref ItemID);
						AddAuxOutputs(XMLBlock, displayName, list, ref ItemID);
						// Closes the Block element opened above. Skipped blocks leave neither tag.
						list.Add("\t</Block>");
					}
				}
				// Unlike the C generators, this file ends with a newline after the root element.
				list.Add("</Dingo>\n");

				fullText += String.Join("\n", list.ToArray());

				FileIO.WriteToTextFile(fullPath, fullText);

				return true;
			}
			else
			{
				return false;
			}
		}
        #endregion
        #endregion
    }
}
