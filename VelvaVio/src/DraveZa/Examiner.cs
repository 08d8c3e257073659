/*
 * Builds a Modbus address table for the block items wired together on the currently viewed canvas,
 * registers every entry with the device as a temporary tag, then polls those addresses on a
 * background thread and shows formatted readings on the connection labels. startExaminer calls
 * ModbusListsChanged, which runs createModbusQueryList to fill the register table, the coil table
 * and ConnectionToArrayLocation, and then sendModbusQueryList to encode each entry as a 44-byte
 * record. updateWatchValues stores each raw reading in slot 11 of its table entry and queues
 * writeWatchValues on the canvas dispatcher, which formats the reading through convert. The
 * NodeManager's CommSem semaphore, its serial port and master, and its EXActive and WWActive flags
 * are shared with other code. exceptionCatcher decides whether a failed read is retried, marked as
 * a lost link, or ends polling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Modbus.Device;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using ModbusTCP;
using SerialAlt;
using DraveZa.View.DesignerCanvas;
using DraveZa_Library;



namespace DraveZa
{
    /// <summary>
    /// Holds one examine session for one NodeManager; createModbusQueryList must fill the tables
    /// before sendModbusQueryList sends them, and the poll thread reads whatever tables the fields
    /// hold at the time of each pass.
    /// </summary>
    public class Examiner
    {
        /// <summary>
        /// Copied from the NodeManager in the constructor; every send, read and teardown path
        /// branches on it to choose the serial RTU master or the TCP master.
        /// </summary>
        private bool IsSerial=true;

        //NodeManager where the information lies:
        private NodeManager NMtoUse;
        //List to hold the already included guids, moved to being an instance variable.
        private List<string> existingItems = new List<string>();

        //TEMP modbus testing objects
        private Dictionary<DesignerItem, List<string>> InOuttoAddressTable = new Dictionary<DesignerItem, List<string>>();
       

        /// <summary>
        /// Maps each canvas connection to a two-element array {kind, address}: kind 0 points into
        /// RegAddressToBlockItem and kind 1 into CoilAddressToBlockItem, and address is the key in
        /// that table; writeWatchValues only updates labels of connections in this map.
        /// </summary>
        private Dictionary<Connection, UInt16[]> ConnectionToArrayLocation = new Dictionary<Connection, UInt16[]>();
        private Dictionary<int, string[]> vals = new Dictionary<int, string[]>();

        //delegate function to write back values
        public delegate void ReadWatchValues();
        int Node;
        //Dictionary
        static Dictionary<UInt16, string[]> RegAddressToBlockItem = new Dictionary<UInt16, string[]>();
        /// <summary>
        /// Both tables are keyed by Modbus address (starting at 6000) and hold a 12-slot string
        /// array: 0 internal decimal places, 1 default tag decimal places, 2 the swap flag "0", 3
        /// block GUID, 4 read divisor, 5 write multiplier, 6 array position, 7 address, 8 item id,
        /// 9 tag type name, 10 internal type name, 11 latest raw reading ("" until a read
        /// succeeds). Being static, they are shared by every Examiner instance.
        /// </summary>
        static Dictionary<UInt16, string[]> CoilAddressToBlockItem = new Dictionary<UInt16, string[]>();
        static List<object> sharedList = new List<object>();

        //flag for contiueReading:
        public bool continueReading = true;

        //Thread to update values
        private Thread theThread;

        /// <summary>
        /// Refreshed by getCurrentCanvas; its Dispatcher is used to run label updates from the poll
        /// thread on the UI thread.
        /// </summary>
        private DraveZa.View.DesignerCanvas.DesignerCanvas Display;

        /// <summary>
        /// Passed to exceptionCatcher while reading is paused, so each paused pass goes through the
        /// timeout path: it counts down the retry counter and sleeps 50 ms while the counter is
        /// above zero.
        /// </summary>
        TimeoutException timeException = new TimeoutException();
        bool firstOpen = true;
        /// <summary>
        /// Not changed anywhere in this class; it gates every dispatch to Display.
        /// </summary>
        bool isCanvas = true;
        /// <summary>
        /// Set by writeCommLostValues and cleared by any read that yields a non-empty value, so the
        /// "?" marker is added once per loss and added again only after a later success.
        /// </summary>
        bool commsLost = false;

// We are going to interface with the ModbusMaster dll that will do the lifting for us wrapping our startExaminer
        ModbusTCP.Master ModbusMaster;

        /// <summary>
        /// Requires a non-null NodeManager; in TCP mode the examiner adopts the manager's TCP
        /// master, and if the manager has none the field stays null and the first send fails inside
        /// sendModbusQueryList's try.
        /// </summary>
        public Examiner(NodeManager nm)
        {
            NMtoUse = nm;
            IsSerial = NMtoUse.IsSerial;
            if (IsSerial)
            {
                if (NMtoUse.examinerPort != null)
                {
                    NMtoUse.examinerPort = NMtoUse.examinerPort;
                }
                if (NMtoUse.SerialMaster != null)
                {
                    NMtoUse.SerialMaster = NMtoUse.SerialMaster;
                }
            }
            else if (NMtoUse.ModbusMaster != null)
            {
                ModbusMaster = NMtoUse.ModbusMaster;
            }
        }

        // To get the current canvas that we are viewing
        private void getCurrentCanvas()
        {

            // Taken on each call so the query list and the label clearing follow whichever page is
            // shown at that moment.
            Display = NMtoUse.CurrentlyViewedPage;
        }

        /// <summary>
        /// Stops polling, rebuilds the tables from the current canvas and resends them; returns
        /// true and marks the examiner active when the device accepted the list, otherwise ends the
        /// session and returns false.
        /// </summary>
        public bool ModbusListsChanged()
        {
            try
            {
                // Clearing the flag first makes the poll thread skip reads (it checks the flag
                // before each item) while the tables are being replaced.
                continueReading = false;
                NMtoUse.EXActive = false;
                // Gives a poll pass that is already inside a read a short window to finish before
                // the tables are swapped.
                Thread.Sleep(50);
                createModbusQueryList();
                // The result of the send becomes the poll flag directly, so a rejected list leaves
                // polling stopped.
                continueReading = sendModbusQueryList();
                if (continueReading)
                {
                    NMtoUse.EXActive = true;
                    // Only the first successful call creates the thread; later calls reuse the
                    // running loop, which picks up the new table objects because it reads the
                    // fields on every pass.
                    if (theThread == null)
                    {
                        theThread = new Thread(updateWatchValues);
                        theThread.Start();
                    }
                    return true;
                }
                else
                {
                    NMtoUse.EXActive = false;
                    // Aborts the poll thread, clears the labels and releases the port and
                    // semaphore.
                    endExaminer();
                    
                    return false;
                }
               
                
            }
            catch (Exception ex)
            {

                // Any exception, for example a failed cast while building the tables, is shown to
                // the user; continueReading is already false from the first step, so polling stays
                // stopped.
                MessageBox.Show(Application.Current.MainWindow, ex.Message, "",
                    MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                return false;

            }
        }

        /// <summary>
        /// For every Block on the current canvas, scans every Connection on the canvas and records
        /// the connection ends owned by that block: the source end (following branch chains through
        /// adjoiner dots upstream) and the sink end. Each new GUID-plus-item key gets the next
        /// address in its own space (coils for BIT, registers otherwise) and the connection is
        /// mapped to that location.
        /// </summary>
        public void createModbusQueryList()
        {
            //clear the existingItem list before we move through here:
            existingItems = new List<string>();
            //clear  the loc table as well


            //get the current canvas
            getCurrentCanvas();

            // Registers and coils count separately from the same start, so the first register and
            // the first coil both get address 6000; they never collide because they live in
            // different tables. The array positions count from 0 alongside: the third coil gets
            // address 6002 and position 2.
            UInt16 regCounter = 6000;
            UInt16 discCounter = 6000;
            UInt16 regArrayPosition = 0;
            UInt16 coilArrayPosition = 0;

            // New dictionary objects are assigned instead of clearing the old ones, so a poll pass
            // that is enumerating the old objects keeps its own reference and is not disturbed by
            // this rebuild.
            RegAddressToBlockItem = new Dictionary<UInt16, string[]>();
            CoilAddressToBlockItem = new Dictionary<UInt16, string[]>();
            ConnectionToArrayLocation = new Dictionary<Connection, UInt16[]>();
            //Iterate through all the Block to find out the ends of the connections..
            foreach (DraveZa.View.DesignerCanvas.DesignerItem item in Display.canVMod.CurrViewDItemsLt)
            {
                // Only items of type "Block" own addresses; other designer items are skipped.
                if (item.itemType == "Block")
                {
                    // The content of a Block item must be a BlockVM; any other content throws here
                    // and the exception reaches the catch in ModbusListsChanged.
                    DraveZa.ViewModel.BlockVM block = (DraveZa.ViewModel.BlockVM)item.Content;

                    //Iterate the connection list for this block.

                    foreach (Connection con in Display.Children.OfType<Connection>())
                    {
                        //first look at the source type:
                        if (con.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || con.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                        {

                            // When the source end has no parent item or sits on an adjoiner dot,
                            // the real source is found by walking branchConnection upstream.
                            DraveZa.View.DesignerCanvas.Connection conBranch = con.connVMod.SourceCt.conVMod.branchConnection;
                            if(conBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || conBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                            {
                               // Keeps stepping to the next upstream branch until it reaches a
                               // connection whose source end belongs to a real item; the chain has
                               // to end at such a connector.
                               do
                                {
                                    conBranch = conBranch.connVMod.SourceCt.conVMod.branchConnection;
                                }
                                while (conBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || conBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot") ;
                                        
                            }

                            // The address found through a branch chain is attached to the upstream
                            // connection conBranch, not to con, so the live value appears on the
                            // connection leaving the block.
                            if (conBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                            {
                                Guid FBUID = ((ViewModel.BlockVM)conBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content).UniqueID;
                                int ItemID = conBranch.connVMod.OutputBi.itemID;

                                // Each connection end is recorded only while the outer loop is on
                                // its owning block, so address order follows CurrViewDItemsLt
                                // first and then the canvas child order.
                                if (block.UniqueID == FBUID)
                        {
                                    // BIT items go to the coil table with kind 1; every other tag
                                    // type goes to the register table with kind 0.
                                    if (conBranch.connVMod.OutputBi.DefaultTagType == "BIT")
                                        {
                                            //generate key
                                            string key = FBUID.ToString() + ItemID.ToString();
                                            // A GUID string always has 36 characters, so the GUID
                                            // followed by the item id cannot be confused with
                                            // another pair; for example item 12 and item 1
                                            // followed by "2" on a different block produce
                                            // different keys.
                                            if (!existingItems.Contains(key))
                                            {
                                                existingItems.Add(key);
                                                // On this branch-chain path slots 9 and 10 both
                                                // receive InternalType; the direct paths below put
                                                // DefaultTagType in slot 9.
                                                CoilAddressToBlockItem.Add(discCounter, new string[] { conBranch.connVMod.OutputBi.InternalDecPt.ToString(), conBranch.connVMod.OutputBi.DefaultTagDecPt.ToString(), "0", FBUID.ToString(), conBranch.connVMod.OutputBi.TagReadDivisor.ToString(), conBranch.connVMod.OutputBi.TagWriteMultiplier.ToString(), coilArrayPosition.ToString(), discCounter.ToString(), ItemID.ToString(), conBranch.connVMod.OutputBi.InternalType, conBranch.connVMod.OutputBi.InternalType, "" });

                                                // A connection keeps its first location: if its
                                                // source output was given register 6000 and its sink
                                                // input is recorded later as 6001, the map still
                                                // holds {0, 6000}.
                                                if (!ConnectionToArrayLocation.ContainsKey(conBranch))
                                                {
                                                    ConnectionToArrayLocation.Add(conBranch, new UInt16[] { 1, discCounter });
                                                }
                                                //optimal way. Setting it to the
                                                discCounter++;
                                                // Counters advance only when a new key was added, so
                                                // a duplicate item uses no address.
                                                coilArrayPosition++;
                                            }
                                        }
                                        else
                                        {
                                            //generate key
                                            string key = FBUID.ToString() + ItemID.ToString();
                                            if (!existingItems.Contains(key))
                                            {
                                                existingItems.Add(key);
                                                RegAddressToBlockItem.Add(regCounter, new string[] { conBranch.connVMod.OutputBi.InternalDecPt.ToString(), conBranch.connVMod.OutputBi.DefaultTagDecPt.ToString(), "0", FBUID.ToString(), conBranch.connVMod.OutputBi.TagReadDivisor.ToString(), conBranch.connVMod.OutputBi.TagWriteMultiplier.ToString(), regArrayPosition.ToString(), regCounter.ToString(), ItemID.ToString(), conBranch.connVMod.OutputBi.InternalType, conBranch.connVMod.OutputBi.InternalType, "" });

                                                if (!ConnectionToArrayLocation.ContainsKey(conBranch))
                                                {
                                                    ConnectionToArrayLocation.Add(conBranch, new UInt16[] { 0, regCounter });
                                                }
                                                //optimal way. Setting it to the
                                                regCounter++;
                                                regArrayPosition++;
                                            }
                                        }//end dtt = bit

                                }//end if block

                            }


                        }
                        else if (con.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                        {
                            // Direct case: the source end belongs to a Block with no dot in
                            // between, so the address is attached to con itself.
                            Guid FBUID = ((ViewModel.BlockVM)con.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content).UniqueID;
                            int ItemID = con.connVMod.OutputBi.itemID;

                            if (block.UniqueID == FBUID)
                                        {
                                
                                //if we are here, then this is a block item, not connection
                                if (con.connVMod.OutputBi.DefaultTagType == "BIT")
                                        {
                                            //generate key
                                            string key = FBUID.ToString() + ItemID.ToString();
                                            if (!existingItems.Contains(key))
                                            {
                                                existingItems.Add(key);
                                                // Here slot 9 carries the output item's
                                                // DefaultTagType, which sendModbusQueryList turns
                                                // into the tag type code.
                                                CoilAddressToBlockItem.Add(discCounter, new string[] { con.connVMod.OutputBi.InternalDecPt.ToString(), con.connVMod.OutputBi.DefaultTagDecPt.ToString(), "0", FBUID.ToString(), con.connVMod.OutputBi.TagReadDivisor.ToString(), con.connVMod.OutputBi.TagWriteMultiplier.ToString(), coilArrayPosition.ToString(), discCounter.ToString(), ItemID.ToString(), con.connVMod.OutputBi.DefaultTagType, con.connVMod.OutputBi.InternalType, "" });

                                                if (!ConnectionToArrayLocation.ContainsKey(con))
                                                {
                                                    ConnectionToArrayLocation.Add(con, new UInt16[] { 1, discCounter });
                                                }
                                                //optimal way. Setting it to the
                                                discCounter++;
                                                coilArrayPosition++;
                                            }
                                        }
                                        else
                                        {
                                            //generate key
                                            string key = FBUID.ToString() + ItemID.ToString();
                                            if (!existingItems.Contains(key))
                                            {
                                                existingItems.Add(key);
                                                RegAddressToBlockItem.Add(regCounter, new string[] { con.connVMod.OutputBi.InternalDecPt.ToString(), con.connVMod.OutputBi.DefaultTagDecPt.ToString(), "0", FBUID.ToString(), con.connVMod.OutputBi.TagReadDivisor.ToString(), con.connVMod.OutputBi.TagWriteMultiplier.ToString(), regArrayPosition.ToString(), regCounter.ToString(), ItemID.ToString(), con.connVMod.OutputBi.DefaultTagType, con.connVMod.OutputBi.InternalType, "" });

                                                if (!ConnectionToArrayLocation.ContainsKey(con))
                                                {
                                                    ConnectionToArrayLocation.Add(con, new UInt16[] { 0, regCounter });
                                                }
                                                //optimal way. Setting it to the
                                                regCounter++;
                                                regArrayPosition++;
                                            }
                                        }//end dtt = bit
                            }//end if block
                        }//destination
                         
                        // The sink end is checked for every connection whatever its source was, so
                        // one connection can contribute both an output item and an input item; the
                        // key uses the input item's id with the sink block's GUID.
                        if (con.connVMod.SinkCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                        {
                            Guid FBUID = ((ViewModel.BlockVM)con.connVMod.SinkCt.conVMod.ParentDesignerItemDI.Content).UniqueID;
                            int ItemID = con.connVMod.InputBi.itemID;

                            if (block.UniqueID == FBUID)
                        {
                                if (con.connVMod.InputBi.DefaultTagType == "BIT")
                                {
                                    //generate key
                                    string key = FBUID.ToString() + ItemID.ToString();
                                    if (!existingItems.Contains(key))
                                    {
                                        existingItems.Add(key);
                                        // Same layout as the output entries; the location in
                                        // ConnectionToArrayLocation is added only if neither end
                                        // of this connection was mapped earlier.
                                        CoilAddressToBlockItem.Add(discCounter, new string[] { con.connVMod.InputBi.InternalDecPt.ToString(), con.connVMod.InputBi.DefaultTagDecPt.ToString(), "0", FBUID.ToString(), con.connVMod.InputBi.TagReadDivisor.ToString(), con.connVMod.InputBi.TagWriteMultiplier.ToString(), coilArrayPosition.ToString(), discCounter.ToString(), ItemID.ToString(), con.connVMod.InputBi.DefaultTagType, con.connVMod.InputBi.InternalType, "" });

                                        if (!ConnectionToArrayLocation.ContainsKey(con))
                                        {
                                            ConnectionToArrayLocation.Add(con, new UInt16[] { 1, discCounter });
                                        }
                                        //optimal way. Setting it to the
                                        discCounter++;
                                        coilArrayPosition++;
                                    }
                                }
                                else
                                {
                                    //generate key
                                    string key = FBUID.ToString() + ItemID.ToString();
                                    if (!existingItems.Contains(key))
                                    {
                                        existingItems.Add(key);
                                        RegAddressToBlockItem.Add(regCounter, new string[] { con.connVMod.InputBi.InternalDecPt.ToString(), con.connVMod.InputBi.DefaultTagDecPt.ToString(), "0", FBUID.ToString(), con.connVMod.InputBi.TagReadDivisor.ToString(), con.connVMod.InputBi.TagWriteMultiplier.ToString(), regArrayPosition.ToString(), regCounter.ToString(), ItemID.ToString(), con.connVMod.InputBi.DefaultTagType, con.connVMod.InputBi.InternalType, "" });

                                        if (!ConnectionToArrayLocation.ContainsKey(con))
                                        {
                                            ConnectionToArrayLocation.Add(con, new UInt16[] { 0, regCounter });
                                        }
                                        //optimal way. Setting it to the
                                        regCounter++;
                                        regArrayPosition++;
                                    }
                                }//end dtt = bit

                        }//end if block

                    }

                }//end coninitem block

            }


        }

        }//end createModbusQuery


        /// <summary>
        /// Sends every entry of both tables to the device as a temporary tag, then finishes the
        /// list. Returns true only when the link is available (in serial mode, the serial port
        /// exists) and the list was accepted; the
        /// shared semaphore is released on every path.
        /// </summary>
        public bool sendModbusQueryList()
        {
            // Scales with the list size: 1000 per address, so 12 addresses give 12000, which is
            // passed as the first argument to getSerialPort.
            uint nmbrOfAddresses = Convert.ToUInt32(RegAddressToBlockItem.Keys.Count + CoilAddressToBlockItem.Keys.Count);
            uint timeTot = Convert.ToUInt32(1000 * nmbrOfAddresses);
            
            // The whole send runs inside one try; any exception that is not caught further in
            // falls to the catch at the end, which releases the semaphore and tears down the link.
            try
            {
                //try to eg lock
                NMtoUse.CommSem.Wait();
                // In serial mode the port is only rebuilt when WWActive is false; while it is true
                // the existing port, if any, is used as it is.
                if (IsSerial)
                {

                    if (!NMtoUse.WWActive)
                    {
                        //Open Port.

                        // This shouldn't happen because the examiner doesn't start the attempt to open the port, 
                        // but if this happens, might want to check when the port was opened and we might close it here:
                        if (NMtoUse.examinerPort == null)
                        {
                            // With no port yet, one is created and opened here.
                            NMtoUse.examinerPort = NMtoUse.getSerialPort(timeTot, UInt32.MaxValue);

                            NMtoUse.examinerPort.Open();
                        }
                        else
                        {
                            //if write block checked the port, then it was not locked, and because we have grabbed the semaphone and they cannot,
                            // the exited (out of the critical seciton) so we can screw around with the port as we see fit
                            if (!((SerialAlt.SerialComm)NMtoUse.examinerPort).IsOpen)
                            {
                                // A port that exists but is closed is replaced by a fresh one.
                                NMtoUse.examinerPort = NMtoUse.getSerialPort(timeTot, UInt32.MaxValue);

                                NMtoUse.examinerPort.Open();
                            }
                            else
                            {
                                // An open port is closed and recreated so its settings take the
                                // new timeTot.
                                NMtoUse.examinerPort.Close();

                                // Configure port
                                 NMtoUse.examinerPort = NMtoUse.getSerialPort(timeTot, UInt32.MaxValue);

                                // Open Port
                                 NMtoUse.examinerPort.Open();
                            }
                        }
                        //create serial modbus device
                        if (NMtoUse.examinerPort != null)
                        {
                            // A new RTU master is built each time over the port that was just
                            // opened.
                            NMtoUse.SerialMaster = ModbusSerialMaster.CreateRtu(NMtoUse.examinerPort);
                        }
                    }//endif !writing
                }
                else if (!ModbusMaster.connected)
                {
                    // TCP mode only connects when the master reports it is not connected.
                    ModbusMaster.connect("192.168.1.66", 1502);
                }


                    // If w eare in a critcial section outside of the write critical, we are in local mode 
                    // and it is appoprate to rid the port of dubs, and just stop.
                    if (!IsSerial || NMtoUse.examinerPort != null)
                
                          {
                                // Each register entry is packed into a 44-byte record and sent as
                                // a temporary tag keyed by its address.
                                foreach (UInt16 eachitem in RegAddressToBlockItem.Keys)
                                {
                                    // Record layout: 0 tag class, 1 internal decimal places, 2
                                    // default decimal places, 3 swap flag, 4-19 GUID bytes, 20-21
                                    // set to 0xff, 22-23 read divisor, 24-25 write multiplier,
                                    // 26-27 zero, 28-31 slot 7, 32-35 slot 8, 36 tag type code, 40
                                    // internal type code, and the remaining bytes zero.
                                    byte[] tagString = new byte[44];//44==FIELD_TAG_INFO_SIZE+EXT_TAG_INFO_SIZE;
                                    // Convert.ToByte throws for values above 255 or non-numeric
                                    // text, which ends the send through the outer catch.
                                    byte intDecPt = Convert.ToByte(RegAddressToBlockItem[eachitem][0]);
                                    byte DefaultTagDecPt = Convert.ToByte(RegAddressToBlockItem[eachitem][1]);
                                    byte BPSwapped = Convert.ToByte(RegAddressToBlockItem[eachitem][2]);

                                    // Guid.ToByteArray stores the first three GUID groups
                                    // little-endian, so bytes 4-19 are not the same order as the
                                    // text form.
                                    Guid FBSourceRef = new Guid(RegAddressToBlockItem[eachitem][3]);
                                    byte[] SourceRefBin = FBSourceRef.ToByteArray();

                                    UInt16 TagRdDiv = Convert.ToUInt16(RegAddressToBlockItem[eachitem][4]);
                                    UInt16 TagWtMult = Convert.ToUInt16(RegAddressToBlockItem[eachitem][5]);
                                    // The value in slot 6 is read and then replaced by 0, so bytes
                                    // 26-27 are always zero and the array position is not sent.
                                    UInt16 ispare16 = Convert.ToUInt16(RegAddressToBlockItem[eachitem][6]);
                                    ispare16 = 0;                   //move the spare 16 up for better alignment
                                    // Slot 7 holds the entry's address; 6000 (0x1770) becomes
                                    // bytes 0x70, 0x17, 0x00, 0x00 on a little-endian host, since
                                    // BitConverter uses the host byte order.
                                    UInt32 iArrayPos = Convert.ToUInt32(RegAddressToBlockItem[eachitem][7]);
                                    UInt32 ioIndex = Convert.ToUInt32(RegAddressToBlockItem[eachitem][8]);

                                    // Unknown type names give code 0, the same as BIT.
                                    Byte tagType = getTypeEnum(RegAddressToBlockItem[eachitem][9]);
                                    Byte intTagType = getTypeEnum(RegAddressToBlockItem[eachitem][10]);

                                    tagString[0] = 6;// tt_NTYPE;        //we are only dealing with N tags for examine.
                                    tagString[1] = intDecPt;
                                    tagString[2] = DefaultTagDecPt;
                                    tagString[3] = BPSwapped;

                                    //Write the GUID bin data 
                                    for (int j = 0; j < 16; j++)
                                    {
                                        tagString[4 + j] = SourceRefBin[j];
                                    }
                                    //last guid byte always 0xff
                                    tagString[20]= 0xff;
                                    //ispares 8 bits always 0xff
                                    tagString[21]= 0xff;
                                    //for examine we don't need to recalc anything, only 1 tag is good.
                                    tagString[22] = (Byte)((TagRdDiv & 0x00FF));
                                    // Divisor bytes are written low byte first: a divisor of 100
                                    // gives 0x64 then 0x00.
                                    tagString[23] = (Byte)((TagRdDiv & 0xFF00) >> 8);

                                    tagString[24] = (Byte)((TagWtMult & 0x00FF));
                                    tagString[25] = (Byte)((TagWtMult & 0xFF00) >> 8);

                                    tagString[26] = (Byte)((ispare16 & 0x00FF));
                                    tagString[27] = (Byte)((ispare16 & 0xFF00) >> 8);

                                    byte[] iArrayPosArray = System.BitConverter.GetBytes(iArrayPos);
                                    tagString[28] = iArrayPosArray[0];
                                    tagString[29] = iArrayPosArray[1];
                                    tagString[30] = iArrayPosArray[2];
                                    tagString[31] = iArrayPosArray[3];

                                    byte[] ioIndexArray = System.BitConverter.GetBytes(ioIndex);
                                    tagString[32] = ioIndexArray[0];
                                    tagString[33] = ioIndexArray[1];
                                    tagString[34] = ioIndexArray[2];
                                    tagString[35] = ioIndexArray[3];

                                    tagString[36] = tagType;
                                    tagString[37] = 0x00;
                                    tagString[38] = 0x00;
                                    tagString[39] = 0x00;

                                    tagString[40] = intTagType;
                                    tagString[41] = 0x00;
                                    tagString[42] = 0x00;
                                    tagString[43] = 0x00;


                                    // Both masters send to slave 0x11; the TCP overload also
                                    // receives the address as its first argument.
                                    if(IsSerial)
                                        NMtoUse.SerialMaster.AddNewTempTag(0x11, eachitem, tagString);
                                    else
                                        ModbusMaster.AddNewTempTag(eachitem, 0x11, eachitem, tagString);

                                }



                                // Coil entries use the same layout; only the tag class byte
                                // differs (0 instead of 6).
                                foreach (UInt16 eachitem in CoilAddressToBlockItem.Keys)
                                {
                                    byte[] tagString = new byte[44];//44==FIELD_TAG_INFO_SIZE+EXT_TAG_INFO_SIZE;
                                    byte intDecPt = Convert.ToByte(CoilAddressToBlockItem[eachitem][0]);
                                    byte DefaultTagDecPt = Convert.ToByte(CoilAddressToBlockItem[eachitem][1]);
                                    byte BPSwapped = Convert.ToByte(CoilAddressToBlockItem[eachitem][2]);

                                    Guid FBSourceRef = new Guid(CoilAddressToBlockItem[eachitem][3]);
                                    byte[] SourceRefBin = FBSourceRef.ToByteArray();

                                    UInt16 TagRdDiv = Convert.ToUInt16(CoilAddressToBlockItem[eachitem][4]);
                                    UInt16 TagWtMult = Convert.ToUInt16(CoilAddressToBlockItem[eachitem][5]);
                                    UInt16 ispare16 = Convert.ToUInt16(CoilAddressToBlockItem[eachitem][6]);
                                    ispare16=0;                 //move spare16 up for better alignment
                                    UInt32 iArrayPos = Convert.ToUInt32(CoilAddressToBlockItem[eachitem][7]);
                                    UInt32 ioIndex = Convert.ToUInt32(CoilAddressToBlockItem[eachitem][8]);

                                    Byte tagType = getTypeEnum(CoilAddressToBlockItem[eachitem][9]);
                                    Byte intTagType = getTypeEnum(CoilAddressToBlockItem[eachitem][10]);

                                    tagString[0] =0;// tt_BTYPE
                                    tagString[1] = intDecPt;
                                    tagString[2] = DefaultTagDecPt;
                                    tagString[3] = BPSwapped;
                                                             //Write the GUID bin data 
                                    for (int j = 0; j < 16; j++)
                                    {
                                        tagString[4 + j] = SourceRefBin[j];
                                    }
                                    //always 0xff
                                    tagString[20] = 0xff;
                                    //always 0xff
                                    tagString[21] = 0xff;
                                    //tagRdDiv
                                    tagString[22] = (Byte)((TagRdDiv & 0x00FF));
                                    tagString[23] = (Byte)((TagRdDiv & 0xFF00) >> 8);

                                    //TagWtMult  
                                    tagString[24] = (Byte)((TagWtMult & 0x00FF));
                                    tagString[25] = (Byte)((TagWtMult & 0xFF00) >> 8);

                                    tagString[26] = (Byte)((ispare16 & 0x00FF));
                                    tagString[27] = (Byte)((ispare16 & 0xFF00) >> 8);

                                    byte[] iArrayPosArray = System.BitConverter.GetBytes(iArrayPos);
                                    tagString[28] = iArrayPosArray[0];
                                    tagString[29] = iArrayPosArray[1];
                                    tagString[30] = iArrayPosArray[2];
                                    tagString[31] = iArrayPosArray[3];

                                    byte[] ioIndexArray = System.BitConverter.GetBytes(ioIndex);
                                    tagString[32] = ioIndexArray[0];
                                    tagString[33] = ioIndexArray[1];
                                    tagString[34] = ioIndexArray[2];
                                    tagString[35] = ioIndexArray[3];

                                    tagString[36] = tagType;
                                    tagString[37] = 0x00;
                                    tagString[38] = 0x00;
                                    tagString[39] = 0x00;

                                    tagString[40] = intTagType;
                                    tagString[41] = 0x00;
                                    tagString[42] = 0x00;
                                    tagString[43] = 0x00;

                                    
                                    if (IsSerial)
                                        //slave address 0x11
                                        NMtoUse.SerialMaster.AddNewTempTag(0x11, eachitem, tagString);
                                    else
                                        ModbusMaster.AddNewTempTag(eachitem, 0x11, eachitem, tagString);

                                }

                                if (IsSerial)
                                {
                                    // A failure to finish the list in serial mode is reported
                                    // through HandleModbusException and makes the send fail.
                                    try
                                    {
                                        //slaveAddress
                                        NMtoUse.SerialMaster.FinishTempTag(0x11, 0, false);
                                    }
                                    catch (Exception ex)
                                    {
                                        //in the handle function
                                        HandleModbusException(ex);

                                        // The pulse result from HandleModbusException is not used
                                        // here; the call returns false straight away.
                                        return false;
                                    }

                                }
                                else
                                {
                                    // In TCP mode a failure here is not caught locally and goes to
                                    // the outer catch.
                                    ModbusMaster.FinishTempTagList(0, 0x11);
                                }

                                //try to unlock
                                NMtoUse.CommSem.TryRelease();


                                // Success: every entry was added and the list was finished.
                                return true;

                            }//end examinerPort != null
             
                // Reached only in serial mode when no port exists after the port step, for example
                // while WWActive is true and the manager holds no port.
                return false;
            }
            catch
            {
                //two different scenarios for catch released.
                NMtoUse.CommSem.TryRelease();
                // Serial teardown waits 250 ms and then closes the port and disposes the master,
                // unless WWActive shows that another operation owns them.
                if (IsSerial)
                {

                    Thread.Sleep(250);
                    if (!NMtoUse.WWActive)
                    {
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
                    }
                    NMtoUse.CommSem.TryRelease();
                }
                else
                {
                    //disconnect
                    ModbusMaster.disconnect();
                }
                return false;
            }
        }

        /// <summary>
        /// Shows a message for the exception and returns whether the caller should wait for a
        /// pulse: true for most slave codes and for any exception that is not a SlaveException,
        /// false for codes 5 to 9, 11, 12 and any code not listed.
        /// </summary>
        private bool HandleModbusException(Exception ex)
        {
            bool waitForPulse = false;// no to begin with
            // The exact type is compared, so an exception derived from SlaveException takes the
            // generic branch.
            if (ex.GetType() == typeof(Modbus.SlaveException))
            {
                //try to unlock if locked
                NMtoUse.CommSem.TryRelease();

                string error = "Modbus says error: ";
                switch (((Modbus.SlaveException)ex).SlaveExceptionCode)
                {
                    case 0:
                        error += "Connection Lost!"; waitForPulse = true;
                        break;
                    case 1:
                        error += "Illegal function!"; waitForPulse = true;
                        break;
                    case 2:
                        error += "Illegal data adress!"; waitForPulse = true;
                        break;
                    case 3:
                        error += "Illegal data value!"; waitForPulse= true;
                        break;
                    case 4:
                        error += "Slave device failure!"; waitForPulse = true;
                        break;
                    case 5:
                        // Code 5 adds text to the message but keeps waitForPulse false.
                        error += "Acknowledge!"; // lets just let protocol error continue along.
                        break;
                    case 10:
                        error += "Gateway path unavailable!"; waitForPulse = true;
                        break;
                    case 255:
                        error += "Slave timed out!"; waitForPulse = true;
                        break;
                    case 254:
                        error += "Connection is lost!"; waitForPulse = true;
                        break;
                    case 253:
                        error += "Not connected!"; waitForPulse = true;
                        break;
                    case 15:
                        error += "Missing Config Init"; waitForPulse = true;
                        break;
                    case 16:
                        error += "Missing Config Packet"; waitForPulse = true;
                        break;
                    case 18:
                        error += "Missing Config Data"; waitForPulse = true;
                        break;
                    case 13:
                        error += "Invalid Config Write"; waitForPulse = true;
                        break;

                    case 14:
                        error += "Buffer Failure"; waitForPulse = true;
                        break;
                    case 17:
                        error += "CRC Mismatch"; waitForPulse = true;
                        break;
                    case 19:
                        error += "Add Tag Failed"; waitForPulse = true;
                        break;
                    case 20:
                        error += "A5 - Unknown message type"; waitForPulse = true;
                        break;
                    case 21:
                        error += "A5 - Failed to send message to M4"; waitForPulse = true;
                        break;
                    case 22:
                        error += "A5 - Failed to receive message from M4"; waitForPulse = true;
                        break;
                    case 23:
                        error += "A5 - M4 operation failure"; waitForPulse = true;
                        break;
                    case 24:
                        error += "A5 - Taglist full"; waitForPulse = true;
                        break;
                    case 25:
                        error += "A5 - Taglist other"; waitForPulse = true;
                        break;
                    case 26:
                        error += "A5 - failed to open file"; waitForPulse = true;
                        break;
                    case 27:
                        error += "A5 - failed to read file"; waitForPulse = true;
                        break;
                    case 28:
                        error += "A5 - failure other"; waitForPulse = true;
                        break;
                    case 29:
                        error += "A5 - failure unimplemented"; waitForPulse = true;
                        break;

                    // The silent codes below still show a message box, containing only the "Modbus
                    // says error: " prefix.
                    case 6:// This is an acknowledge of a slave ecpetion code
                        break;
                    case 7: // because responses in slave exceptions should be treated as the last thing back from the slave, 
                            // if we waste a lot of time doing something here we should wait for a pulse
                        break;
                    case 8:// Slave is in read mode
                        break;
                    case 9: // Tag list too big.
                        break;
                    case 11: // Your tag list is still processing. 
                        break;
                    case 12: // Nodemanager is not in write mode while examine writes back
                        //if this is ever the case, we should wait for a pulse before returning.
                        break;
                }//end switch



                // Shown modally over the main window, so the calling thread waits until the user
                // closes it.
                MessageBox.Show(Application.Current.MainWindow, error, "Modbus slave exception",
                    MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);

            }
            else 
            {
                // might be a message box saying that we found another error: make the waitForPulse = true;
                waitForPulse = true;
                // Generic exceptions show their message, source and stack trace and always request
                // a pulse.
                MessageBox.Show(Application.Current.MainWindow, "Other Error \n" + ex.Message +"\n" + ex.Source +"\n" + ex.StackTrace, "_error",
                    MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);//catch timeouts as well here
            }
            return waitForPulse;
        }

        /// <summary>
        /// Maps a type name to the code written into bytes 36 and 40 of a tag record: "SINT16"
        /// gives 4 and "FLOAT" gives 7; null or unrecognised names fall to the default and give 0,
        /// the same as "BIT".
        /// </summary>
        private static byte getTypeEnum(string type)
        {
             
            switch (type)
            {
                case "BIT":
                     return 0;
                case "UINT8":
                     return 1;
                case "SINT8": //CTYPE
                     return 2;
                case "UINT16"://C_Type
                     return 3;
                case "SINT16"://C_Type
                     return 4;
                case "UINT32"://C_Type
                     return 5;
                case "SINT32"://C_Type
                     return 6;
                case "FLOAT"://32
                    return 7;

               default:
                     return 0;
            }
        }

        /// <summary>
        /// Starts or restarts examining with a full rebuild and resend, then copies the outcome
        /// into the manager's active flag.
        /// </summary>
        public void startExaminer()
        {
            continueReading = ModbusListsChanged();
            NMtoUse.EXActive = continueReading;

            
        }

        /// <summary>
        /// Stops polling and returns the link: clears the flags, aborts the poll thread, blanks
        /// every connection label on the current page and, unless a write is in progress, closes
        /// the port and disposes the serial master.
        /// </summary>
        public void endExaminer()
        {
            try
            {
                // Clearing both flags before the pause lets the poll thread leave its per-item
                // loops before it is aborted.
                continueReading = false;
                NMtoUse.EXActive = false;
                
                // Couple hundred milliseconds could be uneccessary
                Thread.Sleep(250);
                if (theThread != null)
                {
                    // Aborting raises ThreadAbortException in the poll thread; clearing the field
                    // lets the next ModbusListsChanged start a new thread.
                    theThread.Abort();
                    theThread = null;
                }
            }
            catch (Exception ex)
            {
                // Only failures from stopping the thread are caught here; the cleanup below runs
                // afterwards in any case.
                MessageBox.Show(Application.Current.MainWindow,"Error Occurred ending Examine IO mode. Send the following message to the developer: "+ ex.Message+ex.Source);
            }


            //clear all values on end
            
            getCurrentCanvas();
            foreach (DraveZa.View.DesignerCanvas.Connection con in Display.Children.OfType<Connection>())
            {
                // A null label is how a connection shows no live value; writeCommLostValues skips
                // null labels.
                con.connVMod.LiveValueTxT = null;
            }
            // When WWActive is set, the write side still owns the port and master, so they are
            // left open.
            if (!NMtoUse.WWActive)
            {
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
            }
            //try to unlock
            if (NMtoUse != null)
            {
                // Released whether or not this examiner currently holds the semaphore.
                NMtoUse.CommSem.TryRelease();
            }
        }
        
        //While we are watching, the readValues in our BlockItems should be updated. 
        public void updateWatchValues()
        {
            // Retry budget shared by every read for the life of this thread; exceptionCatcher
            // decrements it, and only after it reaches zero are labels marked as lost.
            uint timeoutCounter = 10;
            // The loop has no exit of its own; it ends when endExaminer aborts the thread.
            while (true)
            {
                // While paused, the loop goes through exceptionCatcher with the stored timeout
                // instead of reading.
                if (continueReading)
                {

                    //write values are accessed from here.
                    foreach (UInt16 eachitem in RegAddressToBlockItem.Keys)
                    {
                        // An empty string marks a failed read; it is still stored in slot 11, so
                        // writeWatchValues shows "Loading" for that entry.
                        string newVal = "";
                        byte[] buffer = null;

                        if (IsSerial)
                        {
                            // The flag is checked before every item so a stop request takes effect
                            // in the middle of a pass.
                            if (!continueReading)
                                break;
                            try
                            {
                                //wait for the lock:
                                NMtoUse.CommSem.Wait();
                                // Serial reads hold the semaphore only for one single-register
                                // request to slave 0x11, so a writer can take the link between
                                // items.
                                UInt16[] somethingCoolsCreated = NMtoUse.SerialMaster.ReadHoldingRegisters(0x11, eachitem, 1);
                                //release the lock
                                NMtoUse.CommSem.TryRelease();

                                // The raw unsigned register value is stored as decimal text;
                                // scaling and sign are applied later in writeWatchValues and
                                // convert.
                                newVal = somethingCoolsCreated[0].ToString();
                            }
                            catch (Exception ex)
                            {
                                NMtoUse.CommSem.TryRelease();
                                timeoutCounter = exceptionCatcher(ex, timeoutCounter);
                            }
                            
                        }
                        else
                        {
                            if (!continueReading)
                                break;
                            try
                            {
                                // The TCP read fills buffer with the register in network
                                // (big-endian) order; reversing it suits BitConverter on a
                                // little-endian host, so bytes 0x01, 0x2C become 0x2C, 0x01 and
                                // read as 300.
                                ModbusMaster.ReadHoldingRegister(0, 17, eachitem, 1, ref buffer);
                                Array.Reverse(buffer);
                                int convert = BitConverter.ToUInt16(buffer, 0);
                                newVal = convert.ToString();
                            }
                            catch (Exception ex)
                            {
                                NMtoUse.CommSem.TryRelease();
                                timeoutCounter = exceptionCatcher(ex, timeoutCounter);
                            }
                        }
                        try
                        {
                            // The indexer reads the field again, so if createModbusQueryList has
                            // replaced the table during this pass, a missing key throws
                            // KeyNotFoundException, which exceptionCatcher handles like a timeout.
                            RegAddressToBlockItem[eachitem][11] = newVal;
                            // Any successful read clears the lost flag so a later loss can mark
                            // the labels again.
                            if (newVal != "")
                                commsLost = false;
                        }
                        catch (Exception ex)
                        {
                            NMtoUse.CommSem.TryRelease();
                            timeoutCounter = exceptionCatcher(ex, timeoutCounter);
                        }

                    }//end eachitem iterator
                    // Coils are polled the same way after all registers in the same pass.
                    foreach (UInt16 eachitem in CoilAddressToBlockItem.Keys)
                    {
                        string newVal = "";
                        byte[] buffer = null;
                        if (IsSerial)
                        {
                            if (!continueReading)
                                break;
                            try
                            {
                                //wait for the lock:
                                NMtoUse.CommSem.Wait();
                                // One coil is read per request from slave 0x11, under the
                                // semaphore as for registers.
                                bool[] somethingCoolsCreated = NMtoUse.SerialMaster.ReadCoils(0x11, eachitem, 1);
                                //release the lock
                                NMtoUse.CommSem.TryRelease();
                                // The boolean is stored as "0" or "1" text, which writeWatchValues
                                // shows without conversion.
                                if (somethingCoolsCreated[0] == false)
                                    newVal = "0";
                                if (somethingCoolsCreated[0] == true)
                                    newVal = "1";
                            }
                            catch (Exception ex)
                            {
                                NMtoUse.CommSem.TryRelease();
                                timeoutCounter = exceptionCatcher(ex, timeoutCounter);
                            }
                            
                            
                        }
                        else
                        {
                            if (!continueReading)
                                break;
                            try
                            {
                                //firsat is 0. Tran id came from a peculiarity and needed to be set back to 0;
                                ModbusMaster.ReadCoils(0, 17, eachitem, 1, ref buffer);
                                // For TCP the first byte of the response is stored as decimal
                                // text.
                                newVal = buffer[0].ToString();
                            }
                            catch (Exception ex)
                            {
                                NMtoUse.CommSem.TryRelease();
                                timeoutCounter = exceptionCatcher(ex, timeoutCounter);
                            }
                        }
                        try
                        {
                            CoilAddressToBlockItem[eachitem][11] = newVal;
                            if (newVal != "")
                                commsLost = false;
                        }
                        catch (Exception ex)
                        {
                            NMtoUse.CommSem.TryRelease();
                            timeoutCounter = exceptionCatcher(ex, timeoutCounter);
                        }

                    }//end eachitem iterator

                    // After each full pass the label update is queued on the UI thread with
                    // BeginInvoke, so polling does not wait for the UI; nothing is queued when no
                    // connection is mapped.
                    if (isCanvas)
                    {
                        if (ConnectionToArrayLocation.Count > 0)
                        {
                            Display.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            new ReadWatchValues(writeWatchValues));
                        }

                    }

                }//end of if while continuereading
                else
                {
                    timeoutCounter = exceptionCatcher(timeException, timeoutCounter);
                }
            }//end while
        }//endupdatewatchvalues

        

        /// <summary>
        /// Turns a decimal integer string into display text using the item's decimal places; BIT
        /// items are returned unchanged. A leading minus sign is removed first and put back at the
        /// end.
        /// </summary>
        private string convert(BlockItem item, string newVal)
        {
            if (item.InternalType != "BIT")
            {
                string negSign = "";
                if (newVal.Contains('-'))
                {
                    negSign = "-";
                    newVal = newVal.Remove(newVal.IndexOf('-'), 1);
                }
                // With internal decimal places, a point is inserted DefaultTagDecPt digits from
                // the right: "1234" with 2 places becomes "12.34".
                if (item.InternalDecPt != 0)
                {
                    if (newVal.Length > item.DefaultTagDecPt)
                    {
                        string first = newVal.Substring(0, (newVal.Length - item.DefaultTagDecPt));
                        string second = newVal.Substring((newVal.Length - item.DefaultTagDecPt),item.DefaultTagDecPt);
                        newVal = first + "." + second;
                    }
                    else
                    {
                        // Values shorter than the decimal places are zero-padded and prefixed with
                        // "0.": "5" with 2 places becomes "05" and then "0.05"; "-7" with 1 place
                        // becomes "-0.7".
                        string tempnew = newVal;
                        if (tempnew.Length < item.DefaultTagDecPt)
                        {
                            for (int i = tempnew.Length; i < item.DefaultTagDecPt;i++)
                            {
                                newVal = "0" +newVal;
                            }
                        }
                        newVal = "0." + newVal;
                    }
                    newVal = negSign + newVal;
                    return newVal;
                }
                else
                {
                    // if the item has no internal decimal pts, it cannot have a fractional value, and we can just move on.
                    if (newVal.Contains('.') && newVal.Length - newVal.IndexOf('.') -1 < item.DefaultTagDecPt)
                    {
                        // Example: "12.3" with 2 places drops the point to give "123" and puts it
                        // back 2 digits from the right, giving "1.23".
                        newVal = newVal.Remove(newVal.IndexOf('.'), 1);
                        newVal = newVal.Insert(newVal.Length - item.DefaultTagDecPt, ".");
                    }
                    newVal = negSign + newVal;
                    return newVal;

                }
            }
            else
                  return newVal;
        }

        /// <summary>
        /// Runs on the UI thread, queued by updateWatchValues; for each mapped connection it reads
        /// slot 11 of the entry the connection's location points to and writes formatted text to
        /// the label and the block item's readValue.
        /// </summary>
        private void writeWatchValues()
        {
            foreach (Connection con in ConnectionToArrayLocation.Keys)
            {
                //for this connection, it is either input or output block item
                //regcheck0 discCheck1 Input 
                if (!continueReading)
                    break;
                if (con.connVMod.InputBi!=null)
                {
                    // Kind 0 means a register entry; only UINT16 and SINT16 input items are shown,
                    // so a register item of any other type leaves the label as it was.
                    if (ConnectionToArrayLocation[con][0] == 0)
                    {
                        if (con.connVMod.InputBi.DefaultTagType == "UINT16")
                        {
                            // An empty reading shows "Loading" until the poll thread stores a
                            // value.
                            if (RegAddressToBlockItem[ConnectionToArrayLocation[con][1]][11] == "")
                            {
                                con.connVMod.LiveValueTxT = "Loading";
                            }
                            else
                            {
                                try
                                {
                                    // Parsing as UInt16 fails on text outside 0 to 65535, which
                                    // shows "Conversion_Error".
                                    string newVal = Convert.ToUInt16(RegAddressToBlockItem[ConnectionToArrayLocation[con][1]][11]).ToString();
                                    // The formatted value is also stored on the block item, not
                                    // only on the label.
                                    con.connVMod.InputBi.readValue = convert(con.connVMod.InputBi, newVal);
                                    con.connVMod.LiveValueTxT = " " + con.connVMod.InputBi.readValue + "";
                                }
                                catch
                                {
                                    con.connVMod.LiveValueTxT = "Conversion_Error";
                                }
                            }
                        }
                        // Signed items reinterpret the raw 16 bits: a stored "65535" becomes
                        // UInt16 65535, then Int16 -1, then "-1" before convert applies the
                        // decimal places.
                        if (con.connVMod.InputBi.DefaultTagType == "SINT16")
                        {
                            if (RegAddressToBlockItem[ConnectionToArrayLocation[con][1]][11] == "")
                            {
                                con.connVMod.LiveValueTxT = "Loading";
                            }
                            else
                            {
                                try
                                {
                                    //value to potentially be read:
                                    Int16 example = (Int16)Convert.ToUInt16(RegAddressToBlockItem[ConnectionToArrayLocation[con][1]][11]);
                                    // we can do this now, since we are using the ui value as our final result, since convert functino creates a string
                                    // and does a decimal point shift
                                    string newVal = example.ToString();
                                    con.connVMod.InputBi.readValue = convert(con.connVMod.InputBi, newVal);

                                    con.connVMod.LiveValueTxT = " " + con.connVMod.InputBi.readValue + " ";
                                }
                                catch
                                {
                                    con.connVMod.LiveValueTxT = "Conversion_Error";
                                }
                            }
                        }

                    }
                    else
                    {
                        // if it is not 0 then assume it is 1 and only deal with that type oh well.
                        if (con.connVMod.InputBi.DefaultTagType == "BIT")
                        {
                            if (CoilAddressToBlockItem[ConnectionToArrayLocation[con][1]][11] == "")
                            {
                                con.connVMod.LiveValueTxT = "Loading";
                            }
                            else
                            {
                                // Coil readings are already "0" or "1", so they are copied without
                                // convert.
                                con.connVMod.InputBi.readValue = CoilAddressToBlockItem[ConnectionToArrayLocation[con][1]][11];
                                con.connVMod.LiveValueTxT = " " + con.connVMod.InputBi.readValue + " ";
                            }

                        }

                    }//end register coil if else block




                }//end if inputbi null
                // End input write, meaning con does not have inputbi: (output should not be null since the connection
                // couldnt exist)
                //regCheck 0 diskCheck 1 output
                if (con.connVMod.OutputBi!=null)
                {
                    // The output side uses the same location as the input side; when a connection
                    // has both items, the output text is written second and is what the label ends
                    // up showing.
                    if (ConnectionToArrayLocation[con][0] == 0)
                    {
                        if (con.connVMod.OutputBi.DefaultTagType == "UINT16")
                        {
                            // Same empty check as the input side, so an unread output register
                            // shows "Loading".
                            if (RegAddressToBlockItem[ConnectionToArrayLocation[con][1]][11] == "")
                            {
                                con.connVMod.LiveValueTxT = "Loading";
                            }
                            else
                            {
                                try
                                {
                                    // Same unsigned path as the input side, applied to the output
                                    // item.
                                    string newVal = Convert.ToUInt16(RegAddressToBlockItem[ConnectionToArrayLocation[con][1]][11]).ToString();
                                    con.connVMod.OutputBi.readValue = convert(con.connVMod.OutputBi, newVal);
                                    con.connVMod.LiveValueTxT = " " + con.connVMod.OutputBi.readValue + " ";
                                }
                                catch
                                {
                                    con.connVMod.LiveValueTxT = "Conversion_Error";
                                }
                            }
                        }
                        // Same signed reinterpretation as the input side: "32768" becomes -32768
                        // before convert.
                        if (con.connVMod.OutputBi.DefaultTagType == "SINT16")
                        {
                            if (RegAddressToBlockItem[ConnectionToArrayLocation[con][1]][11] == "")
                            {
                                con.connVMod.LiveValueTxT = "Loading";
                            }
                            else
                            {
                                try
                                {
                                    Int16 example = (Int16)Convert.ToUInt16(RegAddressToBlockItem[ConnectionToArrayLocation[con][1]][11]);
                                    string newVal = example.ToString();
                                    con.connVMod.OutputBi.readValue = convert(con.connVMod.OutputBi, newVal);
                                    con.connVMod.LiveValueTxT = " " + con.connVMod.OutputBi.readValue + " ";
                                }
                                catch
                                {
                                    con.connVMod.LiveValueTxT = "Conversion_Error";
                                }
                            }


                        }

                    }//end address ==0 
                    else
                    {
                        //assume if = 1
                        if (con.connVMod.OutputBi.DefaultTagType == "BIT")
                        {
                            // Output coil readings are copied as "0" or "1", as on the input side.
                            if (CoilAddressToBlockItem[ConnectionToArrayLocation[con][1]][11] == "")
                            {
                                con.connVMod.LiveValueTxT = "Loading";
                            }
                            else
                            {

                                con.connVMod.OutputBi.readValue = CoilAddressToBlockItem[ConnectionToArrayLocation[con][1]][11];
                                con.connVMod.LiveValueTxT = " " + con.connVMod.OutputBi.readValue + " ";
                            }

                        }

                    }//end register coil if else block

                    
                    
                }//end if outputbi null
                


            }//end foreach


        }//endWriteBackValues()

        /// <summary>
        /// Marks every visible label as stale once per loss by appending "?": " 12.34 " becomes "
        /// 12.34 ?". The flag is set before the loop, so further queued calls return at once until
        /// a successful read clears it.
        /// </summary>
        private void writeCommLostValues()
        {
            if (!commsLost)
            {
                commsLost = true;
                foreach (Connection con in ConnectionToArrayLocation.Keys)
                {
                    // Null labels (cleared sessions) and labels already marked are skipped, so the
                    // marker is never doubled.
                    if (con.connVMod.LiveValueTxT != null && !con.connVMod.LiveValueTxT.Contains('?'))
                    {
                        con.connVMod.LiveValueTxT = con.connVMod.LiveValueTxT +"?";
                    }

                }
            }

        }//end writecommlost values

        /// <summary>
        /// Decides what a failed read means and returns the updated retry budget for the caller to
        /// keep. Timeouts, IO errors, thread aborts and missing keys use up retries and then mark
        /// labels as lost; slave exception code 3 is ignored; other slave exceptions and any other
        /// exception stop serial polling and release the port, or disconnect the TCP master.
        /// </summary>
        private UInt32 exceptionCatcher(Exception e, UInt32 timeoutCounter)
        {
            // ThreadAbortException arrives here when endExaminer aborts a read; the runtime raises
            // it again at the end of the caller's catch block, so the thread still ends.
            if (e is TimeoutException || e is IOException || e is ThreadAbortException || e is KeyNotFoundException)
            {
                // While retries remain, one is used, the semaphore is released so other users can
                // reach the device, and the thread sleeps 50 ms before the next read.
                if (timeoutCounter > 0)
                {
                    //trying all timeouts before committing to gone:
                    timeoutCounter--;
                    NMtoUse.CommSem.TryRelease();
                    Thread.Sleep(50);

                }
                else
                {
                    //if it hits here, then all the retries have timed out
                    if (isCanvas && !commsLost)
                    {

                        // Once the budget is used up, the comm-lost marker is queued on the UI
                        // thread; the commsLost check here and inside writeCommLostValues keeps
                        // the labels from being marked twice.
                        NMtoUse.CommSem.TryRelease();

                        Display.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                           new ReadWatchValues(writeCommLostValues));
                    }
                }
            }
            else if (e is Modbus.SlaveException)
            {
                //code for 3rd illegal data value, we continue reading:
                if (3 != ((Modbus.SlaveException)e).SlaveExceptionCode)
                {
                    //if a error that continuing makes no more sense
                    if (IsSerial)
                    {
                        // The serial port and master are closed only when no write operation is
                        // using them; polling stops either way.
                        if (!NMtoUse.WWActive)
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
                        }
                        continueReading = false;
                        NMtoUse.EXActive = false;
                        NMtoUse.CommSem.TryRelease();

                    }
                    else
                    {
                        // In TCP mode only the connection is dropped; continueReading stays true,
                        // so the next reads fail and come back through this method.
                        ModbusMaster.disconnect();
                    }
                }

            }//end SlaveException
            else
            {
                //STUFF LIKE Null reference exceptions.. Lots of things besides 3 to not be taken care of
                if (IsSerial)
                {
                    // Any other exception type gets the same serial teardown as a fatal slave
                    // exception.
                    Thread.Sleep(250);
                    if (!NMtoUse.WWActive)
                    {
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
                    }
                    continueReading = false;
                    NMtoUse.EXActive = false;
                    NMtoUse.CommSem.TryRelease();
                }
                else
                {
                    ModbusMaster.disconnect();
                }

            }//end !NUllsomething 
            // Unchanged unless the timeout branch used a retry.
            return timeoutCounter;
        }//end catch Func
    }//End Class
}//End Namespace
