/*
 * Turns the currently viewed designer canvas into a live watch view of the controller.
 * createModbusQueryList gives each distinct block item on that canvas a register or coil address
 * counting up from 6000. sendModbusQueryList sends one 44-byte temporary-tag record per address
 * and then closes the list, over either a serial RTU master or a TCP master, chosen once from the
 * node manager. updateWatchValues then polls each address on a background thread, stores the text
 * in each record's last slot, and hands a redraw to writeWatchValues on the canvas dispatcher. The
 * node manager's CommSem guards bus access and is given back with TryRelease on every exit path,
 * so it may be released more often than it is awaited. The normal order is startExaminer, then
 * ModbusListsChanged (rebuild, send, start polling), and finally endExaminer, which stops polling
 * and tears down the serial port and master.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using DraveZa_Library;
using InteropTest;
using ModbusTCP;
using Modbus.Device;
using System.Threading;
using System.Net.Sockets;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel;
using System.IO.Ports;
using System.Diagnostics;

namespace VelvaVio
{
    /// <summary>
    /// One instance drives one examine session; the two address dictionaries are static, so every
    /// instance shares and rebuilds the same pair.
    /// </summary>
    public class Examiner
    {

        /// <summary>
        /// Supplies the serial port, serial master, TCP master, the CommSem semaphore, the canvas
        /// list and the EXActive flag that all methods here read or change.
        /// </summary>
        private PCCIV_NodeManager NMtoUse;
        private int Node;
        /// <summary>
        /// Poll thread; updateWatchValues loops only while this field refers to the thread running
        /// it, so setting it to null ends that loop, and ModbusListsChanged starts a new thread
        /// only when it is null.
        /// </summary>
        Thread theThread;
        /// <summary>
        /// Canvas whose items and connections are scanned and whose Dispatcher receives the UI
        /// updates; refreshed from the node manager by getCurrentCanvas.
        /// </summary>
        VelvaVio.View.DesignerCanvas.DesignerCanvas Display;

        /// <summary>
        /// Each 12-slot record holds: 0 internal decimal point, 1 default tag decimal point, 2 "0",
        /// 3 block Guid text, 4 read divisor, 5 write multiplier, 6 running index, 7 address, 8
        /// item ID, 9 and 10 type names, 11 last value read ("" until a read succeeds).
        /// </summary>
        private static Dictionary<UInt16, String[]> RegAddressToBlockItem = new Dictionary<UInt16, String[]>();//This takes us from a pose in a 16 bit register array to a block item
        /// <summary>
        /// Same 12-slot layout as the register records; slot 11 holds "0" or "1" after a serial
        /// read.
        /// </summary>
        private static Dictionary<UInt16, String[]> CoilAddressToBlockItem = new Dictionary<UInt16, String[]>();//This takes us from a pose in a Coil array to a block item

        private static List<object> sharedList = new List<object>();

        /// <summary>
        /// Only an initial value; the constructor overwrites it from the node manager.
        /// </summary>
        bool IsSerial = true;              //is Serial connection
        Dictionary<DesignerItem, List<String>> InOuttoAddressTable = new Dictionary<DesignerItem, List<String>>();//This array locates inputs and outputs of Dlls
        /// <summary>
        /// Value is {0, register address} or {1, coil address}; the address is the key into
        /// RegAddressToBlockItem or CoilAddressToBlockItem, so each connection points at the record
        /// it should display.
        /// </summary>
        Dictionary<Connection, UInt16[]> ConnectionToArrayLocation = new Dictionary<Connection, UInt16[]>();//This takes us from a connection drawing to a pose in an array so we can write the fitting values
        Dictionary<int, String[]> vals = new Dictionary<int, String[]>();//This maps block ids to an array of the value the block spits out
        /// <summary>
        /// Cleared to pause or stop polling; the poll loop and writeWatchValues both check it
        /// between items, so a pause takes effect within one read.
        /// </summary>
        public bool continueReading = true;//Continue looping reading Modbus values
        /// <summary>
        /// Keys are the Guid text plus the item ID; the default Guid text is always 36 characters,
        /// so the concatenation cannot confuse two different block and item pairs.
        /// </summary>
        List<String> existingItems = new List<String>();//error prevention from creating doubles
        /// <summary>
        /// Fed to exceptionCatcher while polling is paused, so idle passes count down the same
        /// counter as real read timeouts.
        /// </summary>
        TimeoutException timeException = new TimeoutException();
        bool firstOpen = true;
        bool isCanvas = true;//Currently viewing on a canvas

        /// <summary>
        /// Set by writeCommLostValues and cleared by any non-empty read, so values get marked with
        /// '?' only once per outage.
        /// </summary>
        bool commsLost;
        /// <summary>
        /// Signature for the parameterless methods posted to the canvas Dispatcher.
        /// </summary>
        public delegate void ReadWatchValues();
        /// <summary>
        /// Assigned only in TCP mode and only when the node manager already has a master; every TCP
        /// branch below dereferences it.
        /// </summary>
        ModbusTCP.Master ModbusMaster;//Modbus to query data from the hardware we want to create a GUI for

        public Examiner(PCCIV_NodeManager nm)
        {
            NMtoUse = nm;
            // Serial versus TCP is fixed here for the instance's lifetime; later changes to the
            // node manager's flag are not seen.
            IsSerial = NMtoUse.IsSerial;//Is serial selected in GUI
            if (!IsSerial)
            {
                if (NMtoUse.ModbusMaster != null)
                {
                    ModbusMaster = NMtoUse.ModbusMaster;//Master to query data from the hardware we want to create a GUI for
                }
            }
        }

        //Adds temporary tags for all ouputs in the examiner canvas
        public bool ModbusListsChanged()
        {
            // Pauses polling, rebuilds and resends the tag list, then resumes; any exception is
            // shown in a dialog and yields false.
            try
            {
                // Stopping reads first keeps the poll thread off the bus while the list is
                // rebuilt; the 50 ms sleep gives it time to see the flag.
                continueReading = false;
                NMtoUse.EXActive = false;
                Thread.Sleep(50);

                // Clears live text on every open canvas, not only the viewed one, so no connection
                // keeps a value from the old address layout.
                foreach (DesignerCanvas can in NMtoUse.ExistingCanvas)
                {
                    foreach (Connection con in can.Children.OfType<Connection>())
                    {
                        con.connVMod.LiveValueTxT = null;
                    }
                }

                createModbusQueryList();
                // The send result becomes continueReading, so polling resumes only if the device
                // accepted the full list.
                continueReading = sendModbusQueryList();
                if (continueReading)
                {
                    NMtoUse.EXActive = true;
                    // An existing poll thread is reused: it is still looping and picks up the new
                    // dictionaries on its next pass.
                    if (theThread == null)
                    {
                        theThread = new Thread(new ThreadStart(this.updateWatchValues));
                        theThread.Start();
                    }
                    return true;
                }
                else
                {
                    NMtoUse.EXActive = false;
                    // On a failed send, endExaminer closes the serial port and master so the next
                    // attempt starts clean.
                    endExaminer();
                    return false;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(Application.Current.MainWindow, e.Message, "", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                return false;
            }
        }

        private void getCurrentCanvas()
        {
            Display = NMtoUse.CurrentlyViewedPage;
        }

        /// <summary>
        /// For each Block item in the view, every connection on the canvas is checked twice: once
        /// for whether the block drives it (directly or through adjoiner dots) and once for whether
        /// the block receives it. Each new block item goes to coil space if its DefaultTagType is
        /// "BIT" or "Bit", otherwise to register space. The two address counters advance
        /// separately, so the first register and the first coil both get 6000.
        /// </summary>
        public void createModbusQueryList()
        {
            // Reset on every rebuild so items from an earlier layout don't block new addresses.
            existingItems = new List<String>();
            getCurrentCanvas();
            // UInt16 arithmetic is unchecked here, so after 59,536 items in one space (6000
            // through 65535) the next increment wraps to 0.
            UInt16 ModRegisterPosition = 6000;//position in modbus register array (plc)//100 reg = 400x//0x-9999 - plc
            UInt16 ModCoilPosition = 6000;//position in modbus coil array (plc)//0x
            // Zero-based count of entries made, stored in record slot 6; sendModbusQueryList reads
            // it but sends 0 in its place.
            UInt16 RArrayNum = 0;
            UInt16 CArrayNum = 0;
            // Replacing the static dictionaries also replaces them for the poll thread, which
            // reads these fields on every pass.
            RegAddressToBlockItem = new Dictionary<UInt16, String[]>();
            CoilAddressToBlockItem = new Dictionary<UInt16, String[]>();
            ConnectionToArrayLocation = new Dictionary<Connection, UInt16[]>();
            foreach (DesignerItem desIT in Display.canVMod.CurrViewDItemsLt)
            {
                if("Block" == desIT.itemType)
                {
                    // A Block item whose Content is not a BlockVM throws InvalidCastException
                    // here, which ModbusListsChanged catches and shows.
                    BlockVM blockView = (BlockVM)desIT.Content;
                    // Cost is blocks times connections; each connection is offered to every block,
                    // and only the matching block records it.
                    foreach (Connection conInp in Display.Children.OfType<Connection>()) //goes through all connections in canvas
                    {
                        //If anything connects to a block's input grab it and it's block handle and fill the Dicionary
                        //source block output to input output
                        if (conInp.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || conInp.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                        {
                            // When the source end is not attached to a block directly,
                            // traceBackAdjoiner returns the connection that leaves the real
                            // source; that connection, not conInp, becomes the map key.
                            Connection fn = conInp.connVMod.traceBackAdjoiner();
                            if (fn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                            {
                                Guid sourceBlockHandle = ((BlockVM)fn.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content).UniqueID;
                                int sourceBlockItemID = fn.connVMod.OutputBi.itemID;
                                // Recording only when the source is the block of the current outer
                                // pass means each block's outputs are added while that block is
                                // being visited.
                                if (blockView.UniqueID == sourceBlockHandle)
                                {
                                    // Bit-typed items go to the coil address space; every other
                                    // type goes to registers.
                                    if ("BIT" == fn.connVMod.OutputBi.DefaultTagType || "Bit" == fn.connVMod.OutputBi.DefaultTagType)
                                    {
                                        // The key lets the same output feeding several connections
                                        // share one address; only the first connection found gets
                                        // mapped to it.
                                        String tempAddress = sourceBlockHandle.ToString() + sourceBlockItemID.ToString(); 
                                        if (!existingItems.Contains(tempAddress))
                                        {
                                            existingItems.Add(tempAddress);
                                            // In this traced branch both slot 9 and slot 10 hold
                                            // InternalType; the direct-source branch below puts
                                            // DefaultTagType in slot 9.
                                            CoilAddressToBlockItem.Add(ModCoilPosition, new String[] { fn.connVMod.OutputBi.InternalDecPt.ToString(), fn.connVMod.OutputBi.DefaultTagDecPt.ToString(), "0", sourceBlockHandle.ToString(), fn.connVMod.OutputBi.TagReadDivisor.ToString(), fn.connVMod.OutputBi.TagWriteMultiplier.ToString(), CArrayNum.ToString(), ModCoilPosition.ToString(), sourceBlockItemID.ToString(), fn.connVMod.OutputBi.InternalType, fn.connVMod.OutputBi.InternalType, "" });
                                            // A connection already mapped keeps its first
                                            // location; the record is still added and the counters
                                            // still advance.
                                            if (!ConnectionToArrayLocation.ContainsKey(fn))
                                            {
                                                ConnectionToArrayLocation.Add(fn, new UInt16[] { 1, ModCoilPosition });
                                            }
                                            // Counters move only when a new item is added, so
                                            // addresses in each space stay consecutive.
                                            ModCoilPosition++;
                                            CArrayNum++;
                                        }
                                    }
                                    else
                                    {
                                        String tempAddress = sourceBlockHandle.ToString() + sourceBlockItemID.ToString(); 
                                        if (!existingItems.Contains(tempAddress))
                                        {
                                            existingItems.Add(tempAddress);
                                            RegAddressToBlockItem.Add(ModRegisterPosition, new String[] { fn.connVMod.OutputBi.InternalDecPt.ToString(), fn.connVMod.OutputBi.DefaultTagDecPt.ToString(), "0", sourceBlockHandle.ToString(), fn.connVMod.OutputBi.TagReadDivisor.ToString(), fn.connVMod.OutputBi.TagWriteMultiplier.ToString(), RArrayNum.ToString(), ModRegisterPosition.ToString(), sourceBlockItemID.ToString(), fn.connVMod.OutputBi.InternalType, fn.connVMod.OutputBi.InternalType, "" });
                                            if (!ConnectionToArrayLocation.ContainsKey(fn))
                                            {
                                                // The leading 0 marks a register location;
                                                // writeWatchValues uses it to choose the dictionary.
                                                ConnectionToArrayLocation.Add(fn, new UInt16[] { 0, ModRegisterPosition });
                                            }
                                            ModRegisterPosition++;
                                            RArrayNum++;
                                        }
                                    }
                                }
                            }
                        }
                        else if (conInp.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                        {
                            // Direct block-to-connection case; same recording as above but keyed
                            // by conInp itself.
                            Guid sourceBlockHandle = ((BlockVM)conInp.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content).UniqueID;
                            int sourceBlockItemID = conInp.connVMod.OutputBi.itemID;
                            if (blockView.UniqueID == sourceBlockHandle)
                            {
                                if ("BIT" == conInp.connVMod.OutputBi.DefaultTagType || "Bit" == conInp.connVMod.OutputBi.DefaultTagType)
                                {
                                    String tempAddress = sourceBlockHandle.ToString() + sourceBlockItemID.ToString();
                                    if (!existingItems.Contains(tempAddress))
                                    {
                                        existingItems.Add(tempAddress);
                                        CoilAddressToBlockItem.Add(ModCoilPosition, new String[] { conInp.connVMod.OutputBi.InternalDecPt.ToString(), conInp.connVMod.OutputBi.DefaultTagDecPt.ToString(), "0", sourceBlockHandle.ToString(), conInp.connVMod.OutputBi.TagReadDivisor.ToString(), conInp.connVMod.OutputBi.TagWriteMultiplier.ToString(), CArrayNum.ToString(), ModCoilPosition.ToString(), sourceBlockItemID.ToString(), conInp.connVMod.OutputBi.DefaultTagType, conInp.connVMod.OutputBi.InternalType, "" });
                                        if (!ConnectionToArrayLocation.ContainsKey(conInp))
                                        {
                                            ConnectionToArrayLocation.Add(conInp, new UInt16[] { 1, ModCoilPosition });
                                        }
                                        ModCoilPosition++;
                                        CArrayNum++;
                                    }
                                }
                                else
                                {
                                    String tempAddress = sourceBlockHandle.ToString() + sourceBlockItemID.ToString();
                                    if (!existingItems.Contains(tempAddress))
                                    {
                                        existingItems.Add(tempAddress);
                                        RegAddressToBlockItem.Add(ModRegisterPosition, new String[] { conInp.connVMod.OutputBi.InternalDecPt.ToString(), conInp.connVMod.OutputBi.DefaultTagDecPt.ToString(), "0", sourceBlockHandle.ToString(), conInp.connVMod.OutputBi.TagReadDivisor.ToString(), conInp.connVMod.OutputBi.TagWriteMultiplier.ToString(), RArrayNum.ToString(), ModRegisterPosition.ToString(), sourceBlockItemID.ToString(), conInp.connVMod.OutputBi.DefaultTagType, conInp.connVMod.OutputBi.InternalType, "" });
                                        if (!ConnectionToArrayLocation.ContainsKey(conInp))
                                        {
                                            ConnectionToArrayLocation.Add(conInp, new UInt16[] { 0, ModRegisterPosition });
                                        }
                                        ModRegisterPosition++;
                                        RArrayNum++;
                                    }
                                }
                            }
                        }

                        // The sink check runs whether or not the source check matched. Example: a
                        // UINT16 link from A's output to B's input. Visiting A first gives A's
                        // output register 6000 and maps the link there; visiting B then gives B's
                        // input 6001 but the link stays on 6000. If B comes first, the addresses
                        // swap.
                        if (conInp.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                        {
                            Guid sinkBlockHandle = ((BlockVM)conInp.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content).UniqueID;
                            int sinkBlockItemID = conInp.connVMod.InputBi.itemID;
                            if (blockView.UniqueID == sinkBlockHandle)
                            {
                                if ("BIT" == conInp.connVMod.InputBi.DefaultTagType || "Bit" == conInp.connVMod.InputBi.DefaultTagType)
                                {
                                    String tempAddress = sinkBlockHandle.ToString() + sinkBlockItemID.ToString();
                                    if (!existingItems.Contains(tempAddress))
                                    {
                                        existingItems.Add(tempAddress);
                                        CoilAddressToBlockItem.Add(ModCoilPosition, new String[] { conInp.connVMod.InputBi.InternalDecPt.ToString(), conInp.connVMod.InputBi.DefaultTagDecPt.ToString(), "0", sinkBlockHandle.ToString(), conInp.connVMod.InputBi.TagReadDivisor.ToString(), conInp.connVMod.InputBi.TagWriteMultiplier.ToString(), CArrayNum.ToString(), ModCoilPosition.ToString(), sinkBlockItemID.ToString(), conInp.connVMod.InputBi.DefaultTagType, conInp.connVMod.InputBi.InternalType, "" });
                                        if (!ConnectionToArrayLocation.ContainsKey(conInp))
                                        {
                                            ConnectionToArrayLocation.Add(conInp, new UInt16[] { 1, ModCoilPosition });
                                        }
                                        ModCoilPosition++;
                                        CArrayNum++;
                                    }
                                }
                                else
                                {
                                    String tempAddress = sinkBlockHandle.ToString() + sinkBlockItemID.ToString();
                                    if (!existingItems.Contains(tempAddress))
                                    {
                                        existingItems.Add(tempAddress);
                                        RegAddressToBlockItem.Add(ModRegisterPosition, new String[] { conInp.connVMod.InputBi.InternalDecPt.ToString(), conInp.connVMod.InputBi.DefaultTagDecPt.ToString(), "0", sinkBlockHandle.ToString(), conInp.connVMod.InputBi.TagReadDivisor.ToString(), conInp.connVMod.InputBi.TagWriteMultiplier.ToString(), RArrayNum.ToString(), ModRegisterPosition.ToString(), sinkBlockItemID.ToString(), conInp.connVMod.InputBi.DefaultTagType, conInp.connVMod.InputBi.InternalType, "" });
                                        if (!ConnectionToArrayLocation.ContainsKey(conInp))
                                        {
                                            ConnectionToArrayLocation.Add(conInp, new UInt16[] { 0, ModRegisterPosition });
                                        }
                                        ModRegisterPosition++;
                                        RArrayNum++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool sendModbusQueryList()
        {
            // Total number of records to send; with 5 registers and 3 coils this is 8, giving an
            // ExaminerByteTimeout of 8000.
            UInt32 nOR = Convert.ToUInt32(RegAddressToBlockItem.Keys.Count + CoilAddressToBlockItem.Keys.Count);
            UInt32 ExaminerByteTimeout = Convert.ToUInt32(1000 * nOR);
            try
            {
                // Held for the whole send; every return path below gives it back with TryRelease.
                NMtoUse.CommSem.Wait();
                if (IsSerial)
                {
                    // Each call ends with a new port object: created if none exists, recreated and
                    // opened if the old one is closed, or closed, recreated and reopened if it is
                    // open.
                    if (NMtoUse.examinerPort == null)
                    {
                        NMtoUse.examinerPort = NMtoUse.getSerialPort(ExaminerByteTimeout, UInt32.MaxValue);
                    }
                    else if (!((SerialAlt.SerialComm)NMtoUse.examinerPort).IsOpen)
                    {
                        NMtoUse.examinerPort = NMtoUse.getSerialPort(ExaminerByteTimeout, UInt32.MaxValue);
                        NMtoUse.examinerPort.Open();
                    }
                    else
                    {
                        NMtoUse.examinerPort.Close();
                        NMtoUse.examinerPort = NMtoUse.getSerialPort(ExaminerByteTimeout, UInt32.MaxValue);
                        NMtoUse.examinerPort.Open();
                    }
                    // A new RTU master is built over the port each time, so it never outlives the
                    // port it wraps.
                    if (NMtoUse.examinerPort != null)
                        NMtoUse.SerialMaster = ModbusSerialMaster.CreateRtu(NMtoUse.examinerPort);
                }
                else
                {
                    if (!ModbusMaster.connected)
                    {
                        // TCP connects only when not already connected, using the configured
                        // ControllerAddress and port 1502.
                        ModbusMaster.connect(Properties.Settings.Default.ControllerAddress, 1502);
                    }
                }
                if (!IsSerial || NMtoUse.examinerPort != null)
                {
                    //Add temporary tags for all block items managed by the PLC
                    foreach (UInt16 regAd in RegAddressToBlockItem.Keys)
                    {
                        // Record layout: 0 kind marker, 1 and 2 decimal points, 3 multiplier, 4-19
                        // Guid bytes, 20-21 set to 255, 22-27 three 16-bit fields low byte first,
                        // 28-31 mapping address, 32-35 item ID, 36 output type, 40 input type, the
                        // rest 0.
                        byte[] tIT = new byte[44];
                        // Convert.ToByte throws OverflowException above 255 and FormatException on
                        // non-numeric text; either ends in the outer catch, which tears down and
                        // returns false.
                        byte tDPt = Convert.ToByte(RegAddressToBlockItem[regAd][0]);//Internal decimal point pos
                        byte tdDPt = Convert.ToByte(RegAddressToBlockItem[regAd][1]);//Desired decimal point pos
                        // createModbusQueryList always writes "0" in slot 2, so this byte is 0.
                        byte mulVal = Convert.ToByte(RegAddressToBlockItem[regAd][2]);//multiplyer
                        Guid uID = new Guid(RegAddressToBlockItem[regAd][3]);
                        byte[] guidByte;
                        // ToByteArray stores the first three Guid groups little-endian:
                        // 00112233-4455-6677-8899-aabbccddeeff gives 33 22 11 00 55 44 77 66 88 99
                        // aa bb cc dd ee ff.
                        guidByte = uID.ToByteArray();
                        // Divisor and multiplier must fit in 0 to 65535 or Convert throws.
                        UInt16 datRST = Convert.ToUInt16(RegAddressToBlockItem[regAd][4]);//data read shift
                        UInt16 datWST = Convert.ToUInt16(RegAddressToBlockItem[regAd][5]);//data write shift
                        UInt16 datDT = Convert.ToUInt16(RegAddressToBlockItem[regAd][6]);//data type - not implemented yet
                        // Whatever slot 6 held, bytes 26 and 27 go out as 0.
                        datDT = 0;
                        // Slot 7 is the same number as the dictionary key regAd.
                        UInt32 mapAdd = Convert.ToUInt32(RegAddressToBlockItem[regAd][7]);//modbus mapping address
                        UInt32 plcAdd = Convert.ToUInt32(RegAddressToBlockItem[regAd][8]);//plc item value
                        byte tOutTp = getTypeEnum(RegAddressToBlockItem[regAd][9]);//type enum number
                        byte tInTp = getTypeEnum(RegAddressToBlockItem[regAd][10]);//type enum number
                        // Register records start with 6; coil records below start with 0.
                        tIT[0] = 6;
                        tIT[1] = tDPt;
                        tIT[2] = tdDPt;
                        tIT[3] = mulVal;
                        for (int i = 0; i < 16; i++)
                        {
                            tIT[4 + i] = guidByte[i];
                        }
                        tIT[20] = 255;//Never used - padding
                        tIT[21] = 255;//Never used - padding
                        // Low byte first: a divisor of 1000 (0x03E8) gives tIT[22]=0xE8 and
                        // tIT[23]=0x03.
                        tIT[22] = (byte)(datRST & 0x00FF);
                        tIT[23] = (byte)((datRST & 0xFF00) >> 8);
                        tIT[24] = (byte)(datWST & 0x00FF);
                        tIT[25] = (byte)((datWST & 0xFF00) >> 8);
                        tIT[26] = (byte)(datDT & 0x00FF);
                        tIT[27] = (byte)((datDT & 0xFF00) >> 8);
                        // BitConverter follows machine byte order; on little-endian Windows,
                        // address 6001 (0x1771) gives 71 17 00 00, the same low-first order as the
                        // hand-split fields above.
                        byte[] buffer1 = BitConverter.GetBytes(mapAdd);
                        tIT[28] = buffer1[0];
                        tIT[29] = buffer1[1];
                        tIT[30] = buffer1[2];
                        tIT[31] = buffer1[3];
                        byte[] buffer2 = BitConverter.GetBytes(plcAdd);
                        tIT[32] = buffer2[0];
                        tIT[33] = buffer2[1];
                        tIT[34] = buffer2[2];
                        tIT[35] = buffer2[3];
                        tIT[36] = tOutTp;
                        tIT[37] = 0;//Never used - padding
                        tIT[38] = 0;//Never used - padding
                        tIT[39] = 0;//Never used - padding
                        tIT[40] = tInTp;
                        tIT[41] = 0;//Never used - padding
                        tIT[42] = 0;//Never used - padding
                        tIT[43] = 0;//Never used - padding
                        if (IsSerial)
                        {
                            // Serial master gets 17 and the address; the TCP overload takes the
                            // address twice. One call per record.
                            NMtoUse.SerialMaster.AddNewTempTag(17, regAd, tIT);
                        }
                        else
                        {
                            ModbusMaster.AddNewTempTag(regAd, 17, regAd, tIT);
                        }
                    }
                    //Add temporary tags for all bits (block item) managed by the PLC
                    foreach (UInt16 coilAd in CoilAddressToBlockItem.Keys)
                    {
                        // Same record as the register loop except byte 0.
                        byte[] tIT = new byte[44];
                        byte tDPt = Convert.ToByte(CoilAddressToBlockItem[coilAd][0]);//Internal decimal point pos
                        byte tdDPt = Convert.ToByte(CoilAddressToBlockItem[coilAd][1]);//Desired decimal point pos
                        byte mulVal = Convert.ToByte(CoilAddressToBlockItem[coilAd][2]);//multiplyer
                        Guid uID = new Guid(CoilAddressToBlockItem[coilAd][3]);
                        byte[] guidByte;
                        guidByte = uID.ToByteArray();
                        UInt16 datRST = Convert.ToUInt16(CoilAddressToBlockItem[coilAd][4]);//data read shift
                        UInt16 datWST = Convert.ToUInt16(CoilAddressToBlockItem[coilAd][5]);//data write shift
                        UInt16 datDT = Convert.ToUInt16(CoilAddressToBlockItem[coilAd][6]);//data type - not implemented yet
                        datDT = 0;
                        UInt32 mapAdd = Convert.ToUInt32(CoilAddressToBlockItem[coilAd][7]);//modbus mapping address
                        UInt32 plcAdd = Convert.ToUInt32(CoilAddressToBlockItem[coilAd][8]);//plc item value
                        byte tOutTp = getTypeEnum(CoilAddressToBlockItem[coilAd][9]);//type enum number
                        byte tInTp = getTypeEnum(CoilAddressToBlockItem[coilAd][10]);//type enum number
                        tIT[0] = 0;
                        tIT[1] = tDPt;
                        tIT[2] = tdDPt;
                        tIT[3] = mulVal;
                        for (int i = 0; i < 16; i++)
                        {
                            tIT[4 + i] = guidByte[i];
                        }
                        tIT[20] = 255;//Never used - padding
                        tIT[21] = 255;//Never used - padding
                        tIT[22] = (byte)(datRST & 0x00FF);
                        tIT[23] = (byte)((datRST & 0xFF00) >> 8);
                        tIT[24] = (byte)(datWST & 0x00FF);
                        tIT[25] = (byte)((datWST & 0xFF00) >> 8);
                        tIT[26] = (byte)(datDT & 0x00FF);
                        tIT[27] = (byte)((datDT & 0xFF00) >> 8);
                        byte[] buffer1 = BitConverter.GetBytes(mapAdd);
                        tIT[28] = buffer1[0];
                        tIT[29] = buffer1[1];
                        tIT[30] = buffer1[2];
                        tIT[31] = buffer1[3];
                        byte[] buffer2 = BitConverter.GetBytes(plcAdd);
                        tIT[32] = buffer2[0];
                        tIT[33] = buffer2[1];
                        tIT[34] = buffer2[2];
                        tIT[35] = buffer2[3];
                        tIT[36] = tOutTp;
                        tIT[37] = 0;//Never used - padding
                        tIT[38] = 0;//Never used - padding
                        tIT[39] = 0;//Never used - padding
                        tIT[40] = tInTp;
                        tIT[41] = 0;//Never used - padding
                        tIT[42] = 0;//Never used - padding
                        tIT[43] = 0;//Never used - padding
                        if (IsSerial)
                        {
                            NMtoUse.SerialMaster.AddNewTempTag(17, coilAd, tIT);
                        }
                        else
                        {
                            ModbusMaster.AddNewTempTag(coilAd, 17, coilAd, tIT);
                        }
                    }
                    //Finish tag queue
                    if (IsSerial)
                    {
                        // Only the serial finish is wrapped, so a device rejection there is
                        // reported in a dialog; a TCP failure falls to the outer catch without a
                        // dialog.
                        try
                        {
                            NMtoUse.SerialMaster.FinishTempTag(17, 0, false);
                        }
                        catch (Exception e)//Throws an exception if modbus failed
                        {
                            // The returned refresh flag is not used here; failure always returns
                            // false.
                            HandleModbusException(e);
                            // HandleModbusException gives the semaphore back only for slave
                            // exceptions; a second release is refused.
                            NMtoUse.CommSem.TryRelease();
                            return false;
                        }
                    }
                    else
                    {
                        ModbusMaster.FinishTempTagList(0, 17);
                    }
                    // Success path: release the bus so the poll thread can take it.
                    NMtoUse.CommSem.TryRelease();
                    return true;
                }
                else
                    return false;
            }
            catch
            {
                // Any failure in the block above (port open, conversion, send) ends here: release,
                // then for serial wait 250 ms and drop the port and master; for TCP disconnect.
                // Either way the caller sees false.
                NMtoUse.CommSem.TryRelease();
                if (IsSerial)
                {
                    Thread.Sleep(250);
                    if (NMtoUse.examinerPort != null)
                    {
                        NMtoUse.examinerPort.Close();
                        NMtoUse.examinerPort = null;
                    }
                    if (NMtoUse.SerialMaster != null)
                    {
                        NMtoUse.SerialMaster.Dispose();
                        NMtoUse.SerialMaster = null;
                    }
                    NMtoUse.CommSem.TryRelease();
                }
                else
                {
                    ModbusMaster.disconnect();
                }
                return false;
            }
        }

        private bool HandleModbusException(Exception ex)
        {
            bool requestRefresh = false;
            //Modbus Slave Throws

            if (ex.GetType() == typeof(Modbus.SlaveException))
            {
                // The semaphore is given back here only for slave exceptions; other errors leave
                // it to the caller.
                NMtoUse.CommSem.TryRelease();
                // Example: code 2 gives "Modbus says error: Illegal data adress!" and true; code 5
                // gives false; a code not listed leaves only the prefix and false.
                String message = "Modbus says error: ";
                Modbus.SlaveException SlaveEx = (Modbus.SlaveException)ex;
                switch (SlaveEx.SlaveExceptionCode)
                {
                    case 0:
                        message += "Connection Lost!";
                        requestRefresh = true;
                        break;
                    case 1:
                        message += "Illegal function!";
                        requestRefresh = true;
                        break;
                    case 2:
                        message += "Illegal data adress!";
                        requestRefresh = true;
                        break;

                    case 3:
                        message += "Illegal data value!";
                        requestRefresh = true;
                        break;

                    case 4:
                        message += "Slave device failure!";
                        requestRefresh = true;
                        break;

                    case 5:
                        message += "Acknowledge!";
                        requestRefresh = false;
                        break;

                    case 10:
                        message += "Gateway path unavailable!";
                        requestRefresh = true;
                        break;

                    case 255:
                        message += "Slave timed out!";
                        requestRefresh = true;
                        break;

                    case 254:
                        message += "Connection is lost!";
                        requestRefresh = true;
                        break;

                    case 253:
                        message += "Not connected!";
                        requestRefresh = true;
                        break;

                    case 15:
                        message += "Missing Config Init";
                        requestRefresh = true;
                        break;
                    case 16:
                        message += "Missing Config Packet";
                        requestRefresh = true;
                        break;
                    case 18:
                        message += "Missing Config Data";
                        requestRefresh = true;
                        break;

                    case 13:
                        message += "Invalid Config Write";
                        requestRefresh = true;
                        break;

                    case 14:
                        message += "Buffer Failure";
                        requestRefresh = true;
                        break;

                    case 17:
                        message += "CRC Mismatch";
                        requestRefresh = true;
                        break;

                    case 19:
                        message += "Add Tag Failed";
                        requestRefresh = true;
                        break;

                    case 20:
                        message += "A5 - Unknown message type";
                        requestRefresh = true;
                        break;

                    case 21:
                        message += "A5 - Failed to send message to M4";
                        requestRefresh = true;
                        break;

                    case 22:
                        message += "A5 - Failed to receive message from M4";
                        requestRefresh = true;
                        break;

                    case 23:
                        message += "A5 - M4 operation failure";
                        requestRefresh = true;
                        break;

                    case 24:
                        message += "A5 - Taglist full";
                        requestRefresh = true;
                        break;

                    case 25:
                        message += "A5 - Taglist other";
                        requestRefresh = true;
                        break;

                    case 26:
                        message += "A5 - failed to open file";
                        requestRefresh = true;
                        break;

                    case 27:
                        message += "A5 - failed to read file";
                        requestRefresh = true;
                        break;

                    case 28:
                        message += "A5 - failure other";
                        requestRefresh = true;
                        break;

                    case 29:
                        message += "A5 - failure unimplemented";
                        requestRefresh = true;
                        break;
                }

                MessageBox.Show(Application.Current.MainWindow, message, "Modbus slave exception", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
            }
            else
            {
                requestRefresh = true;
                // Any exception that is not a slave exception shows message, source and stack
                // trace and always asks for a refresh.
                MessageBox.Show(Application.Current.MainWindow, "Other Error \n" + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace, "_error", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
            }
            // True for every listed slave code except 5, and for all other exception types.
            return requestRefresh;
        }

        private static byte getTypeEnum(String type)
        {
            // The match is case-sensitive: "BIT" and "Bit" both map to eBIT, but "uint16", an
            // empty string, null or any unknown name fall to default and give 0.
            switch (type)
            {
                case "BIT":
                    return (byte)teDrawDataTypes.eBIT;

                case "Bit":
                    return (byte)teDrawDataTypes.eBIT;

                case "UINT8":
                    return (byte)teDrawDataTypes.eUINT8;

                case "SINT8":
                    return (byte)teDrawDataTypes.eSINT8;

                case "UINT16":
                    return (byte)teDrawDataTypes.eUINT16;

                case "SINT16":
                    return (byte)teDrawDataTypes.eSINT16;

                case "UINT32":
                    return (byte)teDrawDataTypes.eUINT32;

                case "SINT32":
                    return (byte)teDrawDataTypes.eSINT32;

                case "FLOAT":
                    return (byte)teDrawDataTypes.eFLOAT;

                default:
                    return 0;

            }


        }

        // Take our modbus query list and send it to
        // our modbus master then start a polling thread looping the update watch
        public void startExaminer()
        {
            // The result goes to both continueReading and EXActive, so both end up false when
            // ModbusListsChanged throws.
            continueReading = ModbusListsChanged();
            NMtoUse.EXActive = continueReading;
        }

        //Stops polling thread then releases the examination port
        public void endExaminer()
        {
            // Stops polling before the port is closed below, so the poll thread is not left
            // mid-read on a closed port.
            try
            {
                continueReading = false;
                NMtoUse.EXActive = false;
                // Gives the poll thread 250 ms to see continueReading turn false before the port
                // is released.
                Thread.Sleep(250);
                if (theThread != null)
                {
                    // The poll loop runs only while theThread is its own thread, so it ends.
                    theThread = null;
                }
            }
            catch (Exception e)
            {
                // Failures while stopping are shown, but the cleanup below still runs.
                MessageBox.Show(Application.Current.MainWindow, "Error Occurred ending Examine IO mode. Send the following message to the developer: " + e.Message + e.Source);
            }
            //clear connection textfields
            getCurrentCanvas();
            // Live text is cleared on every open canvas so no stale values remain after the
            // session ends.
            foreach (DesignerCanvas can in NMtoUse.ExistingCanvas )
            {
                foreach (Connection con in can.Children.OfType<Connection>())
                {
                    con.connVMod.LiveValueTxT = null;
                }
            }

            //Kill the exanimation port regardless
            if (NMtoUse.examinerPort != null)
            {
                // Closes the port and drops both references whether or not the session started, so
                // endExaminer can be called after a failed start.
                NMtoUse.examinerPort.Close();
                NMtoUse.examinerPort = null;
            }
            if (NMtoUse.SerialMaster != null)
            {
                NMtoUse.SerialMaster.Dispose();
                NMtoUse.SerialMaster = null;
            }
            // The final release makes sure the bus is free even if a read was interrupted while
            // holding it.
            NMtoUse?.CommSem.TryRelease();
        }

        private UInt32 exceptionCatcher(Exception e, UInt32 timeoutCounter)
        {
            // Timeouts, IO errors, thread aborts and missing keys count as transient. While the
            // counter is above zero each one costs one count plus a 50 ms pause. Once it reaches
            // zero, comms-lost marking is posted to the UI. Starting from 10, ten such errors pass
            // quietly and the eleventh marks the values with '?'.
            if (e is TimeoutException || e is System.IO.IOException || e is ThreadAbortException || e is KeyNotFoundException)
            {
                if (timeoutCounter > 0)
                {
                    // Only updateWatchValues sets the starting value of 10, once per thread;
                    // successful reads do not restore it.
                    timeoutCounter--;
                    NMtoUse.CommSem.TryRelease();
                    Thread.Sleep(50);
                }
                else if (isCanvas && !commsLost)
                {
                    NMtoUse.CommSem.TryRelease();
                    // Posted asynchronously; several may queue before the UI runs one, but
                    // writeCommLostValues checks commsLost itself, so it acts only once.
                    Display.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ReadWatchValues(writeCommLostValues));
                }
            }
            else if (e is Modbus.SlaveException)
            {
                // Slave code 3, labelled "Illegal data value" in HandleModbusException, is
                // tolerated and polling goes on. Any other slave code stops serial polling and
                // drops the port; in TCP mode it only disconnects and leaves continueReading
                // unchanged.
                if (3 != ((Modbus.SlaveException)e).SlaveExceptionCode)
                {
                    if (IsSerial)
                    {
                        Thread.Sleep(250);
                        if (NMtoUse.examinerPort != null)
                        {
                            NMtoUse.examinerPort.Close();
                            NMtoUse.examinerPort = null;
                        }
                        if (NMtoUse.SerialMaster != null)
                        {
                            NMtoUse.SerialMaster.Dispose();
                            NMtoUse.SerialMaster = null;
                        }
                        continueReading = false;
                        NMtoUse.EXActive = false;
                        NMtoUse.CommSem.TryRelease();
                    }
                    else
                    {
                        ModbusMaster.disconnect();
                    }
                }
            }
            else
            {
                // Any exception type not matched above is handled like a fatal slave error.
                if (IsSerial)
                {
                    Thread.Sleep(250);
                    if (NMtoUse.examinerPort != null)
                    {
                        NMtoUse.examinerPort.Close();
                        NMtoUse.examinerPort = null;
                    }
                    if (NMtoUse.SerialMaster != null)
                    {
                        NMtoUse.SerialMaster.Dispose();
                        NMtoUse.SerialMaster = null;
                    }
                    continueReading = false;
                    NMtoUse.EXActive = false;
                    NMtoUse.CommSem.TryRelease();
                }
                else
                {
                    ModbusMaster.disconnect();
                }
            }
            return timeoutCounter;
        }


        //Grabs modbus input output tags and populates connection textblocks with their values
        public void updateWatchValues()
        {

            // Retry budget for transient errors, shared by register reads, coil reads and idle
            // passes.
            UInt32 timeoutCounter = 10;
            // Thread identity is checked instead of a flag so endExaminer can end this loop just
            // by clearing theThread.
            while (theThread == Thread.CurrentThread)
            {
                if (continueReading)
                {
                    //Get reg values
                    foreach (UInt16 regAd in RegAddressToBlockItem.Keys)
                    {
                        // A failed read leaves value empty, which is then written to slot 11 and
                        // makes the connection show "Loading" until a later read succeeds.
                        String value = "";
                        byte[] buffer = null;
                        if (IsSerial)
                        {
                            // Breaking leaves only the register loop; the coil loop checks the
                            // flag again on its own.
                            if (continueReading == false) break;
                            try
                            {
                                // The semaphore is held around a single one-register read, so
                                // other bus users can get in between items.
                                NMtoUse.CommSem.Wait();
                                // Reads one holding register from slave address 17, starting at
                                // regAd.
                                ushort[] temp = NMtoUse.SerialMaster.ReadHoldingRegisters(17, regAd, 1);
                                NMtoUse.CommSem.TryRelease();
                                value = temp[0].ToString();
                            }
                            catch (Exception e)
                            {
                                NMtoUse.CommSem.TryRelease();
                                timeoutCounter = exceptionCatcher(e, timeoutCounter);
                            }
                        }
                        else
                        {
                            if (continueReading == false) break;
                            try
                            {
                                // The TCP master fills a byte buffer; Modbus sends the high byte
                                // first and BitConverter reads low byte first, so for two bytes
                                // 0x01 0x2C the reversed pair gives 300.
                                ModbusMaster.ReadHoldingRegister(0, 17, regAd, 1, ref buffer);
                                Array.Reverse(buffer);
                                int temp = BitConverter.ToUInt16(buffer, 0);
                                value = temp.ToString();
                            }
                            catch (Exception e)
                            {
                                NMtoUse.CommSem.TryRelease();
                                timeoutCounter = exceptionCatcher(e, timeoutCounter);
                            }
                        }

                        try
                        {
                            // Slot 11 is the value writeWatchValues reads on the UI thread; only a
                            // changed string is written.
                            if (value != RegAddressToBlockItem[regAd][11])
                            {
                                RegAddressToBlockItem[regAd][11] = value;
                            }
                            // Any successful read clears commsLost, so a later outage can be
                            // marked again.
                            if (value != "")
                                commsLost = false;
                        }
                        catch (Exception e)
                        {
                            // The foreach enumerates the dictionary it started with, but the
                            // indexer reads the static field again; if createModbusQueryList
                            // replaced it meanwhile, the key may be missing and
                            // KeyNotFoundException is counted like a timeout.
                            NMtoUse.CommSem.TryRelease();
                            timeoutCounter = exceptionCatcher(e, timeoutCounter);
                        }
                    }

                    //Get Coil Values
                    foreach (UInt16 coilAd in CoilAddressToBlockItem.Keys)
                    {
                        String value = "";
                        byte[] buffer = null;
                        if (IsSerial)
                        {
                            if (continueReading == false) break;
                            try
                            {
                                NMtoUse.CommSem.Wait();
                                bool[] temp = NMtoUse.SerialMaster.ReadCoils(17, coilAd, 1);
                                NMtoUse.CommSem.TryRelease();
                                // The coil's bool is stored as "0" or "1", the same text
                                // writeWatchValues shows for bits.
                                if (temp[0] == false)
                                    value = 0.ToString();
                                if (temp[0] == true)
                                    value = 1.ToString();
                            }
                            catch (Exception e)
                            {
                                NMtoUse.CommSem.TryRelease();
                                timeoutCounter = exceptionCatcher(e, timeoutCounter);
                            }
                        }
                        else
                        {
                            if (continueReading == false) break;
                            try
                            {
                                ModbusMaster.ReadCoils(0, 17, coilAd, 1, ref buffer);
                                value = buffer[0].ToString();
                            }
                            catch (Exception e)
                            {
                                NMtoUse.CommSem.TryRelease();
                                timeoutCounter = exceptionCatcher(e, timeoutCounter);
                            }
                        }

                        try
                        {
                            if (value != CoilAddressToBlockItem[coilAd][11])
                            {
                                CoilAddressToBlockItem[coilAd][11] = value;
                            }
                            if (value != "")
                                commsLost = false;
                        }
                        catch (Exception e)
                        {
                            NMtoUse.CommSem.TryRelease();
                            timeoutCounter = exceptionCatcher(e, timeoutCounter);
                        }
                    }

                    //If we read back values output them to our connection textblocks
                    if (isCanvas)
                    {
                        // Skips posting to the UI when no connection is mapped.
                        if (ConnectionToArrayLocation.Count > 0)
                        {
                            // BeginInvoke does not wait, so the next read pass can start before
                            // the UI has shown this one.
                            Display.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ReadWatchValues(writeWatchValues));
                        }
                    }


                }
                else
                {
                    // While paused, each pass charges the stored timeout, which sleeps 50 ms while
                    // the counter lasts.
                    timeoutCounter = exceptionCatcher(timeException, timeoutCounter);
                }
            }
        }


        //the read back bits are high or low - These are handled on the PLC now
        private String convert(BlockItem item, String newVal)
        {
            //Put decimal in place
            //The returned value should theoretically already have the necessary shifting
            if(item.InternalType != "BIT" && item.InternalType != "Bit")
            {
                // Non-bit values get a decimal point placed DefaultTagDecPt digits from the right
                // when InternalDecPt is non-zero. The minus sign is removed first and put back
                // afterwards. Example: "12345" with 2 gives "123.45"; "12" gives "0.12"; "-5"
                // gives "5", padded to "05", then "-0.05".
                String postFix = "";
                if (newVal.Contains('-'))
                {
                    postFix = "-";
                    // Only the first '-' is removed; the stored postFix puts it back in front of
                    // the result.
                    newVal = newVal.Remove(newVal.IndexOf('-'), 1);
                }
                if (item.InternalDecPt != 0)
                {
                    if (newVal.Length > item.DefaultTagDecPt)
                    {
                        String firstHalf = newVal.Substring(0, newVal.Length - item.DefaultTagDecPt);
                        String secondHalf = newVal.Substring(newVal.Length - item.DefaultTagDecPt, item.DefaultTagDecPt);
                        newVal = firstHalf + "." + secondHalf;
                    }
                    else
                    {
                        String temp = newVal;
                        //there are too few
                        if (temp.Length < item.DefaultTagDecPt)
                        {
                            // Pads with leading zeros up to DefaultTagDecPt digits so the whole
                            // value sits after the point.
                            for (int i = temp.Length; i < item.DefaultTagDecPt; i++)
                            {
                                newVal = "0" + newVal;
                            }
                        }
                        newVal = "0." + newVal;
                    }
                    newVal = postFix + newVal;
                    return newVal;
                }
                else
                {
                    // A value with no '.' is left as read.
                    if (newVal.IndexOf('.') >= 0 && (newVal.Length - newVal.IndexOf('.') - 1) < item.DefaultTagDecPt)
                    {
                        // Only text that already holds a '.' is changed; values from
                        // writeWatchValues come from UInt16 or short ToString, so they have none
                        // and are returned as read.
                        newVal = newVal.Remove(newVal.IndexOf('.'), 1);
                        newVal = newVal.Insert(newVal.Length - item.DefaultTagDecPt, ".");
                    }
                    newVal = postFix + newVal;
                    return newVal;
                }
                
            }
            else
            {
                // Bit values pass through unchanged.
                return newVal;
            }

        }

        private void writeWatchValues()
        {
            // Runs on the UI thread through the Dispatcher. For each mapped connection the input
            // item is handled first, then the output item, so when both apply the output text is
            // what remains shown. Register items of types other than UINT16 and SINT16 leave the
            // text unchanged. An empty slot 11 shows "Loading".
            foreach (Connection conInp in ConnectionToArrayLocation.Keys)
            {
                // Stops part-way when polling is paused, leaving the rest of the connections as
                // they were.
                if (continueReading == false) break;
                if (conInp.connVMod.InputBi != null)
                {
                    // Both ends read the one record the connection was mapped to, even when the
                    // input item has its own address.
                    if (ConnectionToArrayLocation[conInp][0] == 0)//0 is for register location, 1 is for coil location this is an input reg
                    {
                        if ("UINT16" == conInp.connVMod.InputBi.DefaultTagType)
                        {
                            if ("" == RegAddressToBlockItem[ConnectionToArrayLocation[conInp][1]][11])
                            {
                                conInp.connVMod.LiveValueTxT = "Loading";
                            }
                            else
                            {
                                try
                                {

                                    // Parsing through UInt16 rejects anything outside 0 to 65535;
                                    // that case and a non-numeric value both show
                                    // "Conversion_Error".
                                    String InOutVal = Convert.ToUInt16(RegAddressToBlockItem[ConnectionToArrayLocation[conInp][1]][11]).ToString();
                                    //manipulate value for decimals and other crap
                                    conInp.connVMod.InputBi.readValue = this.convert(conInp.connVMod.InputBi, InOutVal);
                                    conInp.connVMod.LiveValueTxT = " " + conInp.connVMod.InputBi.readValue;
                                }
                                catch
                                {
                                    conInp.connVMod.LiveValueTxT = "Conversion_Error";
                                }

                            }

                        }
                        if ("SINT16" == conInp.connVMod.InputBi.DefaultTagType)
                        {
                            if ("" == RegAddressToBlockItem[ConnectionToArrayLocation[conInp][1]][11])
                            {
                                conInp.connVMod.LiveValueTxT = "Loading";
                            }
                            else
                            {
                                try
                                {
                                    // The cast keeps the 16 bits and reads them as signed: 65535
                                    // becomes -1 and 40000 becomes -25536.
                                    short signedValue = (short)(Convert.ToUInt16(RegAddressToBlockItem[ConnectionToArrayLocation[conInp][1]][11]));
                                    String InOutVal = signedValue.ToString();
                                    //manipulate value for decimals and other crap
                                    conInp.connVMod.InputBi.readValue = this.convert(conInp.connVMod.InputBi, InOutVal);
                                    conInp.connVMod.LiveValueTxT = " " + conInp.connVMod.InputBi.readValue + " ";
                                }
                                catch
                                {
                                    conInp.connVMod.LiveValueTxT = "Conversion_Error";
                                }

                            }

                        }
                    }
                    else//This is a coil and we only need products just on or off
                    {
                        if ("BIT" == conInp.connVMod.InputBi.DefaultTagType||"Bit" == conInp.connVMod.InputBi.DefaultTagType)
                        {
                            if ("" == CoilAddressToBlockItem[ConnectionToArrayLocation[conInp][1]][11])
                            {
                                conInp.connVMod.LiveValueTxT = "Loading";
                            }
                            else
                            {
                                // Coil text ("0" or "1") is shown as is, without convert.
                                conInp.connVMod.InputBi.readValue = CoilAddressToBlockItem[ConnectionToArrayLocation[conInp][1]][11];
                                conInp.connVMod.LiveValueTxT = " " + conInp.connVMod.InputBi.readValue + " ";
                            }
                        }
                    }
                }
                if (conInp.connVMod.OutputBi != null)
                {
                    // Same register/coil choice as for the input item, but using the output item's
                    // type.
                    if (ConnectionToArrayLocation[conInp][0] == 0)//0 is for register location, 1 is for coil location this is an output reg
                    {
                        if ("UINT16" == conInp.connVMod.OutputBi.DefaultTagType)
                        {
                            if ("" == RegAddressToBlockItem[ConnectionToArrayLocation[conInp][1]][11])
                            {
                                conInp.connVMod.LiveValueTxT = "Loading";
                            }
                            else
                            {
                                try
                                {
                                    String InOutVal = Convert.ToUInt16(RegAddressToBlockItem[ConnectionToArrayLocation[conInp][1]][11]).ToString();
                                    //manipulate value for decimals and other crap
                                    conInp.connVMod.OutputBi.readValue = this.convert(conInp.connVMod.OutputBi, InOutVal);
                                    conInp.connVMod.LiveValueTxT = " " + conInp.connVMod.OutputBi.readValue + " ";
                                }
                                catch
                                {
                                    conInp.connVMod.LiveValueTxT = "Conversion_Error";
                                }

                            }

                        }
                        if ("SINT16" == conInp.connVMod.OutputBi.DefaultTagType)
                        {
                            if ("" == RegAddressToBlockItem[ConnectionToArrayLocation[conInp][1]][11])
                            {
                                conInp.connVMod.LiveValueTxT = "Loading";
                            }
                            else
                            {
                                try
                                {
                                    // Same signed reinterpretation as for input items before
                                    // decimal placement.
                                    short signedValue = (short)(Convert.ToUInt16(RegAddressToBlockItem[ConnectionToArrayLocation[conInp][1]][11]));
                                    String InOutVal = signedValue.ToString();
                                    //manipulate value for decimals and other crap
                                    conInp.connVMod.OutputBi.readValue = this.convert(conInp.connVMod.OutputBi, InOutVal);
                                    conInp.connVMod.LiveValueTxT = " " + conInp.connVMod.OutputBi.readValue + " ";

                                }
                                catch
                                {
                                    conInp.connVMod.LiveValueTxT = "Conversion_Error";
                                }
                            }

                        }
                    }
                    else//Do the same crap
                    {
                        if ("BIT" == conInp.connVMod.OutputBi.DefaultTagType || "Bit" == conInp.connVMod.OutputBi.DefaultTagType)
                        {
                            if ("" == CoilAddressToBlockItem[ConnectionToArrayLocation[conInp][1]][11])
                            {
                                conInp.connVMod.LiveValueTxT = "Loading";
                            }
                            else
                            {
                                // The output item's readValue gets the raw coil text.
                                conInp.connVMod.OutputBi.readValue = CoilAddressToBlockItem[ConnectionToArrayLocation[conInp][1]][11];
                                conInp.connVMod.LiveValueTxT = " " + conInp.connVMod.OutputBi.readValue + " ";
                            }
                        }
                    }
                }
            }
        }

        private void writeCommLostValues()
        {
            // One-shot until a successful read clears commsLost.
            if (!commsLost)
            {
                commsLost = true;
                foreach (Connection con in ConnectionToArrayLocation.Keys)
                {
                    // Appends a single '?' to each shown value, for example "12.5" becomes
                    // "12.5?"; texts that are null or already hold '?' are left alone.
                    if (con.connVMod.LiveValueTxT != null && !con.connVMod.LiveValueTxT.Contains('?'))
                        con.connVMod.LiveValueTxT = con.connVMod.LiveValueTxT + "?";
                }
            }
        }
    }
}
