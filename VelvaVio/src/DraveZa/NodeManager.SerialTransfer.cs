using DraveZa.View;
using Modbus.Device;
using SerialAlt;
using System;
using System.IO;
using System.Windows;
using DraveZa.ComObjects;
using System.Collections.Generic;
using System.Text;
using DraveZa_Library;

namespace DraveZa
{
    public partial class NodeManager
    {
        /// <summary>
        /// Writes the config, the modbus config, the panel config and the config file bytes to the controller over serial.
        /// The header packet holds a CRC over all of the data, the packet offsets and the lengths of each part.
        /// </summary>
        /// <param name="configBytes">Config bytes to write to the controller</param>
        /// <param name="modbusConfigBytes">Modbus config bytes to write to the controller</param>
        /// <param name="panelConfigBytes">Panel config bytes to write to the controller</param>
        /// <param name="CompConfigFileBytes">Config file bytes to write to the controller</param>
        private void loadConfigSerial(byte[] configBytes, byte[] modbusConfigBytes, byte[] panelConfigBytes, byte[] CompConfigFileBytes)
        {
            // The same release runs again at the end of the method, on both the port and the
            // no-port path. An exception thrown outside the guarded Modbus calls leaves the method
            // before that final release.
            CommSem.TryRelease();
            CommSem.Wait();
            //This is basically perfectly the same as we used for getting the value of a single tag,
            //just instead of only 11 bytes we are going up to the whole config anywhere from a kb to 10 kb
            if (examinerPort == null)
            {
                // Every branch ends with a fresh port from getSerialPort. An already open port is
                // closed first, so no handle from an earlier transfer is reused.
                examinerPort = getSerialPort(5u, uint.MaxValue);
            }
            else if (!examinerPort.IsOpen)
            {
                examinerPort = getSerialPort(5u, uint.MaxValue);
            }
            else { examinerPort.Close(); examinerPort = getSerialPort(5u, uint.MaxValue); }
            // If getSerialPort returns null, nothing is sent, no progress window appears, and the
            // method only releases CommSem.
            if (examinerPort != null) { SerialMaster = ModbusSerialMaster.CreateRtu(examinerPort); }
            if (examinerPort != null)
            {
                // Progress advances once after the header, once per data packet and once after the
                // finish call, so the two extra slots match the header and finish steps. With 3
                // config, 1 Modbus, 1 panel and 2 file packets, maxPackets is 9 and the last
                // update shows 9.
                int maxPackets = 2; //It seems we need to always have one more packet at a minimium than calculated, not sure why. Maybe due to the status bits
                int progBarCurPackInd = 0;
                bool badExcep = false;
                //Baud rate locking
                ushort wBaud = 1000; //default for ER series                
                try
                {
                    // Reads one holding register from unit 17. A value of 1 selects 4000-byte
                    // packets, while 0, 65 and anything else keep 1000. If the read throws, wBaud
                    // stays 1000 and HandleModbusException decides whether the transfer goes on.
                    switch (
                    SerialMaster.ReadHoldingRegisters(17, Convert.ToUInt16(A5TransferSpeedReg - 1), 1)[0]
                    )
                    {
                        case 0:
                            wBaud = 1000;
                            break;
                        case 1:
                            wBaud = 4000;
                            break;
                        case 65:
                            wBaud = 1000;
                            break;
                        default:
                            wBaud = 1000;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    badExcep = HandleModbusException(ex);
                }

                ushort tagConfOff = 0;
                uint curByteOffset = 0, curWrByte= 0;                
                string headerString = "NewConfigWrite";
                byte[] headerStrByteArr = Encoding.ASCII.GetBytes(headerString);
                string configDoneHeaderStr = "ConfigFinished";
                byte[] configDoneHeaderByteArr = Encoding.ASCII.GetBytes(configDoneHeaderStr);
                CRC16 crc = new CRC16();
                byte[] configBytesWCRC = new byte[configBytes.Length + modbusConfigBytes.Length];
                byte[] panelConfigBytesWCRC = new byte[configBytes.Length + modbusConfigBytes.Length + panelConfigBytes.Length];
                // The CRC sent in the header comes only from this last buffer, which holds all
                // four parts back to back. readConfigSerial recomputes the CRC over the parts in
                // the same order.
                byte[] CompConfigFileBytesWCRC = new byte[configBytes.Length + modbusConfigBytes.Length + panelConfigBytes.Length + CompConfigFileBytes.Length];

                Array.Copy(configBytes, CompConfigFileBytesWCRC, configBytes.Length);
                Array.Copy(configBytes, panelConfigBytesWCRC, configBytes.Length);
                Array.Copy(configBytes, configBytesWCRC, configBytes.Length);

                Array.Copy(modbusConfigBytes, 0, CompConfigFileBytesWCRC, configBytes.Length, modbusConfigBytes.Length);
                Array.Copy(modbusConfigBytes, 0, panelConfigBytesWCRC, configBytes.Length, modbusConfigBytes.Length);
                Array.Copy(modbusConfigBytes, 0, configBytesWCRC, configBytes.Length, modbusConfigBytes.Length);

                Array.Copy(panelConfigBytes, 0, CompConfigFileBytesWCRC, configBytes.Length + modbusConfigBytes.Length, panelConfigBytes.Length);
                Array.Copy(panelConfigBytes, 0, panelConfigBytesWCRC, configBytes.Length + modbusConfigBytes.Length, panelConfigBytes.Length);

                Array.Copy(CompConfigFileBytes, 0, CompConfigFileBytesWCRC, configBytes.Length + modbusConfigBytes.Length + panelConfigBytes.Length, CompConfigFileBytes.Length);
                              
                ushort configWCRC = crc.CRCrev16(CompConfigFileBytesWCRC);
                crc.CRCrev16(configBytes);
                crc.CRCrev16(configBytesWCRC);
                crc.CRCrev16(panelConfigBytesWCRC);
                // "NewConfigWrite" is 14 ASCII bytes, so the header is 34 bytes. The fields sit at
                // these bytes: CRC 14-15, config packet count 16-17, Modbus length 18-21, first
                // panel packet 22-23, panel length 24-27, first file packet 28-29, file length
                // 30-33. Each field is most significant byte first.
                byte[] headerPacket = new byte[headerStrByteArr.Length + 2 + 2 + 4 + 2 + 4 + 2 + 4]; //Header is header string + CRC(2b) + draw pack count(2b) + modbus length(4b) + panel pack index(2b) + panel length(4b) + file pack index(2b) + file length(4b)
                for (int i = 0; i < headerStrByteArr.Length; i++)
                {
                    headerPacket[i] = headerStrByteArr[i];
                }
                headerPacket[headerStrByteArr.Length] = (byte)((configWCRC & 0xFF00) >> 8); //CRC is stored in MSB
                headerPacket[headerStrByteArr.Length + 1] = (byte)(configWCRC & 0xFF); //CRC is stored in LSB
                // With 1000-byte packets, a 2500-byte config takes 3 packets and a 2000-byte one
                // takes 2. An empty part takes 0 packets and sends nothing.
                int drawPackCount = configBytes.Length / wBaud;  // Calculate Number of config packets by dividing by the number of Holding registers we are writing to
                if ((configBytes.Length % (wBaud)) > 0) //Is there an overhang?
                {
                    drawPackCount++; //Add a packet to accomidate the overhang
                }
                // Convert.ToUInt16 throws OverflowException above 65535 packets, and nothing in
                // this method catches it.
                ushort drawPackInds = Convert.ToUInt16(drawPackCount);
                maxPackets = maxPackets + drawPackCount; //Set the max packets to the Config packets, 1 modbus packet, 1 panel packets and 1 status packets

                ushort modbusPackInds = Convert.ToUInt16(modbusConfigBytes.Length / wBaud);  // Calculate Number of config packets by dividing by the number of Holding registers we are writing to
                if ((modbusConfigBytes.Length % (wBaud)) > 0) //Is there an overhang?
                {
                    modbusPackInds++; //Add a packet to accomidate the overhang
                }
                // Packet indexes run across all parts in order, so the panel part starts after the
                // config and Modbus packets. With 3 config and 1 Modbus packet, the first panel
                // packet is 4.
                tagConfOff = Convert.ToUInt16(Convert.ToUInt16(drawPackCount) + Convert.ToUInt16(modbusPackInds)); //Set the TagConfOffset to after the config packets
                maxPackets = maxPackets + modbusPackInds; //Set the max packets to the Config packets, 1 modbus packet, 1 panel packets and 1 status packets                

                ushort panelPackInds = Convert.ToUInt16(panelConfigBytes.Length / wBaud);  // Calculate Number of config packets by dividing by the number of Holding registers we are writing to
                if ((panelConfigBytes.Length % (wBaud)) > 0) //Is there an overhang?
                {
                    panelPackInds++; //Add a packet to accomidate the overhang
                }
                // Despite its name, curByteOffset holds the index of the first file packet here.
                // With 3, 1 and 2 packets, the file starts at packet 6.
                curByteOffset = Convert.ToUInt16(Convert.ToUInt16(drawPackCount) + Convert.ToUInt16(modbusPackInds) + Convert.ToInt16(panelPackInds)); //Set the TagConfOffset to after the config packets
                maxPackets = maxPackets + panelPackInds; //Set the max packets to the Config packets, 1 modbus packet, 1 panel packets and 1 status packets

                ushort complBndSetupPackInds = Convert.ToUInt16(CompConfigFileBytes.Length / wBaud);  // Calculate Number of config packets by dividing by the number of Holding registers we are writing to
                if ((CompConfigFileBytes.Length % (wBaud)) > 0) //Is there an overhang?
                {
                    complBndSetupPackInds++; //Add a packet to accomidate the overhang
                }
                maxPackets = maxPackets + complBndSetupPackInds; //Set the max packets to the Config packets, 1 modbus packet, 1 compile bundle packet and 1 status packets

                //Setup Popup for progress
                PopUpProgress prgdialog = new PopUpProgress(maxPackets);
                prgdialog.pbStatus.Value = 0;
                prgdialog.Show();
                prgdialog.update(progBarCurPackInd, "Waiting for Modbus...");


                // The indexes picked here rely on BitConverter's little-endian order on this host.
                // [1] is the high byte of a ushort and [3] the high byte of a uint, so each field
                // goes out most significant byte first. Only the low two bytes of the uint
                // curByteOffset are sent.
                byte[] drawFilePackLength = BitConverter.GetBytes(drawPackInds);
                headerPacket[headerStrByteArr.Length + 2] = drawFilePackLength[1];
                headerPacket[headerStrByteArr.Length + 3] = drawFilePackLength[0];

                // The config part is described by its packet count, the other three parts by their
                // byte length.
                byte[] modbusConfigLength = BitConverter.GetBytes(Convert.ToUInt32(modbusConfigBytes.Length));
                headerPacket[headerStrByteArr.Length + 4] = modbusConfigLength[3];
                headerPacket[headerStrByteArr.Length + 5] = modbusConfigLength[2];
                headerPacket[headerStrByteArr.Length + 6] = modbusConfigLength[1];
                headerPacket[headerStrByteArr.Length + 7] = modbusConfigLength[0];

                byte[] panelPackInd = BitConverter.GetBytes(tagConfOff);
                headerPacket[headerStrByteArr.Length + 8] = panelPackInd[1];
                headerPacket[headerStrByteArr.Length + 9] = panelPackInd[0];

                byte[] panelConfigLength = BitConverter.GetBytes(Convert.ToUInt32(panelConfigBytes.Length));
                headerPacket[headerStrByteArr.Length + 10] = panelConfigLength[3];
                headerPacket[headerStrByteArr.Length + 11] = panelConfigLength[2];
                headerPacket[headerStrByteArr.Length + 12] = panelConfigLength[1];
                headerPacket[headerStrByteArr.Length + 13] = panelConfigLength[0];

                byte[] complBndSetupPackInd = BitConverter.GetBytes(curByteOffset);
                headerPacket[headerStrByteArr.Length + 14] = complBndSetupPackInd[1];
                headerPacket[headerStrByteArr.Length + 15] = complBndSetupPackInd[0];

                byte[] complBndFileLength = BitConverter.GetBytes(Convert.ToUInt32(CompConfigFileBytes.Length));
                headerPacket[headerStrByteArr.Length + 16] = complBndFileLength[3];
                headerPacket[headerStrByteArr.Length + 17] = complBndFileLength[2];
                headerPacket[headerStrByteArr.Length + 18] = complBndFileLength[1];
                headerPacket[headerStrByteArr.Length + 19] = complBndFileLength[0];
                try
                {
                    // Every request in this transfer addresses unit 17.
                    SerialMaster.ConfigWriteInit(17, 0, headerPacket);
                }
                catch (Exception ex)
                {
                    badExcep = this.HandleModbusException(ex);
                }
                progBarCurPackInd++;
                prgdialog.update(progBarCurPackInd, "Starting Config Write");
                if (!badExcep)
                {
                    for (ushort i = 0; i < drawPackInds; i++)
                    {
                        // A failed packet stops the loop only when HandleModbusException returns
                        // true. Otherwise the next packet is sent and the failed one is not
                        // resent. Progress and offsets still advance as if it had succeeded.
                        if (badExcep) { break; }
                        // The last packet carries the remainder, or a full packet when the length
                        // divides evenly. For example, 2500 bytes go as 1000, 1000 and 500.
                        ushort drawBytesToConvert = wBaud;
                        if ((i + 1) == drawPackInds)
                        {
                            if (((configBytes.Length % (wBaud))) > 0)
                            {
                                drawBytesToConvert = Convert.ToUInt16(configBytes.Length % (wBaud));
                            }
                            else
                            {
                                drawBytesToConvert = wBaud;
                            }
                        }
                        else
                        {
                            drawBytesToConvert = wBaud;
                        }

                        // Each packet starts with a 4-byte offset, most significant byte first, of
                        // its first byte within the current part, followed by the payload. The
                        // third packet of a 2500-byte config starts with 00 00 07 D0, which is
                        // offset 2000.
                        byte[] curPackBytes = new byte[drawBytesToConvert + 4]; //Set size of array to the ammount of bytes to convert + 4 bytes for the address;
                        byte[] packetAdd = BitConverter.GetBytes(curWrByte);
                        curPackBytes[0] = packetAdd[3];
                        curPackBytes[1] = packetAdd[2];
                        curPackBytes[2] = packetAdd[1];
                        curPackBytes[3] = packetAdd[0];
                        for (int j = 0; j < drawBytesToConvert; j++)
                        {
                            curPackBytes[j + 4] = configBytes[j + curWrByte];
                        }
                        try
                        {
                            SerialMaster.ConfigDataPacket(17, i, curPackBytes);
                        }
                        catch (Exception ex)
                        {
                            badExcep = this.HandleModbusException(ex);
                        }
                        progBarCurPackInd++;
                        prgdialog.update(progBarCurPackInd, "Writing Config");
                        curWrByte = curWrByte + drawBytesToConvert;
                    }
                }
                else //If we haved an exception, close the progress bar
                {
                    prgdialog.Close();
                }
                
                if (!badExcep)
                {
                    // Byte offsets restart at 0 for each part, while packet indexes keep counting
                    // on from the previous part.
                    curWrByte = 0;
                    for (ushort i = 0; i < modbusPackInds; i++)
                    {
                        ushort tagConfBytesToConvert = wBaud;
                        if ((i + 1) == modbusPackInds)
                        {
                            if (((modbusConfigBytes.Length % (wBaud))) > 0)
                            {
                                tagConfBytesToConvert = Convert.ToUInt16(modbusConfigBytes.Length % (wBaud));
                            }
                            else
                            {
                                tagConfBytesToConvert = wBaud;
                            }
                        }
                        else
                        {
                            tagConfBytesToConvert = wBaud;
                        }
                        byte[] curPackBytes = new byte[tagConfBytesToConvert + 4]; //Set size of array to the ammount of bytes to convert + 4 bytes for the address;
                        byte[] packetAdd = BitConverter.GetBytes(curWrByte);
                        curPackBytes[0] = packetAdd[3];
                        curPackBytes[1] = packetAdd[2];
                        curPackBytes[2] = packetAdd[1];
                        curPackBytes[3] = packetAdd[0];
                        for (int j = 0; j < tagConfBytesToConvert; j++)
                        {
                            curPackBytes[j + 4] = modbusConfigBytes[j + curWrByte];
                        }
                        try
                        {
                            SerialMaster.ConfigDataPacket(17, Convert.ToUInt16(i + drawPackInds), curPackBytes);
                        }
                        catch (Exception ex)
                        {
                            badExcep = HandleModbusException(ex);
                        }
                        progBarCurPackInd++;
                        prgdialog.update(progBarCurPackInd, "Writing Modbus Tag List");
                        curWrByte = curWrByte + tagConfBytesToConvert;
                    }
                }
                else //If we haved an exception, close the progress bar
                {
                    prgdialog.Close();
                }

                if (!badExcep)
                {
                    curWrByte = 0;
                    for (ushort i = 0; i < panelPackInds; i++)
                    {
                        ushort panelBytesToConvert = wBaud;
                        if ((i + 1) == panelPackInds)
                        {
                            if (((panelConfigBytes.Length % (wBaud))) > 0)
                            {
                                panelBytesToConvert = Convert.ToUInt16(panelConfigBytes.Length % (wBaud));
                            }
                            else
                            {
                                panelBytesToConvert = wBaud;
                            }
                        }
                        else
                        {
                            panelBytesToConvert = wBaud;
                        }
                        byte[] curPackBytes = new byte[panelBytesToConvert + 4]; //Set size of array to the ammount of bytes to convert + 4 bytes for the address;
                        byte[] packetAdd = BitConverter.GetBytes(curWrByte);
                        curPackBytes[0] = packetAdd[3];
                        curPackBytes[1] = packetAdd[2];
                        curPackBytes[2] = packetAdd[1];
                        curPackBytes[3] = packetAdd[0];
                        for (int j = 0; j < panelBytesToConvert; j++)
                        {
                            curPackBytes[j + 4] = panelConfigBytes[j + curWrByte];
                        }
                        try
                        {
                            SerialMaster.ConfigDataPacket(17, Convert.ToUInt16(i + drawPackInds + modbusPackInds), curPackBytes);
                        }
                        catch (Exception ex)
                        {
                            badExcep = HandleModbusException(ex);
                        }
                        progBarCurPackInd++;
                        prgdialog.update(progBarCurPackInd, "Writing additional setup data");
                        curWrByte += panelBytesToConvert;
                    }
                }
                else //If we haved an exception, close the progress bar
                {
                    prgdialog.Close();
                }
                
                if (!badExcep)
                {
                    curWrByte = 0;
                    for (ushort i = 0; i < complBndSetupPackInds; i++)
                    {
                        ushort complBndSetupBytesToConvert = wBaud;
                        if ((i + 1) == complBndSetupPackInds)
                        {
                            if (((CompConfigFileBytes.Length % (wBaud))) > 0)
                            {
                                complBndSetupBytesToConvert = Convert.ToUInt16(CompConfigFileBytes.Length % (wBaud));
                            }
                            else
                            {
                                complBndSetupBytesToConvert = wBaud;
                            }
                        }
                        else
                        {
                            complBndSetupBytesToConvert = wBaud;
                        }

                        byte[] curPackBytes = new byte[complBndSetupBytesToConvert + 4]; //Set size of array to the ammount of bytes to convert + 4 bytes for the address;
                        byte[] packetAdd = BitConverter.GetBytes(curWrByte);
                        curPackBytes[0] = packetAdd[3];
                        curPackBytes[1] = packetAdd[2];
                        curPackBytes[2] = packetAdd[1];
                        curPackBytes[3] = packetAdd[0];
                        for (int j = 0; j < complBndSetupBytesToConvert; j++)
                        {
                            curPackBytes[j + 4] = CompConfigFileBytes[j + curWrByte];
                        }
                        try
                        {
                            SerialMaster.ConfigDataPacket(17, Convert.ToUInt16(i + drawPackInds + modbusPackInds + panelPackInds), curPackBytes);
                        }
                        catch (Exception ex)
                        {
                            badExcep = HandleModbusException(ex);
                        }
                        progBarCurPackInd++;
                        prgdialog.update(progBarCurPackInd, "Writing Draw File data");
                        curWrByte = curWrByte + complBndSetupBytesToConvert;
                    }
                }
                else //If we haved an exception, close the progress bar
                {
                    prgdialog.Close();
                }
                if(!badExcep)
                {
                    try
                    {
                        prgdialog.update(progBarCurPackInd, "Finishing Config Write, Waiting on Controller Checks...");
                        // The success message appears only if the finish call returns without
                        // throwing. If this call fails, the progress window still closes below.
                        SerialMaster.ConfigWriteFinished(17, 0, configDoneHeaderByteArr);
                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Config Written Succesfully", "Success", MessageBoxButton.OK);
                    }
                    catch (Exception ex)
                    {
                        badExcep = HandleModbusException(ex);
                    }
                    progBarCurPackInd++;
                    prgdialog.update(progBarCurPackInd, "Closing Write");
                    prgdialog.Close();
                }
                else { prgdialog.Close(); }

                // Master and port are disposed and cleared on every path that opened them, so the
                // next transfer starts with new ones.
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
            }
            CommSem.TryRelease();
        }
        /// <summary>
        /// Reads the config from the controller over serial modbus, opens it and offers to import parameter changes
        /// </summary>
        public void downloadConfig()
        {
            // Any answer but Yes returns without touching the serial port or the open file.
            if (System.Windows.MessageBox.Show("Performing a read will close whatever file you currently have open. Do you wish to continue?", "Warning", MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                byte[] configBytes;
                byte[] modbusConfigBytes;
                byte[] panelConfigBytes;
                byte[] CompConfigFileBytes;
                // readConfigSerial returns true only when the CRC matches. On false the arrays may
                // be partly filled, and they are not used.
                if (readConfigSerial(out configBytes, out modbusConfigBytes, out panelConfigBytes, out CompConfigFileBytes)) //read succeeded and we have valid config bytes
                {
                    // The Modbus and panel parts are decoded as UTF-8 text. The file part is
                    // written as raw bytes.
                    string strModConfigFile = System.Text.Encoding.UTF8.GetString(modbusConfigBytes);
                    string strPanelDataScreenFile = System.Text.Encoding.UTF8.GetString(panelConfigBytes);
                    string tempDirectory = App.Instance.TempDirectory;
                    if (Directory.Exists(tempDirectory))
                    {
                        string modbusConfFullFilePath = tempDirectory + @"\readModConfig";
                        string panelDataScreenFullFilePath = tempDirectory + @"\readPanelFile";
                        // The panel text is searched for a "[ConfigName]" line followed by a line
                        // longer than 5 characters. Every match replaces the path, so the last one
                        // wins. With no match, readConfigFile.pcc4 in the temp folder is used.
                        string[] panelDataScreenMetaAry = strPanelDataScreenFile.Split('\n');
                        string configFileFullFilePath = tempDirectory + @"\readConfigFile.pcc4";
                        Node curNode = null;
                        for (int i = 0; i < panelDataScreenMetaAry.Length; i++)
                        {
                            if (panelDataScreenMetaAry[i] == "[ConfigName]" && i + 1 < panelDataScreenMetaAry.Length && panelDataScreenMetaAry[i + 1].Length > 5)
                            {
                                // The name is resolved to a full path and used only if it stays
                                // under the temp folder. The separator added to tempRoot stops a
                                // sibling folder whose name begins with the same text from
                                // matching. A name whose ".." segments lead outside the folder is
                                // ignored.
                                string namedFilePath = Path.GetFullPath(tempDirectory + @"\" + panelDataScreenMetaAry[i + 1]);
                                string tempRoot = Path.GetFullPath(tempDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                                if (namedFilePath.StartsWith(tempRoot, StringComparison.OrdinalIgnoreCase))
                                {
                                    configFileFullFilePath = namedFilePath;
                                }
                            }
                        }
                        // These writes replace any files left by an earlier read.
                        FileIO.WriteToTextFile(modbusConfFullFilePath, strModConfigFile);
                        FileIO.WriteToTextFile(panelDataScreenFullFilePath, strPanelDataScreenFile);
                        System.IO.File.WriteAllBytes(configFileFullFilePath, CompConfigFileBytes);
                        // Open replaces the current drawing, so from here on Nodes holds the nodes
                        // of the file just read.
                        Open(configFileFullFilePath);
                        // With more than one node the user picks one, and cancelling leaves
                        // curNode null so the comparison below is skipped. With exactly one node,
                        // the node stored under key 0 is taken.
                        if (Nodes.Count > 1) {
                            DraveZa.View.NodeSelectPage nodeSeltPg = new View.NodeSelectPage(this);
                            bool? result = nodeSeltPg.ShowDialog();
                            if (result == true)
                            {
                                curNode = nodeSeltPg.SelectedNode;
                            }
                        }
                        else if (Nodes.Count == 1) { curNode = Nodes[0]; }
                        if (offpageconnectors.resolveOffpageConnections(ExistingCanvas, false)) { //We want to check if we have multiple drawing files with no off page connections before we write to the blockware App
                            if(panelVM!=null)
                            {
                                resolvePBType();
                            }
                            // When panelVM exists, the panel type is resolved before this check,
                            // so that step runs even when no node was chosen.
                            if (curNode == null)
                            {
                                return;
                            }
                            ConfigClass CompiledConfig = new DraveZa.ComObjects.ConfigClass(this,curNode.NodeNumber, 0);
                            ConfigClass readEEPROMConfig = new ConfigClass();
                            // The bytes read from the controller are parsed into a second config
                            // struct. It is compared with the struct compiled from the drawing for
                            // the chosen node.
                            ConfigStruct.ConfigWithProtectedMemory CompiledReadEEPROM = readEEPROMConfig.fromBytes(configBytes); //This is an ungly way to set the defaults, but it works for now
                            MDBList.createModbuslists();
                            string regMapBuff = ModbusConfig.modbusRegisterBuffer(this,curNode);
                            string coilBuff = ModbusConfig.modbusCoilBuffer(this,curNode);
                            string modSettingsBuff = ourModbusSettings.getSettingsString();
                            // Register map, coils and settings each end in a newline, and the
                            // result is compared with the Modbus text read from the controller.
                            string newModConfBuffer = regMapBuff + "\n" + coilBuff + "\n" + modSettingsBuff + "\n";
                            // The first call only detects differences. The second call, with true,
                            // imports them, and it runs only after the user agrees.
                            if(Compare.Compare2files(this,CompiledConfig.newConStruct, CompiledReadEEPROM , LoadedDef, false, strModConfigFile, newModConfBuffer))
                            {
                                if(System.Windows.MessageBox.Show("Would you like to import parameter changes from the running blockware?", "Differences Found",MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    Compare.Compare2files(this,CompiledConfig.newConStruct, CompiledReadEEPROM, LoadedDef, true, strModConfigFile, newModConfBuffer);
                                }
                            }                           
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Temp Directory is missing or cannot be created", "Missing Temp Directory", MessageBoxButton.OK);
                        return;
                    }
                }
                else { System.Windows.MessageBox.Show("Read Failed", "Read Failed", MessageBoxButton.OK); }
            }
            
        }
        /// <summary>
        /// Each ushort becomes two bytes, high byte first, so { 0x1234, 0x00FF } gives 12 34 00 FF.
        /// The result is always twice the input length.
        /// </summary>
        public byte[] convertUshortArraytoBytes(ushort[] bufferData)
        {
            byte[] buffer = new byte[bufferData.Length * 2];
            int x = 0;
            for (int i = 0; i < bufferData.Length; i++)
            {
                buffer[x] = Convert.ToByte(bufferData[i] >> 8);
                x++;
                buffer[x] = Convert.ToByte(0xFF & bufferData[i]);
                x++;
            }
            return buffer;
        }
        /// <summary>
        /// Returns true only when the read completes and the CRC over all parts matches the header.
        /// The out arrays start empty, so callers never get null, even on false.
        /// </summary>
        public bool readConfigSerial(out byte[] configBytes, out byte[] modbusConfigBytes, out byte[] panelConfigBytes, out byte[] CompConfigFileBytes)
        {
            bool retVal = false;
            configBytes = new byte[0];
            modbusConfigBytes = new byte[0];
            panelConfigBytes = new byte[0];
            CompConfigFileBytes = new byte[0];

            CommSem.TryRelease();
            CommSem.Wait();
            //This is basically perfectly the same as we used for getting the value of a single tag,
            //just instead of only 11 bytes we are going up to the whole config anywhere from a kb to 10 kb
            if (examinerPort == null)
            {
                examinerPort = getSerialPort();
            }
            else if (!examinerPort.IsOpen)
            {
                examinerPort = getSerialPort();
            }
            else { examinerPort.Close(); examinerPort = getSerialPort(); }

            if (examinerPort != null) { SerialMaster = ModbusSerialMaster.CreateRtu(examinerPort); }
            if (examinerPort != null)
            {
                int maxPackets = 2; //It seems we need to always have one more packet at a minimium than calculated, not sure why. Maybe due to the status bits
                int progBarCurPackInd = 0;
                ushort DrawCRC16 = 0;

                uint curByteOffset = 0;

                uint DrawFilePackLength = 0;

                uint ModbusFilePackLength = 0;

                uint PanelFilePackLength = 0;

                uint CompConfigFileOff = 0;

                ushort drawPackInds = 0;
                ushort modbusPackInds = 0;
                ushort panelPackInds = 0;
                ushort complBndSetupPackInds = 0;

                bool badExcep = false;
                //Baud rate locking
                ushort wBaud = 1000; //default for ER series
                // With the trailing NUL this string is 14 bytes, the same length as
                // "NewConfigWrite", and the response fields below start at byte 14.
                string headerString = "NewConfigRead\0";
                byte[] headerStrByteArr = Encoding.ASCII.GetBytes(headerString);
                string readHeaderStr = "ConfigReadFinished";
                byte[] readHeaderByteArr = Encoding.ASCII.GetBytes(readHeaderStr);

                byte[] headerPacket = new byte[headerStrByteArr.Length]; //This is how we will write the length of the packet
                for (int i = 0; i < headerStrByteArr.Length; i++)
                {
                    headerPacket[i] = headerStrByteArr[i];
                }
                try
                {
                    // The response fields sit at these bytes, most significant byte first: CRC
                    // 14-15, config length 16-19, Modbus length 20-23, panel length 24-27, two
                    // skipped bytes 28-29, file length 30-33. All four lengths are in bytes and
                    // size the out arrays directly.
                    ushort[] headerBuf = SerialMaster.ConfigReadInit(17, 0, headerPacket);
                    curByteOffset = curByteOffset + Convert.ToUInt16(headerStrByteArr.Length);
                    byte[] headerBufBytes = convertUshortArraytoBytes(headerBuf);
                    DrawCRC16 = Convert.ToUInt16((headerBufBytes[curByteOffset] << 8) + (headerBufBytes[curByteOffset + 1]));
                    curByteOffset = curByteOffset + 2;
                    // A top byte of 0x80 or more makes the shifted sum negative, so
                    // Convert.ToUInt32 throws. A response shorter than 34 bytes throws
                    // IndexOutOfRangeException. Both land in the catch below.
                    DrawFilePackLength = Convert.ToUInt32((headerBufBytes[curByteOffset] << 24)
                        + (headerBufBytes[curByteOffset + 1] << 16)
                        + (headerBufBytes[curByteOffset + 2] << 8)
                        + (headerBufBytes[curByteOffset + 3]));
                    configBytes = new byte[DrawFilePackLength];
                    curByteOffset = curByteOffset + 4;
                    ModbusFilePackLength = Convert.ToUInt32((headerBufBytes[curByteOffset] << 24)
                        + (headerBufBytes[curByteOffset + 1] << 16)
                        + (headerBufBytes[curByteOffset + 2] << 8)
                        + (headerBufBytes[curByteOffset + 3]));
                    modbusConfigBytes = new byte[ModbusFilePackLength];
                    curByteOffset = curByteOffset + 4;
                    PanelFilePackLength = Convert.ToUInt32((headerBufBytes[curByteOffset] << 24)
                        + (headerBufBytes[curByteOffset + 1] << 16)
                        + (headerBufBytes[curByteOffset + 2] << 8)
                        + (headerBufBytes[curByteOffset + 3]));
                    panelConfigBytes = new byte[PanelFilePackLength];
                    curByteOffset = curByteOffset + 4;
                    curByteOffset = curByteOffset + 2; //Skip two bytes to get to the next length
                    CompConfigFileOff = Convert.ToUInt32((headerBufBytes[curByteOffset] << 24)
                    + (headerBufBytes[curByteOffset + 1] << 16)
                    + (headerBufBytes[curByteOffset + 2] << 8)
                    + (headerBufBytes[curByteOffset + 3]));
                    CompConfigFileBytes = new byte[CompConfigFileOff];
                }
                catch (Exception exc)
                {
                    // If the handler returns false, reading goes on with whichever arrays were
                    // sized before the exception. The others stay empty and get no packets.
                    badExcep = HandleModbusException(exc);
                }
                
                if (!badExcep)
                {
                    // Packet counts use the same rounding as the write, so a 2500-byte part takes
                    // 3 packets.
                    drawPackInds = Convert.ToUInt16(configBytes.Length / wBaud);  // Calculate Number of config packets by dividing by the number of Holding registers we are reading to
                    if ((configBytes.Length % (wBaud)) > 0) //Is there an overhang?
                    {
                        drawPackInds = Convert.ToUInt16(drawPackInds + 1); //Add a packet to accomidate the overhang
                    }
                    maxPackets = maxPackets + drawPackInds;

                    modbusPackInds = Convert.ToUInt16(modbusConfigBytes.Length / wBaud);  // Calculate Number of config packets by dividing by the number of Holding registers we are reading to
                    if ((modbusConfigBytes.Length % (wBaud)) > 0) //Is there an overhang?
                    {
                        modbusPackInds = Convert.ToUInt16(modbusPackInds + 1); //Add a packet to accomidate the overhang
                    }
                    maxPackets = maxPackets + modbusPackInds;

                    panelPackInds = Convert.ToUInt16(panelConfigBytes.Length / wBaud);  // Calculate Number of config packets by dividing by the number panel config packets
                    if ((panelConfigBytes.Length % (wBaud)) > 0) //Is there an overhang?
                    {
                        panelPackInds = Convert.ToUInt16(panelPackInds + 1); //Add a packet to accomidate the overhang
                    }
                    maxPackets = maxPackets + panelPackInds;

                    complBndSetupPackInds = Convert.ToUInt16(CompConfigFileBytes.Length / wBaud);  // Calculate Number of config packets by dividing by the number panel config packets
                    if ((CompConfigFileBytes.Length % (wBaud)) > 0) //Is there an overhang?
                    {
                        complBndSetupPackInds = Convert.ToUInt16(complBndSetupPackInds + 1); //Add a packet to accomidate the overhang
                    }

                }

                //Setup Popup for progress
                PopUpProgress prgdialog = new PopUpProgress(maxPackets);
                prgdialog.pbStatus.Value = 0;
                prgdialog.Show();

                if (!badExcep)
                {
                    prgdialog.update(progBarCurPackInd, "Waiting for Modbus...");
                    prgdialog.update(progBarCurPackInd, "Starting Config Read");
                    for (ushort i = 0; i < drawPackInds; i++)  //Write Each Config Packet
                    {
                        if (badExcep) { break; }
                        byte[] buffer;
                        ushort[] returnBuffer;
                        int numTries = 5;
                        ushort drawBytesToConvert = 0;
                        if ((i + 1) == drawPackInds)
                        {
                            if (((configBytes.Length % (wBaud))) > 0)
                            {
                                drawBytesToConvert = Convert.ToUInt16(configBytes.Length % (wBaud));
                            }
                            else
                            {
                                drawBytesToConvert = wBaud;
                            }
                        }
                        else
                        {
                            drawBytesToConvert = wBaud;
                        }
                    // The request repeats while tries remain and fewer bytes came back than asked.
                    // A response that is short but does not throw overruns buffer in the copy
                    // loop, so it lands in the catch and counts as a try.
                    do
                    {
                        returnBuffer = new ushort[0];
                        try
                        {
                            returnBuffer = SerialMaster.ConfigDataRead(17, i, drawBytesToConvert);
                                buffer = new byte[returnBuffer.Length*2];
                                //Lets convert our ushorts into bytes
                                ushort curOff = 0;
                                for (ushort j = 0; j < returnBuffer.Length; j++)
                                {
                                    buffer[curOff] = (byte)((returnBuffer[j] >> 8) & 0xFF);
                                    curOff++;
                                    buffer[curOff] = (byte)((returnBuffer[j]) & 0xFF);
                                    curOff++;
                                }
                                for (ushort j = 0; j < drawBytesToConvert; j++) //Lets store the ushort buffer into our tagconfigbytes array
                            {
                                    // Packet i of a part fills bytes i*1000 onward within that
                                    // part's array, so packet 2 fills 2000 to 2999.
                                    configBytes[(wBaud * i) + j] = buffer[j];
                            }
                        }
                        catch (Exception ex)
                        {
                            // A slave exception with code 0 uses one of five tries, and so does
                            // any non-slave exception. Other slave exception codes go to
                            // HandleModbusException at once. A non-slave exception that uses the
                            // last try also goes to the handler.
                            if (ex.GetType() == typeof(Modbus.SlaveException))
                            {
                                if(((Modbus.SlaveException)ex).SlaveExceptionCode == 0) //Try Again!
                                    {
                                        if(numTries > 0)
                                        {
                                            numTries--;
                                        }
                                    else { badExcep = HandleModbusException(ex); }
                                }
                                else { badExcep = HandleModbusException(ex); }
                            }
                            else
                            {
                                numTries--;
                                if (numTries == 0) { badExcep = HandleModbusException(ex); }
                            }
                        } // Lets stop here and try to read out the response byte

                    } while ((numTries > 0)&&(drawBytesToConvert > (returnBuffer.Length * 2)));
                        progBarCurPackInd++;
                        prgdialog.update(progBarCurPackInd, "Reading Config");
                    }
                }
                else //If we haved an exception, close the progress bar
                {
                        prgdialog.Close();
                }

                if (!badExcep)
                {
                    for (ushort i = 0; i < modbusPackInds; i++)  //We do these in order   //Write Modbus XML File
                    {
                        if (badExcep) { break; }
                        byte[] buffer;
                        ushort[] returnBuffer;
                        int numTries = 5; //We need this because sometimes we can exit the read before all the bytes are read and it erros out

                        ushort modbusbytesToConvert = 0;
                        if ((i + 1) == modbusPackInds)
                        {
                            if (((modbusConfigBytes.Length % (wBaud))) > 0)
                            {
                                modbusbytesToConvert = Convert.ToUInt16(modbusConfigBytes.Length % (wBaud));
                            }
                            else
                            {
                                modbusbytesToConvert = wBaud;
                            }
                        }
                        else
                        {
                            modbusbytesToConvert = wBaud;
                        }
                    do
                    {
                        returnBuffer = new ushort[0];
                        try
                        {
                            // Packet indexes continue after the config packets, with the same
                            // numbering as loadConfigSerial.
                            returnBuffer = SerialMaster.ConfigDataRead(17, Convert.ToUInt16(i + drawPackInds), modbusbytesToConvert);
                            buffer = new byte[returnBuffer.Length*2];
                            //Lets convert our ushorts into bytes
                            ushort curOff = 0;
                            for (ushort j = 0; j < returnBuffer.Length; j++)
                            {
                                buffer[curOff] = (byte)((returnBuffer[j] >> 8) & 0xFF);
                                curOff++;
                                buffer[curOff] = (byte)((returnBuffer[j]) & 0xFF);
                                curOff++;
                            }
                            for (ushort j = 0; j < modbusbytesToConvert; j++) //Lets store the ushort buffer into our tagconfigbytes array
                                {
                                    modbusConfigBytes[(wBaud * i) + j] = buffer[j];
                                }
                        }
                        catch (Exception ex)
                        {
                            // Each exception uses one of five tries, and the loop stops when they
                            // run out. Bytes of a packet that never arrives are not filled, and
                            // the CRC check at the end decides the result.
                            if (numTries > 0)
                            {
                                numTries--;
                            }
                            else { badExcep = HandleModbusException(ex); }
                        } // Lets stop here and try to read out the response byte

                    } while ((numTries > 0)&&(modbusbytesToConvert > (returnBuffer.Length * 2)));
                        progBarCurPackInd++;
                        prgdialog.update(progBarCurPackInd, "Reading ModbusConfig");
                    }
                }
                else //If we haved an exception, close the progress bar
                {
                        prgdialog.Close();
                }

                if (!badExcep)
                {
                    for (ushort i = 0; i < panelPackInds; i++)  //We do these in order   //Write Panel Data Screen File
                    {
                        if (badExcep) { break; }
                        byte[] buffer;
                        ushort[] returnBuffer;
                        int numTries = 5;

                        ushort panelBytesToConvert = 0;
                        if ((i + 1) == panelPackInds)
                        {
                            if (((panelConfigBytes.Length % (wBaud))) > 0)
                            {
                                panelBytesToConvert = Convert.ToUInt16(panelConfigBytes.Length % (wBaud));
                            }
                            else
                            {
                                panelBytesToConvert = wBaud;
                            }
                        }
                        else
                        {
                            panelBytesToConvert = wBaud;
                        }
                    do
                    {
                        returnBuffer = new ushort[0];
                        try
                        {
                            returnBuffer = SerialMaster.ConfigDataRead(17, Convert.ToUInt16(i + drawPackInds + modbusPackInds), panelBytesToConvert);
                            buffer = new byte[returnBuffer.Length * 2];
                            //Lets convert our ushorts into bytes
                            ushort curOff = 0;
                            for (ushort j = 0; j < returnBuffer.Length; j++)
                            {
                                buffer[curOff] = (byte)((returnBuffer[j] >> 8) & 0xFF);
                                curOff++;
                                buffer[curOff] = (byte)((returnBuffer[j]) & 0xFF);
                                curOff++;
                            }
                            for (ushort j = 0; j < panelBytesToConvert; j++) //Lets store the ushort buffer into our tagconfigbytes array
                                {
                                    panelConfigBytes[(wBaud * i) + j] = buffer[j];
                                }
                        }
                        catch (Exception ex)
                        {
                            if (numTries > 0)
                            {
                                numTries--;
                            }
                            else { badExcep = HandleModbusException(ex); }
                        } // Lets stop here and try to read out the response byte

                    } while ((numTries > 0)&&(panelBytesToConvert > (returnBuffer.Length * 2)));
                        progBarCurPackInd++;
                        prgdialog.update(progBarCurPackInd, "Read PanelConfig");
                    }
                }
                else //If we haved an exception, close the progress bar
                {
                        prgdialog.Close();
                }
                if (!badExcep)
                {
                    for (ushort i = 0; i < complBndSetupPackInds; i++)  //We do these in order   //Write Compiled Bundle Setup File
                    {
                        if (badExcep) { break; }
                        byte[] buffer;
                        ushort[] returnBuffer;
                        int numTries = 5;

                        ushort complBndBytesToConvert = 0;
                        if ((i + 1) == complBndSetupPackInds)
                        {
                            if (((CompConfigFileBytes.Length % (wBaud))) > 0)
                            {
                                complBndBytesToConvert = Convert.ToUInt16(CompConfigFileBytes.Length % (wBaud));
                            }
                            else
                            {
                                complBndBytesToConvert = wBaud;
                            }
                        }
                        else
                        {
                            complBndBytesToConvert = wBaud;
                        }
                    do
                    {
                        returnBuffer = new ushort[0];
                        try
                        {
                            returnBuffer = SerialMaster.ConfigDataRead(17, Convert.ToUInt16(i + drawPackInds + modbusPackInds + panelPackInds), complBndBytesToConvert);
                            buffer = new byte[returnBuffer.Length * 2];
                            //Lets convert our ushorts into bytes
                            ushort curOff = 0;
                            for (ushort j = 0; j < returnBuffer.Length; j++)
                            {
                                buffer[curOff] = (byte)((returnBuffer[j] >> 8) & 0xFF);
                                curOff++;
                                buffer[curOff] = (byte)((returnBuffer[j]) & 0xFF);
                                curOff++;
                            }
                            for (ushort j = 0; j < complBndBytesToConvert; j++) //Lets store the ushort buffer into our tagconfigbytes array
                                {
                                    CompConfigFileBytes[(wBaud * i) + j] = buffer[j];
                                }
                        }
                        catch (Exception ex)
                        {
                            if (numTries > 0)
                            {
                                numTries--;
                            }
                            else { badExcep = HandleModbusException(ex); }
                        } // Lets stop here and try to read out the response byte

                    } while ((numTries > 0)&&(complBndBytesToConvert > (returnBuffer.Length * 2)));
                        progBarCurPackInd++;
                        prgdialog.update(progBarCurPackInd, "Read Config File");
                    }
                }
                else //If we haved an exception, close the progress bar
                {
                        prgdialog.Close();
                }
                if (!badExcep)
                {
                    CRC16 crc = new CRC16();
                    //We probably want to check the CRC here, we will send it along with the bytes back to the main thread for that
                    byte[] readFileBytesWCRC = new byte[configBytes.Length + modbusConfigBytes.Length + panelConfigBytes.Length + CompConfigFileBytes.Length];
                    Array.Copy(configBytes, readFileBytesWCRC, configBytes.Length);
                    Array.Copy(modbusConfigBytes, 0, readFileBytesWCRC, configBytes.Length, modbusConfigBytes.Length);
                    Array.Copy(panelConfigBytes, 0, readFileBytesWCRC, configBytes.Length + modbusConfigBytes.Length, panelConfigBytes.Length);
                    Array.Copy(CompConfigFileBytes, 0, readFileBytesWCRC, configBytes.Length + modbusConfigBytes.Length + panelConfigBytes.Length, CompConfigFileBytes.Length);
                    // The CRC runs over all four parts in the same order as on the write. On a
                    // mismatch retVal stays false, and downloadConfig shows "Read Failed".
                    if (crc.CRCrev16(readFileBytesWCRC) == DrawCRC16)
                    {
                        try
                        {
                            prgdialog.update(progBarCurPackInd, "Closing Write");
                            prgdialog.Close();
                            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "Config Read Succesfully", "Success", MessageBoxButton.OK);
                            // This is the only place retVal becomes true.
                            retVal = true;
                        }
                        catch (Exception ex)
                        {
                            badExcep = HandleModbusException(ex);
                        }
                        progBarCurPackInd++;
                    }
                }
                else //If we haved an exception, close the progress bar
                {
                        prgdialog.Close();
                }
                // Cleanup runs after success and failure alike, as long as a port was obtained.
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
            }
            // CommSem is released whether or not a port was opened, and the out arrays are
            // returned as they stand.
            CommSem.TryRelease();
            return retVal;
        }
    }
}
