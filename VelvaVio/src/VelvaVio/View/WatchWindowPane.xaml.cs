using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using BelviLia;
using Modbus.Device;
using System.IO.Ports;
using VelvaVio.View.DesignerCanvas;

namespace VelvaVio.View
{

    public partial class WatchWindowPane : UserControl
    {
        //variables
        ModbusTCP.Master MBMaster;
        PCCIV_NodeManager NMtoUse;
        FSCNodeManager fscNMtoUse;
        List<object> sharedList = new List<object>();
        byte[] data;
        bool IsSerial = true;
        Thread theThread;
        bool continueReading = true;
        bool firstOpen = true;
        // A dispatch timer
        DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// The reading thread starts only if tags are already in the grid; otherwise AddWatch
        /// starts it. No handlers are set up when no serial port is found.
        /// </summary>
        public WatchWindowPane(PCCIV_NodeManager newNM)
        {
            // Set up a timer
            timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            timer.Tick += timer_Tick;
            //get passed node manager, set the local one to that, and determine what type of connection we are using
            NMtoUse = newNM;
            IsSerial = NMtoUse.IsSerial;
            if (!(IsSerial) && NMtoUse.ModbusMaster != null)
            {
                MBMaster = NMtoUse.ModbusMaster;
            }
            if (IsSerial)
            { 
                //create the serial master
                if (!NMtoUse.EXActive && NMtoUse.SerialMaster == null)
                {
                    if (NMtoUse.examinerPort == null)
                    {
                        if (NMtoUse.examinerPort == null) //keep trying to find the port it may not initialize correctly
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
                        NMtoUse.SerialMaster = ModbusSerialMaster.CreateRtu(NMtoUse.examinerPort);
                    }
                }
            }
            //create the Modbus TCP master
            else
            {
                // The TCP master is created only when the node manager supplied none.
                if (MBMaster == null)
                {
                    MBMaster = new ModbusTCP.Master(VelvaVio.Properties.Settings.Default.ControllerAddress, 1502);
                }
                MBMaster.OnException += new ModbusTCP.Master.ExceptionData(MBmaster_OnException); //add event handler for when the master does not get the right response
            }
            
            //we are connected and can display this window.
            if (!IsSerial || NMtoUse.examinerPort != null)
            {
                this.MouseRightButtonDown += watchWindow_MouseRightButtonDown;
                this.IsVisibleChanged += WatchWindow_IsVisibleChanged;
                this.ContextMenu = makeContextMenu();
                //display on screen
                InitializeComponent();
                
                //create new thread to read updated values of all the orders
                Thread t = new Thread(updateWatchValues);
                theThread = t;
                if (watchGrid.HasItems) //if we have already added tags in the past let's go ahead and start reading those off (should not happen)
                {
                    theThread.Start();
                }
            }
            else
            {
                InitializeComponent();
            }
        }
		/// <summary>
		/// Setup for an FSC node manager; the window is only built when a connection exists, either
		/// already present or chosen in the selection dialog.
		/// </summary>
		public WatchWindowPane(FSCNodeManager newNM)
        {
            // Set up a timer
            timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            timer.Tick += timer_Tick;
            fscNMtoUse = newNM;

            //if we are not using examiner we need to establish the connections
            if (!fscNMtoUse.checkForExaminer())
            {
                VelvaVio.FSCBufferObjects.FSCSelectForm sel = new VelvaVio.FSCBufferObjects.FSCSelectForm();

                // The dialog may not appear when a connection is already open; only a true result
                // replaces the connection.
                if (sel.ShowDialogIfNeeded(true,false) == true)
                {
                    fscNMtoUse.Connection = sel.SelectedConnection;
                }
            }

            //we are connected and can display this window.
            if (fscNMtoUse.Connection != null)
            {
                this.MouseRightButtonDown += watchWindow_MouseRightButtonDown;
                this.IsVisibleChanged += WatchWindow_IsVisibleChanged;
                this.ContextMenu = makeContextMenu();
                //display on screen
                InitializeComponent();
                
                //create new thread to read updated values of all the orders
                Thread t = new Thread(updateWatchValues);
                theThread = t;
                if (watchGrid.HasItems) //if we have already added tags in the past let's go ahead and start reading those off (should not happen)
                {
                    theThread.Start();
                }
            }
        }

        /// <summary>
        /// Hiding stops reading and frees the connection; showing again rebuilds it and starts a
        /// new thread, except on the first visibility change, which only clears firstOpen.
        /// </summary>
        private void WatchWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVis = (bool)e.NewValue;

            if (NMtoUse != null)
            {
                if (NMtoUse.Nodes.Count > 0) //if we see it show the watch window
                {
                    //create the connection again, and start back up the thread that will update the watch window
                    if ((bool)e.NewValue && firstOpen==false)
                    {
                        if (!IsSerial && NMtoUse.ModbusMaster != null)
                        {
                            MBMaster = NMtoUse.ModbusMaster;
                        }
                        //create the serial master if we are using it
                        if (IsSerial)
                        {
                            if (!NMtoUse.EXActive && NMtoUse.SerialMaster == null)
                            {
                                if (NMtoUse.examinerPort == null)
                                {
                                    if (NMtoUse.examinerPort == null) //keep trying to find the port it may not initialize correctly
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
                                    NMtoUse.SerialMaster = ModbusSerialMaster.CreateRtu(NMtoUse.examinerPort);
                                }
                            }
                        }
                        continueReading = true;//start reading the order again
                        NMtoUse.WWActive = true;

                        //create new thread to read updated values of all the orders
                        Thread t = new Thread(updateWatchValues);
                        theThread = t;
                        if (watchGrid.HasItems) //if we have already added tags in the past let's go ahead and start reading those off (should not happen)
                        {
                            theThread.Start();
                        }
                    }
                    else
                    {
                        firstOpen = false;
                    }

                    //kill the connection, and abort the thread so it stops reading from nodes
                    if (!((bool)e.NewValue))
                    {
                        continueReading = false; //stop reading from the nodes
                        NMtoUse.WWActive = false;
                        // Gives the reading loop time to see continueReading and leave its current
                        // transaction before the thread is aborted.
                        Thread.Sleep(250); //wait until the reading is done
                        //if we put a breakpoint in the while loop there might be some values that are not read, we need to kill them
                        if (theThread != null)
                        {
                            theThread.Abort();
                        }

                        // When EXActive is set the port and serial master are left open for that
                        // use and not closed here.
                        if (!NMtoUse.EXActive)
                        {
                            if (NMtoUse.examinerPort != null) //close up the port and serial master
                            {
                                NMtoUse.examinerPort.Close(); //for some reason if you send this to a thread it automatically causes an unhandled exception...
                                NMtoUse.examinerPort = null;
                            }
                            if (NMtoUse.SerialMaster != null)
                            {
                                NMtoUse.SerialMaster.Dispose();
                                NMtoUse.SerialMaster = null;
                            }
                        }

                        //release the llock to the com port from the node manager
                        if (NMtoUse != null)
                        {
                            // Releases the node manager's com port lock in case the reader was
                            // aborted between Wait and TryRelease.
                            NMtoUse.CommSem.TryRelease();
                        }
                    }
                }
            }

            if (fscNMtoUse != null)
            {
                if (fscNMtoUse.Nodes.Count > 0) //if we see it show the watch window
                {
                    //create the connection again, and start back up the thread that will update the watch window
                    if ((bool)e.NewValue && firstOpen == false)
                    {
                        //if we are not using examiner we need to establish the connections
                        if (!fscNMtoUse.checkForExaminer())
                        {
                            VelvaVio.FSCBufferObjects.FSCSelectForm sel = new VelvaVio.FSCBufferObjects.FSCSelectForm();
                            bool? res = sel.ShowDialogIfNeeded(true,false);

                            //if this will not show then they have at least one open connection, if the connection was closed we need to reassign it 
                            if (res == true)
                            {
                                fscNMtoUse.Connection = sel.SelectedConnection;
                            }
                        }

                        continueReading = true;//start reading the order again

                        //create new thread to read updated values of all the orders
                        Thread t = new Thread(updateWatchValues);
                        theThread = t;
                        if (watchGrid.HasItems) //if we have already added tags in the past let's go ahead and start reading those off (should not happen)
                        {
                            theThread.Start();
                        }
                    }
                    else
                    {
                        firstOpen = false;
                    }

                    //kill the connection, and abort the thread so it stops reading from nodes
                    if (!((bool)e.NewValue))
                    {
                        continueReading = false; //stop reading from the nodes
                        Thread.Sleep(250); //wait until the reading is done
                        //if we put a breakpoint in the while loop there might be some values that are not read, we need to kill them
                        if (theThread != null)
                        {
                            theThread.Abort();
                        }

                        // A connection in use by the examiner stays open; only one opened for this
                        // window is closed.
                        if (!fscNMtoUse.checkForExaminer()) //if we are specifically using examiner we need to not kill the connection
                        {
                            if (fscNMtoUse.Connection != null) //if the connection is open close it
                            {
                                fscNMtoUse.Connection.Close();
                                fscNMtoUse.Connection = null;
                            }
                        }
                    }
                }
            }
        }

        //returns a context menu to have the button say "Delete"
        private ContextMenu makeContextMenu()
        {
            ContextMenu menu = new ContextMenu();
            MenuItem deleteMenu = new MenuItem();
            deleteMenu.Header = "Delete";
            deleteMenu.Click += RemoveWatch;
            menu.Items.Add(deleteMenu);

            return menu;
        }

        //highlight the watch window we right clicked on
        private void watchWindow_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = new DataGridRow();
            UIElement source = VisualTreeHelper.GetParent(e.OriginalSource as UIElement) as UIElement;

            while (source != null && !(source is DataGridRow))
            {
                source = VisualTreeHelper.GetParent(source) as UIElement;
            }

            row = source as DataGridRow;
            if (row != null)
            {
                row.IsSelected = true;
                row.Focus();
            }
        }

        //add the tags to watch to the window
        public void AddWatch(List<object> tagobjects)
        {
            try
            {
                //stop reading with this thread
                continueReading = false;

                if (NMtoUse != null)
                {
                    NMtoUse.WWActive = false;
                }
                //wait till thread is done running
                Thread.Sleep(1000);

                foreach(object o in tagobjects)
                {
                    // Types are matched by name, so only DesignerItem and DefaultTag objects are
                    // accepted; anything else is ignored.
                    if(o.GetType().Name == "DesignerItem")
                    {
                        DesignerItem x = (DesignerItem) o;
                        if(x.itemType == "DataTagFlag")
                        {
                            if (sharedList.Contains(x.dt))
                            {
                                watchGrid.Items.Remove(x.dt);
                                sharedList.Remove(x.dt);
                            }
                            watchGrid.Items.Add(x.dt);
                            sharedList.Add(x.dt);
                        }
                        else if(x.itemType == "AlarmTagFlag")
                        {
                            if (sharedList.Contains(x.at))
                            {
                                watchGrid.Items.Remove(x.at);
                                sharedList.Remove(x.at);
                            }
                            watchGrid.Items.Add(x.at);
                            sharedList.Add(x.at);
                        }
                    }
                    else if(o.GetType().Name == "DefaultTag")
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

                //start reading again
                continueReading = true;
                if (NMtoUse != null)
                {
                    NMtoUse.WWActive = true;
                }
                //if our thread is dead recreate it
                if (theThread == null)
                {
                    Thread t = new Thread(updateWatchValues);
                    theThread = t;
                    theThread.Start();
                }
                else
                {
                    //if it is no longer alive replace it
                    if (!theThread.IsAlive)
                    {
                        theThread = new Thread(updateWatchValues);
                        theThread.Start();
                    }
                }
            }
            catch(Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("AddWatch failed: " + ex);
                continueReading = true;
                if (NMtoUse != null)
                {
                    NMtoUse.WWActive = true;
                }
                if(NMtoUse != null && !IsSerial)
                {
                    MBMaster.disconnect();
                }
            }
        }

        //remove a tag from the watch window
        private void RemoveWatch(object sender, RoutedEventArgs e)
        {
            try
            {
                // continueReading doubles as a guard, so a second Delete while one is in progress
                // does nothing.
                if (continueReading == true) //if we aren't already removing something
                {
                    continueReading = false;
                    if (NMtoUse != null)
                    {
                        NMtoUse.WWActive = false;
                    }
                    // Shorter wait than AddWatch; the loop checks continueReading only before each
                    // read.
                    Thread.Sleep(50);

                    object pass = watchGrid.SelectedItem;
                    watchGrid.Items.Remove(pass);
                    // Removing by reference keeps sharedList and the grid items in the same order.
                    sharedList.Remove(pass);

                    continueReading = true;
                    if (NMtoUse != null)
                    {
                        NMtoUse.WWActive = true;
                    }

                    //if our thread is dead recreate it
                    if (theThread == null)
                    {
                        Thread t = new Thread(updateWatchValues);
                        theThread = t;
                        theThread.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                if (NMtoUse != null && !IsSerial)
                {
                    MBMaster.disconnect();
                }
            }

        }

        public delegate void ReadWatchValues();

        //reads values from sharedList and writes them to the watch window
        public void updateWatchValues()
        {
            int counter = 0;
            // This loop never exits on its own; it runs until the thread is aborted on hide. While
            // continueReading is false it spins without sleeping.
            while (true)
            {
                //used to stop reading 
                if (continueReading == true)
                {
                    try
                    {
                        if (NMtoUse != null && NMtoUse.Nodes.Count > 0)
                        {
                            //go through the Tag nodes in sharedlist
                            foreach (var item in sharedList)
                            {
                                if (item.GetType().Name == "Tag")
                                {
                                    Tag item_tag = (Tag)item;

                                    if (item_tag.valueType == "BIT" || item_tag.valueType == "Bit") //writing to a bit (coil)
                                    {
                                        // 255 is a sentinel that survives only if no read result
                                        // is assigned, and it then shows as "Error".
                                        int newVal = 255;
                                        ushort address = Convert.ToUInt16(item_tag.sourceAddress);
                                        // Source addresses are 1-based on the tag while the wire
                                        // offset is 0-based; the check keeps address 0 from
                                        // wrapping to 65535.
                                        if (address > 0)
                                        {
                                            address--;
                                        }
                                        //read from the node
                                        if (IsSerial)
                                        {
                                            if(continueReading == false)
                                            {
                                                break;
                                            }
                                            NMtoUse.CommSem.Wait();
                                            // Unit id 17, one coil; the Tag address is 1-based, so
                                            // address 1 reads coil offset 0 and address 0 also
                                            // reads offset 0.
                                            bool[] values;
                                            try
                                            {
                                                values = NMtoUse.SerialMaster.ReadCoils(17, address, 1);
                                            }
                                            finally
                                            {
                                                NMtoUse.CommSem.TryRelease();
                                            }
                                            if (!values[0])
                                            {
                                                newVal = 0;
                                            }
                                            if (values[0])
                                            {
                                                newVal = 1;
                                            }

                                        }
                                        else
                                        {
                                            byte[] values = null;
                                            if (continueReading == false)
                                            {
                                                break;
                                            }
                                            MBMaster.ReadCoils(0, 17, address, 1, ref values);
                                            newVal = values[0];
                                        }

                                        //output for the tag
                                        if (newVal == 0)
                                        {
                                            item_tag.readValue = "False";
                                        }
                                        else if (newVal == 1)
                                        {
                                            item_tag.readValue = "True";
                                        }
                                        else
                                        {
                                            item_tag.readValue = "Error";
                                        }
                                    }
                                    else //writing to a holding register
                                    {
                                        string newVal = "";
                                        ushort address = Convert.ToUInt16(item_tag.sourceAddress);
                                        if (address > 0)
                                        {
                                            address--;
                                        }
                                        //read from the node
                                        if (IsSerial)
                                        {
                                            if (continueReading == false)
                                            {
                                                break;
                                            }
                                            NMtoUse.CommSem.Wait();
                                            // Unlike the TCP branch, the serial master already
                                            // returns a ushort, so no byte order handling is
                                            // needed here.
                                            ushort[] values;
                                            try
                                            {
                                                values = NMtoUse.SerialMaster.ReadHoldingRegisters(17, address, 1);
                                            }
                                            finally
                                            {
                                                NMtoUse.CommSem.TryRelease();
                                            }
                                            newVal = values[0].ToString();

                                        }
                                        else
                                        {
                                            byte[] values = null;
                                            if (continueReading == false)
                                            {
                                                break;
                                            }
                                            MBMaster.ReadHoldingRegister(1, 17, address, 1, ref values);
                                            // The TCP master returns the register as big-endian
                                            // bytes, so they are reversed before BitConverter on a
                                            // little-endian machine; bytes 0x01,0x2C become 300.
                                            Array.Reverse(values);
                                            int converted = BitConverter.ToUInt16(values, 0);
                                            newVal = converted.ToString();
                                        }

                                        //output for the tag
                                        item_tag.readValue = convert(item_tag, newVal);
                                    }
                                }
                            }

                            // Values are written into the Tag objects on this thread and only
                            // copied to the grid rows on the UI thread at Background priority.
                            watchGrid.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ReadWatchValues(writeWatchValues));
                        }

                        if (fscNMtoUse != null && fscNMtoUse.Nodes.Count > 0)
                        {
                            foreach (var item in sharedList)
                            {
                                Type itemType = item.GetType();

                                if (itemType.Name == "Tag")
                                {
                                    Tag item_tag = (Tag)item;

                                    if (item_tag.valueType == "BIT" || item_tag.valueType == "Bit") //writing to a bit (coil)
                                    {
                                        int newVal = 255;
                                        ushort address = Convert.ToUInt16(item_tag.sourceAddress);

                                        if (address > 0)
                                        {
                                            address--;
                                        }

                                        if (continueReading == false)
                                        {
                                            break;
                                        }
                                        // This connection is given the raw 1-based sourceAddress,
                                        // not the decremented address computed above.
                                        int reg = fscNMtoUse.Connection.ReadCoil(Convert.ToInt32(item_tag.sourceAddress)); //get the value being read
                                        newVal = reg;

                                        //output for the tag
                                        if (newVal == 0)
                                        {
                                            item_tag.readValue = "False";
                                        }
                                        else if (newVal == 1)
                                        {
                                            item_tag.readValue = "True";
                                        }
                                        else
                                        {
                                            item_tag.readValue = "Error";
                                        }
                                    }
                                    else //writing to a holding register
                                    {
                                        string newVal = "";
                                        ushort address = Convert.ToUInt16(item_tag.sourceAddress);

                                        if (address > 0)
                                        {
                                            address--;
                                        }

                                        if (continueReading == false)
                                        {
                                            break;
                                        }
                                        // As with coils, the connection is read with the
                                        // undecremented sourceAddress.
                                        newVal = fscNMtoUse.Connection.ReadReg(Convert.ToInt32(item_tag.sourceAddress)).ToString();

                                        //output for the tag
                                        item_tag.readValue = convert(item_tag, newVal);
                                    }
                                }
                                else if (itemType.Name == "AlarmTag")
                                {
                                    // AlarmTag items are cast to Tag here, so AlarmTag must be a
                                    // Tag for this to succeed.
                                    Tag item_tag = (Tag)item;

                                    int reg = fscNMtoUse.Connection.ReadCoil(Convert.ToInt32(item_tag.sourceAddress)); //get the value being read

                                    //output for the tag
                                    if (reg == 0)
                                    {
                                        item_tag.readValue = "False";
                                    }
                                    else if (reg == 1)
                                    {
                                        item_tag.readValue = "True";
                                    }
                                    else
                                    {
                                        item_tag.readValue = "Error";
                                    }
                                }
                                else if (itemType.Name == "DefaultTag") //we need to find what address the default tag has on the object sheet
                                {
                                    Tag item_tag = (Tag)item;

                                    string tagAddress = item_tag.findAddress();

                                    //once we have the address we can read from the node
                                    if (tagAddress.Trim().StartsWith("4")) //holding registers
                                    {
                                        string newAddress = tagAddress.Trim();

                                        //only take the last 5 digits as this is the actual address, there are some that 
                                        //have extra digits at the beginning
                                        newAddress = newAddress.Substring(newAddress.Length - 5, 5);

                                        int val = fscNMtoUse.Connection.ReadReg(Convert.ToInt32(newAddress)); //how to read a holding register

                                        item_tag.readValue = val.ToString();

                                        // The trimmed address and a new valueType are written
                                        // back, so later passes and the grid show the resolved
                                        // address.
                                        item_tag.sourceAddress = newAddress;

                                        item_tag.valueType = "Register";
                                    }
                                    else //coils
                                    {
                                        string newAddress = tagAddress.Trim();

                                        //only take the last 5 digits as this is the actual address, there are some that 
                                        //have extra digits at the beginning
                                        newAddress = newAddress.Substring(newAddress.Length - 5, 5);

                                        int val = fscNMtoUse.Connection.ReadCoil(Convert.ToInt32(newAddress)); //how to read a coil

                                        item_tag.sourceAddress = newAddress;

                                        item_tag.valueType = "Coil";

                                        //treat it label as a bit
                                        if (val == 0)
                                        {
                                            item_tag.readValue = "False";
                                        }
                                        else if (val == 1)
                                        {
                                            item_tag.readValue = "True";
                                        }
                                        else
                                        {
                                            item_tag.readValue = "Error";
                                        }
                                    }
                                }
                            }

                            watchGrid.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ReadWatchValues(writeWatchValues));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Timeouts, IO and invalid operation errors are treated as a lost link:
                        // while counter is above zero the loop waits and retries, otherwise every
                        // row is marked "?". counter starts at 0, so the first such error marks
                        // the rows at once.
                        if (ex is TimeoutException || ex is System.IO.IOException || ex is System.InvalidOperationException) //same as in nodemanager
                        {
                            if (counter > 0)
                            {
                                counter--;
                                Thread.Sleep(200);
                            }
                            else
                            {
                                watchGrid.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ReadWatchValues(writeCommLostValues));
                                Thread.Sleep(200);
                            }
                        }
                        else
                        {
                            // Any other exception tears the link down so the next show rebuilds
                            // it.
                            if (NMtoUse != null) //we want the instant the node is disconnected
                            {
                                if (IsSerial)
							    {
								    // Gives an in-flight serial transaction time to finish before
								    // the port is closed.
								    Thread.Sleep(250);
								    if (!NMtoUse.EXActive)
								    {
									    if (NMtoUse.examinerPort != null) //close up the port and serial master
									    {
										    NMtoUse.examinerPort.Close(); //for some reason if you send this to a thread it automatically causes an unhandled exception...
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
								    MBMaster.disconnect();
							    }
                            }
							if (fscNMtoUse != null)
                            {
                                Thread.Sleep(250);

                                if(fscNMtoUse.Connection != null && !fscNMtoUse.Connection.isClosed) //close the connection
                                {
                                    fscNMtoUse.Connection.Close();
                                    fscNMtoUse.Connection = null;
                                }
                            }
                        }
                    }
                }
            }
        }

        //redraw values to the window
        private void writeWatchValues()
        {
            // Copies each Tag's value into the grid row that holds the same object, if this
            // pane's grid has one.
            for (int i = 0; i < sharedList.Count; i++)
            {
                if (sharedList[i].GetType().Name == "Tag")
                {
                    Tag item_tag = (Tag)sharedList[i];
                    int row = watchGrid.Items.IndexOf(item_tag);
                    if (row >= 0)
                    {
                        ((Tag)watchGrid.Items[row]).readValue = item_tag.readValue;
                    }
                }
            }
            // if the timer is already running, let it tick
            if (!timer.IsEnabled)
                timer.Start();
        }

        // When timer expires, you update the text part
        void timer_Tick(object sender, EventArgs e)
        {
            // Stop the timer to avoid timer ticking while updating the item  
            timer.Stop();
            watchGrid.Items.Refresh();
        }


        //helper function to assist in the address implementation of examiner, takes in a tag and the new value of the tag and checks the
        //conditions of the tag and outputs the readValue of the tag
        private string convert(Tag item, string newVal)
        {
            if (item.internalType != "BIT" && item.internalType != "Bit") //only need to convert non bit values
            {

                //create string for negatives
                string negative = "";
                //remove the negative sign if it is there, the decimal points do not put it off
                if (newVal.Contains('-'))
                {
                    negative = "-";
                    // The sign is taken off so the length checks count only digits, and it is put
                    // back after the decimal point is placed.
                    newVal = newVal.Remove(newVal.IndexOf('-'), 1);
                }
                // Branches on internalDecPt but splits on defaultTagDecPt; with 2 decimals,
                // "12345" becomes "123.45" and "5" is padded to "0.05".
                if (item.internalDecPt != 0) //if there are decimals make it decimal still need to account
                {
                    if (newVal.Length > item.defaultTagDecPt) //doesn't need leading zeroes etc
                    {
                        string first = newVal.Substring(0, newVal.Length - item.defaultTagDecPt);
                        string second = newVal.Substring(newVal.Length - item.defaultTagDecPt, item.defaultTagDecPt);
                        newVal = first + "." + second;
                    }
                    else //pad with zeros or cut off 
                    {
                        string second = newVal;
                        if (second.Length < item.defaultTagDecPt) //pad with zeros
                        {
                            for (int i = second.Length; i < item.defaultTagDecPt; i++)
                            {
                                newVal = "0" + newVal;
                            }
                        }
                        newVal = "0." + newVal;
                    }
                    //change the text from the address converted to a string
                    newVal = negative + newVal;
                }
                else //update the tag to have correct decimal points
                {
                    // A value with no '.' is left as read.
                    if (newVal.IndexOf('.') >= 0 && (newVal.Length - newVal.IndexOf('.') - 1) < item.defaultTagDecPt) //if they don't have the correct decimal points if they have too much or no decimal points
                    //we can ignore this because it will get set on the console anyway
                    {
                        // Moves an existing decimal point so exactly defaultTagDecPt digits follow
                        // it, for example "1.5" with 2 becomes ".15".
                        newVal = newVal.Remove(newVal.IndexOf('.'), 1);
                        newVal = newVal.Insert(newVal.Length - item.defaultTagDecPt, ".");
                    }

                    //change the text from the address converted to a string
                    newVal = negative + newVal;
                }
                return newVal;
            }
            else
            {
                return newVal;
            }
        }

        //will set all the tags in the watch window to "?"
        private void writeCommLostValues()
        {
            for (int i = 0; i < sharedList.Count; i++)
            {
                if (sharedList[i].GetType().Name == "Tag")
                {
                    Tag item_tag = (Tag)sharedList[i];
                    int row = watchGrid.Items.IndexOf(item_tag);
                    if (row >= 0)
                    {
                        ((Tag)watchGrid.Items[row]).readValue = "?";
                    }
                }
            }
            // if the timer is already running, let it tick
            if (!timer.IsEnabled)
                timer.Start();
        }

        private void MBmaster_OnResponseData(ushort ID, byte unit, byte function, byte[] values)
        {
            // Response data may arrive on a network thread; the call is marshalled to the UI
            // thread so data is only set there.
            if (!this.Dispatcher.CheckAccess()) // CheckAccess returns true if you're on the dispatcher thread
            {
                this.Dispatcher.Invoke(new ModbusTCP.Master.ResponseData(MBmaster_OnResponseData), ID, unit, function, values); // Invoking the same method
                return; // return from the method, because the job was done by the main thread.
            }
            // switch according to request id 
            switch (ID)
            {
                case 1:
                    data = values;
                    break;
                case 2:
                    data = values;
                    break;
                case 3:
                    data = values;
                    break;
                case 4:
                    data = values;
                    break;
                case 5:
                    break;
                case 6:
                    break;
                case 7:
                    break;
                case 8:
                    break;
                default:
                    break;
            }
        }

        //error handling
        private void MBmaster_OnException(ushort id, byte unit, byte function, byte exception)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new ModbusTCP.Master.ExceptionData(MBmaster_OnException), id, unit, function, exception);
                return;
            }
            string exc = "Modbus says error: ";
            switch (exception)
            {
                case ModbusTCP.Master.excIllegalFunction:
                    exc += "Illegal function!";
                    break;
                case ModbusTCP.Master.excIllegalDataAdr:
                    exc += "Illegal data adress!";
                    break;
                case ModbusTCP.Master.excIllegalDataVal:
                    exc += "Illegal data value!";
                    break;
                case ModbusTCP.Master.excSlaveDeviceFailure:
                    exc += "Slave device failure!";
                    break;
                case ModbusTCP.Master.excAck:
                    exc += "Acknowledge!";
                    break;
                case ModbusTCP.Master.excGatePathUnavailable:
                    exc += "Gateway path unavailable!";
                    break;
                case ModbusTCP.Master.excExceptionTimeout:
                    exc += "Slave timed out!";
                    break;
                case ModbusTCP.Master.excExceptionConnectionLost:
                    exc += "Connection is lost!";
                    break;
                case ModbusTCP.Master.excExceptionNotConnected:
                    exc += "Not connected!";
                    break;
            }

            MessageBox.Show(Application.Current.MainWindow, exc, "Modbus slave exception");
        }
    }
}
