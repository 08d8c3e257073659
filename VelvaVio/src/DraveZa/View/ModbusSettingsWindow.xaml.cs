using System;
using System.Text.RegularExpressions;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DraveZa.ViewModel;

namespace DraveZa.View
{
    public partial class ModbusSettingsWindow : Window
    {
        /// <summary>
        /// The caller's settings object; OnClosing writes every field back into it, so edits reach
        /// the caller through this reference.
        /// </summary>
        private ModbusSettings theseSettings;

        /// <summary>
        /// Fills the controls from currentSettings and hooks digit-only input and 0 to 255 checks
        /// onto the device address and every octet box. DialogResult is never set, so ShowDialog
        /// returns false here and callers read the settings object instead.
        /// </summary>
        public ModbusSettingsWindow(ModbusSettings currentSettings)
        {
            InitializeComponent();
            // Hooked on the window as a preview event, so Escape and Ctrl+Return are seen
            // whichever child has focus.
            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(dgrid_KeyDown);

            theseSettings = currentSettings;

            devAddressTB.Text = currentSettings.deviceAddress.ToString();

            #region Populate combo boxes
            // Item order fixes the index each find method returns; what gets saved is the item
            // text, not the index.
            brateCB.Items.Add("4800");
            brateCB.Items.Add("9600");
            brateCB.Items.Add("19200");
            brateCB.Items.Add("38400");
            brateCB.Items.Add("57600");
            brateCB.Items.Add("115200");

            // The find methods return -1 when the stored value matches no item, which leaves the
            // box with no selection.
            brateCB.SelectedIndex = findbRate(currentSettings);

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
            #endregion

            #region populate the correct textboxes with the data that is present in the settings classt
            string[] ipAddr0 = currentSettings.eth0address.Split('.');
            string[] mask0 = currentSettings.eth0mask.Split('.');
            string[] gate0 = currentSettings.eth0gateway.Split('.');
            string[] ipAddr1 = currentSettings.eth1address.Split('.');
            string[] mask1 = currentSettings.eth1mask.Split('.');
            string[] gate1 = currentSettings.eth1gateway.Split('.');
       
            if(ipAddr0.Length > 0)
            {
                for(int x = 0; x < ipAddr0.Length; x++)
                {
                    switch (x)
                    {
                        case 0:
                            addr0_1TB.Text = ipAddr0[x];
                            break;
                        case 1:
                            addr0_2TB.Text = ipAddr0[x];
                            break;
                        case 2:
                            addr0_3TB.Text = ipAddr0[x];
                            break;
                        case 3:
                            addr0_4TB.Text = ipAddr0[x];
                            break;
                        default:
                            break;
                    }
                }
            }

            if (mask0.Length > 0)
            {
                for (int x = 0; x < mask0.Length; x++)
                {
                    switch (x)
                    {
                        case 0:
                            mask0_1TB.Text = mask0[x];
                            break;
                        case 1:
                            mask0_2TB.Text = mask0[x];
                            break;
                        case 2:
                            mask0_3TB.Text = mask0[x];
                            break;
                        case 3:
                            mask0_4TB.Text = mask0[x];
                            break;
                        default:
                            break;
                    }
                }
            }

            if (gate0.Length > 0)
            {
                for (int x = 0; x < gate0.Length; x++)
                {
                    switch (x)
                    {
                        case 0:
                            gate0_1TB.Text = gate0[x];
                            break;
                        case 1:
                            gate0_2TB.Text = gate0[x];
                            break;
                        case 2:
                            gate0_3TB.Text = gate0[x];
                            break;
                        case 3:
                            gate0_4TB.Text = gate0[x];
                            break;
                        default:
                            break;
                    }
                }
            }

            if (ipAddr1.Length > 0)
            {
                for (int x = 0; x < ipAddr1.Length; x++)
                {
                    switch (x)
                    {
                        case 0:
                            addr1_1TB.Text = ipAddr1[x];
                            break;
                        case 1:
                            addr1_2TB.Text = ipAddr1[x];
                            break;
                        case 2:
                            addr1_3TB.Text = ipAddr1[x];
                            break;
                        case 3:
                            addr1_4TB.Text = ipAddr1[x];
                            break;
                        default:
                            break;
                    }
                }
            }

            if (mask1.Length > 0)
            {
                for (int x = 0; x < mask1.Length; x++)
                {
                    switch (x)
                    {
                        case 0:
                            mask1_1TB.Text = mask1[x];
                            break;
                        case 1:
                            mask1_2TB.Text = mask1[x];
                            break;
                        case 2:
                            mask1_3TB.Text = mask1[x];
                            break;
                        case 3:
                            mask1_4TB.Text = mask1[x];
                            break;
                        default:
                            break;
                    }
                }
            }

            if (gate1.Length > 0)
            {
                for (int x = 0; x < gate1.Length; x++)
                {
                    switch (x)
                    {
                        case 0:
                            gate1_1TB.Text = gate1[x];
                            break;
                        case 1:
                            gate1_2TB.Text = gate1[x];
                            break;
                        case 2:
                            gate1_3TB.Text = gate1[x];
                            break;
                        case 3:
                            gate1_4TB.Text = gate1[x];
                            break;
                        default:
                            break;
                    }
                }
            }
            #endregion

            #region event handlers to the text boxes to restrict to only address text
            // The device address gets the same checks as the octets, which keeps it within 0 to
            // 255, the range of the byte it becomes in OnClosing.
            devAddressTB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            devAddressTB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);

            addr0_1TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            addr0_1TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            addr0_2TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            addr0_2TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            addr0_3TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            addr0_3TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            addr0_4TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            addr0_4TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);

            mask0_1TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            mask0_1TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            mask0_2TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            mask0_2TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            mask0_3TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            mask0_3TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            mask0_4TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            mask0_4TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);

            gate0_1TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            gate0_1TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            gate0_2TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            gate0_2TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            gate0_3TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            gate0_3TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            gate0_4TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            gate0_4TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);

            addr1_1TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            addr1_1TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            addr1_2TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            addr1_2TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            addr1_3TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            addr1_3TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            addr1_4TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            addr1_4TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);

            mask1_1TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            mask1_1TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            mask1_2TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            mask1_2TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            mask1_3TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            mask1_3TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            mask1_4TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            mask1_4TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);

            gate1_1TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            gate1_1TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            gate1_2TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            gate1_2TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            gate1_3TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            gate1_3TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            gate1_4TB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            gate1_4TB.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(Addr_LostKeyboardFocus);
            #endregion
        }

        /// <summary>
        /// Both keys only close the window; OnClosing then saves, so Escape keeps the edits as
        /// well.
        /// </summary>
        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
            {
                this.Close();
            }
        }
        /// <summary>
        /// Runs on every close, including Escape and the title bar button, and copies all controls
        /// into theseSettings. A combo with no selection leaves its stored value as it was.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The box that still has focus has not had its range check yet.
            if (Keyboard.FocusedElement is TextBox focusedBox && focusedBox != devAddressTB)
                Addr_LostKeyboardFocus(focusedBox, null);
            // byte.TryParse accepts only 0-255; other text keeps the stored address.
            byte devAddress;
            if (byte.TryParse(devAddressTB.Text, out devAddress))
                theseSettings.deviceAddress = devAddress;
            if (brateCB.SelectedIndex >= 0)
                theseSettings.baudRate = (string)brateCB.Items[brateCB.SelectedIndex];
            // Items are the strings added in the constructor, so "8" becomes byte 8.
            if (dataBitsCB.SelectedIndex >= 0)
                theseSettings.dataBits = Convert.ToByte((string)dataBitsCB.Items[dataBitsCB.SelectedIndex]);
            if (stopBitsCB.SelectedIndex >= 0)
                theseSettings.stopBits = Convert.ToByte((string)stopBitsCB.Items[stopBitsCB.SelectedIndex]);
            if (parityCB.SelectedIndex >= 0)
                theseSettings.parity = (string)parityCB.Items[parityCB.SelectedIndex];
            if (formatCB.SelectedIndex >= 0)
                theseSettings.format = (string)formatCB.Items[formatCB.SelectedIndex];
            if (unsignsignCB.SelectedIndex >= 0)
                theseSettings.sign = (string)unsignsignCB.Items[unsignsignCB.SelectedIndex];

            theseSettings.eth0address = addr0_1TB.Text + "." + addr0_2TB.Text + "." + addr0_3TB.Text + "." + addr0_4TB.Text;
            theseSettings.eth0mask = mask0_1TB.Text + "." + mask0_2TB.Text + "." + mask0_3TB.Text + "." + mask0_4TB.Text;
            theseSettings.eth0gateway = gate0_1TB.Text + "." + gate0_2TB.Text + "." + gate0_3TB.Text + "." + gate0_4TB.Text;
            theseSettings.eth1address = addr1_1TB.Text + "." + addr1_2TB.Text + "." + addr1_3TB.Text + "." + addr1_4TB.Text;
            theseSettings.eth1mask = mask1_1TB.Text + "." + mask1_2TB.Text + "." + mask1_3TB.Text + "." + mask1_4TB.Text;
            theseSettings.eth1gateway = gate1_1TB.Text + "." + gate1_2TB.Text + "." + gate1_3TB.Text + "." + gate1_4TB.Text;

            base.OnClosing(e);
        }

        /// <summary>
        /// Runs when a box loses focus. Typing allows only digits, so this catches empty text,
        /// values above 255 and numbers too long for int; each is reported and the box reset to
        /// "000".
        /// </summary>
        private void Addr_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            int value;
            if (!int.TryParse(((TextBox)sender).Text, out value) || value > 255 || value < 0)
            {
                MessageBox.Show("Value not within valid ethernet range", "Value not within valid ethernet range", MessageBoxButton.OK);
                ((TextBox)sender).Text = "000";
            }
        }

        private void Addr_PreviewTextInput(object sender, TextCompositionEventArgs e) // disables all of the keyboard input that is not numerical
        {
            // Checked per text composition, usually one character, so the box can still end up
            // empty or above 255; the focus check covers those.
            e.Handled = !IsTextAllowed(e.Text);
        }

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

        private void Addr_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Convert.ToInt16(((TextBox)sender).Text) > 255 || Convert.ToInt16(((TextBox)sender).Text) < 0)
            {
                MessageBox.Show("Value not within valid ethernet range", "Value not within valid ethernet range", MessageBoxButton.OK);
                ((TextBox)sender).Text = "0";
            }
        }

        /// <summary>
        /// True when the text holds only the digits 0 to 9, e.g. "12" passes and "1a" fails. A dot
        /// or minus sign is rejected, so typing a dot does not move to the next octet box. Empty
        /// text passes.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Exact, case-sensitive match of the stored baud rate against the item text, e.g. "9600"
        /// gives 1; -1 if nothing matches.
        /// </summary>
        private int findbRate(ModbusSettings currentSettings)
        {
            int returnInt = -1;
            foreach (string s in brateCB.Items)
            {
                if(s == currentSettings.baudRate)
                {
                    returnInt = brateCB.Items.IndexOf(s);
                }
            }
            return returnInt;
        }

        /// <summary>
        /// dataBits is compared through ToString, so 7 gives "7", which is index 1.
        /// </summary>
        private int finddBits(ModbusSettings currentSettings)
        {
            int returnInt = -1;
            foreach (string s in dataBitsCB.Items)
            {
                if (s == currentSettings.dataBits.ToString())
                {
                    returnInt = dataBitsCB.Items.IndexOf(s);
                }
            }
            return returnInt;
        }

        private int findsBits(ModbusSettings currentSettings)
        {
            int returnInt = -1;
            foreach (string s in stopBitsCB.Items)
            {
                if (s == currentSettings.stopBits.ToString())
                {
                    returnInt = stopBitsCB.Items.IndexOf(s);
                }
            }
            return returnInt;
        }

        /// <summary>
        /// The match is case-sensitive, so "none" would not match "None" and yields -1.
        /// </summary>
        private int findParity(ModbusSettings currentSettings)
        {
            int returnInt = -1;
            foreach (string s in parityCB.Items)
            {
                if (s == currentSettings.parity)
                {
                    returnInt = parityCB.Items.IndexOf(s);
                }
            }
            return returnInt;
        }

        private int findFormat(ModbusSettings currentSettings)
        {
            int returnInt = -1;
            foreach (string s in formatCB.Items)
            {
                if (s == currentSettings.format)
                {
                    returnInt = formatCB.Items.IndexOf(s);
                }
            }
            return returnInt;
        }

        private int findSign(ModbusSettings currentSettings)
        {
            int returnInt = -1;
            foreach (string s in unsignsignCB.Items)
            {
                if (s == currentSettings.sign)
                {
                    returnInt = unsignsignCB.Items.IndexOf(s);
                }
            }
            return returnInt;
        }
    }
}
