/*
 * Moves a node's configuration between the editor and a controller over a Modbus RTU serial link,
 * using the master's config-transfer requests addressed to slave 17. Both directions take the
 * shared CommSem, reopen examinerPort, wrap it in SerialMaster, then split four byte sections
 * (config, Modbus tag list, panel setup, draw file) into blocks. The block index runs on across
 * sections while the byte offset restarts at zero in each one. A CRC16 over the four sections,
 * joined in that order, goes into the write header and is checked against the CRC field of the
 * read header. downloadConfig runs a read, saves the sections to the crash directory, opens the
 * received draw file and can import parameter differences. Each transfer ends by disposing the
 * master, closing the port and releasing the semaphore.
 */
using Xceed.Wpf.AvalonDock.Layout;
using DraveZa_Library;
using VelvaVio.ComObjects;
using VelvaVio.View;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Printing;
using Modbus;
using Modbus.Device;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Text;
using MessageBox = System.Windows.MessageBox;
using SerialAlt;
using SerialComms;
using Application = System.Windows.Application;
using CRC16 = BelviLia.CRC16;

namespace VelvaVio
{
    public partial class PCCIV_NodeManager
    {
        /// <summary>
        /// Writes the four sections to the controller in three phases: a header request, every data
        /// block in section order, then a finish request. Each later phase is skipped once
        /// serialError is set. At the end the master is disposed, the port is closed and the
        /// semaphore is released.
        /// </summary>
        private void loadConfigSerial(byte[] configBytes, byte[] modbusConfigBytes, byte[] panelConfigBytes, byte[] CompConfigFileBytes)
        {
            // Releasing first and then waiting takes the semaphore for this transfer. It is
            // released again at the end, including when no port could be opened.
            CommSem.TryRelease();
            CommSem.Wait();
            if (examinerPort == null)
            {
                // getSerialPort can leave examinerPort null; every later step checks for that
                // before touching the port or SerialMaster.
                examinerPort = getSerialPort(5, uint.MaxValue);
            }
            else
            {
                if (examinerPort.IsOpen == false)
                {

                    examinerPort = getSerialPort(5, uint.MaxValue);
                }
                else
                {
                    // An open port is closed before a fresh one is requested, so the new RTU
                    // master never sits on a port left open by an earlier transfer.
                    examinerPort.Close();
                    examinerPort = getSerialPort(5, uint.MaxValue);
                }
            }
            if (examinerPort != null)
            {
                // The master stored in SerialMaster is shared state with readConfigSerial; both
                // methods dispose it and set it to null when they finish.
                SerialMaster = ModbusSerialMaster.CreateRtu(examinerPort);
            }

            if (examinerPort != null)
            {
                int packagesToSend = 2;
                // tempCounter counts completed steps (header, each block, finish) and drives the
                // progress bar value.
                int tempCounter = 0;
                ushort tempCRC = 0;
                bool serialError = false;
                // 1000 is the block size whenever the speed register cannot be read or holds
                // anything but 1.
                ushort packetLength = 1000;
                try
                {
                    // Holding register A5TransferSpeedReg - 1 on slave 17 picks the block size: 1
                    // gives 4000-byte blocks, and 0, 65 or any other value gives 1000. If the read
                    // throws, packetLength stays 1000 and serialError keeps the handler's verdict.
                    // A later successful header send does not clear it, so the verdict can still
                    // stop the data phases.
                    switch (SerialMaster.ReadHoldingRegisters(17, Convert.ToUInt16(A5TransferSpeedReg - 1), 1)[0])
                    {
                        case 0:
                            packetLength = 1000;
                            break;
                        case 1:
                            packetLength = 4000;
                            break;
                        case 65:
                            packetLength = 1000;
                            break;
                        default:
                            packetLength = 1000;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    serialError = HandleModbusException(ex);
                }



                // Cumulative packet count of the config and Modbus sections; it is sent in the
                // header as 2 bytes.
                ushort menuConfigLength = 0;

                // Cumulative packet count of the config, Modbus and panel sections; although it is
                // a uint, only its low 16 bits go into the header.
                uint modbusConfigLength = 0;

                // Byte offset inside the current section; it is written in front of each block and
                // reset to zero when a new section starts.
                uint dataOffset = 0;

                // Encodes to 14 ASCII bytes with no terminator, which open the header.
                string startCommand = "NewConfigWrite";
                byte[] startCommandBytes = System.Text.Encoding.ASCII.GetBytes(startCommand);

                string finishCommand = "ConfigFinished";
                byte[] finishCommandBytes = System.Text.Encoding.ASCII.GetBytes(finishCommand);

                // Three overlapping concatenations are built, but tempCRC comes from allBytes
                // alone. allBytes holds the sections in the order config, Modbus, panel, draw
                // file.
                byte[] violationCheckBytes = new byte[configBytes.Length + modbusConfigBytes.Length];
                byte[] setupBytes = new byte[configBytes.Length + modbusConfigBytes.Length + panelConfigBytes.Length];
                byte[] allBytes = new byte[configBytes.Length + modbusConfigBytes.Length + panelConfigBytes.Length + CompConfigFileBytes.Length];

                Array.Copy(configBytes, allBytes, configBytes.Length);
                Array.Copy(configBytes, setupBytes, configBytes.Length);
                Array.Copy(configBytes, violationCheckBytes, configBytes.Length);

                Array.Copy(modbusConfigBytes, 0, allBytes, configBytes.Length, modbusConfigBytes.Length);
                Array.Copy(modbusConfigBytes, 0, setupBytes, configBytes.Length, modbusConfigBytes.Length);
                Array.Copy(modbusConfigBytes, 0, violationCheckBytes, configBytes.Length, modbusConfigBytes.Length);

                Array.Copy(panelConfigBytes, 0, allBytes, configBytes.Length + modbusConfigBytes.Length, panelConfigBytes.Length);
                Array.Copy(panelConfigBytes, 0, setupBytes, configBytes.Length + modbusConfigBytes.Length, panelConfigBytes.Length);

                Array.Copy(CompConfigFileBytes, 0, allBytes, configBytes.Length + modbusConfigBytes.Length + panelConfigBytes.Length, CompConfigFileBytes.Length);

                // readConfigSerial recomputes CRCrev16 over the same four sections in the same
                // order and compares the result with the CRC field of its read header, so the
                // section order here must match that one.
                tempCRC = CRC16.CRCrev16(allBytes);
                CRC16.CRCrev16(configBytes);
                CRC16.CRCrev16(violationCheckBytes);
                CRC16.CRCrev16(setupBytes);

                // Header layout after the command, all fields most significant byte first: CRC
                // (2), config packet count (2), Modbus section length (4), packets through Modbus
                // (2), panel section length (4), packets through panel (2), draw file length (4).
                // That is 14 + 20 = 34 bytes.
                byte[] configInitByteArray = new byte[startCommandBytes.Length + 2 + 2 + 4 + 2 + 4 + 2 + 4];


                for (int f = 0; f < startCommandBytes.Length; f++)
                {
                    configInitByteArray[f] = startCommandBytes[f];
                }

                // CRC high byte first, then low byte.
                configInitByteArray[startCommandBytes.Length] = Convert.ToByte((tempCRC & 0xFF00) >> 8);
                configInitByteArray[startCommandBytes.Length + 1] = Convert.ToByte((tempCRC & 0x00FF));


                // Ceiling division. With 1000-byte blocks a 2500-byte config gives 2 full blocks
                // plus one of 500, so 3 packets; an empty section gives 0 packets, and its loop
                // sends nothing.
                int menuConfigPackets = configBytes.Length / packetLength;
                if (configBytes.Length % packetLength > 0)
                {
                    menuConfigPackets ++;
                }
                // Convert.ToUInt16 throws OverflowException above 65535 instead of wrapping, and
                // this line is outside any try.
                ushort confignum = Convert.ToUInt16(menuConfigPackets);
                // packagesToSend starts at 2 for the header and finish steps and grows by each
                // section's packet count; it sizes the progress bar.
                packagesToSend += menuConfigPackets;

                ushort modbusconfignum = Convert.ToUInt16(modbusConfigBytes.Length / packetLength);
                if (modbusConfigBytes.Length % packetLength > 0)
                {
                    modbusconfignum++;
                }


                // With 3 config packets and 2 Modbus packets this is 5, which is also the index of
                // the first panel packet.
                menuConfigLength = Convert.ToUInt16(Convert.ToUInt16(menuConfigPackets) + Convert.ToUInt16(modbusconfignum));

                packagesToSend += modbusconfignum;


                ushort panelConfigNum = Convert.ToUInt16(panelConfigBytes.Length / packetLength);
                if (panelConfigBytes.Length % packetLength > 0)
                {
                    panelConfigNum++;
                }

                // Continuing the example with 1 panel packet gives 3 + 2 + 1 = 6, the index of the
                // first draw-file packet.
                modbusConfigLength = Convert.ToUInt16(Convert.ToUInt16(menuConfigPackets) + Convert.ToUInt16(modbusconfignum) + Convert.ToInt16(panelConfigNum));
                packagesToSend += panelConfigNum;

                ushort compConfig = Convert.ToUInt16(CompConfigFileBytes.Length / packetLength);
                if (CompConfigFileBytes.Length % packetLength > 0)
                {
                    compConfig++;
                }
                packagesToSend += compConfig;

                // The popup appears before any request goes out, and whichever branch ends the
                // transfer closes it.
                PopUpProgress progress = new PopUpProgress(packagesToSend);
                progress.pbStatus.Value = 0;
                progress.Show();
                progress.Update(tempCounter, "Waiting for Modbus...");

                // BitConverter follows the host byte order; on a little-endian host index [1] is
                // the high byte, so [1] then [0] writes the count big-endian.
                byte[] confignumBuffer = BitConverter.GetBytes(confignum);

                configInitByteArray[startCommandBytes.Length + 2] = confignumBuffer[1];
                configInitByteArray[startCommandBytes.Length + 3] = confignumBuffer[0];

                // The Modbus section is described by its byte length here, not its packet count.
                // Indexes 3 down to 0 write the 32-bit value high byte first, e.g. 1200 becomes 00
                // 00 04 B0.
                byte[] modbusconfignumBuffer = BitConverter.GetBytes(Convert.ToUInt32(modbusConfigBytes.Length));

                configInitByteArray[startCommandBytes.Length + 4] = modbusconfignumBuffer[3];
                configInitByteArray[startCommandBytes.Length + 5] = modbusconfignumBuffer[2];
                configInitByteArray[startCommandBytes.Length + 6] = modbusconfignumBuffer[1];
                configInitByteArray[startCommandBytes.Length + 7] = modbusconfignumBuffer[0];

                byte[] modbusconfignumOnly = BitConverter.GetBytes(menuConfigLength);
                configInitByteArray[startCommandBytes.Length + 8] = modbusconfignumOnly[1];
                configInitByteArray[startCommandBytes.Length + 9] = modbusconfignumOnly[0];

                byte[] panelConfignumBuffer = BitConverter.GetBytes(Convert.ToUInt32(panelConfigBytes.Length));

                configInitByteArray[startCommandBytes.Length + 10] = panelConfignumBuffer[3];
                configInitByteArray[startCommandBytes.Length + 11] = panelConfignumBuffer[2];
                configInitByteArray[startCommandBytes.Length + 12] = panelConfignumBuffer[1];
                configInitByteArray[startCommandBytes.Length + 13] = panelConfignumBuffer[0];

                // modbusConfigLength is a uint, so GetBytes returns 4 bytes and only the two low
                // ones are placed in the header.
                byte[] panelConfignumOnly = BitConverter.GetBytes(modbusConfigLength);
                configInitByteArray[startCommandBytes.Length + 14] = panelConfignumOnly[1];
                configInitByteArray[startCommandBytes.Length + 15] = panelConfignumOnly[0];

                byte[] compconfignumBuffer = BitConverter.GetBytes(Convert.ToUInt32(CompConfigFileBytes.Length));

                configInitByteArray[startCommandBytes.Length + 16] = compconfignumBuffer[3];
                configInitByteArray[startCommandBytes.Length + 17] = compconfignumBuffer[2];
                configInitByteArray[startCommandBytes.Length + 18] = compconfignumBuffer[1];
                configInitByteArray[startCommandBytes.Length + 19] = compconfignumBuffer[0];

                try
                {
                    // The header must reach the controller before any data packet. The data phases
                    // run only if serialError is still false afterwards.
                    SerialMaster.ConfigWriteInit(17, 0, configInitByteArray);
                }
                catch (Exception ex)
                {
                    serialError = HandleModbusException(ex);
                }
                tempCounter++;
                progress.Update(tempCounter, "Starting Config Write");
                if (serialError == false)
                {
                    // Config blocks use packet indexes 0 to menuConfigPackets - 1.
                    for (ushort i = 0; i < menuConfigPackets; i++)
                    {

                        // This is the only write loop that checks serialError between blocks. A
                        // failure here ends this section, and the sections that follow see the
                        // flag and are skipped.
                        if (serialError == true)
                        {
                            break;
                        }
                        // Every block is packetLength bytes except the last, which carries the
                        // remainder when the length is not a multiple: 2500 bytes go out as 1000,
                        // 1000 and 500.
                        ushort add = packetLength;
                        if (i + 1 == menuConfigPackets)
                        {
                            if (configBytes.Length % packetLength > 0)
                            {
                                add = Convert.ToUInt16(configBytes.Length % packetLength);
                            }
                            else
                            {
                                add = packetLength;
                            }
                        }
                        else
                        {
                            add = packetLength;
                        }
                        // Each packet is a 4-byte big-endian offset within the section followed by
                        // the data; the third 1000-byte config block starts with 00 00 07 D0
                        // (2000).
                        byte[] configDataPacketBytes = new byte[add + 4];

                        byte[] otherCounterBytes = BitConverter.GetBytes(dataOffset);
                        configDataPacketBytes[0] = otherCounterBytes[3];
                        configDataPacketBytes[1] = otherCounterBytes[2];
                        configDataPacketBytes[2] = otherCounterBytes[1];
                        configDataPacketBytes[3] = otherCounterBytes[0];
                        for (int x = 0; x < add; x++)
                        {
                            // x + dataOffset stays inside configBytes because add never exceeds
                            // the bytes left in the section.
                            configDataPacketBytes[x + 4] = configBytes[x + dataOffset];
                        }
                        try
                        {
                            SerialMaster.ConfigDataPacket(17, i, configDataPacketBytes);
                        }
                        catch (Exception ex)
                        {
                            serialError = HandleModbusException(ex);
                        }
                        tempCounter++;
                        progress.Update(tempCounter, "Writing Config");
                        // Advances by the size actually sent, so the next block's offset field and
                        // copy start directly after this one.
                        dataOffset += add;
                    }
                }
                else
                {
                    progress.Close();
                }
                if (serialError == false)
                {
                    // Offsets restart for the Modbus section while the packet index continues
                    // after the config packets.
                    dataOffset = 0;
                    // Unlike the config loop, this loop has no serialError check between blocks; a
                    // failed block only stops the sections that follow.
                    for (ushort i = 0; i < modbusconfignum; i++)
                    {

                        byte[] modbusConfigPacketBytes;

                        ushort add = packetLength;
                        if (i + 1 == modbusconfignum)
                        {
                            if (modbusConfigBytes.Length % packetLength > 0)
                            {
                                add = Convert.ToUInt16(modbusConfigBytes.Length % packetLength);
                            }
                            else
                            {
                                add = packetLength;
                            }
                        }
                        else
                        {
                            add = packetLength;
                        }


                        modbusConfigPacketBytes = new byte[add + 4];

                        byte[] otherCounterBytes = BitConverter.GetBytes(dataOffset);
                        modbusConfigPacketBytes[0] = otherCounterBytes[3];
                        modbusConfigPacketBytes[1] = otherCounterBytes[2];
                        modbusConfigPacketBytes[2] = otherCounterBytes[1];
                        modbusConfigPacketBytes[3] = otherCounterBytes[0];
                        for (int x = 0; x < add; x++)
                        {
                            modbusConfigPacketBytes[x + 4] = modbusConfigBytes[x + dataOffset];
                        }
                        try
                        {
                            // The packet index is i + menuConfigPackets, so with 3 config packets
                            // the Modbus blocks are 3, 4 and so on.
                            SerialMaster.ConfigDataPacket(17, Convert.ToUInt16(i + menuConfigPackets), modbusConfigPacketBytes);
                        }
                        catch (Exception ex)
                        {
                            serialError = HandleModbusException(ex);
                        }
                        tempCounter++;
                        progress.Update(tempCounter, "Writing Modbus Tag List");
                        dataOffset += add;
                    }
                }
                else
                {
                    progress.Close();
                }
                if (serialError == false)
                {
                    // Panel offsets restart at zero too.
                    dataOffset = 0;
                    for (ushort i = 0; i < panelConfigNum; i++)
                    {
                        byte[] modbusConfigPacketBytes;

                        ushort add = packetLength;
                        if (i + 1 == panelConfigNum)
                        {
                            if (panelConfigBytes.Length % packetLength > 0)
                            {
                                add = Convert.ToUInt16(panelConfigBytes.Length % packetLength);
                            }
                            else
                            {
                                add = packetLength;
                            }
                        }
                        else
                        {
                            add = packetLength;
                        }


                        modbusConfigPacketBytes = new byte[add + 4];

                        byte[] otherCounterBytes = BitConverter.GetBytes(dataOffset);
                        modbusConfigPacketBytes[0] = otherCounterBytes[3];
                        modbusConfigPacketBytes[1] = otherCounterBytes[2];
                        modbusConfigPacketBytes[2] = otherCounterBytes[1];
                        modbusConfigPacketBytes[3] = otherCounterBytes[0];
                        for (int x = 0; x < add; x++)
                        {
                            modbusConfigPacketBytes[x + 4] = panelConfigBytes[x + dataOffset];
                        }
                        try
                        {
                            // The panel block index follows both earlier sections: with 3 config
                            // and 2 Modbus packets, panel blocks start at 5.
                            SerialMaster.ConfigDataPacket(17, Convert.ToUInt16(i + menuConfigPackets + modbusconfignum), modbusConfigPacketBytes);
                        }
                        catch (Exception ex)
                        {
                            serialError = HandleModbusException(ex);
                        }
                        tempCounter++;
                        progress.Update(tempCounter, "Writing additional setup data");
                        dataOffset += add;
                    }
                }
                else
                {
                    progress.Close();
                }

                if (serialError == false)
                {
                    // Draw-file offsets restart at zero.
                    dataOffset = 0;
                    for (ushort i = 0; i < compConfig; i++)
                    {
                        byte[] modbusConfigPacketBytes;
                        ushort add = packetLength;
                        if (i + 1 == compConfig)
                        {
                            if (CompConfigFileBytes.Length % packetLength > 0)
                            {
                                add = Convert.ToUInt16(CompConfigFileBytes.Length % packetLength);
                            }
                            else
                            {
                                add = packetLength;
                            }
                        }
                        else
                        {
                            add = packetLength;
                        }


                        modbusConfigPacketBytes = new byte[add + 4];

                        byte[] otherCounterBytes = BitConverter.GetBytes(dataOffset);
                        modbusConfigPacketBytes[0] = otherCounterBytes[3];
                        modbusConfigPacketBytes[1] = otherCounterBytes[2];
                        modbusConfigPacketBytes[2] = otherCounterBytes[1];
                        modbusConfigPacketBytes[3] = otherCounterBytes[0];
                        for (int x = 0; x < add; x++)
                        {
                            modbusConfigPacketBytes[x + 4] = CompConfigFileBytes[x + dataOffset];
                        }
                        try
                        {
                            // The draw-file index follows all three earlier sections; continuing
                            // the example, it starts at 6.
                            SerialMaster.ConfigDataPacket(17, Convert.ToUInt16(i + menuConfigPackets + modbusconfignum + panelConfigNum), modbusConfigPacketBytes);
                        }
                        catch (Exception ex)
                        {
                            serialError = HandleModbusException(ex);
                        }
                        tempCounter++;
                        progress.Update(tempCounter, "Writing Draw File data");
                        dataOffset += add;
                    }
                }
                else
                {
                    progress.Close();
                }
                if (serialError == false)
                {
                    try
                    {
                        // The finish request carries the ASCII text ConfigFinished. The success
                        // box appears only if that call returns without throwing.
                        progress.Update(tempCounter, "Finishing Config Write, Waiting on Controller Checks...");
                        SerialMaster.ConfigWriteFinished(17, 0, finishCommandBytes);
                        MessageBox.Show(Application.Current.MainWindow, "Config Written Succesfully", "Success", MessageBoxButton.OK);
                    }
                    catch (Exception ex)
                    {
                        // The handler's result is not stored here; the progress still advances and
                        // the popup closes.
                        HandleModbusException(ex);
                    }
                    tempCounter ++;
                    progress.Update(tempCounter, "Closing Write");
                    progress.Close();
                }
                else
                {
                    progress.Close();
                }
                // The master and port are dropped so the next transfer, read or write, builds
                // fresh ones through getSerialPort.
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
            // Runs on every path that does not throw, including when no port was found.
            CommSem.TryRelease();
        }

        /// <summary>
        /// Reads the controller's configuration, writes it into the crash directory and opens the
        /// received draw file as the current project. When the project resolves without errors and
        /// a node is chosen, it compares the running parameters with the project and can import
        /// them.
        /// </summary>
        public void downloadConfig()
        {
            // Choosing No leaves the open file and the controller untouched.
            MessageBoxResult warnDialog = MessageBox.Show("Performing a read will close whatever file you currently have open. Do you wish to continue?", "Warning", MessageBoxButton.YesNo);

            if (warnDialog == MessageBoxResult.Yes)
            {
                byte[] configBytes;
                byte[] modbusConfigBytes;
                byte[] panelConfigBytes;
                byte[] CompConfigFileBytes;

                // If the read fails, all four outputs come back as arrays (empty when the header
                // was never parsed) and only the generic Read Failed box is added here.
                bool readSuccess = readConfigSerial(out configBytes, out modbusConfigBytes, out panelConfigBytes, out CompConfigFileBytes);

                if (readSuccess)
                {
                    // The Modbus and panel sections are treated as UTF-8 text; the config section
                    // stays binary for fromBytes, and the draw file is written out as raw bytes.
                    string consoleContent = Encoding.UTF8.GetString(modbusConfigBytes);

                    string panelContent = Encoding.UTF8.GetString(panelConfigBytes);

                    // The crash directory serves as the folder for all files produced by the read.
                    string tempDirPath = App.Instance.CrashDirectory;

                    string newTagPath;

                    if (Directory.Exists(tempDirPath))
                    {
                        string newPanelPath;

                        newTagPath = tempDirPath + "\\readModConfig";
                        newPanelPath = tempDirPath + "\\readPanelFile";

                        // The text is split on '\n' only, so the marker must equal a whole line
                        // exactly, with no trailing carriage return.
                        string[] testArray = panelContent.Split('\n');
                        
                        // Default name for the received draw file when no usable [ConfigName]
                        // entry is found.
                        string savePath = tempDirPath + "\\readConfigFile.pcc4";
                        // The base path ends with exactly one separator, so StartsWith cannot
                        // accept a sibling folder whose name merely begins with the same text.
                        string baseFullPath = Path.GetFullPath(tempDirPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        for (int g = 0; g < testArray.Length; g ++)
                        {
                            
                            // A line [ConfigName] followed by a name longer than 5 characters sets
                            // the save name. When several such markers appear, the last accepted
                            // one wins.
                            if (testArray[g] == "[ConfigName]" && g + 1 < testArray.Length && testArray[g+1].Length > 5)
                            {
                                // Names that resolve outside the directory, such as ..\x.pcc4 or
                                // an absolute path, fail the prefix test and the previous name is
                                // kept.
                                string candidatePath = Path.GetFullPath(Path.Combine(tempDirPath, testArray[g + 1]));
                                if (candidatePath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
                                {
                                    // The name is joined as given rather than taking
                                    // candidatePath; for a relative name inside the directory both
                                    // refer to the same file.
                                    savePath = tempDirPath + "\\" + testArray[g + 1];
                                }
                            }
                        }

                        // The tag list and panel text are written before Open, so they are already
                        // on disk when the project loads.
                        FileIO.WriteToTextFile(newTagPath, consoleContent);
                        FileIO.WriteToTextFile(newPanelPath, panelContent);
                        File.WriteAllBytes(savePath, CompConfigFileBytes);

                        // Opening the saved draw file replaces the current project, as the warning
                        // dialog states.
                        Open(savePath);

                        PCCIV_Node selectedNode = null;

                        // With more than one node the user picks one, and cancelling leaves null.
                        // Exactly one node is taken directly. With none, selectedNode stays null
                        // and the comparison is skipped.
                        if (Nodes.Count > 1)
                        {
                            NodeSelectPage NodeSelectDialog = new NodeSelectPage(this);
                            if (NodeSelectDialog.ShowDialog() == true)
                            {
                                selectedNode = NodeSelectDialog.SelectedNode;
                            }
                        }

                        else if (Nodes.Count == 1)
                        {
                            selectedNode = Nodes[0];
                        }

                        // Off-page connections are resolved even without a selected node, and any
                        // errors appear in the start window's error grid.
                        var noErrorPCC4 = offpageconnectors.ResolveOffpageConnections(ExistingCanvas, this.MasterCheck);
                        App.Instance.StartWindow.errorGrid.ItemsSource = MasterCheck.ErrorLog;

                        if (noErrorPCC4 && selectedNode != null)
                        {

                            if (panelVM != null)
                            {

                                resolvePBType();
                            }

                            // ourSaver builds a configuration from the opened project for the
                            // chosen node, and ourLoader decodes the bytes read from the
                            // controller, giving the two structures that are compared.
                            ConfigClass ourSaver = new ConfigClass(this, selectedNode.NodeNumber, 0);
                            ConfigClass ourLoader = new ConfigClass();
                            ConfigStruct.ConfigWithProtectedMemory LoadedConfig = ourLoader.fromBytes(configBytes);
                            // The Modbus lists are rebuilt first so the register and coil buffers
                            // reflect the project just opened.
                            MDBList.createModbuslists();
                            string modbusInstructions = ModbusConfig.modbusRegisterBuffer(this, selectedNode);
                            string cmbuf = ModbusConfig.modbusCoilBuffer(this, selectedNode);
                            string settingsBuffer = ourModbusSettings.getSettingsString();

                            // The expected Modbus text is registers, coils and settings, each
                            // ending in a newline. It is compared with the tag list text read from
                            // the controller.
                            string theConsoleArray = modbusInstructions + "\n" + cmbuf + "\n" + settingsBuffer + "\n";
                            // The first pass uses false, and its result decides whether to ask the
                            // user. The same call with true runs only after the user agrees to
                            // import.
                            bool differencesFound = Compare.Compare2files(this, ourSaver.newConStruct, LoadedConfig, LoadedDef, false, consoleContent, theConsoleArray);
                            if (differencesFound)
                            {

                                MessageBoxResult parameterChanges = MessageBox.Show("Would you like to import parameter changes from the running blockware?", "Differences Found", MessageBoxButton.YesNo);
                                if (parameterChanges == MessageBoxResult.Yes)
                                {
                                    Compare.Compare2files(this, ourSaver.newConStruct, LoadedConfig, LoadedDef, true, consoleContent, theConsoleArray);
                                }
                            }
                        }
                        
                    }
                    else
                    {

                        MessageBox.Show("Temp Directory is missing or cannot be created", "Missing Temp Directory", MessageBoxButton.OK);
                    }
                }
                else
                {
                    MessageBox.Show("Read Failed", "Read Failed", MessageBoxButton.OK);
                }

            }
        }

        /// <summary>
        /// Expands each 16-bit register into two bytes, high byte first: {0x1234, 0x00AB} becomes
        /// 12 34 00 AB. An empty input gives an empty array.
        /// </summary>
        public byte[] convertUshortArraytoBytes(ushort[] bufferData)
        {
            byte[] returnData = new byte[bufferData.Length * 2];
            int tempCounter =0;
            for (int i =0; i < bufferData.Length; i++)
            {
                returnData[tempCounter] = (byte)(bufferData[i] >> 8);
                tempCounter ++;
                returnData[tempCounter] = (byte)(0x00ff & bufferData[i]);
                tempCounter ++;

            }
            return returnData;
        }

        /// <summary>
        /// Reads the four sections back from slave 17. It returns true only when serialError stays
        /// false and the CRC over the joined sections equals the header's CRC field.
        /// </summary>
        public bool readConfigSerial(out byte[] configBytes, out byte[] modbusConfigBytes, out byte[] panelConfigBytes, out byte[] CompConfigFileBytes)
        {
            bool successfulRead = false;
            // The outputs start as empty arrays so callers never get null. After the header they
            // are resized to the announced lengths, so a later failure returns partly filled
            // arrays together with false.
            configBytes = new byte[0];
            modbusConfigBytes = new byte[0];
            panelConfigBytes = new byte[0];
            CompConfigFileBytes = new byte[0];
            // Same semaphore handshake as the write path; it is released again just before
            // returning.
            CommSem.TryRelease();
            CommSem.Wait();
            if (examinerPort == null)
            {
                // getSerialPort is called without arguments here, unlike the write path.
                examinerPort = getSerialPort();
            }
            else
            {
                if (examinerPort.IsOpen == false)
                {

                    examinerPort = getSerialPort();
                }
                else
                {
                    examinerPort.Close();
                    examinerPort = getSerialPort();
                }
            }
            if (examinerPort != null)
            {
                SerialMaster = ModbusSerialMaster.CreateRtu(examinerPort);
            }

            if (examinerPort != null)
            {
                int packagesToSend = 2;
                int tempCounter = 0;
                
                ushort tempCRC = 0;
                ushort[] readValue = new ushort[0];
                bool serialError = false;
                // The read always uses 1000-byte blocks; unlike loadConfigSerial it never reads
                // the transfer-speed register.
                ushort packetLength = 1000;

                uint counter = 0;
                uint configNum = 0;
                uint modbusconfigNum = 0;
                uint panelconfigNum = 0;
                uint compConfigNum = 0;

                int menuConfigPackets = 0;
                int modbusconfignum = 0;
                int panelconfignum = 0;
                
                ushort compConfignum = 0;
                // The trailing NUL makes the command 14 bytes. That length is also the offset in
                // the reply where the header fields begin.
                string sendCommand = "NewConfigRead\0";
                byte[] sendCommandBytes = System.Text.Encoding.ASCII.GetBytes(sendCommand);

                string finishCommand = "ConfigReadFinished";
                byte[] finishCommandBytes = System.Text.Encoding.ASCII.GetBytes(finishCommand);

                byte[] sendCommandArray = new byte[sendCommandBytes.Length];
                for (int i = 0; i < sendCommandBytes.Length; i++)
                {
                    sendCommandArray[i] = sendCommandBytes[i];
                }

                try
                {
                    // The reply registers are unpacked high byte first. After the first 14 bytes
                    // come CRC (2), config length (4), Modbus length (4), panel length (4), 2
                    // skipped bytes and draw file length (4). A reply shorter than 34 bytes throws
                    // on indexing and lands in the general catch.
                    readValue = SerialMaster.ConfigReadInit(17, 0, sendCommandArray);
                    counter += Convert.ToUInt16(sendCommandBytes.Length);

                    byte[] tempByteArray = convertUshortArraytoBytes(readValue);
                    // The CRC is big-endian; bytes 12 34 give 0x1234.
                    tempCRC = Convert.ToUInt16(((tempByteArray[counter] << 8) + tempByteArray[counter + 1]));
                    counter += 2;

                    // Four bytes combine most significant first: 00 00 09 C4 gives 2500, so
                    // configBytes is sized to 2500.
                    configNum = Convert.ToUInt32(((tempByteArray[counter] << 24) + (tempByteArray[counter + 1] << 16) + (tempByteArray[counter + 2] << 8) + tempByteArray[counter + 3]));
                    configBytes = new byte[configNum];
                    counter += 4;

                    modbusconfigNum = Convert.ToUInt32(((tempByteArray[counter] << 24) + (tempByteArray[counter + 1] << 16) + (tempByteArray[counter + 2] << 8) + tempByteArray[counter + 3]));
                    modbusConfigBytes = new byte[modbusconfigNum];
                    counter += 4;

                    panelconfigNum = Convert.ToUInt32(((tempByteArray[counter] << 24) + (tempByteArray[counter + 1] << 16) + (tempByteArray[counter + 2] << 8) + tempByteArray[counter + 3]));
                    panelConfigBytes = new byte[panelconfigNum];
                    counter += 4;

                    // The two bytes between the panel length and the draw file length are skipped
                    // without being read.
                    counter += 2;

                    compConfigNum = Convert.ToUInt32(((tempByteArray[counter] << 24) + (tempByteArray[counter + 1] << 16) + (tempByteArray[counter + 2] << 8) + tempByteArray[counter + 3]));
                    CompConfigFileBytes = new byte[compConfigNum];


                }
                catch (SlaveException MasterEx)
                {
                    // A slave exception sets serialError from the handler's result. Any other
                    // exception forces serialError to true, whatever the handler returns.
                    MasterEx.ExtraMessage = readValue.ToString();
                    serialError = HandleModbusException(MasterEx);
                }
                catch (Exception ex)
                {
                    HandleModbusException(ex);
                    serialError = true;
                }

                if (serialError == false)
                {
                    // Ceiling division as in the write path: 2500 bytes in 1000-byte blocks gives
                    // 3 packets.
                    menuConfigPackets = Convert.ToUInt16(configBytes.Length / packetLength);
                    if (configBytes.Length % packetLength > 0)
                    {
                        menuConfigPackets ++;
                    }
                    packagesToSend += menuConfigPackets;


                    modbusconfignum = Convert.ToUInt16(modbusConfigBytes.Length / packetLength);
                    if (modbusConfigBytes.Length % packetLength > 0)
                    {
                        modbusconfignum ++;
                    }
                    packagesToSend += modbusconfignum;

                    panelconfignum = Convert.ToUInt16(panelConfigBytes.Length / packetLength);
                    if (panelConfigBytes.Length % packetLength > 0)
                    {
                        panelconfignum++;
                    }
                    packagesToSend += panelconfignum;


                    // compConfignum sets the number of draw-file reads.
                    compConfignum = Convert.ToUInt16(CompConfigFileBytes.Length / packetLength);
                    if (CompConfigFileBytes.Length % packetLength > 0)
                    {
                        compConfignum++;
                    }
                }
                // The popup is created even when the header failed, and is then closed straight
                // away by the next branch.
                PopUpProgress progress = new PopUpProgress(packagesToSend);
                progress.pbStatus.Value = 0;
                progress.Show();



                if (serialError == false)
                {
                    progress.Update(tempCounter, "Waiting for Modbus...");
                    progress.Update(tempCounter, "Starting Config Read");
                    // Config blocks are requested with indexes 0 to menuConfigPackets - 1,
                    // matching the write numbering.
                    for (ushort i = 0; i < menuConfigPackets; i++)
                    {

                        if (serialError == true)
                        {
                            break;
                        }
                        byte[] configReadPacketBytes;
                        // Each block gets up to five attempts.
                        int tempattempt = 5;

                        ushort[] readDataValues;

                        ushort blockLength = packetLength;

                        // The last block asks only for the remainder; for 2500 bytes the third
                        // request asks for 500.
                        if (i + 1 == menuConfigPackets)
                        {
                            if (configBytes.Length % packetLength > 0)
                            {

                                blockLength = (UInt16)(configBytes.Length % packetLength);
                            }
                            else
                            {
                                blockLength = packetLength;
                            }
                        }
                        else
                        {
                            blockLength = packetLength;
                        }

                        // The do-while repeats while attempts remain and the reply is shorter than
                        // blockLength bytes. readDataValues is reset on each pass, so a call that
                        // throws leaves it empty and counts as short.
                        do
                        {
                            readDataValues = new ushort[0];
                            try
                            {
                                // Requests block i with blockLength; the returned registers are
                                // split high byte first into configReadPacketBytes.
                                readDataValues = SerialMaster.ConfigDataRead(17, i, blockLength);
                                configReadPacketBytes = new byte[(readDataValues.Length) * 2];

                                UInt16 otherCounter = 0;
                                for (UInt16 c = 0; c < readDataValues.Length; c++)
                                {


                                    configReadPacketBytes[otherCounter] = (byte)((readDataValues[c] >> 8) & 0x0FF);
                                    otherCounter += 1;
                                    configReadPacketBytes[otherCounter] = (byte)(readDataValues[c] & 0x0FF);
                                    otherCounter += 1;

                                }

                                // Only blockLength bytes are copied, to offset packetLength * i
                                // within the section; block i = 2 fills bytes 2000 to 2499 of a
                                // 2500-byte config. A reply with fewer bytes throws here and
                                // counts as a failed attempt, and any extra bytes are ignored.
                                for (UInt16 c = 0; c < blockLength; c++)
                                {
                                    configBytes[(packetLength * i) + c] = configReadPacketBytes[c];
                                }

                            }
                            catch (Exception ex)
                            {
                                // In the config section a slave exception with a nonzero code goes
                                // straight to the handler. Code 0 and all other exception types
                                // use up an attempt.
                                if (ex.GetType() == typeof(SlaveException))
                                {
                                    if (((SlaveException)ex).SlaveExceptionCode == 0)
                                    {
                                        if (tempattempt > 0)
                                        {
                                            tempattempt--;
                                        }
                                        else
                                        {
                                            
                                            serialError = HandleModbusException(ex);
                                        }
                                    }
                                    else
                                    {
                                        serialError = HandleModbusException(ex);
                                    }

                                }
                                else
                                {
                                    if (tempattempt > 0)
                                    {
                                        tempattempt--;
                                    }
                                    else
                                    {
                                        serialError = HandleModbusException(ex);
                                    }
                                }

                            }

                        } while ((tempattempt > 0) && (blockLength > readDataValues.Length * 2));

                        tempCounter++;
                        progress.Update(tempCounter, "Reading Config");
                    }
                }
                else
                {
                    progress.Close();
                }
                if (serialError == false)
                {
                    // Modbus blocks continue the global index after the config blocks, while their
                    // bytes land from offset 0 of modbusConfigBytes.
                    for (ushort i = 0; i < modbusconfignum; i++)
                    {
                        if (serialError == true)
                        {
                            break;
                        }

                        byte[] configReadPacketBytes;
                        int tempattempt = 5;

                        ushort[] readDataValues;


                        ushort blockLength = packetLength;

                        if (i + 1 == modbusconfignum)
                        {
                            if (modbusConfigBytes.Length % packetLength > 0)
                            {

                                blockLength = (UInt16)(modbusConfigBytes.Length % packetLength);
                            }
                            else
                            {
                                blockLength = packetLength;
                            }
                        }
                        else
                        {
                            blockLength = packetLength;
                        }

                        do
                        {
                            readDataValues = new ushort[0];
                            try
                            {
                                // With 3 config packets this requests blocks 3, 4 and so on.
                                readDataValues = SerialMaster.ConfigDataRead(17, Convert.ToUInt16(i + menuConfigPackets), blockLength);
                                configReadPacketBytes = new byte[(readDataValues.Length) * 2];

                                UInt16 otherCounter = 0;
                                for (UInt16 c = 0; c < readDataValues.Length; c++)
                                {


                                    configReadPacketBytes[otherCounter] = (byte)((readDataValues[c] >> 8) & 0x0FF);
                                    otherCounter += 1;
                                    configReadPacketBytes[otherCounter] = (byte)(readDataValues[c] & 0x0FF);
                                    otherCounter += 1;

                                }

                                for (UInt16 c = 0; c < blockLength; c++)
                                {
                                    // The destination offset uses the in-section index i, not the
                                    // global block index, so each section fills from its own
                                    // start.
                                    modbusConfigBytes[(packetLength * i) + c] = configReadPacketBytes[c];
                                }

                            }
                            catch (Exception ex)
                            {
                                // Here every exception type uses up an attempt; there is no
                                // special case for slave exceptions.
                                if (tempattempt > 0)
                                {
                                    tempattempt--;
                                }
                                else
                                {
                                    
                                    serialError = HandleModbusException(ex);
                                }
                            }

                        } while ((tempattempt > 0) && (blockLength > readDataValues.Length * 2));

                        tempCounter++;
                        progress.Update(tempCounter, "Reading ModbusConfig");
                    }
                }
                else
                {
                    progress.Close();
                }
                if (serialError == false)
                {
                    for (ushort i = 0; i < panelconfignum; i++)
                    {
                        if (serialError == true)
                        {
                            break;
                        }

                        byte[] configReadPacketBytes;
                        int tempattempt = 5;

                        ushort[] readDataValues;


                        ushort blockLength = packetLength;

                        if (i + 1 == panelconfignum)
                        {
                            if (panelConfigBytes.Length % packetLength > 0)
                            {

                                blockLength = (UInt16)(panelConfigBytes.Length % packetLength);
                            }
                            else
                            {
                                blockLength = packetLength;
                            }
                        }
                        else
                        {
                            blockLength = packetLength;
                        }

                        do
                        {
                            readDataValues = new ushort[0];
                            try
                            {
                                // Panel block indexes follow the config and Modbus packet counts.
                                readDataValues = SerialMaster.ConfigDataRead(17, Convert.ToUInt16(i + menuConfigPackets + modbusconfignum), blockLength);
                                configReadPacketBytes = new byte[(readDataValues.Length) * 2];

                                UInt16 otherCounter = 0;
                                for (UInt16 c = 0; c < readDataValues.Length; c++)
                                {


                                    configReadPacketBytes[otherCounter] = (byte)((readDataValues[c] >> 8) & 0x0FF);
                                    otherCounter += 1;
                                    configReadPacketBytes[otherCounter] = (byte)(readDataValues[c] & 0x0FF);
                                    otherCounter += 1;

                                }

                                for (UInt16 c = 0; c < blockLength; c++)
                                {
                                    panelConfigBytes[(packetLength * i) + c] = configReadPacketBytes[c];
                                }

                            }
                            catch (Exception ex)
                            {
                                if (tempattempt > 0)
                                {
                                    tempattempt--;
                                }
                                else
                                {
                                    
                                    serialError = HandleModbusException(ex);
                                }
                            }

                        } while ((tempattempt > 0) && (blockLength > readDataValues.Length * 2));

                        tempCounter++;
                        
                        progress.Update(tempCounter, "Read PanelConfig");
                    }
                }
                else
                {
                    progress.Close();
                }
                if (serialError == false)
                {
                    for (ushort i = 0; i < compConfignum; i++)
                    {
                        if (serialError == true)
                        {
                            break;
                        }

                        byte[] configReadPacketBytes;
                        int tempattempt = 5;

                        ushort[] readDataValues;


                        ushort blockLength = packetLength;

                        if (i + 1 == compConfignum)
                        {
                            if (CompConfigFileBytes.Length % packetLength > 0)
                            {

                                blockLength = (UInt16)(CompConfigFileBytes.Length % packetLength);
                            }
                            else
                            {
                                blockLength = packetLength;
                            }
                        }
                        else
                        {
                            blockLength = packetLength;
                        }

                        do
                        {
                            readDataValues = new ushort[0];
                            try
                            {
                                // Draw-file block indexes follow all three earlier sections,
                                // mirroring the write numbering.
                                readDataValues = SerialMaster.ConfigDataRead(17, Convert.ToUInt16(i + menuConfigPackets + modbusconfignum + panelconfignum), blockLength);
                                configReadPacketBytes = new byte[(readDataValues.Length) * 2];

                                UInt16 otherCounter = 0;
                                for (UInt16 c = 0; c < readDataValues.Length; c++)
                                {


                                    configReadPacketBytes[otherCounter] = (byte)((readDataValues[c] >> 8) & 0x0FF);
                                    otherCounter += 1;
                                    configReadPacketBytes[otherCounter] = (byte)(readDataValues[c] & 0x0FF);
                                    otherCounter += 1;

                                }

                                for (UInt16 c = 0; c < blockLength; c++)
                                {
                                    CompConfigFileBytes[(packetLength * i) + c] = configReadPacketBytes[c];
                                }

                            }
                            catch (Exception ex)
                            {
                                if (tempattempt > 0)
                                {
                                    tempattempt--;
                                }
                                else
                                {
                                    
                                    serialError = HandleModbusException(ex);
                                }
                            }

                        } while ((tempattempt > 0) && (blockLength > readDataValues.Length * 2));

                        tempCounter++;
                        progress.Update(tempCounter, "Read Config File");
                        
                    }
                }
                else
                {
                    progress.Close();
                }

                if (serialError == false)
                {
                    // The sections are joined in the same order the write path used for its CRC:
                    // config, Modbus, panel, draw file.
                    byte[] crcCheckBytes = new byte[configBytes.Length + modbusConfigBytes.Length + panelConfigBytes.Length + CompConfigFileBytes.Length];
                    Array.Copy(configBytes, crcCheckBytes, configBytes.Length);
                    Array.Copy(modbusConfigBytes, 0, crcCheckBytes, configBytes.Length, modbusConfigBytes.Length);
                    Array.Copy(panelConfigBytes, 0, crcCheckBytes, configBytes.Length + modbusConfigBytes.Length, panelConfigBytes.Length);
                    Array.Copy(CompConfigFileBytes, 0, crcCheckBytes, configBytes.Length + modbusConfigBytes.Length + panelConfigBytes.Length, CompConfigFileBytes.Length);
                    // A mismatch leaves successfulRead false, and this method shows no message for
                    // it.
                    if (CRC16.CRCrev16(crcCheckBytes) == tempCRC)
                    {
                        try
                        {
                            progress.Update(tempCounter, "Closing Write");
                            progress.Close();

                            // successfulRead is set after the success box, so it stays false if
                            // showing the box throws.
                            MessageBox.Show(Application.Current.MainWindow, "Config Read Succesfully", "Success", MessageBoxButton.OK);
                            successfulRead = true;
                        }
                        catch (Exception ex)
                        {
                            HandleModbusException(ex);
                        }
                        tempCounter++;


                    }


                }
                else
                {
                    progress.Close();
                }
                // The master and port are released so the next transfer builds fresh ones.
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
            // Runs whether or not a port was opened.
            CommSem.TryRelease();
            
            return successfulRead;
        }



    }

}
