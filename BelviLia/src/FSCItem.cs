/*
 * Keeps named controller items (general items, blocks, inputs and outputs) in separate name-keyed
 * dictionaries, and turns the stored blocks into firmware source files and a printable table.
 * FSCItemEnvironment is the concrete store: putting an item or block through it also points the
 * item's Environment back at it and marks the store dirty. A Block owns ordered lists of Input and
 * Output objects, and the three generators walk those lists. generateHeaderFile, generateCFile and
 * generateCSVBlockInfo each build a list of lines, join them with newlines and write one file into
 * a folder under the user's application-data directory. The C file includes the header and defines
 * the arrays and per-block _Def objects that the header declares extern.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BelviLia
{
    #region ItemSOurce and Environment

    /// <summary>
    /// Defines an interface for a source of FSCItems given an item name.
    /// <para>
    /// FSCItems is not stateful. That is, it doesn't know the current
    /// state of the world. It only serves up the FSCItems.
    /// </para>
    /// </summary>
    public abstract class FSCItemSet
    {
        #region Serializer Properties
        // Get/set the constants
        public int MAX_CHARS_BLOCKWARE_NAME { get; set; }
        /// <summary>
        /// These settable values are not read by the generators below; generateHeaderFile takes the
        /// same-named values from GlobalVariables instead.
        /// </summary>
        public int MAX_NUM_BLOCKS { get; set; }
        public int MAX_ANALOG_OUTPUTS { get; set; }
        public int MAX_ANALOG_RETENTIVE { get; set; }
        public int RETENTIVE_ANALOG_BYTES { get; set; }
        public int MAX_DISCRETE_OUTPUTS { get; set; }
        public int MAX_DISCRETE_RETENTIVE { get; set; }
        public double RETENTIVE_DISCRETE_BYTES { get; set; }
        public int MAX_BLOCK_INPUTS { get; set; }
        public int INPUT_BYTES { get; set; }
        public int MAX_BLOCK_STORAGE { get; set; }
        public int MAX_BLOCK_RETENTIVE_STORAGE { get; set; }
        public int MAX_MODBUS_REGISTERS { get; set; }
        public int MAX_MODBUS_COILS { get; set; }
        public int MAX_ANALOG_RETENTIVE_VOLATILE { get; set; }
        public int VOLATILE_ANALOG_BYTES { get; set; }
        public int MAX_DISCRETE_RETENTIVE_VOLATILE { get; set; }
        public double VOLATILE_DISCRETE_BYTES { get; set; }
        public int MAX_ANALOG_BROADCAST_ITEMS_PER_NODE { get; set; }
        public int MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE { get; set; }
        public int MAX_NUM_NODES { get; set; }
        public int BROADCAST_ITEM_BYTES { get; set; }
        public int[] COMPATIBLE_FIRMWARE_MAJOR_VERSIONS { get; set; }
        public int[] COMPATIBLE_FIRMWARE_MINOR_VERSIONS { get; set; }
        public int FIRMWARE_MAJOR_VERSION { get; set; }
        public int FIRMWARE_MINOR_VERSION { get; set; }
        public int BLOCKWARE_MAJOR_VERSION { get; set; }
        public int BLOCKWARE_MINOR_VERSION { get; set; }
        public int[] COMPATIBLE_HARDWARE_VERSIONS { get; set; }
        public int HARDWARE_VERSION { get; set; }
        public int[] COMPATIBLE_MEMORY_MAP_VERSIONS { get; set; }
        public int MEMORY_MAP_VERSION { get; set; }
        public int PRODUCT_CODE { get; set; }
        public string PRODUCT_CODE_HEX { get; set; }
        public string[] SYSTEM_PARAMETER_FORMAT { get; set; }
        public string[] CONFIG_INFO_FORMAT { get; set; }
        public string tERROR { get; set; }
        #endregion  Serializer Properties


        /// <summary>
        /// Four independent maps keyed by name, and an item put into one is not visible through the
        /// others. A Block stored with PutBlockItem is found only by GetBlockItem, GetBlockNames
        /// and GetAllBlocks, not by GetItem.
        /// </summary>
        private Dictionary<string, FSCItem> ItemMap = new Dictionary<string, FSCItem>();
        private Dictionary<string, Input> InputSketches = new Dictionary<string, Input>();
        private Dictionary<string, Output> OutputSketches = new Dictionary<string, Output>();
        private Dictionary<string, Block> BlockSketches = new Dictionary<string, Block>();
        public virtual void PutItem(FSCItem item)
        {
            // Indexer assignment, so a second item with the same Name replaces the first rather
            // than throwing; a null Name throws ArgumentNullException from the dictionary.
            ItemMap[item.Name] = item;
        }
        public virtual void PutBlockItem(Block item)
        {
            BlockSketches[item.Name] = item;
        }
        /// <summary>
        /// Keys by Input.Name, which is the Input class's own property and not FSCItem.Name.
        /// </summary>
        public virtual void PutInputItem(Input item) {
            InputSketches[item.Name] = item;
        }
        public virtual void PutOutputItem(Output item)
        {
            OutputSketches[item.Name] = item;
        }
        public virtual void PutItems(IEnumerable<FSCItem> items, ProgressReportCallback callback)
        {
            foreach (FSCItem i in items)
            {
                // Goes through the virtual PutItem, so an override such as FSCItemEnvironment's
                // also runs for each item and marks the store dirty.
                this.PutItem(i);
            }
        }

        public FSCItem GetItem(string name)
        {
            // Turns the dictionary's KeyNotFoundException into an ItemNotFoundException that
            // carries the missing name and keeps the original as its inner exception; the Input,
            // Output and Block getters below follow the same pattern.
            try
            {
                return ItemMap[name];
            }
            catch (KeyNotFoundException e)
            {
                throw new ItemNotFoundException(name, e);
            }
        }

        public Input GetInputItem(string name)
        {
            try
            {
                return InputSketches[name];
            }
            catch (KeyNotFoundException e)
            {
                throw new ItemNotFoundException(name, e);
            }
        }

        public Output GetOutputItem(string name)
        {
            try
            {
                return OutputSketches[name];
            }
            catch (KeyNotFoundException e)
            {
                throw new ItemNotFoundException(name, e);
            }
        }
        public Block GetBlockItem(string name)
        {
            try
            {
                return BlockSketches[name];
            }
            catch (KeyNotFoundException e)
            {
                throw new ItemNotFoundException(name, e);
            }
        }
        public IEnumerable<string> GetItemNames()
        {
            List<string> names = new List<string>();
            foreach (string s in ItemMap.Keys)
            {
                names.Add(s);
            }
            // Sorted with the default string comparer, so callers get alphabetical order rather
            // than insertion order.
            names.Sort();

            return names;
        }
        public IEnumerable<string> GetBlockNames()
        {
            List<string> names = new List<string>();
            foreach (string s in BlockSketches.Keys)
            {
                names.Add(s);
            }
            names.Sort();

            return names;
        }
        public IEnumerable<FSCItem> GetAllItems()
        {
            // Lazy: values are produced as the caller enumerates, and adding to the map during
            // that enumeration makes MoveNext throw InvalidOperationException.
            IEnumerator<FSCItem> myCollectionEnum = ItemMap.Values.GetEnumerator();

            while (myCollectionEnum.MoveNext())
            {
                yield return myCollectionEnum.Current;
            }
        }
        public IEnumerable<FSCItem> GetAllBlocks()
        {
            // Blocks come out in dictionary order, not by FunctionNum; generateCFile sorts them
            // itself where function order matters.
            IEnumerator<FSCItem> myCollectionEnum = BlockSketches.Values.GetEnumerator();

            while (myCollectionEnum.MoveNext())
            {
                yield return myCollectionEnum.Current;
            }
        }
        public IEnumerable<FSCItem> GetItems(IEnumerable<string> names, ProgressReportCallback callback)
        {
            // Lazy like GetAllItems: each name is looked up only when the caller reaches it, so a
            // missing name throws ItemNotFoundException at that point, after the earlier items
            // have already been yielded.
            IEnumerator<string> enm = names.GetEnumerator();
            while (enm.MoveNext())
            {
                yield return GetItem(enm.Current);
            }
        }
        public bool HasItem(string name)
        {
            return ItemMap.ContainsKey(name);
        }
        /// <summary>
        /// Generates a Blockdef.h file according to the attributes of this class. The .h file can then be used in the QNX firmware in the blockware routines for the product.
        /// </summary>
        public void generateHeaderFile()
        {
            // Output goes to a fixed subfolder of the per-user application-data folder, which is
            // created on first use; the path is built with backslash separators.
            string appdatafolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string folder = string.Format("{0}\\{1}", appdatafolder, "Bluefield Controls");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            string path = folder + "\\Blockdef.h";
            string file = null;
            List<string> fileList = new List<string>();
            fileList.Add("#ifndef BLOCKDEF_H_");
            fileList.Add("#define BLOCKDEF_H_");
            fileList.Add("\n");
            // Each limit is written as a #define of the same name, with its value taken from
            // GlobalVariables.
            fileList.Add("#define MAX_CHARS_BLOCKWARE_NAME " + GlobalVariables.MAX_CHARS_BLOCKWARE_NAME.ToString());
            fileList.Add("#define MAX_NUM_BLOCKS " + GlobalVariables.MAX_NUM_BLOCKS.ToString());
            fileList.Add("#define MAX_ANALOG_OUTPUTS " + GlobalVariables.MAX_ANALOG_OUTPUTS.ToString());
            fileList.Add("#define MAX_ANALOG_RETENTIVE " + GlobalVariables.MAX_ANALOG_RETENTIVE.ToString());
            fileList.Add("#define MAX_ANALOG_RETENTIVE_VOLATILE " + GlobalVariables.MAX_ANALOG_RETENTIVE_VOLATILE.ToString());
            fileList.Add("#define MAX_DISCRETE_OUTPUTS " + GlobalVariables.MAX_DISCRETE_OUTPUTS.ToString());
            fileList.Add("#define MAX_DISCRETE_RETENTIVE " + GlobalVariables.MAX_DISCRETE_RETENTIVE.ToString());
            fileList.Add("#define MAX_DISCRETE_RETENTIVE_VOLATILE " + GlobalVariables.MAX_DISCRETE_RETENTIVE_VOLATILE.ToString());
            fileList.Add("#define MAX_BLOCK_INPUTS " + GlobalVariables.MAX_BLOCK_INPUTS.ToString());
            fileList.Add("#define MAX_BLOCK_STORAGE " + GlobalVariables.MAX_BLOCK_STORAGE.ToString());
            fileList.Add("#define MAX_BLOCK_RETENTIVE_STORAGE " + GlobalVariables.MAX_BLOCK_RETENTIVE_STORAGE.ToString());
            fileList.Add("#define MAX_MODBUS_REGISTERS " + GlobalVariables.MAX_MODBUS_REGISTERS.ToString());
            fileList.Add("#define MAX_MODBUS_COILS " + GlobalVariables.MAX_MODBUS_COILS.ToString());
            fileList.Add("#define MAX_ANALOG_BROADCAST_ITEMS_PER_NODE " + GlobalVariables.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE.ToString());
            fileList.Add("#define MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE " + GlobalVariables.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE.ToString());
            fileList.Add("#define MAX_NUM_NODES " + GlobalVariables.MAX_NUM_NODES.ToString());
            fileList.Add("#define MEMORY_MAP_VERSION " + GlobalVariables.MEMORY_MAP_VERSION.ToString());
            fileList.Add("#define BLOCKWARE_MAJOR_VERSION " + GlobalVariables.BLOCKWARE_MAJOR_VERSION.ToString());
            fileList.Add("#define BLOCKWARE_MINOR_VERSION " + GlobalVariables.BLOCKWARE_MINOR_VERSION.ToString());
            fileList.Add("\n");
            fileList.Add("\n");
            // The BlockItem and BlockDef layouts must match the initializer order that
            // generateCFile writes: Type, Number, SecurityLevel, Min, Max, DecPt, RuleID for
            // items, then the six counts followed by Items for blocks.
            fileList.Add("typedef struct");
            fileList.Add("{");
            fileList.Add("    INT8U Type;");
            fileList.Add("\tINT8U Number;");
            fileList.Add("\tINT8U SecurityLevel;");
            fileList.Add("\tINT16S Min;");
            fileList.Add("\tINT16S Max;");
            fileList.Add("\tINT8U DecPt;");
            fileList.Add("\tINT8U RuleID;");
            fileList.Add("} BlockItem;");
            fileList.Add("\n");
            fileList.Add("typedef struct");
            fileList.Add("{");
            fileList.Add("\tINT8U NumItems;");
            fileList.Add("\tINT8U NumInputs;");
            fileList.Add("\tINT8U NumAouts;");
            fileList.Add("\tINT8U NumDouts;");
            fileList.Add("\tINT8U NumStorage;");
            fileList.Add("    INT8U NumRetentiveStorage;");
            fileList.Add("\tBlockItem Items[];");
            fileList.Add("} BlockDef;");
            fileList.Add("\n");
            fileList.Add("\n");
            fileList.Add("typedef union{");
            // Each name becomes one 16-bit field, so the union's byte view is twice as long as the
            // name count. For 12 names the lines are ArrayU8[24] and ArrayU16[12], and both
            // overlay the Data struct.
            int num = GlobalVariables.SYSTEM_PARAMETER_FORMAT.Length;     // size of the parameter table in bytes
            string[] sysParams = GlobalVariables.SYSTEM_PARAMETER_FORMAT;
            fileList.Add("    INT8U ArrayU8[" + (num * 2).ToString() + "];");
            fileList.Add("    INT16U ArrayU16[" + num.ToString() + "];");
            fileList.Add("    struct");
            fileList.Add("    {");
            for (int i = 0; i < num; i++)
            {
                fileList.Add("        INT16U " + sysParams[i] + ";");
            }
            fileList.Add("    } Data;");
            fileList.Add("}tSystemParameters;");
            fileList.Add("\n");
            fileList.Add("\n");
            // tERROR is inserted verbatim, so it has to hold complete C text of its own.
            fileList.Add(GlobalVariables.tERROR);
            fileList.Add("\n");
            fileList.Add("\n");
            string[] configs = GlobalVariables.CONFIG_INFO_FORMAT;
            int length = configs.Length;     // size of the parameter table in bytes
            fileList.Add("typedef union");
            fileList.Add("{");
            // Same overlay scheme as the system parameters: one INT16U per config name and a byte
            // array twice that length.
            fileList.Add("\tINT8U ArrayU8[" + (length * 2).ToString() + "];");
            fileList.Add("\tINT16U ArrayU16[" + length.ToString() + "];");
            fileList.Add("\tstruct");
            fileList.Add("\t{");
            for (int j = 0; j < configs.Length; j++)
            {
                fileList.Add("        INT16U " + configs[j] + ";");
            }
            fileList.Add("\t} Data;");
            fileList.Add("}ConfigInfo;");
            fileList.Add("\n");
            fileList.Add("\n");
            // One prototype per stored block, with DisplayName used as the C function name, so
            // display names have to be distinct, valid C identifiers.
            foreach (FSCItem fi in GetAllBlocks())
            {
                fileList.Add("void " + fi.DisplayName + "(void);");
            }
            fileList.Add("\n");
            fileList.Add("INT8U DCONPar1Rule(INT32S BlockNum);");
            fileList.Add("\n");
            fileList.Add("\n");
            fileList.Add("extern const __flash BlockFuncPtr BlockFunctions[];");
            fileList.Add("extern const __flash RuleFuncPtr Rules[];");
            fileList.Add("extern const __flash BlockDef *BlockDefinitions[];");
            fileList.Add("\n");
            fileList.Add("\n");
            foreach (FSCItem fi in GetAllBlocks())
            {
                // Declares the BlockDef object that generateCFile defines for each block, named
                // DisplayName plus _Def.
                fileList.Add("extern const __flash BlockDef " + fi.DisplayName + "_Def;");
            }
            fileList.Add("#endif /* BOILERTASK_H_ */");
            // Lines are joined with newline characters, so each "\n" entry in the list produces a
            // blank line in the output.
            file += String.Join("\n", fileList.ToArray());
            FileIO.WriteToTextFile(path, file);
        }
        /// <summary>
        /// Generates a CSV file that contains all known block information. Used to generate BlockManualGenerator for printing purposes..
        /// </summary>
        public void generateCSVBlockInfo()
        {
            string appdatafolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string folder = string.Format("{0}\\{1}", appdatafolder, "Bluefield Controls");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Written into the same application-data subfolder as the generated C sources.
            string path = folder + "\\BlockManual.csv";
            string file = "";
            List<string> fileList = new List<string>();
            // Columns are separated by tabs, not commas, despite the .csv name, and each block
            // repeats its own header row before its data row.
            string[] blockHeader = new string[] { "Name", "Function Number", "ValueType", "BlockStorage", "Block Retentive Storage", "Description" };
            string[] inputHeader = new string[] { "Name", "SN", "Type", "Min", "Max", "Description" };
            string[] parameterHeader = new string[] { "Name", "SN", "Type", "Min", "Max", "Default", "Description" };
            string[] outputHeader = new string[] { "Name", "SN", "Type", "Min", "Max", "Description" };
            foreach (Block b in GetAllBlocks())
            {
                // A null entry writes no rows but still gets the two separator lines at the end of
                // the loop body.
                if (b != null)
                {
                    string[] blockInfo = new string[] { b.DisplayName, b.FunctionNum.ToString(), b.valType, b.BlockStorage.ToString(), b.BlockRetStorage.ToString(), b.Description };
                    fileList.Add(String.Join("\t", blockHeader));
                    fileList.Add(String.Join("\t", blockInfo));
                    fileList.Add("\n");
                    fileList.Add("Block Inputs");
                    fileList.Add(String.Join("\t", inputHeader));
                    // InputList is split by Persistent: non-persistent entries are listed here as
                    // inputs, and persistent ones appear under Block Parameters with their Value
                    // in the Default column.
                    foreach (Input i in b.InputList)
                    {
                        if (!i.Persistent)
                        {
                            string vtype = "";
                            // Only the exact string Bit gives D, and any other value type,
                            // including null, gives A. This reads Input.ValueType, while
                            // generateCFile chooses the type from valType.
                            if (i.ValueType == "Bit")
                            {
                                vtype = "D";
                            }
                            else
                            {
                                vtype = "A";
                            }
                            string[] inputInfo = new string[] { i.DisplayName, i.shortName, vtype, i.Min1, i.Max1, i.Description };
                            fileList.Add(String.Join("\t", inputInfo));
                        }
                    }
                    fileList.Add("\n");
                    fileList.Add("Block Parameters");
                    fileList.Add(String.Join("\t", parameterHeader));
                    foreach (Input p in b.InputList)
                    {
                        if (p.Persistent)
                        {
                            string vtype = "";
                            if (p.ValueType == "Bit")
                            {
                                vtype = "D";
                            }
                            else
                            {
                                vtype = "A";
                            }
                            string[] parameterInfo = new string[] { p.DisplayName, p.shortName, vtype, p.Min1, p.Max1, p.Value, p.Description };
                            fileList.Add(String.Join("\t", parameterInfo));
                        }
                    }
                    fileList.Add("\n");
                    fileList.Add("Block Outputs");
                    fileList.Add(String.Join("\t", outputHeader));
                    // Outputs have no Persistent split, and their limits come from Min and Max
                    // rather than Min1 and Max1.
                    foreach (Output o in b.OutputList)
                    {
                        string vtype = "";
                        if (o.ValueType == "Bit")
                        {
                            vtype = "D";
                        }
                        else
                        {
                            vtype = "A";
                        }
                        string[] outputInfo = new string[] { o.DisplayName, o.shortName, vtype, o.Min, o.Max, o.Description };
                        fileList.Add(String.Join("\t", outputInfo));
                    }
                }
                fileList.Add("\n");
                fileList.Add("\n");
            }
            file += String.Join("\n", fileList.ToArray());
            FileIO.WriteToTextFile(path, file);
        }
        /// <summary>
        /// Temporary use function will get rid of once miniQNX is removed from the blockware routine. // accounts for miniQNX library in firmware
        /// </summary>
        /// <param name="minMax"> min or max to be reverted back to the way it was. </param>
        public string revertMINMax(string minMax)
        {
            // The strings are compared literally, so only exact decimal text maps: -32768 becomes
            // INT_MIN, 32767 becomes INT_MAX and 65535 becomes UINT_MAX. Anything else, such as
            // +32767, is returned unchanged. The three values are distinct, so at most one
            // replacement applies.
            string minOrMax = minMax;
            if (minOrMax == Int16.MinValue.ToString())
            {
                minOrMax = "INT_MIN";
            }
            if (minOrMax == Int16.MaxValue.ToString())
            {
                minOrMax = "INT_MAX";
            }
            if (minOrMax == UInt16.MaxValue.ToString())
            {
                minOrMax = "UINT_MAX";
            }
            return minOrMax;
        }
        /// <summary>
        /// Generates a Blockdef.c file according to the attributes of this class. The .c file can then be used in the QNX firmware in the blockware routines for the product.
        /// </summary>
        public void generateCFile()
        {
            string appdatafolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string folder = string.Format("{0}\\{1}", appdatafolder, "Bluefield Controls");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Written beside Blockdef.h in the same application-data subfolder.
            string path = folder + "\\Blockdef.c";
            string file = null;
            List<string> fileList = new List<string>();
            fileList.Add("#include \"FreeRTOS.h\"");
            fileList.Add("#include \"Utilities.h\"");
            fileList.Add("#include \"task.h\"");
            fileList.Add("#include \"typedefs.h\"");
            fileList.Add("#include \"semphr.h\"");
            // Blockdef.h is included so the types and extern declarations written by
            // generateHeaderFile are in scope for the definitions below.
            fileList.Add("#include \"Blockdef.h\"");
            fileList.Add("#include \"Blockware.h\"");
            fileList.Add("#include <limits.h>");
            fileList.Add("\n");
            fileList.Add("\n");
            List<string> funcList = new List<string>();
            string funcBlocks = null;
            string[] funcNames;
            string blockDefs = null;
            List<Block> blockList = new List<Block>();
            foreach(Block b in GetAllBlocks())
            {
                blockList.Add(b);
            }
            List<Block> blockListSorted = new List<Block>();
            // Selection sort. Each pass picks the not-yet-placed block with the smallest
            // FunctionNum, so blocks numbered 5, 2 and 9 end up as 2, 5, 9, and ties keep the
            // block met first in dictionary order. Contains compares references, because neither
            // Block nor FSCItem defines its own equality.
            for (int i = 0; i < blockList.Count; i++)
            {
                Block newBlock = null;
                foreach(Block b in blockList)
                {
                    if (!blockListSorted.Contains(b))
                    {
                        if (newBlock==null)
                        {
                            newBlock = b;
                        }
                        else
                        {
                            if (b.FunctionNum < newBlock.FunctionNum)
                            {
                                newBlock = b;
                            }
                        }
                    }
                }
                if(!blockListSorted.Contains(newBlock))
                {
                    blockListSorted.Add(newBlock);
                }
            }
            // Builds a table indexed by FunctionNum from 0 through the largest number and fills
            // gaps with NOP: blocks A and B numbered 0 and 2 give {A,NOP,B}. Reading the last
            // element needs at least one stored block; with none, the indexer throws
            // ArgumentOutOfRangeException.
            for(int x = 0; x<=blockListSorted[blockListSorted.Count-1].FunctionNum; x++)
            {
                bool found = false;
                foreach(Block b in blockListSorted)
                {
                    if(b.FunctionNum == x)
                    {
                        funcList.Add(b.DisplayName);
                        found = true;
                    }
                }
                if(!found)
                {
                    funcList.Add("NOP");
                }
            }
            funcBlocks += String.Join(",", funcList.ToArray());
            fileList.Add("const __flash BlockFuncPtr BlockFunctions[] = {" + funcBlocks + "};");
            fileList.Add("const __flash RuleFuncPtr Rules[] = {NULL, DCONPar1Rule};");
            funcNames=funcList.ToArray();

            // BlockDefinitions reuses the same order, so index n in both arrays refers to function
            // number n; a gap becomes &NOP_Def.
            for (int i = 0; i < funcNames.Length; i++)
            {
                funcNames[i] = "&" + funcNames[i] + "_Def";
            }
            blockDefs += String.Join(",", funcNames);
            fileList.Add("const __flash BlockDef *BlockDefinitions[] = {" + blockDefs + "};");
            fileList.Add("\n");
            fileList.Add("\n");
            // Definitions are emitted in dictionary order, which does not affect the tables above
            // because those refer to each definition by name.
            foreach (FSCItem fi in GetAllBlocks())
            {
                Block cvtB = (Block)fi;
                fileList.Add("const __flash BlockDef " + fi.DisplayName + "_Def =");
                fileList.Add("{");
                // NumItems counts inputs and outputs together: 3 inputs and 2 outputs give 5. It
                // is written as the first of the six counts, in BlockDef field order.
                int totalIO = cvtB.InputList.Count+cvtB.OutputList.Count;
                fileList.Add("     " + totalIO.ToString() + "," + cvtB.InputList.Count.ToString() + "," + cvtB.NumberAouts.ToString() + "," + cvtB.NumberDouts.ToString() + "," + cvtB.BlockStorage.ToString()+","+cvtB.BlockRetStorage.ToString()+",");
                fileList.Add("     {");
                if (totalIO > 0)
                {
                    foreach (Input i in cvtB.InputList)
                    {
                        // The item type is chosen from FSCItem.valType. Input Min1 and Max1 pass
                        // through revertMINMax so that limit values appear as limits.h macros, and
                        // decptpos is copied in as raw text; each row ends with RuleID 0.
                        if (i.valType == "Bit")
                        {
                            fileList.Add("         {eBlockDiscreteInput, " + i.inputNumber.ToString() + "," + i.SecurityLevel.ToString() + "," + revertMINMax(i.Min1) + "," + revertMINMax(i.Max1) + "," + i.decptpos + ",0},");
                        }
                        else
                        {
                            fileList.Add("         {eBlockAnalogInput, " + i.inputNumber.ToString() + "," + i.SecurityLevel.ToString() + "," + revertMINMax(i.Min1) + "," + revertMINMax(i.Max1) + "," + i.decptpos + ",0},");
                        }
                    }
                    foreach (Output o in cvtB.OutputList)
                    {
                        // Output numbers continue after the inputs: with 3 inputs, output 0 is
                        // written as item 3. Output Min and Max are written as stored, without
                        // revertMINMax.
                        int oN = o.outputNumber + cvtB.InputList.Count;
                        if (o.valType == "Bit")
                        {
                            fileList.Add("         {eBlockDiscreteOutput, " + oN.ToString() + "," + o.SecurityLevel.ToString() + "," + o.Min + "," + o.Max + "," + o.decptpos + ",0},");
                        }
                        else
                        {
                            fileList.Add("         {eBlockAnalogOutput, " + oN.ToString() + "," + o.SecurityLevel.ToString() + "," + o.Min + "," + o.Max + "," + o.decptpos + ",0},");
                        }
                    }
                }
                fileList.Add("     }");
                fileList.Add("};");
            }
            file += String.Join("\n", fileList.ToArray());
            FileIO.WriteToTextFile(path, file);
        }
    }

    /// <summary>
    /// A local dev environment, that is, creates a dev environment
    /// to go with a given item definition.
    /// </summary>
    public class FSCItemEnvironment : FSCItemSet, FSCItemSource
    {
        #region Public Members
        private FSCItemDef itemDef;
        /// <summary>
        /// Holds the objects initialized with this item definition.
        /// </summary>
        public FSCItemDef ItemDef
        {
            get { return itemDef; }
        }
        /// <summary>
        /// This class only ever sets the flag to true; resetting it is left to callers through the
        /// Dirty setter.
        /// </summary>
        private bool dirty;
        /// <summary>
        /// Set true when the local dev environment has changed.
        /// </summary>
        public bool Dirty
        {
            get { return dirty; }
            set { dirty = value; }
        }
        /// <summary>
        /// Returns true. All FSCItem's are by definition local.
        /// </summary>
        public bool Local
        {
            get { return true; }
        }
        #endregion

        #region Task Information
        /// <summary>
        /// Free-text fields that start empty, so they are not null unless a caller assigns null.
        /// </summary>
        public string SalesOrder = "";
        public string JobName = "";
        public string Company = "";
        public string ContactName = "";
        public string ContactPhone = "";
        public string Date = "";
        #endregion

        #region Public Functions
        /// <summary>
        /// Create a new local development environment.
        /// </summary>
        /// <param name="itemdef">The def to initialize with.</param>
        public FSCItemEnvironment(FSCItemDef itemdef)
        {
            this.itemDef = itemdef;
        }
        public override void PutItem(FSCItem item)
        {
            // Stores the item first, then back-links it and marks the environment changed.
            // PutInputItem and PutOutputItem are not overridden, so those calls neither set
            // Environment nor mark the store dirty.
            base.PutItem(item);
            item.Environment = this;
            dirty = true;
        }
        public override void PutBlockItem(Block item)
        {
            // Needed separately from PutItem because a block is stored only in the block map, not
            // in the general item map.
            base.PutBlockItem(item);
            item.Environment = this;
            dirty = true;
        }
        #endregion
    }
    #endregion

    #region FSC Items
    /// <summary>
    /// Common base for blocks, inputs and outputs. It holds identity and display text, addressing,
    /// security and display flags, group membership and change notification, and each subclass
    /// supplies the Clone that Copy relies on.
    /// </summary>
    public abstract class FSCItem : ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// A unique name of this item.
        /// </summary>
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string decptpos { get; set; }
        public string valType { get; set; }
        /// <summary>
        /// The environment that we were loaded from, or null if not loaded.
        /// </summary>
        public FSCItemSource Environment;
        /// <summary>
        /// These lists are created per instance, but the MemberwiseClone used by the subclasses'
        /// Clone makes an item and its copy share them.
        /// </summary>
        public List <string> EnumGroupName = new List<string>();
        public int MBAddress;
        public int SecurityLevel;
        public bool Volatile;
        public bool SafeStart;
        public bool Switched;
        public int SwitchSetting;
        public string StatusItemName;
        public List<FSCItemGroup> Groups = new List<FSCItemGroup>();
        public List<FSCItemGroup> hisGroups = new List <FSCItemGroup>();
        public bool Persistent { get; set; }
        public Rule Rule;
        public List<string> DocNum = new List<string>();
        public int enumId;
        public List<string> dependency = new List<string>();
        public int IndexOffset;
        public bool NoDisplay;
        public bool NoWrite;
        /// <summary>
        /// Each subclass decides how deep its copy is; see Block.Clone and Input.Clone.
        /// </summary>
        public abstract object Clone();
        public FSCItem Copy()
        {
            return (FSCItem)Clone();
        }
        public virtual void ForceParse()
        {
        }
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; the Input and Output readValue
        /// setters call it with the name readValue.
        /// </summary>
        public void OnPropertyChange(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Parse Dependencies and Related
        public virtual IEnumerable<string> ParseDependencyList
        {
            get
            {
                // Returns a new empty list on every read unless a subclass overrides it.
                return new List<string>();
            }
        }
        public virtual string GetDocNumString()
        {
            // Joins the document numbers with a comma and a space: entries A1 and B2 give "A1,
            // B2", and an empty list gives an empty string.
            string[] l = new string[DocNum.Count];
            for (int j=0;j<l.Length;j++)
            {
                l[j] = DocNum[j].ToString();
            }
            return string.Join(", ", l);
        }
        #endregion
    }
    /// <summary>
    /// Groups ordered inputs and outputs under a function number. generateCFile uses FunctionNum as
    /// the index into the firmware function table, and uses NumberAouts, NumberDouts, BlockStorage
    /// and BlockRetStorage as BlockDef counts.
    /// </summary>
    public class Block : FSCItem
    {
        public int FunctionNum { get; set; }
        public int NumberAouts;
        public int NumberDouts;
        public int NumStorage;

        public int blockNumber{ get; set; }
        /// <summary>
        /// Forwards to FSCItem.Name, so the name used as a dictionary key is the same whether the
        /// block is seen as a Block or as an FSCItem.
        /// </summary>
        public new string Name { get { return base.Name; } set { base.Name = value; } }

        private List<Input> Inputs = new List<Input>();
        private List<Output> Outputs = new List<Output>();

        /// <summary>
        /// Kept in step with the object lists only by addInput and addOutput; adding through
        /// InputList or OutputList does not update these names.
        /// </summary>
        public List<string> InputNames = new List<string>();
        public List<string> OutputNames =new List<string>();

        public int BlockStorage { get; set; }
        public int BlockRetStorage { get; set; }
        public override object Clone()
        {
            // MemberwiseClone shares every reference field, and only Inputs is then replaced by a
            // new list of cloned Input objects. Outputs, InputNames and OutputNames remain the
            // same lists as the original's.
            Block copy = (Block)this.MemberwiseClone();

            copy.Inputs = new List<Input>(Inputs.Count);
            foreach(FSCItem i in this.Inputs)
            {
                copy.Inputs.Add((Input)i.Clone());
            }
            return copy;
        }
        public Block Copy()
        {
            return (Block)this.Clone();
        }
        public Block() { }

        public List<Input> InputList
        {
            // Returns the live list rather than a copy, so changes made through it reach the block
            // and every generator.
            get { return this.Inputs;}
        }
        public List<Output> OutputList
        {
            get { return this.Outputs; }
        }

        public void addInput(Input input)
        {
            this.Inputs.Add(input);
            this.InputNames.Add(input.Name);
        }
        public void addOutput(Output output)
        {
            this.Outputs.Add(output);
            this.OutputNames.Add(output.Name);
        }
        public FSCItem GetMin()
        {
            // Both GetMin and GetMax return a full clone of the block made through Clone.
            return this.Copy();
        }
        public FSCItem GetMax()
        {
            return this.Copy();
        }
        public virtual UInt16 ToUInt16(string val)
        {
            // Convert.ToUInt16 throws FormatException on non-numeric text and OverflowException
            // outside 0 to 65535, for example on -1 or 70000.
            return Convert.ToUInt16(val);
        }
    }
    /// <summary>
    /// Represents an FSC input parameter.
    /// </summary>
    public class Input : FSCItem
    {
        /// <summary>
        /// Reads and writes the same field as myBlock; adding the input to a block through addInput
        /// does not set it.
        /// </summary>
        public Block newOwner
        {
            get { return myBlock; }
            set { myBlock = value; }
        }
        private Block myBlock;
        private String valueloc;
        private String _readValue;
        public string Value
        {
            get { return this.valueloc; }
            // The setter skips equal assignments and, unlike readValue, raises no PropertyChanged.
            set
            {
                if (this.valueloc != value)
                { this.valueloc = value; }
            }
        }
        public string readValue
        {
            get { return this._readValue; }
            // Raises PropertyChanged with readValue only when the new text differs, so repeated
            // equal reads cause no notification.
            set
            {
                if (this._readValue != value)
                {
                    _readValue = value;
                    OnPropertyChange("readValue");
                }

            }
        }
        public string Min1 { get; set; }
        public string Max1 { get; set; }
        public string ValueType { get; set; }
        /// <summary>
        /// Hides FSCItem.Name. PutInputItem and addInput read this property, while code that holds
        /// the input as an FSCItem reads the base property, so the two can differ.
        /// </summary>
        public string Name { get; set; }
        public string shortName { get; set; }
        int valueCount;
        /// <summary>
        /// Written as the item Number in the BlockDef rows that generateCFile emits.
        /// </summary>
        public int inputNumber;
        public int parameterNumber;
        public int volatileNumber;

        public bool displayInBlock { get; set; }
        public string source;
        // createInput constructor
        public Input(String init, String min, String max, String valt)
        {
            // The constructor sets ValueType from valt, but leaves the base valType, which
            // generateCFile reads, unset.
            ValueType = valt;
            this.Min1 = min;
            this.Max1 = max;
            this.Value = init;
        }

        public override object Clone()
        {
            Input copy = (Input)this.MemberwiseClone();
            // string.Clone returns the same instance, so the copy's Value refers to the same
            // string; a null Value throws NullReferenceException here.
            copy.Value = (string)(this.Value.Clone());
            return copy;
        }
        public void ParseMin(string s)
        {
            // Null or empty text leaves Min1 as it is; any other string is stored unchanged.
            // ParseMax follows the same rule for Max1.
            if (s != null && s != "")
                this.Min1 = (string)Convert.ChangeType(s, typeof(string));
        }
        public void ParseMax(string s)
        {
            if (s != null && s != "")
                this.Max1 = (string)Convert.ChangeType(s, typeof(string));
        }
        public UInt16 ToUInt16(string val)
        {
            return Convert.ToUInt16(val);
        }
    }
    /// <summary>
    /// Represents an FSC output parameter.
    /// </summary>
    public class Output : FSCItem
    {
        public string Value { get; set; }
        private String _readValue;
        public string readValue
        {
            get { return this._readValue; }
            set
            {
                if (this._readValue != value)
                {
                    _readValue = value;
                    OnPropertyChange("readValue");
                }

            }
        }

        public string Min { get; set; }
        public string Max { get; set; }
        public string ValueType { get; set; }
        /// <summary>
        /// Hides FSCItem.Name in the same way as Input.Name; addOutput and PutOutputItem read this
        /// property.
        /// </summary>
        public string Name { get; set; }
        public string shortName { get; set; }
        int valueCount;
        /// <summary>
        /// Index among the block's outputs; generateCFile adds the block's input count to it to get
        /// the item Number.
        /// </summary>
        public int outputNumber;
        public string sink;
        /// <summary>
        /// Unlike Input, the constructor takes no value type, so ValueType and valType stay null
        /// until assigned.
        /// </summary>
        public Output(String init, String min, String max)
        {
            this.Min = min;
            this.Max = max;
            this.Value = init;
        }

        public override object Clone()
        {
            Output copy = (Output)this.MemberwiseClone();
            // As in Input.Clone, the copy shares the same string, and a null Value throws
            // NullReferenceException.
            copy.Value = (string)(this.Value.Clone());
            return copy;
        }
        public void ParseMin(string s)
        {
            // Null or empty text leaves Min unchanged; ParseMax does the same for Max.
            if (s != null && s != "")
                this.Min = (string)Convert.ChangeType(s, typeof(string));
        }
        public void ParseMax(string s)
        {
            if (s != null && s != "")
                this.Max = (string)Convert.ChangeType(s, typeof(string));
        }
        public UInt16 ToUInt16(string val)
        {
            return Convert.ToUInt16(val);
        }
    }
    public class OutputList
    {
        public OutputList(int numOfoutputs)
        {
            string[,] ids = new string[numOfoutputs, 2];
        }
    }
    public class InputList
    {
        public InputList(int numOfInputs)
        {
            string[,] ids = new string[numOfInputs, 2];
        }
    }
    /// <summary>
    /// Allows manufacturer to specify what FSC item had problems.
    /// </summary>
    public class FSCItemException : Exception
    {
        /// <summary>
        /// A  message describing the exception.
        /// </summary>
        public string NewMessage;
        /// <summary>
        /// Message returns NewMessage rather than the base message, because the constructor passes
        /// nothing to Exception.
        /// </summary>
        public override string Message
        {
            get { return NewMessage; }
        }
        public FSCItemException(string NewMes)
        {
            NewMessage = NewMes;
        }
    }
    #endregion
}
