/*
 * Picks the single FSC that later work talks to, either without showing the window or through the
 * list dialog. The ShowDialogIfNeeded methods count USB-attached units. With none, they fall back
 * to the serial ports found when the form was built. With one, they open it directly and check its
 * firmware. With more, they show the dialog. While the dialog is open, the load handler opens a
 * connection per USB unit, the selection handler keeps or rejects one, and OK or Cancel closes the
 * connections that were not kept. After a true result, callers read SelectedConnection or
 * SelectedPort, depending on which path succeeded.
 */
using BelviLia;
using VelvaVio.FSCBufferObjects.Exceptions;
using SolreNia;
using SerialAlt;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CompareVar = BelviLia.CompareVariables;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Interaction logic for FSCSelectForm.xaml
    /// </summary>
    public partial class FSCSelectForm : Window
    {
        #region Fields and Properties

        /// <summary>
        /// Set directly when exactly one USB unit is attached, or by the list selection handler. It
        /// is reset to null whenever a memory map mismatch rejects the unit, so callers must check
        /// it for null.
        /// </summary>
        public FSCConnection SelectedConnection;

        //Add 2.0 ports to the list
        private Dictionary<string, SerialPort> FSC2s = SolreNia.SyreDorSerial.FindSerialPorts();
        /// <summary>
        /// Values of FSC2s copied in the constructor, so that index 0 can be taken when exactly one
        /// serial port exists.
        /// </summary>
        private List<SerialPort> m_portList = new List<SerialPort>();
        /// <summary>
        /// Assigned only on the path with no USB units and exactly one serial port. On that path
        /// SelectedConnection is left untouched, so a true result can mean either property holds
        /// the choice.
        /// </summary>
        public SerialPort SelectedPort { get; private set; }

        #endregion Fields and Properties

        #region Constructors

        public FSCSelectForm()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            InitializeComponent();

            // Copies each found serial port into m_portList. With one entry, dictionary order does
            // not matter for the index 0 lookup.
            FSC2s.ToList().ForEach(delegate(KeyValuePair<string, SerialPort> pair)
            {
                m_portList.Add(pair.Value);
            });
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns false after showing a message when no unit is usable. It returns true when one
        /// unit settles the choice without the dialog, and otherwise returns the dialog's own
        /// result. The only firmware check here is FirmVer &gt;= 2; memory map and product code are
        /// not compared.
        /// </summary>
        public bool? ShowDialogIfNeededEdit(bool readorWrite)
        {
            string[] attachedFSCs = UsbCsWrapper.ListAttachedFSCsByUSBSN();
            switch (attachedFSCs.Length)
            {
                case 0:
                    {
                        switch (FSC2s.Count)
                        {
                            case 0:
                                {
                                    System.Windows.MessageBox.Show("Please connect a FSC and try again", "No FSC Available", MessageBoxButton.OK);
                                    return false;
                                }
                            case 1:
                                {
                                    // Zero USB units and one serial port: that port is chosen
                                    // without opening any connection.
                                    SelectedPort = m_portList[0];
                                    return true;
                                }
                            default:
                                {
                                    // Several serial ports and no USB unit: the decision is left
                                    // to the dialog.
                                    return ShowDialog();
                                }
                        }
                    }
                case 1:
                    {
                        try
                        {
                            // Building the connection talks to the device, so any failure in it or
                            // in reading FirmVer lands in the catch below, which shows the message
                            // and returns false.
                            SelectedConnection = new FSCConnection(new ModbusAscii(new UsbCsWrapper(attachedFSCs[0])));
                            if (SelectedConnection.FirmVer>=2)
                                return true;
                            else
                            {
                                System.Windows.MessageBox.Show("This FSC is using pre-release firmware.  This is a big problem, call for support.", "Bad Firmware", MessageBoxButton.OK);
                                return false;
                            }
                        }
                        catch (Exception e)
                        {
                            System.Windows.MessageBox.Show(e.Message, "No FSC Available", MessageBoxButton.OK);
                            return false;
                        }
                    }
                default:
                    {
                        return ShowDialog();
                    }
            }
        }

        /// <summary>
        /// comp chooses which constant set the unit is checked against: CompareVar when true,
        /// GlobalVariables when false. readorWrite true enforces both the memory map and product
        /// code checks. With readorWrite false, both checks are skipped, so a unit with firmware 2
        /// or later is accepted even if its memory map differs.
        /// </summary>
        public bool? ShowDialogIfNeeded(bool readorWrite, bool comp)
        {
            string[] attachedFSCs = UsbCsWrapper.ListAttachedFSCsByUSBSN();
            switch (attachedFSCs.Length)
            {
                case 0:
                    {
                        switch (FSC2s.Count)
                        {
                            case 0:
                                {
                                    System.Windows.MessageBox.Show("Please connect a FSC and try again", "No FSC Available", MessageBoxButton.OK);
                                    return false;
                                }
                            case 1:
                                {
                                    SelectedPort = m_portList[0];
                                    return true;
                                }
                            default:
                                {
                                    return ShowDialog();
                                }
                        }
                    }
                case 1:
                    {
                        try
                        {
                            SelectedConnection = new FSCConnection(new ModbusAscii(new UsbCsWrapper(attachedFSCs[0])));
                            if (SelectedConnection.FirmVer >= 2)
                            {
                                if (comp)
                                {
                                    // On a mismatch the connection is closed and cleared before
                                    // returning false, so callers never receive a half-rejected
                                    // SelectedConnection.
                                    if (SelectedConnection.MemMap != CompareVar.MEMORY_MAP_VERSION && readorWrite == true)
                                    {
                                        System.Windows.MessageBox.Show("The FSC's Firmware version (" + SelectedConnection.FirmVer.ToString() + ") is not the same as this configurations Firmware Version (" + CompareVar.FIRMWARE_MAJOR_VERSION.ToString() + ").  Please Convert your config to the appropriate version or update the firmware on the FSC", "Incompatible FSC", MessageBoxButton.OK);
                                        SelectedConnection.Close();
                                        SelectedConnection = null;
                                        return false;
                                    }

                                    // A wrong product code passes only when readorWrite is false.
                                    // Otherwise the branch below throws.
                                    if ((SelectedConnection.productID == CompareVar.PRODUCT_CODE) || !readorWrite)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        // Thrown inside the try, so the catch below handles it.
                                        // Callers get false and a message box with the stack
                                        // trace, never the exception itself.
                                        throw new NotFSCError("You are not connected to an FSC, or your FSC needs a firmware update.");
                                    }
                                }
                                else
                                {
                                    if (SelectedConnection.MemMap != GlobalVariables.MEMORY_MAP_VERSION && readorWrite == true)
                                    {
                                        System.Windows.MessageBox.Show("The FSC's Firmware version (" + SelectedConnection.FirmVer.ToString() + ") is not the same as this configurations Firmware Version (" + GlobalVariables.FIRMWARE_MAJOR_VERSION.ToString() + ").  Please Convert your config to the appropriate version or update the firmware on the FSC", "Incompatible FSC", MessageBoxButton.OK);
                                        SelectedConnection.Close();
                                        SelectedConnection = null;
                                        return false;
                                    }

                                    if ((SelectedConnection.productID == GlobalVariables.PRODUCT_CODE) || !readorWrite)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        throw new NotFSCError("You are not connected to an FSC, or your FSC needs a firmware update.");
                                    }
                                }
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("This FSC is using pre-release firmware.  This is a big problem, call for support.", "Bad Firmware", MessageBoxButton.OK);
                                return false;
                            }
                        }
                        catch (Exception e)
                        {
                            // Unlike ShowDialogIfNeededEdit, this appends the stack trace to the
                            // message shown.
                            System.Windows.MessageBox.Show(e.Message+"\n"+e.StackTrace, "No FSC Available", MessageBoxButton.OK);
                            return false;
                        }
                    }
                default:
                    {
                        return ShowDialog();
                    }
            }
        }

        #endregion Methods

        #region Event Handlers

        /// <summary>
        /// Queries the attached USB units again rather than reusing the earlier list. A unit whose
        /// connection, serial number or release name fails is skipped silently. Only units matching
        /// GlobalVariables.PRODUCT_CODE get a row.
        /// </summary>
        private void FSCSelectForm_Load(object sender, EventArgs e)
        {
            string[] availableFSCs = UsbCsWrapper.ListAttachedFSCsByUSBSN();
            foreach (string id in availableFSCs)
            {
                //Table item to add to the
                ListViewItem lvi;
                FSCConnection theConnection;
                string SerialNumber, ReleaseName;

                try
                {
                    theConnection = new FSCConnection(new ModbusAscii(new UsbCsWrapper(id)));
                    SerialNumber = FSCOp.GetSerialNumber(theConnection);
                    ReleaseName = theConnection.ItemDef.ReleaseName;
                }
                catch (Exception)
                {
                    continue;
                }

                if (theConnection.productID == GlobalVariables.PRODUCT_CODE)
                {
                    // The row shows serial number then release name. Tag keeps the open connection
                    // so that OK, Cancel and selection can reach it.
                    lvi = new ListViewItem { Content = new string[] { SerialNumber, ReleaseName } };

                    lvi.Tag = theConnection;

                    listViewFSCs.Items.Add(lvi);
                }
            }
        }

        /// <summary>
        /// Walks every row. The first selected row is kept open, and every other row is closed,
        /// including any further selected rows. With no selection, DialogResult becomes false,
        /// which still closes the dialog.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            //This loop is so that only the first selection made will take effect
            bool flag = false;
            foreach (ListViewItem li in listViewFSCs.Items)
            {
                if (li.IsSelected && !flag)
                {
                    flag = true;
                }
                else
                {
                    ((FSCConnection)li.Tag).Close();
                }
            }
            // Setting DialogResult closes the dialog, so it is set once, after the loop.
            DialogResult = flag;
        }

        /// <summary>
        /// Closes the connection behind every listed row. DialogResult is not set here.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem li in listViewFSCs.Items)
            {
                ((FSCConnection)li.Tag).Close();
            }
        }

        /// <summary>
        /// Only the first selected item is examined. A unit with a different memory map is closed,
        /// cleared and deselected, so it cannot be confirmed with OK.
        /// </summary>
        private void listViewFSCs_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listViewFSCs.SelectedItems.Count > 0)
            {
                ListViewItem li = (ListViewItem)listViewFSCs.SelectedItems[0];
                SelectedConnection = (FSCConnection)li.Tag;

                if (SelectedConnection.MemMap != GlobalVariables.MEMORY_MAP_VERSION)
                {
                    System.Windows.MessageBox.Show("The FSC's Firmware version (" + SelectedConnection.FirmVer.ToString() + ") is not the same as this configurations Firmware Version (" + GlobalVariables.FIRMWARE_MAJOR_VERSION.ToString() + ").  Please Convert your config to the appropriate version or update the firmware on the FSC", "Incompatible FSC", MessageBoxButton.OK);
                    SelectedConnection.Close();
                    SelectedConnection = null;
                    li.IsSelected = false;
                }
            }
            else
            {
                // Clearing the selection also clears SelectedConnection, which leaves nothing
                // chosen.
                SelectedConnection = null;
            }
        }

        /// <summary>
        /// Puts keyboard focus on the list so arrow keys and Enter work at once.
        /// </summary>
        private void FSCSelectForm_Shown(object sender, EventArgs e)
        {
            listViewFSCs.Focus();
        }

        #endregion Event Handlers
    }
}
