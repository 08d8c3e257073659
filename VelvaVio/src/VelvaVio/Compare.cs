/*
 * Compares two loaded node configurations and either reports or copies their differences. The
 * node-manager overload picks one node from each side, using a selection dialog when a side has
 * several. It then builds a configuration struct and a Modbus text for each node and hands them to
 * the struct overload. That overload checks the block function sequence first, compares input
 * connections and retentive parameters only when the sequences agree, and then compares the
 * Ethernet settings parsed from the Modbus texts. In report mode the collected lines go to a
 * desktop text file; in parameter-copy mode the read values are imported instead.
 */
using VelvaVio.ComObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static InteropTest.Structs;
using DraveZa_Library;
using System.Windows;
using System.Diagnostics;

namespace VelvaVio
{
    public static class Compare 
    {
        /// <summary>
        /// Returns false when either side ends up without a node, either because it has no nodes or
        /// because its dialog was not confirmed. Otherwise it runs the struct overload in report
        /// mode, so the report file is written and opened.
        /// </summary>
        public static bool Compare2files(PCCIV_NodeManager original, PCCIV_NodeManager read)
        {
            PCCIV_Node selectedNode1 = null;
            // With several nodes the user chooses one; a dialog closed without confirming leaves
            // the selection null.
            if (original.Nodes.Count > 1)
            {
                var window = new View.NodeSelectPage(original);
                if (window.ShowDialog() == true) { selectedNode1 = window.SelectedNode; }
            }
            else if (original.Nodes.Count == 1)
            {
                selectedNode1 = original.Nodes[0];
            }

            PCCIV_Node selectedNode2 = null;
            if (read.Nodes.Count > 1)
            {
                var window = new View.NodeSelectPage(read);
                if (window.ShowDialog() == true) { selectedNode2 = window.SelectedNode; }
            }
            else if (read.Nodes.Count == 1)
            {
                selectedNode2 = read.Nodes[0];
            }

            // Offpages are resolved on both managers before the null check, so this runs even when
            // the method then returns false.
            original.resolveOffpages();
            read.resolveOffpages();

            if (selectedNode1 == null || selectedNode2 == null)
            {
                return false;
            }

            // Each ConfigClass builds the configuration struct for the chosen node number; only
            // its newConStruct is used afterwards.
            var convertFunctions1 = new ConfigClass(original, selectedNode1.NodeNumber, 0);
            var convertFunctions2 = new ConfigClass(read, selectedNode2.NodeNumber, 0);

            // Modbus lists are created on both managers before the register and coil buffers are
            // requested below.
            original.MDBList.createModbuslists();
            read.MDBList.createModbuslists();
            
                // Register buffer, coil buffer and settings string are joined with newlines, so
                // compareModbus can split the text into lines and find the Ethernet section
                // headers.
                string toCString1_1 = ModbusConfig.modbusRegisterBuffer(original, selectedNode1);
                string toCString1_2 = ModbusConfig.modbusCoilBuffer(original, selectedNode1);
                string toCString1_3 = original.ourModbusSettings.getSettingsString();
                string combstring1 = toCString1_1 + "\n" + toCString1_2 + "\n" + toCString1_3 + "\n";

                string toCString2_1 = ModbusConfig.modbusRegisterBuffer(read, selectedNode2);
                string toCString2_2 = ModbusConfig.modbusCoilBuffer(read, selectedNode2);
                string toCString2_3 = read.ourModbusSettings.getSettingsString();
                string combstring2 = toCString2_1 + "\n" + toCString2_2 + "\n" + toCString2_3 + "\n";
            

            // ParameterCopy is false, which selects the report path; the read side's text goes in
            // as readmodbusConfig and the original's as originalModbusConfig.
            return Compare2files(original, convertFunctions1.newConStruct, convertFunctions2.newConStruct, original.LoadedDef, false, combstring2, combstring1);
        }
        /// <summary>
        /// Returns true only when the connection and parameter check produced at least one line;
        /// block-sequence and Modbus differences are logged but leave the result false.
        /// </summary>
        public static bool Compare2files(PCCIV_NodeManager originalNM, ConfigStruct.ConfigWithProtectedMemory original, ConfigStruct.ConfigWithProtectedMemory read, DingoItemDef def, bool ParameterCopy, string readmodbusConfig, string originalModbusConfig)
        {
            bool difference = false;
            bool input = true;
            bool param = true;

            // A title entry and four line-break entries, once joined with CR LF, put blank lines
            // above the block table.
            List<string> differenceList = new List<string>();
            differenceList.Add("PCC4 Compare Log");
            differenceList.Add("\r\n");
            differenceList.Add("\r\n");
            differenceList.Add("\r\n");
            differenceList.Add("\r\n");



            try
            {
                // compareBlockSequence returns its header line first, so a count of 1 means every
                // block function matched; two mismatched blocks give a count of 3 and skip the
                // connection check.
                List<string> result = compareBlockSequence(original, read);
                foreach (string s in result)
                {
                    differenceList.Add(s);
                }

                if (result.Count <= 1)
                {
                    // Connections and parameters are compared only when every block carries the
                    // same function on both sides.
                    List<string> result2 = compareInputConnection(original, read, ParameterCopy, input, param, def);
                    foreach (string s in result2)
                    {
                        differenceList.Add(s);
                    }

                    if (result2.Count > 0)
                    {
                        difference = true;
                    }
                }
                else if (result.Count > 1)
                {
                    // In copy mode a sequence mismatch imports nothing and only informs the user;
                    // in report mode the mismatch lines are already in the list.
                    if (ParameterCopy)
                    {
                        MessageBox.Show("Functions are not identical between nodes, parameter import cancelled.", "Parameter Import cancelled", MessageBoxButton.OK);
                    }
                }

                // Modbus settings are compared whatever the block result, and in copy mode the
                // read side's Ethernet values go into the original manager's settings.
                foreach (String stri in compareModbus(originalNM.ourModbusSettings, originalModbusConfig, readmodbusConfig, ParameterCopy))
                {
                    differenceList.Add(stri);
                }

                // Report mode writes PCC4_Compare_File.txt to the desktop and opens it through the
                // shell, so the program associated with .txt files shows it.
                if (!ParameterCopy)
                {
                    string path = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\PCC4_Compare_File.txt";
                    FileIO.WriteToTextFile(path, string.Join("\r\n", differenceList.ToArray()));
                    Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                }

            }
            catch (Exception exc)
            {
                // Any exception is shown with its stack trace, and difference keeps whatever value
                // it had reached.
                MessageBox.Show("An Error has Occurred\n" + exc.Message + "\n" + exc.StackTrace, "Error and stuff", MessageBoxButton.OK);
            }
            return difference;

        }
        /// <summary>
        /// Lists each Ethernet field that differs as its name, then the local value, then the
        /// compared value. With parameterCopy set, each differing field in modSett takes the
        /// compared value.
        /// </summary>
        private static List<string> compareModbus(ModbusSettings modSett, string localstring, string compstring, bool parameterCopy)
        {
            // Fields default to empty strings, so a section missing from both texts compares
            // equal, while one missing on one side shows as a difference against an empty value.
            string eth0address = "";
            string eth0mask = "";
            string eth0gateway = "";

            string eth1address = "";
            string eth1mask = "";
            string eth1gateway = "";


            string eth0addresscomp = "";
            string eth0maskcomp = "";
            string eth0gatewaycomp = "";

            string eth1addresscomp = "";
            string eth1maskcomp = "";
            string eth1gatewaycomp = "";

            List<string> modDifferenceList = new List<string>();

           

            // Values are positional: the three whole lines after a section header are taken as
            // address, mask and gateway in that order. If a header appears twice, the later one
            // wins.
            string[] localarray = localstring.Split('\n');
            for (int i = 0; i < localarray.Count(); i++)
            {
                switch (localarray[i])
                {
                    // The RS485 section is recognised, but nothing from it is compared.
                    case "[RS485Settings]":
                        break;

                    case "[Ethernet0Settings]":
                        eth0address = (localarray[i + 1]);
                        eth0mask = (localarray[i + 2]);
                        eth0gateway = (localarray[i + 3]);

                        break;

                    case "[Ethernet1Settings]":
                        eth1address = (localarray[i + 1]);
                        eth1mask =(localarray[i + 2]);
                        eth1gateway = (localarray[i + 3]);
                       break;

                    default:
                        break;
                }
            }

            string[] comparray = compstring.Split('\n');
            for (int i = 0; i < comparray.Count(); i++)
            {
                switch (comparray[i])
                {
                    case "[RS485Settings]":
                        break;

                    case "[Ethernet0Settings]":
                        eth0addresscomp = (comparray[i + 1]);
                        eth0maskcomp = (comparray[i + 2]);
                        eth0gatewaycomp = (comparray[i + 3]);

                        break;

                    case "[Ethernet1Settings]":
                        eth1addresscomp = (comparray[i + 1]);
                        eth1maskcomp =(comparray[i + 2]);
                        eth1gatewaycomp = (comparray[i + 3]);
                        break;

                    default:
                        break;
                }
            }



            // All six checks follow the same pattern; the padding spaces line the values up as
            // columns in the report.
            if (eth0address != eth0addresscomp)
            {
                modDifferenceList.Add(" eth0address                            " + eth0address + "       " + eth0addresscomp);
                if (parameterCopy)
                {
                    modSett.Ethernet0Address = eth0addresscomp;
                }
            }

            if (eth0mask != eth0maskcomp)
            {
                modDifferenceList.Add(" eth0mask                               " + eth0mask + "       " + eth0maskcomp);
                if (parameterCopy)
                {
                    modSett.Ethernet0Mask = eth0maskcomp;
                }
            }

            if (eth0gateway != eth0gatewaycomp)
            {
                modDifferenceList.Add(" eth0gateway                             " + eth0gateway + "       " + eth0gatewaycomp);
                if (parameterCopy)
                {
                    modSett.Ethernet0Gateway = eth0gatewaycomp;
                }
            }

            if (eth1address != eth1addresscomp)
            {
                modDifferenceList.Add(" eth1address                            " + eth1address + "       " + eth1addresscomp);
                if (parameterCopy)
                {
                    modSett.Ethernet1Address = eth1addresscomp;
                }
            }

            if (eth1mask != eth1maskcomp)
            {
                modDifferenceList.Add(" eth1mask                               " + eth1mask + "       " + eth1maskcomp);
                if (parameterCopy)
                {
                    modSett.Ethernet1Mask = eth1maskcomp;
                }
            }

            if (eth1gateway != eth1gatewaycomp)
            {
                modDifferenceList.Add(" eth1gateway                             " + eth1gateway + "       " + eth1gatewaycomp);
                if (parameterCopy)
                {
                    modSett.Ethernet1Gateway = eth1gatewaycomp;
                }
            }

            return modDifferenceList;
        }



        /// <summary>
        /// Lists each block position whose function number differs, after a header that names the
        /// compared file and its revision date from CompareVariables. Positions 0 through the
        /// larger LastBlock are checked inclusively; for example, LastBlock values of 5 and 7
        /// compare positions 0 to 7.
        /// </summary>
        private static List<string> compareBlockSequence(ConfigStruct.ConfigWithProtectedMemory original, ConfigStruct.ConfigWithProtectedMemory read)
        {
            List<string> sequenceDifferenceList = new List<string>();
            sequenceDifferenceList.Add("Block                                                    VelvaVio       File 2 :" + CompareVariables.FileName + ":" + CompareVariables.RevisedOnDate);
            int loopsize = read.LastBlock;
            if (original.LastBlock > read.LastBlock)
                loopsize = original.LastBlock;
            for (int i = 0; i <= loopsize; i++)
            {
                if (read.Blocks[i].BlockFuncNum != original.Blocks[i].BlockFuncNum)
                {
                    string origfunctionname = "";
                    string readfunctionname = "";

                    // Names are byte arrays decoded as UTF-8; any exception while reading one is
                    // reported as Not Present instead of stopping the comparison.
                    try
                    {
                        origfunctionname = System.Text.Encoding.UTF8.GetString(original.Blocks[i].Name);
                    }
                    catch
                    {
                        origfunctionname = "Not Present";
                    }
                    try
                    {
                        readfunctionname = System.Text.Encoding.UTF8.GetString(read.Blocks[i].Name);
                    }
                    catch
                    {
                        readfunctionname = "Not Present";
                    }
                    // Unlike in compareInputConnection, names here are not trimmed of trailing NUL
                    // characters.
                    sequenceDifferenceList.Add(" " + i.ToString() + "          Function Mismatch                               " + origfunctionname + "       " + readfunctionname);
                }
            }
            return sequenceDifferenceList;
        }



        /// <summary>
        /// Covers positions 0 through read.LastBlock, and only blocks whose function number matches
        /// on both sides. Items are compared up to the read block's NumItems. A changed source
        /// (block, item or remote/local flag) on a non-retentive item is logged as an input
        /// difference. An unchanged source on a visible retentive item is checked as a parameter.
        /// </summary>
        private static List<string> compareInputConnection(ConfigStruct.ConfigWithProtectedMemory original, ConfigStruct.ConfigWithProtectedMemory read, bool parameterCopy, bool param, bool input, DingoItemDef def)
        {
            // App.Instance supplies the node manager that parameter imports go to.
            App app = App.Instance;
            // imp turns false at the first logged input mismatch and stays false, so it blocks
            // only parameters met later in loop order; earlier parameters in the same call are
            // still imported.
            bool imp = true;
            List<string> inputDifferenceList = new List<string>();
            for (int i = 0; i <= read.LastBlock; i++)
            {
                String origValue = "Missing 1";
                String readValue = "Missing 2";
                if (read.Blocks[i].BlockFuncNum == original.Blocks[i].BlockFuncNum)
                {
                    List<BlockItemRuntime> itemlistorig = ConfigClass.getItemListFromBytes(original.Blocks[i].Items, original.Blocks[i].NumItems);
                    List<BlockItemRuntime> itemlistread = ConfigClass.getItemListFromBytes(read.Blocks[i].Items, read.Blocks[i].NumItems);

                    for (int j = 0; j < read.Blocks[i].NumItems; j++)
                    {
                        if ((itemlistorig[j].Source.SourceBlockNum != itemlistread[j].Source.SourceBlockNum) || (itemlistorig[j].Source.SourceBlockItem != itemlistread[j].Source.SourceBlockItem) || (itemlistorig[j].Source.RemoteLocal != itemlistread[j].Source.RemoteLocal))
                        {
                            if (input)
                            {
                                if (itemlistread[j].Retentive == 0)
                                {
                                    // Source 0.0 is shown as self; block 3 item 2 shows as 3.2.
                                    String inputorigValue = itemlistorig[j].Source.SourceBlockNum + "." + itemlistorig[j].Source.SourceBlockItem;
                                    if (inputorigValue == "0.0")
                                        inputorigValue = "self";

                                    String inputreadValue = itemlistread[j].Source.SourceBlockNum + "." + itemlistread[j].Source.SourceBlockItem;
                                    if (inputreadValue == "0.0")
                                        inputreadValue = "self";

                                    inputDifferenceList.Add(" " + i.ToString() + " " + Encoding.UTF8.GetString(read.Blocks[i].Name).TrimEnd('\0') + "   Input " + j.ToString() + " : " + def.GetBlockItem(read.Blocks[i].BlockFuncNum).InputList[j].DisplayName + "                               " + "Block" + inputorigValue + "       " + "Block " + inputreadValue);
                                    imp = false;
                                }

                            }
                        }
                        else if (param)
                        {
                            // The definition is looked up by the read block's function number,
                            // which equals the original's at this point.
                            if ((itemlistread[j].Retentive == 1) && !def.GetBlockItem(read.Blocks[i].BlockFuncNum).InputList[j].Hidden)
                            {
                                // Values are compared through their S32 view converted to text.
                                origValue = itemlistorig[j].Value.S32.ToString();
                                readValue = itemlistread[j].Value.S32.ToString();
                                if (origValue != readValue)
                                {
                                    inputDifferenceList.Add(" " + i.ToString() + " " + Encoding.UTF8.GetString(read.Blocks[i].Name).TrimEnd('\0') + "   Parameter " + def.GetBlockItem(read.Blocks[i].BlockFuncNum).InputList[j].LegacyParamID.ToString() + " : " + def.GetBlockItem(read.Blocks[i].BlockFuncNum).InputList[j].DisplayName + "                               " + origValue + "       " + readValue);
                                    if (parameterCopy)
                                    {
                                        if (imp)
                                        {
                                            // importParameter receives 0, the block position i and
                                            // the item index j, along with the read value.
                                            app.PCC4NodeManager.importParameter(0, i, j, readValue);
                                        }
                                        else 
                                        {
                                            // This message appears once for each differing
                                            // parameter met after an input mismatch.
                                            MessageBox.Show("Input Connections must match for Parameter Import.", "Input Connections do not match", MessageBoxButton.OK);
                                        }
                                        
                                    }
                                }
                            }

                        }
                    }

                }
            }
            return inputDifferenceList;
        }
    }
}
