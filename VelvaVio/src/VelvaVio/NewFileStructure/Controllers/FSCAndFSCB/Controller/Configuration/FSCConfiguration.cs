/*
 * Builds and holds the binary configuration image for one controller node. The image is a set of
 * sections, each an FSCItem that pairs bytes with a CRC16, plus a header in ConfigData whose
 * 16-bit fields follow the item set's CONFIG_INFO_FORMAT. The editable constructor calls
 * RegenerateConfiguration, which numbers blocks on every node, builds BlockwareDefinitions and the
 * Modbus lists, and checks tag names. It then runs one Build method per section and finishes with
 * CalculateCRC, which copies every section CRC into the header and seals the header with its own
 * CRC. The read-only constructor wraps section bytes that were already read and decodes four
 * header fields. Any step that finds an overflow shows a message box and clears _isValidCRC, which
 * IsCRCValid reports.
 */
using BelviLia;
using System;
using System.Collections.Generic;
using System.Linq;
using VelvaVio.FSCBufferObjects;
using VelvaVio.FSCBufferObjects.OutBuffer;
using VelvaVio.NewFileStructure.Common;

namespace VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration
{
    /// <summary>
    /// Keeps the sections and the header for one node. Every byte section is rebuilt by
    /// RegenerateConfiguration, except in instances made by the read-only constructor.
    /// </summary>
    public class FSCConfiguration
    {
        /// <summary>
        /// Nodes in the project, keyed by node number. RegenerateConfiguration numbers their
        /// blocks, and CalculateCRC writes their count into the header.
        /// </summary>
        private Dictionary<int, FSCNode> _nodes;
        /// <summary>
        /// The node whose configuration this instance builds. Its node number separates local
        /// Modbus entries from remote ones and goes into the header.
        /// </summary>
        private FSCNode _node;

        /// <summary>
        /// Name bytes as passed in. Each regeneration copies them into the BlockwareName section
        /// again.
        /// </summary>
        private byte[] _blockwareName;
        /// <summary>
        /// RegenerateConfiguration sets this to true at its start, and any failing step sets it to
        /// false. IsCRCValid returns it.
        /// </summary>
        private bool _isValidCRC;
        /// <summary>
        /// True only for the constructor that takes stored bytes. When true,
        /// RegenerateConfiguration does nothing, so the sections passed in are never replaced.
        /// </summary>
        private bool _isReadOnlyConfiguration;

        /// <summary>
        /// Node manager taken from the application singleton when the object is created. It
        /// supplies the Modbus register and coil maps, the tag-name check and the node lookup used
        /// for remote Modbus entries.
        /// </summary>
        private FSCNodeManager nmtoUse = App.Instance.FSCNodeManager;

        /// <summary>
        /// Header bytes, two per CONFIG_INFO_FORMAT entry. Entry ii sits at byte 2*ii (low byte)
        /// and byte 2*ii+1 (high byte).
        /// </summary>
        public byte[] ConfigData { get; set; }
        /// <summary>
        /// These four header values are filled only by FindConfigInfo in the read-only constructor.
        /// In the editable constructor they stay 0.
        /// </summary>
        public UInt16 ProductCode { get; set; }
        public UInt16 TotalNodes { get; set; }
        public UInt16 NodeNumber { get; set; }
        public UInt16 GlobalID { get; set; }
        /// <summary>
        /// Each section below is replaced as a whole by its Build method. Its CRC is computed once,
        /// over the bytes as they were when the item was created.
        /// </summary>
        public FSCItem BlockwareName { get; set; }
        public FSCItem BlockSequence { get; set; }
        public FSCItem ModbusRegisters { get; set; }
        public FSCItem ModbusCoils { get; set; }
        public FSCItem AnalogRetentive { get; set; }
        public FSCItem DiscreteRetentive { get; set; }
        public FSCItem InputConnections { get; set; }
        public FSCItem AnalogRetentiveVolatile { get; set; }
        public FSCItem DiscreteRetentiveVolatile { get; set; }
        public FSCItem RemoteAnalogStart { get; set; }
        public FSCItem RemoteDiscreteStart { get; set; }
        public FSCItem AnalogBroadcastList { get; set; }
        public FSCItem DiscreteBroadcastList { get; set; }
        public FSCItem SystemParameters { get; set; }
        /// <summary>
        /// Built by RegenerateConfiguration and read by every Build method. It stays null in
        /// instances made by the read-only constructor.
        /// </summary>
        public BlockwareDefinitions BlockwareDefinitions { get; set; }
        public FSCItemDef ItemDef { get; }
        /// <summary>
        /// Parsed again from ConfigData on every read, so it reflects the latest CalculateCRC or
        /// the bytes that were passed in.
        /// </summary>
        public ConfigurationInformation ConfigurationInfo { get { return ConfigurationInformation.Parse(ConfigData, ItemDef); } }
        /// <summary>
        /// Alias that returns the same FSCItem instance as RemoteAnalogStart. The next property
        /// does the same for RemoteDiscreteStart.
        /// </summary>
        public FSCItem RemoteAnalogStartOffsets { get { return RemoteAnalogStart; } }
        public FSCItem RemoteDiscreteStartOffsets { get { return RemoteDiscreteStart; } }

        /// <summary>
        /// Editable configuration. The cast needs itemSet to be an FSCItemSet, or an
        /// InvalidCastException is thrown. Nodes, node, item set and name are all stored before
        /// RegenerateConfiguration runs, because it reads each of them. Construction therefore
        /// already shows any message boxes, asks the alarm-tag question and writes the map files.
        /// </summary>
        public FSCConfiguration(Dictionary<int, FSCNode> nodes, FSCNode node, byte[] blockwareName, FSCItemDef itemSet)
        {
            // Sizes the header at two bytes per format entry. For example, 24 entries give 48
            // bytes, all zero until CalculateCRC fills them.
            this.ConfigData = new byte[((FSCItemSet)itemSet).CONFIG_INFO_FORMAT.Length * 2];

            _nodes = nodes;
            _node = node;

            this.ItemDef = itemSet;
            _blockwareName = blockwareName;
            _isReadOnlyConfiguration = false;
            RegenerateConfiguration();
        }

        /// <summary>
        /// Read-only configuration made from section bytes that were already read. The header array
        /// is stored as given. Each section's CRC is computed here from its bytes and is not taken
        /// from the header. _nodes, _node and BlockwareDefinitions are left null.
        /// </summary>
        public FSCConfiguration(byte[] configurationData, byte[] blockwareName, byte[] blockSequence, byte[] discreteRetentive, byte[] discreteRetentiveVolatile, byte[] analogRetentive, byte[] analogRetentiveVolatile, byte[] inputConnections, byte[] modbusRegisters, byte[] modbusCoils, byte[] analogBroadcastList, byte[] discreteBroadcastList, byte[] remoteAnalogStart, byte[] remoteDiscreteStart, byte[] systemParameters, FSCItemDef itemSet)
        {
            this.ConfigData = configurationData;
            this.ItemDef = itemSet;
            // Runs after ItemDef is set, because FindConfigInfo casts ItemDef to find the header
            // layout.
            FindConfigInfo(configurationData);

            // From here on RegenerateConfiguration does nothing, so IsCRCValid on this instance
            // always returns true.
            _isReadOnlyConfiguration = true;
            BlockwareName = new FSCItem(blockwareName, CRC16.CRCrev16(blockwareName.ToArray()));
            BlockSequence = new FSCItem(blockSequence, CRC16.CRCrev16(blockSequence));
            DiscreteRetentive = new FSCItem(discreteRetentive, CRC16.CRCrev16(discreteRetentive));
            DiscreteRetentiveVolatile = new FSCItem(discreteRetentiveVolatile, CRC16.CRCrev16(discreteRetentiveVolatile));
            AnalogRetentive = new FSCItem(analogRetentive, CRC16.CRCrev16(analogRetentive));
            AnalogRetentiveVolatile = new FSCItem(analogRetentiveVolatile, CRC16.CRCrev16(analogRetentiveVolatile));
            InputConnections = new FSCItem(inputConnections, CRC16.CRCrev16(inputConnections));
            ModbusRegisters = new FSCItem(modbusRegisters, CRC16.CRCrev16(modbusRegisters));
            ModbusCoils = new FSCItem(modbusCoils, CRC16.CRCrev16(modbusCoils));
            AnalogBroadcastList = new FSCItem(analogBroadcastList, CRC16.CRCrev16(analogBroadcastList));
            DiscreteBroadcastList = new FSCItem(discreteBroadcastList, CRC16.CRCrev16(discreteBroadcastList));
            RemoteAnalogStart = new FSCItem(remoteAnalogStart, CRC16.CRCrev16(remoteAnalogStart));
            RemoteDiscreteStart = new FSCItem(remoteDiscreteStart, CRC16.CRCrev16(remoteDiscreteStart));
            SystemParameters = new FSCItem(systemParameters, CRC16.CRCrev16(systemParameters));
        }

        /// <summary>
        /// Rebuilds every section and the header, and reports whether all steps passed. Because it
        /// calls RegenerateConfiguration, each call can show message boxes, rewrite the map files
        /// and replace every section.
        /// </summary>
        public bool IsCRCValid()
        {
            _isValidCRC = true;
            RegenerateConfiguration();
            return _isValidCRC;
        }

        public void RegenerateConfiguration()
        {
            if (!_isReadOnlyConfiguration)
            {
                // Resets the flag, so only failures found in this run decide the result.
                _isValidCRC = true;

                // The CRC is taken from the name bytes as passed. The loop then writes the name
                // into Data and zeroes every position beyond the name's length.
                BlockwareName = new FSCItem(_blockwareName, CRC16.CRCrev16(_blockwareName.ToArray()));
                for (int i = 0; i < BlockwareName.Data.Length; i++)
                {
                    if (i < _blockwareName.Length)
                    {
                        BlockwareName.Data[i] = _blockwareName[i];
                    }
                    else
                    {
                        BlockwareName.Data[i] = 0;
                    }
                }


                bool blockNumberingFailed = false;

                // Numbers the blocks of every node from 0 to MAX_NUM_NODES-1 that is present. This
                // matters because the Modbus builders look up block numbers on other nodes. A true
                // return counts as a failure and ends the loop.
                for (int ii = 0; ii < GlobalVariables.MAX_NUM_NODES; ii++)
                {
                    if (_nodes.ContainsKey(ii))
                    {
                        blockNumberingFailed = _nodes[ii].BlockNumberList.MakeNumberedBlockLists(_nodes[ii], ItemDef);
                    }

                    if (blockNumberingFailed) break;
                }

                // The own node is numbered again. Its result alone decides whether regeneration
                // continues, because it overwrites any failure the loop recorded.
                blockNumberingFailed = _node.BlockNumberList.MakeNumberedBlockLists(_node, this.ItemDef);
                // If numbering fails or leaves no numbered list, the flag is cleared and none of
                // the sections are rebuilt, so the previous sections stay in place.
                if (_node.BlockNumberList.NumberedVisualBlockList != null && !blockNumberingFailed)
                {
                    this.BlockwareDefinitions = new BlockwareDefinitions(this._nodes, this._node, this.ItemDef);

                    // The Modbus lists must be rebuilt before the tag check and before
                    // BuildModbusRegisters and BuildModbusCoils read them.
                    nmtoUse.MDBList.createModbuslists();

                    // If the tag-name check fails, the flag is cleared and no section or header is
                    // rebuilt.
                    if (nmtoUse.CheckTagNames())
                    {
                        this.BlockwareDefinitions.textoutputBlockwareDefs();

                        // Each Build call may clear the flag, but the sequence always runs to the
                        // end, so every limit that is exceeded is reported in one pass. Several
                        // builders pad lists owned by BlockwareDefinitions in place.
                        this.BlockSequence = BuildBlockSequence(this.BlockwareDefinitions);
                        this.AnalogRetentive = BuildAnalogRetentive(this.BlockwareDefinitions);
                        this.DiscreteRetentive = BuildDiscreteRetentive(this.BlockwareDefinitions);
                        this.AnalogRetentiveVolatile = BuildAnalogRetentiveVolatile(this.BlockwareDefinitions);
                        this.DiscreteRetentiveVolatile = BuildDiscreteRetentiveVolatile(this.BlockwareDefinitions);
                        this.RemoteDiscreteStart = BuildDiscreteRemoteStart(this.BlockwareDefinitions);
                        this.RemoteAnalogStart = BuildAnalogRemoteStart(this.BlockwareDefinitions);
                        this.AnalogBroadcastList = BuildAnalogBroadcastList(this.BlockwareDefinitions);
                        this.DiscreteBroadcastList = BuildDiscreteBroadcastList(this.BlockwareDefinitions);
                        this.InputConnections = BuildInputConnections(this.BlockwareDefinitions);
                        this.ModbusRegisters = BuildModbusRegisters(this.BlockwareDefinitions);
                        this.ModbusCoils = BuildModbusCoils(this.BlockwareDefinitions);


                        // IsNewStyleAlarmTags has three states: 2 means not yet known, 1 means yes
                        // and 0 means no. The user is asked once, and the answer is stored
                        // globally, so later regenerations skip the dialog.
                        if (GlobalVariables.IsNewStyleAlarmTags == 2)
                        {
                            if (System.Windows.MessageBox.Show("Are you using the new style Alarm Tags (Alarm scripts)?", "More Info Needed", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                            {
                                GlobalVariables.IsNewStyleAlarmTags = 1;
                            }
                            else
                            {
                                GlobalVariables.IsNewStyleAlarmTags = 0;
                            }                         
                        }

                            // Must come after the alarm-tag answer, because the system-tag CRC in
                            // this section depends on it.
                            this.SystemParameters = BuildSystemParameters(this._node, ((FSCItemSet)ItemDef).SYSTEM_PARAMETER_FORMAT);

                        // Runs last, because the header copies the CRC of every section built
                        // above. It also runs when a build step has cleared the flag.
                        CalculateCRC(this.ItemDef);
                    }
                    else
                    {
                        this._isValidCRC = false;
                    }
                }
                else
                {
                    this._isValidCRC = false;
                }
            }
        }

        /// <summary>
        /// Builds a 16-byte section of eight 16-bit words, low byte first, in the order the format
        /// names them. Names the switch does not list, and positions past the end of the format,
        /// become zero. For example, format {"COM1Baud"} with Baud 9600 (0x2580) gives bytes 80 25
        /// followed by 14 zero bytes.
        /// </summary>
        private FSCItem BuildSystemParameters(FSCNode node, string[] format)
        {
            List<byte> data = new List<byte>();

            // These casts keep only the low 16 bits of each node setting.
            UInt16 baud = (UInt16)node.Baud;
            UInt16 parity = (UInt16)node.Parity;
            UInt16 mode = (UInt16)node.Mode;
            UInt16 address = (UInt16)node.Address;
            UInt16 system_tag_crc;

            // The tag CRC is the second value returned by BuildOITTagList. The tag list passed to
            // it depends on UsesFSC2SystemTags.
            if(GlobalVariables.UsesFSC2SystemTags)
            {
                system_tag_crc = FileHandler.BuildOITTagList(App.Instance.FSCNodeManager, FileHandler.FSCBSystemTags, GlobalVariables.IsNewStyleAlarmTags == 0).Item2;
            }
            else
            {
                system_tag_crc = FileHandler.BuildOITTagList(App.Instance.FSCNodeManager, FileHandler.FSCSystemTags, GlobalVariables.IsNewStyleAlarmTags == 0).Item2;
            }

            UInt16 reserved = 0;

            // Only the first eight format entries are used. The section always has eight words,
            // whatever the format's length.
            for(int i = 0; i < 8; i++)
            {
                if (i < format.Length)
                {
                    switch(format[i])
                    {
                        case "COM1Baud":
                            data.Add((byte)(baud & 0xFF));
                            data.Add((byte)(baud >> 8));
                            break;
                        case "COM1Parity":
                            data.Add((byte)(parity & 0xFF));
                            data.Add((byte)(parity >> 8));
                            break;
                        case "COM1Mode":
                            data.Add((byte)(mode & 0xFF));
                            data.Add((byte)(mode >> 8));
                            break;
                        case "COM1Address":
                            data.Add((byte)(address & 0xFF));
                            data.Add((byte)(address >> 8));
                            break;
                        case "ConfigTagCRC":
                            data.Add((byte)(system_tag_crc & 0xFF));
                            data.Add((byte)(system_tag_crc >> 8));
                            break;
                        default:
                            data.Add((byte)(reserved & 0xFF));
                            data.Add((byte)(reserved >> 8));
                            break;
                    }
                }
                else
                {
                    data.Add((byte)(reserved & 0xFF));
                    data.Add((byte)(reserved >> 8));
                }
            }

            return new FSCItem(data.ToArray(), CRC16.CRCrev16(data.ToArray()));
        }

        /// <summary>
        /// Pads the list from BlockwareDefinitions in place with zero bytes up to the maximum. A
        /// longer list is kept at full length, reported and marked invalid. The message shows the
        /// byte count divided by two.
        /// </summary>
        private FSCItem BuildDiscreteBroadcastList(BlockwareDefinitions blockwareDefinition)
        {
            int maxBytes = GlobalVariables.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE * GlobalVariables.BROADCAST_ITEM_BYTES;

            List<byte> list = blockwareDefinition.Discretebroadcastlist;

            if (list.Count < maxBytes)
            {
                do
                {
                    list.Add(0);
                } while (list.Count < maxBytes);
            }

            if (list.ToArray().Length > maxBytes)
            {
                System.Windows.MessageBox.Show("Exceeds Max Discrete NodeNet Limit\nMax Allowed : " + GlobalVariables.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE + "\nAttempted amount : " + list.ToArray().Length / 2, "Exceeded Max Discrete NodeNet limit", System.Windows.MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCItem(list.ToArray(), CRC16.CRCrev16(list.ToArray()));
        }

        /// <summary>
        /// Same as the discrete broadcast list, using the analog limit and the analog list from
        /// BlockwareDefinitions.
        /// </summary>
        private FSCItem BuildAnalogBroadcastList(BlockwareDefinitions blockwareDefinition)
        {
            int maxBytes = GlobalVariables.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE * GlobalVariables.BROADCAST_ITEM_BYTES;

            List<byte> list = blockwareDefinition.Analogbroadcastlist;

            if (list.Count < maxBytes)
            {
                do
                {
                    list.Add(0);
                } while (list.Count < maxBytes);
            }

            if (list.ToArray().Length > maxBytes)
            {
                System.Windows.MessageBox.Show("Exceeds Max Analog NodeNet Limit\nMax Allowed : " + GlobalVariables.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE + "\nAttempted amount : " + list.ToArray().Length / 2, "Exceeded Max Analog NodeNet limit", System.Windows.MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCItem(list.ToArray(), CRC16.CRCrev16(list.ToArray()));
        }

        /// <summary>
        /// Writes each start position as a 16-bit word, low byte first, and pads to 20 bytes (10
        /// words). For example, positions {0, 300} give 00 00 2C 01 followed by 16 zero bytes. Bits
        /// above 16 are dropped, and more than 10 positions clear the flag.
        /// </summary>
        private FSCItem BuildAnalogRemoteStart(BlockwareDefinitions blockwareDefinition)
        {
            int maxBytes = 20;

            List<int> startPosList = blockwareDefinition.AnalogRemoteStart;

            List<byte> list = new List<byte>();

            foreach (var pos in startPosList)
            {
                list.Add((byte)(pos & 0xFF));
                list.Add((byte)(pos >> 8));
            }

            if (list.Count < maxBytes)
            {
                do
                {
                    list.Add(0);
                } while (list.Count < maxBytes);
            }

            if (list.ToArray().Length > maxBytes)
            {
                System.Windows.MessageBox.Show("Exceeds analogRemoteStart Limit\nMax Allowed : " + 10 + "\nAttempted amount : " + list.ToArray().Length / 2, "Exceeded analogRemoteStart limit", System.Windows.MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCItem(list.ToArray(), CRC16.CRCrev16(list.ToArray()));

        }

        /// <summary>
        /// Same encoding and 10-word limit as BuildAnalogRemoteStart, using the discrete start
        /// positions.
        /// </summary>
        private FSCItem BuildDiscreteRemoteStart(BlockwareDefinitions blockwareDefinition)
        {
            int maxBytes = 20;

            List<int> startPosList = blockwareDefinition.DiscreteRemoteStart;

            List<byte> list = new List<byte>();

            foreach (var pos in startPosList)
            {
                list.Add((byte)(pos & 0xFF));
                list.Add((byte)(pos >> 8));
            }

            if (list.Count < maxBytes)
            {
                do
                {
                    list.Add(0);
                } while (list.Count < maxBytes);
            }

            if (list.ToArray().Length > maxBytes)
            {
                System.Windows.MessageBox.Show("Exceeds discreteRemoteStart Limit\nMax Allowed : " + 10 + "\nAttempted amount : " + list.ToArray().Length / 2, "Exceeded discreteRemoteStart limit", System.Windows.MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCItem(list.ToArray(), CRC16.CRCrev16(list.ToArray()));
        }

        /// <summary>
        /// The sequence uses one byte per block, since its byte length is compared directly with
        /// MAX_NUM_BLOCKS. It is not padded, so the section length follows the block count. The CRC
        /// is also written to the console.
        /// </summary>
        private FSCItem BuildBlockSequence(BlockwareDefinitions blockwareDefinition)
        {
            int maxBlocks = GlobalVariables.MAX_NUM_BLOCKS;

            List<byte> list = blockwareDefinition.blockwareFunctionSequence;

            if (list.ToArray().Length > maxBlocks)
            {
                System.Windows.MessageBox.Show("Exceeds Max Block Limit\nMax Allowed : " + maxBlocks + "\nAttempted amount : " + list.ToArray().Length, "Exceeded max block limit", System.Windows.MessageBoxButton.OK);
                _isValidCRC = false;
            }

            Console.WriteLine(BelviLia.CRC16.CRCrev16(list.ToArray()));

            return new FSCItem(list.ToArray(), CRC16.CRCrev16(list.ToArray()));
        }

        /// <summary>
        /// Encodes one 16-bit word per holding register from 400001 to 400000+MAX_MODBUS_REGISTERS.
        /// Each map entry holds node, local/remote flag, block number and item number as strings.
        /// Convert.ToInt16 throws on text that is not numeric. Addresses with no entry, and remote
        /// entries whose block is not found, stay 0. A readable map is also written to
        /// Registermap.txt in a folder under the user's application-data folder.
        /// </summary>
        private FSCItem BuildModbusRegisters(BlockwareDefinitions blockwareDefinition)
        {  

            string appDataPath = System.Environment.GetFolderPath(
                                      System.Environment.SpecialFolder.ApplicationData);

            string folderPath = string.Format("{0}\\{1}", appDataPath, "Contoso Controls");
            if (!System.IO.Directory.Exists(folderPath))
            {
                System.IO.Directory.CreateDirectory(folderPath);
            }

            string path = folderPath + "\\Registermap.txt";

            string contents = null;
            List<string> text = new List<string>();

            int maxBytes = GlobalVariables.MAX_MODBUS_REGISTERS * 2;
            // Slot 0 is never used, so slot ii matches register offset ii. The output loop reads
            // slots 1 to MAX.
            UInt16[] modRegBytes = new UInt16[GlobalVariables.MAX_MODBUS_REGISTERS + 1];

            var modbusRegisters = nmtoUse.MDBList.FSCmodbusRegisters;


            for (uint ii = 1; ii <= GlobalVariables.MAX_MODBUS_REGISTERS; ii++)
            {
                // Map keys include the 400000 base. For example, ii 5 looks up 400005.
                uint kk = 400000 + ii;
                if (modbusRegisters.ContainsKey(kk))
                {

                    string[] modVal = modbusRegisters[kk];

                    // Local word layout: bit 15 is the local/remote flag, bits 6 to 14 hold the
                    // block number and bits 0 to 5 hold the item number. For example, flag 0,
                    // block 3 and item 2 give 3<<6 + 2 = 194 (0x00C2), which is stored as C2 00.
                    // Block numbers above 511 spill into bit 15, and item numbers wrap modulo 64.
                    if (Convert.ToInt16(modVal[0]) == _node.NodeNumber)
                    {

                        UInt16 localRemotebit = (UInt16)((Convert.ToInt16(modVal[1])) << 15 & 0x8000);

                        UInt16 bnumshift = (UInt16)((Convert.ToInt16(modVal[2])) << 6);

                        UInt16 inumshift = (UInt16)((Convert.ToInt16(modVal[3])) & 0x3F);

                        UInt16 finalintteger = (UInt16)(bnumshift + inumshift);

                        finalintteger = (UInt16)(finalintteger + localRemotebit);

                        modRegBytes[ii] = finalintteger;

                        text.Add("Address : " + kk + " Node : " + modVal[0] + " Local/Remote : " + modVal[1] + " Block Number : " + modVal[2] + " Item Number : " + modVal[3]);

                    }
                    else
                    {

                        // For another node, the block is looked up in that node's numbered list.
                        // Only when it exists is the register encoded as a remote reference.
                        VisualBlock targetBlock = nmtoUse.Nodes[(Convert.ToInt16(modVal[0]))].BlockNumberList.FindBlockNumber(Convert.ToInt16(modVal[2]));

                        if (targetBlock != null)
                        {


                            // Both branches build the same word.
                            if (targetBlock.Inputs.Count < Convert.ToInt16(modVal[3]) + 1)
                            {
                                // Remote word layout: bit 15 is set, bits 4 to 14 hold the entry's
                                // index in AnalogRemote and bits 0 to 3 hold array type 8. For
                                // example, index 5 gives 0x8000 + 5<<4 + 8 = 0x8058, stored as 58
                                // 80.
                                int remoteArrayType = 8;
                                int remoteOffset = 0;
                                // Overwrites the flag in the array held by the shared Modbus map.
                                // The log line and any later reader of that entry therefore see
                                // "1".
                                modVal[1] = "1";
                                
                                var anarem = blockwareDefinition.AnalogRemote.ToArray();
                                for (int i = 0; i < anarem.Length; i++)
                                {
                                    // Matches names of the form N2.B14.It3. The last match wins,
                                    // and with no match the index stays 0, the same as the first
                                    // entry.
                                    if (anarem[i] == ("N" + modVal[0] + ".B" + modVal[2] + ".It" + modVal[3]))
                                    {
                                        remoteOffset = i;
                                    }
                                }

                                UInt16 localRemotebit = (UInt16)((Convert.ToInt16(modVal[1])) << 15 & 0x8000);

                                UInt16 bnumshift = (UInt16)((remoteOffset) << 4);

                                UInt16 inumshift = (UInt16)(remoteArrayType);

                                UInt16 finalintteger = (UInt16)(bnumshift + inumshift);

                                finalintteger = (UInt16)(finalintteger + localRemotebit);

                                modRegBytes[ii] = finalintteger;

                                text.Add("Address : " + kk + " Node : " + modVal[0] + " Local/Remote : " + modVal[1] + " Offset : " + remoteOffset + " Array : " + remoteArrayType);

                            }

                            else
                            {
                                int remoteArrayType = 8;
                                int remoteOffset = 0;
                                modVal[1] = "1";
                                var anarem = blockwareDefinition.AnalogRemote.ToArray();

                                for (int i = 0; i < anarem.Length; i++)
                                {
                                    if (anarem[i] == ("N" + modVal[0] + ".B" + modVal[2] + ".It" + modVal[3]))
                                    {
                                        remoteOffset = i;
                                    }
                                }

                                UInt16 localRemotebit = (UInt16)((Convert.ToInt16(modVal[1])) << 15 & 0x8000);

                                UInt16 bnumshift = (UInt16)((remoteOffset) << 4);

                                UInt16 inumshift = (UInt16)(remoteArrayType);

                                UInt16 finalintteger = (UInt16)(bnumshift + inumshift);

                                finalintteger = (UInt16)(finalintteger + localRemotebit);

                                modRegBytes[ii] = finalintteger;

                                text.Add("Address : " + kk + " Node : " + modVal[0] + " Local/Remote : " + modVal[1] + " Offset : " + remoteOffset + " Array : " + remoteArrayType);

                            }

                        }

                    }
                }
                else
                {
                    modRegBytes[ii] = 0x0;
                }
            }

            // Always MAX_MODBUS_REGISTERS words, low byte first, taken from slots 1 to MAX.
            List<byte> outList = new List<byte>();
            for (int iii = 0; iii < modRegBytes.Length - 1; iii++)
            {
                outList.Add((byte)(modRegBytes[iii + 1] & 0xFF));
                outList.Add((byte)(modRegBytes[iii + 1] >> 8));
            }

            if (outList.ToArray().Length > maxBytes)
            {
                System.Windows.MessageBox.Show("Exceeds Max Modbus Register Limit\nMax Allowed : " + maxBytes / 2 + "\nAttempted amount : " + outList.ToArray().Length / 2, "Exceeded Max Modbus Register Limit", System.Windows.MessageBoxButton.OK);
                _isValidCRC = false;
            }

            // Joins one line per encoded register. Registers that are not encoded produce no line.
            contents += string.Join("\n", text.ToArray());

            FileIO.WriteToTextFile(path, contents);

            return new FSCItem(outList.ToArray(), CRC16.CRCrev16(outList.ToArray()));
        }

        /// <summary>
        /// Same encoding as BuildModbusRegisters, with these differences: coil keys run from 1 to
        /// MAX_MODBUS_COILS with no base, remote entries use array type 7 and look up
        /// DiscreteRemote, and the log goes to Coilmap.txt. The section holds two bytes per coil.
        /// </summary>
        private FSCItem BuildModbusCoils(BlockwareDefinitions blockwareDefinition)
        {

            string appDataPath = System.Environment.GetFolderPath(
                                      System.Environment.SpecialFolder.ApplicationData);

            string folderPath = string.Format("{0}\\{1}", appDataPath, "Contoso Controls");
            if (!System.IO.Directory.Exists(folderPath))
            {
                System.IO.Directory.CreateDirectory(folderPath);
            }

            string path = folderPath + "\\Coilmap.txt";

            string contents = null;
            List<string> text = new List<string>();

            int maxBytes = GlobalVariables.MAX_MODBUS_COILS * 2;

            var modbusCoils = nmtoUse.MDBList.FSCmodbusCoils;


            UInt16[] modRegBytes = new UInt16[GlobalVariables.MAX_MODBUS_COILS + 1];

            for (uint ii = 1; ii <= GlobalVariables.MAX_MODBUS_COILS; ii++)
            {
                // Coil numbers are used directly as map keys. For example, ii 12 looks up key 12.
                uint kk = ii;
                if (modbusCoils.ContainsKey(kk))
                {

                    string[] modVal = modbusCoils[kk];

                    if (Convert.ToInt16(modVal[0]) == _node.NodeNumber)
                    {

                        UInt16 localRemotebit = (UInt16)((Convert.ToInt16(modVal[1])) << 15 & 0x8000);

                        UInt16 bnumshift = (UInt16)((Convert.ToInt16(modVal[2])) << 6);

                        UInt16 inumshift = (UInt16)((Convert.ToInt16(modVal[3])) & 0x3F);

                        UInt16 finalintteger = (UInt16)(bnumshift + inumshift);

                        finalintteger = (UInt16)(finalintteger + localRemotebit);

                        modRegBytes[ii] = finalintteger;

                        text.Add("Address : " + kk + " Node : " + modVal[0] + " Local/Remote : " + modVal[1] + " Block Number : " + modVal[2] + " Item Number : " + modVal[3]);

                    }
                    else
                    {

                        VisualBlock targetBlock = nmtoUse.Nodes[(Convert.ToInt16(modVal[0]))].BlockNumberList.FindBlockNumber(Convert.ToInt16(modVal[2]));

                        if (targetBlock != null)
                        {

                            if (targetBlock.Inputs.Count < Convert.ToInt16(modVal[3]) + 1)
                            {
                                // Remote coil word: 0x8000 + index<<4 + 7. For example, index 2
                                // gives 0x8027, stored as 27 80.
                                int remoteArrayType = 7;
                                int remoteOffset = 0;
                                modVal[1] = "1";

                                var disrem = blockwareDefinition.DiscreteRemote.ToArray();
                                for (int i = 0; i < disrem.Length; i++)
                                {
                                    if (disrem[i] == ("N" + modVal[0] + ".B" + modVal[2] + ".It" + modVal[3]))
                                    {
                                        remoteOffset = i;
                                    }
                                }


                                UInt16 localRemotebit = (UInt16)((Convert.ToInt16(modVal[1])) << 15 & 0x8000);

                                UInt16 bnumshift = (UInt16)((remoteOffset) << 4);

                                UInt16 inumshift = (UInt16)(remoteArrayType);

                                UInt16 finalintteger = (UInt16)(bnumshift + inumshift);

                                finalintteger = (UInt16)(finalintteger + localRemotebit);

                                modRegBytes[ii] = finalintteger;

                                text.Add("Address : " + kk + " Node : " + modVal[0] + " Local/Remote : " + modVal[1] + " Offset : " + remoteOffset + " Array : " + remoteArrayType);

                            }

                            else
                            {
                                int remoteArrayType = 7;
                                int remoteOffset = 0;
                                modVal[1] = "1";
                                var disrem = blockwareDefinition.DiscreteRemote.ToArray();

                                for (int i = 0; i < disrem.Length; i++)
                                {
                                    if (disrem[i] == ("N" + modVal[0] + ".B" + modVal[2] + ".It" + modVal[3]))
                                    {
                                        remoteOffset = i;
                                    }
                                }

                                UInt16 localRemotebit = (UInt16)((Convert.ToInt16(modVal[1])) << 15 & 0x8000);

                                UInt16 bnumshift = (UInt16)((remoteOffset) << 4);

                                UInt16 inumshift = (UInt16)(remoteArrayType);

                                UInt16 finalintteger = (UInt16)(bnumshift + inumshift);

                                finalintteger = (UInt16)(finalintteger + localRemotebit);

                                modRegBytes[ii] = finalintteger;

                                text.Add("Address : " + kk + " Node : " + modVal[0] + " Local/Remote : " + modVal[1] + " Offset : " + remoteOffset + " Array : " + remoteArrayType);

                            }

                        }

                    }
                }
                else
                {
                    modRegBytes[ii] = 0x0;
                }
            }

            List<byte> outList = new List<byte>();
            for (int iii = 0; iii < modRegBytes.Length - 1; iii++)
            {
                outList.Add((byte)(modRegBytes[iii + 1] & 0xFF));
                outList.Add((byte)(modRegBytes[iii + 1] >> 8));
            }

            if (outList.ToArray().Length > maxBytes)
            {
                System.Windows.MessageBox.Show("Exceeds Max Coil Limit\nMax Allowed : " + maxBytes / 2 + "\nAttempted amount : " + outList.ToArray().Length / 2, "Exceeded Max Coil Limit", System.Windows.MessageBoxButton.OK);
                _isValidCRC = false;
            }

            contents += string.Join("\n", text.ToArray());

            FileIO.WriteToTextFile(path, contents);

            return new FSCItem(outList.ToArray(), CRC16.CRCrev16(outList.ToArray()));
        }

        /// <summary>
        /// Parses each value as a 32-bit integer and writes it as four bytes, low byte first. For
        /// example, "-2" becomes FE FF FF FF. Text that is not numeric, or out of range, throws.
        /// The list is zero-padded to the item set's limit. More values than the limit clear the
        /// flag and are reported as byte count divided by four.
        /// </summary>
        private FSCItem BuildAnalogRetentive(BlockwareDefinitions blockwareDefinition)
        {
            int numInts = ((FSCItemSet)ItemDef).MAX_ANALOG_RETENTIVE;
            int maxBytes = numInts * ((FSCItemSet)ItemDef).RETENTIVE_ANALOG_BYTES;

            List<string> analogRetentiveValue = blockwareDefinition.AnalogRetentiveValue;
            List<byte> list = new List<byte>();
            foreach (var val in analogRetentiveValue)
            {
                int number = Convert.ToInt32(val);
                list.Add((byte)(number & 0xFF));
                list.Add((byte)((number >> 8) & 0xFF));
                list.Add((byte)((number >> 16) & 0xFF));
                list.Add((byte)((number >> 24)));
            }

            if (list.Count < maxBytes)
            {
                do
                {
                    list.Add(0);
                } while (list.Count < maxBytes);
            }

            if (list.Count > maxBytes)
            {
                System.Windows.MessageBox.Show("Exceeds max analog parameter values\nMax Allowed : " + numInts + "\nAttempted amount : " + list.Count / 4, "Exceeded Max Analog Parameter Values", System.Windows.MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCItem(list.ToArray(), CRC16.CRCrev16(list.ToArray()));
        }

        /// <summary>
        /// Same as BuildAnalogRetentive, but the count and the byte size come from GlobalVariables
        /// rather than from the item set.
        /// </summary>
        private FSCItem BuildAnalogRetentiveVolatile(BlockwareDefinitions blockwareDefinition)
        {
            int numInts = GlobalVariables.MAX_ANALOG_RETENTIVE_VOLATILE;
            int maxBytes = numInts * GlobalVariables.VOLATILE_ANALOG_BYTES;

            List<string> analogRetentiveVolatileValue = blockwareDefinition.AnalogRetentiveVolatileValue;
            List<byte> list = new List<byte>();
            foreach (var val in analogRetentiveVolatileValue)
            {
                int number = Convert.ToInt32(val);
                list.Add((byte)(number & 0xFF));
                list.Add((byte)((number >> 8) & 0xFF));
                list.Add((byte)((number >> 16) & 0xFF));
                list.Add((byte)((number >> 24)));
            }

            if (list.Count < maxBytes)
            {
                do
                {
                    list.Add(0);
                } while (list.Count < maxBytes);
            }

            if (list.Count > maxBytes)
            {
                System.Windows.MessageBox.Show("Exceeds max analog parameter values\nMax Allowed : " + numInts + "\nAttempted amount : " + list.Count / 4, "Exceeded Max Analog Parameter Values", System.Windows.MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCItem(list.ToArray(), CRC16.CRCrev16(list.ToArray()));
        }

        /// <summary>
        /// Packs the "1"/"0" strings into bits, lowest bit first. For example, "1","0","1" is
        /// padded to eight entries and becomes byte 0x05. Any string other than "1" counts as 0.
        /// Padding is added in place to the list owned by BlockwareDefinitions.
        /// </summary>
        private FSCItem BuildDiscreteRetentive(BlockwareDefinitions blockwareDefinition)
        {
            int numBits = GlobalVariables.MAX_DISCRETE_RETENTIVE;

            // The byte count passes through double and Int16, so a fractional product is rounded.
            // A product above 32767 throws OverflowException.
            int maxBytes = Convert.ToInt16(Convert.ToDouble(numBits) * GlobalVariables.RETENTIVE_DISCRETE_BYTES);

            List<string> discreteRetentiveValue = blockwareDefinition.DiscreteRetentiveValue;

            if (discreteRetentiveValue.Count % 8 != 0)
            {
                do
                {
                    discreteRetentiveValue.Add("0");
                } while (discreteRetentiveValue.Count % 8 != 0);
            }

            List<bool> bool_list = new List<bool>();
            foreach (var item in discreteRetentiveValue)
            {
                if (item == "1")
                {
                    bool_list.Add(true);
                }
                else
                {
                    bool_list.Add(false);
                }
            }

            bool[] values = bool_list.ToArray();

            // Rounds the bit count up to whole bytes. After the padding above, the count is always
            // a multiple of 8.
            int numBytes = values.Length / 8;
            if (values.Length % 8 != 0)
            {
                numBytes += 1;
            }

            byte[] b = new byte[maxBytes];

            int bitNumber = 0, byteNumber = 0;

            // When there are more bits than fit, nothing is packed and the section stays all zero.
            // The limit check further down then clears the valid flag.
            if (numBytes <= maxBytes)
            {
                // Fills bytes in order, moving to the next byte after every eighth bit. For
                // example, 16 values fill b[0] and b[1].
                for (int ii = 0; ii < values.Length; ii++)
                {
                    if (values[ii])
                    {
                        b[byteNumber] |= (byte)(1 << (bitNumber));
                    }
                    bitNumber++;

                    if (bitNumber == 8)
                    {
                        bitNumber = 0;
                        byteNumber++;
                    }
                }

                // The new array is already zero. This loop clears from the first byte past the
                // packed data to the end, and is skipped when the data fills the array exactly.
                if (byteNumber < maxBytes)
                {
                    do
                    {
                        b[byteNumber] = 0;
                        byteNumber++;
                    } while (byteNumber < maxBytes);
                }
            }

            if (numBytes > maxBytes)
            {
                System.Windows.MessageBox.Show("Exceeds Max Discrete Parameter limit\nMax Allowed : " + numBits + "\nAttempted amount : " + values.Length, "Exceeded max discrete parameter limit", System.Windows.MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCItem(b, CRC16.CRCrev16(b));
        }

        /// <summary>
        /// Same packing and limits as BuildDiscreteRetentive, using the volatile values and the
        /// volatile size constants.
        /// </summary>
        private FSCItem BuildDiscreteRetentiveVolatile(BlockwareDefinitions blockwareDefinition)
        {
            int numBits = GlobalVariables.MAX_DISCRETE_RETENTIVE_VOLATILE;

            int maxBytes = Convert.ToInt16(Convert.ToDouble(numBits) * GlobalVariables.VOLATILE_DISCRETE_BYTES);

            List<string> discreteRetentiveVolatileValue = blockwareDefinition.DiscreteRetentiveVolatileValue;

            if (discreteRetentiveVolatileValue.Count % 8 != 0)
            {
                do
                {
                    discreteRetentiveVolatileValue.Add("0");
                } while (discreteRetentiveVolatileValue.Count % 8 != 0);
            }

            List<bool> bool_list = new List<bool>();
            foreach (var item in discreteRetentiveVolatileValue)
            {
                if (item == "1")
                {
                    bool_list.Add(true);
                }
                else
                {
                    bool_list.Add(false);
                }
            }

            bool[] values = bool_list.ToArray();

            int numBytes = values.Length / 8;
            if (values.Length % 8 != 0)
            {
                numBytes += 1;
            }

            byte[] b = new byte[maxBytes];

            int bitNumber = 0, byteNumber = 0;

            if (numBytes <= maxBytes)
            {
                for (int ii = 0; ii < values.Length; ii++)
                {
                    if (values[ii])
                    {
                        b[byteNumber] |= (byte)(1 << (bitNumber));
                    }
                    bitNumber++;

                    if (bitNumber == 8)
                    {
                        bitNumber = 0;
                        byteNumber++;
                    }
                }

                if (byteNumber < maxBytes)
                {
                    do
                    {
                        b[byteNumber] = 0;
                        byteNumber++;
                    } while (byteNumber < maxBytes);
                }
            }

            if (numBytes > maxBytes)
            {
                System.Windows.MessageBox.Show("Exceeds Max Discrete Volatile Parameter limit\nMax Allowed : " + numBits + "\nAttempted amount : " + values.Length, "Exceeded max discrete volatile parameter limit", System.Windows.MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCItem(b, CRC16.CRCrev16(b));
        }

        /// <summary>
        /// Pads the input-connection bytes from BlockwareDefinitions in place with zeros up to
        /// MAX_BLOCK_INPUTS times INPUT_BYTES. A longer list keeps its full length, is reported as
        /// byte count divided by two, and clears the flag.
        /// </summary>
        private FSCItem BuildInputConnections(BlockwareDefinitions blockwareDefinition)
        {
            int numInputs = GlobalVariables.MAX_BLOCK_INPUTS;
            int maxBytes = numInputs * GlobalVariables.INPUT_BYTES;

            List<byte> list = blockwareDefinition.InputConnections;

            if (list.Count < maxBytes)
            {
                do
                {
                    list.Add(0);
                } while (list.Count < maxBytes);
            }

            if (list.ToArray().Length > maxBytes)
            {
                System.Windows.MessageBox.Show("Exceeds Max Connections between blocks\nMax Allowed : " + numInputs + "\nAttempted amount : " + list.ToArray().Length / 2, "Exceeded max connections between blocks", System.Windows.MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCItem(list.ToArray(), CRC16.CRCrev16(list.ToArray()));
        }

        /// <summary>
        /// Writes every named header field as a 16-bit value, low byte first, at byte 2*ii. Entries
        /// the switch does not name keep their previous bytes. The ConfigCRC slot is zeroed and its
        /// position noted. The header CRC is then computed with those two bytes removed and stored
        /// in that slot. With no ConfigCRC entry, the slot defaults to bytes 0 and 1.
        /// </summary>
        private void CalculateCRC(FSCItemSet itemSet)
        {
            UInt16 firmwareMajor = (UInt16)GlobalVariables.FIRMWARE_MAJOR_VERSION;
            UInt16 firmwareMinor = (UInt16)GlobalVariables.FIRMWARE_MINOR_VERSION;
            UInt16 blockwareMajor = (UInt16)GlobalVariables.BLOCKWARE_MAJOR_VERSION;
            UInt16 blockwareMinor = (UInt16)GlobalVariables.BLOCKWARE_MINOR_VERSION;
            // Only the first compatible hardware version goes into the header.
            UInt16 hardware = (UInt16)GlobalVariables.COMPATIBLE_HARDWARE_VERSIONS[0];
            UInt16 memoryMap = (UInt16)GlobalVariables.MEMORY_MAP_VERSION;
            UInt16 productCode = (UInt16)GlobalVariables.PRODUCT_CODE;
            // Counts the nodes in the dictionary; this is not the highest node number. Three nodes
            // numbered 0, 4 and 7 give 3.
            UInt16 numNodes = (UInt16)(_nodes.Count);
            UInt16 globalID = (UInt16)GlobalVariables.newglobalID;
            UInt16 nodeNumber = (UInt16)(_node.NodeNumber);

            int crcPosition = 0;
            for (int ii = 0; ii < itemSet.CONFIG_INFO_FORMAT.Length; ii++)
            {
                if (ii < itemSet.CONFIG_INFO_FORMAT.Length)
                {
                    switch (itemSet.CONFIG_INFO_FORMAT[ii])
                    {
                        case "ConfigCRC":
                            crcPosition = ii * 2;
                            ConfigData[(ii * 2)] = 0;
                            ConfigData[(ii * 2) + 1] = 0;
                            break;
                        case "ConfigFirmwareMajorVersion":
                            ConfigData[(ii * 2)] = (byte)(firmwareMajor & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(firmwareMajor >> 8);

                            break;
                        case "ConfigFirmwareMinorVersion":
                            ConfigData[(ii * 2)] = (byte)(firmwareMinor & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(firmwareMinor >> 8);
                            break;
                        case "ConfigBlockwareMajorVersion":
                            ConfigData[(ii * 2)] = (byte)(blockwareMajor & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(blockwareMajor >> 8);
                            break;
                        case "ConfigBlockwareMinorVersion":
                            ConfigData[(ii * 2)] = (byte)(blockwareMinor & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(blockwareMinor >> 8);
                            break;
                        case "ConfigHardwareVersion":
                            ConfigData[(ii * 2)] = (byte)(hardware & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(hardware >> 8);

                            break;
                        case "ConfigMemoryMapVersion":
                            ConfigData[(ii * 2)] = (byte)(memoryMap & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(memoryMap >> 8);
                            break;
                        case "ConfigProductCode":
                            ConfigData[(ii * 2)] = (byte)(productCode & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(productCode >> 8);
                            break;
                        case "ConfigNumberOfNodes":
                            ConfigData[(ii * 2)] = (byte)(numNodes & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(numNodes >> 8);
                            break;
                        case "ConfigNodeNumber":
                            ConfigData[(ii * 2)] = (byte)(nodeNumber & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(nodeNumber >> 8);
                            break;
                        case "ConfigGlobalID":
                            ConfigData[(ii * 2)] = (byte)(globalID & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(globalID >> 8);
                            break;
                        // The section CRCs copied here are the ones stored when each FSCItem was
                        // created, so every section must be built before this method runs.
                        case "NameCRC":
                            ConfigData[(ii * 2)] = (byte)(BlockwareName.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(BlockwareName.CRC >> 8);
                            break;
                        case "BlockListCRC":
                            ConfigData[(ii * 2)] = (byte)(BlockSequence.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(BlockSequence.CRC >> 8);
                            break;
                        case "ModbusRegistersCRC":
                            ConfigData[(ii * 2)] = (byte)(ModbusRegisters.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(ModbusRegisters.CRC >> 8);
                            break;
                        case "ModbusCoilsCRC":
                            ConfigData[(ii * 2)] = (byte)(ModbusCoils.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(ModbusCoils.CRC >> 8);
                            break;
                        case "AnalogRetentiveCRC":
                            ConfigData[(ii * 2)] = (byte)(AnalogRetentive.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(AnalogRetentive.CRC >> 8);
                            break;
                        case "AnalogRetentiveVolatileCRC":
                            ConfigData[(ii * 2)] = (byte)(AnalogRetentiveVolatile.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(AnalogRetentiveVolatile.CRC >> 8);
                            break;
                        case "DiscreteRetentiveCRC":
                            ConfigData[(ii * 2)] = (byte)(DiscreteRetentive.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(DiscreteRetentive.CRC >> 8);
                            break;
                        case "DiscreteRetentiveVolatileCRC":
                            ConfigData[(ii * 2)] = (byte)(DiscreteRetentiveVolatile.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(DiscreteRetentiveVolatile.CRC >> 8);
                            break;
                        case "InputsCRC":
                            ConfigData[(ii * 2)] = (byte)(InputConnections.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(InputConnections.CRC >> 8);
                            break;
                        case "SystemParametersCRC":
                            ConfigData[(ii * 2)] = (byte)(SystemParameters.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(SystemParameters.CRC >> 8);
                            break;
                        case "AnalogBroadcastListCRC":
                            ConfigData[(ii * 2)] = (byte)(AnalogBroadcastList.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(AnalogBroadcastList.CRC >> 8);
                            break;
                        case "DiscreteBroadcastListCRC":
                            ConfigData[(ii * 2)] = (byte)(DiscreteBroadcastList.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(DiscreteBroadcastList.CRC >> 8);
                            break;
                        case "RemoteAnalogStartsCRC":
                            ConfigData[(ii * 2)] = (byte)(RemoteAnalogStart.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(RemoteAnalogStart.CRC >> 8);
                            break;
                        case "RemoteDiscreteStartsCRC":
                            ConfigData[(ii * 2)] = (byte)(RemoteDiscreteStart.CRC & 0xFF);
                            ConfigData[(ii * 2) + 1] = (byte)(RemoteDiscreteStart.CRC >> 8);
                            break;
                    }
                }
            }

            // The CRC input is the header minus the two CRC bytes. For example, a 10-byte header
            // with ConfigCRC at entry 1 (byte 2) uses bytes 0, 1 and 4 to 9, which is 8 bytes.
            byte[] dataToCalcCRCvalue = new byte[ConfigData.Length - 2];

            for (int ii = 0; ii < crcPosition; ii++)
            {
                dataToCalcCRCvalue[ii] = ConfigData[ii];
            }

            for (int ii = crcPosition; ii < ConfigData.Length - 2; ii++)
            {
                dataToCalcCRCvalue[ii] = ConfigData[ii + 2];
            }

            UInt16 crc = CRC16.CRCrev16(dataToCalcCRCvalue);

            // The CRC is stored low byte first, like every other header field.
            ConfigData[crcPosition] = (byte)(crc & 0xFF);
            ConfigData[crcPosition + 1] = (byte)(crc >> 8);
        }

        /// <summary>
        /// Reads product code, node count, node number and global ID from their header slots.
        /// BitConverter uses the machine's byte order, which matches the low-byte-first layout on
        /// little-endian hosts. A header shorter than the format needs throws
        /// IndexOutOfRangeException.
        /// </summary>
        private void FindConfigInfo(byte[] config)
        {
            string[] format = ((FSCItemSet)ItemDef).CONFIG_INFO_FORMAT;

            for (int ii = 0; ii < format.Length; ii++)
            {
                if (ii < format.Length)
                {
                    switch (format[ii])
                    {
                        case "ConfigProductCode":
                            byte[] productCode = new byte[] { config[ii * 2], config[ii * 2 + 1] };
                            ProductCode = BitConverter.ToUInt16(productCode, 0);
                            break;
                        case "ConfigNumberOfNodes":
                            byte[] totalNodes = new byte[] { config[ii * 2], config[ii * 2 + 1] };
                            TotalNodes = BitConverter.ToUInt16(totalNodes, 0);
                            break;
                        case "ConfigNodeNumber":
                            byte[] nodeNumber = new byte[] { config[ii * 2], config[ii * 2 + 1] };
                            NodeNumber = BitConverter.ToUInt16(nodeNumber, 0);
                            break;
                        case "ConfigGlobalID":
                            byte[] globalID = new byte[] { config[ii * 2], config[ii * 2 + 1] };
                            GlobalID = BitConverter.ToUInt16(globalID, 0);
                            break;
                    }
                }
            }
        }
    }
}
