/*
 * Prepares and sends a controller configuration, and finds the serial port of the attached device.
 * uploadCurrentConfig asks the user to confirm the write, picks a node and checks tag names. It
 * then builds the Modbus register, coil and settings text and saves the project to a temporary
 * file. Next it reads the device version through getPC4Version, patches push-button blocks through
 * resolvePBType when a panel exists, and passes the resulting byte arrays to loadConfigSerial.
 * getPC4Version holds CommSem while it opens a port with getSerialPort, keeps the RTU master in
 * the shared SerialMaster field, reads four registers and then closes both; both getSerialPort
 * overloads locate the device by querying WMI for device descriptions, and loadConfigEthernet
 * sends config and Modbus bytes in numbered blocks over Modbus TCP.
 */
using DraveZa_Library;
using Modbus;
using Modbus.Device;
using ModbusTCP;
using VelvaVio.View;
using VelvaVio.View.DesignerCanvas;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VelvaVio.ViewModel;
using System.Text;
using SerialAlt;
using System.ComponentModel;
using CRC16 = BelviLia.CRC16;

namespace VelvaVio {
    public partial class PCCIV_NodeManager 
    {
        public string getPC4Version()
        {
            try
            {
                string text = "";
                string result;

                // Keeps other users of CommSem away from the port and the shared SerialMaster
                // field until the port is closed again.
                CommSem.Wait();
                {
                    IModbusSerialMaster SerialMaster = null;

                    // A previous port is never reused: whatever its state, a fresh port is opened
                    // with a constant timeout of 5 and the largest multiplier. An open port is
                    // closed first so its handle is released before the same device is opened
                    // again.
                    if (this.examinerPort == null)
                    {
                        this.examinerPort = getSerialPort(5, UInt32.MaxValue);

                    }
                    else
                    {
                        if (this.examinerPort.IsOpen == true)
                        {
                            this.examinerPort.Close();
                            this.examinerPort = getSerialPort(5, UInt32.MaxValue);

                        }
                        else
                        {
                            this.examinerPort = getSerialPort(5, UInt32.MaxValue);
                        }
                    }

                    // getSerialPort returns null when it found no single device or the open
                    // failed, and it has already told the user. The reads are then skipped and the
                    // empty text is returned.
                    if (this.examinerPort != null)
                    {
                        SerialMaster = ModbusSerialMaster.CreateRtu(this.examinerPort);

                        // Stored in the field so the cleanup below and the cleanup in the catch
                        // can dispose it.
                        this.SerialMaster = SerialMaster;
                    }
                    if (this.examinerPort != null)
                    {


                        ushort[] octet1 = null;
                        ushort[] octet2 = null;
                        ushort[] octet3 = null;
                        ushort[] octet4 = null;


                        // All four reads use slave address 17. Each A5versionOctet value is
                        // reduced by one before it is used as the start address, so 40 reads
                        // address 39. Each read asks for a single register, so only element 0 of
                        // each result is used.
                        octet1 = SerialMaster.ReadHoldingRegisters(17, Convert.ToUInt16(A5versionOctet1 - 1), 1);
                        octet2 = SerialMaster.ReadHoldingRegisters(17, Convert.ToUInt16(A5versionOctet2 - 1), 1);
                        octet3 = SerialMaster.ReadHoldingRegisters(17, Convert.ToUInt16(A5versionOctet3 - 1), 1);
                        octet4 = SerialMaster.ReadHoldingRegisters(17, Convert.ToUInt16(A5versionOctet4 - 1), 1);



                        text = octet1[0].ToString() + "." + octet2[0].ToString() + "." + octet3[0].ToString() + "." + octet4[0].ToString();



                    }


                    // The master is disposed before the port it was built on is closed. Both
                    // fields are cleared so the next caller starts from nothing.
                    if (this.SerialMaster != null)
                    {
                        this.SerialMaster.Dispose();
                        this.SerialMaster = null;
                    }
                    if (this.examinerPort != null)
                    { this.examinerPort.Close(); this.examinerPort = null; }




                    // The release comes after the cleanup, so a caller waiting on CommSem never
                    // finds the port half closed.
                    CommSem.TryRelease();

                    result = text;
                    return result;

                }


            }
            catch (Exception ex)
            {
                // The port is closed before CommSem is handed back: by HandleModbusException for a
                // slave exception, here for any other, which then goes on to the caller.
                if (this.SerialMaster != null)
                {
                    this.SerialMaster.Dispose();
                    this.SerialMaster = null;
                }
                if (this.examinerPort != null)
                { this.examinerPort.Close(); this.examinerPort = null; }
                // A SlaveException becomes HandleModbusException's result as a string. Any other
                // exception is rethrown with a plain throw, which keeps its stack trace.
                if (ex is SlaveException)
                    return HandleModbusException(ex).ToString();
                CommSem.TryRelease();
                throw;
            }


        }


        /// <summary>
        /// Writes each push button's Type, as its integer value in text, into the hidden input of
        /// the PB block that drives the button's source tag on the canvas. It returns true when
        /// there is no panel, or when every button with a named source tag reached such a block.
        /// Otherwise it returns false, after one message box for each unmatched button. Buttons
        /// with no source tag or an empty display name are skipped. Checking goes on after a
        /// failure, so the user sees every problem in one pass.
        /// </summary>
        public bool resolvePBType()
        {
            bool resolved = true;
            if (panelVM != null) { 
            foreach (PushButton PB in panelVM.PBs)
            {
                bool foundPB = false;
                if (PB.SourceTag != null && PB.SourceTag.DisplayName != "")
                {


                    List<Connector> connectorList = new List<Connector>();

                    // The tag's block sits directly on a DesignerCanvas. GetConnectors fills
                    // connectorList with that block's connectors.
                    DesignerCanvas dc = (DesignerCanvas)PB.SourceTag.TagBlock.Parent;
                    dc.GetConnectors(PB.SourceTag.TagBlock, connectorList);



                    List<Connection> connectionList = new List<Connection>();

                    // Definition of the PB block. Its FunctionNumber is what identifies a canvas
                    // block as a PB block below.
                    DraveZa_Library.Block PBBlock = this.LoadedDef.GetBlockItem("blckPB");

                    //find the connector of the tag
                    //find the connection that is connected to the connector

                    foreach (Connector con in connectorList)
                    {
                        foreach (Connection conn in con.conVMod.ConnectionsLt)
                        {
                            // Only connections whose sink belongs to the tag block count, that is,
                            // the ones feeding into the tag. Their source end is the candidate PB
                            // block.
                            if(conn.connVMod.SinkCt.conVMod.ParentDesignerItemDI == PB.SourceTag.TagBlock)
                            {

                                // A source with no parent item, or an AdjoinerDot, is a junction.
                                // traceBackAdjoiner follows it back to the connection whose source
                                // is the real item, and only a "Block" item there is checked.
                                if (( conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)||
                                    (conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot"))
                                {
                                    Connection conAtb = conn.connVMod.traceBackAdjoiner();

                                    if(conAtb.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                    {
                                        BlockVM sourceBlock = (BlockVM)conAtb.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                        if (sourceBlock != null && sourceBlock.FunctionNum == PBBlock.FunctionNumber)
                                        {
                                            for (int i = 0; i < sourceBlock.Inputs.Count; i++)
                                            {
                                                // The hidden input must match both the display name
                                                // and itemID 3; every input that matches gets the
                                                // value. The changed BlockVM is then assigned back
                                                // to the designer item's Content.
                                                if (((DingoItem)sourceBlock.Inputs[i]).DisplayName == "PBHidden1RENAMEME"
                                                   && sourceBlock.Inputs[i].itemID == 3) //WARNING: if support for the PB block is changed and the PBHidden RENAMEME moves indexes ... this will break.... plan accordingly
                                                {
                                                    sourceBlock.Inputs[i].Value = ((int)PB.Type).ToString();
                                                    conAtb.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content = sourceBlock;
                                                    foundPB = true;
                                                }

                                            }

                                        }
                                    }

                                }
                                else
                                {
                                    // Direct connection: the source item must itself be a Block
                                    // with the PB function number. The same hidden-input update as
                                    // above is then applied.
                                    if(conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                    {
                                        BlockVM sourceBlock = (BlockVM)conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                        if (sourceBlock != null && sourceBlock.FunctionNum == PBBlock.FunctionNumber)
                                        {
                                            for (int i = 0; i < sourceBlock.Inputs.Count; i++)
                                            {
                                                if (((DingoItem)sourceBlock.Inputs[i]).DisplayName == "PBHidden1RENAMEME"
                                                   && sourceBlock.Inputs[i].itemID == 3) //WARNING: if support for the PB block is changed and the PBHidden RENAMEME moves indexes ... this will break.... plan accordingly
                                                {
                                                    sourceBlock.Inputs[i].Value = ((int)PB.Type).ToString();
                                                    conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content = sourceBlock;
                                                    foundPB = true;
                                                }

                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }


                    // foundPB is reset for each button, so a single matching connection among the
                    // tag's connectors is enough for that button to pass.
                    if (!foundPB)
                    {
                        MessageBox.Show("Push Button Source Tag"+ PB.SourceTag.DisplayName +" is not connected to a valid PB block.\nTransfer will be cancelled, please check the Panel Settings and the corresponding PB block.",
                            "PB Source Tag Error",
                            MessageBoxButton.OK);
                        resolved = false;
                    }

                }





            }
        }
            return resolved;
        }


        /// <summary>
        /// Runs the tag-name check with false as its second argument, where uploadCurrentConfig
        /// passes true. The check's result is discarded.
        /// </summary>
        public void checktagnamesfresh()
        {

            List<Tag> tagList = new List<Tag>();
            TagList TL = new TagList(this);
            checkTagNames(TL, false);


        }


        /// <summary>
        /// Uploads the current configuration to the PCC4
        /// </summary>
        public void uploadCurrentConfig()
        {
            // Nothing is sent unless the user confirms the warning dialog and a node is chosen.
            // With several nodes the selection page decides, and cancelling it leaves selectedNode
            // null. With exactly one node it is used directly, and with none the method ends
            // without a message. Each later stage also stops the write when it fails: tag names,
            // offpage connections, the pre-write error count, the temp directory, PB resolution,
            // the ConfigClass error and the config bytes.
            PCCIV_Node selectedNode = null; //node to upload to
            WriteWarning SN = new WriteWarning();
            var writeClicked = SN.ShowDialog();

            if (writeClicked == true)
            {
                if (Nodes.Count > 1)
                {

                    NodeSelectPage NSP = new NodeSelectPage(this);
                    var result = NSP.ShowDialog();

                    if (result == true)
                    {

                        selectedNode = NSP.SelectedNode;
                    }

                }
                else if (Nodes.Count == 1)
                {
                    selectedNode = Nodes[0];
                }

                if (selectedNode != null) //only operate with a selected node, or >>one<< node
                {
                    List<Tag> NodalTagList = new List<Tag>();

                    // The Modbus lists are rebuilt before the tag names are checked and before
                    // system tags and message registers are added to them.
                    TagsLayoutID = MDBList.createModbuslists();

                    TagList TL = new TagList(this);

                    bool check = checkTagNames(TL, true);
                    if (check == true)
                    {


                        // Fixed message-register layout: 1000 registers starting at address 8000,
                        // an A5 count of 1000, and the special register buffer at 0.
                        // addMessageRegisters below reads these values back from DrawFileInfo.
                        DrawFileInfo.ModbusMessageCount = 1000;//number of registers
                        DrawFileInfo.ModbusMessageStartAddress = 8000;
                        DrawFileInfo.A5ModbusMessageCount = 1000;
                        DrawFileInfo.SpecialRegisterBufferStart = 0;

                        // When the node has PLINK IA disabled, the three PLINK_IA tags are left
                        // out of the system tags. Otherwise every default tag is added.
                        if (selectedNode.PLINK_IA_Enabled == 0)
                        {
                            foreach (Tag T in DefaultTagList)
                            {
                                if (T.DisplayName != "PLINK_IA_Block" && T.DisplayName != "PLINK_IA_Parameter" && T.DisplayName != "PLINK_IA_Value")
                                {
                                    NodalTagList.Add(T);
                                }
                            }
                        }
                        else
                        {
                            foreach (Tag T in DefaultTagList)
                            {
                                NodalTagList.Add(T);
                            }
                        }

                        MDBList.addSystemTags(NodalTagList);
                        MDBList.addMessageRegisters(DrawFileInfo.ModbusMessageStartAddress,
                            DrawFileInfo.ModbusMessageCount, DrawFileInfo.A5ModbusMessageCount, DrawFileInfo.SpecialRegisterBufferStart);
                        // check is overwritten here. A failed tag-name check never reaches this
                        // point, so from here on this result and the error count decide whether to
                        // continue.
                        check = offpageconnectors.ResolveOffpageConnections(ExistingCanvas, MasterCheck);

                        // The error log is shown in the start window whether or not the write goes
                        // ahead. The write continues only when offpage connections resolved and
                        // the returned count is exactly 1.
                        int wrErrorCount = MasterCheck.PreWriteErrorCheck(false, this);
                        App.Instance.StartWindow.errorGrid.ItemsSource = MasterCheck.ErrorLog;


                        if (check && wrErrorCount == 1)
                        {

                            // The three Modbus sections are joined with each one followed by a
                            // newline, so sections R, C and S give "R\nC\nS\n".
                            string modConfigText = ComObjects.ModbusConfig.modbusRegisterBuffer(this, selectedNode);
                            string modConfigTextCoil = ComObjects.ModbusConfig.modbusCoilBuffer(this, selectedNode);
                            string modConfigSetting = this.ourModbusSettings.getSettingsString();
                            string modConfigString = modConfigText + "\n"
                                + modConfigTextCoil + "\n"
                                + modConfigSetting + "\n";

                            // Every file for this write goes into the crash directory. If that
                            // directory does not exist, nothing is written and the user is told.
                            string temporaryFile = App.Instance.CrashDirectory;
                            if (Directory.Exists(temporaryFile))
                            {

                                FileIO.WriteToTextFile(temporaryFile + "\\modConfig", modConfigString);

                                string serialCompleteFilename = temporaryFile + "\\completeFile.pcc4";
                                Save(false, serialCompleteFilename);//by doing all operations from the same temporary file, we can be sure the pcc4 and the instrument have the same saved config

                                // The saved project is read back as bytes, so the device receives
                                // exactly what was just written to disk.
                                byte[] serialCompleteFile = File.ReadAllBytes(serialCompleteFilename);
                                byte[] modbusConfigBytes = Encoding.UTF8.GetBytes(modConfigString);

                                // Stays empty when there is no panel, and loadConfigSerial then
                                // gets a zero-length panel section.
                                byte[] panelConfigBytes = new byte[0];//empty, spot1
                                // Opens the serial port and reads the device version. This happens
                                // even without a panel, although the result is only used to choose
                                // the getPanelString argument.
                                string A5version = getPC4Version();

                                if (panelVM != null) //only save to to the file if there is an end user panel.
                                {
                                    // check is replaced by the PB result. Since check was already
                                    // true to reach this point, a failed PB match alone stops the
                                    // write.
                                    check = resolvePBType();

                                    string panelConfigTxt;

                                    // One exact version string selects getPanelString(false).
                                    // Every other result, including an empty string from a failed
                                    // read, selects true.
                                    if (A5version == "53.85.110.117")
                                    {
                                        panelConfigTxt = this.panelVM.getPanelString(false);
                                    }
                                    else
                                    {
                                        panelConfigTxt = this.panelVM.getPanelString(true);
                                    }

                                    panelConfigTxt += "\n";
                                    FileIO.WriteToTextFile(temporaryFile + "\\panelconfig", panelConfigTxt);
                                    panelConfigBytes = Encoding.UTF8.GetBytes(panelConfigTxt);
                                }




                                if (check == true)
                                {

                                    // Modbus config followed by panel config in one array. For
                                    // example, 300 and 50 bytes give 350 bytes, with the panel
                                    // starting at index 300.
                                    byte[] serialAllModbusConfigBytes = new byte[modbusConfigBytes.Length + panelConfigBytes.Length];

                                    Array.Copy(modbusConfigBytes, serialAllModbusConfigBytes, modbusConfigBytes.Length );
                                    Array.Copy(panelConfigBytes, 0, serialAllModbusConfigBytes, modbusConfigBytes.Length , panelConfigBytes.Length);


                                    // Builds the binary config for the selected node's number. A
                                    // nonzero Error ends the write without sending anything.
                                    ComObjects.ConfigClass cc = new ComObjects.ConfigClass(this, selectedNode.NodeNumber, (ushort)0);
                                    if (cc.newConStruct.Error == 0)
                                    {
                                        byte[] confBytes = cc.getBytes(this.loadedSpecs);

                                        if (confBytes != null)
                                        {
                                            // A copy of the binary config is kept as ethConfig.
                                            // loadConfigSerial then sends it together with the
                                            // Modbus, panel and saved-project bytes.
                                            System.IO.File.WriteAllBytes(temporaryFile + "\\ethConfig", confBytes);
                                            loadConfigSerial(confBytes, modbusConfigBytes, panelConfigBytes, serialCompleteFile);
                                            }
                                        else
                                        {
                                            MessageBox.Show("Error occurred while creating Config file to send",
                                                "Write Could Not Be Completed",
                                                MessageBoxButton.OK);
                                        }

                                    }
                                }


                            }
                            else
                            {
                                MessageBox.Show("Temp Directory is missing or cannot be created", "Missing Temp Directory", MessageBoxButton.OK);
                            }
                        }
                    }
                }
            }

        }


        /// <summary>
        /// This sends configBytes and then modbusConfigBytes as blocks of at most 4000 bytes,
        /// framed by init and finished messages. It stops at the first null reply or failed block and
        /// tells the user.
        /// For example, a 9000-byte config goes as blocks 0, 1 and 2 of 4000, 4000 and 1000 bytes.
        /// </summary>
        private void loadConfigEthernet(byte[] configBytes, byte[] modbusConfigBytes)
        {
            // commError holds the first failure, and every later stage checks it, so after any
            // failure nothing more is sent and only the final message is shown.
            bool commError = false;

            ushort BlocksToSend = 0;
            const ushort blockSize = 4000;



            byte[] send = new byte[0];

            ushort currentPos = 0;


            byte[] fileToSend = new byte[configBytes.Length + modbusConfigBytes.Length];
            Array.Copy(configBytes, fileToSend, configBytes.Length);
            Array.Copy(modbusConfigBytes, 0, fileToSend, configBytes.Length, modbusConfigBytes.Length);

            // The CRC covers the config bytes and then the Modbus bytes, the same order in which
            // the blocks are sent. It goes into the init message high byte first, so 0x1A2B
            // becomes {0x1A, 0x2B}.
            ushort computedCRC = CRC16.CRCrev16(fileToSend);

            uint totalRegs = 0;
            byte[] CRCbytes = new byte[2];
            CRCbytes[0] = Convert.ToByte((computedCRC & 0xFF00) >> 8);
            CRCbytes[1] = Convert.ToByte(computedCRC & 0x00FF);



            ModbusTCP.Master MBmaster = new ModbusTCP.Master();

            // Connects to port 1502 at the address from the application settings. The exception
            // handler is attached after connect, so it is not subscribed while connecting.
            MBmaster.connect(Properties.Settings.Default.ControllerAddress, 1502);
            MBmaster.OnException += MBmaster_OnException;




            // Rounds up when dividing by blockSize: 8000 bytes give 2 blocks, 8001 give 3, and 0
            // bytes give none, in which case the matching send loop is skipped.
            ushort numberOfConfigFullBlocks = Convert.ToUInt16(configBytes.Length / blockSize);
            if (configBytes.Length % blockSize > 0)
            {
                numberOfConfigFullBlocks++;
            }
            BlocksToSend = Convert.ToUInt16(numberOfConfigFullBlocks);

            ushort numberOfModbusFullBlocks = Convert.ToUInt16(modbusConfigBytes.Length / blockSize);
            if (modbusConfigBytes.Length % blockSize > 0)
            {
                numberOfModbusFullBlocks++;
            }


            // The init message carries the CRC, the count of config blocks only, and the Modbus
            // section's byte length. A null reply counts as a failure.
            MBmaster.ConfigWriteInit(0, 0x11, ref send, CRCbytes, BlocksToSend, Convert.ToUInt32(modbusConfigBytes.Length));

            if (send == null)
            {
                commError = true;
            }


            if (!commError)
            {
                // totalRegs is a byte offset into configBytes and is advanced only after a block
                // is accepted. The last block takes whatever is left, so 5000 bytes go as 4000 and
                // then 5000 - 1*4000 = 1000.
                for (ushort writes = 0; writes < numberOfConfigFullBlocks; writes++)
                {
                    ushort thisBlockSize = blockSize;
                    if ((writes + 1) == numberOfConfigFullBlocks)
                    {

                        thisBlockSize = Convert.ToUInt16(configBytes.Length - writes * blockSize);

                    }
                    else
                    {
                        thisBlockSize = blockSize;

                    }


                    byte[] dataPacket = new byte[thisBlockSize];
                    for (int i = 0; i < thisBlockSize; i++)
                    {
                        dataPacket[i] = configBytes[i + totalRegs];
                    }


                    MBmaster.ConfigDataPacket(0, 0X11, ref send, totalRegs, dataPacket, writes);
                    if (send == null)
                    {
                        commError = true;
                        break;
                    }
                    else
                    {
                        // A reply longer than 8 bytes whose byte at index 8 is 16 counts as a
                        // rejected block. Shorter non-null replies count as success.
                        if (send.Length > 8)
                        {
                            if (send[8] == 16)
                            {
                                commError = true;
                                break;
                            }
                        }
                    }
                    totalRegs += thisBlockSize;
                }
            }
            if (!commError)
            {
                // The offset restarts at 0 because it now indexes modbusConfigBytes. Block numbers
                // carry on after the config blocks, so with 3 config blocks the Modbus blocks are
                // numbered 3, 4 and so on.
                totalRegs = 0;
                for (ushort writes = 0; writes < numberOfModbusFullBlocks; writes++)
                {
                    ushort thisBlockSize = blockSize;
                    if ((writes + 1) == numberOfModbusFullBlocks)
                    {

                        thisBlockSize = Convert.ToUInt16(modbusConfigBytes.Length - writes * blockSize);

                    }
                    else
                    {
                        thisBlockSize = blockSize;

                    }
                    byte[] dataPacket = new byte[thisBlockSize];
                    for (int i = 0; i < thisBlockSize; i++)
                    {
                        dataPacket[i] = modbusConfigBytes[i + totalRegs];
                    }


                    MBmaster.ConfigDataPacket(0, 0X11, ref send, totalRegs, dataPacket, Convert.ToUInt16(writes + numberOfConfigFullBlocks));
                    if (send == null)
                    {
                        commError = true;
                        break;
                    }
                    else
                    {
                        if (send.Length > 8)
                        {
                            if (send[8] == 16)
                            {
                                commError = true;
                                break;
                            }
                        }
                    }
                    totalRegs += thisBlockSize;
                }
            }

            if (!commError)
            {
                // Finished is sent only after every block was accepted.
                MBmaster.ConfigWriteFinished(0, 0x11, ref send);
                if (send == null)
                {
                    commError = true;
                }
            }
            if (commError)
            {
                MessageBox.Show("Config Write Failed", "Write Could Not Be Completed", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Finds the device's COM port through WMI, opens it and returns it, or returns null after
        /// showing a help popup or an error. A device is recognised only by an exact Description of
        /// "Gadget Serial" or "PI USB to Serial". When exactly one of each kind is found, the PI
        /// port is returned, because its branch runs second and overwrites PrelimPort. Timeouts
        /// stay as SerialCnfg's constructor sets them. A SerialPortFixer failure ends in the catch.
        /// </summary>
        public SerialPort getSerialPort()
        {
            SerialPort PrelimPort = null;
            //get USB serial ports attached to the computer, search for the right devices, check ports to see if they're occupied
            string gadgetName = "Gadget Serial";
            string piName = "PI USB to Serial"; //used with pcc4
            try
            {
                List<string> foundgadgetpcc4s = new List<string>();
                List<string> foundpcc4s = new List<string>();

                string scopeString;
                ManagementScope winScope;

                scopeString = System.Environment.MachineName;


                // WMI scope for the root\cimv2 namespace of this machine, addressed by its machine
                // name.
                winScope = new ManagementScope(@"\\" + scopeString + @"\root\cimv2");

                ObjectQuery winQuery;
                ManagementObjectSearcher searcher;
                ManagementObjectCollection _Info;
                string descString = "";
                winQuery = new ObjectQuery("Select * from Win32_SerialPort");

                searcher = new ManagementObjectSearcher(winScope, winQuery);
                _Info = searcher.Get();

                // First pass over Win32_SerialPort, where DeviceID is the COM name such as COM6.
                foreach (ManagementObject obj in _Info)
                {
                    string desc = obj["Description"].ToString();
                    // The PNPDeviceID needs at least two backslashes. With fewer, the second
                    // IndexOf returns -1, Substring(0, -1) throws, and the catch reports the
                    // device as not connected. The cut keeps the text after the first backslash,
                    // skipping one more character, up to the next backslash, so "A\BC\D" gives
                    // "C".
                    string PNPid = (string)obj.GetPropertyValue("PNPDeviceID");
                    int end = PNPid.IndexOf(@"\");
                    PNPid = PNPid.Substring(end + 2, PNPid.Length - (end + 2));
                    end = PNPid.IndexOf(@"\");
                    PNPid = PNPid.Substring(0, end);
                    descString += desc + '\n';
                    if (desc == gadgetName)
                    {
                        string deviceID = obj["DeviceID"].ToString();
                        foundgadgetpcc4s.Add(deviceID);
                    }
                    else if (desc == piName)
                    {
                        string deviceID = obj["DeviceID"].ToString();
                        foundpcc4s.Add(deviceID);
                    }
                }


                ObjectQuery gwinQuery;
                // Second pass over working plug-and-play devices, those with
                // ConfigManagerErrorCode 0. It picks up matching devices that the first query did
                // not list. Their COM name is cut out of the Name text, and names already found
                // are not added twice.
                gwinQuery = new ObjectQuery("Select * from Win32_PNPEntity WHERE ConfigManagerErrorCode = 0");
                ManagementObjectSearcher gsearcher = new ManagementObjectSearcher(winScope, gwinQuery);
                ManagementObjectCollection ginfo;
                ginfo = gsearcher.Get();
                string Gdescstring = "";

                foreach (ManagementObject obj in ginfo)
                {
                    if (obj["Description"] != null)
                    {
                        string desc = obj["Description"].ToString();
                        Gdescstring += desc + "\n";
                        if (desc == gadgetName)
                        {

                            string CaptionName = obj["Name"].ToString(); //"Gadget Serial v6 (COM6)"  odd ball gadgets "Gadget Serial v6 (COM8)- Interface 2"
                            //substring between the brackets

                            int si = CaptionName.IndexOf("(COM");
                            // For "Gadget Serial v6 (COM8)- Interface 2", the first cut gives
                            // "COM8)- Interface 2" and the second stops before ")", giving "COM8".
                            // A Name without "(COM" is added whole.
                            if (si >= 0)
                            {
                                CaptionName = CaptionName.Substring(si + 1);
                                si = CaptionName.IndexOf(")");
                                if (si > 0)
                                {
                                    CaptionName = CaptionName.Substring(0, si);
                                }
                            }


                            if (!foundgadgetpcc4s.Contains(CaptionName))
                            {
                                foundgadgetpcc4s.Add(CaptionName); //FOuND FALLBACK
                            }
                        }
                        else if (desc == piName)
                        {
                            string deviceID = obj["Name"].ToString();
                            int si = deviceID.IndexOf("(COM");
                            if (si >= 0)
                            {
                                deviceID = deviceID.Substring(si + 1);
                                si = deviceID.IndexOf(")");
                                if (si > 0)
                                {
                                    deviceID = deviceID.Substring(0, si);
                                }
                            }
                            if (!foundpcc4s.Contains(deviceID))
                            {
                                foundpcc4s.Add(deviceID); //FOuND FALLBACK
                            }
                        }
                    }
                }

                // A port is taken only when exactly one device of a kind was found. More than one
                // gives a warning and no port from that kind.
                if (foundgadgetpcc4s.Count == 1)
                {

                    // SerialPortFixer runs on the port name before the port is configured and
                    // created. An exception from it goes to the catch below.
                    SerialPortFixer.Execute(foundgadgetpcc4s[0]);

                    SerialCnfg SrlPrt = new SerialCnfg(foundgadgetpcc4s[0]);

                    PrelimPort = new SerialPort(SrlPrt);
                }
                else if (foundgadgetpcc4s.Count > 1)
                {
                    MessageBox.Show(Application.Current.MainWindow, "This PC has more than one PCC4 attached.  Disconnect all extra PCC4s.", "PCC4 overabundance!", MessageBoxButton.OK);
                }

                if (foundpcc4s.Count == 1)
                {

                    SerialPortFixer.Execute(foundpcc4s[0]);

                    SerialCnfg SrlPrt = new SerialCnfg(foundpcc4s[0]);

                    PrelimPort = new SerialPort(SrlPrt);
                }
                else if (foundpcc4s.Count > 1)
                {
                    MessageBox.Show(Application.Current.MainWindow, "This PC has more than one PCC4 attached.  Disconnect all extra PCC4s.", "PCC4 overabundance!", MessageBoxButton.OK);
                }


                //sometimes the desired return port is occupied
                if (PrelimPort == null)
                {

                    // With no usable port, a modal help popup naming the gadget description is
                    // shown and null is returned.
                    GadgetHelpPopup Ghp = new GadgetHelpPopup(gadgetName);
                    Ghp.ShowDialog();

                }
                else
                {
                    // Opened only if it is not open already, so the caller always gets back an
                    // open port.
                    if (PrelimPort.IsOpen == false)
                    {
                        PrelimPort.Open();
                    }
                }

                return PrelimPort;


            }
            catch (Exception ex)
            {
                // Any failure during the search or the open shows the exception details and
                // returns null, so callers must handle a null port.
                MessageBox.Show(Application.Current.MainWindow, "PCC4 not connected\n" + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace + "\n");
                return null;
            }

        }

        /// <summary>
        /// Runs the same search as the overload above, but chooses and sets up the port
        /// differently. A single Gadget Serial device takes priority, and PI devices are checked
        /// only when no gadget was found. The chosen port's receive and transmit timeouts both get
        /// constTimeout as the constant and timeoutMultiplier as the multiplier; getPC4Version
        /// passes 5 and UInt32.MaxValue.
        /// </summary>
        public SerialPort getSerialPort(uint constTimeout, uint timeoutMultiplier)
        {
            SerialPort PrelimPort = null;
            SerialCnfg SrlPrt = null;
            //get USB serial ports attached to the computer, search for the right devices, check ports to see if they're occupied
            string gadgetName = "Gadget Serial";
            string piName = "PI USB to Serial"; //used with pcc4
            try
            {
                List<string> foundgadgetpcc4s = new List<string>();
                List<string> foundpcc4s = new List<string>();

                string scopeString;
                ManagementScope winScope;

                scopeString = System.Environment.MachineName;


                winScope = new ManagementScope(@"\\" + scopeString + @"\root\cimv2");

                ObjectQuery winQuery;
                ManagementObjectSearcher searcher;
                ManagementObjectCollection _Info;
                string descString = "";
                winQuery = new ObjectQuery("Select * from Win32_SerialPort");

                searcher = new ManagementObjectSearcher(winScope, winQuery);
                _Info = searcher.Get();

                // Unlike the overload above, this pass does not read or parse PNPDeviceID.
                foreach (ManagementObject obj in _Info)
                {
                    string desc = obj["Description"].ToString();

                    descString += desc + '\n';
                    if (desc == gadgetName)
                    {
                        string deviceID = obj["DeviceID"].ToString();
                        foundgadgetpcc4s.Add(deviceID);
                    }
                    else if (desc == piName)
                    {
                        string deviceID = obj["DeviceID"].ToString();
                        foundpcc4s.Add(deviceID);
                    }
                }


                ObjectQuery gwinQuery;
                gwinQuery = new ObjectQuery("Select * from Win32_PNPEntity WHERE ConfigManagerErrorCode = 0");
                ManagementObjectSearcher gsearcher = new ManagementObjectSearcher(winScope, gwinQuery);
                ManagementObjectCollection ginfo;
                ginfo = gsearcher.Get();
                string Gdescstring = "";

                // Same Name parsing and deduplication as in the overload above.
                foreach (ManagementObject obj in ginfo)
                {
                    if (obj["Description"] != null)
                    {
                        string desc = obj["Description"].ToString();
                        Gdescstring += desc + "\n";
                        if (desc == gadgetName)
                        {

                            string CaptionName = obj["Name"].ToString(); //"Gadget Serial v6 (COM6)"  odd ball gadgets "Gadget Serial v6 (COM8)- Interface 2"
                                                                         //substring between the brackets

                            int si = CaptionName.IndexOf("(COM");
                            if (si >= 0)
                            {
                                CaptionName = CaptionName.Substring(si + 1);
                                si = CaptionName.IndexOf(")");
                                if (si > 0)
                                {
                                    CaptionName = CaptionName.Substring(0, si);
                                }
                            }


                            if (!foundgadgetpcc4s.Contains(CaptionName))
                            {
                                foundgadgetpcc4s.Add(CaptionName);//FOuND!!! BACKUP
                            }
                        }
                        else if (desc == piName)
                        {
                            string deviceID = obj["Name"].ToString();
                            int si = deviceID.IndexOf("(COM");
                            if (si >= 0)
                            {
                                deviceID = deviceID.Substring(si + 1);
                                si = deviceID.IndexOf(")");
                                if (si > 0)
                                {
                                    deviceID = deviceID.Substring(0, si);
                                }
                            }
                            if (!foundpcc4s.Contains(deviceID))
                            {
                                foundpcc4s.Add(deviceID);//FOUND BACKUP
                            }
                        }
                    }
                }

                // These checks form one else-if chain. More than one gadget device shows a warning
                // and skips the PI checks, so null is returned and the help popup follows.
                if (foundgadgetpcc4s.Count == 1)
                {
                    // Errors from SerialPortFixer are swallowed here, so the port is still created
                    // and opened.
                    try
                    {
                        SerialPortFixer.Execute(foundgadgetpcc4s[0]);
                    }
                    catch
                    {
                    }

                    SrlPrt = new SerialCnfg(foundgadgetpcc4s[0]);

                    // Receive and transmit share the same constant and multiplier.
                    SrlPrt.RxTmoConst = constTimeout;
                    SrlPrt.RxTmoMulti = timeoutMultiplier;
                    SrlPrt.TxTmoConst = constTimeout;
                    SrlPrt.TxTmoMulti = timeoutMultiplier;

                    PrelimPort = new SerialPort(SrlPrt);
                }
                else if (foundgadgetpcc4s.Count > 1)
                {
                    MessageBox.Show(Application.Current.MainWindow, "This PC has more than one PCC4 attached.  Disconnect all other PCC-IV.", "PCC-IV overabundance!", MessageBoxButton.OK);
                }
                else if (foundpcc4s.Count == 1)
                {
                    try
                    {
                        SerialPortFixer.Execute(foundpcc4s[0]);
                    }
                    catch
                    {
                    }

                    SrlPrt = new SerialCnfg(foundpcc4s[0]);

                    SrlPrt.RxTmoConst = constTimeout;
                    SrlPrt.RxTmoMulti = timeoutMultiplier;
                    SrlPrt.TxTmoConst = constTimeout;
                    SrlPrt.TxTmoMulti = timeoutMultiplier;

                    PrelimPort = new SerialPort(SrlPrt);
                }
                else if (foundpcc4s.Count > 1)
                {
                    MessageBox.Show(Application.Current.MainWindow, "This PC has more than one PCC4 attached.  Disconnect all extra PCC4s.", "PCC4 overabundance!", MessageBoxButton.OK);
                }


                //sometimes the desired return port is occupied
                if (PrelimPort == null)
                {

                    GadgetHelpPopup Ghp = new GadgetHelpPopup(gadgetName);
                    Ghp.ShowDialog();

                }
                else
                {
                    if (PrelimPort.IsOpen == false)
                    {
                        PrelimPort.Open();
                    }
                }

                return PrelimPort;


            }
            catch (Exception ex)
            {
                // SrlPrt is set only once a device has been chosen, so its port name appears in
                // the message only for failures during configuration or opening.
                if (SrlPrt != null)
                {
                    MessageBox.Show(Application.Current.MainWindow, "PCC4 not connected\n" + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace
                                + "\n" + SrlPrt.PortName);
                }
                else
                {
                    MessageBox.Show(Application.Current.MainWindow, "PCC4 not connected\n" + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace);
                }
                return null;
            }

        }

    }
}
