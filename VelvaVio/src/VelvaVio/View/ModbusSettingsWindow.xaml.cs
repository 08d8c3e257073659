/*
 * Lets a user edit a ModbusSettings object: the constructor copies its device address, serial
 * options and two sets of Ethernet address, mask and gateway into text boxes and combo boxes, and
 * OnClosing writes them back into the same object. Each dotted address is split into four
 * one-octet boxes and joined again on close. Addr_PreviewTextInput holds typing to digits, and
 * Addr_LostKeyboardFocus range-checks each box when focus leaves it. Each find helper picks its
 * combo box's starting item by reading that box's items, so it must run after the box is filled.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for ModbusSettingsWindow.xaml
    /// </summary>
    public partial class ModbusSettingsWindow : Window
    {
        /// <summary>
        /// The settings passed to the constructor; OnClosing writes every edited field into this
        /// object.
        /// </summary>
        ModbusSettings theseSettings;

        public ModbusSettingsWindow(ModbusSettings currentSettings)
        {
            InitializeComponent();

            // Hooked on PreviewKeyDown, the tunnelling event, so Escape and Ctrl+Enter reach the
            // window before the focused text box or combo box can handle them.
            PreviewKeyDown += new KeyEventHandler(dgrid_KeyDown);

            theseSettings = currentSettings;

            // The device address goes in unchecked here; Addr_LostKeyboardFocus range-checks it
            // only after the user has focused and left the box.
            devAddressTB.Text = currentSettings.DeviceAddress.ToString();


            // Items are added as strings and in this order; the find helpers and OnClosing read
            // them back as strings, so OnClosing stores exactly these texts, e.g. "19200" for
            // BaudRate.
            brateCB.Items.Add("4800");
            brateCB.Items.Add("9600");
            brateCB.Items.Add("19200");
            brateCB.Items.Add("38400");
            brateCB.Items.Add("57600");
            brateCB.Items.Add("115200");

            // findbRate returns -1 when the stored rate is not one of these six, e.g. "1200",
            // which leaves the box with no selection so OnClosing keeps the stored rate.
            brateCB.SelectedIndex = findbRate(currentSettings);

            // Data bits are stored as a number; finddBits and OnClosing convert between it and
            // these texts, so only 8 and 7 can be shown or saved.
            dataBitsCB.Items.Add("8");
            dataBitsCB.Items.Add("7");

            dataBitsCB.SelectedIndex = finddBits(currentSettings);

            stopBitsCB.Items.Add("1");
            stopBitsCB.Items.Add("2");

            stopBitsCB.SelectedIndex = findsBits(currentSettings);

            parityCB.Items.Add("None");
            parityCB.Items.Add("Odd");
            parityCB.Items.Add("Even");

            parityCB.SelectedIndex = findParity(currentSettings);

            formatCB.Items.Add("RTU");
            formatCB.Items.Add("ASCII");

            formatCB.SelectedIndex = findFormat(currentSettings);

            unsignsignCB.Items.Add("Unsigned");
            unsignsignCB.Items.Add("Signed");

            unsignsignCB.SelectedIndex = findSign(currentSettings);


            string[] addr0 = currentSettings.Ethernet0Address.Split('.');
            string[] mask0 = currentSettings.Ethernet0Mask.Split('.');
            string[] gate0 = currentSettings.Ethernet0Gateway.Split('.');
            string[] addr1 = currentSettings.Ethernet1Address.Split('.');
            string[] mask1 = currentSettings.Ethernet1Mask.Split('.');
            string[] gate1 = currentSettings.Ethernet1Gateway.Split('.');


            // Only the first four parts are used; a fifth part is dropped, and with fewer than
            // four, e.g. "10.0.5", the remaining boxes keep the text they already had.
            if (addr0.Length != 0)
            {
                for (int i = 0; i < addr0.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            addr0_1TB.Text = addr0[i];
                            break;
                        case 1:
                            addr0_2TB.Text = addr0[i];
                            break;
                        case 2:
                            addr0_3TB.Text = addr0[i];
                            break;
                        case 3:
                            addr0_4TB.Text = addr0[i];
                            break;
                        default:
                            break;
                    }
                }
            }


            if (mask0.Length != 0)
            {
                for (int i = 0; i < mask0.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            mask0_1TB.Text = mask0[i];
                            break;
                        case 1:
                            mask0_2TB.Text = mask0[i];
                            break;
                        case 2:
                            mask0_3TB.Text = mask0[i];
                            break;
                        case 3:
                            mask0_4TB.Text = mask0[i];
                            break;
                        default:
                            break;
                    }
                }
            }


            if (gate0.Length != 0)
            {
                for (int i = 0; i < gate0.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            gate0_1TB.Text = gate0[i];
                            break;
                        case 1:
                            gate0_2TB.Text = gate0[i];
                            break;
                        case 2:
                            gate0_3TB.Text = gate0[i];
                            break;
                        case 3:
                            gate0_4TB.Text = gate0[i];
                            break;
                        default:
                            break;
                    }
                }
            }

            if (addr1.Length != 0)
            {
                for (int i = 0; i < addr1.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            addr1_1TB.Text = addr1[i];
                            break;
                        case 1:
                            addr1_2TB.Text = addr1[i];
                            break;
                        case 2:
                            addr1_3TB.Text = addr1[i];
                            break;
                        case 3:
                            addr1_4TB.Text = addr1[i];
                            break;
                        default:
                            break;
                    }
                }
            }


            if (mask1.Length != 0)
            {
                for (int i = 0; i < mask1.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            mask1_1TB.Text = mask1[i];
                            break;
                        case 1:
                            mask1_2TB.Text = mask1[i];
                            break;
                        case 2:
                            mask1_3TB.Text = mask1[i];
                            break;
                        case 3:
                            mask1_4TB.Text = mask1[i];
                            break;
                        default:
                            break;
                    }
                }
            }


            if (gate1.Length != 0)
            {
                for (int i = 0; i < gate1.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            gate1_1TB.Text = gate1[i];
                            break;
                        case 1:
                            gate1_2TB.Text = gate1[i];
                            break;
                        case 2:
                            gate1_3TB.Text = gate1[i];
                            break;
                        case 3:
                            gate1_4TB.Text = gate1[i];
                            break;
                        default:
                            break;
                    }
                }
            }



            // Every numeric box, the device address included, gets the same pair of handlers:
            // digits-only typing and a 0–255 check when focus leaves.
            devAddressTB.PreviewTextInput += Addr_PreviewTextInput;
            devAddressTB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            addr0_1TB.PreviewTextInput += Addr_PreviewTextInput;
            addr0_1TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            addr0_2TB.PreviewTextInput += Addr_PreviewTextInput;
            addr0_2TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            addr0_3TB.PreviewTextInput += Addr_PreviewTextInput;
            addr0_3TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            addr0_4TB.PreviewTextInput += Addr_PreviewTextInput;
            addr0_4TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            mask0_1TB.PreviewTextInput += Addr_PreviewTextInput;
            mask0_1TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            mask0_2TB.PreviewTextInput += Addr_PreviewTextInput;
            mask0_2TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            mask0_3TB.PreviewTextInput += Addr_PreviewTextInput;
            mask0_3TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            mask0_4TB.PreviewTextInput += Addr_PreviewTextInput;
            mask0_4TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            gate0_1TB.PreviewTextInput += Addr_PreviewTextInput;
            gate0_1TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            gate0_2TB.PreviewTextInput += Addr_PreviewTextInput;
            gate0_2TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            gate0_3TB.PreviewTextInput += Addr_PreviewTextInput;
            gate0_3TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            gate0_4TB.PreviewTextInput += Addr_PreviewTextInput;
            gate0_4TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            addr1_1TB.PreviewTextInput += Addr_PreviewTextInput;
            addr1_1TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            addr1_2TB.PreviewTextInput += Addr_PreviewTextInput;
            addr1_2TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            addr1_3TB.PreviewTextInput += Addr_PreviewTextInput;
            addr1_3TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            addr1_4TB.PreviewTextInput += Addr_PreviewTextInput;
            addr1_4TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            mask1_1TB.PreviewTextInput += Addr_PreviewTextInput;
            mask1_1TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            mask1_2TB.PreviewTextInput += Addr_PreviewTextInput;
            mask1_2TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            mask1_3TB.PreviewTextInput += Addr_PreviewTextInput;
            mask1_3TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            mask1_4TB.PreviewTextInput += Addr_PreviewTextInput;
            mask1_4TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            gate1_1TB.PreviewTextInput += Addr_PreviewTextInput;
            gate1_1TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            gate1_2TB.PreviewTextInput += Addr_PreviewTextInput;
            gate1_2TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            gate1_3TB.PreviewTextInput += Addr_PreviewTextInput;
            gate1_3TB.LostKeyboardFocus += Addr_LostKeyboardFocus;

            gate1_4TB.PreviewTextInput += Addr_PreviewTextInput;
            gate1_4TB.LostKeyboardFocus += Addr_LostKeyboardFocus;



        }

        /// <summary>
        /// Closes on Escape or on Ctrl+Enter; both go through OnClosing, which saves the fields, so
        /// Escape does not discard edits.
        /// </summary>
        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            // Modifiers must equal Control exactly, so Ctrl+Shift+Enter or plain Enter does not
            // close the window.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Runs on every close, however it was triggered, and copies every field back into
        /// theseSettings; there is no close path that skips this. Combo box text is read back
        /// through SelectedIndex; a box with no selection leaves its stored value as it was.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The box that still has focus has not had its range check yet.
            if (Keyboard.FocusedElement is TextBox focusedBox && focusedBox != devAddressTB)
                Addr_LostKeyboardFocus(focusedBox, null);

            // byte.TryParse accepts only 0–255, the same range Addr_LostKeyboardFocus holds the
            // box to once focus leaves it; other text keeps the stored address.
            byte devAddress;
            if (byte.TryParse(devAddressTB.Text, out devAddress))
                theseSettings.DeviceAddress = devAddress;

            if (brateCB.SelectedIndex >= 0)
                theseSettings.BaudRate = (string)brateCB.Items[brateCB.SelectedIndex];


            // Convert.ToByte turns "8" or "7" into the stored byte; these are the only texts the
            // box holds.
            if (dataBitsCB.SelectedIndex >= 0)
                theseSettings.DataBits = Convert.ToByte((string)dataBitsCB.Items[dataBitsCB.SelectedIndex]);

            if (stopBitsCB.SelectedIndex >= 0)
                theseSettings.StopBits = Convert.ToByte((string)stopBitsCB.Items[stopBitsCB.SelectedIndex]);

            if (parityCB.SelectedIndex >= 0)
                theseSettings.Parity = (string)parityCB.Items[parityCB.SelectedIndex];

            if (formatCB.SelectedIndex >= 0)
                theseSettings.Format = (string)formatCB.Items[formatCB.SelectedIndex];

            if (unsignsignCB.SelectedIndex >= 0)
                theseSettings.Sign = (string)unsignsignCB.Items[unsignsignCB.SelectedIndex];


            theseSettings.Ethernet0Address = this.addr0_1TB.Text + "." + addr0_2TB.Text + "." + addr0_3TB.Text + "." + addr0_4TB.Text;
            theseSettings.Ethernet0Mask = this.mask0_1TB.Text + "." + mask0_2TB.Text + "." + mask0_3TB.Text + "." + mask0_4TB.Text;
            theseSettings.Ethernet0Gateway = this.gate0_1TB.Text + "." + gate0_2TB.Text + "." + gate0_3TB.Text + "." + gate0_4TB.Text;

            theseSettings.Ethernet1Address = this.addr1_1TB.Text + "." + addr1_2TB.Text + "." + addr1_3TB.Text + "." + addr1_4TB.Text;
            theseSettings.Ethernet1Mask = this.mask1_1TB.Text + "." + mask1_2TB.Text + "." + mask1_3TB.Text + "." + mask1_4TB.Text;
            theseSettings.Ethernet1Gateway = this.gate1_1TB.Text + "." + gate1_2TB.Text + "." + gate1_3TB.Text + "." + gate1_4TB.Text;

            // base.OnClosing raises the Closing event, so handlers attached to it see the settings
            // already written.
            base.OnClosing(e);
        }

        /// <summary>
        /// Shared by every numeric box and also called from OnClosing with a null event argument,
        /// so e must not be read here. Text that is empty, not an integer, or outside 0–255, e.g.
        /// "300", brings up a message and is replaced by "000"; valid text such as "007" is left as
        /// typed.
        /// </summary>
        private void Addr_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            int value;
            if (!int.TryParse(((TextBox)sender).Text, out value) || value > 255 || value < 0)
            {
                MessageBox.Show("Value not within valid ethernet range", "Value not within valid ethernet range");
                ((TextBox)sender).Text = "000";
            }

        }

        /// <summary>
        /// Cancels typed input containing anything but digits, so '.', '-' and spaces never reach
        /// the box; digits alone can still make a value above 255, which the focus-loss check
        /// catches.
        /// </summary>
        private void Addr_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// Cancels a paste that is not text or whose text holds any non-digit, e.g. "192.168"; an
        /// all-digit paste goes through and is range-checked later like typed text.
        /// </summary>
        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// A box emptied while typing is left to Addr_LostKeyboardFocus.
        /// </summary>
        private void Addr_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value;
            // Only text that parses and is out of range is reset, here to "0"; e.g. "256" is reset
            // while "25" stays.
            if (int.TryParse(((TextBox)sender).Text, out value) && (value > 255 || value < 0))
            {
                MessageBox.Show("Value not within valid ethernet range", "Value not within valid ethernet range");
                ((TextBox)sender).Text = "0";
            }
        }

        /// <summary>
        /// True when text has only the characters 0–9, since the pattern matches any run of other
        /// characters; an empty string has no match and is allowed.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Scans brateCB's items for the one equal to the stored baud rate and returns its index,
        /// or -1 when none matches; it reads the box's items, so it must run after they are added.
        /// </summary>
        private int findbRate(ModbusSettings currentSettings)
        {
            int selectedIndex = -1;

            foreach (string s in brateCB.Items)
            {
                if (s == currentSettings.BaudRate)
                {
                    selectedIndex = brateCB.Items.IndexOf(s);
                }
            }

            return selectedIndex;
        }

        /// <summary>
        /// Compares against DataBits.ToString(), so a stored byte 7 matches item "7" at index 1;
        /// any other value gives -1.
        /// </summary>
        private int finddBits(ModbusSettings currentSettings)
        {
            int selectedIndex = -1;

            foreach (string s in dataBitsCB.Items)
            {
                if (s == currentSettings.DataBits.ToString())
                {
                    selectedIndex = dataBitsCB.Items.IndexOf(s);
                }
            }

            return selectedIndex;
        }

        /// <summary>
        /// Same scan for StopBits: 1 gives index 0, 2 gives index 1, anything else -1.
        /// </summary>
        private int findsBits(ModbusSettings currentSettings)
        {
            int selectedIndex = -1;

            foreach (string s in stopBitsCB.Items)
            {
                if (s == currentSettings.StopBits.ToString())
                {
                    selectedIndex = stopBitsCB.Items.IndexOf(s);
                }
            }

            return selectedIndex;
        }

        /// <summary>
        /// Exact, case-sensitive match against "None", "Odd" and "Even"; e.g. a stored "none" gives
        /// -1.
        /// </summary>
        private int findParity(ModbusSettings currentSettings)
        {
            int selectedIndex = -1;

            foreach (string s in parityCB.Items)
            {
                if (s == currentSettings.Parity)
                {
                    selectedIndex = parityCB.Items.IndexOf(s);
                }
            }

            return selectedIndex;
        }

        /// <summary>
        /// Same scan for Format: "RTU" is index 0, "ASCII" index 1, else -1.
        /// </summary>
        private int findFormat(ModbusSettings currentSettings)
        {
            int selectedIndex = -1;

            foreach (string s in formatCB.Items)
            {
                if (s == currentSettings.Format)
                {
                    selectedIndex = formatCB.Items.IndexOf(s);
                }
            }

            return selectedIndex;
        }

        /// <summary>
        /// Same scan for Sign against "Unsigned" and "Signed", else -1.
        /// </summary>
        private int findSign(ModbusSettings currentSettings)
        {
            int selectedIndex = -1;

            foreach (string s in unsignsignCB.Items)
            {
                if (s == currentSettings.Sign)
                {
                    selectedIndex = unsignsignCB.Items.IndexOf(s);
                }
            }

            return selectedIndex;
        }
    }
}
