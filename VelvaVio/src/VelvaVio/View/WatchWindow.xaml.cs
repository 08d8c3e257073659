using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Linq;
using System.Threading;
using ModbusTCP;
using VelvaVio.View.DesignerCanvas;

namespace VelvaVio.View
{
    public partial class WatchWindow : Window
    {
        /// <summary>
        /// One watch list per WatchWindow. Each entry sits at the same index as
        /// its row in watchGrid, because every add and remove is applied to both in the same order.
        /// writeWatchValues relies on that pairing.
        /// </summary>
        private List<Object> sharedList = new List<Object>();
        private Master MBMaster;
        private byte[] data;
        private AutoResetEvent responseReceived = new AutoResetEvent(false);
        private bool continueReading = true;
        private Thread theThread;
        /// <summary>
        /// Stays true until the window has been closed once. This stops the first Show from
        /// starting a second polling thread.
        /// </summary>
        private bool firstOpen = true;

        /// <summary>
        /// The Modbus master is created once per window and used by every polling thread the window
        /// starts.
        /// </summary>
        public WatchWindow()
        {
            // connect to the ModbusTCP class
            MBMaster = new Master(VelvaVio.Properties.Settings.Default.ControllerAddress, 1502);

            // connect the event
            MBMaster.OnResponseData += new Master.ResponseData(MBmaster_OnResponseData);
            MBMaster.OnException += new ModbusTCP.Master.ExceptionData( MBmaster_OnException );

            // initalize the usual stuff
            InitializeComponent();

            this.MouseRightButtonDown += new MouseButtonEventHandler(watchWindow_MouseRightButtonDown);


            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(WatchWindow_IsVisibleChanged);
            this.ContextMenu = makeContextMenu();

            //start new thread to continuously update values in the watch window
            theThread = new Thread(new ThreadStart(updateWatchValues));
            
            // A freshly loaded grid has no rows, so polling normally starts only once AddWatch
            // adds tags.
            if (watchGrid.HasItems)
            {
                theThread.Start();
            }
        }

        /// <summary>
        /// OnClosing aborts polling, so showing the window again starts a new thread. A Thread
        /// object cannot be restarted once it has run.
        /// </summary>
        private void WatchWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            if ((Visibility)this.Visibility == Visibility.Visible)
            {
                if (!firstOpen)
                {
                    //start new thread to continuously update values in the watch window
                    theThread = new Thread(new ThreadStart(updateWatchValues));

                    if (watchGrid.HasItems)
                    {
                        theThread.Start();
                    }
                }
            }
        }

        public void hardCloseWindow()
        {
            Close();
        }

        private ContextMenu makeContextMenu()
        {
            ContextMenu contextMenu = new ContextMenu();

            MenuItem deleteMenuItem = new MenuItem();
            deleteMenuItem.Header = "Delete";
            deleteMenuItem.Click += new RoutedEventHandler(RemoveWatch);
            contextMenu.Items.Add(deleteMenuItem);

            return contextMenu;
        }

        /// <summary>
        /// Selects the row under the mouse so the Delete menu item, which acts on SelectedItem,
        /// removes that row. A right click outside any row leaves the selection unchanged.
        /// </summary>
        private void watchWindow_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = new DataGridRow();

            //get the row that they right clicked on so that we can select it.
            var dep = VisualTreeHelper.GetParent(e.OriginalSource as UIElement) as UIElement;

            // Walks up the visual tree from the clicked element to the nearest DataGridRow, or to
            // null.
            while (dep != null && !(dep is DataGridRow))
                dep = VisualTreeHelper.GetParent(dep) as UIElement;
            row = dep as DataGridRow;

            if (row != null)
            {
                row.IsSelected = true;
                row.Focus();
            }
        }

        /// <summary>
        /// Takes DesignerItems, whose dt or at is added by itemType, and DefaultTags. Any other
        /// type is skipped. Polling is stopped while both lists change and restarted afterwards, so
        /// the reading loop never enumerates a list being modified.
        /// </summary>
        public void AddWatch(List<Object> tagobjects)
        {
            try
            {
                if (theThread != null)
                {
                    theThread.Abort();
                }

                if (continueReading)
                {
                    // stop the continueous running of the thread that updates the watchgrid values.
                    continueReading = false;

                    //when we add an item to watch, it will add the object to the grid, add the tagaddress to our our modbus watch list.
                    foreach (Object o in tagobjects)
                    {
                        //its initially a designer item, but once we grab it, we can get the object.
                        if (o.GetType().Name == "DesignerItem")
                        {
                            // Type names are compared exactly, so subclasses of these types do not
                            // match.
                            DesignerItem item = (DesignerItem)o;
                            if (item.itemType == "DataTagFlag")
                            {
                                // check to make sure we dont add duplicates
                                if (sharedList.Contains(item.dt))
                                {
                                    // Removing and then appending keeps a tag once in each list,
                                    // at the same index in both. A re-added tag moves to the end.
                                    watchGrid.Items.Remove(item.dt);
                                    sharedList.Remove(item.dt);
                                }
                                //add to the both list.

                                watchGrid.Items.Add(item.dt);
                                sharedList.Add(item.dt);
                            }

                            if (item.itemType == "AlarmTagFlag")
                            {
                                // check to make sure we dont add duplicates
                                if (sharedList.Contains(item.at))
                                {
                                    watchGrid.Items.Remove(item.at);
                                    sharedList.Remove(item.at);
                                }
                                //add to the both list.
                                watchGrid.Items.Add(item.at);
                                sharedList.Add(item.at);
                            }
                        }

                        // DefaultTags are added as they are; they are not wrapped in a
                        // DesignerItem.
                        if (o.GetType().Name == "DefaultTag")
                        {
                            // check to make sure we dont add duplicates
                            if (sharedList.Contains(o))
                            {
                                watchGrid.Items.Remove(o);
                                sharedList.Remove(o);
                            }
                            //add to the both list.
                            watchGrid.Items.Add(o);
                            sharedList.Add(o);
                        }

                    }

                    // start the continueous running of the thread that updates the watchgrid values.
                    continueReading = true;
                    //start new thread to continuously update values in the watch window
                    theThread = new Thread(new ThreadStart(updateWatchValues));
                    // A new Thread each time, because an aborted or finished thread cannot be
                    // started again.
                    theThread.Start();
                }
            }
            catch (Exception)
            {
                //if there is any type of exception, we will force close this window and reopen another.
                //this will save a lot of lines of error checking.
                this.Close();
            }
        }

        /// <summary>
        /// Removes the selected row from both lists together so their indexes stay paired.
        /// </summary>
        private void RemoveWatch(object sender, RoutedEventArgs e)
        {
            try
            {
                if (theThread != null)
                {
                    theThread.Abort();
                }

                if (continueReading)
                {
                    // stop the continuousness of the thread that updates the watch values.
                    continueReading = false;

                    //remove from our shared list and our local list, taking only the selected item from the grid.
                    Object item = watchGrid.SelectedItem;
                    watchGrid.Items.Remove(item);
                    sharedList.Remove(item);
                    continueReading = true;
                    
                    //start new thread to continuously update values in the watch window
                    theThread = new Thread(new ThreadStart(updateWatchValues));
                    theThread.Start();
                }
            }
            catch (Exception)
            {
                //if there is any type of exception, we will force close this window and reopen another.
                //this will save a lot of lines of error checking.
                this.Close();
            }
        }

        //this is a a subroutine that updates the values
        //since it cant write directly, we call a function in the main thread to write
        //the values, a delegate will do that.
        public delegate void ReadWatchValues();
        /// <summary>
        /// Runs on a background thread until continueReading is false, a TimeoutException occurs,
        /// or the thread is aborted. Values are stored on the tag objects and pushed to the grid on
        /// the UI thread.
        /// </summary>
        public void updateWatchValues()
        {
            while (continueReading)
            {
                try
                {
                    //reads every tag value in the sharedlist and update its value.
                    foreach (Object o in sharedList)
                    {
                        // check the type of each watched tag before reading it.
                        System.Type oType = o.GetType();
                        if (oType.Name == "DataTag")
                        {
                            Tag settag = (Tag)o;
                            // The case-sensitive match accepts only "BIT" and "Bit". Any other
                            // valueType is read as a holding register.
                            if (settag.valueType == "BIT" || settag.valueType == "Bit")
                            {
                                // The ID 1 passed here is matched in MBmaster_OnResponseData,
                                // which stores the reply in data and signals responseReceived.
                                data = null;
                                responseReceived.Reset();
                                MBMaster.ReadCoils(1, 1, Convert.ToUInt16(settag.sourceAddress), 1);
                                responseReceived.WaitOne();

                                // For a one-coil read the state is bit 0 of the first byte and the
                                // rest are zero. So 0 means off, 1 means on, and any other byte is
                                // shown as "Error".
                                int value1 = data[0];

                                if (value1 == 0)
                                {
                                    settag.readValue = "False";
                                }
                                else if(value1 == 1)
                                {
                                    settag.readValue = "True";
                                }
                                else
                                {
                                    settag.readValue = "Error";
                                }
                            }
                            else                            {
                                data = null;
                                responseReceived.Reset();
                                MBMaster.ReadHoldingRegister(1, 1, Convert.ToUInt16(settag.sourceAddress), 1);
                                responseReceived.WaitOne();

                                settag.readValue = ((data[0] << 8) | data[1]).ToString();
                            }
                        }
                        // Alarm tags are always read as a single coil, whatever their valueType.
                        if (oType.Name == "AlarmTag")
                        {
                            Tag settag = (Tag)o;
                            data = null;
                            responseReceived.Reset();
                            MBMaster.ReadCoils(1, 1, Convert.ToUInt16(settag.sourceAddress), 1);
                            responseReceived.WaitOne();

                            int value1 = data[0];

                            if (value1 == 0)
                            {
                                settag.readValue = "False";
                            }
                            else if (value1 == 1)
                            {
                                settag.readValue = "True";
                            }
                            else
                            {
                                settag.readValue = "Error";
                            }
                        }
                    }

                    //update the watchgrid on the main thread
                    watchGrid.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ReadWatchValues(writeWatchValues));
                }
                catch (Exception ce)
                {
                    // Only a timeout ends the loop. Any other exception is ignored and the loop
                    // polls again at once. A ThreadAbortException is rethrown at the end of the
                    // catch by the runtime.
                    if (ce is TimeoutException)
                    {
                        break;
                    }
                }
            }
        }


        //this writes the new values to the watchgrid.
        private void writeWatchValues()
        {
            // The grid rows and sharedList hold the same objects, so index i refers to the same
            // tag in both.
            for (int i = 0; i < sharedList.Count; i++)
            {
                System.Type oType = sharedList[i].GetType();
                if (oType.Name == "DataTag")
                {
                    Tag settag = (Tag)sharedList[i];
                    //update new watch values.
                    ((Tag)watchGrid.Items[i]).readValue = settag.readValue;
                }
                else if (oType.Name == "AlarmTag")
                {
                    // updated so that the alarm tag state is visible in the grid.
                    Tag settag = (Tag)sharedList[i];
                    //update new watch values.
                    ((Tag)watchGrid.Items[i]).readValue = settag.readValue;
                }
                else if (oType.Name == "DefaultTag")
                {
                    // updated so that the default tag state is visible in the grid.
                    Tag settag = (Tag)sharedList[i];
                    //update new watch values.
                    ((Tag)watchGrid.Items[i]).readValue = settag.readValue;
                }
            }

            //refresh the content of the grid.
            this.watchGrid.Items.Refresh();
        }

        //when we close the window, it will hide itself
        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing only hides the window, including when it comes through hardCloseWindow. The
            // grid contents and the shared list survive for the next Show.
            if (theThread != null)
            {
                theThread.Abort();
            }
            firstOpen = false;
            Hide();

            e.Cancel = true;
        }

        // the functions below handle the modbus events.
        private void MBmaster_OnResponseData(ushort ID, byte unit, byte function, byte[] values)
        {
            // Modbus events can arrive on another thread. Invoke blocks that thread until data has
            // been stored on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Master.ResponseData(MBmaster_OnResponseData), new object[] { ID, unit, function, values });
                return;
            }

            //decide which sort of packet to expect
            switch (ID)
            {
                // Replies with an unknown ID are ignored and data keeps its last value.
                default:
                    return;
                case 1:
                    //1=Read Coil
                    data = values;
                    break;
                case 2:
                    //2=Read Discrete Inputs
                    data = values;
                    break;
                case 3:
                    //3=Read Holding Registers
                    data = values;
                    break;
                case 4:
                    //4=Read Input Registers
                    data = values;
                    break;
                case 5: case 6: case 8: case 7:
                    //5=Force single coil
                    //6=Preset single register
                    //7=Read exception status (serial only)
                    //8=Diagnostics (serial only)
                    break;
            }
            responseReceived.Set();
        }

        /// <summary>
        /// Codes 6 to 9 show only the prefix. 253 to 255 are not Modbus exception codes; here they
        /// report connection state.
        /// </summary>
        private void MBmaster_OnException(ushort id, byte unit, byte function, byte exception)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Master.ExceptionData(MBmaster_OnException), new object[] { id, unit, function, exception });
                return;
            }
            string message = "Modbus says error: ";
            switch (exception)
            {
                case 1: message += "Illegal function!"; break;
                case 2: message += "Illegal data adress!"; break;
                case 3: message += "Illegal data value!"; break;
                case 4: message += "Slave device failure!"; break;
                case 5: message += "Acknowledge!"; break;
                case 6: break;
                case 7: break;
                case 8: break;
                case 9: break;
                case 10: message += "Gateway path unavailable!"; break;
                case 255: message += "Slave timed out!"; break;
                case 254: message += "Connection is lost!"; break;
                case 253: message += "Not connected!"; break;
            }
            //show the exception
            MessageBox.Show(this, message, "Modbus slave exception");
            responseReceived.Set();
        }
    }
}
