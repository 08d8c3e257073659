using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Diagnostics;
using DraveZa.View.DesignerCanvas;
using ModbusTCP;
using System.Windows.Threading;
using System.Threading;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for WatchWindowPane.xaml
    /// </summary>
    public partial class WatchWindowPane : UserControl
    {
        /// <summary>
        /// Signature used to post writeWatchValues and writeCommLostValues to the UI dispatcher.
        /// </summary>
        public delegate void ReadWatchValues();
        private Master MBMaster;
        private NodeManager NMtoUse;
        private byte[] data;
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// One watch list per pane. writeWatchValues and writeCommLostValues look each object up
        /// in watchGrid.Items.
        /// </summary>
        private List<object> sharedList = new List<object>();
        bool IsSerial = true;
        Thread theThread;
        /// <summary>
        /// Cleared to pause the polling loop while the list changes or the pane is hidden. The loop
        /// checks it before every request.
        /// </summary>
        bool continueReading = true;
        /// <summary>
        /// Lets the first visibility change pass without redoing the setup the constructor has
        /// already done.
        /// </summary>
        bool firstOpen = true;


        public WatchWindowPane(NodeManager newNM)
        {

            // Redraw the grid at most every 250 ms rather than on every update; see
            // writeWatchValues and timer_Tick.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            timer.Tick += timer_Tick;

            NMtoUse = newNM;
            IsSerial = NMtoUse.IsSerial;

            //if it's serial, make sure the serial port is set up for WW
            if (!IsSerial && NMtoUse.ModbusMaster != null)
            {
                MBMaster = NMtoUse.ModbusMaster;
            }

            // Serial: a port and RTU master are built only when the examiner is not active and no
            // master exists yet, so both users share the port and master on NMtoUse.
            if (IsSerial)
            {
                if (!NMtoUse.EXActive && NMtoUse.SerialMaster == null)
                {
                    if (NMtoUse.examinerPort == null)//just opened up the screen, never used an examiners
                    {
                        if (NMtoUse.examinerPort == null)
                        {
                            // No port yet, so take a new one from NMtoUse.
                            NMtoUse.examinerPort = NMtoUse.getSerialPort();
                        }
                    }
                    else if (!NMtoUse.examinerPort.IsOpen)//if they haven't used the examiners
                    {
                        // A port left from earlier use is reopened instead of replaced.
                        NMtoUse.examinerPort.Open();
                    }

                    // Build the master only once a port exists.
                    if (NMtoUse.examinerPort != null)
                    {
                        NMtoUse.SerialMaster = Modbus.Device.ModbusSerialMaster.CreateRtu(NMtoUse.examinerPort);
                    }
                }


            }
            else
            {
                // The TCP path reports slave exceptions through MBmaster_OnException.
                if (MBMaster == null)
                {
                    MBMaster = new Master(VelvaVio.Properties.Settings.Default.ControllerAddress, 1502);
                }
                MBMaster.OnException += new Master.ExceptionData(MBmaster_OnException);
            }

            // Event hooks and the context menu are set only for a network link or when
            // examinerPort is set at this point; InitializeComponent runs either way.
            if (!IsSerial || NMtoUse.examinerPort != null)
            {
                this.MouseRightButtonDown += new MouseButtonEventHandler(watchWindow_MouseRightButtonDown);
                this.IsVisibleChanged += WatchWindow_IsVisibleChanged;
                this.ContextMenu = makeContextMenu();

                InitializeComponent();

                Thread t = new Thread(updateWatchValues);
                theThread = t;

                // Start polling here only if the grid already has rows; otherwise AddWatch starts
                // the thread when the first tag is added.
                if (watchGrid.HasItems)
                {
                    theThread.Start();
                }
            }
            else
            {
                InitializeComponent();
            }
            
        }

        private void WatchWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //when we want to show the WW Pane again
            if ((bool)e.NewValue == true && firstOpen == false)
            {
                // Reshown after the first time: redo the link setup, because hiding may have
                // closed the port and disposed the master.
                if (!IsSerial && NMtoUse.ModbusMaster != null)
                {
                    MBMaster = NMtoUse.ModbusMaster;
                }

                if (IsSerial && !NMtoUse.EXActive && NMtoUse.SerialMaster == null)
                {
                    if (NMtoUse.examinerPort == null)
                    {
                        if (NMtoUse.examinerPort == null)
                        {
                            NMtoUse.examinerPort = NMtoUse.getSerialPort();
                        }
                    }
                    else if (!NMtoUse.examinerPort.IsOpen)
                    {
                        NMtoUse.examinerPort.Open();
                    }

                    if (NMtoUse.examinerPort != null)
                    {
                        NMtoUse.SerialMaster = Modbus.Device.ModbusSerialMaster.CreateRtu(NMtoUse.examinerPort);
                    }
                }

                // Resume on a fresh thread, since a thread that was started and aborted cannot be
                // started again.
                continueReading = true;
                NMtoUse.WWActive = true;
                Thread t = new Thread(updateWatchValues);
                theThread = t;

                if (watchGrid.HasItems)
                {
                    theThread.Start();
                }
            }
            else
            {
                // Any event that is not a later show clears the flag, so the first show after
                // construction skips the setup the constructor already did.
                firstOpen = false;
            }

            //when we are closing the WW Pane
            if ((bool)e.NewValue == false)
            {
                // Stop the loop first and give it 250 ms to finish its current request before the
                // thread is aborted.
                continueReading = false;
                NMtoUse.WWActive = false;
                Thread.Sleep(250);

                if (theThread != null)
                {
                    theThread.Abort();
                }

                // Port and master are used by the examiner while it is active, so they are
                // released only when it is not.
                if (!NMtoUse.EXActive)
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

                if (NMtoUse != null)
                {
                    // The loop holds CommSem during each serial request, and an abort can stop it
                    // before it releases, so a release is attempted here.
                    NMtoUse.CommSem.TryRelease();
                }
            }
        }

        //create the context menu to be able to delete tags.
        private ContextMenu makeContextMenu()
        {
            // One Delete entry; RemoveWatch acts on the grid's SelectedItem.
            ContextMenu theContextMenu = new ContextMenu();
            MenuItem item1 = new MenuItem();
            item1.Header = "Delete";

            item1.Click += new RoutedEventHandler(RemoveWatch);
            theContextMenu.Items.Add(item1);

            return theContextMenu;
        }

        //handle right mouse button clicks (want to highlight, can't use default because on hover you would only highlight one cell of the row, not the whole row).
        private void watchWindow_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-click walks up the visual tree from the clicked element to its DataGridRow and
            // selects the whole row, so Delete removes that row's tag. A click outside any row
            // selects nothing.
            DataGridRow dgr = new DataGridRow();

            // Retrieve the DataGrid cell that initiated the RightClick event
            // using the original source of the event
            UIElement element = VisualTreeHelper.GetParent(e.OriginalSource as UIElement) as UIElement;
            while (element != null && !(element is DataGridRow))
                element = VisualTreeHelper.GetParent(element) as UIElement;

            // Are the parents of this DataGridCell the ones we seek?
            dgr = element as DataGridRow;

            // If so, select it
            if (dgr != null)
            {
                dgr.IsSelected = true;
                dgr.Focus();
            }
        }

        //takes a list of tags and adds them to the watch window. List stuff was all for a handling multiple selections, not included in current implementation.
        public void AddWatch(List<object> tagobjects)
        {
            try
            {
                // Pause the poller and wait 100 ms before changing sharedList. A DesignerItem adds
                // its dt or at by itemType, a DefaultTag adds itself, and anything else is
                // ignored. Matching is by runtime type name only.
                continueReading = false;
                NMtoUse.WWActive = false;
                Thread.Sleep(100);//give time for the loop to handle first
                foreach (object o in tagobjects)
                {
                    string type = o.GetType().Name;

                    if (type == "DesignerItem")
                    {

                        DesignerItem d = (DesignerItem)o;

                        if (d.itemType == "DataTagFlag")
                        {

                            // A tag already watched is removed and re-added, so it never appears
                            // twice and moves to the end. Grid and sharedList change together to
                            // keep their indexes aligned.
                            if (sharedList.Contains(d.dt))
                            {
                                watchGrid.Items.Remove(d.dt);
                                sharedList.Remove(d.dt);
                            }

                            watchGrid.Items.Add(d.dt);
                            sharedList.Add(d.dt);

                        }

                        else if (d.itemType == "AlarmTagFlag")
                        {
                            if (sharedList.Contains(d.at))
                            {
                                watchGrid.Items.Remove(d.at);
                                sharedList.Remove(d.at);
                            }

                            watchGrid.Items.Add(d.at);
                            sharedList.Add(d.at);
                        }
                    }

                    if (type == "DefaultTag")
                    {
                        if (sharedList.Contains(o))
                        {
                            watchGrid.Items.Remove(o);
                            sharedList.Remove(o);
                        }

                        watchGrid.Items.Add(o);
                        sharedList.Add(o);
                    }
                }
                continueReading = true;
                NMtoUse.WWActive = true;
                // Create and start the poller if none exists; an existing thread that is no
                // longer alive is replaced by a new one.
                if (theThread == null)
                {
                    Thread t = new Thread(updateWatchValues);
                    theThread = t;
                    theThread.Start();

                }
                else if (!theThread.IsAlive)
                {
                    theThread = new Thread(updateWatchValues);
                    theThread.Start();
                }


            }
            catch (Exception ex)
            {
                Debug.WriteLine("AddWatch failed: " + ex);
                continueReading = true;
                NMtoUse.WWActive = true;
                // On any failure the TCP link is dropped; serial state is left as it is.
                if (!IsSerial)
                {
                    MBMaster.disconnect();
                }
            }
        }

        //remove item from watch list.
        private void RemoveWatch(object sender, RoutedEventArgs e)
        {
            try
            {
                // Acts only while polling is enabled. The selected tag is removed from both lists,
                // which keeps them aligned.
                if (continueReading == true)
                {
                    continueReading = false;
                    NMtoUse.WWActive = false;
                    Thread.Sleep(50);//give time for the loop to handle first
                    object itemSelected = watchGrid.SelectedItem;//get item selected.
                    watchGrid.Items.Remove(itemSelected);
                    sharedList.Remove(itemSelected);
                    continueReading = true;
                    NMtoUse.WWActive = true;

                    //if we deleted the tag, the thread with have been deleted.
                    if (theThread == null)
                    {
                        Thread t = new Thread(updateWatchValues);
                        theThread = t;
                        theThread.Start();


                    }
                }
            }
            catch (Exception)
            {
                if(!IsSerial)
                {
                    MBMaster.disconnect();
                }
            }
        }

        //main loop. While thread is running will continue to get values off the modbus and write to screen. 
        public void updateWatchValues()
        {
            //retries for a single timeout on the poll.
            int tries = 1;

            // Runs for the life of the thread and ends only by Abort. Clearing continueReading
            // skips the work without leaving the loop. Each pass polls every Tag once, then posts
            // one UI update.
            while (true)
            {
                if(continueReading)
                {
                    try
                    {
                        // Only objects whose runtime type is named Tag are polled. If sharedList
                        // changes on the UI thread during this loop, the enumerator throws
                        // InvalidOperationException, which the catch below treats like a timeout.
                        foreach (object o in sharedList)
                        {
                            if (o.GetType().Name == "Tag")
                            {
                                Tag dataItem = (Tag)o;
                                if (dataItem.valueType == "BIT")
                                {
                                    int valueRead = 0xFF;
                                    // sourceAddress is 1-based and the protocol address 0-based,
                                    // so 16 becomes 15; 0 stays 0.
                                    ushort reg = Convert.ToUInt16(dataItem.sourceAddress);
                                    if (reg > 0)//have to account for 1-16 v 0-15
                                    {
                                        reg--;
                                    }

                                    if (IsSerial)
                                    {

                                        // Checked before each request so a pause takes effect
                                        // mid-pass rather than after the whole list.
                                        if (!continueReading)
                                            break;
                                        // CommSem keeps this request from overlapping other use of
                                        // the shared serial master.
                                        NMtoUse.CommSem.Wait();

                                        bool[] readPointRegisters;
                                        try
                                        {
                                            readPointRegisters = NMtoUse.SerialMaster.ReadCoils(17, reg, 1);
                                        }
                                        finally
                                        {
                                            NMtoUse.CommSem.TryRelease();
                                        }

                                        if (readPointRegisters[0] == false)
                                        {
                                            valueRead = 0x00;
                                        }

                                        if (readPointRegisters[0] == true)
                                        {
                                            valueRead = 0x01;
                                        }
                                    }
                                    else
                                    {
                                        byte[] north = null;
                                        if (!continueReading)
                                            break;
                                        MBMaster.ReadCoils(0, 17, reg, 1, ref north);

                                        // Over TCP a single coil arrives as the first response
                                        // byte, 0 or 1.
                                        valueRead = north[0];
                                    }

                                    // Anything other than 0 or 1 shows Error, including the 0xFF
                                    // start value if nothing set valueRead.
                                    if (valueRead == 0x00)
                                    {
                                        dataItem.readValue = "False";
                                    }
                                    else if (valueRead == 0x01)
                                    {
                                        dataItem.readValue = "True";
                                    }
                                    else
                                    {
                                        dataItem.readValue = "Error";
                                    }
                                }
                                else 
                                {
                                    string dataItemRead = "";
                                    //Hold reg has to be 1-16 and not 0-15
                                    ushort reg = Convert.ToUInt16(dataItem.sourceAddress);
                                    if (reg > 0)//have to account for 1-16 v 0-15
                                    {
                                        reg--;
                                    }

                                    if (IsSerial)
                                    {
                                        if (!continueReading)
                                            break;
                                        NMtoUse.CommSem.Wait();

                                        ushort[] values;
                                        try
                                        {
                                            values = NMtoUse.SerialMaster.ReadHoldingRegisters(17, reg, 1);
                                        }
                                        finally
                                        {
                                            NMtoUse.CommSem.TryRelease();
                                        }

                                        dataItemRead = values[0].ToString();
                                    }
                                    else
                                    {
                                        byte[] UInt16 = null;
                                        if (!continueReading)
                                            break;
                                        MBMaster.ReadHoldingRegister(1, 01, reg, 1, ref UInt16);


                                        // Registers arrive high byte first, while BitConverter
                                        // reads low byte first on little-endian machines. Bytes
                                        // 0x01, 0x2C become 0x2C, 0x01 and read as 300.
                                        Array.Reverse(UInt16);
                                        int UInt16UInt = BitConverter.ToUInt16(UInt16, 0);

                                        dataItemRead = UInt16UInt.ToString();
                                    }


                                    //convert the string to internal value
                                    dataItem.readValue = convert(dataItem, dataItemRead);
                                }
                               
                            }
                        }

                        // Post the finished pass to the UI thread at Background priority, so input
                        // and rendering go first.
                        watchGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ReadWatchValues)writeWatchValues);

                    }
                    catch(Exception ex)
                    {
                        // Timeouts, I/O errors and list changes get one 200 ms retry over the
                        // thread's life. tries is never restored, so every later such failure
                        // marks all rows with ?.
                        if (ex is System.TimeoutException || ex is System.IO.IOException || ex is System.InvalidOperationException)
                        {
                            if (tries > 0)
                            {
                                tries--;
                                Thread.Sleep(200);
                            }
                            else
                            {
                                watchGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background, (ReadWatchValues)writeCommLostValues);
                            }
                        }
                        else if (IsSerial)
                        {                            
                            // Other serial failures: wait, then close and drop the port and master
                            // unless the examiner is active. The next show of the pane rebuilds
                            // them.
                            Thread.Sleep(250);
                            if (!NMtoUse.EXActive)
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
                        }
                        else
                        {
                            // Other TCP failures drop the connection.
                            MBMaster.disconnect();
                        }                        
                    }
                }
            }
        }

        //deleagte fo the update UI
        private void writeWatchValues()
        {
            // Copies each Tag's value into the grid row that holds the same object, if this
            // pane's grid has one.
            for (int i = 0; i < sharedList.Count; i++)
            {
                string type = sharedList[i].GetType().Name;

                if (type == "Tag")
                {
                    Tag dataItem = (Tag)sharedList[i];
                    int row = watchGrid.Items.IndexOf(dataItem);
                    if (row >= 0)
                    {
                        ((Tag)watchGrid.Items[row]).readValue = dataItem.readValue;
                    }
                }
            }
            // A running timer is left to tick, so the grid is redrawn at most every 250 ms even
            // while passes keep coming.
            if (!timer.IsEnabled)
            {
                timer.Start();
            }
        }

        //used to havea timely refresh of the UI. Bester than always trying to refresh always, caused issues.
        void timer_Tick(object sender, EventArgs e)
        {
            // One-shot: the next update starts it again.
            timer.Stop();
            watchGrid.Items.Refresh();
        }

        //convert the modbus value we read to the internal representation
        //Examples of this are displaying 
        //       Value             Saved                  Read                  Displayed
        //      131.2           1312 Tenths                 1312                    131.2
        //      0.002           2 100ths                    2                       0.002
        //      1.01            101 1000ths                 101                     1.01
        //      -35             5000 0 place                -5000                   -35
        //      
        // Internal value is determined by the parameter on the tag. If there is a decimal that is how much we would shift the actual read over will be.
        // If there is no decimal we need to append a decimal and then follow through. 
        //
        //CAREFUL, CAN ONLY HANDLE UP TO 4 DECIMAL PLACES. AKA 10000s PLACE. FYI
        string convert(Tag item, string newVal)
        {
            //if BIT then just return newVal
            if(item.internalType != "BIT")
            {
                // Strip the sign, place the decimal point by defaultTagDecPt, then put the sign
                // back. internalDecPt only chooses the branch; the digit count comes from
                // defaultTagDecPt.
                string sign  = "";
                //Handle negative numbers
                if(newVal.Contains('-'))
                {
                    sign = "-";
                    newVal = newVal.Remove(newVal.IndexOf('-'),1);
                }

                //if a decimal is needed to be added
                if (item.internalDecPt != 0)
                {


                    //if the number is bigger then the decimal to be inserted. ex: want 2.000, but internal value is 123412 w/ 3 decimal places
                    if (newVal.Length > item.defaultTagDecPt)
                    {
                        // Example: 1312 with defaultTagDecPt 1 splits into 131 and 2, giving
                        // 131.2.
                        string wholeNumber = newVal.Substring(0, newVal.Length - item.defaultTagDecPt);
                        string afterDecimal = newVal.Substring(newVal.Length - item.defaultTagDecPt, item.defaultTagDecPt);

                        newVal =  wholeNumber + "." + afterDecimal;
                    }
                    //if the number is smaller then the decimal to be inserted. ex: want 0.005, but internal value is 2 w/ 3 decimal places
                    else
                    {
                        // Example: 2 with defaultTagDecPt 3 is padded to 002 and becomes 0.002. A
                        // value exactly as long as the places, such as 123 with 3, becomes 0.123.
                        string afterDecimal = newVal;
                        if(afterDecimal.Length < item.defaultTagDecPt)
                        {
                            for (int i = afterDecimal.Length; i < item.defaultTagDecPt; i++ )
                            {
                                newVal = "0" + newVal;
                            }
                        }

                        newVal = "0." + newVal;
                    }
                    newVal = sign + newVal;
                    return newVal;
                }
                else
                {
                    //we have a decimal at the end when it doesn't need it
                    if(newVal.IndexOf('.') >= 0 && (newVal.Length - (newVal.IndexOf('.')) - 1) < item.defaultTagDecPt)
                    {
                        // Moves an existing point so that defaultTagDecPt digits follow it: 12.5
                        // with 2 becomes 125, then 1.25.
                        newVal = newVal.Remove(newVal.IndexOf('.'),1);
                        newVal = newVal.Insert(newVal.Length - item.defaultTagDecPt,".");
                    }

                    newVal = sign + newVal;

                    return newVal;
                }
            }
            else
            {
                // BIT values pass through unchanged.
                return newVal;
            }
        }

        //used when comm lost is triggered, put a ? value in readvalue
        private void writeCommLostValues()
        {
            // Marks every Tag row with ? once retries are used up, then schedules the
            // same delayed refresh.
            for (int i = 0; i < sharedList.Count; i++)
            {
                string type = sharedList[i].GetType().Name;

                if (type == "Tag")
                {
                    Tag dataItem = (Tag)sharedList[i];
                    int row = watchGrid.Items.IndexOf(dataItem);
                    if (row >= 0)
                    {
                        ((Tag)watchGrid.Items[row]).readValue = "?";
                    }
                }

            }

            if (!timer.IsEnabled)
            {
                timer.Start();
            }
        }

        //copied from ModbusExaminer. 
        private void MBmaster_OnResponseData(ushort ID, byte unit, byte function, byte[] values)
        {
            // marshal the incoming data from the master
            //UI calls must be done in the main thread...
            if (!Dispatcher.CheckAccess())
            {
                // The handler may be called off the UI thread. It re-invokes itself synchronously
                // on the UI thread, so data is only written there.
                Dispatcher.Invoke(new Master.ResponseData(MBmaster_OnResponseData),
                   new object[] { ID, unit, function, values });
                return;
            }

            // what is the function and the transaction ID?
            switch (ID)
            {
                // Transaction IDs 1 to 4 store the payload in data; 5 to 8 are ignored.
                case 1: //read coils
                    data = values;
                    break;
                case 2:
                    data = values;
                    break;
                case 3:
                    data = values;
                    break;
                case 4: //read holding registers
                    data = values;
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                    break;
            }
        }

        //copied from ModbusExaminer.
        // message from the slave - something went wront. Lets say about the incident
        private void MBmaster_OnException(ushort id, byte unit, byte function, byte exception)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Master.ExceptionData(MBmaster_OnException),
                   new object[] { id, unit, function, exception });
                return;
            }

            // Codes not listed leave only the prefix in the message.
            string exc = "Modbus says error: ";
            switch (exception)
            {
                case 1: exc += "Illegal function!"; break;
                case 2: exc += "Illegal data adress!"; break;
                case 3: exc += "Illegal data value!"; break;
                case 4: exc += "Slave device failure!"; break;
                case 5: exc += "Acknowledge!"; break;
                case 10: exc += "Gateway path unavailable!"; break;
                case 255: exc += "Slave timed out!"; break;
                case 254: exc += "Connection is lost!"; break;
                case 253: exc += "Not connected!"; break;
            }

            // Modal box owned by the main window, shown for each slave exception.
            MessageBox.Show(Application.Current.MainWindow, exc, "Modbus slave exception");
        }
    }
}
