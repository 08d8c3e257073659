/*
 * Shows a grid of watched tags and keeps their values current by polling a Modbus TCP device from
 * a background thread. AddWatch and the Delete menu edit watchGrid.Items and sharedList together,
 * stopping the poll thread and starting a fresh one around each change. Each read sends one
 * request through MBMaster and then blocks on responseReceived. It stays blocked until the
 * response or exception handler, running on the UI thread, has run and signalled; the response
 * handler also stores the returned bytes in data. After every full pass the thread queues
 * writeWatchValues on the dispatcher, which copies values into the grid by index and refreshes it.
 * Closing only hides the window, and showing it again restarts polling when the grid has rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using DraveZa.View.DesignerCanvas;
using ModbusTCP;
using System.Windows.Threading;
using System.Threading;


namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for WatchWindow.xaml
    /// </summary>
    public partial class WatchWindow : Window
    {
        /// <summary>
        /// Parameterless signature used to cast writeWatchValues so it can be passed to
        /// Dispatcher.BeginInvoke.
        /// </summary>
        public delegate void ReadWatchValues();
        private Master MBMaster;
        /// <summary>
        /// Bytes of the latest Modbus response; set on the UI thread by MBmaster_OnResponseData and
        /// read by the poll thread after responseReceived fires.
        /// </summary>
        private byte[] data;
        /// <summary>
        /// Hand-off between the Modbus handlers and updateWatchValues: it is reset before each
        /// request, waited on after it, and set once a response or exception has been handled.
        /// </summary>
        private AutoResetEvent responseReceived = new AutoResetEvent(false);
        /// <summary>
        /// One list per WatchWindow. Its order must match
        /// watchGrid.Items.
        /// </summary>
        private List<object> sharedList = new List<object>();
        /// <summary>
        /// Current poll thread running updateWatchValues; it is replaced by a new Thread object on
        /// every restart, since a started thread cannot be started again.
        /// </summary>
        Thread theThread;
        /// <summary>
        /// Keeps the poll loop running; AddWatch and RemoveWatch clear it while editing the lists
        /// and skip their edit entirely if it is already false.
        /// </summary>
        bool continueReading = true;
        /// <summary>
        /// Stays true until the first OnClosing, so the visibility handler restarts polling only
        /// when the window is shown again after being hidden.
        /// </summary>
        bool firstOpen = true;

        public WatchWindow()
        {
            MBMaster = new Master("192.168.1.66", 1502);
            // Both handlers run for every request this master sends, including those issued from
            // the poll thread.
            MBMaster.OnResponseData += new Master.ResponseData(MBmaster_OnResponseData);
            MBMaster.OnException += new Master.ExceptionData(MBmaster_OnException);
            
            InitializeComponent();

            this.MouseRightButtonDown += new MouseButtonEventHandler(watchWindow_MouseRightButtonDown);
            this.IsVisibleChanged += WatchWindow_IsVisibleChanged;

            this.ContextMenu = makeContextMenu();

            // The thread is created here but started only if the grid already has rows; otherwise
            // AddWatch starts polling when tags are added.
            Thread t = new Thread(updateWatchValues);
            theThread = t;

            if (watchGrid.HasItems)
            {
                theThread.Start();
            }
            
        }

        private void WatchWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Visibility is checked rather than e.NewValue; firstOpen being false means OnClosing
            // has hidden the window at least once.
            if (this.Visibility == Visibility.Visible && firstOpen == false)
            {
                Thread t = new Thread(updateWatchValues);
                theThread = t;

                if (watchGrid.HasItems)
                {
                    theThread.Start();
                }
            }
        }

        public void hardCloseWindow()
        {
            // Close raises OnClosing, which cancels it, so this call hides the window and stops
            // the poll thread.
            this.Close();
        }

        private ContextMenu makeContextMenu()
        {
            ContextMenu theContextMenu = new ContextMenu();
            MenuItem item1 = new MenuItem();
            item1.Header = "Delete";

            item1.Click += new RoutedEventHandler(RemoveWatch);
            theContextMenu.Items.Add(item1);

            return theContextMenu;
        }

        /// <summary>
        /// Selects the row under the right-click so the Delete item's RemoveWatch acts on
        /// watchGrid.SelectedItem. The walk climbs the visual tree until it reaches a DataGridRow
        /// or runs out of parents, in which case nothing is selected.
        /// </summary>
        private void watchWindow_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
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

        /// <summary>
        /// A DesignerItem contributes its dt or at tag depending on itemType, a DefaultTag is added
        /// itself, and other objects are ignored. A tag already present is removed and re-added, so
        /// it moves to the end of both lists and their order stays identical.
        /// </summary>
        public void AddWatch(List<object> tagobjects)
        {
            try
            {
                if (theThread != null)
                {
                    // Stops the running poll before the lists change, so the loop is not
                    // enumerating sharedList while it is modified.
                    theThread.Abort();
                }

                if (continueReading == true)
                {
                    continueReading = false;

                    foreach (object o in tagobjects)
                    {
                        string type = o.GetType().Name;

                        if (type == "DesignerItem")
                        {

                            DesignerItem d = (DesignerItem)o;

                            if (d.itemType == "DataTagFlag")
                            {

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

                        // Checked separately from the DesignerItem branch; only one of the two
                        // type names can match an object.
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
                    Thread t = new Thread(updateWatchValues);
                    theThread = t;
                    theThread.Start();
                }

            }
            catch (Exception)
            {
                // Any failure while editing hides the window through OnClosing.
                Close();
            }
        }

        /// <summary>
        /// Handler for the context menu's Delete item; it removes the selected row from both lists
        /// so they keep the same order, then restarts polling.
        /// </summary>
        private void RemoveWatch(object sender, RoutedEventArgs e)
        {
            try
            {
                if (theThread != null)
                {
                    theThread.Abort();
                }

                if (continueReading == true)
                {
                    continueReading = false;
                    object itemSelected = watchGrid.SelectedItem;
                    watchGrid.Items.Remove(itemSelected);
                    sharedList.Remove(itemSelected);
                    continueReading = true;
                    Thread t = new Thread(updateWatchValues);
                    theThread = t;
                    theThread.Start();
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        /// <summary>
        /// Each pass reads every DataTag and AlarmTag in sharedList one request at a time; other
        /// entries, including DefaultTag objects, are skipped. A TimeoutException ends the thread,
        /// while any other exception abandons the current pass and the loop starts the next one.
        /// </summary>
        public void updateWatchValues()
        {
            while (continueReading == true)
            {
                try
                {
                    foreach (object o in sharedList)
                    {
                        Type thisType = o.GetType();
                        if (thisType.Name == "DataTag")
                        {
                            Tag dataItem = (Tag)o;
                            if (dataItem.valueType == "BIT")
                            {
                                // Clearing data and resetting the event before sending means
                                // WaitOne returns only after this request has been handled.
                                data = null;
                                responseReceived.Reset();
                                // Reads one coil at sourceAddress with transaction ID 1, which the
                                // response handler stores in data.
                                MBMaster.ReadCoils(1, 1, Convert.ToUInt16(dataItem.sourceAddress), 01);
                                responseReceived.WaitOne();

                                // The first response byte holds the coil state: 0 maps to False, 1
                                // to True, anything else to Error.
                                int valueToWrite = data[0];

                                if (valueToWrite == 0x00)
                                {
                                    dataItem.readValue = "False";
                                }
                                else if (valueToWrite == 0x01)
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
                                data = null;
                                responseReceived.Reset();
                                MBMaster.ReadHoldingRegister(1, 01, Convert.ToUInt16(dataItem.sourceAddress), 01);
                                responseReceived.WaitOne();
                                // The register arrives as two bytes, high byte first; for example
                                // 0x01, 0x2C gives 256 + 44 = 300.
                                dataItem.readValue = ((data[0] << 8) | data[1]).ToString();
                            }

                        }
                        else if (thisType.Name == "AlarmTag")
                        {
                            Tag alarmItem = (Tag)o;
                            data = null;
                            responseReceived.Reset();
                            MBMaster.ReadCoils(1, 1, Convert.ToUInt16(alarmItem.sourceAddress), 01);
                            responseReceived.WaitOne();
                            int valueToWrite = data[0];

                            if (valueToWrite == 0x00)
                            {
                                alarmItem.readValue = "False";
                            }
                            else if (valueToWrite == 0x01)
                            {
                                alarmItem.readValue = "True";
                            }
                            else
                            {
                                alarmItem.readValue = "Error";
                            }
                        }
                    }

                    // Grid updates must run on the UI thread, so the copy is queued rather than
                    // run here; the loop does not wait for it.
                    watchGrid.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ReadWatchValues)writeWatchValues);

                }
                catch (Exception ex)
                {
                    if (ex is System.TimeoutException)
                    {
                        break;
                    }
                }
            }
        }

        private void writeWatchValues()
        {
            // Uses the same index i for sharedList and watchGrid.Items, relying on AddWatch and
            // RemoveWatch keeping both lists in the same order.
            for (int i = 0; i < sharedList.Count; i++)
            {
                Type thisType = sharedList[i].GetType();
                if (thisType.Name == "DataTag")
                {
                    Tag dataItem = (Tag)sharedList[i];
                    ((Tag)watchGrid.Items[i]).readValue = dataItem.readValue;
                }
                else if (thisType.Name == "AlarmTag")
                {
                    Tag alarmItem = (Tag)sharedList[i];
                    ((Tag)watchGrid.Items[i]).readValue = alarmItem.readValue;
                }
                else if (thisType.Name == "DefaultTag")
                {
                    Tag defaultItem = (Tag)sharedList[i];
                    ((Tag)watchGrid.Items[i]).readValue = defaultItem.readValue;
                }
            }
            // Refresh makes the grid redraw the changed readValue properties.
            watchGrid.Items.Refresh();
        }

        /// <summary>
        /// Closing is always cancelled: the poll thread is stopped and the window hidden, so the
        /// same instance and its watch list can be shown again.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (theThread != null)
            {
                theThread.Abort();
            }
            firstOpen = false;
            this.Hide();
            e.Cancel = true;
        }

        private void MBmaster_OnResponseData(ushort ID, byte unit, byte function, byte[] values)
        {
            // marshal the incoming data from the master
            //UI calls must be done in the main thread...
            if (!Dispatcher.CheckAccess())
            {
                // Invoke re-enters this method on the UI thread and blocks the caller until it
                // finishes; the return keeps the background call from running the switch a second
                // time.
                Dispatcher.Invoke(new Master.ResponseData(MBmaster_OnResponseData),
                   new object[] { ID, unit, function, values });
                return;
            }
            // what is the function and the transaction ID?
            switch (ID)
            {
                // Every request in this class uses transaction ID 1, so both coil and register
                // responses land in this case.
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
            // Set after data is stored, so the waiting poll thread sees the new bytes.
            responseReceived.Set();
        }

        // message from the slave - something went wront. Lets say about the incident
        private void MBmaster_OnException(ushort id, byte unit, byte function, byte exception)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Master.ExceptionData(MBmaster_OnException),
                   new object[] { id, unit, function, exception });
                return;
            }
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

            // The message box blocks the UI thread until dismissed; only then is the waiting poll
            // thread released.
            MessageBox.Show(this, exc, "Modbus slave exception");
            responseReceived.Set();
        }
    }
}
