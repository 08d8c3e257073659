/*
 * Gathers a drawing's configuration, sends it to a connected controller, and finds the serial port
 * that controller is on. uploadCurrentConfig drives the flow: after confirmation and node choice
 * it rebuilds the Modbus lists, checks tags and resolves off-page connectors. It then writes the
 * Modbus mapping and the saved drawing to the temp directory, reads the device version over serial
 * with getPC4Version, writes push button types into blocks through resolvePBType, and hands the
 * byte arrays to loadConfigSerial. getPC4Version holds examinerPort and SerialMaster only between
 * taking and releasing CommSem, and gets its port from the timeout overload of getSerialPort.
 * loadConfigEthernet is a chunked Modbus TCP path that sends the node config and Modbus mapping
 * under one CRC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using Modbus.Device;
using DraveZa_Library;
using DraveZa.ComObjects;
using System.Windows.Controls;
using DraveZa.ViewModel;
using Modbus.Data;
using Modbus.Message;
using System.IO.Ports;
using Fluent;
using Microsoft.Win32;
using System.IO;
using System.Management;
using ModbusTCP;
using DraveZa.FileIO;
using DraveZa.View.DesignerCanvas;
using DraveZa.View;
using SerialAlt;


namespace DraveZa
{
    public partial class NodeManager
    {
        /// <summary>
        /// Reads four version registers from slave 17 and returns them joined with dots, or an
        /// empty string when no serial port was found. Exceptions from the reads are not caught
        /// here; the finally block still disposes the master, closes the port and releases CommSem,
        /// so callers get the exception with the port already freed.
        /// </summary>
        public string getPC4Version()
        {
            string retVal = "";

            // Wait for any other serial user to release the semaphore before using the port.
            CommSem.Wait();

            IModbusSerialMaster ourMaster = null;
            // Every path ends with a newly created port: a missing or closed port is replaced, and
            // an open one is closed first so no earlier connection is reused. The timeout overload
            // returns null when no single matching device exists, and then the reads below are
            // skipped.
            if (examinerPort == null)
            {
                examinerPort = getSerialPort(5, UInt32.MaxValue);
            }
            else
            {
                if (examinerPort.IsOpen == false)
                {
                    examinerPort = getSerialPort(5, UInt32.MaxValue);
                }
                else
                {
                    examinerPort.Close();
                    examinerPort = getSerialPort(5, UInt32.MaxValue);
                }
            }

            if (examinerPort != null)
            {
                // The RTU master goes into the shared SerialMaster field as well as the local, and
                // the reads below use that field.
                ourMaster = ModbusSerialMaster.CreateRtu(examinerPort);
                SerialMaster = ourMaster;
            }

            try
            {
            if (examinerPort != null)
            {
                ushort[] result1 = null;
                ushort[] result2 = null;
                ushort[] result3 = null;
                ushort[] result4 = null;


                result1 = SerialMaster.ReadHoldingRegisters(17, Convert.ToUInt16(A5versionOctet1 - 1), 1);
                result2 = SerialMaster.ReadHoldingRegisters(17, Convert.ToUInt16(A5versionOctet2 - 1), 1);
                result3 = SerialMaster.ReadHoldingRegisters(17, Convert.ToUInt16(A5versionOctet3 - 1), 1);
                result4 = SerialMaster.ReadHoldingRegisters(17, Convert.ToUInt16(A5versionOctet4 - 1), 1);

                retVal = result1[0].ToString() + "." + result2[0].ToString() + "." + result3[0].ToString() + "." + result4[0].ToString();//Example: 86.101.100.113 -> V.E.D.Q -> PCC 2.10> (Q is the new "9" version letter)
            }
            }
            finally
            {

            // Master is disposed before the port closes, and both fields are nulled so the next
            // call starts from nothing; the semaphore is released last, after the port is closed.
            if (SerialMaster != null)
            {
                SerialMaster.Dispose();
                SerialMaster = null;
            }
            if (examinerPort != null)
            {
                examinerPort.Close();
                examinerPort = null;
            }

            CommSem.TryRelease();
            }

            return retVal;

        }


        /// <summary>
        /// Writes each push button's type into the hidden constant input of the PB block that feeds
        /// the button's source tag, and returns false if any button with a named source tag reaches
        /// no such block. Buttons with no source tag or an empty display name are skipped, and a
        /// null panelVM returns true. Each failing button shows its own message box, and the loop
        /// goes on to the remaining buttons.
        /// </summary>
        public bool resolvePBType()
        {
            bool retVal = true;//assume success

            if (panelVM != null)
            {
                foreach (PushButton loopPB in panelVM.PBs)
                {
                    // Becomes true once a matching block input has been written for the current
                    // button; staying false is the failure case checked after the traversal.
                    bool errorflag = false;
                    if (loopPB.SourceTag != null)
                    {
                        if (loopPB.SourceTag.DisplayName != "")
                        {
                            List<Connector> ConList = new List<Connector>();

                            // GetConnectors fills ConList with the tag block's connectors; only
                            // connections whose sink belongs to the tag block are followed below.
                            loopPB.SourceTag.TagBlock.Parent.GetConnectors(loopPB.SourceTag.TagBlock, ConList);

                            // The PB block definition supplies the function number that marks PB
                            // blocks on the canvas.
                            Block PBBlocks = LoadedDef.GetBlockItem("blckPB");

                            //Traverse the connections to find blocks attached - default is depth-first preorder traversal (so all sink connections are followed 1st branch by send to other blocks, same as FBD)
                            foreach (Connector loopCon in ConList)//this should be jus the sink connector
                            {
                                foreach (Connection loopConz in loopCon.conVMod.ConnectionsLt)
                                {
                                    if (loopConz.connVMod.SinkCt.conVMod.ParentDesignerItemDI == loopPB.SourceTag.TagBlock)
                                    {//we should only find one connection on the sink connector, because that list is really just a way to get to the connection, not a list of actual connections
                                        // A source with no parent item, or with an AdjoinerDot
                                        // parent, is an intermediate point rather than a block, so
                                        // the walk jumps to its branchConnection to reach the real
                                        // source.
                                        if (loopConz.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || loopConz.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                        {//if the connection item is a bullet, or an off-page connector, follow it to the block
                                            Connection tempSCon = loopConz.connVMod.SourceCt.conVMod.branchConnection;

                                            if (tempSCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || tempSCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                                            {//just follow two levels of bullet connections
                                                // Keeps jumping through branch connections until the
                                                // source is neither parentless nor an AdjoinerDot.
                                                // Example: tag fed by dot, fed by dot, fed by block
                                                // takes the first jump plus one pass of this loop.
                                                do
                                                {
                                                    tempSCon = tempSCon.connVMod.SourceCt.conVMod.branchConnection;
                                                } while (tempSCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || tempSCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot");

                                            }

                                            // Only a Block source is acted on; any other item type
                                            // ends the walk for this connection without setting
                                            // the flag.
                                            if (tempSCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                            {//you got a block
                                                // Content is cast directly to BlockVM, so a Block
                                                // item holding another content type throws
                                                // InvalidCastException.
                                                BlockVM tempBlk = (BlockVM)tempSCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;

                                                if (tempBlk.FunctionNum == PBBlocks.FunctionNumber)
                                                {
                                                    //you got a PB Block
                                                    for (int i = 0; i < tempBlk.Inputs.Count; i++)
                                                    {
                                                        // The stored value is the button's Type enum as its
                                                        // integer text, so a type with underlying value 2
                                                        // stores "2"; Content is then reassigned with the
                                                        // same block object.
                                                        if (tempBlk.Inputs[i].DisplayName == "PBHidden1RENAMEME")
                                                        {
                                                            if (tempBlk.Inputs[i].itemID == 3)//three is constant
                                                            {
                                                                tempBlk.Inputs[i].Value = ((int)loopPB.Type).ToString();
                                                                tempSCon.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content = tempBlk;
                                                                errorflag = true;
                                                            }
                                                        }

                                                    }
                                                }
                                            }

                                        }
                                        else if (loopConz.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                        {//you got a block
                                            // Direct case: the connection's source is already a
                                            // block, so the same PB match and write happen without
                                            // following branches.
                                            BlockVM tempBlk = (BlockVM)loopConz.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                            if (tempBlk.FunctionNum == PBBlocks.FunctionNumber)
                                            {
                                                //you got a PB Block
                                                for (int i = 0; i < tempBlk.Inputs.Count; i++)
                                                {
                                                    if (tempBlk.Inputs[i].DisplayName == "PBHidden1RENAMEME")
                                                    {
                                                        if (tempBlk.Inputs[i].itemID == 3)//three is constant
                                                        {
                                                            tempBlk.Inputs[i].Value = ((int)loopPB.Type).ToString();
                                                            loopConz.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content = tempBlk;
                                                            errorflag = true;
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Checked per button after all its connections are walked; one failure
                            // makes the method return false but does not stop later buttons from
                            // being written.
                            if (errorflag == false)
                            {
                                MessageBox.Show("Push Button Source Tag" + loopPB.SourceTag.DisplayName + " is not connected to a valid PB block.\nTransfer will be cancelled, please check the Panel Settings and the corresponding PB block.", "PB Source Tag Error", MessageBoxButton.OK);
                                retVal = false;//fail if the PB is not connected to anything
                            }
                        }
                    }
                }
            }

            return retVal;
        }



        /// <summary>
        /// Runs the full send sequence after the user confirms the write warning; a cancelled
        /// dialog, a cancelled node choice or an empty Nodes list ends it with nothing sent. Each
        /// later gate (tag names, off-page resolution, push button resolution, config error) stops
        /// the send when it fails, mostly with no message from this method.
        /// </summary>
        public void uploadCurrentConfig()
        {
            Node selectedNode = null;
            WriteWarning popup = new WriteWarning();
            bool? result;

            result = popup.ShowDialog();
            if (result == true)
            {
                // With several nodes the user picks one; with exactly one it is taken directly;
                // with none selectedNode stays null.
                if (Nodes.Count > 1)
                {
                    NodeSelectPage nSelector = new NodeSelectPage(this);
                    result = nSelector.ShowDialog();
                    if (result == true)
                    {
                        selectedNode = nSelector.SelectedNode;
                    }
                }
                else if (Nodes.Count == 1)
                {//if there is only one node, there is no need for the selection screen
                    selectedNode = Nodes[0];
                }

                if (selectedNode != null)
                {
                    List<Tag> ourList = new List<Tag>();

                    // Rebuilding the Modbus lists before checkTagNames means the check and the
                    // later register mapping both use the current tags.
                    TagsLayoutID = MDBList.createModbuslists();  // go through tag list and completely rebuild the modbus list to account for new conditions

                    TagList checkList = new TagList(this);
                    bool checkTags = checkTagNames(checkList);

                    if (checkTags == true)
                    {

                        // These values are written into DrawFileInfo before system tags and
                        // message registers are added, so addMessageRegisters always receives 8000
                        // as start and 1000 for both counts, whatever the file held.
                        DrawFileInfo.ModbusMessageCount = 1000;//these are the new default values because we auto-increment by message square now
                        DrawFileInfo.ModbusMessageStartAddress = 8000;
                        DrawFileInfo.A5ModbusMessageCount = 1000;//these are the new default values because we auto-increment by message square now
                        DrawFileInfo.SpecialRegisterBufferStart = 0;



                        // When PLINK_IA_Enabled is 0, the three named system tags are left out;
                        // any other value keeps every default tag.
                        if (selectedNode.PLINK_IA_Enabled == 0)//don't include the extra PLINK systag blocks, they might cause a conflict in the modbus mappings
                        {
                            foreach (Tag loopTag in DefaultTagList)
                            {
                                if (loopTag.DisplayName != "PLINK_IA_Block" &&
                                    loopTag.DisplayName != "PLINK_IA_Parameter" &&
                                    loopTag.DisplayName != "PLINK_IA_Value")
                                {
                                    ourList.Add(loopTag);
                                }
                            }
                        }
                        else
                        {
                            foreach (Tag loopTag in DefaultTagList)
                            {
                                ourList.Add(loopTag);
                            }
                        }
                        // addSystemTags and addMessageRegisters both run after createModbuslists,
                        // so they work on the rebuilt lists.
                        MDBList.addSystemTags(ourList);

                        MDBList.addMessageRegisters(DrawFileInfo.ModbusMessageStartAddress, DrawFileInfo.ModbusMessageCount, DrawFileInfo.A5ModbusMessageCount, DrawFileInfo.SpecialRegisterBufferStart);

                        //Resolve all of the offpages
                        checkTags = offpageconnectors.resolveOffpageConnections(ExistingCanvas, true);

                        // checkTags now holds the off-page result; a failure ends the send with no
                        // message from this method.
                        if (checkTags == true)
                        {

                            string modbusRegisterFile = ModbusConfig.modbusRegisterBuffer(this, selectedNode);
                            string modbusCoilfile = ModbusConfig.modbusCoilBuffer(this, selectedNode);
                            string modbusSettingsFile = ourModbusSettings.getSettingsString();

                            // The mapping is the register buffer, coil buffer and settings string,
                            // each followed by a newline; the same text goes to the modConfig temp
                            // file and, as UTF-8 bytes, to the device.
                            string ModbusBigList = modbusRegisterFile + "\n" + modbusCoilfile +"\n" +  modbusSettingsFile + "\n";

                            string currentDirectory = App.Instance.TempDirectory;

                            // The temp directory is only checked, not created here; if it is
                            // missing, one message box is shown and nothing is sent.
                            if (Directory.Exists(currentDirectory) == true)
                            {
                                DraveZa_Library.FileIO.WriteToTextFile(currentDirectory + @"\modConfig", ModbusBigList);

                                string ourfile = currentDirectory + @"\completeFile.pcc4";



                                // Save writes the drawing to the temp path first and the bytes are
                                // read back from that file, so archive matches the drawing as just
                                // saved.
                                Save(false, ourfile);//creates the .pcc file


                                byte[] archive = File.ReadAllBytes(ourfile);// reads the .pcc file
                                byte[] modArchive = System.Text.Encoding.UTF8.GetBytes(ModbusBigList);//convert the modbus mapping to a byte array


                                string panelString;

                                byte[] panelArchive = new byte[0];
                                // Called even when there is no panel; it takes and releases
                                // CommSem and the serial port before loadConfigSerial runs. An
                                // empty result, from no port found, picks the getPanelString(true)
                                // format below.
                                string pc4Version = getPC4Version();//returns the version registers as 86.101.100.113

                                if (panelVM != null)
                                {
                                    // When panelVM is null, checkTags keeps the true value from
                                    // off-page resolution and panelArchive stays empty.
                                    checkTags = resolvePBType();

                                    // Only this one exact version string selects
                                    // getPanelString(false); every other value, empty included,
                                    // uses true.
                                    if(pc4Version == "53.85.110.117")//this error happens with the PC if you plug in it without getting the version first, like a firmware upload for example
                                    {
                                        panelString = this.panelVM.getPanelString(false);//pc-distro file
                                    }
                                    else
                                    {
                                        panelString = this.panelVM.getPanelString(true);//pc4 file
                                    }

                                    // A trailing newline is added before the panel text goes to
                                    // the panelconfig temp file and becomes panelArchive.
                                    panelString = panelString + "\n";
                                    DraveZa_Library.FileIO.WriteToTextFile(currentDirectory + @"\panelconfig", panelString);//legacy saving of panel to temp
                                    panelArchive = System.Text.Encoding.UTF8.GetBytes(panelString);
                                }

                                // Push button resolution must succeed, and then ConfigClass must
                                // report Error 0, before anything is sent.
                                if (checkTags == true)
                                {
                                    // Built for the selected node's number with 0 as the last
                                    // argument; a nonzero newConStruct.Error ends the send with no
                                    // message here.
                                    ConfigClass nConfig = new ConfigClass(this, selectedNode.NodeNumber, 0);

                                    if (nConfig.newConStruct.Error == 0)
                                    {
                                        // The node config bytes also go to ethConfig in the temp
                                        // directory; loadConfigSerial then gets config, Modbus
                                        // mapping, panel and drawing bytes in that order.
                                        byte[] myByte = nConfig.getBytes(loadedSpecs);
                                        System.IO.File.WriteAllBytes(currentDirectory + @"\ethConfig", myByte);

                                        loadConfigSerial(myByte, modArchive, panelArchive, archive);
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
        /// Sends the node config and the Modbus mapping to a device over Modbus TCP in chunks of at
        /// most 4000 bytes, framed by init and finished calls. A single CRC covers both arrays
        /// joined. A null reply or a reply with 16 at byte 8 stops the transfer, and one message
        /// box reports the failure.
        /// </summary>
        private void loadConfigEthernet(byte[] configBytes,  byte[] modbusConfigBytes)
        {
            bool errorflag = false;

            ushort configPackets = 0;
            ushort configDataSize = 4000;

            byte[] returnByteArray = new byte[0];

            
            CRC16 myCRC = new CRC16();


            // CRC input is config bytes followed by Modbus bytes, the same order they are sent;
            // crcByte keeps it high byte first, so 0x1A2B becomes { 0x1A, 0x2B }.
            byte[] CRCbuffer = new byte[configBytes.Length + modbusConfigBytes.Length];
            System.Array.Copy(configBytes, CRCbuffer, configBytes.Length);
            System.Array.Copy(modbusConfigBytes, 0, CRCbuffer, configBytes.Length, modbusConfigBytes.Length);
            
            ushort computedCRC = myCRC.CRCrev16(CRCbuffer);

            UInt32 offsetter = 0;
            byte[] crcByte = new byte[] { (byte)((computedCRC & 0xFF00) >> 8), (byte)(computedCRC & 0x00FF) };


            ModbusTCP.Master MBmaster = new ModbusTCP.Master();
            MBmaster.connect("192.168.1.66", 1502);
            MBmaster.OnException += new ModbusTCP.Master.ExceptionData(MBmaster_OnException);

            // Ceiling division: 9000 bytes give 2 full packets plus 1 for the 1000-byte remainder,
            // so 3. Convert.ToUInt16 throws if the count exceeds 65535.
            ushort configPacketCount = Convert.ToUInt16(configBytes.Length / configDataSize);

            if (configBytes.Length % configDataSize > 0)
            {
                configPacketCount++;
            }

            configPackets = Convert.ToUInt16(configPacketCount);


            ushort modConfigPackets = Convert.ToUInt16(modbusConfigBytes.Length / configDataSize);
            if (modbusConfigBytes.Length % configDataSize > 0)
            {
                modConfigPackets++;
            }




            // Init carries the CRC, the config packet count and the Modbus mapping's byte length;
            // the Modbus packet count itself is not sent here.
            MBmaster.ConfigWriteInit(0, 17, ref returnByteArray, crcByte, configPackets, Convert.ToUInt32(modbusConfigBytes.Length));

            if (returnByteArray == null)
            {
                errorflag = true;
            }
            if (errorflag == false)
            {
                for (ushort i = 0; i < configPacketCount; i++)
                {
                    ushort thisConfigDataSize = configDataSize;

                    // Only the last packet is cut to the remainder; with 9000 bytes the sizes are
                    // 4000, 4000, 1000. An exact multiple leaves every packet at 4000.
                    if (i + 1 == configPacketCount && configBytes.Length % configDataSize > 0)
                    {
                        thisConfigDataSize = Convert.ToUInt16(configBytes.Length % configDataSize);
                    }
                    else
                    {
                        thisConfigDataSize = configDataSize;
                    }

                    byte[] configBuff = new byte[thisConfigDataSize];

                    for (int j = 0; j < thisConfigDataSize; j++)
                    {
                        configBuff[j] = configBytes[j + offsetter];
                    }
                    // offsetter is this chunk's byte offset within configBytes and i is its packet
                    // number; both travel with the data.
                    MBmaster.ConfigDataPacket(0, 17, ref returnByteArray, offsetter, configBuff, i);

                    if (returnByteArray == null)
                    {
                        errorflag = true;
                        break;
                    }
                    else if (returnByteArray.Length > 8)
                    {
                        // A reply longer than 8 bytes with 16 at index 8 counts as a rejection;
                        // shorter non-null replies count as success.
                        if (returnByteArray[8] == 16)
                        {
                            errorflag = true;
                            break;
                        }
                    }
                    offsetter += thisConfigDataSize;
                }
            }
            if (errorflag == false)
            {
                // offsetter restarts at 0, so Modbus chunk offsets are relative to
                // modbusConfigBytes, while packet numbers carry on after the config packets: with
                // 3 config packets the first Modbus packet is number 3.
                offsetter = 0;
                for (ushort i = 0; i < modConfigPackets; i++)
                {
                    ushort thisConfigDataSize = configDataSize;

                    if (i + 1 == modConfigPackets && modbusConfigBytes.Length % configDataSize > 0)
                    {
                        thisConfigDataSize = Convert.ToUInt16(modbusConfigBytes.Length % configDataSize);
                    }
                    else
                    {
                        thisConfigDataSize = configDataSize;
                    }

                    byte[] configBuff = new byte[thisConfigDataSize];

                    for (int j = 0; j < thisConfigDataSize; j++)
                    {
                        configBuff[j] = modbusConfigBytes[j + offsetter];
                    }
                    MBmaster.ConfigDataPacket(0, 17, ref returnByteArray, offsetter, configBuff, Convert.ToUInt16(i + configPacketCount));

                    if (returnByteArray == null)
                    {
                        errorflag = true;
                        break;
                    }
                    else if (returnByteArray.Length > 8)
                    {
                        if (returnByteArray[8] == 16)
                        {
                            errorflag = true;
                            break;
                        }
                    }
                    offsetter += thisConfigDataSize;
                }
            }

            if (errorflag == false)
            {
                // Finished is sent only if every packet went through; a null reply here still
                // counts as failure.
                MBmaster.ConfigWriteFinished(0, 17, ref returnByteArray);
                if (returnByteArray == null)
                {
                    errorflag = true;
                }
            }
            if (errorflag)
            {
                MessageBox.Show("Config Write Failed", "Write Could Not Be Completed", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Finds the device's COM port through WMI and opens it with default SerialCnfg settings.
        /// Two device descriptions are matched, each into its own list, and a port is made from a
        /// list only if it holds exactly one name. The lists are checked one after the other
        /// without else, so when each holds one name the second list's port is the one returned.
        /// Returns null, after a help popup or an error message, when no port results or any step
        /// throws.
        /// </summary>
        public SerialAlt.SerialPort getSerialPort()
        {
            SerialAlt.SerialPort port = null;
            string targetPortName = "Gadget Serial";
            string pc4PortName = "PI USB to Serial";

            try
            {
                List<string> results = new List<string>();
                List<string> pc4Results = new List<string>();

                string compName = Environment.MachineName;
                ManagementScope Scope = new ManagementScope(@"\\" + compName + @"\root\cimv2");
                ObjectQuery objQuery = new ObjectQuery("Select * from Win32_SerialPort");

                ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(Scope, objQuery);
                ManagementObjectCollection ourCollection = objSearcher.Get();

                foreach (ManagementObject obj in ourCollection)
                {
                    // Exact, case-sensitive match on Description; the DeviceID of a
                    // Win32_SerialPort entry is its COM name.
                    string tdescription = obj["Description"].ToString();

                    string myString = (string)obj.GetPropertyValue("PNPDeviceID");

                    int indexOf = myString.IndexOf(@"\");

                    myString = myString.Substring(indexOf + 2, myString.Length - (indexOf + 2));

                    indexOf = myString.IndexOf(@"\");

                    myString = myString.Substring(0, indexOf);

                    if (tdescription == targetPortName)
                    {
                        string thisPort = obj["DeviceID"].ToString();
                        results.Add(thisPort);
                    }
                    else if (tdescription == pc4PortName)
                    {
                        string thisPort = obj["DeviceID"].ToString();
                        pc4Results.Add(thisPort);
                    }
                }
                // Second pass over Plug and Play devices with no configuration error adds ports
                // seen only there; names already found in the first pass are not added twice.
                ObjectQuery objQuery2 = new ObjectQuery("Select * from Win32_PNPEntity WHERE ConfigManagerErrorCode = 0");

                ManagementObjectSearcher objSearcher2 = new ManagementObjectSearcher(Scope, objQuery2);
                ManagementObjectCollection ourCollection2 = objSearcher2.Get();

                foreach (ManagementObject obj in ourCollection2)
                {
                    if (obj["Description"] != null)
                    {
                        string tdescription = obj["Description"].ToString();

                        if (tdescription == targetPortName)
                        {
                            string thisPort = obj["Name"].ToString();
                            // The COM name is cut from the display name: "Device (COM7)" becomes
                            // "COM7)" after the first Substring and "COM7" after the second.
                            // Without "(COM" the whole name is kept.
                            int startIndex = thisPort.IndexOf("(COM");
                            if (startIndex >= 0)
                            {
                                thisPort = thisPort.Substring(startIndex + 1);
                                startIndex = thisPort.IndexOf(")");
                                if (startIndex > 0)
                                {
                                    thisPort = thisPort.Substring(0, startIndex);
                                }
                            }
                            if (results.Contains(thisPort) == false)
                            {
                                results.Add(thisPort);
                            }
                        }
                        else if (tdescription == pc4PortName)
                        {
                            string thisPort = obj["Name"].ToString();
                            int startIndex = thisPort.IndexOf("(COM");
                            if (startIndex >= 0)
                            {
                                thisPort = thisPort.Substring(startIndex + 1);
                                startIndex = thisPort.IndexOf(")");
                                if (startIndex > 0)
                                {
                                    thisPort = thisPort.Substring(0, startIndex);
                                }
                            }
                            if (pc4Results.Contains(thisPort) == false)
                            {
                                pc4Results.Add(thisPort);
                            }
                        }
                    }
                }

                // One match makes the port; several show a warning and leave port null unless the
                // other list supplies one.
                if (results.Count == 1)
                {
                    Modbus.SerialPortFixer.Execute(results[0]);
                    port = new SerialAlt.SerialPort(new SerialAlt.SerialCnfg(results[0]));
                }
                else if (results.Count > 1)
                {
                    MessageBox.Show(Application.Current.MainWindow, "This PC has more than one PCC4 attached.  Disconnect all extra PCC4s.", "PCC4 overabundance!", MessageBoxButton.OK);
                    //just let it die here it will suicide if we don't get a port that's fine
                }

                if (pc4Results.Count == 1)
                {
                    Modbus.SerialPortFixer.Execute(pc4Results[0]);
                    port = new SerialAlt.SerialPort(new SerialAlt.SerialCnfg(pc4Results[0]));
                }
                else if (pc4Results.Count > 1)
                {
                    MessageBox.Show(Application.Current.MainWindow, "This PC has more than one PCC4 attached.  Disconnect all extra PCC4s.", "PCC4 overabundance!", MessageBoxButton.OK);
                    //just let it die here it will suicide if we don't get a port that's fine
                }

                // A null port shows the help popup for the first description, whichever list came
                // up empty. Otherwise the port is opened if needed, so callers get an open port.
                if (port == null)
                {
                    GadgetHelpPopup warning = new GadgetHelpPopup(targetPortName);
                    warning.ShowDialog();
                }
                else
                {
                    if (port.IsOpen == false)
                    {
                        port.Open();
                    }
                }

                return port;
            }
            catch (Exception e)
            {
                // Any exception, including one from opening the port, shows the message with stack
                // trace and returns null.
                MessageBox.Show(Application.Current.MainWindow, "PCC4 not connected\n" + e.Message + "\n" + e.Source + "\n" + e.StackTrace + "\n");
                return null;
            }
        }



        /// <summary>
        /// Same search as the parameterless overload, but sets receive and transmit timeouts from
        /// the arguments and picks ports through one else-if chain. One match in the first list
        /// wins; the second list is used only when the first is empty. Several matches in the first
        /// list show a warning and leave port null without looking at the second list.
        /// </summary>
        public SerialAlt.SerialPort getSerialPort(uint constTimeout, uint timeoutMultiplier)
        {
            SerialAlt.SerialPort port = null;
            SerialCnfg portCnf = null;
            string targetPortName = "Gadget Serial";
            string pc4PortName = "PI USB to Serial";

            try
            {
                List<string> results = new List<string>();
                List<string> pc4Results = new List<string>();

                string compName = Environment.MachineName;
                ManagementScope Scope = new ManagementScope(@"\\" + compName + @"\root\cimv2");
                ObjectQuery objQuery = new ObjectQuery("Select * from Win32_SerialPort");

                ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(Scope, objQuery);
                ManagementObjectCollection ourCollection = objSearcher.Get();

                foreach (ManagementObject obj in ourCollection)
                {
                    string tdescription = obj["Description"].ToString();

                    if (tdescription == targetPortName)
                    {
                        string thisPort = obj["DeviceID"].ToString();
                        results.Add(thisPort);
                    }
                    else if (tdescription == pc4PortName)
                    {
                        string thisPort = obj["DeviceID"].ToString();
                        pc4Results.Add(thisPort);
                    }
                }
                ObjectQuery objQuery2 = new ObjectQuery("Select * from Win32_PNPEntity WHERE ConfigManagerErrorCode = 0");

                ManagementObjectSearcher objSearcher2 = new ManagementObjectSearcher(Scope, objQuery2);
                ManagementObjectCollection ourCollection2 = objSearcher2.Get();

                foreach (ManagementObject obj in ourCollection2)
                {
                    if (obj["Description"] != null)
                    {
                        string tdescription = obj["Description"].ToString();

                        if (tdescription == targetPortName)
                        {
                            string thisPort = obj["Name"].ToString();
                            int startIndex = thisPort.IndexOf("(COM");
                            if (startIndex >= 0)
                            {
                                thisPort = thisPort.Substring(startIndex + 1);
                                startIndex = thisPort.IndexOf(")");
                                if (startIndex > 0)
                                {
                                    thisPort = thisPort.Substring(0, startIndex);
                                }
                            }
                            if (results.Contains(thisPort) == false)
                            {
                                results.Add(thisPort);
                            }
                        }
                        else if (tdescription == pc4PortName)
                        {
                            string thisPort = obj["Name"].ToString();
                            int startIndex = thisPort.IndexOf("(COM");
                            if (startIndex >= 0)
                            {
                                thisPort = thisPort.Substring(startIndex + 1);
                                startIndex = thisPort.IndexOf(")");
                                if (startIndex > 0)
                                {
                                    thisPort = thisPort.Substring(0, startIndex);
                                }
                            }
                            if (pc4Results.Contains(thisPort) == false)
                            {
                                pc4Results.Add(thisPort);
                            }
                        }
                    }
                }

                if (results.Count == 1)
                {
                    Modbus.SerialPortFixer.Execute(results[0]);
                    portCnf = new SerialCnfg(results[0]);
                    // Receive and transmit get the same pair of values; getPC4Version passes 5 and
                    // UInt32.MaxValue.
                    portCnf.RxTmoConst = constTimeout;
                    portCnf.RxTmoMulti = timeoutMultiplier;
                    portCnf.TxTmoConst = constTimeout;
                    portCnf.TxTmoMulti = timeoutMultiplier;

                    port = new SerialAlt.SerialPort(portCnf);
                }
                else if (results.Count > 1)
                {
                    MessageBox.Show(Application.Current.MainWindow, "This PC has more than one PCC4 attached.  Disconnect all other PCC-IV.", "PCC-IV overabundance!", MessageBoxButton.OK);
                    //just let it die here it will suicide if we don't get a port that's fine
                }
                else if (pc4Results.Count == 1)
                {
                    Modbus.SerialPortFixer.Execute(pc4Results[0]);
                    portCnf = new SerialCnfg(pc4Results[0]);
                    portCnf.RxTmoConst = constTimeout;
                    portCnf.RxTmoMulti = timeoutMultiplier;
                    portCnf.TxTmoConst = constTimeout;
                    portCnf.TxTmoMulti = timeoutMultiplier;

                    port = new SerialAlt.SerialPort(portCnf);
                }
                else if (pc4Results.Count > 1)
                {
                    MessageBox.Show(Application.Current.MainWindow, "This PC has more than one PCC4 attached.  Disconnect all extra PCC4s.", "PCC4 overabundance!", MessageBoxButton.OK);
                    //just let it die here it will suicide if we don't get a port that's fine
                }

                // As in the other overload, a null port shows the help popup, and otherwise the
                // port is opened if needed before it is returned.
                if (port == null)
                {
                    GadgetHelpPopup warning = new GadgetHelpPopup(targetPortName);
                    warning.ShowDialog();
                }
                else
                {
                    if (port.IsOpen == false)
                    {
                        port.Open();
                    }
                }

                return port;
            }
            catch (Exception e)
            {
                // portCnf is set only after a single port was chosen, so its PortName appears only
                // for failures at or after that point, such as opening the port.
                if (portCnf != null)
                {
                    MessageBox.Show(Application.Current.MainWindow, "PCC4 not connected\n" + e.Message + "\n" + e.Source + "\n" + e.StackTrace + "\n" + portCnf.PortName);
                }
                else
                {
                    MessageBox.Show(Application.Current.MainWindow, "PCC4 not connected\n" + e.Message + "\n" + e.Source + "\n" + e.StackTrace);
                }
                return null;
            }
        }
        
    }
}
