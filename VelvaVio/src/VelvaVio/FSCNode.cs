/*
 * Holds the settings of one controller node together with its block list, and links the raw
 * configuration buffers, the designer pages and storage-limit checks. The configuration
 * constructor decodes the block sequence, the retentive value buffers and the input-connection
 * table in ReadInBlockList into VisualBlock objects, and wraps them in a BlockNumberList. The
 * parameterless constructor instead starts empty, with an empty dictionary of DesignerCanvas
 * pages. The storage totals and UpdateVisualBlockInputs walk the "Block" items on those pages.
 * CheckBlockStorage compares the totals against global limits, and CompareConfigurations diffs
 * this node's configuration against another node picked in a dialog, writing the result to a text
 * log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.FSCBufferObjects;
using VelvaVio.FSCBufferObjects.InBuffer;
using BelviLia;
using VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration;

namespace VelvaVio
{
    public class FSCNode
    {
        public int NodeNumber { get; set; }
        public int Parity { get; set; }
        public int Baud { get; set; } = 3;
        public int Address { get; set; } = 1;
        public int Mode { get; set; }
        public int NextBlockNumber { get; set; } = 4;
        public int NextBlockincrement { get; set; } = 1;
        public UInt16 CompNumberofNodes { get; set; }
        public UInt16 CompGlobalID { get; set; }
        public UInt16 CompProductCode { get; set; }
        public UInt16 CompNodeNumber { get; set; }
        public string Description { get; set; }
        public Resources.ChannelList ChannelList { get; set; }
        public Dictionary<int, DesignerCanvas> NodePages { get; set; }
        public FSCBufferObjects.OutBuffer.BlockNumberList BlockNumberList { get; set; }
        public FSCConfiguration ConfigurationData { get; set; }
        /// <summary>
        /// Only the configuration constructor sets this, so a node built with the parameterless
        /// constructor keeps it null.
        /// </summary>
        public FSCItemDef ItemDef { get; private set; }

        /// <summary>
        /// Builds an empty node for editing: pages, channels and blocks start as empty collections
        /// and ConfigurationData stays null, which makes GetBlockStorageTotal fall back to the
        /// loaded item definition.
        /// </summary>
        public FSCNode()
        {
            BlockNumberList = new FSCBufferObjects.OutBuffer.BlockNumberList();
            ChannelList = new Resources.ChannelList();
            NodePages = new Dictionary<int, DesignerCanvas>();
            NodeNumber = 0;
            Description = "";
            ConfigurationData = null;
        }

        /// <summary>
        /// Decodes a node from configuration data that is already read in. NodePages and
        /// ChannelList are not assigned here, so the page-scanning methods need NodePages set
        /// before they are called on such a node. A null configurationData throws at the first
        /// property access.
        /// </summary>
        public FSCNode(FSCConfiguration configurationData)
        {
            ConfigurationData = configurationData;
            ItemDef = configurationData.ItemDef;
            NodeNumber = configurationData.ConfigurationInfo.NodeNumber;
            BlockNumberList =
                ReadInBlockList(
                    ConfigurationData.BlockSequence.Data,
                    ConfigurationData.DiscreteRetentive.Data,
                    ConfigurationData.DiscreteRetentiveVolatile.Data,
                    ConfigurationData.AnalogRetentive.Data,
                    ConfigurationData.AnalogRetentiveVolatile.Data,
                    ConfigurationData.InputConnections.Data,
                    ConfigurationData.RemoteAnalogStartOffsets.Data,
                    ConfigurationData.RemoteDiscreteStartOffsets.Data,
                    ConfigurationData.ItemDef);
        }

        /// <summary>
        /// Runs two independent checks, so both errors can be added in one call. Each check fails
        /// only when its total is strictly greater than the limit: a total equal to the maximum
        /// passes. The totals are computed before either check, so any exception from a page scan
        /// escapes before an error is recorded.
        /// </summary>
        public void CheckBlockStorage(FSCErrorChecker newcheck, bool showError)
        {
            var maxBlockStorage = GlobalVariables.MAX_BLOCK_STORAGE;
            var blockStorageTotal = GetBlockStorageTotal();
            var blockRetentiveStorageTotal = GetBlockRetentiveStorageTotal();

            if (blockStorageTotal > maxBlockStorage)
            {
                newcheck.AddError("Block Storage Exceeded",
                    "You've Exceeded the maximum amount of block storage space.\n" +
                    "Max Allowed :" + maxBlockStorage + "\n" +
                    "Current Block Storage Requested :" + blockStorageTotal,
                    null);
                // The error is always added to the checker; showError only controls whether a
                // message box is also shown, which blocks until the user closes it.
                if (showError)
                {
                    MessageBox.Show("You've Exceeded the maximum amount of block storage space.\n" +
                            "Max Allowed :" + maxBlockStorage + "\n" +
                            "Current Block Storage Requested :" + blockStorageTotal,
                        "Block Storage Exceeded", MessageBoxButton.OK);
                }
            }
            var maxBlockRetentiveStorage = GlobalVariables.MAX_BLOCK_RETENTIVE_STORAGE;
            if (blockRetentiveStorageTotal > maxBlockRetentiveStorage)
            {
                newcheck.AddError("Block Retentive Storage Exceeded",
                    "You've Exceeded the maximum amount of block retentive storage space.\n" +
                    "Max Allowed :" + maxBlockRetentiveStorage + "\n" +
                    "Current Block Retentive Storage Requested :" + blockRetentiveStorageTotal, null);
                if (showError)
                {
                    MessageBox.Show("You've Exceeded the maximum amount of block retentive storage space.\n" +
                            "Max Allowed :" + maxBlockRetentiveStorage + "\n" +
                            "Current Block Retentive Storage Requested :" + blockRetentiveStorageTotal,
                        "Block Retentive Storage Exceeded", MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// The selected node's data comes from FSCNodeManager.BuildNodeData, and this node's own
        /// ConfigurationData is the other side, so ConfigurationData must be non-null. Cancelling
        /// the node selector ends the method before anything is written.
        /// </summary>
        public void CompareConfigurations()
        {
            var parameters = false;
            // Passed as the last argument to CompareInputConnection.
            const bool FSC = true;

            var application = App.Instance;
            var nodeSelector = new NodeSelectPage(application.FSCNodeManager);
            if (nodeSelector.ShowDialogIfNeeded() != true) return;
            var options = new FSCBufferObjects.CompareOptions();
            // If the options dialog is cancelled, parameters stays false.
            if (options.ShowDialog() == true)
            {
                parameters = options.all;
            }
            var logList = new List<string>();

            var node2 = nodeSelector.SelectedNode;
            var node2Data = application.FSCNodeManager.BuildNodeData(node2);
            var node1Data = ConfigurationData;

            logList.Add("FSC Compare Log");
            logList.Add("\r\n");
            logList.Add("\r\n");

            logList.Add("File 1 : "+ GlobalVariables.FileName +"     Node : " + node2.NodeNumber);
            logList.Add("File 2 : Read in from FSC");
            logList.Add("\r\n");
            logList.Add("\r\n");

            try
            {
                var list1 = new BlocklistIn();
                var list2 = new BlocklistIn();
                // The two block lists are decoded with different item definitions: the selected
                // node's with the globally loaded one, this node's with its own ItemDef.
                list1.makeblocklist(node2Data.BlockSequence.Data, GlobalVariables.LoadedItemDef);
                list2.makeblocklist(node1Data.BlockSequence.Data, node1Data.ItemDef);

                var blockCompareResults = FSCcompare.CompareBlockSequence(list1.finalBlockList, list2.finalBlockList);
                foreach (var line in blockCompareResults)
                {
                    logList.Add(line);
                }

                // The input-connection comparison runs only when the block sequence comparison
                // returned at most one line, and its lines are appended after the block results.
                if (blockCompareResults.Count <= 1)
                {
                    var inputConResults = FSCcompare.CompareInputConnection(
                        node2Data,
                        node1Data,
                        list1,
                        list2,
                        node2,
                        false,
                        parameters, 
                        FSC);
                    foreach (var line in inputConResults)
                    {
                        logList.Add(line);
                    }
                }

                // The log is written to a fixed file name on the desktop, replacing any earlier
                // log at that path, and is then opened through the shell's handler for .txt files.
                var path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\FSC_Compare_File.txt";
                FileIO.WriteToTextFile(path, String.Join("\r\n", logList.ToArray()));
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Any exception from decoding, comparing, writing or opening the file ends up
                // here, so the user sees the message and no partial log is opened.
                MessageBox.Show("An Error has Occurred\n" + ex.Message, "Error and stuff", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Sums blockStorage over every DesignerItem whose itemType is "Block" on every page,
        /// converting each one to a VisualBlock first. For example, three blocks on two pages with
        /// storage 4, 4 and 10 give 18. An empty NodePages dictionary returns 0.
        /// </summary>
        public int GetBlockStorageTotal()
        {
            var totalBlockStorage = 0;
            // Any exception stops the scan and propagates to the caller. With the parameterless
            // constructor ConfigurationData is null, so the loaded item definition is used instead.
            foreach (var key in NodePages.Keys)
            {
                foreach (var designerItem in NodePages[key].Children.OfType<DesignerItem>())
                {
                    if (designerItem.itemType == "Block")
                    {
                        var visualBlock = NodePages[key].canVMod.BlockVMtoVisualBlockConverter(designerItem, ConfigurationData?.ItemDef ?? GlobalVariables.LoadedItemDef);
                        totalBlockStorage = totalBlockStorage + visualBlock.blockStorage;
                    }
                }
            }

            return totalBlockStorage;
        }

        /// <summary>
        /// Same walk as GetBlockStorageTotal, but it sums blockRetStorage. It always converts with
        /// GlobalVariables.LoadedItemDef, whatever ConfigurationData holds.
        /// </summary>
        public int GetBlockRetentiveStorageTotal()
        {
            var totalBlockRetentiveStorage = 0;
            foreach (var key in NodePages.Keys)
            {
                foreach (var designerItem in NodePages[key].Children.OfType<DesignerItem>())
                {
                    if (designerItem.itemType == "Block")
                    {
                        var visualBlock = NodePages[key].canVMod.BlockVMtoVisualBlockConverter(designerItem, GlobalVariables.LoadedItemDef);
                        totalBlockRetentiveStorage = totalBlockRetentiveStorage + (visualBlock.blockRetStorage);
                    }
                }
            }
            return totalBlockRetentiveStorage;
        }

        /// <summary>
        /// For each block placed on a page, finds its source in visualBlocks by matching both
        /// blockNumber and DisplayName. It then copies values into the page block's inputs, rebinds
        /// incoming connections and refreshes the block text. The return value is a new empty list,
        /// not the updated blocks; the changes live on the page items.
        /// </summary>
        public List<VisualBlock> UpdateVisualBlockInputs(List<VisualBlock> visualBlocks)
        {
            foreach (var key in NodePages.Keys)
            {
                foreach (var designerItem in NodePages[key].Children.OfType<DesignerItem>())
                {
                    if (designerItem.itemType == "Block")
                    {
                        var destinationBlock = (ViewModel.BlockVM)designerItem.Content;

                        // Single throws when no source block matches, or more than one does. That
                        // exception leaves blocks processed earlier already updated.
                        var sourceBlockInputs = visualBlocks.Where(visualBlock => destinationBlock.blockNumber == visualBlock.blockNumber && destinationBlock.DisplayName == visualBlock.DisplayName)
                                                                  .Select(visualBlock => visualBlock.Inputs)
                                                                  .Single();

                        destinationBlock.Inputs.ForEach(destinationInput =>
                        {
                            sourceBlockInputs.ForEach(sourceInput =>
                            {
                                // Inputs are paired by Description. A value is copied only from a
                                // persistent source input whose value does not start with "From
                                // :", so connection labels such as "From : ..." set by
                                // ReadInBlockList are never copied as constants.
                                if (destinationInput.Description == sourceInput.Description && sourceInput.Persistent && !sourceInput.Value.StartsWith("From :"))
                                {
                                    destinationInput.Value = sourceInput.Value;
                                }
                            });
                        });

                        // Connections still point at the old input objects, so each connection
                        // whose sink is one of this block's connectors is repointed to the block's
                        // input with the same Name.
                        var deviceConnectors = new List<Connector>();
                        var pageCanvas = (DesignerCanvas)designerItem.Parent;
                        pageCanvas.GetConnectors(designerItem, deviceConnectors);

                        foreach (var deviceConnector in deviceConnectors)
                        {
                            foreach (var connection in deviceConnector.conVMod.ConnectionsLt)
                            {
                                if (connection.connVMod.SinkCt == deviceConnector)
                                {
                                    foreach (var input in destinationBlock.Inputs)
                                    {
                                        if (input.Name == connection.connVMod.InputBi.Name)
                                        {
                                            connection.connVMod.InputBi = input;
                                        }
                                    }
                                }
                            }
                        }

                        // Exceptions from refreshing the block text are swallowed, so the
                        // remaining blocks and pages still get their inputs updated.
                        try
                        {
                            destinationBlock.changeTextBlock(pageCanvas.canVMod.TargetController);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return new List<VisualBlock>();
        }

        /// <summary>
        /// If makeblocklist reports failure, the result is a BlockNumberList built from an empty
        /// list and no other buffer is read. Otherwise each block's inputs take values from the
        /// connection table in block order, then input order.
        /// </summary>
        private static FSCBufferObjects.OutBuffer.BlockNumberList ReadInBlockList(byte[] blockSequence, byte[] discreteRetentive, byte[] discreteRetentiveVolatile, byte[] analogRetentive, byte[] analogRetentiveVolatile, byte[] inputConnections, byte[] remoteAnalogStart, byte[] remoteDiscreteStart, FSCItemDef itemDef)
        {
            var readInBlockSequence = new BlocklistIn();
            var good = readInBlockSequence.makeblocklist(blockSequence, itemDef);

            var visualBlocks = new List<VisualBlock>();
            if (good)
            {
                visualBlocks = readInBlockSequence.finalBlockList;

                var inputConnectionParser = new InputConnectionParser(inputConnections);
                // Running offset into the flat connection table. If block 0 has 3 inputs it reads
                // entries 0 to 2, and block 1 then starts at entry 3.
                var inputCounter = 0;

                // Initialize retentive values
                var aROutValues = new List<int>();
                var aRVOutValues = new List<int>();
                var ARStartValues = new List<int>();

                var dRetOutValues = new List<int>();
                var dRetVOutValues = new List<int>();
                var DRStartValues = new List<int>();

                //Initialize Output Arrays
                var aOutArrays = new List<string>();
                var dOutArrays = new List<string>();

                // Parse retentive values
                InValueConversions.ConvertAnalogValuesToIntValues(analogRetentive, out aROutValues);
                InValueConversions.ConvertAnalogValuesToIntValues(analogRetentiveVolatile, out aRVOutValues);
                InValueConversions.ConvertAnalog16ValuesToIntValues(remoteAnalogStart, out ARStartValues);

                InValueConversions.ConvertDiscreteValuesToIntValues(discreteRetentive, out dRetOutValues);
                InValueConversions.ConvertDiscreteValuesToIntValues(discreteRetentiveVolatile, out dRetVOutValues);
                InValueConversions.ConvertAnalog16ValuesToIntValues(remoteDiscreteStart, out DRStartValues);

                //build output arrays
                Arrays.buildOutputArrays(visualBlocks, out aOutArrays, out dOutArrays);

                // load input connections and adjust retentive values
                for (var blockCounter = 0; blockCounter < visualBlocks.Count; blockCounter++)
                {
                    var inputsFound = visualBlocks[blockCounter].Inputs.Count;
                    for (var inputs = 0; inputs < inputsFound; inputs++)
                    {
                        // A missing entry throws, because the offset plus the input index must be
                        // a key in ConMap.
                        var inputString = inputConnectionParser.ConMap[inputs + inputCounter];
                        // Drops the first and last characters of the entry, so an entry has to be
                        // at least two characters long. The inner text is a comma-separated pair:
                        // the type, then an index.
                        inputString = inputString.Substring(1, inputString.Length - 2);

                        // For inner text "3,12" the type is "3" and the input becomes "From : "
                        // plus entry 12 of aOutArrays. For "5,0" it becomes the first analog
                        // retentive volatile value as text.
                        var inputArray = inputString.Split(',');
                        var inputType = inputArray[0];

                        // Types 0 and any value not listed leave the input's existing value
                        // unchanged. An index past the end of the chosen list throws an
                        // ArgumentOutOfRangeException, which is not caught here, and a non-numeric
                        // index makes Convert.ToInt32 throw.
                        switch (inputType)
                        {
                            case "0": //none
                                break;
                            case "1":
                                visualBlocks[blockCounter].Inputs[inputs].Value = "From : " + dOutArrays[Convert.ToInt32(inputArray[1])];
                                break;
                            case "2": //analog constant
                                visualBlocks[blockCounter].Inputs[inputs].Value = aROutValues[(Convert.ToInt32(inputArray[1]))].ToString();
                                break;
                            case "3":
                                visualBlocks[blockCounter].Inputs[inputs].Value = "From : " + aOutArrays[Convert.ToInt32(inputArray[1])];
                                break;
                            case "4": //discrete constant
                                visualBlocks[blockCounter].Inputs[inputs].Value = dRetOutValues[Convert.ToInt32(inputArray[1])].ToString();
                                break;
                            case "5": //analog value
                                visualBlocks[blockCounter].Inputs[inputs].Value = aRVOutValues[Convert.ToInt32(inputArray[1])].ToString();
                                break;
                            case "6": //discrete value
                                visualBlocks[blockCounter].Inputs[inputs].Value = dRetVOutValues[Convert.ToInt32(inputArray[1])].ToString();
                                break;
                            case "7":
                                visualBlocks[blockCounter].Inputs[inputs].Value = "From another Node";
                                break;
                            // Type 8 gets the same label as type 7.
                            case "8":
                                visualBlocks[blockCounter].Inputs[inputs].Value = "From another Node";
                                break;
                        }
                    }
                    // Advances by the block's input count even when some of its entries had type
                    // 0, which keeps later blocks aligned with the table.
                    inputCounter = inputCounter + inputsFound;
                }
            }
            return new FSCBufferObjects.OutBuffer.BlockNumberList(visualBlocks);
        }
    }
}
