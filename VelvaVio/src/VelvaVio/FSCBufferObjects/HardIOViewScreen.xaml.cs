/*
 * Shows live register values for one node in four grids (aoutGrid, ainGrid, dinGrid, doutGrid) and
 * keeps them updated from a background thread. The constructor builds the per-node tag lists and
 * gets a connection. Picking a node in NodeSelectionCB stops the reader, reopens the connection,
 * writes the node index to register 9851, rebinds the grids and starts a new reader.
 * updateLiveValues polls every tag of the selected node, stores text in each tag's readValue, then
 * asks the UI thread to refresh the grids. selectedNode, phantoms and Conn are shared between the
 * UI thread and the reader thread, and closing hides the window instead of destroying it.
 */
using BelviLia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Interaction logic for HardIOViewScreen.xaml
    /// </summary>
    public partial class HardIOViewScreen : Window
    {
        /// <summary>
        /// Built once in the constructor; NodedAouts, NodedAins, NodedDins and NodedRouts are
        /// indexed by node, and the combo box index is used directly as that index.
        /// </summary>
        private PhantomTagCollection phantoms;
        /// <summary>
        /// Read by the reader thread on every pass and by writeCommLostValues; written on the UI
        /// thread in the selection handler after the old reader has been aborted.
        /// </summary>
        private int selectedNode;
        /// <summary>
        /// Current reader thread; a new one replaces it on each node selection change.
        /// </summary>
        private Thread theThread;
        /// <summary>
        /// Set from the selection dialog; tempClose and open cycle it between node switches, and
        /// hardCloseWindow closes and clears it.
        /// </summary>
        private FSCConnection Conn;
        /// <summary>
        /// Register that receives the selected node index before each reader starts.
        /// </summary>
        int broadcastnodeaddress = 9851;
        /// <summary>
        /// Loop condition checked by updateLiveValues at the start of every pass.
        /// </summary>
        bool continueReading = true;

        public HardIOViewScreen(FSCNodeManager NMtoUse)
        {
            InitializeComponent();
            // The tag lists are built before the handler is attached, because the handler binds
            // the grids to them.
            phantoms = new PhantomTagCollection(NMtoUse.DefaultTagList, true);
            phantoms.buildAllTags(NMtoUse);
            // The handler is attached before SelectedIndex is set at the end, so that assignment
            // runs it if it changes the selection.
            NodeSelectionCB.SelectionChanged += NodeSelectionCB_SelectionChanged;
            // Checking for open connection
            FSCSelectForm form = new FSCSelectForm();

            // A null dialog result counts as false, and Conn is only assigned when the result is
            // true.
            if (form.ShowDialogIfNeeded(true, false).GetValueOrDefault())
            {
                NMtoUse.Connection = form.SelectedConnection;
                Conn = NMtoUse.Connection;
            }
            // With no connection the window closes; OnClosing hides it rather than destroying it.
            if (NMtoUse.Connection == null)
            {
                this.Close();
                return;
            }

            // A reader starts at once; the selection change below aborts it and starts another for
            // the chosen node.
            Thread thread = new Thread(updateLiveValues);
            thread.Priority = ThreadPriority.Normal;
            theThread = thread;
            theThread.Start();
            NodeSelectionCB.SelectedIndex = 0;
        }

        private void NodeSelectionCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The reader is stopped before the connection is cycled and register 9851 rewritten,
            // so it does not poll the old node's tags across the switch.
            if (theThread.IsAlive)
            {
                theThread.Abort();
            }
            if (Conn != null && !Conn.isClosed)
            {
                Conn.tempClose();
            }
            // A 200 ms pause separates tempClose from open.
            System.Threading.Thread.Sleep(200);
            if (Conn != null)
            {
                Conn.open();
            }
            else
            {
                // With no connection yet, the user is asked to pick one; if that is declined, Conn
                // stays null and the window closes below.
                FSCSelectForm form = new FSCSelectForm();
                if (form.ShowDialogIfNeeded(true, false).GetValueOrDefault())
                {
                    Conn = form.SelectedConnection;
                }
                if (Conn != null)
                {
                    Conn.open();
                }
            }
            //Checking to see if it works
            if (Conn == null)
            {
                this.Close();
                return;
            }

            int index = NodeSelectionCB.SelectedIndex;
            selectedNode = index;
            // The index is written to register 9851 and read back before any tag of the node is
            // polled; picking the third entry writes 2.
            Conn.WriteReg(broadcastnodeaddress, Convert.ToUInt16(index));
            Conn.ReadReg(broadcastnodeaddress);
            if (phantoms != null)
            {
                // The grids bind straight to the node's tag objects, so the reader only has to
                // change readValue and ask for a refresh.
                aoutGrid.ItemsSource = phantoms.NodedAouts[index];
                ainGrid.ItemsSource = phantoms.NodedAins[index];
                dinGrid.ItemsSource = phantoms.NodedDins[index];
                doutGrid.ItemsSource = phantoms.NodedRouts[index];
            }
            theThread = new Thread(updateLiveValues);
            theThread.Start();
        }
        /// <summary>
        /// Parameterless delegate used to queue writeLiveValues and writeCommLostValues on the
        /// window's Dispatcher.
        /// </summary>
        public delegate void ReadWatchValues();
        /// <summary>
        /// Each pass reads every tag of selectedNode once, with no wait between successful passes;
        /// each tag reads its own register, so a register that holds several bits is read once per
        /// tag.
        /// </summary>
        public void updateLiveValues()
        {
            // Budget of consecutive timeout or IO failures, with a 200 ms wait after each. Once
            // the budget is used up, the values are marked as stale once. Any
            // successful pass resets it to 10.
            int commFails = 10;
            while (continueReading)
            {
                try
                {
                    //Writing the Analog Output phantoms
                    foreach (PhantomTag aout in phantoms.NodedAouts[selectedNode])
                    {
                        // Addresses above 400000 lose 400000 and those above 40000 lose 40000, so
                        // 400123 reads register 123 and 40017 reads register 17; smaller addresses
                        // are used as they are.
                        int _16_Address = Convert.ToInt32(aout.Address);
                        if (Convert.ToInt32(aout.Address) > 400000)
                        {
                            _16_Address = Convert.ToInt32(aout.Address) - 400000;
                        }
                        else if (Convert.ToInt32(aout.Address) > 40000)
                        {
                            _16_Address = Convert.ToInt32(aout.Address) - 40000;
                        }
                        // The raw register is taken as a signed 16-bit value, divided by 10000,
                        // then mapped by 16*v+4 and rounded to four places: raw 5000 gives 12, raw
                        // 0 gives 4, raw 10000 gives 20, and raw 0xFFFF (-1) gives 3.9984.
                        double val = Convert.ToDouble((Int16)Convert.ToUInt16(Conn.ReadReg(_16_Address))) / 10000.0;
                        double scaledtoMillis = Math.Round(16.0 * val + 4.0, 4);
                        aout.readValue = scaledtoMillis.ToString();
                    }

                    //Writing the Analog Input phantoms
                    foreach (PhantomTag ain in phantoms.NodedAins[selectedNode])
                    {
                        int _16_Address = Convert.ToInt32(ain.Address);
                        if (Convert.ToInt32(ain.Address) > 400000)
                        {
                            _16_Address = Convert.ToInt32(ain.Address) - 400000;
                        }
                        else if (Convert.ToInt32(ain.Address) > 40000)
                        {
                            _16_Address = Convert.ToInt32(ain.Address) - 40000;
                        }
                        // Same address handling and scaling as the aout loop above.
                        double val = Convert.ToDouble((Int16)Convert.ToUInt16(Conn.ReadReg(_16_Address))) / 10000.0;
                        double scaledtoMillis = Math.Round(16.0 * val + 4.0, 4);
                        ain.readValue = scaledtoMillis.ToString();
                    }

                    // Writing the Discrete Output Phantoms
                    foreach (PhantomTag dout in phantoms.NodedRouts[selectedNode])
                    {
                        //Writing low byte
                        if (dout.bitLocation < 8)
                        {
                            int _16_Address = Convert.ToInt32(dout.Address);
                            if (Convert.ToInt32(dout.Address) > 400000)
                            {
                                _16_Address = Convert.ToInt32(dout.Address) - 400000;
                            }
                            else if (Convert.ToInt32(dout.Address) > 40000)
                            {
                                _16_Address = Convert.ToInt32(dout.Address) - 40000;
                            }
                            // Bits 0 to 7 are tested in element 1 of the pair returned by
                            // Helper.CvtUInt16ToByte2; bitLocation 3 uses mask 0x08, and any set
                            // bit gives "On".
                            byte[] result = Helper.CvtUInt16ToByte2(Convert.ToUInt16(Conn.ReadReg(_16_Address)));
                            int gotoBit;
                            gotoBit = 0x1 << dout.bitLocation;
                            String bitSet = ((result[1] & gotoBit) > 0) ? "On" : "Off";
                            dout.readValue = bitSet;
                        }
                        //Writing high byte
                        if (dout.bitLocation >= 8)
                        {
                            int _16_Address = Convert.ToInt32(dout.Address);
                            if (Convert.ToInt32(dout.Address) > 400000)
                            {
                                _16_Address = Convert.ToInt32(dout.Address) - 400000;
                            }
                            else if (Convert.ToInt32(dout.Address) > 40000)
                            {
                                _16_Address = Convert.ToInt32(dout.Address) - 40000;
                            }
                            byte[] result = Helper.CvtUInt16ToByte2(Convert.ToUInt16(Conn.ReadReg(_16_Address)));
                            int gotoBit;
                            // Bits 8 to 15 are shifted down by 8 and tested in element 0, so
                            // bitLocation 10 uses mask 0x04 on element 0.
                            gotoBit = 0x1 << (dout.bitLocation - 8);
                            String bitSet = ((result[0] & gotoBit) > 0) ? "On" : "Off";
                            dout.readValue = bitSet;
                        }
                    }
                    // Writing the Discrete Input Phantoms
                    foreach (PhantomTag din in phantoms.NodedDins[selectedNode])
                    {
                        //Writing for low byte bit
                        if (din.bitLocation < 8)
                        {
                            int _16_Address = Convert.ToInt32(din.Address);
                            if (Convert.ToInt32(din.Address) > 400000)
                            {
                                _16_Address = Convert.ToInt32(din.Address) - 400000;
                            }
                            else if (Convert.ToInt32(din.Address) > 40000)
                            {
                                _16_Address = Convert.ToInt32(din.Address) - 40000;
                            }
                            // Discrete input tags use the same byte and bit selection as the dout
                            // loop above.
                            byte[] result = Helper.CvtUInt16ToByte2(Convert.ToUInt16(Conn.ReadReg(_16_Address)));
                            int gotoBit;
                            gotoBit = 0x1 << din.bitLocation;
                            String bitSet = ((result[1] & gotoBit) > 0) ? "On" : "Off";
                            din.readValue = bitSet;
                        }
                        //Writing for high byte bit
                        if (din.bitLocation >= 8)
                        {
                            int _16_Address = Convert.ToInt32(din.Address);
                            if (Convert.ToInt32(din.Address) > 400000)
                            {
                                _16_Address = Convert.ToInt32(din.Address) - 400000;
                            }
                            else if (Convert.ToInt32(din.Address) > 40000)
                            {
                                _16_Address = Convert.ToInt32(din.Address) - 40000;
                            }
                            byte[] result = Helper.CvtUInt16ToByte2(Convert.ToUInt16(Conn.ReadReg(_16_Address)));
                            int gotoBit;
                            gotoBit = 0x1 << (din.bitLocation - 8);
                            String bitSet = ((result[0] & gotoBit) > 0) ? "On" : "Off";
                            din.readValue = bitSet;
                        }
                    }
                    // readValue is set on this thread, but the grids may only be touched on the UI
                    // thread, so the refresh is queued there without waiting.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ReadWatchValues(writeLiveValues));
                    commFails = 10;
                }
                catch (Exception ex)
                {
                    // Only timeouts and IO failures count against the budget; any other exception
                    // is dropped and the next pass starts at once, without the 200 ms wait.
                    if (ex is TimeoutException || ex is System.IO.IOException)
                    {
                        if (commFails > 0)
                        {
                            commFails--;
                            Thread.Sleep(200);
                        }
                        else
                        {
                            // Queued once when the budget runs out. The call appends " ?" to the
                            // values until a successful read replaces them.
                            if (commFails == 0)
                            {
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ReadWatchValues(writeCommLostValues));
                                commFails = -1;
                            }
                            Thread.Sleep(200);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs on the UI thread and re-reads all rows of the four grids, so readValue strings set
        /// by the reader appear.
        /// </summary>
        private void writeLiveValues()
        {
            ainGrid.Items.Refresh();
            dinGrid.Items.Refresh();
            doutGrid.Items.Refresh();
            aoutGrid.Items.Refresh();
        }
        /// <summary>
        /// Runs on the UI thread once per outage; tags never read (null) stay empty, and a value
        /// such as "12.5" becomes "12.5 ?" while "On" becomes "On ?".
        /// </summary>
        private void writeCommLostValues()
        {
            foreach (PhantomTag aout in phantoms.NodedAouts[selectedNode])
            {
                if (aout.readValue != null)
                {
                    aout.readValue = aout.readValue + " ?";
                }
            }
            foreach (PhantomTag ain in phantoms.NodedAins[selectedNode])
            {
                if (ain.readValue != null)
                {
                    ain.readValue = ain.readValue + " ?";
                }
            }
            foreach (PhantomTag dout in phantoms.NodedRouts[selectedNode])
            {
                if (dout.readValue != null)
                {
                    dout.readValue = dout.readValue + " ?";
                }
            }
            foreach (PhantomTag din in phantoms.NodedDins[selectedNode])
            {
                if (din.readValue != null)
                {
                    din.readValue = din.readValue + " ?";
                }
            }
            ainGrid.Items.Refresh();
            dinGrid.Items.Refresh();
            doutGrid.Items.Refresh();
            aoutGrid.Items.Refresh();
        }
        /// <summary>
        /// Stops the reader and temporarily closes the connection, then cancels the close and hides
        /// the window, so the instance and its tag lists stay in memory.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (theThread != null)
            {
                theThread.Abort();
            }
            if (Conn != null && !Conn.isClosed)
            {
                Conn.tempClose();
            }
            this.Hide();
            e.Cancel = true;
        }
        /// <summary>
        /// Fully closes the connection and clears Conn, then calls Close, which runs OnClosing.
        /// </summary>
        public void hardCloseWindow()
        {
            if (Conn != null)
            {
                Conn.Close();
                Conn = null;
            }
            this.Close();
        }
    }
}
