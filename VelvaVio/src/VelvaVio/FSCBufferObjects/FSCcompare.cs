/*
 * Compares the function-block configuration of one node against another node and either writes a
 * text report to the desktop or, in import mode, copies differing input connections and parameters
 * into the open configuration. The two public entry points let the user pick nodes and options in
 * dialogs, build an FSCConfiguration for each side and turn each block sequence into a list of
 * visual blocks. CompareBlockSequence then checks the blocks position by position and fills four
 * static lists that CompareInputConnection reads afterwards, so the two must be called in that
 * order and the lists are shared by every call. CompareInputConnection turns each input connection
 * into text for both sides, adds a row for each difference and, when importing, calls
 * ImportParameter on the application's node manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelviLia;
using System.Windows;
using VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration;
using VelvaVio.FSCBufferObjects.InBuffer;



namespace VelvaVio.FSCBufferObjects
{
    public static class FSCcompare
    {
        /// <summary>
        /// Parallel lists filled by CompareBlockSequence for the open side: entry k of
        /// LocalInputList is an input, and entry k of this map is the position of the block that
        /// owns it. CompareInputConnection indexes both with the same position it uses for the
        /// input connection table.
        /// </summary>
        static List<int> LocalInputtoBlockmap = new List<int>();
        static List<BelviLia.Input> LocalInputList = new List<BelviLia.Input>();
        /// <summary>
        /// The same pair of parallel lists for the other side, filled in the same order as the
        /// local pair.
        /// </summary>
        static List<int> CompInputtoBlockmap = new List<int>();
        static List<BelviLia.Input> CompInputList = new List<BelviLia.Input>();

        /// <summary>
        /// Compare a config in an app to a config that is read in from file
        /// </summary>
        /// <param name="former"></param>
        /// <param name="latter"></param>
        /// <param name="ParameterCopy"></param>
        /// <returns></returns>
        public static bool Compare2files(FSCNodeManager former, FSCNodeManager latter, bool ParameterCopy)
        {
            // Nothing in this method assigns returnval again, so the method returns false on every
            // path.
            bool returnval = false;
            // Local Variables
            if ((former.Nodes.Count > 0) && (latter.Nodes.Count > 0))
            {                
                // Parameter rows stay off in compare mode, because only the import dialog below
                // sets this flag.
                bool parameters = false;
                // These defaults apply when the compare options dialog is cancelled: input
                // differences are reported, parameter differences are not.
                bool Inputs = true;
                // Only the compare dialog sets this flag.
                bool allDisplay = false;

                /// params for compare options
                if (!ParameterCopy)
                {
                    // We are comparing two files.
                    // Set some options.
                    CompareOptions options = new CompareOptions();
                    // A cancelled compare dialog does not stop the comparison; it goes on with the
                    // defaults set above.
                    if (options.ShowDialog() == true)
                    {
                        // Only the "all" choice is read from the compare dialog here; it does not
                        // change the parameters flag in this method.
                        allDisplay = options.all;
                    }
                }
                else
                {
                    // We are importing some stuff.
                    // Set some options.
                    ImportOptions options = new ImportOptions();
                    // In import mode the dialog decides whether input connections, parameters or
                    // both are copied.
                    if (options.ShowDialog() == true)
                    {
                        parameters = options.parameters;
                        Inputs = options.inputs;
                    }
                    else
                    {
                        // A cancelled import dialog ends the method before any node is chosen or
                        // anything is changed.
                        return returnval;
                    }
                }

                // create node select pages
                NodeSelectPage formerselect = new NodeSelectPage(former);
                // Each page lists the nodes of its own manager, so the first node comes from
                // former and the second from latter.
                NodeSelectPage latterselect = new NodeSelectPage(latter);
                // Add node selection text
                if (!ParameterCopy)
                {
                    // The title tells the user which side the node is picked for, which depends on
                    // the mode.
                    formerselect.Title = "Choose node to compare from the currently open config";
                }
                else
                {
                    formerselect.Title = "Choose node to import to";
                }               
                if (!ParameterCopy)
                {
                    latterselect.Title = "Choose node to compare from other config";
                }
                else
                {
                    latterselect.Title = "Choose node to import from";
                }
                // choose node from current config
                if (formerselect.ShowDialogIfNeeded() == true)
                {
                    // The second page is shown only after a node has been picked on the first one;
                    // cancelling either page ends the method with no report.
                    FSCNode localnode = formerselect.SelectedNode;
                    // choose node from other config
                    if (latterselect.ShowDialogIfNeeded() == true)
                    {
                        List<string> strings = new List<string>();
                        // The read node belongs to latter, while localnode belongs to former.
                        FSCNode readnode = latterselect.SelectedNode;
                        // build and pull configs
                        FSCConfiguration LocalBuff = former.BuildNodeData(localnode);
                        // Each manager builds the data for its own node, so both buffers carry the
                        // same set of sections read below.
                        FSCConfiguration readBuff = latter.BuildNodeData(readnode);

                        // check crcs
                        bool localCRCValid = LocalBuff.IsCRCValid();
                        bool readCRCValid = readBuff.IsCRCValid();
                        // Both CRC checks must pass before any comparison; if either fails, only
                        // the message box below is shown.
                        if (localCRCValid == true && readCRCValid == true)
                        {
                            // Begin building strings:
                            // Add filename info
                            strings.Add("FSC Compare Log");
                            // Lines are later joined with "\r\n", so each "\r\n" entry adds two
                            // line breaks. The log title and the "File 1" line are therefore
                            // separated by four line breaks, which gives three blank lines.
                            strings.Add("\r\n");
                            strings.Add("\r\n");
                            // The local file name comes from GlobalVariables, while the other
                            // file's name comes from CompareVariables in BelviLia.
                            strings.Add("File 1 " + GlobalVariables.FileName + "     Node : " + localnode.NodeNumber.ToString());
                            strings.Add("File 2 " + BelviLia.CompareVariables.FileName + "     Node : " + readnode.NodeNumber.ToString());
                            strings.Add("\r\n");
                            strings.Add("\r\n");
                            // Any exception from building the block lists, comparing or importing
                            // is caught below and shown as a generic message, so nothing is
                            // rethrown to the caller.
                            try
                            {
                                // pull byte arrays
                                byte[] LocalBlockSequence = LocalBuff.BlockSequence.Data;
                                // The raw block-sequence bytes of each side are decoded below,
                                // each with its own item definition.
                                byte[] ReadBlockSequence = readBuff.BlockSequence.Data;
                                // Generate blocklist of visual blocks
                                BlocklistIn blocklistLocal = new BlocklistIn();
                                // Two separate BlocklistIn objects are needed, because each one
                                // keeps its own finalBlockList and later generates its own
                                // outputs.
                                BlocklistIn blocklistRead = new BlocklistIn();
                                // Use the parameter's item definition for comparing local nodes.
                                blocklistLocal.makeblocklist(LocalBlockSequence, GlobalVariables.LoadedItemDef);
                                // Use the compare's item definition for comparing read in files.
                                blocklistRead.makeblocklist(ReadBlockSequence, BelviLia.CompareVariables.LoadedItemSet);
                                // Compare the two block sequences.
                                List<string> localstrings = CompareBlockSequence(blocklistLocal.finalBlockList, blocklistRead.finalBlockList);
                                // The block-sequence rows go into the report ahead of any
                                // connection rows.
                                foreach (string str in localstrings)
                                {
                                    strings.Add(str);
                                }
                                // CompareBlockSequence always adds a header row, so a count of one
                                // means no count or function mismatch was found. For example, two
                                // lists of five blocks whose function numbers match at every
                                // position return just the header, and the connection compare
                                // runs.
                                if (localstrings.Count <= 1)
                                {
                                    // Compare the two nodes
                                    // make lists of inputs and mapping
                                    List<string> ConnectionStrings = CompareInputConnection(LocalBuff, readBuff, blocklistLocal, blocklistRead, localnode, ParameterCopy, parameters, Inputs);
                                    // add strings
                                    foreach (string str in ConnectionStrings)
                                    {
                                        // Connection and parameter rows follow the block rows. In
                                        // import mode the imports have already taken place inside
                                        // CompareInputConnection by this point.
                                        strings.Add(str);
                                    }

                                }
                                else
                                { // block sequence did not match
                                    // exit and suppress input compare.
                                    if (ParameterCopy)
                                    { // We are importing paramaters.
                                        // Only import mode warns here; in compare mode the
                                        // mismatch rows already in the report explain why there
                                        // are no connection rows.
                                        MessageBox.Show("Functions are not identical between nodes, parameter import cancelled.", "Parameter Import cancelled", MessageBoxButton.OK);
                                    }
                                }
                                // Display the comparison
                                if (allDisplay == false && ParameterCopy == false)
                                {
                                    //Compare Nodes - No All - Create the file on the Desktop and Open it
                                    string savePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\FSC_Compare_File.txt";
                                    // The report is written to a fixed desktop path, so each
                                    // comparison replaces the previous file. Both branches do the
                                    // same thing, so a report is produced whenever the method is
                                    // not importing, whatever allDisplay holds.
                                    FileIO.WriteToTextFile(savePath, string.Join("\r\n", strings.ToArray()));
                                    // UseShellExecute opens the text file with the program the
                                    // shell has registered for it instead of running it as an
                                    // executable.
                                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(savePath) { UseShellExecute = true });
                                }
                                else if (allDisplay == true && ParameterCopy == false)
                                {
                                    //Compare Node - All - Create the file on the Desktop and Open it
                                    string savePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\FSC_Compare_File.txt";
                                    // Same file and path as the branch above.
                                    FileIO.WriteToTextFile(savePath, string.Join("\r\n", strings.ToArray()));
                                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(savePath) { UseShellExecute = true });
                                }
                            }
                            catch (Exception)
                            {
                                // The exception details are dropped here, unlike the read-data
                                // variant below, which shows the message text.
                                MessageBox.Show("An Error has Occurred", "Error and stuff", MessageBoxButton.OK);
                            }
                        }
                        else
                        { // pop crc err
                            // Shown when either configuration fails its CRC check; no report is
                            // written in that case.
                            MessageBox.Show("One of the files returned an error on compare.\nIn order to compare two files, both files must contain a node 0 with at least one block.", "", MessageBoxButton.OK);
                        }
                    }
                }
            }
            // Reached on every path except the cancelled import dialog, always with false.
            return returnval;
        }

        
        /// <summary>
        /// Method to compare a config in an app to a config that is read in from the FSC
        /// </summary>
        /// <param name="nodeData"></param>
        /// <param name="nonLocalNodeNum"></param>
        /// <param name="ParamCopy"></param>
        /// <param name="itemDef"></param>
        /// <returns></returns>
        public static bool CompareFileandReadData(FSCConfiguration nodeData, int nonLocalNodeNum, bool ParamCopy, FSCItemDef itemDef)
        {
            // Local Variables
            bool returnval = false;
            List<VisualBlock> localList = new List<VisualBlock>(); // local visual block list
            byte[] ReadBlockSequence;
            // The caller supplies the item definition used to decode the read data, in place of
            // the CompareVariables set that Compare2files uses.
            FSCItemDef CompItemDef = itemDef;           
            // The read side's block bytes are taken before any dialog, so nodeData must already
            // hold a block sequence when the method is called.
            ReadBlockSequence = nodeData.BlockSequence.Data;

            // These defaults match Compare2files: inputs are compared and parameters are not
            // unless a dialog turns them on.
            bool parameters = false;
            bool Inputs = true;
            bool allDisplay = false;

            // Collect Current System Information
            App app = App.Instance;

            NodeSelectPage localNodeSelect = new NodeSelectPage(app.FSCNodeManager);
            // Only the local node is picked here, because the read side is already a single node's
            // data. Cancelling this page ends the method with false.
            if (localNodeSelect.ShowDialogIfNeeded() == true)
            {
                //check node number if import
                if (ParamCopy == true && localNodeSelect.SelectedNode.NodeNumber != nonLocalNodeNum)
                {
                    //if node number doesnt match
                    if (MessageBox.Show("The node read from the config does not share the same node number as the node selected from the config.\nAre you sure you want to proceed with a parameter write?\nIf you click yes, parameter copy will occur but the node number will still the same.\nIf you click no, a compare will occur instead.", "Node Number Mismatch", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Yes keeps import mode, so the parameters are copied into the selected
                        // node and its own node number stays as it is.
                        ParamCopy = true;
                    }
                    else
                    {
                        // No turns the import into a plain compare, so the compare dialog below is
                        // shown instead of the import dialog.
                        ParamCopy = false;
                    }
                }

                //find the right window to open based off of Read and Write flag           
                if (ParamCopy == false)
                {
                    // A cancelled compare dialog keeps the defaults and goes on with the
                    // comparison.
                    CompareOptions options = new CompareOptions();
                    if (options.ShowDialog() == true)
                    {
                        allDisplay = options.all;
                        // Unlike Compare2files, the "all" choice here also turns on parameter rows
                        // in the report.
                        parameters = options.all;
                    }
                }
                else
                {
                    ImportOptions options = new ImportOptions();
                    if (options.ShowDialog() == true)
                    {
                        parameters = options.parameters;
                        Inputs = options.inputs;
                    }
                    else
                    {
                        // A cancelled import dialog ends the method before any buffer is built or
                        // anything is changed.
                        return returnval;
                    }
                }
                List<string> strings = new List<string>();
                FSCNode node = localNodeSelect.SelectedNode;
                // Only the local side is built from a node; the read side is the buffer that was
                // passed in.
                FSCConfiguration LocalBuff = app.FSCNodeManager.BuildNodeData(node);
                FSCConfiguration readBuff = nodeData;
                // Only the local CRC is checked here; nodeData is compared as given. If the local
                // CRC fails, the method ends with no message.
                bool localCRCValid = LocalBuff.IsCRCValid();

                //Kick off the compare
                if (localCRCValid == true)
                {
                    //Add the pertinate information to the log
                    strings.Add("FSC Compare Log");
                    strings.Add("\r\n");
                    strings.Add("\r\n");
                    strings.Add("File 1 : " + GlobalVariables.FileName + "     Node : " + node.NodeNumber.ToString());
                    // The second side has no file name, so the log names its source instead.
                    strings.Add("File 2 : Read in from FSC");
                    strings.Add("\r\n");
                    strings.Add("\r\n");

                    // Exceptions here are caught below and their message is shown.
                    try
                    {
                        //Make Block Lists
                        BlocklistIn blocklistLocal = new BlocklistIn();
                        BlocklistIn blocklistRead = new BlocklistIn();
                        blocklistLocal.makeblocklist(LocalBuff.BlockSequence.Data, GlobalVariables.LoadedItemDef);
                        // The read bytes are decoded with the caller's item definition, while the
                        // local bytes use the loaded one.
                        blocklistRead.makeblocklist(ReadBlockSequence, CompItemDef);

                        //Compare the Block Sequence
                        List<string> localstrings = CompareBlockSequence(blocklistLocal.finalBlockList, blocklistRead.finalBlockList);
                        // Block rows come first, as in Compare2files.
                        foreach (string str in localstrings)
                        {
                            strings.Add(str);
                        }

                        // if we pass the blockSeq part
                        if (localstrings.Count <= 1)
                        {
                            //Compare the Input Connections
                            List<string> ConnectionStrings = CompareInputConnection(LocalBuff, readBuff, blocklistLocal, blocklistRead, node, ParamCopy, parameters, Inputs);
                            // Added only when the header is the sole block row, that is, when
                            // every compared position matched and the counts were equal.
                            foreach (string str in ConnectionStrings)
                            {
                                strings.Add(str);
                            }
                        }
                        else
                        {
                            // In import mode a block mismatch stops the import; the report itself
                            // is written only in compare mode.
                            if (ParamCopy)
                            { // we import parameters
                                MessageBox.Show("Functions are not identical between nodes, parameter import cancelled.", "Parameter Import cancelled", MessageBoxButton.OK);
                                //exit and suppress input compare.
                            }
                        }

                        //Display the compare
                        if (allDisplay == false && ParamCopy == false)
                        {
                            //Compare Node - No All - Create the file on the Desktop and Open it
                            string savePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\FSC_Compare_File.txt";
                            // Same fixed desktop path as Compare2files, so the two methods
                            // overwrite each other's report. Both branches do the same thing.
                            FileIO.WriteToTextFile(savePath, string.Join("\r\n", strings.ToArray()));
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(savePath) { UseShellExecute = true });
                        }
                        else if (allDisplay == true && ParamCopy == false)
                        {
                            //Compare Node - All - Create the file on the Desktop and Open it
                            string savePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\FSC_Compare_File.txt";
                            FileIO.WriteToTextFile(savePath, string.Join("\r\n", strings.ToArray()));
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(savePath) { UseShellExecute = true });
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception message is added so the user sees the cause.
                        MessageBox.Show("An Error has Occurred\n" + e.Message, "Error and stuff", MessageBoxButton.OK);
                    }
                }
            }

            // returnval is never set to true here either, so the method returns false on every
            // path.
            return returnval;
        }


        /// <summary>
        /// Compare two modbus config objects.
        /// </summary>
        /// <param name="localBuff"></param>
        /// <param name="compBuff"></param>
        /// <returns></returns>
        static List<string> compareModbus(FSCConfiguration localBuff, FSCConfiguration compBuff)
        {
            List<string> returnval = new List<string>();
            int numregs = localBuff.ModbusRegisters.Data.Count();
            for (int i = 0; i < numregs; i++)
            {
                
            }

            return returnval;
        }

        /// <summary>
        /// Compare two block sequences
        /// </summary>
        /// <param name="localList"></param>
        /// <param name="readBlockList"></param>
        public static List<string> CompareBlockSequence(List<VisualBlock> localList, List<VisualBlock> readBlockList)
        {
            // The first row is the column header, so this list is never empty on return; callers
            // rely on that when they test for a count of one or less.
            List<string>BlockComparisonTable = new List<string>();

            // The shared lists are cleared on every call, so they always describe the most recent
            // pair of block lists, and CompareInputConnection must run before the next call to
            // this method.
            LocalInputtoBlockmap.Clear();
            LocalInputList.Clear();
            CompInputtoBlockmap.Clear();
            CompInputList.Clear();
            // Add headings to block sequence list which does not use a strings class list.
            BlockComparisonTable.Add("Block                                                    File 1       File 2");
            // Differing block counts are a mismatch, so the caller skips the input comparison.
            if (localList.Count != readBlockList.Count)
            {
                // This row only reports the two counts; the loop below still compares the
                // positions both lists share.
                BlockComparisonTable.Add("            Block Count Mismatch                            " + localList.Count + "       " + readBlockList.Count);
            }
            // Loop through all the values in the buffer
            for (int i = 0; i < Math.Min(localList.Count, readBlockList.Count); i++)
            {
                // Only positions both lists hold are compared. Blocks whose functions differ add
                // no inputs to the shared lists.
                if (readBlockList[i].FunctionNum != localList[i].FunctionNum)
                {
                    //Different Function Numbers
                    BlockComparisonTable.Add(" " + i.ToString() + "          Function Mismatch                               " + localList[i].DisplayName + "       " + readBlockList[i].DisplayName);
                }
                else
                {
                    // Matching Function Numbers
                    // compile a list of each visual blocks input objects into a list of inputs.
                    foreach (Input localInput in localList[i].Inputs)
                    {
                        // Every input of the block is recorded with its list position, so the map
                        // is grouped by block. For example, if block 0 has two inputs, block 1 has
                        // a different function and block 2 has three inputs, the local map becomes
                        // 0,0,2,2,2.
                        LocalInputtoBlockmap.Add(i); LocalInputList.Add(localInput);
                    }
                    foreach (Input readInput in readBlockList[i].Inputs)
                    {
                        // The read side is recorded in the same way, so when the functions match,
                        // both sides hold the same blocks in the same order.
                        CompInputtoBlockmap.Add(i); CompInputList.Add(readInput);
                    }
                }
            }
            // Only the report rows are returned; the input lists are passed on through the static
            // fields.
            return BlockComparisonTable;
        }

        /// <summary>
        /// Compare input connections
        /// </summary>
        /// <param name="LocalBuff"></param>
        /// <param name="CompBuff"></param>
        /// <param name="blocklistLocal"></param>
        /// <param name="blocklistRead"></param>
        /// <param name="LocalNode"></param>
        /// <param name="parameterCopy"></param>
        /// <param name="param"></param>
        /// <param name="input"></param>
        public static List<string> CompareInputConnection(FSCConfiguration LocalBuff, FSCConfiguration CompBuff, BlocklistIn blocklistLocal, BlocklistIn blocklistRead, FSCNode LocalNode, bool parameterCopy, bool param, bool input)
        {
            // The application instance is needed to reach the node manager that receives imports.
            App app = App.Instance;
            // Set to false by the first input row reported; later parameter imports test it.
            bool noInputDifference = true;
            // Get analog retentive
            List<int> RetAnalogLocal = new List<int>();
            // Each retentive section of the local buffer is converted to a list of integer values,
            // and a connection that points into that section displays the value at the given
            // index.
            InValueConversions.ConvertAnalogValuesToIntValues(LocalBuff.AnalogRetentive.Data, out RetAnalogLocal);
            // Get discrete retentive                                                        
            List<int> RetDiscreteLocal = new List<int>();
            // Discrete sections use their own conversion, separate from the analog ones.
            InValueConversions.ConvertDiscreteValuesToIntValues(LocalBuff.DiscreteRetentive.Data, out RetDiscreteLocal);
            // Get analog resetable retentive                                                 
            List<int> RetAnalogResetableLocal = new List<int>();
            // The resettable analog and discrete sections are kept apart from the plain retentive
            // ones, and the switch below reads them as source codes 5 and 6.
            InValueConversions.ConvertAnalogValuesToIntValues(LocalBuff.AnalogRetentiveVolatile.Data, out RetAnalogResetableLocal);
            // Get discrete resetable retentive                                               
            List<int> RetDiscreteResetableLocal = new List<int>();
            InValueConversions.ConvertDiscreteValuesToIntValues(LocalBuff.DiscreteRetentiveVolatile.Data, out RetDiscreteResetableLocal);
            // Get raanalog                                                              
            List<int> RemoteAnalogLocal = new List<int>();
            InValueConversions.ConvertAnalog16ValuesToIntValues(LocalBuff.RemoteAnalogStartOffsets.Data, out RemoteAnalogLocal);
            // Get radiscrete                                                            
            List<int> RemoteDiscreteLocal = new List<int>();
            InValueConversions.ConvertAnalog16ValuesToIntValues(LocalBuff.RemoteDiscreteStartOffsets.Data, out RemoteDiscreteLocal);
            // Get analog broadcast                                                      
            List<int[]> AnalogRPACLocal = new List<int[]>();
            InValueConversions.ConvertArrayIndexPairsIntArrays(LocalBuff.AnalogBroadcastList.Data, out AnalogRPACLocal);
            // Get discrete broadcast                                                    
            List<int[]> DiscreteRPACLocal = new List<int[]>();
            InValueConversions.ConvertArrayIndexPairsIntArrays(LocalBuff.DiscreteBroadcastList.Data, out DiscreteRPACLocal);
            // Get inputs                                                                
            byte[] InputConnsLocal = LocalBuff.InputConnections.Data;
            // Generate outputs                                                          
            List<string> AnalogOutLocal;
            List<string> DiscreteOutLocal;
            // The local block list supplies the names of its analog and discrete outputs, and the
            // switch looks them up for source codes 1 and 3.
            blocklistLocal.generateOutputs(out AnalogOutLocal, out DiscreteOutLocal);



            // Get analog retentive
            List<int> RetAnalogRead = new List<int>();
            // The same set of values is built from the other buffer, so each source code is looked
            // up on its own side.
            InValueConversions.ConvertAnalogValuesToIntValues(CompBuff.AnalogRetentive.Data, out RetAnalogRead);
            // Get discrete retentive                                               
            List<int> RetDiscreteRead = new List<int>();
            InValueConversions.ConvertDiscreteValuesToIntValues(CompBuff.DiscreteRetentive.Data, out RetDiscreteRead);
            // Get analog resetable retentive                                       
            List<int> RetAnalogResetableRead = new List<int>();
            InValueConversions.ConvertAnalogValuesToIntValues(CompBuff.AnalogRetentiveVolatile.Data, out RetAnalogResetableRead);
            // Get discrete resetable retentive                                     
            List<int> RetDiscreteResetableRead = new List<int>();
            InValueConversions.ConvertDiscreteValuesToIntValues(CompBuff.DiscreteRetentiveVolatile.Data, out RetDiscreteResetableRead);
            // Get raanalog                                                         
            List<int> RemoteAnalogRead = new List<int>();
            InValueConversions.ConvertAnalog16ValuesToIntValues(CompBuff.RemoteAnalogStartOffsets.Data, out RemoteAnalogRead);
            // Get radiscrete                                                       
            List<int> RemoteDiscreteRead = new List<int>();
            InValueConversions.ConvertAnalog16ValuesToIntValues(CompBuff.RemoteDiscreteStartOffsets.Data, out RemoteDiscreteRead);
            // Get analog broadcast                                                 
            List<int[]> AnalogRPACRead = new List<int[]>();
            InValueConversions.ConvertArrayIndexPairsIntArrays(CompBuff.AnalogBroadcastList.Data, out AnalogRPACRead);
            // Get discrete broadcast                                               
            List<int[]> DiscreteRPACRead = new List<int[]>();
            InValueConversions.ConvertArrayIndexPairsIntArrays(CompBuff.DiscreteBroadcastList.Data, out DiscreteRPACRead);
            // Get inputs                                                           
            byte[] InputConnsRead = CompBuff.InputConnections.Data;
            // Generate outputs                                                     
            List<string> AnalogOutRead;
            List<string> DiscreteOutRead;
            // Outputs of the other side come from its own block list, which was decoded with its
            // own item definition.
            blocklistRead.generateOutputs(out AnalogOutRead, out DiscreteOutRead);

            // Only the rows built below are returned; the header rows come from the caller's block
            // compare.
            List<string> ConnectionComparisonTable = new List<string>();



            //Convert blocklists into display info
            List<int[]> AnalogRPACReadDisplay = new List<int[]>();
            List<int[]> AnalogRPACLocalDisplay = new List<int[]>();

            // Each input connection is decoded into a pair: element 0 is the source code used by
            // the switches and element 1 is the index into that source.
            InValueConversions.ConvertArrayIndexPairsIntArrays(InputConnsLocal, out AnalogRPACLocalDisplay);
            InValueConversions.ConvertArrayIndexPairsIntArrays(InputConnsRead, out AnalogRPACReadDisplay);
            // The loop runs over the local connections and uses the same position i in the read
            // connections and in the shared input lists. Those lists must therefore have at least
            // as many entries as the local connections; an index past their end throws, and the
            // caller catches it.
            for (int i = 0; i < AnalogRPACLocalDisplay.Count; i++)
            {
                // Pull the outputs from the blocks
                string LocalBlockOutput = "Missing 1";
                // The two defaults differ, so a source code not handled by either switch always
                // counts as a difference, even when both sides hold the same unknown code.
                string ReadBlockOutput = "Missing 2";

                // Convert the localDisplay into text.
                switch (AnalogRPACLocalDisplay[i][0])
                {
                    case 0:
                        // Code 0 shows as "0" on both sides, so two unconnected inputs compare
                        // equal.
                        LocalBlockOutput = "0";
                        break;
                    case 1:
                        // For example, the pair [1, 3] with five local analog output names gives
                        // the name at index 3. If there were only three names, the text would be
                        // "missing".
                        if (AnalogOutLocal.Count > AnalogRPACLocalDisplay[i][1])
                        {
                            LocalBlockOutput = AnalogOutLocal[AnalogRPACLocalDisplay[i][1]];
                        }
                        else
                        {
                            // Both sides write the same "missing" text, so an out-of-range index
                            // on both sides compares equal and produces no row.
                            LocalBlockOutput = "missing";
                        }
                        break;
                    case 2:
                        if (RetAnalogLocal.Count > AnalogRPACLocalDisplay[i][1])
                        {
                            LocalBlockOutput = RetAnalogLocal[AnalogRPACLocalDisplay[i][1]].ToString();
                        }
                        else
                        {
                            LocalBlockOutput = "missing";
                        }
                        break;
                    case 3:
                        if (DiscreteOutLocal.Count > AnalogRPACLocalDisplay[i][1])
                        {
                            LocalBlockOutput = DiscreteOutLocal[AnalogRPACLocalDisplay[i][1]];
                        }
                        else
                        {
                            LocalBlockOutput = "missing";
                        }
                        break;
                    case 4:
                        if (RetDiscreteLocal.Count > AnalogRPACLocalDisplay[i][1])
                        {
                            LocalBlockOutput = RetDiscreteLocal[AnalogRPACLocalDisplay[i][1]].ToString();
                        }
                        else
                        {
                            LocalBlockOutput = "missing";
                        }
                        break;
                    case 5:
                        if (RetAnalogResetableLocal.Count > AnalogRPACLocalDisplay[i][1])
                        {
                            LocalBlockOutput = RetAnalogResetableLocal[AnalogRPACLocalDisplay[i][1]].ToString();
                        }
                        else
                        {
                            LocalBlockOutput = "missing";
                        }
                        break;
                    case 6:
                        if (RetDiscreteResetableLocal.Count > AnalogRPACLocalDisplay[i][1])
                        {
                            LocalBlockOutput = RetDiscreteResetableLocal[AnalogRPACLocalDisplay[i][1]].ToString();
                        }
                        else
                        {
                            LocalBlockOutput = "missing";
                        }
                        break;
                    case 7:
                        // Codes 7 and 8 give the same text, so a code 7 and a code 8 with equal
                        // indexes compare equal.
                        LocalBlockOutput = "RemoteIndex" + AnalogRPACLocalDisplay[i][1].ToString();
                        break;
                    case 8:
                        LocalBlockOutput = "RemoteIndex" + AnalogRPACLocalDisplay[i][1].ToString();
                        break;
                }

                // Convert the readDisplay into text.
                switch (AnalogRPACReadDisplay[i][0])
                {
                    // The read side is converted with the same rules, using the read side's lists.
                    case 0:
                        ReadBlockOutput = "0";
                        break;
                    case 1:
                        if (AnalogOutRead.Count > AnalogRPACReadDisplay[i][1])
                        {
                            ReadBlockOutput = AnalogOutRead[AnalogRPACReadDisplay[i][1]];
                        }
                        else
                        {
                            ReadBlockOutput = "missing";
                        }
                        break;
                    case 2:
                        if (RetAnalogRead.Count > AnalogRPACReadDisplay[i][1])
                        {
                            ReadBlockOutput = RetAnalogRead[AnalogRPACReadDisplay[i][1]].ToString();
                        }
                        else
                        {
                            ReadBlockOutput = "missing";
                        }
                        break;
                    case 3:
                        if (DiscreteOutRead.Count > AnalogRPACReadDisplay[i][1])
                        {
                            ReadBlockOutput = DiscreteOutRead[AnalogRPACReadDisplay[i][1]];
                        }
                        else
                        {
                            ReadBlockOutput = "missing";
                        }
                        break;
                    case 4:
                        if (RetDiscreteRead.Count > AnalogRPACReadDisplay[i][1])
                        {
                            ReadBlockOutput = RetDiscreteRead[AnalogRPACReadDisplay[i][1]].ToString();
                        }
                        else
                        {
                            ReadBlockOutput = "missing";
                        }
                        break;
                    case 5:
                        if (RetAnalogResetableRead.Count > AnalogRPACReadDisplay[i][1])
                        {
                            ReadBlockOutput = RetAnalogResetableRead[AnalogRPACReadDisplay[i][1]].ToString();
                        }
                        else
                        {
                            ReadBlockOutput = "missing";
                        }
                        break;
                    case 6:
                        if (RetDiscreteResetableRead.Count > AnalogRPACReadDisplay[i][1])
                        {
                            ReadBlockOutput = RetDiscreteResetableRead[AnalogRPACReadDisplay[i][1]].ToString();
                        }
                        else
                        {
                            ReadBlockOutput = "missing";
                        }
                        break;
                    case 7:
                        ReadBlockOutput = "RemoteIndex" + AnalogRPACReadDisplay[i][1].ToString();
                        break;
                    case 8:
                        ReadBlockOutput = "RemoteIndex" + AnalogRPACReadDisplay[i][1].ToString();
                        break;
                }
                // Rows and imports happen only where the two texts differ; matching connections
                // add nothing.
                if ((LocalBlockOutput != ReadBlockOutput))
                {

                    // Non-persistent entries are input connections and need the input option. The
                    // local list supplies the name and block position of the row even though the
                    // value comes from the connection table at the same position.
                    if (input == true && LocalInputList[i].Persistent == false)
                    {
                        string blockname = "";
                        // The whole block list is scanned, so if several blocks share the number,
                        // the last match gives the name. If none matches, the name stays empty.
                        foreach (var key in blocklistLocal.finalBlockList)
                        {
                            if (key.blockNumber == LocalInputtoBlockmap[i])
                            {
                                blockname = key.DisplayName;
                            }
                        }
                        // The row holds block position, block name, input number and input name,
                        // then the local and read texts.
                        ConnectionComparisonTable.Add(" " + LocalInputtoBlockmap[i]
                            + " " + blockname
                            + "   Input " + LocalInputList[i].inputNumber + " : " + LocalInputList[i].DisplayName
                            + "                               " + LocalBlockOutput
                            + "       " + ReadBlockOutput);

                        // Any input difference stops later parameter imports in this call, whether
                        // or not anything is imported here.
                        noInputDifference = false;
                        // If parameter copy is enabled:
                        // Local: the file in the app in the computer memory
                        // Read:  the other config being compared
                        if (parameterCopy == true && input == true)
                        {
                            // Change for parameters and inputs
                            switch (AnalogRPACReadDisplay[i][0])
                            {
                                // When the read side is unconnected, nothing is imported.
                                case 0:
                                    break;
                                case 1:
                                    //Split the string into subparts to rebuild x and y for block and param             
                                        string[] parts = ReadBlockOutput.Split('.');
                                        // Both parts lose their first character and must then
                                        // parse as Int16. For example, a text of the form "a12.b3"
                                        // gives 12 and 3. A text with no dot, such as "missing",
                                        // throws, and the caller catches it.
                                        string out1 = parts[0].Substring(1, parts[0].Length - 1);
                                        string out2 = parts[1].Substring(1, parts[1].Length - 1);
                                        string Param = null;
                                        // Output sources are passed with the input number less one
                                        // and with no value string. Value sources below pass the
                                        // input number unchanged and zeros.
                                        app.FSCNodeManager.ImportParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[i], LocalInputList[i].inputNumber - 1, Convert.ToInt16(out1), Convert.ToInt16(out2), Param);
                                    break;
                                case 2:
                                    // Retentive sources pass the read value text and zeros for the
                                    // two numbers.
                                    app.FSCNodeManager.ImportParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[i], LocalInputList[i].inputNumber, 0, 0, ReadBlockOutput);
                                    break;
                                case 3:
                                    // Discrete outputs are split and passed the same way as analog
                                    // outputs in case 1.
                                    string[] parts2 = ReadBlockOutput.Split('.');
                                    string out3 = parts2[0].Substring(1, parts2[0].Length - 1);
                                    string out4 = parts2[1].Substring(1, parts2[1].Length - 1);
                                    string Param2 = null;
                                        // The input number is reduced by one here as well.
                                        app.FSCNodeManager.ImportParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[i], LocalInputList[i].inputNumber - 1, Convert.ToInt16(out3), Convert.ToInt16(out4), Param2);
                                    break;
                                case 4:
                                    // Codes 4 to 6 are imported like code 2; codes 7 and 8 have no
                                    // case, so remote connections are reported but never imported.
                                    app.FSCNodeManager.ImportParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[i], LocalInputList[i].inputNumber, 0, 0, ReadBlockOutput);
                                    break;
                                case 5:
                                    app.FSCNodeManager.ImportParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[i], LocalInputList[i].inputNumber, 0, 0, ReadBlockOutput);
                                    break;
                                case 6:
                                    app.FSCNodeManager.ImportParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[i], LocalInputList[i].inputNumber, 0, 0, ReadBlockOutput);
                                    break;
                            }
                        }
                    }

                    // Persistent entries are parameters rather than input connections.
                    if (param == true && LocalInputList[i].Persistent == true)
                    {
                        //Writes 
                        string blockname = "";
                        // The block name is found the same way as for input rows.
                        foreach (var key in blocklistLocal.finalBlockList)
                        {
                            if (key.blockNumber == LocalInputtoBlockmap[i])
                            {
                                blockname = key.DisplayName;
                            }
                        }

                        // Parameter rows show the parameter number in place of the input number;
                        // the local and read texts are built the same way.
                        ConnectionComparisonTable.Add(" " + LocalInputtoBlockmap[i]
                            + " " + blockname
                            + "   Parameter " + LocalInputList[i].parameterNumber + " : " + LocalInputList[i].DisplayName
                            + "                               " + LocalBlockOutput
                            + "       " + ReadBlockOutput);

                        // if doing Write all
                        if (parameterCopy == true && param == true)
                        {
                            // A parameter is imported only while no input difference has been
                            // reported earlier in this loop. Once an input row sets noInputDifference to
                            // false, each later differing parameter shows the mismatch message
                            // instead. Parameters at lower positions than that input have already
                            // been imported by then.
                            if (noInputDifference == true)
                            {
                                // The switch repeats the input import above, keyed by the read
                                // side's source code.
                                switch (AnalogRPACReadDisplay[i][0])
                                {
                                    case 0:
                                        break;
                                    case 1:
                                        //Split the string into subparts to rebuild x and y for block and param            
                                            string[] parts = ReadBlockOutput.Split('.');
                                            string out1 = parts[0].Substring(1, parts[0].Length - 1);
                                            string out2 = parts[1].Substring(1, parts[1].Length - 1);
                                            string Param = null;
                                            // As with inputs, output sources pass the input number
                                            // less one and the two parsed numbers.
                                            app.FSCNodeManager.ImportParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[i], LocalInputList[i].inputNumber - 1, Convert.ToInt16(out1), Convert.ToInt16(out2), Param);
                                        break;
                                    case 2:
                                        //Discrete and Analog
                                        app.FSCNodeManager.ImportParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[i], LocalInputList[i].inputNumber, 0, 0, ReadBlockOutput);
                                        break;
                                    case 3:
                                        string[] parts2 = ReadBlockOutput.Split('.');
                                        string out3 = parts2[0].Substring(1, parts2[0].Length - 1);
                                        string out4 = parts2[1].Substring(1, parts2[1].Length - 1);
                                        string Param2 = null;
                                            // Discrete outputs use the same split and the same
                                            // less-one input number as case 1.
                                            app.FSCNodeManager.ImportParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[i], LocalInputList[i].inputNumber - 1, Convert.ToInt16(out3), Convert.ToInt16(out4), Param2);
                                        break;
                                    case 4:
                                        // Codes 4 to 6 pass the value text unchanged; codes 7 and
                                        // 8 import nothing.
                                        app.FSCNodeManager.ImportParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[i], LocalInputList[i].inputNumber, 0, 0, ReadBlockOutput);
                                        break;
                                    case 5:
                                        app.FSCNodeManager.ImportParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[i], LocalInputList[i].inputNumber, 0, 0, ReadBlockOutput);
                                        break;
                                    case 6:
                                        app.FSCNodeManager.ImportParameter(LocalNode.NodeNumber, LocalInputtoBlockmap[i], LocalInputList[i].inputNumber, 0, 0, ReadBlockOutput);
                                        break;
                                }
                            }
                            else
                            {
                                // This message is shown once for each differing parameter after
                                // the first input difference, so several boxes can appear one
                                // after another.
                                MessageBox.Show("Input Connections must match for Parameter Import.", "Input Connections do not match", MessageBoxButton.OK);
                            }
                        }
                    }
                }
            }

            // The rows are returned in connection order, with input and parameter rows mixed as
            // they occur.
            return ConnectionComparisonTable;
        }
    }
}
