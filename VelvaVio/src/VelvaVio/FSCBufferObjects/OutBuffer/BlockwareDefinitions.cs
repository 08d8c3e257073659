/*
 * Builds, for one controller node, the byte tables and name lists that say where each block value
 * lives and where each block input reads from, and can write them out as two text reports. The
 * constructor fixes the order of work: this node's function sequence and retentive parameters come
 * first, then every node's outputs go through generateOutputs to fill the system-wide remote
 * lists, then this node's outputs are rebuilt, and only then are input connections and broadcast
 * lists resolved against those lists. An address is a position in one of these lists, packed as
 * (position << 4) + type code and stored low byte first. Any change to the order in which a list
 * is filled therefore changes the bytes emitted. The report method only reads what the constructor
 * left in the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelviLia;
using VelvaVio.View.DesignerCanvas;
using System.Windows;
using System.IO;

namespace VelvaVio.FSCBufferObjects.OutBuffer
{
    /// <summary>
    /// All state is public and is filled by the constructor. The generate methods append to shared
    /// lists, so calling one again afterwards adds a second copy of its entries. The one exception
    /// is that generateOutputs replaces AnalogOutputs and DiscreteOutputs before filling them, but
    /// it still appends to the remote lists.
    /// </summary>
    public class BlockwareDefinitions
    {
        /// <summary>
        /// Node being described. It is set first in the constructor, and the text report reads its
        /// node number for the first line of both files.
        /// </summary>
        public FSCNode Node;
        /// <summary>
        /// Storage totals read from the node once, at construction. The report prints them against
        /// the block storage maxima, and nothing in this class recomputes them.
        /// </summary>
        public int usedBlockStorage, usedRetentiveStorage;

        /// <summary>
        /// Packed source address of each resolved block input, two bytes per input, low byte first.
        /// For each block, the ordinary inputs come first in input-number order, followed by its
        /// persistent parameters in parameter-number order. A pair of zero bytes marks an input
        /// whose source was found in none of the lists.
        /// </summary>
        public List<byte> InputConnections = new List<byte>();
        /// <summary>
        /// Source string of each InputConnections byte pair, in the same order. It is null for an
        /// ordinary input that has no connection, because sources are cleared before they are
        /// resolved.
        /// </summary>
        public List<string> InputConnectionsPrintOut = new List<string>();
        /// <summary>
        /// List name and position of each byte pair, as text such as 'Analog Remote,3'. An input
        /// whose source was found nowhere is recorded as 'Self,0'.
        /// </summary>
        public List<string> InputConnAddressPrintOut = new List<string>();
        /// <summary>
        /// Label '[B.block, I.input]' for every input of every visited block, added before
        /// connections are looked at. It grows once per input rather than once per byte pair, so
        /// the report joins it to the other two print lists only by position.
        /// </summary>
        public List<string> InputConnBlocknumb = new List<string>();
        public List<int> NULL = new List<int>();
        /// <summary>
        /// Names 'B{block}.O{output}' of the analog-typed outputs of whichever node was last passed
        /// to generateOutputs, ordered by block key and then output number. The constructor's final
        /// call leaves this node's outputs here. A position in this list is the address used with
        /// type code 1.
        /// </summary>
        public List<string> AnalogOutputs = new List<string>();
        /// <summary>
        /// System-wide list of analog values shared between nodes, each written
        /// 'N{node}.B{block}.It{index}'. The index counts a block's inputs from zero and then
        /// carries on into its outputs. Every add is guarded by Contains, so no entry appears
        /// twice, and a position here is the address used with type code 8.
        /// </summary>
        public List<string> AnalogRemote = new List<string>();
        /// <summary>
        /// One entry per node number from 0 to MAX_NUM_NODES - 1, holding the AnalogRemote count
        /// just before that node was processed. Node n's entries therefore run from
        /// AnalogRemoteStart[n] up to the next node's start. For example, if node 0 adds three
        /// entries and node 1 is absent, the list begins 0, 3, 3.
        /// </summary>
        public List<int> AnalogRemoteStart = new List<int>();
        /// <summary>
        /// Names 'B{block}.P{parameter}' of this node's non-volatile analog persistent parameters.
        /// The start value for each name sits at the same position in AnalogRetentiveValue, and the
        /// position is the address used with type code 2.
        /// </summary>
        public List<string> AnalogRetentive = new List<string>();
        /// <summary>
        /// Names 'B{block}.VP{volatile number}' of volatile analog parameters, paired by position
        /// with AnalogRetentiveVolatileValue. Positions are addresses under type code 5.
        /// </summary>
        public List<string> AnalogRetentiveVolatile = new List<string>();
        /// <summary>
        /// Display name for each block slot, or an empty string for a slot with no block, kept in
        /// step with blockwareFunctionSequence. Within this class only the text report reads it.
        /// </summary>
        public List<string> ordereredFunctionNames = new List<string>();
        /// <summary>
        /// Start values in the same order as AnalogRetentive, taken from each parameter's Value.
        /// </summary>
        public List<string> AnalogRetentiveValue = new List<string>();
        public List<string> AnalogRetentiveVolatileValue = new List<string>();
        /// <summary>
        /// Bit-typed counterpart of AnalogOutputs, filled in the same order. Positions are
        /// addresses under type code 3.
        /// </summary>
        public List<string> DiscreteOutputs = new List<string>();
        /// <summary>
        /// Bit-typed counterpart of AnalogRemote, built the same way and also kept free of
        /// duplicates. Positions are addresses under type code 7.
        /// </summary>
        public List<string> DiscreteRemote = new List<string>();
        /// <summary>
        /// Per-node start offsets into DiscreteRemote, recorded at the same moments as
        /// AnalogRemoteStart.
        /// </summary>
        public List<int> DiscreteRemoteStart = new List<int>();
        /// <summary>
        /// Non-volatile bit parameters 'B{block}.P{n}', paired with DiscreteRetentiveValue.
        /// Positions are addresses under type code 4.
        /// </summary>
        public List<string> DiscreteRetentive = new List<string>();
        /// <summary>
        /// Volatile bit parameters 'B{block}.VP{n}', paired with DiscreteRetentiveVolatileValue.
        /// Positions are addresses under type code 6.
        /// </summary>
        public List<string> DiscreteRetentiveVolatile = new List<string>();
        public List<string> DiscreteRetentiveValue = new List<string>();
        public List<string> DiscreteRetentiveVolatileValue = new List<string>();
        /// <summary>
        /// One function-number byte per block slot, counting up from slot 0. A slot with no block
        /// holds 0.
        /// </summary>
        public List<byte> blockwareFunctionSequence = new List<byte>();
        /// <summary>
        /// Packed addresses, two bytes each and low byte first, for this node's values that appear
        /// in AnalogRemote, kept in AnalogRemote order. AnalogbroadcastlistPrintOut holds the same
        /// entries as readable 'type,position' text.
        /// </summary>
        public List<byte> Analogbroadcastlist = new List<byte>();
        public List<string> AnalogbroadcastlistPrintOut = new List<string>();
        /// <summary>
        /// Same structure as the analog broadcast list, but driven by DiscreteRemote.
        /// </summary>
        public List<byte> Discretebroadcastlist = new List<byte>();
        public List<string> DiscretebroadcastlistPrintOut = new List<string>();
        /// <summary>
        /// Node manager read from the application instance when the object is created; field
        /// initializers run before the constructor body. The report takes the Modbus register and
        /// coil tables from it.
        /// </summary>
        private FSCNodeManager nmtoUse = App.Instance.FSCNodeManager;

        /// <summary>
        /// Writes two reports from the lists the constructor filled, and recomputes nothing. In the
        /// full report each section is a header with its limit, followed by a bracketed run of
        /// 'index: item' lines. The short report keeps the same headers but replaces each run with
        /// '[Currently Using count]'. The remote lists and the remote start offsets appear only in
        /// the full report.
        /// </summary>
        public void textoutputBlockwareDefs()
        {
            //file path for textbuffer files
            string myDocumentpath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Both files go into a fixed subfolder of the roaming application-data directory. The
            // folder and file paths are joined with backslash separators.
            string myCompanyDocumentpath = String.Format("{0}\\{1}", myDocumentpath, "Northwind Controls");
            //path to textbuffer path
            string textBuffer = myCompanyDocumentpath + "\\datamap.txt";
            // The short report sits in the same folder as the full one.
            string textBufferShort = myCompanyDocumentpath + "\\datamapshort.txt";

            //if dir doesnt exist, create it
            if (!Directory.Exists(myCompanyDocumentpath))
            {
                // Created before any write so that WriteToTextFile finds the folder.
                // Directory.CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(myCompanyDocumentpath);
            }

            // Both builders receive the same headers in the same order. Only the full one gets the
            // item listings and the remote sections.
            List<string> textoutputBlockservelist = new List<string>();
            List<string> textoutputBlockservelistShort = new List<string>();
            // Starting these strings at null does no harm: in C#, concatenating null with a string
            // yields just the string, so each later += holds only the joined text.
            string textblockserve = null;
            string textblockserveShort = null;
            textoutputBlockservelist.Add("Node : " + Node.NodeNumber.ToString());
            textoutputBlockservelistShort.Add("Node : " + Node.NodeNumber.ToString());

            textoutputBlockservelist.Add("Blocks | Max : " + BelviLia.GlobalVariables.MAX_NUM_BLOCKS.ToString());  
            textoutputBlockservelistShort.Add("Blocks | Max : " + BelviLia.GlobalVariables.MAX_NUM_BLOCKS.ToString());
            string textblockservedispname = null;
            // Counts every slot, including empty ones, so the printed index is the block slot
            // number rather than a position among the names that are listed.
            int conto = 0;
            List<string> tempserveArray = new List<string>();
            foreach (var serveitem in ordereredFunctionNames)
            {
                // Empty names mark unused slots and are left out of both the listing and the
                // count. For example, the names '', 'A', '', 'B' print as '1: A' and '3: B', and
                // the short report shows 2.
                if(serveitem != "")
                {
                tempserveArray.Add(conto.ToString() + ": " + serveitem);

                }            
                conto++;
            }
            // Lines are joined with a bare newline, so the opening bracket sits on the first
            // item's line and the closing bracket on the last. An empty list prints as '[]'.
            textblockservedispname += String.Join("\n", tempserveArray.ToArray());
            textoutputBlockservelist.Add("[" + textblockservedispname + "]");

            // The count is the number of named slots, not MAX_NUM_BLOCKS.
            textoutputBlockservelistShort.Add("[Currently Using " + tempserveArray.Count.ToString() +"]");

            textoutputBlockservelist.Add("Analog Outputs | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_OUTPUTS.ToString());
            textoutputBlockservelistShort.Add("Analog Outputs | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_OUTPUTS.ToString());
            string textanalogOutputs = null;
            int conta = 0;
            List<string> tempaoArray = new List<string>();
            foreach (var aoitem in AnalogOutputs)
            {
                // Here the printed index is the list position, which is the same number the packed
                // tables use as the address for this list.
                tempaoArray.Add(conta.ToString() + ":  " + aoitem);
                conta++;
            }
            textanalogOutputs += String.Join("\n", tempaoArray.ToArray());
            textoutputBlockservelist.Add("[" + textanalogOutputs + "]");

            textoutputBlockservelistShort.Add("[Currently Using " + tempaoArray.Count.ToString() + "]");


            textoutputBlockservelist.Add("Analog Retentive | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_RETENTIVE.ToString());
            textoutputBlockservelistShort.Add("Analog Retentive | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_RETENTIVE.ToString());

            string textanalogRetentive = null;
            int contar = 0;
            List<string> temarArray = new List<string>();
            foreach (var aritem in AnalogRetentive)
            {
                // The index printed here is the position used as the address under type code 2.
                temarArray.Add(contar.ToString() + ":  " + aritem);
                contar++;
            }
            textanalogRetentive += String.Join("\n", temarArray.ToArray());
            textoutputBlockservelist.Add("[" + textanalogRetentive + "]");

            textoutputBlockservelistShort.Add("[Currently Using " + temarArray.Count.ToString() + "]");


            textoutputBlockservelist.Add("Analog Retentive Volatile | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_RETENTIVE_VOLATILE.ToString());
            textoutputBlockservelistShort.Add("Analog Retentive Volatile | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_RETENTIVE_VOLATILE.ToString());

            string textanalogRetentiveVolatile = null;
            int contarv = 0;
            List<string> temarvArray = new List<string>();
            foreach (var aritem in AnalogRetentiveVolatile)
            {
                // The index printed here is the position used under type code 5.
                temarvArray.Add(contarv.ToString() + ":  " + aritem);
                contarv++;
            }
            textanalogRetentiveVolatile += String.Join("\n", temarvArray.ToArray());
            textoutputBlockservelist.Add("[" + textanalogRetentiveVolatile + "]");

            textoutputBlockservelistShort.Add("[Currently Using " + temarvArray.Count.ToString() + "]");



            textoutputBlockservelist.Add("Discrete Outputs | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_OUTPUTS.ToString());
            textoutputBlockservelistShort.Add("Discrete Outputs | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_OUTPUTS.ToString());
            string textdiscreteOutputs = null;
            int contdo = 0;
            List<string> tempdoArray = new List<string>();
            foreach (var doitem in DiscreteOutputs)
            {
                // The index printed here is the position used under type code 3.
                tempdoArray.Add(contdo.ToString() + ":  " + doitem);
                contdo++;
            }
            textdiscreteOutputs += String.Join("\n", tempdoArray.ToArray());
            textoutputBlockservelist.Add("[" + textdiscreteOutputs + "]");

            textoutputBlockservelistShort.Add("[Currently Using " + tempdoArray.Count.ToString() + "]");


            textoutputBlockservelist.Add("Discrete Retentive | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_RETENTIVE.ToString());
            textoutputBlockservelistShort.Add("Discrete Retentive | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_RETENTIVE.ToString());
            string textdiscreteRetentive = null;
            int contdr = 0;
            List<string> temdrArray = new List<string>();
            foreach (var drItem in DiscreteRetentive)
            {
                temdrArray.Add(contdr.ToString() + ":  " + drItem);
                contdr++;
            }
            textdiscreteRetentive += String.Join("\n", temdrArray.ToArray());
            textoutputBlockservelist.Add("[" + textdiscreteRetentive + "]");

            textoutputBlockservelistShort.Add("[Currently Using " + temdrArray.Count.ToString() + "]");


            textoutputBlockservelist.Add("Discrete Retentive Volatile | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_RETENTIVE_VOLATILE.ToString());
            textoutputBlockservelistShort.Add("Discrete Retentive Volatile | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_RETENTIVE_VOLATILE.ToString());
            string textdiscreteRetentiveVolatile = null;
            int contdrv = 0;
            List<string> temdrvArray = new List<string>();
            foreach (var drItem in DiscreteRetentiveVolatile)
            {
                temdrvArray.Add(contdrv.ToString() + ":  " + drItem);
                contdrv++;
            }
            textdiscreteRetentiveVolatile += String.Join("\n", temdrvArray.ToArray());
            textoutputBlockservelist.Add("[" + textdiscreteRetentiveVolatile + "]");

            textoutputBlockservelistShort.Add("[Currently Using " + temdrvArray.Count.ToString() + "]");


            // The two remote lists are printed only in the full report. The short report counts
            // them later, under the system NodeNet limits.
            textoutputBlockservelist.Add("Discrete Remote | Local (not sent to FSC)");
            string textdiscreteRemote = null;
            int contdrem = 0;
            List<string> temdremArray = new List<string>();
            foreach (var dremItem in DiscreteRemote)
            {
                // The index is the position used as the address under type code 7 when inputs are
                // resolved.
                temdremArray.Add(contdrem.ToString() + ":  " + dremItem);
                contdrem++;
            }
            textdiscreteRemote += String.Join("\n", temdremArray.ToArray());
            textoutputBlockservelist.Add("[" + textdiscreteRemote + "]");


            textoutputBlockservelist.Add("Analog Remote | Local (not sent to FSC)");
            string textanalogRemote = null;
            int contarem = 0;
            List<string> temaremArray = new List<string>();
            foreach (var aremItem in AnalogRemote)
            {
                // The index is the position used under type code 8.
                temaremArray.Add(contarem.ToString() + ":  " + aremItem);
                contarem++;
            }
            textanalogRemote += String.Join("\n", temaremArray.ToArray());
            textoutputBlockservelist.Add("[" + textanalogRemote + "]");  


            // The NodeNet sections print the readable 'type,position' form rather than the packed
            // bytes. That gives one line per broadcast entry, which is half as many lines as there
            // are bytes in the byte list.
            textoutputBlockservelist.Add("Analog NodeNet List | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE.ToString());
            textoutputBlockservelistShort.Add("Analog NodeNet List | Max : " + BelviLia.GlobalVariables.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE.ToString());
            string textAnalogNODENETList = null;
            int contan = 0;
            List<string> temaArray = new List<string>();
            foreach (var Aitem in AnalogbroadcastlistPrintOut)
            {
                temaArray.Add(contan.ToString() + ":  " + Aitem);
                contan++;
            }
            textAnalogNODENETList += String.Join("\n", temaArray.ToArray());
            textoutputBlockservelist.Add("[" + textAnalogNODENETList + "]");

            textoutputBlockservelistShort.Add("[Currently Using " + temaArray.Count.ToString() + "]");


            textoutputBlockservelist.Add("Discrete NodeNet List | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE.ToString());
            textoutputBlockservelistShort.Add("Discrete NodeNet List | Max : " + BelviLia.GlobalVariables.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE.ToString());
            string textDiscreteNODENETList = null;
            int contdi = 0;
            List<string> tedArray = new List<string>();
            foreach (var Ditem in DiscretebroadcastlistPrintOut)
            {
                tedArray.Add(contdi.ToString() + ":  " + Ditem);
                contdi++;
            }
            textDiscreteNODENETList += String.Join("\n", tedArray.ToArray());
            textoutputBlockservelist.Add("[" + textDiscreteNODENETList + "]");

            textoutputBlockservelistShort.Add("[Currently Using " + tedArray.Count.ToString() + "]");


            // Each line is 'node number: start offset'. The header text is fixed, while the list
            // itself has one row per node number up to MAX_NUM_NODES - 1.
            textoutputBlockservelist.Add("Discrete Remote Start | 10 Nodes");
            string textdiscreteRemoteStart = null;
            int contds = 0;
            List<string> temdsArray = new List<string>();
            foreach (var dremItem in DiscreteRemoteStart)
            {
                temdsArray.Add(contds.ToString() + ":  " + dremItem.ToString());
                contds++;
            }
            textdiscreteRemoteStart += String.Join("\n", temdsArray.ToArray());
            textoutputBlockservelist.Add("[" + textdiscreteRemoteStart + "]");


            textoutputBlockservelist.Add("Analog Remote Start | 10 Nodes");
            string textanalogRemoteStart = null;
            int contas = 0;
            List<string> temasArray = new List<string>();
            foreach (var aremItem in AnalogRemoteStart)
            {
                temasArray.Add(contas.ToString() + ":  " + aremItem.ToString());
                contas++;
            }
            textanalogRemoteStart += String.Join("\n", temasArray.ToArray());
            textoutputBlockservelist.Add("[" + textanalogRemoteStart + "]");  

           // The count printed under this header is the number of rows, one per packed byte pair.
           textoutputBlockservelist.Add("InputConnections | Max : " + BelviLia.GlobalVariables.MAX_BLOCK_INPUTS.ToString());
           textoutputBlockservelistShort.Add("InputConnections | Max : " + BelviLia.GlobalVariables.MAX_BLOCK_INPUTS.ToString());



            string textinputconnectionsout = null;
            int counter = 0;
            List<string> arrayinputconnections = new List<string>();         
            // One counter indexes three lists. InputConnAddressPrintOut and InputConnBlocknumb
            // must therefore hold at least as many entries as InputConnectionsPrintOut, or the
            // indexer throws. The first two are appended together and always match in length.
            // InputConnBlocknumb has one entry per block input and is lined up with the others
            // only by position.
            foreach (var inputitem in InputConnectionsPrintOut)
            {
                // A null source prints as empty text because concatenation treats null as empty.
                // That gives rows such as '0:  [Self,0], , [B.1, I.1]'.
                arrayinputconnections.Add(counter.ToString() + ":  [" + InputConnAddressPrintOut[counter] + "], " + InputConnectionsPrintOut[counter] + ", " + InputConnBlocknumb[counter]);
                counter++;
            }
            textinputconnectionsout += String.Join("\n", arrayinputconnections.ToArray());
            textoutputBlockservelist.Add("[" + textinputconnectionsout + "]");

            textoutputBlockservelistShort.Add("[Currently Using " + arrayinputconnections.Count.ToString() + "]");





            // Both storage rows use the totals captured in the constructor, not anything derived
            // from the lists.
            textoutputBlockservelist.Add("Block Storage | Max : " + BelviLia.GlobalVariables.MAX_BLOCK_STORAGE.ToString());
            textoutputBlockservelist.Add("[Currently Using " + usedBlockStorage.ToString() + "]");
            textoutputBlockservelistShort.Add("Block Storage | Max : " + BelviLia.GlobalVariables.MAX_BLOCK_STORAGE.ToString());
            textoutputBlockservelistShort.Add("[Currently Using " + usedBlockStorage.ToString() + "]");


            textoutputBlockservelist.Add("Block Retentive Storage | Max : " + BelviLia.GlobalVariables.MAX_BLOCK_RETENTIVE_STORAGE.ToString());
            textoutputBlockservelist.Add("[Currently Using " + usedRetentiveStorage.ToString() + "]");
            textoutputBlockservelistShort.Add("Block Retentive Storage | Max : " + BelviLia.GlobalVariables.MAX_BLOCK_RETENTIVE_STORAGE.ToString());
            textoutputBlockservelistShort.Add("[Currently Using " + usedRetentiveStorage.ToString() + "]");

            textoutputBlockservelist.Add("Modbus Registers | Max : " + BelviLia.GlobalVariables.MAX_MODBUS_REGISTERS.ToString());
            textoutputBlockservelistShort.Add("Modbus Registers | Max : " + BelviLia.GlobalVariables.MAX_MODBUS_REGISTERS.ToString());
            // The register dictionary comes from the node manager rather than from Node, so the
            // count is the same whichever node is summarized.
            Dictionary<uint, string[]> FSCmodbusRegisters = nmtoUse.MDBList.FSCmodbusRegisters;
            textoutputBlockservelist.Add("[Currently Using " + FSCmodbusRegisters.Count.ToString() + "]");
            textoutputBlockservelistShort.Add("[Currently Using " + FSCmodbusRegisters.Count.ToString() + "]");

            textoutputBlockservelist.Add("Modbus Coils | Max : " + BelviLia.GlobalVariables.MAX_MODBUS_COILS.ToString());
            textoutputBlockservelistShort.Add("Modbus Coils | Max : " + BelviLia.GlobalVariables.MAX_MODBUS_COILS.ToString());
            Dictionary<uint, string[]> FSCmodbusCoils = nmtoUse.MDBList.FSCmodbusCoils;
            textoutputBlockservelist.Add("[Currently Using " + FSCmodbusCoils.Count.ToString() + "]");
            textoutputBlockservelistShort.Add("[Currently Using " + FSCmodbusCoils.Count.ToString() + "]");

            // These system-wide rows reuse the Modbus register and coil maxima as their limits.
            // The counts are the lengths of the remote lists, which hold entries from every node
            // in allNodes, not just this one.
            textoutputBlockservelist.Add("Total System Analog NodeNet Limit | Max : " + BelviLia.GlobalVariables.MAX_MODBUS_REGISTERS.ToString());
            textoutputBlockservelistShort.Add("Total System Analog NodeNet Limit | Max : " + BelviLia.GlobalVariables.MAX_MODBUS_REGISTERS.ToString());
            textoutputBlockservelist.Add("[Currently Using " + AnalogRemote.Count.ToString() + "]");
            textoutputBlockservelistShort.Add("[Currently Using " + AnalogRemote.Count.ToString() + "]");

            textoutputBlockservelist.Add("Total System Discrete NodeNet Limit | Max : " + BelviLia.GlobalVariables.MAX_MODBUS_COILS.ToString());
            textoutputBlockservelistShort.Add("Total System Discrete NodeNet Limit | Max : " + BelviLia.GlobalVariables.MAX_MODBUS_COILS.ToString());
            textoutputBlockservelist.Add("[Currently Using " + DiscreteRemote.Count.ToString() + "]");
            textoutputBlockservelistShort.Add("[Currently Using " + DiscreteRemote.Count.ToString() + "]");

            // Each report is joined with bare newlines before it is written.
            textblockserve += String.Join("\n", textoutputBlockservelist.ToArray());
            textblockserveShort += String.Join("\n", textoutputBlockservelistShort.ToArray());
            // The short report is written first. If that call throws, the full report is not
            // written.
            FileIO.WriteToTextFile(textBufferShort, textblockserveShort);
            FileIO.WriteToTextFile(textBuffer, textblockserve);

        }

        //last block creates this node
        public BlockwareDefinitions(Dictionary<int, FSCNode> allNodes, FSCNode thisNode, FSCItemSet set)
        {            
            // The steps below run in a fixed order because later steps search lists that earlier
            // steps build. Changing the order changes which entries exist when positions are
            // looked up.
            Node = thisNode;
            // The totals are read once here and printed unchanged by the report.
            usedBlockStorage = thisNode.GetBlockStorageTotal();
            usedRetentiveStorage = thisNode.GetBlockRetentiveStorageTotal();
            // Adds one byte and one name per block slot. No later step in the constructor reads
            // these two lists.
            generateblockwareFunctionSequence(thisNode);
            // Must run before input connections and broadcast lists are resolved, because both
            // look up 'B.P' and 'B.VP' names in the retentive lists filled here. It covers
            // thisNode only.
            generateRetentive(thisNode, set);
            //this does the remote values for all blocks that are included in the allNodes nodes, not just this node, but all visible and 
            //downloadable nodes
            for (int i = 0; i < GlobalVariables.MAX_NUM_NODES; i++)
            {
                // Recorded before the node's own entries are added, so it marks where that node's
                // entries begin. A missing node number still gets an entry, and that entry equals
                // the next node's start.
                AnalogRemoteStart.Add(AnalogRemote.Count);
                DiscreteRemoteStart.Add(DiscreteRemote.Count);

                // Only node numbers present in allNodes contribute. Keys at or above MAX_NUM_NODES
                // are never visited.
                if (allNodes.ContainsKey(i))
                {
                   // With genRemote true, this appends the node's shared tag values to
                   // AnalogRemote and DiscreteRemote. Each call also replaces AnalogOutputs and
                   // DiscreteOutputs with that node's outputs.
                   generateOutputs(allNodes[i], true, set); 
                }
                
            }
            //generates just for current node
            generateOutputs(thisNode,false, set);
            // Runs only after this node's outputs have been rebuilt and after every node's remote
            // entries exist, because it turns each input source string into a position in those
            // lists.
            generateInputConnections(thisNode, set);
            // Also needs the finished remote lists: it walks them and keeps only the entries that
            // belong to thisNode.
            generateBroadcastList(thisNode);
            //genereate global id
            if (GlobalVariables.bypassGlobalID)
            {
                // When the bypass flag is set, the previous global ID is carried over unchanged
                // and the remote lists play no part in it.
                GlobalVariables.newglobalID = GlobalVariables.oldglobalID;
            }
            else
            {
                // Otherwise genGlobalID receives both remote lists in their final state, after
                // every node has been processed.
                GlobalVariables.genGlobalID(DiscreteRemote, AnalogRemote);
            }
            
        }
        #region broadcast list generate
        /// <summary>
        /// For each entry of the system-wide remote lists that belongs to blNode, finds which local
        /// list holds the value and appends that list's packed address. An entry
        /// 'N{node}.B{block}.It{index}' is split on '.', and its index is read three ways. Below
        /// the block's input count, it names a persistent input ('B.P{parameter}') or a volatile
        /// input ('B.VP{volatile number}'). At or above the input count, it names output index -
        /// inputCount + 1. A name found in no list adds nothing, and an input that is neither
        /// persistent nor volatile matches no pass at all.
        /// </summary>
        public void generateBroadcastList(FSCNode blNode)
        {
            // Array snapshots of the lists. AnalogRemote and DiscreteRemote drive the two loops,
            // and the other arrays give the positions that become addresses.
            string[] locArar = AnalogRemote.ToArray();
            string[] locDrar = DiscreteRemote.ToArray();
            string[] locAoar = AnalogOutputs.ToArray();
            string[] locAtr = AnalogRetentive.ToArray();
            string[] locDor = DiscreteOutputs.ToArray();
            string[] locDtr = DiscreteRetentive.ToArray();

            //new array
            string[] locAtrv = AnalogRetentiveVolatile.ToArray();
            string[] locDtrv = DiscreteRetentiveVolatile.ToArray();

            //analog calc
            for (int itemcounter = 0; itemcounter < locArar.Length; itemcounter++)
            {
              //NodeNode number . separator
              char delimiter = '.';
              // An entry such as 'N3.B12.It4' splits into 'N3', 'B12' and 'It4'. An entry with
              // fewer than three parts would throw on the index reads below.
              string[] rxtitembreak = locArar[itemcounter].Split(delimiter);
              //NodeNode number
              string broadnodecalc = rxtitembreak[0].Substring(1, rxtitembreak[0].Length - 1);
                
                

                // The node part has its leading 'N' dropped ('N3' becomes '3'), and entries for
                // other nodes are skipped. Convert.ToInt16 throws if the remaining text is not a
                // number.
                if (blNode.NodeNumber == Convert.ToInt16(broadnodecalc))
                {
                    // 'B12' gives block 12, and the block is found in blNode so that the It index
                    // can be compared with its input count. 'It4' gives index 4.
                    string broadblockcalc = rxtitembreak[1].Replace("B", "");
                    VisualBlock visualblockcalc = blNode.BlockNumberList.FindBlockNumber(Convert.ToInt16(broadblockcalc));
                    string broadinputConnection = rxtitembreak[2].Replace("It", "");
                    int broadindexconnection = Convert.ToInt16(broadinputConnection);

                    //Parameter number

                    if (broadindexconnection < visualblockcalc.Inputs.Count)
                    {

                        // First pass: an index that names a persistent input becomes the parameter
                        // name. For example, It1 on an input with parameterNumber 2 gives
                        // 'B12.P2'. generateRetentive records volatile parameters only under their
                        // VP name, so for a volatile persistent input this pass finds nothing.
                        int broadparnum = visualblockcalc.Inputs[broadindexconnection].parameterNumber;
                        if (visualblockcalc.Inputs[broadindexconnection].Persistent)
                        {
                            broadinputConnection = "P" + broadparnum.ToString();
                            string broadstringcalc = (rxtitembreak[1] + "." + broadinputConnection);
                            byte broadvaltype = 0; ushort broadareaddress = 0;
                            // Lists are tried in a fixed order, and the first list containing the
                            // name wins. The type codes are 1 for analog output, 3 for discrete
                            // output, 2 for analog retentive, 4 for discrete retentive, 5 for
                            // analog volatile and 6 for discrete volatile.
                            if (AnalogOutputs.Contains(broadstringcalc))
                            {
                                //run through array, to calculate address
                                broadvaltype = 0x01;
                                // The scan has no break, so if the name occurs more than once, the
                                // last position is the one used.
                                for (ushort i = 0; i < locAoar.Length; i++)
                                {
                                    if (locAoar[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }


                            }
                            else if (DiscreteOutputs.Contains(broadstringcalc))
                            {
                                //data type is single bit
                                broadvaltype = 0x03;
                                //determine array location
                                for (ushort i = 0; i < locDor.Length; i++)
                                {
                                    if (locDor[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locAtr.Contains(broadstringcalc))
                            {
                                //Analog Retentive
                                broadvaltype = 0x02;
                                //determine array location
                                for (ushort i = 0; i < locAtr.Length; i++)
                                {
                                    if (locAtr[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locDtr.Contains(broadstringcalc))
                            {
                                //Discrete Retentive
                                broadvaltype = 0x04;
                                //determine array location
                                for (ushort i = 0; i < locDtr.Length; i++)
                                {
                                    if (locDtr[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locAtrv.Contains(broadstringcalc))
                            {
                                //Analog Retentive Volatile
                                broadvaltype = 0x05;
                                //determine array location
                                for (ushort i = 0; i < locAtrv.Length; i++)
                                {
                                    if (locAtrv[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locDtrv.Contains(broadstringcalc))
                            {
                                //Discrete Retentive Volatile
                                broadvaltype = 0x06;
                                //determine array location
                                for (ushort i = 0; i < locDtrv.Length; i++)
                                {
                                    if (locDtrv[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }


                            // A type of 0 means the name was found in none of the lists. The
                            // remote entry is then left out of the broadcast list entirely, with
                            // no placeholder bytes.
                            if (broadvaltype != 0)
                            {
                                //now we need to shift the address
                                //<<4 means move binary left 4 digits
                                ushort broadshiftedareaddress = (ushort)(broadareaddress << 4);
                                //define low and high byte
                                //value of broadvaltype is added to the indcies
                                broadshiftedareaddress += broadvaltype;
                                // The position occupies the upper twelve bits of the word and the
                                // type the lower four, so positions up to 4095 fit. Example:
                                // position 20 in AnalogOutputs gives (20 << 4) + 1 = 321 = 0x0141,
                                // stored as 0x41 and then 0x01.
                                Analogbroadcastlist.Add((byte)(broadshiftedareaddress & 0xFF));
                                Analogbroadcastlist.Add((byte)(broadshiftedareaddress >> 0x8));


                                // The readable form records the type code and the unshifted
                                // position, for example '1,20'.
                                AnalogbroadcastlistPrintOut.Add(broadvaltype.ToString() + "," + broadareaddress.ToString());

                            }

                        }

                    }

                }


                //if block node is equal to the node we are hovering over, then get the output we are connecting too
                if (blNode.NodeNumber == Convert.ToInt16(broadnodecalc))
                {
                    // Second pass over the same entry, for volatile inputs. For example, It1 with
                    // volatileNumber 3 becomes 'B12.VP3', which matches the names
                    // generateRetentive puts in the volatile lists. An input that is both
                    // persistent and volatile therefore gets its entry from this pass.
                    string broadblockcalc = rxtitembreak[1].Replace("B", "");
                    VisualBlock visualblockcalc = blNode.BlockNumberList.FindBlockNumber(Convert.ToInt16(broadblockcalc));
                    string broadinputConnection = rxtitembreak[2].Replace("It", "");
                    int broadindexconnection = Convert.ToInt16(broadinputConnection);

                    //Volatile number
                    if (broadindexconnection < visualblockcalc.Inputs.Count)
                    {

                        int broadvolatilenum = visualblockcalc.Inputs[broadindexconnection].volatileNumber;


                        if (visualblockcalc.Inputs[broadindexconnection].Volatile)
                        {
                            broadinputConnection = "VP" + broadvolatilenum.ToString();
                            string broadstringcalc = (rxtitembreak[1] + "." + broadinputConnection);
                            byte broadvaltype = 0; ushort broadareaddress = 0;
                            // Same lookup order and type codes as the first pass, so the first
                            // list that contains the name decides the type.
                            if (AnalogOutputs.Contains(broadstringcalc))
                            {
                                //run through array, to calculate address
                                broadvaltype = 0x01;
                                for (ushort i = 0; i < locAoar.Length; i++)
                                {
                                    if (locAoar[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }


                            }
                            else if (DiscreteOutputs.Contains(broadstringcalc))
                            {
                                //data type is single bit
                                broadvaltype = 0x03;
                                //determine array location
                                for (ushort i = 0; i < locDor.Length; i++)
                                {
                                    if (locDor[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locAtr.Contains(broadstringcalc))
                            {
                                //Analog Retentive
                                broadvaltype = 0x02;
                                //determine array location
                                for (ushort i = 0; i < locAtr.Length; i++)
                                {
                                    if (locAtr[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locDtr.Contains(broadstringcalc))
                            {
                                //Discrete Retentive
                                broadvaltype = 0x04;
                                //determine array location
                                for (ushort i = 0; i < locDtr.Length; i++)
                                {
                                    if (locDtr[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locAtrv.Contains(broadstringcalc))
                            {
                                //Analog Retentive Volatile
                                broadvaltype = 0x05;
                                //determine array location
                                for (ushort i = 0; i < locAtrv.Length; i++)
                                {
                                    if (locAtrv[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locDtrv.Contains(broadstringcalc))
                            {
                                //Discrete Retentive Volatile
                                broadvaltype = 0x06;
                                //determine array location
                                for (ushort i = 0; i < locDtrv.Length; i++)
                                {
                                    if (locDtrv[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }


                            if (broadvaltype != 0)
                            {
                                //now we need to shift the address
                                //<<4 means move binary left 4 digits
                                ushort broadshiftedareaddress = (ushort)(broadareaddress << 4);
                                //define low and high byte, add broadvaltype to the bits that are shifted to the left
                                broadshiftedareaddress += broadvaltype;
                                Analogbroadcastlist.Add((byte)(broadshiftedareaddress & 0xFF));
                                Analogbroadcastlist.Add((byte)(broadshiftedareaddress >> 0x8));


                                AnalogbroadcastlistPrintOut.Add(broadvaltype.ToString() + "," + broadareaddress.ToString());

                            }

                        }
                    }
                }

                //establish inputs (remote inputs are already established via the above remotes, so only local inputs need to be called here
                //only per node, to get the output #'s

                if (blNode.NodeNumber == Convert.ToInt16(broadnodecalc))
                {
                    // Third pass, for indexes past the inputs. These name outputs, in the form
                    // that generateOutputs writes for values a block sends to tags or to off-page
                    // connectors.
                    string broadinputConnection = rxtitembreak[2].Replace("It", "");
                    string broadblockcalc = rxtitembreak[1].Replace("B", "");
                    VisualBlock visualblockcalc = blNode.BlockNumberList.FindBlockNumber(Convert.ToInt16(broadblockcalc));

                    int broadindexconnection = Convert.ToInt16(broadinputConnection);
                    if (broadindexconnection >= visualblockcalc.Inputs.Count)
                    {

                        // Converts the index back to a one-based output number. With 3 inputs, It3
                        // gives O1 and It4 gives O2, reversing the outputNumber + Inputs.Count - 1
                        // used when the remote entry was made.
                        int brawindexconnection = broadindexconnection - visualblockcalc.Inputs.Count + 1;
                        broadinputConnection = "O" + brawindexconnection.ToString();


                        string broadstringcalc = (rxtitembreak[1] + "." + broadinputConnection);
                        byte broadvaltype = 0; ushort broadareaddress = 0;
                        // An output name is normally found in AnalogOutputs or DiscreteOutputs,
                        // which gives type 1 or type 3.
                        if (AnalogOutputs.Contains(broadstringcalc))
                        {
                            //run through array, to calculate address
                          broadvaltype = 0x01;
                            for (ushort i = 0; i < locAoar.Length; i++)
                            {
                                if (locAoar[i] == broadstringcalc)
                                {
                                    broadareaddress = i;
                                }
                            }


                        }
                        else if (DiscreteOutputs.Contains(broadstringcalc))
                        {
                            //data type is single bit
                            broadvaltype = 0x03;
                            //determine array location
                            for (ushort i = 0; i < locDor.Length; i++)
                            {
                                if (locDor[i] == broadstringcalc)
                                {
                                    broadareaddress = i;
                                }
                            }
                        }
                        else if (locAtr.Contains(broadstringcalc))
                        {
                            //Analog Retentive
                            broadvaltype = 0x02;
                            //determine array location
                            for (ushort i = 0; i < locAtr.Length; i++)
                            {
                                if (locAtr[i] == broadstringcalc)
                                {
                                    broadareaddress = i;
                                }
                            }
                        }
                        else if (locDtr.Contains(broadstringcalc))
                        {
                            //Discrete Retentive
                            broadvaltype = 0x04;
                            //determine array location
                            for (ushort i = 0; i < locDtr.Length; i++)
                            {
                                if (locDtr[i] == broadstringcalc)
                                {
                                    broadareaddress = i;
                                }
                            }
                        }
                        else if (locAtrv.Contains(broadstringcalc))
                        {
                            //Analog Retentive Volatile
                            broadvaltype = 0x05;
                            //determine array location
                            for (ushort i = 0; i < locAtrv.Length; i++)
                            {
                                if (locAtrv[i] == broadstringcalc)
                                {
                                    broadareaddress = i;
                                }
                            }
                        }
                        else if (locDtrv.Contains(broadstringcalc))
                        {
                            //Discrete Retentive Volatile
                            broadvaltype = 0x06;
                            //determine array location
                            for (ushort i = 0; i < locDtrv.Length; i++)
                            {
                                if (locDtrv[i] == broadstringcalc)
                                {
                                    broadareaddress = i;
                                }
                            }
                        }


                        if (broadvaltype != 0)
                        {
                            //now we need to shift the address
                            //<<4 means move binary left 4 digits
                            ushort broadshiftedareaddress = (ushort)(broadareaddress << 4);
                            //define low and high byte, add broadvaltype to the bits that are shifted to the left
                            broadshiftedareaddress += broadvaltype;
                            // The entry goes into the analog broadcast list whichever local list
                            // matched. The target list follows the remote list being walked, not
                            // the type code.
                            Analogbroadcastlist.Add((byte)(broadshiftedareaddress & 0xFF));
                            Analogbroadcastlist.Add((byte)(broadshiftedareaddress >> 0x8));


                            AnalogbroadcastlistPrintOut.Add(broadvaltype.ToString() + "," + broadareaddress.ToString());

                        }


                    }
                }




            }


            //discrete calc
            for (int itemcounter = 0; itemcounter < locDrar.Length; itemcounter++)
            {
                //NodeNode number . separator
                char delimiter = '.';
                // Discrete remote entries go through the same three passes and the same lookups,
                // but the results are added to Discretebroadcastlist.
                string[] rxtitembreak = locDrar[itemcounter].Split(delimiter);
                //NodeNode number
                string broadnodecalc = rxtitembreak[0].Substring(1, rxtitembreak[0].Length - 1);


                // Same node filter as the analog loop: entries for other nodes are skipped.
                if (blNode.NodeNumber == Convert.ToInt16(broadnodecalc))
                {
                    // Declared inside each pass, so a type or position found in one pass does not
                    // carry over into the next.
                    byte broadvaltype = 0; ushort broadareaddress = 0;

                    string broadblockcalc = rxtitembreak[1].Replace("B", "");
                    VisualBlock visualblockcalc = blNode.BlockNumberList.FindBlockNumber(Convert.ToInt16(broadblockcalc));
                    string broadinputConnection = rxtitembreak[2].Replace("It", "");
                    int broadindexconnection = Convert.ToInt16(broadinputConnection);

                    
                    if (broadindexconnection < visualblockcalc.Inputs.Count)
                    {
                        // Persistent pass, which builds 'B{block}.P{n}' from the input's parameter
                        // number.
                        if (visualblockcalc.Inputs[broadindexconnection].Persistent)
                        {
                            int broadparnum = visualblockcalc.Inputs[broadindexconnection].parameterNumber;


                            broadinputConnection = "P" + broadparnum.ToString();


                            string broadstringcalc = (rxtitembreak[1] + "." + broadinputConnection);


                            if (AnalogOutputs.Contains(broadstringcalc))
                            {
                                //run through array, to calculate address
                                broadvaltype = 0x01;
                                for (ushort i = 0; i < locAoar.Length; i++)
                                {
                                    if (locAoar[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }


                            }
                            else if (DiscreteOutputs.Contains(broadstringcalc))
                            {
                                //data type is single bit
                                broadvaltype = 0x03;
                                //determine array location
                                for (ushort i = 0; i < locDor.Length; i++)
                                {
                                    if (locDor[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locAtr.Contains(broadstringcalc))
                            {
                                //Analog Retentive
                                broadvaltype = 0x02;
                                //determine array location
                                for (ushort i = 0; i < locAtr.Length; i++)
                                {
                                    if (locAtr[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locDtr.Contains(broadstringcalc))
                            {
                                //Discrete Retentive
                                broadvaltype = 0x04;
                                //determine array location
                                for (ushort i = 0; i < locDtr.Length; i++)
                                {
                                    if (locDtr[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locAtrv.Contains(broadstringcalc))
                            {
                                //Analog Retentive Volatile
                                broadvaltype = 0x05;
                                //determine array location
                                for (ushort i = 0; i < locAtrv.Length; i++)
                                {
                                    if (locAtrv[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locDtrv.Contains(broadstringcalc))
                            {
                                //Discrete Retentive Volatile
                                broadvaltype = 0x06;
                                //determine array location
                                for (ushort i = 0; i < locDtrv.Length; i++)
                                {
                                    if (locDtrv[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }


                            if (broadvaltype != 0)
                            {
                                //now we need to shift the address
                                //<<4 means move binary left 4 digits
                                ushort broadshiftedareaddress = (ushort)(broadareaddress << 4);
                                //define low and high byte, add broadvaltype to the bits that are shifted to the left
                                broadshiftedareaddress += broadvaltype;
                                // Discrete entries are packed exactly like analog ones: (position
                                // << 4) + type, low byte first.
                                Discretebroadcastlist.Add((byte)(broadshiftedareaddress & 0xFF));
                                Discretebroadcastlist.Add((byte)(broadshiftedareaddress >> 0x8));


                                DiscretebroadcastlistPrintOut.Add(broadvaltype.ToString() + "," + broadareaddress.ToString());

                            }
                        }
                    }

                }
                //if block node is equal to the node we are hovering over, then get the output we are connecting too
                if (blNode.NodeNumber == Convert.ToInt16(broadnodecalc))
                {
                    byte broadvaltype = 0; ushort broadareaddress = 0;

                    string broadblockcalc = rxtitembreak[1].Replace("B", "");
                    VisualBlock visualblockcalc = blNode.BlockNumberList.FindBlockNumber(Convert.ToInt16(broadblockcalc));
                    string broadinputConnection = rxtitembreak[2].Replace("It", "");
                    int broadindexconnection = Convert.ToInt16(broadinputConnection);
                    if (broadindexconnection < visualblockcalc.Inputs.Count)
                    {

                        // Volatile pass, which builds 'B{block}.VP{n}' from the input's volatile
                        // number.
                        if (visualblockcalc.Inputs[broadindexconnection].Volatile)
                        {
                            int broadvolatilenum = visualblockcalc.Inputs[broadindexconnection].volatileNumber;


                            broadinputConnection = "VP" + broadvolatilenum.ToString();


                            string broadstringcalc = (rxtitembreak[1] + "." + broadinputConnection);



                            if (AnalogOutputs.Contains(broadstringcalc))
                            {
                                //run through array, to calculate address
                                broadvaltype = 0x01;
                                for (ushort i = 0; i < locAoar.Length; i++)
                                {
                                    if (locAoar[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }


                            }
                            else if (DiscreteOutputs.Contains(broadstringcalc))
                            {
                                //data type is single bit
                                broadvaltype = 0x03;
                                //determine array location
                                for (ushort i = 0; i < locDor.Length; i++)
                                {
                                    if (locDor[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locAtr.Contains(broadstringcalc))
                            {
                                //Analog Retentive
                                broadvaltype = 0x02;
                                //determine array location
                                for (ushort i = 0; i < locAtr.Length; i++)
                                {
                                    if (locAtr[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locDtr.Contains(broadstringcalc))
                            {
                                //Discrete Retentive
                                broadvaltype = 0x04;
                                //determine array location
                                for (ushort i = 0; i < locDtr.Length; i++)
                                {
                                    if (locDtr[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locAtrv.Contains(broadstringcalc))
                            {
                                //Analog Retentive Volatile
                                broadvaltype = 0x05;
                                //determine array location
                                for (ushort i = 0; i < locAtrv.Length; i++)
                                {
                                    if (locAtrv[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }
                            else if (locDtrv.Contains(broadstringcalc))
                            {
                                //Discrete Retentive Volatile
                                broadvaltype = 0x06;
                                //determine array location
                                for (ushort i = 0; i < locDtrv.Length; i++)
                                {
                                    if (locDtrv[i] == broadstringcalc)
                                    {
                                        broadareaddress = i;
                                    }
                                }
                            }


                            if (broadvaltype != 0)
                            {
                                //now we need to shift the address
                                //<<4 means move binary left 4 digits
                                ushort broadshiftedareaddress = (ushort)(broadareaddress << 4);
                                //define low and high byte, add broadvaltype to the bits that are shifted to the left
                                broadshiftedareaddress += broadvaltype;
                                Discretebroadcastlist.Add((byte)(broadshiftedareaddress & 0xFF));
                                Discretebroadcastlist.Add((byte)(broadshiftedareaddress >> 0x8));


                                DiscretebroadcastlistPrintOut.Add(broadvaltype.ToString() + "," + broadareaddress.ToString());

                            }


                        }
                    }
                }

                //establish inputs (remote inputs are already established via the above remotes, so only local inputs need to be called here
                //only per node, to get the output #'s

                if (blNode.NodeNumber == Convert.ToInt16(broadnodecalc))
                {
                    byte broadvaltype = 0; ushort broadareaddress = 0;
                    string broadinputConnection = rxtitembreak[2].Replace("It", "");
                    string broadblockcalc = rxtitembreak[1].Replace("B", "");
                    VisualBlock visualblockcalc = blNode.BlockNumberList.FindBlockNumber(Convert.ToInt16(broadblockcalc));
                    int broadindexconnection = Convert.ToInt16(broadinputConnection);
                    // Output pass, for It indexes at or above the block's input count.
                    if (broadindexconnection >= visualblockcalc.Inputs.Count)
                    {

                        // Same back-conversion as in the analog loop: the index minus the input
                        // count plus one.
                        int brawindexconnection = broadindexconnection - visualblockcalc.Inputs.Count + 1;
                        broadinputConnection = "O" + brawindexconnection.ToString();


                        string broadstringcalc = (rxtitembreak[1] + "." + broadinputConnection);
                        if (AnalogOutputs.Contains(broadstringcalc))
                        {
                            //run through array, to calculate address
                            broadvaltype = 0x01;
                            for (ushort i = 0; i < locAoar.Length; i++)
                            {
                                if (locAoar[i] == broadstringcalc)
                                {
                                    broadareaddress = i;
                                }
                            }


                        }
                        else if (DiscreteOutputs.Contains(broadstringcalc))
                        {
                            //data type is single bit
                            broadvaltype = 0x03;
                            //determine array location
                            for (ushort i = 0; i < locDor.Length; i++)
                            {
                                if (locDor[i] == broadstringcalc)
                                {
                                    broadareaddress = i;
                                }
                            }
                        }
                        else if (locAtr.Contains(broadstringcalc))
                        {
                            //Analog Retentive
                            broadvaltype = 0x02;
                            //determine array location
                            for (ushort i = 0; i < locAtr.Length; i++)
                            {
                                if (locAtr[i] == broadstringcalc)
                                {
                                    broadareaddress = i;
                                }
                            }
                        }
                        else if (locDtr.Contains(broadstringcalc))
                        {
                            //Discrete Retentive
                            broadvaltype = 0x04;
                            //determine array location
                            for (ushort i = 0; i < locDtr.Length; i++)
                            {
                                if (locDtr[i] == broadstringcalc)
                                {
                                    broadareaddress = i;
                                }
                            }
                        }
                        else if (locAtrv.Contains(broadstringcalc))
                        {
                            //Analog Retentive Volatile
                            broadvaltype = 0x05;
                            //determine array location
                            for (ushort i = 0; i < locAtrv.Length; i++)
                            {
                                if (locAtrv[i] == broadstringcalc)
                                {
                                    broadareaddress = i;
                                }
                            }
                        }
                        else if (locDtrv.Contains(broadstringcalc))
                        {
                            //Discrete Retentive Volatile
                            broadvaltype = 0x06;
                            //determine array location
                            for (ushort i = 0; i < locDtrv.Length; i++)
                            {
                                if (locDtrv[i] == broadstringcalc)
                                {
                                    broadareaddress = i;
                                }
                            }
                        }


                        if (broadvaltype != 0)
                        {
                            //now we need to shift the address
                            //<<4 means move binary left 4 digits
                            ushort broadshiftedareaddress = (ushort)(broadareaddress << 4);
                            //define low and high byte, add broadvaltype to the bits that are shifted to the left
                            broadshiftedareaddress += broadvaltype;
                            Discretebroadcastlist.Add((byte)(broadshiftedareaddress & 0xFF));
                            Discretebroadcastlist.Add((byte)(broadshiftedareaddress >> 0x8));


                            DiscretebroadcastlistPrintOut.Add(broadvaltype.ToString() + "," + broadareaddress.ToString());

                        }


                    }
                }


            }




        }
        #endregion

        #region blockwareFunctionSequence
        //by last created node
        public void generateblockwareFunctionSequence(FSCNode bNode)
        {
            //blockware function Sequence
            BlockNumberList blockwareFunctionTOuse = bNode.BlockNumberList;
            // One entry per block slot from 0 to MAX_NUM_BLOCKS - 1, so a position in the byte
            // list is normally the block slot. An empty slot gets function 0 and an empty name,
            // which keeps later slots in their places.
            for (int i = 0; i < GlobalVariables.MAX_NUM_BLOCKS; i++)
            {
                if (!blockwareFunctionTOuse.NumberedVisualBlockList.ContainsKey(i))
                {
                    blockwareFunctionSequence.Add(0);
                    ordereredFunctionNames.Add("");
                }
                else if (blockwareFunctionTOuse.NumberedVisualBlockList[i].blockNumber == i)
                {
                    // Only a block whose own blockNumber equals its key is recorded. A slot whose
                    // block reports another number adds to neither list, so the two lists stay the
                    // same length as each other, but every later slot lands one position lower.
                    // Convert.ToByte throws if the function number does not fit in a byte.
                    blockwareFunctionSequence.Add(Convert.ToByte(blockwareFunctionTOuse.NumberedVisualBlockList[i].FunctionNum));
                    ordereredFunctionNames.Add(blockwareFunctionTOuse.NumberedVisualBlockList[i].DisplayName);
                }

            }
        }
        #endregion

        #region Outputs
        /// <summary>
        /// Rebuilds AnalogOutputs and DiscreteOutputs from oNode's blocks, and, when genRemote is
        /// true, appends oNode's shared values to AnalogRemote and DiscreteRemote. For each block
        /// it orders the outputs by number. It then walks the block's connections (only for keys
        /// above 3) and collects two lists: connections that feed data tags, alarm tags or off-page
        /// connectors leading off the node, and connections where a data tag feeds this block. An
        /// output reached through an adjoiner is replaced by the traced source output. Typed
        /// outputs are then sorted into the two output lists.
        /// </summary>
        public void generateOutputs(FSCNode oNode, bool genRemote, FSCItemSet set)
        {
            /*INPUTS AND OUTPUTS*/
            AnalogOutputs = new List<string>();
            // The lists are replaced, not cleared: each call starts the output lists afresh. That
            // is why the constructor calls this once more for its own node after looping over all
            // nodes.
            DiscreteOutputs = new List<string>();

            BlockNumberList blockwareInputOutputTOuse = oNode.BlockNumberList;
            //tags and offpages fed by this node's blocks
            List<Connection> tagsADEND = new List<Connection>();
            //connections whose source is a data tag feeding the current block
            List<Connection> sourceTagsADEND = new List<Connection>();

            // Only keys 0 to Count - 1 are visited. Missing keys in that range are passed over by
            // ContainsKey, and a key equal to Count or higher is never reached.
            for (int i = 0; i < blockwareInputOutputTOuse.NumberedDesignerItemList.Count; i++)
            {
                if (blockwareInputOutputTOuse.NumberedDesignerItemList.ContainsKey(i))
                {
                    DesignerItem di = blockwareInputOutputTOuse.NumberedDesignerItemList[i];

                    // A null item under an existing key skips that block after a modal message.
                    // The dialog blocks the calling thread until it is dismissed.
                    if (di != null)
                    {
                        
                        VisualBlock blockwarecalcout = null;
                        // The content is either already a VisualBlock or is converted through the
                        // canvas view model. The cast of Parent to DesignerCanvas throws if the
                        // parent is of another type.
                        if(di.Content.GetType() == typeof(VisualBlock))
                        {
                            blockwarecalcout = (VisualBlock)di.Content;
                        }
                        else
                        {
                            blockwarecalcout = ((DesignerCanvas)di.Parent).canVMod.BlockVMtoVisualBlockConverter(di, set);
                        }

                        if (blockwarecalcout != null) {
                            if (blockwarecalcout.Outputs != null)
                            {


                                //sort outputs
                                Output[] outputCalcer = new Output[blockwarecalcout.Outputs.Count];
                                // Placing each output at outputNumber - 1 sorts the outputs by
                                // number. For example, outputs numbered 2 and 1 land as [O1, O2].
                                // Output numbers must lie between 1 and Outputs.Count or the
                                // assignment throws, and a repeated number leaves some slot null.
                                foreach (Output outputnormi in blockwarecalcout.Outputs)
                                {
                                    outputCalcer[outputnormi.outputNumber - 1] = outputnormi;
                                }


                                /* this section obtains a list of offpages or tags in the current sheet, to look forward to see if they are in the current
                                 * sheet*/
                                List<Connector> SheetPortsCol = new List<Connector>();
                                // Blocks under keys 0 to 3 collect no connectors. They contribute
                                // no tag entries, remote entries or output replacements, although
                                // their own outputs are still listed below.
                                if (i > 3)
                                {
                                    DesignerCanvas bCanvas = (DesignerCanvas)di.Parent;
                                    if (bCanvas != null)
                                    {
                                        bCanvas.GetConnectors(di, SheetPortsCol);

                                    }
                                }

                                foreach (Connector locportDO in SheetPortsCol)
                                {
                                    //if object = offpage or tag, find the connector on the other side and process it like a normal connection
                                    foreach (Connection locconnectDO in locportDO.conVMod.ConnectionsLt)
                                    {
                                        // For a connection with branches, the connections leaving
                                        // the first branch point are checked. Each one that ends
                                        // at an alarm tag, a data tag, or an off-page connector
                                        // leading off this node is queued in tagsADEND.
                                        if (locconnectDO.connVMod.branchConns.Count > 0)
                                        {
                                            Connector locportBR = locconnectDO.connVMod.branchConns[0];
                                            if (locportBR.conVMod.ConnectionsLt.Count > 0)
                                            {
                                                for (int c = 0; c < locportBR.conVMod.ConnectionsLt.Count; c++)
                                                {
                                                    Connection locconnectBR = locportBR.conVMod.ConnectionsLt[c];
                                                    if (locconnectBR.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                                                    {
                                                        tagsADEND.Add(locconnectBR);
                                                    }
                                                    if (locconnectBR.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                                                    {
                                                        tagsADEND.Add(locconnectBR);
                                                    }
                                                    if (locconnectBR.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                                                    {
                                                       //if its an offpage connector, then look through other offpages (this means the offpages) and see if any valid offpages exists
                                                       OffPageConnector offpagetosearchwith = locconnectBR.connVMod.SinkCt.conVMod.ParentDesignerItemDI.offscreenBlock;
                                                        // The flag starts false, is set true for each linked
                                                        // off-page on oNode, and is reset to false with an
                                                        // early exit at the first one on another node. The
                                                        // connection is queued when any linked page is on
                                                        // another node, and also when the linked list is
                                                        // empty, since the flag then stays false.
                                                        bool offpagetosearchwithexists = false;
                                                        if (offpagetosearchwith != null)
                                                        {
                                                            foreach (DesignerItem locitemindex in offpagetosearchwith.theseOffpages)
                                                            {
                                                                if (((DesignerCanvas)locitemindex.Parent).canVMod.Node != oNode.NodeNumber)
                                                                {
                                                                    offpagetosearchwithexists = false;
                                                                    break;
                                                                }
                                                                else
                                                                {
                                                                    offpagetosearchwithexists = true;
                                                                }

                                                              
                                                            }
                                                            if (!offpagetosearchwithexists)
                                                            {
                                                                
                                                                tagsADEND.Add(locconnectBR);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A missing off-page link shows a modal message, the
                                                            // connection is not queued, and processing carries
                                                            // on with the next connection.
                                                            MessageBox.Show("An offpage connector has no offpage data","", MessageBoxButton.OK);
                                                        }
                                                    }


                                                }
                                            }
                                        }

                                        //check to see if the source connections are adjoiners or tags
                                        if (locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                        {

                                            // When the sink is an adjoiner dot, its own connectors
                                            // are gathered, and every connection leaving them is
                                            // checked for tag and off-page sinks with the same
                                            // rules.
                                            List<Connector> SheetPortsColar = new List<Connector>();
                                            DesignerCanvas bCanvasar = (DesignerCanvas)di.Parent;
                                            if (bCanvasar != null)
                                            {
                                                bCanvasar.GetConnectors(locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI, SheetPortsColar);

                                            }

                                            foreach (Connector locportar in SheetPortsColar)
                                            {


                                                foreach (Connection locconnectar in locportar.conVMod.ConnectionsLt)
                                                {
                                                    if (locconnectar.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                                                    {
                                                        tagsADEND.Add(locconnectar);
                                                    }
                                                    if (locconnectar.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                                                    {
                                                        tagsADEND.Add(locconnectar);
                                                    }

                                                    //if its an offpage connector, then look through other offpages (this means the offpages) and see if any valid offpages exists
                                                    if (locconnectar.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                                                    {
                                                        OffPageConnector offpagetosearchwith = locconnectar.connVMod.SinkCt.conVMod.ParentDesignerItemDI.offscreenBlock;
                                                        bool offpagetosearchwithexists = false;
                                                        if (offpagetosearchwith != null)
                                                        {
                                                            foreach (DesignerItem locitemindex in offpagetosearchwith.theseOffpages)
                                                            {
                                                                if (((DesignerCanvas)locitemindex.Parent).canVMod.Node != oNode.NodeNumber)
                                                                {
                                                                    offpagetosearchwithexists = false;
                                                                    break;
                                                                }
                                                                else
                                                                {
                                                                    offpagetosearchwithexists = true;
                                                                }


                                                            }
                                                            if (!offpagetosearchwithexists)
                                                            {

                                                                tagsADEND.Add(locconnectar);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            MessageBox.Show("An offpage connector has no offpage data", "", MessageBoxButton.OK);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        //connection is connected to adjoinerdot
                                        if (locconnectDO.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                        {
                                            // When the source is an adjoiner dot, the connection
                                            // feeding that branch decides what this connection
                                            // carries.
                                            Connection locconnectND = locconnectDO.connVMod.SourceCt.conVMod.branchConnectionSource;
                                            if (locconnectND != null)
                                            {
                                                //source connection is a tag, the current block is the sink block, add to adend list
                                                if (locconnectND.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag" && locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI == di)
                                                {
                                                    // A data tag feeding this block through the adjoiner
                                                    // marks one of this block's inputs as fed from a
                                                    // tag. The remote pass below turns it into an
                                                    // 'It{input - 1}' entry.
                                                    sourceTagsADEND.Add(locconnectDO);
                                                }
                                                // The traced connection carries a block output and
                                                // this block is not the sink. The output slot at
                                                // this connection's own output number is overwritten
                                                // with the converted traced output, which requires
                                                // this connection's OutputBi to be set.
                                                if (locconnectND.connVMod.OutputBi != null && locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI != di)
                                                {
                                                    outputCalcer[locconnectDO.connVMod.OutputBi.outputNumber - 1] = ItemConverter._BlockItemToOutput(locconnectND.connVMod.OutputBi);

                                                    if (locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                                                    {
                                                        tagsADEND.Add(locconnectDO);
                                                    }
                                                    if (locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                                                    {
                                                        tagsADEND.Add(locconnectDO);
                                                    }

                                                    //if its an offpage connector, then look through other offpages (this means the offpages) and see if any valid offpages exists
                                                    if (locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                                                    {
                                                        OffPageConnector offpagetosearchwith = locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI.offscreenBlock;
                                                        bool offpagetosearchwithexists = false;
                                                        if (offpagetosearchwith != null)
                                                        {
                                                            foreach (DesignerItem locitemindex in offpagetosearchwith.theseOffpages)
                                                            {
                                                                if (((DesignerCanvas)locitemindex.Parent).canVMod.Node != oNode.NodeNumber)
                                                                {
                                                                    offpagetosearchwithexists = false;
                                                                    break;
                                                                }
                                                                else
                                                                {
                                                                    offpagetosearchwithexists = true;
                                                                }


                                                            }
                                                            if (!offpagetosearchwithexists)
                                                            {

                                                                tagsADEND.Add(locconnectDO);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            MessageBox.Show("An offpage connector has no offpage data", "", MessageBoxButton.OK);
                                                        }
                                                    }
                                                }
                                            }

                                        }


                                        //if the source is not a block, it is a dataflag, or onpage- offpage, or linetowire. have to consider the output of line to wire too
                                        //determine if source is block or flag
                                        if (locconnectDO.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                                        {
                                            //make sure its not an adjoiner, if it is, traceback
                                            Connection locconnectND = locconnectDO.connVMod.SourceCt.conVMod.branchConnectionSource;
                                            // When the source has no designer item, the chain is
                                            // traced with traceBackAdjoiner only if a branch
                                            // source exists, and is then checked like the adjoiner
                                            // case above. Otherwise the connection is ignored.
                                            if (locconnectND != null)
                                            {
                                                locconnectND = locconnectDO.connVMod.traceBackAdjoiner();
                                                if (locconnectND.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag" && locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI == di)
                                                {
                                                    sourceTagsADEND.Add(locconnectDO);
                                                }
                                                if (locconnectND.connVMod.OutputBi != null && locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI != di)
                                                {
                                                    outputCalcer[locconnectDO.connVMod.OutputBi.outputNumber - 1] = ItemConverter._BlockItemToOutput(locconnectND.connVMod.OutputBi);

                                                    if (locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                                                    {
                                                        tagsADEND.Add(locconnectDO);
                                                    }
                                                    if (locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                                                    {
                                                        tagsADEND.Add(locconnectDO);
                                                    }

                                                    //if its an offpage connector, then look through other offpages (this means the offpages) and see if any valid offpages exists
                                                    if (locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                                                    {
                                                        OffPageConnector offpagetosearchwith = locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI.offscreenBlock;
                                                        bool offpagetosearchwithexists = false;
                                                        if (offpagetosearchwith != null)
                                                        {
                                                            foreach (DesignerItem locitemindex in offpagetosearchwith.theseOffpages)
                                                            {
                                                                if (((DesignerCanvas)locitemindex.Parent).canVMod.Node != oNode.NodeNumber)
                                                                {
                                                                    offpagetosearchwithexists = false;
                                                                    break;
                                                                }
                                                                else
                                                                {
                                                                    offpagetosearchwithexists = true;
                                                                }


                                                            }
                                                            if (!offpagetosearchwithexists)
                                                            {

                                                                tagsADEND.Add(locconnectDO);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            MessageBox.Show("An offpage connector has no offpage data", "", MessageBoxButton.OK);
                                                        }
                                                    }
                                                }
                                            }

                                        }


                                        //presumed source is a block, this is the case for anything that doesnt actually determine its source, like an output or analog input
                                        else if (locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI != null)
                                        {
                                            //source connection is a dataflag or tag flag, the current block is the sink block
                                            if (locconnectDO.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag" && locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI == di)
                                            {
                                                // A data tag wired straight into this block is
                                                // queued for the remote input pass.
                                                sourceTagsADEND.Add(locconnectDO);
                                            }

                                            // For a block output leaving this block, the output
                                            // slot is refreshed from the connection's own
                                            // OutputBi, and any tag or off-page sink is queued.
                                            // For an adjoiner-dot source this branch runs as well
                                            // as the one above, so tagsADEND can hold the same
                                            // connection twice. Every remote add below checks
                                            // Contains first, so repeats do not create extra
                                            // entries.
                                            if (locconnectDO.connVMod.OutputBi != null && locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI != di)
                                            {
                                                outputCalcer[locconnectDO.connVMod.OutputBi.outputNumber - 1] = ItemConverter._BlockItemToOutput(locconnectDO.connVMod.OutputBi);
                                                if (locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag")
                                                {
                                                    tagsADEND.Add(locconnectDO);
                                                }
                                                if (locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag")
                                                {
                                                    tagsADEND.Add(locconnectDO);
                                                }

                                                //if its an offpage connector, then look through other offpages (this means the offpages) and see if any valid offpages exists
                                                if (locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                                                {
                                                    OffPageConnector offpagetosearchwith = locconnectDO.connVMod.SinkCt.conVMod.ParentDesignerItemDI.offscreenBlock;
                                                    bool offpagetosearchwithexists = false;
                                                    if (offpagetosearchwith != null)
                                                    {
                                                        foreach (DesignerItem locitemindex in offpagetosearchwith.theseOffpages)
                                                        {
                                                            if (((DesignerCanvas)locitemindex.Parent).canVMod.Node != oNode.NodeNumber)
                                                            {
                                                                offpagetosearchwithexists = false;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                offpagetosearchwithexists = true;
                                                            }


                                                        }
                                                        if (!offpagetosearchwithexists)
                                                        {

                                                            tagsADEND.Add(locconnectDO);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        MessageBox.Show("An offpage connector has no offpage data", "", MessageBoxButton.OK);
                                                    }
                                                }

                                            }

                                        }
                                    }

                                }

                                //sort the outputs into analog and discrete lists
                                for (int disort = 0; disort < outputCalcer.Length; disort++)
                                {
                                    // Slots left null by missing or repeated output numbers are
                                    // skipped.
                                    if (outputCalcer[disort] != null)
                                    {
                                        //analog outs
                                        if (outputCalcer[disort].valType == "register" || outputCalcer[disort].valType == "SINT16" || outputCalcer[disort].valType == "UINT16" ||
                                            outputCalcer[disort].valType == "SINT32" || outputCalcer[disort].valType == "UINT32")
                                        {
                                            // The five register-style types count as analog, and
                                            // 'Bit' or 'BIT' count as discrete. An output with any
                                            // other valType goes into neither list and so can
                                            // never be found when addresses are resolved. Names
                                            // take the form 'B7.O2'.
                                            AnalogOutputs.Add("B" + blockwarecalcout.blockNumber.ToString() + ".O" + outputCalcer[disort].outputNumber.ToString());

                                        }
                                        else if (outputCalcer[disort].valType == "Bit" || outputCalcer[disort].valType == "BIT")
                                        {
                                            DiscreteOutputs.Add("B" + blockwarecalcout.blockNumber.ToString() + ".O" + outputCalcer[disort].outputNumber.ToString());

                                        }
                                    }

                                }

                            }
                            else
                            {
                                // A block whose Outputs is null shows a message and contributes no
                                // outputs.
                                MessageBox.Show("Outputs missing for block", "", MessageBoxButton.OK);
                            }
                        
                        }
                        else
                        {
                            MessageBox.Show("DesignerItem for Block " + i.ToString()+" is missing block data", "", MessageBoxButton.OK);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Block array is missing data for block # " + i.ToString(),"", MessageBoxButton.OK);
                    }
                }
            }

            //now handle tags
            if (genRemote)
            {
                // Tag-fed inputs come first. Their connections are ordered by the tag's display
                // name, so their positions in the remote lists follow tag names rather than
                // drawing order. Tags without data are dropped by the Where, and because OrderBy
                // is stable, equal names keep their collection order.
                foreach (Connection item in sourceTagsADEND.Where(connection => connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.dt != null).OrderBy(connection => connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.dt.DisplayName).ToList())
                {
                    if (item != null)
                    {
                        DesignerItem di = item.connVMod.SinkCt.conVMod.ParentDesignerItemDI;
                        VisualBlock visblocktouseput = null;
                        if (di.Content.GetType() == typeof(VisualBlock))
                        {
                            visblocktouseput = (VisualBlock)di.Content;
                        }
                        else
                        {
                            visblocktouseput = ((DesignerCanvas)di.Parent).canVMod.BlockVMtoVisualBlockConverter(di, set);
                        }

                        // The input's DefaultTagType picks the list, and the entry uses the
                        // zero-based input index. For example, input 2 of block 7 on node 3 gives
                        // 'N3.B7.It1'.
                        if (item.connVMod.InputBi.DefaultTagType == "register" || item.connVMod.InputBi.DefaultTagType == "SINT16" || item.connVMod.InputBi.DefaultTagType == "UINT16" ||
                            item.connVMod.InputBi.DefaultTagType == "SINT32" || item.connVMod.InputBi.DefaultTagType == "UINT32")
                        {
                            //checks redundancy
                           if(!AnalogRemote.Contains(("N" + oNode.NodeNumber.ToString() + ".B" + visblocktouseput.blockNumber.ToString() + ".It" +
                                                   (item.connVMod.InputBi.inputNumber - 1).ToString())))
                           {
                                // The Contains check keeps one entry per input, even when several
                                // tags or repeated connections lead to it.
                                AnalogRemote.Add("N" + oNode.NodeNumber.ToString() + ".B" + visblocktouseput.blockNumber.ToString() + ".It" +
                                                       (item.connVMod.InputBi.inputNumber - 1).ToString());
                           }

                        }
                        else if (item.connVMod.InputBi.DefaultTagType == "BIT" || item.connVMod.InputBi.DefaultTagType == "Bit")
                        {
                            //checks redundancy
                            if(!DiscreteRemote.Contains(("N" + oNode.NodeNumber.ToString() + ".B" + visblocktouseput.blockNumber.ToString() + ".It" +
                                                  (item.connVMod.InputBi.inputNumber - 1).ToString())))
                            {
                                DiscreteRemote.Add("N" + oNode.NodeNumber.ToString() + ".B" + visblocktouseput.blockNumber.ToString() + ".It" +
                                                       (item.connVMod.InputBi.inputNumber - 1).ToString());
                            }
                        }

                    }
                }

                // Outgoing tags are also ordered by name. Each queued connection is reduced to its
                // sink's name plus a kind suffix (_AT, _DT or _OP), the names are sorted, and the
                // connections are collected again in that order.
                List<string> stringsToBeOrdered = new List<string>();
                foreach (var itema in tagsADEND)
                {
                    if (itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag" && itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at != null)
                    {
                        stringsToBeOrdered.Add(itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.DisplayName + "_AT");
                    }
                    if (itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag" && itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt != null)
                    {
                        stringsToBeOrdered.Add(itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.DisplayName + "_DT");
                    }
                    if (itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector" && itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.offscreenBlock != null)
                    {
                        stringsToBeOrdered.Add(itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.offscreenBlock.Name + "_OP");
                    }
                }

                // OrderBy on strings uses the current culture's comparer, so the order of the
                // names, and with it the positions in the remote lists, can depend on culture
                // settings.
                List<string> checkifsame = stringsToBeOrdered.OrderBy(connection => connection).ToList();

                List<Connection> tagsADENDordered = new List<Connection>();
                foreach (string itemstring in checkifsame)
                {
                    // The suffix tells which kind of sink to match. Every name carries a
                    // three-character suffix, so Substring never runs past the start of the
                    // string.
                    if (itemstring.Substring(itemstring.Length - 3, 3) == "_DT")
                    {
                        // Every queued connection whose sink has this name is added. A name shared
                        // by several sinks, or queued more than once, adds each match once per
                        // occurrence, and the Contains checks below absorb the repeats.
                        foreach (var itema in tagsADEND) {
                            if(itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "DataTagFlag" && 
                                itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt != null && 
                                itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.dt.DisplayName == itemstring.Substring(0, itemstring.Length - 3))
                            {
                                tagsADENDordered.Add(itema);
                            }
                        }
                    }
                    if (itemstring.Substring(itemstring.Length - 3, 3) == "_AT")
                    {
                        foreach (var itema in tagsADEND)
                        {
                            if (itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "AlarmTagFlag" &&
                                itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at != null &&
                                itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.at.DisplayName == itemstring.Substring(0, itemstring.Length - 3))
                            {
                                tagsADENDordered.Add(itema);
                            }
                        }
                    }

                    if (itemstring.Substring(itemstring.Length - 3, 3) == "_OP")
                    {
                        foreach (var itema in tagsADEND)
                        {
                            if (itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector" &&
                                itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.offscreenBlock != null &&
                                itema.connVMod.SinkCt.conVMod.ParentDesignerItemDI.offscreenBlock.Name == itemstring.Substring(0, itemstring.Length - 3))
                            {
                                tagsADENDordered.Add(itema);
                            }
                        }
                    }
                }


                foreach (Connection item in tagsADENDordered)
                {
                    if (item != null)
                    {
                        // A source that is missing or is an adjoiner dot is traced back to the
                        // connection leaving the real source block. That block and the traced
                        // output number then form the entry.
                        if (item.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || item.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                        {

                            Connection TraceConnective = item.connVMod.traceBackAdjoiner();
                            DesignerItem todef = TraceConnective.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                            VisualBlock visblocktouse = null;
                            if (todef.Content.GetType() == typeof(VisualBlock))
                            {
                                visblocktouse = (VisualBlock)todef.Content;
                            }
                            else
                            {
                                visblocktouse = ((DesignerCanvas)todef.Parent).canVMod.BlockVMtoVisualBlockConverter(todef, set);
                            }
                            // The output's index carries on after the inputs. For example, output
                            // 2 of a block with 4 inputs gives It5, and generateBroadcastList
                            // turns that back into O2 as 5 - 4 + 1.
                            if (TraceConnective.connVMod.OutputBi.DefaultTagType == "register" || TraceConnective.connVMod.OutputBi.DefaultTagType == "SINT16" || TraceConnective.connVMod.OutputBi.DefaultTagType == "UINT16" ||
                                        TraceConnective.connVMod.OutputBi.DefaultTagType == "SINT32" || TraceConnective.connVMod.OutputBi.DefaultTagType == "UINT32")
                            {
                                //checks redundancy
                                if (!AnalogRemote.Contains(("N" + oNode.NodeNumber.ToString() + ".B" + visblocktouse.blockNumber.ToString() + ".It" +
                                                       (TraceConnective.connVMod.OutputBi.outputNumber + visblocktouse.Inputs.Count - 1).ToString())))
                                {
                                    AnalogRemote.Add("N" + oNode.NodeNumber.ToString() + ".B" + visblocktouse.blockNumber.ToString() + ".It" +
                                                           (TraceConnective.connVMod.OutputBi.outputNumber + visblocktouse.Inputs.Count - 1).ToString());
                                }

                            }
                            else if (TraceConnective.connVMod.OutputBi.DefaultTagType == "BIT" || TraceConnective.connVMod.OutputBi.DefaultTagType == "Bit")
                            {
                                //checks redundancy
                                if (!DiscreteRemote.Contains(("N" + oNode.NodeNumber.ToString() + ".B" + visblocktouse.blockNumber.ToString() + ".It" +
                                                      (TraceConnective.connVMod.OutputBi.outputNumber + visblocktouse.Inputs.Count - 1).ToString())))
                                {
                                    DiscreteRemote.Add("N" + oNode.NodeNumber.ToString() + ".B" + visblocktouse.blockNumber.ToString() + ".It" +
                                                            (TraceConnective.connVMod.OutputBi.outputNumber + visblocktouse.Inputs.Count - 1).ToString());
                                }
                            }
                        }

                        else
                        {
                            // For a direct block source, the entry is built the same way from this
                            // connection's own OutputBi.
                            DesignerItem todef = item.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                            VisualBlock visblocktouse = null;
                            if (todef.Content.GetType() == typeof(VisualBlock))
                            {
                                visblocktouse = (VisualBlock)todef.Content;
                            }
                            else
                            {
                                visblocktouse = ((DesignerCanvas)todef.Parent).canVMod.BlockVMtoVisualBlockConverter(todef, set);
                            }
                            if (item.connVMod.OutputBi.DefaultTagType == "register" || item.connVMod.OutputBi.DefaultTagType == "SINT16" || item.connVMod.OutputBi.DefaultTagType == "UINT16" ||
                                        item.connVMod.OutputBi.DefaultTagType == "SINT32" || item.connVMod.OutputBi.DefaultTagType == "UINT32")
                            {
                                //checks redundancy
                                if (!AnalogRemote.Contains(("N" + oNode.NodeNumber.ToString() + ".B" + visblocktouse.blockNumber.ToString() + ".It" +
                                                       (item.connVMod.OutputBi.outputNumber + visblocktouse.Inputs.Count - 1).ToString())))
                                {
                                    AnalogRemote.Add("N" + oNode.NodeNumber.ToString() + ".B" + visblocktouse.blockNumber.ToString() + ".It" +
                                                           (item.connVMod.OutputBi.outputNumber + visblocktouse.Inputs.Count - 1).ToString());
                                }

                            }
                            else if (item.connVMod.OutputBi.DefaultTagType == "BIT" || item.connVMod.OutputBi.DefaultTagType == "Bit")
                            {
                                //checks redundancy
                                if (!DiscreteRemote.Contains(("N" + oNode.NodeNumber.ToString() + ".B" + visblocktouse.blockNumber.ToString() + ".It" +
                                                      (item.connVMod.OutputBi.outputNumber + visblocktouse.Inputs.Count - 1).ToString())))
                                {
                                    DiscreteRemote.Add("N" + oNode.NodeNumber.ToString() + ".B" + visblocktouse.blockNumber.ToString() + ".It" +
                                                            (item.connVMod.OutputBi.outputNumber + visblocktouse.Inputs.Count - 1).ToString());
                                }
                            }
                        }

                    }
                }
            }

        }

        #endregion
        #region retsandvolatiles
        //local block retentive and volatile constants
        public void generateRetentive(FSCNode rNode, FSCItemSet set)
        {
            // Lists thisNode's persistent parameters as retentive or volatile names, each with its
            // start value. A block's persistent inputs are placed by parameter number. For blocks
            // keyed above 3, a slot is replaced with the converted connection input when that
            // input is Retentive and its source is another item. The slots are then split by type
            // and by the Volatile flag.
            BlockNumberList blockwareInputOutputTOuse = rNode.BlockNumberList;
            // Same key walk as generateOutputs: keys 0 to Count - 1, with gaps skipped.
            for (int i = 0; i < blockwareInputOutputTOuse.NumberedDesignerItemList.Count; i++)
            {
                if (blockwareInputOutputTOuse.NumberedDesignerItemList.ContainsKey(i))
                {
                    DesignerItem di = blockwareInputOutputTOuse.NumberedDesignerItemList[i];
                    VisualBlock blockwarecalcret = null;
                    // If the content is not a VisualBlock and the item has no parent, the block
                    // stays null and the Inputs read just below throws.
                    if (di.Content.GetType() == typeof(VisualBlock))
                    {
                        blockwarecalcret = (VisualBlock)di.Content;
                    }
                    else if (di.Parent != null)
                    {
                        blockwarecalcret = ((DesignerCanvas)di.Parent).canVMod.BlockVMtoVisualBlockConverter(di, set);
                    }
                    Input[] inputCalcPeP = new Input[blockwarecalcret.Inputs.Count];
                    foreach (Input inputnormi in blockwarecalcret.Inputs)
                    {
                        //mutli persistent retentives and volatiles
                        if (inputnormi.Persistent)
                        {
                            // Slots are indexed by parameterNumber - 1 in an array sized to all
                            // inputs, so parameter numbers must lie between 1 and Inputs.Count.
                            // For example, with 4 inputs of which two are persistent, with
                            // parameter numbers 1 and 2, slots 0 and 1 are filled and slots 2 and
                            // 3 stay null.
                            inputCalcPeP[inputnormi.parameterNumber - 1] = inputnormi;
                        }

                    }

                    /* this section obtains a list of offpages or tags in the current sheet, to look forward to see if they are in the current
                     * sheet*/



                    List<Connector> SheetPortsCol = new List<Connector>();
                    if (i > 3)
                    {
                        DesignerCanvas bCanvas = (DesignerCanvas)di.Parent;
                        if (bCanvas != null)
                        {
                            bCanvas.GetConnectors(di, SheetPortsCol);

                        }
                    }
                    /* this code obtains cached data from offpage connections and tag flags that are plugged into blocks that are in the current sheet
                     
                     */
                    foreach (Connector locport in SheetPortsCol)
                    {
                        //if object = offpage or tag, find the connector on the other side and process it like a normal connection

                        foreach (Connection locconnect in locport.conVMod.ConnectionsLt)
                        {
                            // A source without a designer item is traced back first. In both
                            // cases, only a Retentive input whose source is not this same block
                            // replaces the slot at its parameter number.
                            if (locconnect.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                            {
                                Connection locconnectND = locconnect.connVMod.traceBackAdjoiner();
                                if (locconnectND.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnect.connVMod.InputBi != null)
                                {
                                    //source connection is a block, and retentive, add to INPUT array
                                    if (locconnect.connVMod.InputBi.Retentive)
                                    {
                                        inputCalcPeP[locconnect.connVMod.InputBi.parameterNumber - 1] = ItemConverter._BlockItemToInput(locconnect.connVMod.InputBi);
                                    }


                                }
                            }
                            else
                            {
                                if (locconnect.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnect.connVMod.InputBi != null)
                                {
                                    //source connection is a block, and retentive, add to INPUT array
                                    if (locconnect.connVMod.InputBi.Retentive)
                                    {
                                        inputCalcPeP[locconnect.connVMod.InputBi.parameterNumber - 1] = ItemConverter._BlockItemToInput(locconnect.connVMod.InputBi);
                                    }


                                }
                            }

                        }
                    }

                    // Null slots are skipped, so entries are ordered by block key and then by
                    // parameter number.
                    for (int disort = 0; disort < inputCalcPeP.Length; disort++)
                    {
                        if (inputCalcPeP[disort] != null)
                        {

                            //discrete retentive and volatile count
                            if (inputCalcPeP[disort].valType == "Bit" || inputCalcPeP[disort].valType == "BIT")
                            {
                                // Volatile parameters are named with 'VP' and their volatile
                                // number, and the rest with 'P' and their parameter number.
                                // generateBroadcastList and generateInputConnections rebuild the
                                // same names to look them up. For example, non-volatile parameter
                                // 3 of block 5 becomes 'B5.P3'.
                                if (inputCalcPeP[disort].Volatile)
                                {
                                    DiscreteRetentiveVolatile.Add("B" + blockwarecalcret.blockNumber.ToString() + ".VP" + inputCalcPeP[disort].volatileNumber.ToString());
                                    // Each value is added right after its name, so names and
                                    // values stay paired by position.
                                    DiscreteRetentiveVolatileValue.Add(inputCalcPeP[disort].Value);
                                }
                                else
                                {
                                    DiscreteRetentive.Add("B" + blockwarecalcret.blockNumber.ToString() + ".P" + inputCalcPeP[disort].parameterNumber.ToString());
                                    DiscreteRetentiveValue.Add(inputCalcPeP[disort].Value);
                                }


                            }
                            else if (inputCalcPeP[disort].valType == "register" || inputCalcPeP[disort].valType == "SINT16" || inputCalcPeP[disort].valType == "UINT16" ||
                                inputCalcPeP[disort].valType == "SINT32" || inputCalcPeP[disort].valType == "UINT32")

                            {
                                // Analog parameters split by the Volatile flag in the same way as
                                // the bit ones above.
                                if (inputCalcPeP[disort].Volatile)
                                {
                                    //analog retentive volatile count
                                    AnalogRetentiveVolatile.Add("B" + blockwarecalcret.blockNumber.ToString() + ".VP" + inputCalcPeP[disort].volatileNumber.ToString());
                                    AnalogRetentiveVolatileValue.Add(inputCalcPeP[disort].Value);
                                }
                                else
                                {//analog retentives
                                    AnalogRetentive.Add("B" + blockwarecalcret.blockNumber.ToString() + ".P" + inputCalcPeP[disort].parameterNumber.ToString());
                                    AnalogRetentiveValue.Add(inputCalcPeP[disort].Value);
                                }
                            }


                        }
                    }


                }
            }
        }

        #endregion

        #region InputConnections
        public void generateInputConnections(FSCNode iNode, FSCItemSet set)
        {
            // For every block of iNode, works out where each input takes its value from and
            // appends one packed address per input to InputConnections, plus readable rows to the
            // print lists. Each connection reaching the block is traced through adjoiners to a
            // block or an off-page connector. Its source is then written as 'B{block}.O{output}'
            // when on the same node, or as 'N{node}.B{block}.It{index}' when on another node. That
            // source is looked up in eight lists, each with its own type code.
            BlockNumberList blockwareInputOutputTOuse = iNode.BlockNumberList;
            for (int i = 0; i < blockwareInputOutputTOuse.NumberedDesignerItemList.Count; i++)
            {
                if (blockwareInputOutputTOuse.NumberedDesignerItemList.ContainsKey(i))
                {
                    DesignerItem di = blockwareInputOutputTOuse.NumberedDesignerItemList[i];

                    VisualBlock blockwarecalcinout = null;
                    if (di.Content.GetType() == typeof(VisualBlock))
                    {
                        blockwarecalcinout = (VisualBlock)di.Content;
                    }
                    else
                    {
                        blockwarecalcinout = ((DesignerCanvas)di.Parent).canVMod.BlockVMtoVisualBlockConverter(di, set);
                    }
                    //keeps the inputs in order according to their connection value rather than the order they were first placed
                    Input[] inputCalcP = new Input[blockwarecalcinout.Inputs.Count];
                    // Two arrays keep the inputs in number order: persistent ones by
                    // parameterNumber and the others by inputNumber, both within 1..Inputs.Count.
                    Input[] inputCalc = new Input[blockwarecalcinout.Inputs.Count];
                    foreach (Input inputnormi in blockwarecalcinout.Inputs)
                    {
                        //clears out source strings
                        inputnormi.source = null;

                        // Because sources are cleared first, an ordinary input with no connection
                        // resolves to 'Self' and two zero bytes, and a persistent one falls back
                        // to its own retentive slot, rather than using a source set by an earlier
                        // call.
                        if (inputnormi.Persistent)
                        {
                            inputCalcP[inputnormi.parameterNumber - 1] = inputnormi;
                        }
                        else
                        {
                            inputCalc[inputnormi.inputNumber - 1] = inputnormi;

                        }
                        // One label per input, added whether or not the input is connected.
                        InputConnBlocknumb.Add("[B." + blockwarecalcinout.blockNumber.ToString() + ", I." + inputnormi.inputNumber.ToString() + "]");
                    }
                    //regenerates connector set to only list connectors and points, and excludes dataflags/feedbacks

                    List<Connector> SheetPortsCol = new List<Connector>();
                    // Blocks under keys 0 to 3 collect no connectors, so all their inputs keep
                    // null sources.
                    if (i > 3)
                    {
                        DesignerCanvas bCanvas = (DesignerCanvas)di.Parent;
                        if (bCanvas != null)
                        {
                            bCanvas.GetConnectors(di, SheetPortsCol);

                        }
                    }
                    foreach (Connector locportBR in SheetPortsCol)
                    {
                        foreach (Connection locconnectIN in locportBR.conVMod.ConnectionsLt)
                        {
                            // When the source has no designer item, the chain is traced with
                            // traceBackAdjoiner and the traced connection's source decides the
                            // case, while the input data still comes from this connection.
                            if (locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                            {

                                Connection locconnectIN2 = locconnectIN.connVMod.traceBackAdjoiner();
                                // A retentive input fed by something other than a block or an
                                // off-page connector replaces its slot without any source being
                                // assigned here.
                                if (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
                                    && locconnectIN.connVMod.InputBi.Retentive && locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType != "Block"
                                    && locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType != "OffPageConnector")
                                {
                                    inputCalcP[locconnectIN.connVMod.InputBi.parameterNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);
                                }
                                else if (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
                                    && locconnectIN.connVMod.InputBi.Retentive && locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                {
                                    //source connection is a block, add to INPUT array
                                    VisualBlock blockwarecalcSource = ((DesignerCanvas)(di.Parent)).canVMod.BlockVMtoVisualBlockConverter(locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI, set);
                                    // For a block source, 'B{block}.O{output}' names the source
                                    // block's output. The source block is converted through this
                                    // block's canvas.
                                    locconnectIN.connVMod.InputBi.source = "B" + blockwarecalcSource.blockNumber.ToString() + ".O" +
                                                                       locconnectIN2.connVMod.OutputBi.outputNumber.ToString();
                                    inputCalcP[locconnectIN.connVMod.InputBi.parameterNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);
                                }
                                else if (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
                                    && locconnectIN.connVMod.InputBi.Retentive && locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                                {
                                    // A retentive input from an off-page connector is taken only
                                    // when the linked source is itself an off-page connector.
                                    // Otherwise the slot keeps the block's own input and its
                                    // cleared source.
                                    if (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.Source.itemType == "OffPageConnector")
                                    {
                                        VisualBlock blockwarecalcSource = ((DesignerCanvas)(di.Parent)).canVMod.BlockVMtoVisualBlockConverter(locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock, set);
                                        DesignerCanvas ifblockwareNODE = ((DesignerCanvas)locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock.Parent);

                                        // An off-page source on another node is written in the
                                        // remote form, with the output index placed after the
                                        // source block's inputs. For example, output 1 of block 9
                                        // on node 4, which has 2 inputs, gives 'N4.B9.It2'. That
                                        // is the string generateOutputs put in the remote lists.
                                        if (ifblockwareNODE.canVMod.Node != iNode.NodeNumber)
                                        {
                                            locconnectIN.connVMod.InputBi.source = "N" + ifblockwareNODE.canVMod.Node.ToString() + ".B" + blockwarecalcSource.blockNumber.ToString() + ".It" +
                                                                               (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.outputNumber
                                                                               + blockwarecalcSource.Inputs.Count - 1).ToString();

                                        }
                                        else
                                        {

                                            // On the same node, the local output form is used,
                                            // with the output number taken from the traced
                                            // connection.
                                            locconnectIN.connVMod.InputBi.source = "B" + blockwarecalcSource.blockNumber.ToString() + ".O" +
                                                                           locconnectIN2.connVMod.OutputBi.outputNumber.ToString();
                                        }
                                        inputCalcP[locconnectIN.connVMod.InputBi.parameterNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);
                                    }
                                }
                                else if (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
                                    && !locconnectIN.connVMod.InputBi.Retentive && locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                {
                                    //source connection is a block, add to INPUT array
                                    VisualBlock blockwarecalcSource = ((DesignerCanvas)(di.Parent)).canVMod.BlockVMtoVisualBlockConverter(locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI, set);
                                    locconnectIN.connVMod.InputBi.source = "B" + blockwarecalcSource.blockNumber.ToString() + ".O" +
                                                                       locconnectIN2.connVMod.OutputBi.outputNumber.ToString();
                                    // Ordinary inputs are placed by inputNumber instead of
                                    // parameterNumber. An ordinary input fed by a tag matches none
                                    // of these cases and stays 'Self'.
                                    inputCalc[locconnectIN.connVMod.InputBi.inputNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);
                                }
                                else if (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
                                    && !locconnectIN.connVMod.InputBi.Retentive && locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                                {
                                    VisualBlock blockwarecalcSource = ((DesignerCanvas)(di.Parent)).canVMod.BlockVMtoVisualBlockConverter(locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock, set);
                                    DesignerCanvas ifblockwareNODE = ((DesignerCanvas)locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock.Parent);

                                    if (ifblockwareNODE.canVMod.Node != iNode.NodeNumber)
                                    {
                                        locconnectIN.connVMod.InputBi.source = "N" + ifblockwareNODE.canVMod.Node.ToString() + ".B" + blockwarecalcSource.blockNumber.ToString() + ".It" +
                                                                           (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.outputNumber
                                                                           + blockwarecalcSource.Inputs.Count - 1).ToString();

                                    }
                                    else
                                    {

                                        locconnectIN.connVMod.InputBi.source = "B" + blockwarecalcSource.blockNumber.ToString() + ".O" +
                                                                       locconnectIN2.connVMod.OutputBi.outputNumber.ToString();
                                    }
                                    inputCalc[locconnectIN.connVMod.InputBi.inputNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);
                                }
                            }
                            else
                            {

                                // An adjoiner-dot source is traced back and handled by the same
                                // four block and off-page cases. The direct checks that follow
                                // this block can still overwrite what was set here.
                                if (locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                {
                                    Connection locconnectIN2 = locconnectIN.connVMod.traceBackAdjoiner();
                                    if (locconnectIN2 != null)
                                    {
                                        if (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
                                            && locconnectIN.connVMod.InputBi.Retentive && locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                        {
                                            //source connection is a block, add to INPUT array
                                            VisualBlock blockwarecalcSource = ((DesignerCanvas)(di.Parent)).canVMod.BlockVMtoVisualBlockConverter(locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI, set);
                                            locconnectIN.connVMod.InputBi.source = "B" + blockwarecalcSource.blockNumber.ToString() + ".O" +
                                                                               locconnectIN2.connVMod.OutputBi.outputNumber.ToString();
                                            inputCalcP[locconnectIN.connVMod.InputBi.parameterNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);
                                        }
                                        else if (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
                                            && !locconnectIN.connVMod.InputBi.Retentive && locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                        {
                                            //source connection is a block, add to INPUT array
                                            VisualBlock blockwarecalcSource = ((DesignerCanvas)(di.Parent)).canVMod.BlockVMtoVisualBlockConverter(locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI, set);
                                            locconnectIN.connVMod.InputBi.source = "B" + blockwarecalcSource.blockNumber.ToString() + ".O" +
                                                                               locconnectIN2.connVMod.OutputBi.outputNumber.ToString();
                                            inputCalc[locconnectIN.connVMod.InputBi.inputNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);
                                        }
                                        else if (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
                                            && !locconnectIN.connVMod.InputBi.Retentive && locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                                        {
                                            VisualBlock blockwarecalcSource = ((DesignerCanvas)(di.Parent)).canVMod.BlockVMtoVisualBlockConverter(locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock, set);
                                            DesignerCanvas ifblockwareNODE = ((DesignerCanvas)locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock.Parent);

                                            if (ifblockwareNODE.canVMod.Node != iNode.NodeNumber)
                                            {
                                                locconnectIN.connVMod.InputBi.source = "N" + ifblockwareNODE.canVMod.Node.ToString() + ".B" + blockwarecalcSource.blockNumber.ToString() + ".It" +
                                                                                   (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.outputNumber
                                                                                   + blockwarecalcSource.Inputs.Count - 1).ToString();

                                            }
                                            else if (locconnectIN.connVMod.OutputBi != null)
                                            {

                                                // On the same node, the local form is written only
                                                // when this connection has an OutputBi. Otherwise
                                                // the source is left unchanged.
                                                locconnectIN.connVMod.InputBi.source = "B" + blockwarecalcSource.blockNumber.ToString() + ".O" +
                                                                               locconnectIN2.connVMod.OutputBi.outputNumber.ToString();
                                            }
                                            inputCalc[locconnectIN.connVMod.InputBi.inputNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);
                                        }
                                        else if (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
                                            && locconnectIN.connVMod.InputBi.Retentive && locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                                        {
                                            VisualBlock blockwarecalcSource = ((DesignerCanvas)(di.Parent)).canVMod.BlockVMtoVisualBlockConverter(locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock, set);
                                            DesignerCanvas ifblockwareNODE = ((DesignerCanvas)locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock.Parent);

                                            if (ifblockwareNODE.canVMod.Node != iNode.NodeNumber)
                                            {
                                                locconnectIN.connVMod.InputBi.source = "N" + ifblockwareNODE.canVMod.Node.ToString() + ".B" + blockwarecalcSource.blockNumber.ToString() + ".It" +
                                                                                   (locconnectIN2.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.outputNumber
                                                                                   + blockwarecalcSource.Inputs.Count - 1).ToString();

                                            }
                                            else if (locconnectIN.connVMod.OutputBi != null)
                                            {

                                                locconnectIN.connVMod.InputBi.source = "B" + blockwarecalcSource.blockNumber.ToString() + ".O" +
                                                                               locconnectIN2.connVMod.OutputBi.outputNumber.ToString();
                                            }
                                            inputCalcP[locconnectIN.connVMod.InputBi.parameterNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);
                                        }
                                    }

                                }



                                // Direct sources are checked for every connection whose source
                                // item exists, adjoiner dots included. A retentive input from
                                // anything other than a block or an off-page connector keeps its
                                // own converted data.
                                if (locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
                                    && locconnectIN.connVMod.InputBi.Retentive && locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType != "Block" &&
                                    locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType != "OffPageConnector")
                                {
                                    //source connection is not a block, add to INPUT array
                                    inputCalcP[locconnectIN.connVMod.InputBi.parameterNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);
                                }
                                else if (locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
                                    && locconnectIN.connVMod.InputBi.Retentive && locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                {
                                    VisualBlock blockwarecalcSource = ((DesignerCanvas)(di.Parent)).canVMod.BlockVMtoVisualBlockConverter(locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI, set);

                                    locconnectIN.connVMod.InputBi.source = "B" + blockwarecalcSource.blockNumber.ToString() + ".O" +
                                                                       locconnectIN.connVMod.OutputBi.outputNumber.ToString();
                                    inputCalcP[locconnectIN.connVMod.InputBi.parameterNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);
                                }
                                else if (locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
                                    && locconnectIN.connVMod.InputBi.Retentive && locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                                {
                                    // The source block is converted before SourceBlock is checked
                                    // for null. Only when a source block exists are the source and
                                    // the slot set.
                                    VisualBlock blockwarecalcSource = ((DesignerCanvas)(di.Parent)).canVMod.BlockVMtoVisualBlockConverter(locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock, set);
                                    if (locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                    {
                                        DesignerCanvas ifblockwareNODE = ((DesignerCanvas)locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock.Parent);

                                        if (ifblockwareNODE.canVMod.Node != iNode.NodeNumber)
                                        {
                                            locconnectIN.connVMod.InputBi.source = "N" + ifblockwareNODE.canVMod.Node.ToString() + ".B" + blockwarecalcSource.blockNumber.ToString() + ".It" +
                                                                               (locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.outputNumber
                                                                               + blockwarecalcSource.Inputs.Count - 1).ToString();

                                        }
                                        else
                                        {

                                            locconnectIN.connVMod.InputBi.source = "B" + blockwarecalcSource.blockNumber.ToString() + ".O" +
                                                                           locconnectIN.connVMod.OutputBi.outputNumber.ToString();
                                        }
                                        inputCalcP[locconnectIN.connVMod.InputBi.parameterNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);

                                    }
                                }
                                else if (locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
           && !locconnectIN.connVMod.InputBi.Retentive && locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                {
                                    VisualBlock blockwarecalcSource = ((DesignerCanvas)(di.Parent)).canVMod.BlockVMtoVisualBlockConverter(locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI, set);

                                    locconnectIN.connVMod.InputBi.source = "B" + blockwarecalcSource.blockNumber.ToString() + ".O" +
                                                                       locconnectIN.connVMod.OutputBi.outputNumber.ToString();
                                    inputCalc[locconnectIN.connVMod.InputBi.inputNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);
                                }
                                else if (locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI != di && locconnectIN.connVMod.InputBi != null
                                    && !locconnectIN.connVMod.InputBi.Retentive && locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector"
                                    && locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock != null)
                                {
                                    // For ordinary inputs, the null check on SourceBlock is part
                                    // of the condition, so a missing source block leaves the slot
                                    // as the block's own unconnected input.
                                    VisualBlock blockwarecalcSource = ((DesignerCanvas)(di.Parent)).canVMod.BlockVMtoVisualBlockConverter(locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock, set);
                                    DesignerCanvas ifblockwareNODE = ((DesignerCanvas)locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceBlock.Parent);

                                    if (ifblockwareNODE.canVMod.Node != iNode.NodeNumber)
                                    {
                                        locconnectIN.connVMod.InputBi.source = "N" + ifblockwareNODE.canVMod.Node.ToString() + ".B" + blockwarecalcSource.blockNumber.ToString() + ".It" +
                                                                           (locconnectIN.connVMod.SourceCt.conVMod.ParentDesignerItemDI.offscreenBlock.SourceOut.outputNumber
                                                                           + blockwarecalcSource.Inputs.Count - 1).ToString();

                                    }
                                    else if (locconnectIN.connVMod.OutputBi != null)
                                    {

                                        locconnectIN.connVMod.InputBi.source = "B" + blockwarecalcSource.blockNumber.ToString() + ".O" +
                                                                       locconnectIN.connVMod.OutputBi.outputNumber.ToString();
                                    }
                                    inputCalc[locconnectIN.connVMod.InputBi.inputNumber - 1] = ItemConverter._BlockItemToInput(locconnectIN.connVMod.InputBi);
                                }

                            }



                        }
                    }
                    // Snapshots are taken per block, after this block's sources are set. None of
                    // these lists changes in this method, so the positions match the lists.
                    string[] locAoar = AnalogOutputs.ToArray();
                    string[] locAtr = AnalogRetentive.ToArray();
                    string[] locDor = DiscreteOutputs.ToArray();
                    string[] locDtr = DiscreteRetentive.ToArray();
                    string[] locArpv = AnalogRetentiveVolatile.ToArray();
                    string[] locDrpv = DiscreteRetentiveVolatile.ToArray();
                    string[] locArar = AnalogRemote.ToArray();
                    string[] locDrar = DiscreteRemote.ToArray();
                    // Ordinary inputs are emitted first, in input-number order. Each non-null slot
                    // adds exactly two bytes and one row to each of the two print lists.
                    for (int disort = 0; disort < inputCalc.Length; disort++)
                    {

                        //now we need to calc the address
                        byte indexOutputType = 0; string indexOutputLocString = ""; ushort indexOutputLocInt = 0;



                        if (inputCalc[disort] != null)
                        {
                            //this is the source actually driving the current input
                            string indexSource = inputCalc[disort].source;

                                    //determines address location
                                    if (AnalogOutputs.Contains(indexSource))
                                    {
                                        // Lists are tried in this order: analog outputs 1,
                                        // discrete outputs 3, analog retentive 2, discrete
                                        // retentive 4, analog volatile 5, discrete volatile 6,
                                        // discrete remote 7, analog remote 8. Local names start
                                        // with 'B' and remote names with 'N', so a source only
                                        // ever matches lists of its own form.
                                        indexOutputType = 0x01;
                                        // The scan has no break, so if the source occurs more than
                                        // once, the last matching position is used.
                                        for (ushort i2 = 0; i2 < locAoar.Length; i2++)
                                        {
                                            if (locAoar[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Analog Outputs";
                                            }
                                        }
                                    }
                                    else if (DiscreteOutputs.Contains(indexSource))
                                    {
                                        indexOutputType = 0x03;
                                        for (ushort i2 = 0; i2 < locDor.Length; i2++)
                                        {
                                            if (locDor[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Discrete Outputs";
                                            }
                                        }
                                    }
                                    else if (locAtr.Contains(indexSource))
                                    {
                                        indexOutputType = 0x02;
                                        for (ushort i2 = 0; i2 < locAtr.Length; i2++)
                                        {
                                            if (locAtr[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Analog Retentive";
                                            }
                                        }
                                    }
                                    else if (locDtr.Contains(indexSource))
                                    {
                                        indexOutputType = 0x04;
                                        for (ushort i2 = 0; i2 < locDtr.Length; i2++)
                                        {
                                            if (locDtr[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Discrete Retentive";
                                            }
                                        }
                                    }
                                    else if (locArpv.Contains(indexSource))
                                    {
                                        indexOutputType = 0x05;
                                        for (ushort i2 = 0; i2 < locArpv.Length; i2++)
                                        {
                                            if (locArpv[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Analog Retentive Volatile";
                                            }
                                        }
                                    }
                                    else if (locDrpv.Contains(indexSource))
                                    {
                                        indexOutputType = 0x06;
                                        for (ushort i2 = 0; i2 < locDrpv.Length; i2++)
                                        {
                                            if (locDrpv[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Discrete Retentive Volatile";
                                            }
                                        }
                                    }
                                    else if (locDrar.Contains(indexSource))
                                    {
                                        // Remote sources use their position in the system-wide
                                        // list, which is why that list must be complete before
                                        // this method runs.
                                        indexOutputType = 0x07;
                                        for (ushort i2 = 0; i2 < locDrar.Length; i2++)
                                        {
                                            if (locDrar[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Discrete Remote";
                                            }
                                        }
                                    }
                                    else if (locArar.Contains(indexSource))
                                    {
                                        indexOutputType = 0x08;
                                        for (ushort i2 = 0; i2 < locArar.Length; i2++)
                                        {
                                            if (locArar[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Analog Remote";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A source held by no list, including a null source, is
                                        // recorded as 'Self' with type and position zero.
                                        indexOutputLocString = "Self";
                                        indexOutputType = 0;
                                        indexOutputLocInt = 0;
                                    }

                                if (indexOutputType != 0)
                                {
                                    //now we need to shift the address
                                    //<<4 means move binary left 4 digits
                                    ushort newlocationshifted = (ushort)(indexOutputLocInt << 4);
                                    //define low and high byte, add indexOutputType to the bits that are shifted to the left
                                    newlocationshifted += indexOutputType;
                                    // Packed as (position << 4) + type, low byte first. For
                                    // example, analog remote position 3 gives 0x38, stored as 0x38
                                    // and then 0x00.
                                    InputConnections.Add((byte)(newlocationshifted & 0xFF));
                                    InputConnections.Add((byte)(newlocationshifted >> 0x8));


                                }
                                else
                                {
                                    // Type zero and position zero give the byte pair 0, 0.
                                    InputConnections.Add(0);
                                    InputConnections.Add(0);
                                }



                                //print to output file
                                InputConnectionsPrintOut.Add(indexSource);
                                // The readable row is the list name and the position, for example
                                // 'Analog Remote,3'.
                                InputConnAddressPrintOut.Add(indexOutputLocString + "," + indexOutputLocInt.ToString());

                        }
                    }
                    // Persistent parameters of the same block follow its ordinary inputs.
                    for (int disort = 0; disort < inputCalcP.Length; disort++)
                    {

                        //now we need to calc the address
                        byte indexOutputType = 0; string indexOutputLocString = ""; ushort indexOutputLocInt = 0;

                        if (inputCalcP[disort] != null)
                        {  //calcs source; either source is in the same iteration (Visuals list), or not and output is in a networked node over the last iteration
                            string indexSource;
                            if (inputCalcP[disort].source != null)
                            {
                                // A resolved source takes priority. Otherwise the parameter points
                                // at its own retentive slot, using the names generateRetentive
                                // made. For example, parameter 2 of block 9 gives 'B9.P2', and if
                                // that is position 4 in AnalogRetentive the bytes are 0x42 and
                                // 0x00.
                                indexSource = inputCalcP[disort].source;
                            }
                            else if(inputCalcP[disort].Volatile)
                            {
                                // Volatile parameters use their volatile number with the VP
                                // prefix, matching the volatile lists.
                                indexSource = "B" + blockwarecalcinout.blockNumber.ToString() + ".VP" + inputCalcP[disort].volatileNumber.ToString();
                            }
                            else
                            {
                               indexSource = "B" + blockwarecalcinout.blockNumber.ToString() + ".P" + inputCalcP[disort].parameterNumber.ToString();
                            }

                                    //determines address location
                                    if (AnalogOutputs.Contains(indexSource))
                                    {
                                        indexOutputType = 0x01;
                                        for (ushort i2 = 0; i2 < locAoar.Length; i2++)
                                        {
                                            if (locAoar[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Analog Outputs";
                                            }
                                        }
                                    }
                                    else if (DiscreteOutputs.Contains(indexSource))
                                    {
                                        indexOutputType = 0x03;
                                        for (ushort i2 = 0; i2 < locDor.Length; i2++)
                                        {
                                            if (locDor[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Discrete Outputs";
                                            }
                                        }
                                    }
                                    else if (locAtr.Contains(indexSource))
                                    {
                                        indexOutputType = 0x02;
                                        for (ushort i2 = 0; i2 < locAtr.Length; i2++)
                                        {
                                            if (locAtr[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Analog Retentive";
                                            }
                                        }
                                    }
                                    else if (locDtr.Contains(indexSource))
                                    {
                                        indexOutputType = 0x04;
                                        for (ushort i2 = 0; i2 < locDtr.Length; i2++)
                                        {
                                            if (locDtr[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Discrete Retentive";
                                            }
                                        }
                                    }
                                    else if (locArpv.Contains(indexSource))
                                    {
                                        indexOutputType = 0x05;
                                        for (ushort i2 = 0; i2 < locArpv.Length; i2++)
                                        {
                                            if (locArpv[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Analog Retentive Volatile";
                                            }
                                        }
                                    }
                                    else if (locDrpv.Contains(indexSource))
                                    {
                                        indexOutputType = 0x06;
                                        for (ushort i2 = 0; i2 < locDrpv.Length; i2++)
                                        {
                                            if (locDrpv[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Discrete Retentive Volatile";
                                            }
                                        }
                                    }
                                    else if (locDrar.Contains(indexSource))
                                    {
                                        indexOutputType = 0x07;
                                        for (ushort i2 = 0; i2 < locDrar.Length; i2++)
                                        {
                                            if (locDrar[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Discrete Remote";
                                            }
                                        }
                                    }
                                    else if (locArar.Contains(indexSource))
                                    {
                                        indexOutputType = 0x08;
                                        for (ushort i2 = 0; i2 < locArar.Length; i2++)
                                        {
                                            if (locArar[i2] == indexSource)
                                            {
                                                indexOutputLocInt = i2;
                                                indexOutputLocString = "Analog Remote";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A parameter whose own name is in no list also ends as
                                        // 'Self'. This happens, for example, when its valType is
                                        // neither one of the analog types nor a bit.
                                        indexOutputLocString = "Self";
                                        indexOutputType = 0;
                                        indexOutputLocInt = 0;
                                    }

                                if (indexOutputType != 0)
                                {
                                    //now we need to shift the address
                                    //<<4 means move binary left 4 digits
                                    ushort newlocationshifted = (ushort)(indexOutputLocInt << 4);
                                    //define low and high byte
                                    //value of indexOutputType is added to the indcies
                                    newlocationshifted += indexOutputType;
                                    // Same packing as for ordinary inputs: (position << 4) + type,
                                    // low byte first.
                                    InputConnections.Add((byte)(newlocationshifted & 0xFF));
                                    InputConnections.Add((byte)(newlocationshifted >> 0x8));


                                }
                                else
                                {
                                    //indexOutputType of 0 means its not used, so add 0's in place of the low and high bytes
                                    InputConnections.Add(0);
                                    InputConnections.Add(0);
                                }

                                //print to output file
                                InputConnectionsPrintOut.Add(indexSource);
                                // The print rows stay paired by position with the byte pairs just
                                // added.
                                InputConnAddressPrintOut.Add(indexOutputLocString + "," + indexOutputLocInt.ToString());

                        }
                    }



                }
            }
        }
        #endregion
    }
}
