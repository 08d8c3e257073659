/*
 * Builds one controller node's binary configuration image and its section CRCs, or holds sections
 * read back from a device. The main constructor stores the node set and name and calls
 * RegenerateConfiguration. That method numbers blocks on the nodes, derives BlockwareDefinitions
 * and runs each Build method to turn those definitions into low-byte-first FSCItem sections, most
 * of them padded to a fixed size. CalculateCRC then writes a header whose slots carry each
 * section's CRC plus a CRC of the header itself. Builders that hit a limit show a dialog and clear
 * _isValidCRC, which IsCRCValid reports; read-back instances skip all rebuilding.
 */
using BelviLia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using VelvaVio.NewFileStructure;
using VelvaVio.NewFileStructure.Common;

namespace VelvaVio.FSCBufferObjects.OutBuffer
{
    /// <summary>
    /// Holds one node's sections as public FSCItem properties; the header layout and the system
    /// parameter layout come from string arrays on the FSCItemSet passed in, so slot order follows
    /// those arrays rather than fixed offsets.
    /// </summary>
    public class FSCConfigurationData
    {
        //===reference to other classes data lists
        Dictionary<int, FSCNode> _nodes;
        /// <summary>
        /// _nodes holds the nodes keyed by number and _node is the one being configured; only the
        /// main constructor sets them, so read-back instances leave both null.
        /// </summary>
        FSCNode _node;

        //===holders for holding latest version of the data
        byte[] _blockwareName;

        /// <summary>
        /// Reset to true at the start of each rebuild and set false by any builder or check that
        /// fails; it only means something after RegenerateConfiguration has run.
        /// </summary>
        bool _isValidCRC;
        /// <summary>
        /// True for instances made from device data; RegenerateConfiguration then does nothing, so
        /// the read-back sections are never overwritten.
        /// </summary>
        bool _isReadOnlyConfiguration;

        /// <summary>
        /// Field initialisers run before either constructor body, so App.Instance and its
        /// FSCNodeManager must exist before any instance is created; the modbus maps and the tag
        /// name check all go through this manager.
        /// </summary>
        FSCNodeManager nmtoUse = App.Instance.FSCNodeManager;

        /// <summary>
        /// Main constructor for making new data
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="node"></param>
        /// <param name="blockwareName"></param>
        public FSCConfigurationData(Dictionary<int, FSCNode> nodes, FSCNode node, byte[] blockwareName, FSCItemDef itemSet)
        {
            // Two bytes per CONFIG_INFO_FORMAT entry, since every header slot is a 16-bit value; a
            // 30-entry format gives a 60-byte header. The cast throws InvalidCastException if
            // itemSet is not an FSCItemSet.
            this.ConfigData = new byte[((FSCItemSet)itemSet).CONFIG_INFO_FORMAT.Length * 2];
            _nodes = nodes;
            _node = node;
            ItemDef = itemSet;
            _blockwareName = blockwareName;
            _isReadOnlyConfiguration = false;

            // Runs the full build right away, so constructing an instance can show dialogs and
            // write map files; it has to come after the fields above are set, because the build
            // reads _nodes, _node, ItemDef and _blockwareName.
            RegenerateConfiguration();
        }

        /// <summary>
        /// This constructor will be used to read the data back from the hardware
        /// </summary>
        /// <param name="configurationData"></param>
        /// <param name="blockwareName"></param>
        /// <param name="blockSequence"></param>
        /// <param name="discreteRetentive"></param>
        /// <param name="discreteRetentiveVolatile"></param>
        /// <param name="analogRetentive"></param>
        /// <param name="analogRetentiveVolatile"></param>
        /// <param name="inputConnections"></param>
        /// <param name="modbusRegisters"></param>
        /// <param name="modbusCoils"></param>
        /// <param name="broadcastList"></param>
        public FSCConfigurationData(byte[] configurationData, byte[] blockwareName, byte[] blockSequence,
            byte[] discreteRetentive, byte[] discreteRetentiveVolatile, byte[] analogRetentive, byte[] analogRetentiveVolatile,
            byte[] inputConnections, byte[] modbusRegisters, byte[] modbusCoils, byte[] analogBroadcastList, 
            byte[] discreteBroadcastList, byte[] remoteAnalogStart, byte[] remoteDiscreteStart, byte[] systemParameters, FSCItemDef itemSet)
        {
            // ConfigData is only sized here, not copied from configurationData; FindConfigInfo
            // pulls the product code, node count, node number and global ID out of
            // configurationData into properties instead. ItemDef must be set first because
            // FindConfigInfo reads its format.
            ConfigData = new byte[((FSCItemSet)itemSet).CONFIG_INFO_FORMAT.Length * 2];
            ItemDef = itemSet;
            FindConfigInfo(configurationData);

            // Marks the instance so RegenerateConfiguration, and with it IsCRCValid, leaves these
            // device sections untouched.
            _isReadOnlyConfiguration = true;

            // Each section keeps the device bytes as given and gets a CRC computed with the same
            // CRCrev16 the builders use, so a section built from the same bytes carries the same
            // CRC.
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
            SystemParameters = new FSCItem(systemParameters,CRC16.CRCrev16(systemParameters));
        }

        /// <summary>
        /// Triggers a full rebuild and returns whether every step passed. For read-back instances
        /// the rebuild returns at once, so this returns true; for editable instances it has the
        /// same side effects as construction, including dialogs and map files.
        /// </summary>
        public bool IsCRCValid()
        {
            _isValidCRC = true;
            RegenerateConfiguration();

            return _isValidCRC;
        }

        #region configuration format builders

        /// <summary>
        /// Rebuilds every section from the current node data in an order where each step's inputs
        /// already exist: block numbering, BlockwareDefinitions and modbus lists, the tag check,
        /// the sections, system parameters, and last the header CRC. Failures clear _isValidCRC
        /// rather than throw; a numbering error or bad tag names leave the earlier section
        /// properties in place and skip CalculateCRC.
        /// </summary>
        public void RegenerateConfiguration()
        {
            if (!_isReadOnlyConfiguration)
            {
                // Starts valid; every later failure only ever sets this to false.
                _isValidCRC = true;

                // The name CRC is taken over the raw name bytes and later fills the NameCRC header
                // slot.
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

                bool Error = false;
                // Numbers blocks for each node key from 0 to MAX_NUM_NODES - 1 that is present;
                // keys outside that range are skipped. A true result stops the loop early and
                // leaves later nodes unnumbered.
                for (int i = 0; i < GlobalVariables.MAX_NUM_NODES; i++)
                {
                    if (_nodes.ContainsKey(i))
                    {
                        Error = _nodes[i].BlockNumberList.MakeNumberedBlockLists(_nodes[i], ItemDef);
                    }
                    if (Error)
                        break;
                }
                // The current node is numbered again here and its result replaces Error, so this
                // call's result is what the check below tests.
                Error = _node.BlockNumberList.MakeNumberedBlockLists(_node, ItemDef);

                // A null numbered list or a numbering error skips the whole build and marks the
                // configuration invalid.
                if (_node.BlockNumberList.NumberedVisualBlockList != null && !Error)
                {
                        // Built before every Build method below, since each takes it as input.
                        BlockwareDefinitions = new BlockwareDefinitions(_nodes, _node, ItemDef);
                        // The modbus maps are rebuilt before BuildModbusRegisters and
                        // BuildModbusCoils read FSCmodbusRegisters and FSCmodbusCoils from this
                        // same manager.
                        nmtoUse.MDBList.createModbuslists();
                        bool tagNamesValid = nmtoUse.CheckTagNames();

                        // With invalid tag names no section is built and CalculateCRC is skipped.
                        if (tagNamesValid)
                        {
                            BlockwareDefinitions.textoutputBlockwareDefs();
                            // Each builder checks its own limit and may clear _isValidCRC, but the
                            // rest still run, so every limit problem raises its own dialog in one
                            // pass.
                            BlockSequence = BuildBlockSequence(BlockwareDefinitions);
                            AnalogRetentive = BuildAnalogRetentive(BlockwareDefinitions);
                            DiscreteRetentive = BuildDiscreteRetentive(BlockwareDefinitions);
                            AnalogRetentiveVolatile = BuildAnalogRetentiveVolatile(BlockwareDefinitions);
                            DiscreteRetentiveVolatile = BuildDiscreteRetentiveVolatile(BlockwareDefinitions);
                            RemoteDiscreteStart = BuildDiscreteRemoteStart(BlockwareDefinitions);
                            RemoteAnalogStart = BuildAnalogRemoteStart(BlockwareDefinitions);
                            AnalogBroadcastList = BuildAnalogBroadcastList(BlockwareDefinitions);
                            DiscreteBroadcastList = BuildDiscreteBroadcastList(BlockwareDefinitions);
                            InputConnections = BuildInputConnections(BlockwareDefinitions);
                            ModbusRegisters = BuildModbusRegisters(BlockwareDefinitions);
                            ModbusCoils = BuildModbusCoils(BlockwareDefinitions);
                            // When the value is 2 the user is asked once and the answer stored as
                            // 1 or 0, so later rebuilds skip the prompt. It has to be settled here
                            // because BuildSystemParameters chooses the tag list style from it.
                            if (GlobalVariables.IsNewStyleAlarmTags == 2)
                            {
                                var ans = MessageBox.Show("Are you using the new style Alarm Tags (Alarm scripts)?", "More Info Needed", MessageBoxButton.YesNo);
                                if (ans == MessageBoxResult.Yes)
                                    GlobalVariables.IsNewStyleAlarmTags = 1;
                                else
                                    GlobalVariables.IsNewStyleAlarmTags = 0;
                            }
                        

                            /******************************************************/
                            /* System Parameters must be built after the Tag List */
                            /******************************************************/
                            SystemParameters = BuildSystemParameters(_node, ((FSCItemSet)ItemDef).SYSTEM_PARAMETER_FORMAT);

                            // Runs last because the header slots hold every section's CRC,
                            // SystemParameters included.
                            CalculateCRC(ItemDef);
                        }
                        else
                        {
                            _isValidCRC = false;
                        }
                    
                }
                else
                {
                    // Reached when numbering failed or no numbered list exists.
                    _isValidCRC = false;
                }
            }
        }

        /// <summary>
        /// Builds a 16-byte section of eight 16-bit slots, low byte first, named by format. Entries
        /// past the eighth are ignored, and unknown names or missing entries give zero. A Baud of
        /// 9600 (0x2580) in slot 0 gives bytes 0x80, 0x25.
        /// </summary>
        FSCItem BuildSystemParameters(FSCNode node, string[] format)
        {
            List<byte> b = new List<byte>();

            ushort Baud = (ushort)node.Baud;
            ushort Parity = (ushort)node.Parity;
            ushort Mode = (ushort)node.Mode;
            ushort Address = (ushort)node.Address;
            ushort TagCRC;
            ushort reservedVal = 0;

            // The tag list style comes from IsNewStyleAlarmTags, passing true only when it is 0;
            // the tuple's Item2 is the tag list CRC stored in the ConfigTagCRC slot.
            TagCRC = FileHandler.BuildOITTagList(App.Instance.FSCNodeManager, FileHandler.FSCSystemTags, GlobalVariables.IsNewStyleAlarmTags == 0).Item2;

            // Exactly eight slots are written every time, so the section length does not depend on
            // the format length.
            for (int i = 0; i < 8; i++)
            {
                if (i < format.Length)
                {
                    switch (format[i])
                    {
                        case "COM1Baud":
                            b.Add((byte)(Baud & 0xFF));
                            b.Add((byte)(Baud >> 8));
                            break;

                        case "COM1Parity":
                            b.Add((byte)(Parity & 0xFF));
                            b.Add((byte)(Parity >> 8));
                            break;

                        case "COM1Mode":
                            b.Add((byte)(Mode & 0xFF));
                            b.Add((byte)(Mode >> 8));
                            break;

                        case "COM1Address":
                            b.Add((byte)(Address & 0xFF));
                            b.Add((byte)(Address >> 8));
                            break;

                        case "ConfigTagCRC":
                            b.Add((byte)(TagCRC & 0xFF));
                            b.Add((byte)(TagCRC >> 8));
                            break;
                        default:
                            b.Add((byte)(reservedVal & 0xFF));
                            b.Add((byte)(reservedVal >> 8));
                            break;

                    }
                }
                else
                {
                    b.Add((byte)(reservedVal & 0xFF));
                    b.Add((byte)(reservedVal >> 8));
                }
            }

            return new FSCItem(b.ToArray(), CRC16.CRCrev16(b.ToArray()));
        }

        /// <summary>
        /// Pads the discrete broadcast bytes with zeros up to MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE
        /// * BROADCAST_ITEM_BYTES, so the section has a fixed size; a longer list keeps its full
        /// length, is reported, and marks the configuration invalid.
        /// </summary>
        FSCItem BuildDiscreteBroadcastList(BlockwareDefinitions blockwareDefinition)
        {
            int maxSize = GlobalVariables.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE * GlobalVariables.BROADCAST_ITEM_BYTES;

            List<byte> b = blockwareDefinition.Discretebroadcastlist;

            if (b.Count < maxSize)
            {
                do
                {
                    b.Add((byte)0);
                } while (b.Count < maxSize);
            }

            // After padding the length equals maxSize unless the input was already longer, so this
            // only fires on overflow. The attempted amount shown is the byte count halved.
            if (b.ToArray().Length > maxSize)
            {
                MessageBox.Show("Exceeds Max Discrete NodeNet Limit" + "\nMax Allowed : " + GlobalVariables.MAX_DISCRETE_BROADCAST_ITEMS_PER_NODE.ToString() + "\nAttempted amount : " + (b.ToArray().Length / 2).ToString(), "Exceeded Max Discrete NodeNet limit", MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCConfigurationData.FSCItem(b.ToArray(), CRC16.CRCrev16(b.ToArray()));
        }

        /// <summary>
        /// Same padding and limit rule as the discrete list, using
        /// MAX_ANALOG_BROADCAST_ITEMS_PER_NODE.
        /// </summary>
        FSCItem BuildAnalogBroadcastList(BlockwareDefinitions blockwareDefinition)
        {
            int maxSize = GlobalVariables.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE * GlobalVariables.BROADCAST_ITEM_BYTES;

            List<byte> b = blockwareDefinition.Analogbroadcastlist;

            if (b.Count < maxSize)
            {
                do
                {
                    b.Add((byte)0);
                } while (b.Count < maxSize);
            }

            if (b.ToArray().Length > maxSize)
            {
                MessageBox.Show("Exceeds Max Analog NodeNet Limit" + "\nMax Allowed : " + GlobalVariables.MAX_ANALOG_BROADCAST_ITEMS_PER_NODE.ToString() + "\nAttempted amount : " + (b.ToArray().Length / 2).ToString(), "Exceeded Max Analog NodeNet limit", MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCConfigurationData.FSCItem(b.ToArray(), CRC16.CRCrev16(b.ToArray()));
        }

        /// <summary>
        /// Packs each analog remote start value into two bytes, low byte first, in a 20-byte
        /// section that holds ten values, the 10 shown in the dialog. Only bits 0 to 15 of each int
        /// are kept, so 70000 (0x11170) is stored as 0x70, 0x11.
        /// </summary>
        FSCItem BuildAnalogRemoteStart(BlockwareDefinitions blockwareDefinition)
        {
            /************************************************/
            /* If you change the number below you need to   */
            /* change the byte limit on the FlashMemo text  */
            /* halo file.                                   */
            /************************************************/
            int maxSize = 20;

            List<int> hold = blockwareDefinition.AnalogRemoteStart;
            List<byte> b = new List<byte>();
            foreach (int i in hold)
            {
                b.Add((byte)(i & 0xFF));
                b.Add((byte)(i >> 8));
            }

            // Short lists are zero-filled to 20 bytes; an eleventh value makes 22 bytes and
            // triggers the dialog below.
            if (b.Count < maxSize)
            {
                do
                {
                    b.Add((byte)0);
                } while (b.Count < maxSize);
            }

            if (b.ToArray().Length > maxSize)
            {
                MessageBox.Show("Exceeds analogRemoteStart Limit" + "\nMax Allowed : " + 10.ToString() + "\nAttempted amount : " + (b.ToArray().Length / 2).ToString(), "Exceeded analogRemoteStart limit", MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCConfigurationData.FSCItem(b.ToArray(), CRC16.CRCrev16(b.ToArray()));
        }

        /// <summary>
        /// Same packing and ten-value limit as BuildAnalogRemoteStart, applied to the discrete
        /// remote starts.
        /// </summary>
        FSCItem BuildDiscreteRemoteStart(BlockwareDefinitions blockwareDefinition)
        {
            /************************************************/
            /* If you change the number below you need to   */
            /* change the byte limit on the FlashMemo text  */
            /* halo file.                                   */
            /************************************************/
            int maxSize = 20;

            List<int> hold = blockwareDefinition.DiscreteRemoteStart;
            List<byte> b = new List<byte>();
            foreach (int i in hold)
            {
                b.Add((byte)(i & 0xFF));
                b.Add((byte)(i >> 8));
            }

            if (b.Count < maxSize)
            {
                do
                {
                    b.Add((byte)0);
                } while (b.Count < maxSize);
            }

            if (b.ToArray().Length > maxSize)
            {
                MessageBox.Show("Exceeds discreteRemoteStart Limit" + "\nMax Allowed : " + 10.ToString() + "\nAttempted amount : " + (b.ToArray().Length / 2).ToString(), "Exceeded discreteRemoteStart limit", MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCConfigurationData.FSCItem(b.ToArray(), CRC16.CRCrev16(b.ToArray()));
        }

        /// <summary>
        /// One byte per entry with no padding, so the section length and CRC change with the block
        /// count; more than MAX_NUM_BLOCKS entries is reported and marks the configuration invalid.
        /// </summary>
        FSCItem BuildBlockSequence(BlockwareDefinitions blockwareDefinition)
        {
            int maxSize = GlobalVariables.MAX_NUM_BLOCKS;

            List<byte> b = blockwareDefinition.blockwareFunctionSequence;


            if (b.ToArray().Length > maxSize)
            {
                MessageBox.Show("Exceeds Max Block Limit" + "\nMax Allowed : " + maxSize.ToString() + "\nAttempted amount : " + b.Count.ToString(), "Exceeded max block limit", MessageBoxButton.OK);
                _isValidCRC = false;
            }
            Console.WriteLine(BelviLia.CRC16.CRCrev16(b.ToArray()));
            return new FSCConfigurationData.FSCItem(b.ToArray(), CRC16.CRCrev16(b.ToArray()));
        }

        /// <summary>
        /// Encodes one 16-bit word per holding register 400001 to 400000 + MAX_MODBUS_REGISTERS
        /// from the manager's register map, and writes a readable list of the assigned registers to
        /// Registermap.txt in a folder under the user's roaming application data. Registers owned
        /// by this node store block and item numbers; registers of other nodes store an offset into
        /// the analog remote list.
        /// </summary>
        FSCItem BuildModbusRegisters(BlockwareDefinitions blockwareDefinition)
        {
            string RoamingFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string RoamingPath = string.Format("{0}\\{1}", RoamingFolderPath, "Brightline Controls");
            // Creates the folder when missing so the map file write below has a target.
            if (!Directory.Exists(RoamingPath))
            {
                Directory.CreateDirectory(RoamingPath);
            }

            string strVersionFile = RoamingPath + "\\Registermap.txt";
            string outputstring = null;

            List<string> regmap = new List<string>();

            int maxSize = GlobalVariables.MAX_MODBUS_REGISTERS * 2;

            // Index 0 is never used; slots 1 to MAX line up with register offsets, and unassigned
            // ones stay 0.
            ushort[] reg = new ushort[GlobalVariables.MAX_MODBUS_REGISTERS + 1];

            Dictionary<uint, string[]> origregList = nmtoUse.MDBList.FSCmodbusRegisters;

            for (uint i = 1; i <= GlobalVariables.MAX_MODBUS_REGISTERS; i++)
            {
                // Keys follow the 4xxxxx holding register numbering, so i = 1 looks up 400001.
                uint address = 400000 + i;
                if (origregList.ContainsKey(address))
                {
                    // Each map entry is [node, local/remote flag, block number, item number] as
                    // strings; Convert.ToInt16 throws FormatException on non-numeric text.
                    if (Convert.ToInt16(origregList[address][0])== _node.NodeNumber)
                    {

                        // Local word layout: flag in bit 15, block number from bit 6, item number
                        // in bits 0 to 5. Flag 0, block 5, item 3 gives (5 << 6) + 3 = 323 =
                        // 0x0143. Block numbers of 512 or more reach bit 15, and items above 63
                        // lose their high bits to the mask.
                        ushort LR = (ushort)(Convert.ToInt16(origregList[address][1]) << 15);
                        ushort data1 = (ushort)(Convert.ToInt16(origregList[address][2]) << 6);
                        byte data2 = (byte)(Convert.ToInt16(origregList[address][3]) & 0x3F);
                        ushort data0 = (ushort)(data1 + data2);
                        data0 += LR;
                        reg[i] = data0;
                        regmap.Add("Address : " + address + " Node : " + origregList[address][0] + " Local/Remote : " + origregList[address][1] + " Block Number : " + origregList[address][2] + " Item Number : " + origregList[address][3]);
                    }
                    else
                    {
                        // For another node the block is looked up on that node; when it is not
                        // found the register stays 0 and no map line is written.
                        VisualBlock b = nmtoUse.Nodes[Convert.ToInt16(origregList[address][0])].BlockNumberList.FindBlockNumber(Convert.ToInt16(origregList[address][2]));

                        if (b != null)
                        {
                            // True when the item number is past the end of the block's inputs, for
                            // example item 4 on a block with 4 inputs.
                            if (b.Inputs.Count < (Convert.ToInt16(origregList[address][3]) + 1))
                            {
                                /*******************************************/
                                /*     Special Case Analog Inputs          */
                                /*******************************************/
                                int Array = 8; // A_OR_DANALOG_OUTPUT
                                int Offset = 0;
                                // The entry's flag is forced to 1 before encoding, so bit 15 is
                                // set for every remote register and the map line shows 1.
                                origregList[address][1] = "1";
                                string[] Arr = blockwareDefinition.AnalogRemote.ToArray();
                                // The offset is the position of the N<node>.B<block>.It<item> name
                                // in the analog remote list; the last match wins, and a name
                                // missing from the list leaves offset 0.
                                for (int j = 0; j < Arr.Length; j++)
                                {
                                    if (Arr[j] ==("N" + origregList[address][0] + ".B" + origregList[address][2] + ".It" + origregList[address][3]))
                                    {
                                        Offset = j;
                                    }
                                }

                                // Remote word layout: flag in bit 15, offset from bit 4, array
                                // code in bits 0 to 3. Offset 2 gives 0x8000 + (2 << 4) + 8 =
                                // 0x8028.
                                ushort LR = (ushort)(Convert.ToInt16(origregList[address][1]) << 15);
                                ushort data1 = (ushort)(Offset << 4);
                                data1 = (ushort)(data1 + Array);
                                data1 += LR;
                                
                                reg[i] = data1;
                                regmap.Add("Address : " + address + " Node : " + origregList[address][0] + " Local/Remote : " + origregList[address][1] + " Offset : " + Offset + " Array : " + Array);
                            }
                            else
                            {
                                /*******************************************/
                                /*        Normal Modbus Outputs & Inputs       */
                                /*******************************************/
                                int Array = 8; // A_OR_DANALOG_OUTPUT
                                int Offset = 0;
                                origregList[address][1] = "1";
                                // Same name search over the analog remote list as in the branch
                                // above.
                                string[] Arr = blockwareDefinition.AnalogRemote.ToArray();
                                for (int j = 0; j < Arr.Length; j++)
                                {
                                    if (Arr[j] == "N" + origregList[address][0] + ".B" + origregList[address][2] + ".It" + origregList[address][3])
                                    {
                                        Offset = j;
                                    }
                                }


                                ushort LR = (ushort)(Convert.ToInt16(origregList[address][1]) << 15);
                                ushort data1 = (ushort)(Offset << 4);
                                data1 = (ushort)(data1 + Array);
                                data1 += LR;
                                
                                reg[i] = data1;
                                regmap.Add("Address : " + address + " Node : " + origregList[address][0] + " Local/Remote : " + origregList[address][1] + " Offset : " + Offset + " Array : " + Array);
                            }
                        }
                    }
                }
                else
                {
                    // Unassigned registers encode as 0.
                    ushort LR = 0;
                    reg[i] = LR;
                }
            }

            List<byte> Info1 = new List<byte>();

            // Writes slots 1 to MAX low byte first, giving MAX_MODBUS_REGISTERS * 2 bytes; a slot
            // value of 0x8028 becomes 0x28, 0x80.
            for (int i = 0; i < reg.Length - 1; i++)
            {
                Info1.Add((byte)(reg[i + 1] & 0xFF));
                Info1.Add((byte)(reg[i + 1] >> 8));
            }
            if (Info1.ToArray().Length > maxSize)
            {
                MessageBox.Show("Exceeds Max Modbus Register Limit" + "\nMax Allowed : " + (maxSize / 2).ToString() + "\nAttempted amount : " + (Info1.ToArray().Length / 2).ToString(), "Exceeded Max Modbus Register Limit", MessageBoxButton.OK);
                _isValidCRC = false;
            }

            // outputstring starts null, and concatenating null with a string gives just the joined
            // lines, one per assigned register.
            outputstring = outputstring + string.Join("\n", regmap.ToArray());

            // The map file is written on every build, even when the configuration ends up invalid.
            BelviLia.FileIO.WriteToTextFile(strVersionFile, outputstring);

            return new FSCConfigurationData.FSCItem(Info1.ToArray(), CRC16.CRCrev16(Info1.ToArray()));
        }

        /// <summary>
        /// Same encoding as BuildModbusRegisters, for coils: addresses are looked up as plain 1 to
        /// MAX_MODBUS_COILS, offsets come from the discrete remote list, the array code is 7, and
        /// the map goes to Coilmap.txt.
        /// </summary>
        FSCItem BuildModbusCoils(BlockwareDefinitions blockwareDefinition)
        {
            string RoamingFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            string RoamingPath = string.Format("{0}\\{1}", RoamingFolderPath, "Brightline Controls");
            if (!Directory.Exists(RoamingPath))
            {
                Directory.CreateDirectory(RoamingPath);
            }

            string strVersionFile = RoamingPath + "\\Coilmap.txt";
            string outputstring = null;

            List<string> regmap = new List<string>();

            int maxSize = GlobalVariables.MAX_MODBUS_COILS * 2;

            ushort[] reg = new ushort[GlobalVariables.MAX_MODBUS_COILS + 1];

            Dictionary<uint, string[]> origregList = nmtoUse.MDBList.FSCmodbusCoils;

            for (uint i = 1; i <= GlobalVariables.MAX_MODBUS_COILS; i++)
            {
                // Coil keys are the bare coil numbers, unlike the 4xxxxx register keys.
                uint address = i;
                if (origregList.ContainsKey(address))
                {
                    if (Convert.ToInt16(origregList[address][0]) == _node.NodeNumber)
                    {

                        // Same local layout as registers: flag in bit 15, block from bit 6, item
                        // in bits 0 to 5.
                        ushort LR = (ushort)(Convert.ToInt16(origregList[address][1]) << 15);
                        ushort data1 = (ushort)(Convert.ToInt16(origregList[address][2]) << 6);
                        byte data2 = (byte)(Convert.ToInt16(origregList[address][3]) & 0x3F);
                        ushort data0 = (ushort)(data1 + data2);
                        data0 += LR;
                        reg[i] = data0;
                        regmap.Add("Address : " + address + " Node : " + origregList[address][0] + " Local/Remote : " + origregList[address][1] + " Block Number : " + origregList[address][2] + " Item Number : " + origregList[address][3]);
                    }
                    else
                    {
                        // The block is looked up on the owning node; a missing block leaves the
                        // coil word 0 and adds no map line.
                        VisualBlock b = nmtoUse.Nodes[Convert.ToInt16(origregList[address][0])].BlockNumberList.FindBlockNumber(Convert.ToInt16(origregList[address][2]));

                        if (b != null)
                        {
                            if (b.Inputs.Count < (Convert.ToInt16(origregList[address][3]) + 1))
                            {
                                /*******************************************/
                                /*     Special Case Analog Inputs          */
                                /*******************************************/
                                int Array = 7; // D_OR_DANALOG_OUTPUT
                                int Offset = 0;
                                origregList[address][1] = "1";
                                // Offsets here index the discrete remote list; the last matching
                                // name wins.
                                string[] Arr = blockwareDefinition.DiscreteRemote.ToArray();
                                for (int j = 0; j < Arr.Length; j++)
                                {
                                    if (Arr[j] == "N" + origregList[address][0] + ".B" + origregList[address][2] + ".It" + origregList[address][3])
                                    {
                                        Offset = j;
                                    }
                                }


                                // With offset 2 and array code 7 this gives 0x8000 + 32 + 7 =
                                // 0x8027.
                                ushort LR = (ushort)(Convert.ToInt16(origregList[address][1]) << 15);
                                ushort data1 = (ushort)(Offset << 4);
                                data1 = (ushort)(data1 + Array);
                                data1 += LR;
                                
                                reg[i] = data1;
                                regmap.Add("Address : " + address + " Node : " + origregList[address][0] + " Local/Remote : " + origregList[address][1] + " Offset : " + Offset + " Array : " + Array);
                            }
                            else
                            {
                                /*******************************************/
                                /*        Normal Modbus Outputs & Inputs       */
                                /*******************************************/
                                int Array = 7; // D_OR_DANALOG_OUTPUT
                                int Offset = 0;
                                origregList[address][1] = "1";
                                // Same search over the discrete remote list as in the branch
                                // above.
                                string[] Arr = blockwareDefinition.DiscreteRemote.ToArray();
                                for (int j = 0; j < Arr.Length; j++)
                                {
                                    if (Arr[j] == "N" + origregList[address][0] + ".B" + origregList[address][2] + ".It" + origregList[address][3])
                                    {
                                        Offset = j;
                                    }
                                }

                                ushort LR = (ushort)(Convert.ToInt16(origregList[address][1]) << 15);
                                ushort data1 = (ushort)(Offset << 4);
                                data1 = (ushort)(data1 + Array);
                                data1 += LR;
                                
                                reg[i] = data1;
                                regmap.Add("Address : " + address + " Node : " + origregList[address][0] + " Local/Remote : " + origregList[address][1] + " Offset : " + Offset + " Array : " + Array);
                            }
                        }
                    }
                }
                else
                {
                    ushort LR = 0;
                    reg[i] = LR;
                }
            }

            List<byte> Info1 = new List<byte>();

            // Serialises slots 1 to MAX_MODBUS_COILS as two bytes each, low byte first.
            for (int i = 0; i < reg.Length - 1; i++)
            {
                Info1.Add((byte)(reg[i + 1] & 0xFF));
                Info1.Add((byte)(reg[i + 1] >> 8));
            }
            if (Info1.ToArray().Length > maxSize)
            {
                MessageBox.Show("Exceeds Max Coil Limit" + "\nMax Allowed : " + (maxSize / 2).ToString() + "\nAttempted amount : " + (Info1.ToArray().Length / 2).ToString(), "Exceeded Max Coil Limit", MessageBoxButton.OK);
                _isValidCRC = false;
            }

            outputstring = outputstring + string.Join("\n", regmap.ToArray());

            // Coilmap.txt is rewritten on every build with one line per assigned coil.
            BelviLia.FileIO.WriteToTextFile(strVersionFile, outputstring);

            return new FSCConfigurationData.FSCItem(Info1.ToArray(), CRC16.CRCrev16(Info1.ToArray()));
        }

        /// <summary>
        /// Parses each analog retentive value with Convert.ToInt32 and packs it as four bytes, low
        /// byte first, then zero-pads to MAX_ANALOG_RETENTIVE * RETENTIVE_ANALOG_BYTES. "1000"
        /// (0x3E8) gives E8 03 00 00, and "-1" gives FF FF FF FF. Non-numeric text throws
        /// FormatException, which is not caught here.
        /// </summary>
        FSCItem BuildAnalogRetentive(BlockwareDefinitions blockwareDefinition)
        {
            int maxSize = ((FSCItemSet)ItemDef).MAX_ANALOG_RETENTIVE;
            int maxSizeInBytes = maxSize * ((FSCItemSet)ItemDef).RETENTIVE_ANALOG_BYTES;
            List<string> hold = blockwareDefinition.AnalogRetentiveValue;


            List<byte> b = new List<byte>();

            foreach (string i in hold)
            {
                int b1 = Convert.ToInt32(i);
                b.Add((byte)(b1 & 0xFF));
                b.Add((byte)(b1 >> 8 & 0xFF));
                b.Add((byte)(b1 >> 16 & 0xFF));
                b.Add((byte)((b1 >> 24)));
            }

            if (b.Count < maxSizeInBytes)
            {
                do
                {
                    b.Add((byte)0);
                } while (b.Count < maxSizeInBytes);
            }

            // Only reached with more values than fit; the dialog counts four bytes per value.
            if (b.Count > maxSizeInBytes)
            {
                MessageBox.Show("Exceeds max analog parameter values\nMax Allowed : " + maxSize.ToString() + "\nAttempted amount : " + (b.Count / 4).ToString(), "Exceeded Max Analog Parameter Values", MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCConfigurationData.FSCItem(b.ToArray(), CRC16.CRCrev16(b.ToArray()));
        }

        /// <summary>
        /// Same four-byte packing as BuildAnalogRetentive, sized from MAX_ANALOG_RETENTIVE_VOLATILE
        /// and VOLATILE_ANALOG_BYTES in GlobalVariables rather than from the item set.
        /// </summary>
        FSCItem BuildAnalogRetentiveVolatile(BlockwareDefinitions blockwareDefinition)
        {
            /***************************************/
            /*  Volatile End of Line Support       */
            /***************************************/
            int maxSize = GlobalVariables.MAX_ANALOG_RETENTIVE_VOLATILE;
            int maxSizeInBytes = maxSize * GlobalVariables.VOLATILE_ANALOG_BYTES;

            List<string> hold = blockwareDefinition.AnalogRetentiveVolatileValue;

            List<byte> b = new List<byte>();

            foreach (string i in hold)
            {
                int b1 = Convert.ToInt32(i);
                b.Add((byte)(b1 & 0xFF));
                b.Add((byte)(b1 >> 8 & 0xFF));
                b.Add((byte)(b1 >> 16 & 0xFF));
                b.Add((byte)((b1 >> 24)));
            }

            if (b.Count < maxSizeInBytes)
            {
                do
                {
                    b.Add((byte)0);
                } while (b.Count < maxSizeInBytes);
            }

            if (b.Count > maxSizeInBytes)
            {
                MessageBox.Show("Exceeds max analog parameter values\nMax Allowed : " + maxSize.ToString() + "\nAttempted amount : " + (b.Count / 4).ToString(), "Exceeded Max Analog Parameter Values", MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCConfigurationData.FSCItem(b.ToArray(), CRC16.CRCrev16(b.ToArray()));
        }

        /// <summary>
        /// Packs discrete retentive values into bits; only the text "1" counts as set and anything
        /// else as clear. Bit n goes to byte n / 8 at position n % 8, so "1","0","1" packs to 0x05.
        /// The returned array is maxSizeInBytes long.
        /// </summary>
        FSCItem BuildDiscreteRetentive(BlockwareDefinitions blockwareDefinition)
        {
            int maxSize = GlobalVariables.MAX_DISCRETE_RETENTIVE;
            // The limit is MAX_DISCRETE_RETENTIVE times a bytes-per-value factor, rounded to a
            // whole byte count by Convert.ToInt16, which rounds to nearest with ties to even.
            int maxSizeInBytes = Convert.ToInt16(Convert.ToDouble(maxSize) * GlobalVariables.RETENTIVE_DISCRETE_BYTES);

            List<string> hold = blockwareDefinition.DiscreteRetentiveValue;
            // Pads the value list to a multiple of eight with "0" so the last byte is whole; 13
            // values become 16.
            if (hold.Count % 8 != 0)
            {
                do
                {
                    hold.Add("0");
                } while (hold.Count % 8 != 0);
            }

            List<bool> b = new List<bool>();

            foreach (string i in hold)
            {
                if (i == "1")
                {
                    b.Add(true);
                }
                else
                {
                    b.Add(false);
                }
            }

            bool[] c = b.ToArray();

            // After that padding the length is already a multiple of eight, so size is the number
            // of whole bytes.
            int size = c.Length / 8;
            if ((c.Length % 8) != 0)
                size++;

            byte[] Arr = new byte[maxSizeInBytes];

            int tempBool = 0;
            int tempByte = 0;

            // When the bits do not fit, nothing is packed and the zero array is still returned;
            // only the dialog below and _isValidCRC record the overflow.
            if (size <= maxSizeInBytes)
            {
                for (int i = 0; i < c.Length; i++)
                {
                    if (c[i])
                    {
                        Arr[tempByte] |= (byte)(1 << tempBool);
                    }

                    tempBool++;
                    if (tempBool == 8)
                    {
                        tempBool = 0;
                        tempByte++;
                    }
                }
                if (tempByte < maxSizeInBytes)
                {
                    do
                    {
                        Arr[tempByte] = 0;
                        tempByte++;
                    } while (tempByte < maxSizeInBytes);
                }
            }



            // The dialog reports the padded value count, so 13 values show as 16.
            if (size > maxSizeInBytes)
            {
                MessageBox.Show("Exceeds Max Discrete Parameter limit\nMax Allowed : " + maxSize.ToString() + "\nAttempted amount : " + c.Length.ToString(), "Exceeded max discrete parameter limit", MessageBoxButton.OK);
                _isValidCRC = false;
            }


            return new FSCConfigurationData.FSCItem(Arr, CRC16.CRCrev16(Arr));
        }

        /// <summary>
        /// Same bit packing as BuildDiscreteRetentive, sized from MAX_DISCRETE_RETENTIVE_VOLATILE
        /// and VOLATILE_DISCRETE_BYTES.
        /// </summary>
        FSCItem BuildDiscreteRetentiveVolatile(BlockwareDefinitions blockwareDefinition)
        {
            /*********************************************/
            /*   Volatile Support                        */
            /*********************************************/
            int maxSize = GlobalVariables.MAX_DISCRETE_RETENTIVE_VOLATILE;
            int maxSizeInBytes = Convert.ToInt16(Convert.ToDouble(maxSize) * GlobalVariables.VOLATILE_DISCRETE_BYTES);

            List<string> hold = blockwareDefinition.DiscreteRetentiveVolatileValue;
            if (hold.Count % 8 != 0)
            {
                do
                {
                    hold.Add("0");
                } while (hold.Count % 8 != 0);
            }

            List<bool> b = new List<bool>();

            foreach (string i in hold)
            {
                if (i == "1")
                {
                    b.Add(true);
                }
                else
                {
                    b.Add(false);
                }
            }

            bool[] c = b.ToArray();

            int size = c.Length / 8;
            if ((c.Length % 8) != 0)
                size++;

            byte[] Arr = new byte[maxSizeInBytes];

            int tempBool = 0;
            int tempByte = 0;

            if (size <= maxSizeInBytes)
            {
                for (int i = 0; i < c.Length; i++)
                {
                    if (c[i])
                    {
                        Arr[tempByte] |= (byte)(1 << tempBool);
                    }

                    tempBool++;
                    if (tempBool == 8)
                    {
                        tempBool = 0;
                        tempByte++;
                    }
                }
                if (tempByte < maxSizeInBytes)
                {
                    do
                    {
                        Arr[tempByte] = 0;
                        tempByte++;
                    } while (tempByte < maxSizeInBytes);
                }
            }



            if (size > maxSizeInBytes)
            {
                // Like the retentive case, the count shown is the padded number of values.
                MessageBox.Show("Exceeds Max Discrete Volatile Parameter limit\nMax Allowed : " + maxSize.ToString() + "\nAttempted amount : " + c.Length.ToString(), "Exceeded max discrete volatile parameter limit", MessageBoxButton.OK);
                _isValidCRC = false;
            }


            return new FSCConfigurationData.FSCItem(Arr, CRC16.CRCrev16(Arr));
        }

        /// <summary>
        /// Zero-pads the block input connection bytes to MAX_BLOCK_INPUTS * INPUT_BYTES; a longer
        /// list is reported and marks the configuration invalid. The dialog shows the byte count
        /// halved as the attempted number of connections.
        /// </summary>
        FSCItem BuildInputConnections(BlockwareDefinitions blockwareDefinition)
        {
            int maxSize = GlobalVariables.MAX_BLOCK_INPUTS;
            int maxSizeInBytes = maxSize * GlobalVariables.INPUT_BYTES;

            List<byte> b = blockwareDefinition.InputConnections;

            if (b.Count < maxSizeInBytes)
            {
                do
                {
                    b.Add((byte)0);
                } while (b.Count < maxSizeInBytes);
            }

            if (b.ToArray().Length > maxSizeInBytes)
            {
                MessageBox.Show("Exceeds Max Connections between blocks" + "\nMax Allowed : " + maxSize.ToString() + "\nAttempted amount : " + (b.ToArray().Length / 2).ToString(), "Exceeded max connections between blocks", MessageBoxButton.OK);
                _isValidCRC = false;
            }

            return new FSCConfigurationData.FSCItem(b.ToArray(), CRC16.CRCrev16(b.ToArray()));
        }

        #endregion

        #region configuration CRC generator

        /// <summary>
        /// Fills the header: each CONFIG_INFO_FORMAT entry i is a 16-bit slot at bytes i*2 and
        /// i*2+1, low byte first, holding a version constant, node information or a section CRC.
        /// The ConfigCRC slot is zeroed, then a CRC over all other header bytes is written into it.
        /// Reads _nodes, _node and every section property, which only a completed rebuild on a
        /// main-constructor instance has set.
        /// </summary>
        public void CalculateCRC(FSCItemSet itemSet)
        {
            //==Start of Configuration Data
            //==information
            ushort firmwareMajorVersion = (ushort)GlobalVariables.FIRMWARE_MAJOR_VERSION;
            ushort firmwareMinorVersion = (ushort)GlobalVariables.FIRMWARE_MINOR_VERSION;
            ushort blockwareMajorVersion = (ushort)GlobalVariables.BLOCKWARE_MAJOR_VERSION;
            ushort blockwareMinorVersion = (ushort)GlobalVariables.BLOCKWARE_MINOR_VERSION;
            ushort hardwareVersion = (ushort)GlobalVariables.COMPATIBLE_HARDWARE_VERSIONS[0];
            ushort memoryMapVersion = (ushort)GlobalVariables.MEMORY_MAP_VERSION;
            ushort productCode = (ushort)GlobalVariables.PRODUCT_CODE;
            // Counts entries in the node dictionary, not the highest node number.
            ushort numberOfNodes = (ushort)_nodes.Count;
            ushort globalID = GlobalVariables.newglobalID;
            ushort nodeNumber = (ushort)_node.NodeNumber;

            int indexOfConfigCRC = 0;
            // Format entries the switch does not name keep whatever bytes ConfigData already
            // holds.
            for (int i = 0; i < itemSet.CONFIG_INFO_FORMAT.Length; i++)
            {
                if (i < itemSet.CONFIG_INFO_FORMAT.Length)
                {
                    switch (itemSet.CONFIG_INFO_FORMAT[i])
                    {
                        case "ConfigCRC":
                            // If ConfigCRC appears more than once the last one wins; if it is
                            // absent indexOfConfigCRC stays 0 and the header CRC overwrites the
                            // first slot.
                            indexOfConfigCRC = i * 2;
                            ConfigData[i * 2] = 0;
                            ConfigData[i * 2 + 1] = 0;
                            break;

                        case "ConfigFirmwareMajorVersion":
                            ConfigData[i * 2] = (byte)(firmwareMajorVersion & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(firmwareMajorVersion >> 8);
                            break;

                        case "ConfigFirmwareMinorVersion":
                            ConfigData[i * 2] = (byte)(firmwareMinorVersion & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(firmwareMinorVersion >> 8);
                            break;

                        case "ConfigBlockwareMajorVersion":
                            ConfigData[i * 2] = (byte)(blockwareMajorVersion & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(blockwareMajorVersion >> 8);
                            break;

                        case "ConfigBlockwareMinorVersion":
                            ConfigData[i * 2] = (byte)(blockwareMinorVersion & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(blockwareMinorVersion >> 8);
                            break;

                        case "ConfigHardwareVersion":
                            ConfigData[i * 2] = (byte)(hardwareVersion & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(hardwareVersion >> 8);
                            break;

                        case "ConfigMemoryMapVersion":
                            ConfigData[i * 2] = (byte)(memoryMapVersion & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(memoryMapVersion >> 8);
                            break;

                        case "ConfigProductCode":
                            ConfigData[i * 2] = (byte)(productCode & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(productCode >> 8);
                            break;

                        case "ConfigNumberOfNodes":
                            ConfigData[i * 2] = (byte)(numberOfNodes & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(numberOfNodes >> 8);
                            break;

                        case "ConfigNodeNumber":
                            ConfigData[i * 2] = (byte)(nodeNumber & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(nodeNumber >> 8);
                            break;

                        case "ConfigGlobalID":
                            ConfigData[i * 2] = (byte)(globalID & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(globalID >> 8);
                            break;

                        case "NameCRC":
                            ConfigData[i * 2] = (byte)(BlockwareName.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(BlockwareName.CRC >> 8);
                            break;

                        case "BlockListCRC":
                            ConfigData[i * 2] = (byte)(BlockSequence.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(BlockSequence.CRC >> 8);
                            break;

                        case "ModbusRegistersCRC":
                            ConfigData[i * 2] = (byte)(ModbusRegisters.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(ModbusRegisters.CRC >> 8);
                            break;
                        case "ModbusCoilsCRC":
                            ConfigData[i * 2] = (byte)(ModbusCoils.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(ModbusCoils.CRC >> 8);
                            break;

                        case "AnalogRetentiveCRC":
                            ConfigData[i * 2] = (byte)(AnalogRetentive.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(AnalogRetentive.CRC >> 8);
                            break;

                        case "AnalogRetentiveVolatileCRC":
                            ConfigData[i * 2] = (byte)(AnalogRetentiveVolatile.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(AnalogRetentiveVolatile.CRC >> 8);
                            break;

                        case "DiscreteRetentiveCRC":
                            ConfigData[i * 2] = (byte)(DiscreteRetentive.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(DiscreteRetentive.CRC >> 8);
                            break;

                        case "DiscreteRetentiveVolatileCRC":
                            ConfigData[i * 2] = (byte)(DiscreteRetentiveVolatile.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(DiscreteRetentiveVolatile.CRC >> 8);
                            break;

                        case "InputsCRC":
                            ConfigData[i * 2] = (byte)(InputConnections.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(InputConnections.CRC >> 8);
                            break;

                        case "SystemParametersCRC":
                            ConfigData[i * 2] = (byte)(SystemParameters.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(SystemParameters.CRC >> 8);
                            break;

                        case "AnalogBroadcastListCRC":
                            ConfigData[i * 2] = (byte)(AnalogBroadcastList.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(AnalogBroadcastList.CRC >> 8);
                            break;

                        case "DiscreteBroadcastListCRC":
                            ConfigData[i * 2] = (byte)(DiscreteBroadcastList.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(DiscreteBroadcastList.CRC >> 8);
                            break;

                        case "RemoteAnalogStartsCRC":
                            ConfigData[i * 2] = (byte)(RemoteAnalogStart.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(RemoteAnalogStart.CRC >> 8);
                            break;

                        case "RemoteDiscreteStartsCRC":
                            ConfigData[i * 2] = (byte)(RemoteDiscreteStart.CRC & 0xFF);
                            ConfigData[i * 2 + 1] = (byte)(RemoteDiscreteStart.CRC >> 8);
                            break;
                    }
                }
            }

            // The CRC input is the header without its two CRC bytes. With ConfigCRC as entry 3 of
            // a 10-entry, 20-byte header, bytes 0 to 5 are copied as they are and bytes 8 to 19
            // shift down to 6 to 17, giving 18 bytes.
            byte[] b = new byte[ConfigData.Length - 2];



            for (int i = 0; i < indexOfConfigCRC; i++)
            {
                b[i] = ConfigData[i];
            }

            for (int i = indexOfConfigCRC; i < ConfigData.Length - 2; i++)
            {
                b[i] = ConfigData[i + 2];
            }
            ushort crc = CRC16.CRCrev16(b);
            // Stored low byte first like every other slot.
            ConfigData[indexOfConfigCRC] = (byte)(crc & 0xFF);
            ConfigData[indexOfConfigCRC + 1] = (byte)(crc >> 8);
        }

        /// <summary>
        /// Reads four header slots from device bytes using the same format layout the builder
        /// writes; other slots, ConfigCRC included, are ignored. BitConverter.ToUInt16 follows the
        /// machine's byte order, which matches the low-byte-first layout on little-endian machines.
        /// A config shorter than the format needs throws IndexOutOfRangeException.
        /// </summary>
        void FindConfigInfo(byte[] config)
        {
            string[] format = ((FSCItemSet)ItemDef).CONFIG_INFO_FORMAT;
            for (int i = 0; i < format.Length; i++)
            {
                if (i < format.Length)
                {
                    switch (format[i])
                    {
                        case "ConfigProductCode":
                            byte[] p = new byte[2] { config[i * 2], config[i * 2 + 1] };
                            ProductCode = BitConverter.ToUInt16(p, 0);
                            break;

                        case "ConfigNumberOfNodes":
                            byte[] n = new byte[2] { config[i * 2], config[i * 2 + 1] };
                            TotalNodes = BitConverter.ToUInt16(n, 0);
                            break;

                        case "ConfigNodeNumber":
                            byte[] nn = new byte[2] { config[i * 2], config[i * 2 + 1] };
                            NodeNumber = BitConverter.ToUInt16(nn, 0);
                            break;

                        case "ConfigGlobalID":
                            byte[] gg = new byte[2] { config[i * 2], config[i * 2 + 1] };
                            GlobalID = BitConverter.ToUInt16(gg, 0);
                            break;
                    }
                }
            }
        }

        #endregion

        #region public types and variables

        /// <summary>
        /// Pairs one section's bytes with the CRCrev16 of those bytes. The constructor stores the
        /// array reference as given, so later changes to that array show up in Data but do not
        /// update CRC.
        /// </summary>
        public class FSCItem
        {
            /// <summary>
            /// Byte array of the source data
            /// </summary>
            public byte[] Data { get; set; }
            /// <summary>
            /// CRC ushort value of the source data
            /// </summary>
            public ushort CRC { get; set; }

            /// <summary>
            /// Becuase this is an item object the 
            /// members are public and can be accessed
            /// at runtime.
            /// </summary>
            /// <param name="data"></param>
            /// <param name="dataCRC"></param>
            public FSCItem(byte[] data, ushort dataCRC)
            {
                Data = data;
                CRC = dataCRC;
            }
        }

        /// <summary>
        /// Byte array of the entire output object
        /// </summary>
        public byte[] ConfigData { get; set; }
        /// <summary>
        /// Type of product the node is
        /// </summary>
        public ushort ProductCode { get; set; }
        /// <summary>
        /// number of nodes on the channel
        /// </summary>
        public ushort TotalNodes { get; set; }
        /// <summary>
        /// node number current node is on channel
        /// </summary>
        public ushort NodeNumber { get; set; }
        /// <summary>
        /// Global ID
        /// </summary>
        public ushort GlobalID { get; set; }

        /// <summary>
        /// Built sections, each feeding one header CRC slot (BlockwareName feeds NameCRC,
        /// BlockSequence feeds BlockListCRC, InputConnections feeds InputsCRC); each is replaced by
        /// a new FSCItem on every rebuild that gets past the tag check.
        /// </summary>
        public FSCItem BlockwareName { get; set; }
        public FSCItem BlockSequence { get; set; }
        public FSCItem ModbusRegisters { get; set; }
        public FSCItem ModbusCoils { get; set; }
        public FSCItem AnalogRetentive { get; set; }
        public FSCItem DiscreteRetentive { get; set; }
        public FSCItem InputConnections { get; set; }

        /// <summary>
        /// Volatile retentive values, remote start lists, broadcast lists and system parameters;
        /// the read-back constructor also fills these from device bytes.
        /// </summary>
        public FSCItem AnalogRetentiveVolatile { get; set; }
        public FSCItem DiscreteRetentiveVolatile { get; set; }
        public FSCItem RemoteAnalogStart { get; set; }
        public FSCItem RemoteDiscreteStart { get; set; }
        public FSCItem AnalogBroadcastList { get; set; }
        public FSCItem DiscreteBroadcastList { get; set; }
        public FSCItem SystemParameters { get; set; }

        /// <summary>
        /// Null on read-back instances; replaced on each rebuild that gets past block numbering.
        /// </summary>
        public BlockwareDefinitions BlockwareDefinitions { get; set; }
        /// <summary>
        /// Set once by either constructor; declared as FSCItemDef but cast to FSCItemSet wherever
        /// formats or limits are read, so it must be an FSCItemSet.
        /// </summary>
        public FSCItemDef ItemDef { get; }

        #endregion
    }
}
