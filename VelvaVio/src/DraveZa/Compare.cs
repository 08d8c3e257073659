/*
 * Compares the block configurations of two NodeManagers and reports differences in block
 * functions, input links, parameter values and Ethernet settings. The NodeManager overload picks a
 * node from each manager, builds its config struct and Modbus text, and passes them to the struct
 * overload. That overload logs function mismatches first, and compares inputs and parameters only
 * when there are none. It then compares network settings and, unless ParameterCopy is set, writes
 * the log to the desktop and opens it. With ParameterCopy, differing parameters are imported into
 * the app's node manager and differing network settings into the original manager.
 */
using InteropTest.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using DraveZa.ViewModel;
using DraveZa.ComObjects;
using System.Diagnostics;
using DraveZa.ComObjects.ConfigStruct;
using DraveZa.View;
using DraveZa_Library;
using DraveZa_Library.DataSources;
using DraveZa_Library.DataSources.Local;

namespace DraveZa
{
    public static class Compare
    {
        /// <summary>
        /// Asks the user to pick a node when a manager holds more than one. Cancelling the dialog,
        /// or having no nodes, leaves the node null, and the compare then returns false.
        /// </summary>
        public static bool Compare2files(NodeManager original, NodeManager read)
        {
            Node originalNode = null;
            Node readNode = null;
            if (original.Nodes.Count > 1)
            {
                NodeSelectPage nsp = new NodeSelectPage(original);
                bool? test = nsp.ShowDialog();
                if (test == true)
                {
                    originalNode = nsp.SelectedNode;
                }
            }
            else if (original.Nodes.Count == 1)
            {
                originalNode = original.Nodes[0];
            }
            if (read.Nodes.Count > 1)
            {
                NodeSelectPage nsp = new NodeSelectPage(read);
                bool? test = nsp.ShowDialog();
                if (test == true)
                {
                    readNode = nsp.SelectedNode;
                }
            }
            else if (read.Nodes.Count == 1)
            {
                readNode = read.Nodes[0];
            }
            if (originalNode == null || readNode == null)
            {
                return false;
            }
            original.resolveOffpages();
            read.resolveOffpages();

            ConfigClass ccoriginal = new ConfigClass(original, originalNode.NodeNumber, 0);
            ConfigClass ccread = new ConfigClass(read, readNode.NodeNumber, 0);
            original.MDBList.createModbuslists();
            read.MDBList.createModbuslists();
            string origregtobuff = ModbusConfig.modbusRegisterBuffer(original, originalNode);
            string origcoiltobuff = ModbusConfig.modbusCoilBuffer(original, originalNode);
            string origsettingsbuff = original.ourModbusSettings.getSettingsString(); //probably should make this part of modbuslist             
            // Register, coil and settings text are joined with "\n", the separator compareModbus
            // splits on to find each Ethernet section header and the three lines after it.
            string originalModbusConfig = origregtobuff + "\n" + origcoiltobuff + "\n" + origsettingsbuff + "\n";
            string readregtobuff = ModbusConfig.modbusRegisterBuffer(read, readNode);
            string readcoiltobuff = ModbusConfig.modbusCoilBuffer(read, readNode);
            string readsettingsbuff = read.ourModbusSettings.getSettingsString(); //probably should make this part of modbuslist    
            string readmodbusConfig = readregtobuff + "\n" + readcoiltobuff + "\n" + readsettingsbuff + "\n";
            // Passes ParameterCopy as false, so this path only writes and opens the log. The read
            // config goes in as the second struct, so its values fill the right-hand column of
            // each log line.
            return Compare2files(original, ccoriginal.newConStruct, ccread.newConStruct, original.LoadedDef, false, readmodbusConfig, originalModbusConfig);
        }

        /// <summary>
        /// Returns true only when the input and parameter comparison reports at least one
        /// difference. Function mismatches and network differences alone leave it false. An
        /// exception is shown in a message box, and the value reached so far is returned.
        /// </summary>
        public static bool Compare2files(NodeManager originalNM, ConfigStruct.ConfigWithProtectedMemory original, ConfigStruct.ConfigWithProtectedMemory read, DingoItemDef def, bool ParameterCopy, string readmodbusConfig, string originalModbusConfig)
        {
            bool error = false, param = true, input = true, filecomp = false;
            List<string> OutputString = new List<string>();
            OutputString.Add("PCC4 Compare Log");
            OutputString.Add("\r\n");
            OutputString.Add("\r\n");
            OutputString.Add("\r\n");
            OutputString.Add("\r\n");
            try
            {
                List<string> compareblocks = compareBlockSequence(original, read);
                foreach (string s in compareblocks)
                {
                    OutputString.Add(s);
                }

                // compareBlockSequence always puts its column header first, so a count of 1 means
                // that no block function differs.
                if (compareblocks.Count <= 1)
                {
                    List<string> compareinput = compareInputConnection(original, read, ParameterCopy, param, input, def);
                    foreach (string s in compareinput)
                    {
                        OutputString.Add(s);
                    }
                    if (compareinput.Count > 0)
                    {
                        error = true;
                    }
                }
                else if (compareblocks.Count > 1 & ParameterCopy)
                {
                    MessageBox.Show("Functions are not identical between nodes, parameter import cancelled.", "Parameter Import cancelled", MessageBoxButton.OK);
                }
                // Network differences are added to the log before it is written.
                // With ParameterCopy set, they are copied into the settings.
                List<string> ModbusOutputString = compareModbus(originalNM.ourModbusSettings, originalModbusConfig, readmodbusConfig, ParameterCopy);
                foreach (string s in ModbusOutputString)
                {
                    OutputString.Add(s);
                }
                if (filecomp == false && ParameterCopy == false)
                {
                    // Log lines are joined with CRLF, written to PCC4_Compare_File.txt on the
                    // current user's desktop, and then opened through Process.Start.
                    string filelocation = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\PCC4_Compare_File.txt";
                    FileIO.WriteToTextFile(filelocation, String.Join("\r\n", OutputString.ToArray()));
                    Process.Start(filelocation);
                }
                else if (filecomp == true && ParameterCopy == false)
                {
                    string filelocation = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\PCC4_Compare_File.txt";
                    FileIO.WriteToTextFile(filelocation, String.Join("\r\n", OutputString.ToArray()));
                    Process.Start(filelocation);
                }


            }
            catch (Exception ex)
            {
                MessageBox.Show("An Error has Occurred\n" + ex.Message + "\n" + ex.StackTrace, "Error and stuff", MessageBoxButton.OK);
            }
            return error;
        }

        /// <summary>
        /// A line equal to "[Ethernet0Settings]" or "[Ethernet1Settings]" is taken as a section
        /// header, and the next three lines as address, mask and gateway. A section missing from
        /// one text leaves those fields empty, so it shows as a difference against the other. Each
        /// differing field adds one log line, original value then read value, and with
        /// parameterCopy the read value is stored into modSett.
        /// </summary>
        private static List<string> compareModbus(ModbusSettings modSett, string localstring, string compstring, bool parameterCopy)
        {
            string origeth0ip = "", origeth0mask = "", origeth0gate = "", origeth1ip = "", origeth1mask = "", origeth1gate = "";
            string neweth0ip = "", neweth0mask = "", neweth0gate = "", neweth1ip = "", neweth1mask = "", neweth1gate = "";
            List<string> modbusStrings = new List<string>();
            // Lines must equal a header exactly, so a trailing "\r" stops a section from being
            // found. An Ethernet header with fewer than three lines after it throws
            // IndexOutOfRangeException, which Compare2files catches.
            string[] localSplit = localstring.Split('\n');

            for (int i = 0; i < localSplit.Count(); i++)
            {
                switch (localSplit[i])
                {
                    case ("[RS485Settings]"):
                        string line = localSplit[i + 1];
                        break;
                    case ("[Ethernet0Settings]"):
                        origeth0ip = localSplit[i + 1];
                        origeth0mask = localSplit[i + 2];
                        origeth0gate = localSplit[i + 3];
                        break;
                    case ("[Ethernet1Settings]"):
                        origeth1ip = localSplit[i + 1];
                        origeth1mask = localSplit[i + 2];
                        origeth1gate = localSplit[i + 3];
                        break;
                }
            }
            string[] compSplit = compstring.Split('\n');

            for (int i = 0; i < compSplit.Count(); i++)
            {
                switch (compSplit[i])
                {
                    case ("[RS485Settings]"):
                        string line = compSplit[i + 1];
                        break;
                    case ("[Ethernet0Settings]"):
                        neweth0ip = compSplit[i + 1];
                        neweth0mask = compSplit[i + 2];
                        neweth0gate = compSplit[i + 3];
                        break;
                    case ("[Ethernet1Settings]"):
                        neweth1ip = compSplit[i + 1];
                        neweth1mask = compSplit[i + 2];
                        neweth1gate = compSplit[i + 3];
                        break;
                }
            }

            if (origeth0ip != neweth0ip)
            {
                modbusStrings.Add(" eth0address                            " + origeth0ip + "       " + neweth0ip);
                if (parameterCopy == true)
                {
                    modSett.eth0address = neweth0ip;
                }
            }
            if (origeth0mask != neweth0mask)
            {
                modbusStrings.Add(" eth0mask                               " + origeth0mask + "       " + neweth0mask);
                if (parameterCopy == true)
                {
                    modSett.eth0mask = neweth0mask;
                }
            }
            if (origeth0gate != neweth0gate)
            {
                modbusStrings.Add(" eth0gateway                             " + origeth0gate + "       " + neweth0gate);
                if (parameterCopy == true)
                {
                    modSett.eth0gateway = neweth0gate;
                }
            }
            if (origeth1ip != neweth1ip)
            {
                modbusStrings.Add(" eth1address                            " + origeth1ip + "       " + neweth1ip);
                if (parameterCopy == true)
                {
                    modSett.eth1address = neweth1ip;
                }
            }
            if (origeth1mask != neweth1mask)
            {
                modbusStrings.Add(" eth1mask                               " + origeth1mask + "       " + neweth1mask);
                if (parameterCopy == true)
                {
                    modSett.eth1mask = neweth1mask;
                }
            }
            if (origeth1gate != neweth1gate)
            {
                modbusStrings.Add(" eth1gateway                             " + origeth1gate + "       " + neweth1gate);
                if (parameterCopy == true)
                {
                    modSett.eth1gateway = neweth1gate;
                }
            }
            return modbusStrings;
        }

        /// <summary>
        /// Lists, after a column header, each block index whose function number differs between the
        /// two configs. The loop runs to the larger LastBlock inclusive, so both Blocks arrays must
        /// reach that index. Example: LastBlock 5 in one config and 7 in the other checks indexes 0
        /// to 7.
        /// </summary>
        private static List<string> compareBlockSequence(ConfigStruct.ConfigWithProtectedMemory original, ConfigStruct.ConfigWithProtectedMemory read)
        {
            List<string> StringSequelLOL = new List<string>();
            StringSequelLOL.Add("Block                                                    Original Setting       Running Setting");
            int count = read.LastBlock;
            if (original.LastBlock > count) { count = original.LastBlock; }
            for (int i = 0; i <= count; ++i)
            {
                if (read.Blocks[i].BlockFuncNum != original.Blocks[i].BlockFuncNum)
                {
                    string name1 = "";
                    string name2 = "";
                    try
                    {
                        // A name that cannot be decoded, such as a null Name array, is logged as
                        // "Not Present".
                        name1 = Encoding.UTF8.GetString(original.Blocks[i].Name);
                    }

                    catch
                    {
                        name1 = "Not Present";
                    }
                    try
                    {
                        name2 = Encoding.UTF8.GetString(read.Blocks[i].Name);
                    }
                    catch
                    {
                        name2 = "Not Present";
                    }
                    StringSequelLOL.Add(@" " + i + @"          Function Mismatch                               " + name1 + @"       " + name2);

                }
            }
            return StringSequelLOL;
        }

        /// <summary>
        /// Compares input sources and parameter values for blocks whose function matches. Indexing
        /// uses read's LastBlock, inclusive, and read's NumItems for both blocks. A link mismatch
        /// stops parameter import for every later item in this call.
        /// </summary>
        private static List<string> compareInputConnection(ConfigStruct.ConfigWithProtectedMemory original, ConfigStruct.ConfigWithProtectedMemory read, bool parameterCopy, bool param, bool input, DingoItemDef def)
        {
            App app = App.Instance;
            // Becomes false at the first reported link mismatch, which requires a non-retentive
            // item (Retentive 0). A link difference on a retentive item is neither logged nor a
            // block on import.
            bool writetofile = true;
            List<string> StringSequelLOL = new List<string>();
            for (int i = 0; i <= read.LastBlock; ++i)
            {
                string origv = "Missing 1", newv = "Missing 2";
                //Get Conneciton Lists
                if (read.Blocks[i].BlockFuncNum == original.Blocks[i].BlockFuncNum)
                {
                    List<BlockItemRuntime> blockOriginal = ConfigClass.getItemListFromBytes(original.Blocks[i].Items, original.Blocks[i].NumItems);
                    List<BlockItemRuntime> blockCompare = ConfigClass.getItemListFromBytes(read.Blocks[i].Items, read.Blocks[i].NumItems);
                    for (int j = 0; j < read.Blocks[i].NumItems; ++j)
                    {
                        // A link counts as different when the source block, the source item or the
                        // remote/local flag differs; items with equal links go on to the parameter
                        // check.
                        if (blockOriginal[j].Source.SourceBlockNum != blockCompare[j].Source.SourceBlockNum
                            || blockOriginal[j].Source.SourceBlockItem != blockCompare[j].Source.SourceBlockItem
                            || blockOriginal[j].Source.RemoteLocal != blockCompare[j].Source.RemoteLocal)
                        {
                            if (input == true && blockCompare[j].Retentive == 0)
                            {
                                // The input's display name is looked up by block name with
                                // trailing NULs removed, while the parameter lines below look it
                                // up by function number.
                                string Bname = Encoding.UTF8.GetString(read.Blocks[i].Name).TrimEnd('\0');

                                StringSequelLOL.Add(" " + i
                                    + " " + Bname + "   Input " + j
                                    + " : "
                                    + ((DingoItem)((DingoItemSet)def).GetBlockItem(Bname).InputList[j]).DisplayName
                                    + @"                               " + origv + @"       " + newv);
                                writetofile = false;
                            }
                        }
                        else
                        {

                            // Only retentive items (Retentive 1) whose input is not Hidden are
                            // compared as parameters, using their S32 value as text. Example: 100
                            // in the original and 120 read give a line ending in 100 and 120, and
                            // with parameterCopy the text "120" is imported.
                            if (param == true && blockCompare[j].Retentive == 1 && (((DingoItemSet)def).GetBlockItem(read.Blocks[i].BlockFuncNum).InputList[j].Hidden == false))//Get Parameters, ignore parameters for read blocks
                            {

                                origv = blockOriginal[j].Value.S32.ToString();
                                newv = blockCompare[j].Value.S32.ToString();

                                if (origv != newv)
                                {
                                    string Bname = Encoding.UTF8.GetString(read.Blocks[i].Name).TrimEnd('\0');
                                    StringSequelLOL.Add(" " + i + " " + Bname + "   Parameter " + ((DingoItemSet)def).GetBlockItem(read.Blocks[i].BlockFuncNum).InputList[j].LegacyParamID +
                                        " : "
                                        + ((DingoItem)((DingoItemSet)def).GetBlockItem(read.Blocks[i].BlockFuncNum).InputList[j]).DisplayName
                                        + @"                               " + origv + @"       " + newv);
                                    if (parameterCopy == true && param == true)
                                    {
                                        if (writetofile == true)
                                        {
                                            // The import goes to node 0 of the app's current node
                                            // manager, at block i and item j, whichever nodes were
                                            // compared.
                                            app.thisNodeManager.importParameter(0, i, j, newv);
                                        }
                                        else
                                        {
                                            // After a link mismatch this message appears once for
                                            // each later differing parameter.
                                            MessageBox.Show("Input Connections must match for Parameter Import.", "Input Connections do not match", MessageBoxButton.OK);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            return StringSequelLOL;
        }
    }
}
