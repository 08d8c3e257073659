/*
 * Lets the user edit one or more tags at once in a WPF dialog, then writes the chosen settings
 * back to each tag and to its symbol on the designer canvas. The constructor fills the form from
 * the first tag only. It picks a register layout or a coil layout and builds the per-state rows
 * through the same change handlers the user drives. The state rows live in multistateGrid and are
 * found only by their Tag strings; the constructor, the OK handler, getMultiStates and the import
 * and export handlers all depend on that. The OK handler walks every tag and copies only the
 * checked fields. It updates the Modbus register map, rebuilds each tag, resizes its symbol and
 * closes the dialog with a true result.
 */
using DraveZa.View.Simulation;
using DraveZa.View.DesignerCanvas;
using DraveZa.ViewModel.DesignerCanvas;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DraveZa.ViewModel.Base;
using InteropTest.ApplicationManager;
using DraveZa.View.Simulation.Modbus;
using DraveZa_Library;
using Microsoft.Win32;

namespace DraveZa.View {
    /// <summary>
    /// Interaction logic for ChangeTags.xaml
    /// </summary>
    public partial class ChangeTags : Window {
        #region Variables

        /// <summary>
        /// Number of state rows currently in multistateGrid. statesTB_TextChanged compares each new
        /// count with this value and adds or removes only the difference.
        /// </summary>
        private int previousNumberofStates = 0;
        /// <summary>
        /// Tags being edited. The constructor reads only the first one; K_Button_Click writes to
        /// every one.
        /// </summary>
        public List<Tag> Tags;
        private string previousName;
        /// <summary>
        /// Gates copying valueType onto each symbol's valType in K_Button_Click. The constructor
        /// resets it to false.
        /// </summary>
        private bool newConnection = false;
        public String valueType;
        private App bas = App.Instance;
        #endregion

        #region Enums
        /// <summary>
        /// Selects the translation that MapVirtualKey performs. GetCharFromKey uses only
        /// MAPVK_VK_TO_VSC, which turns a virtual key into a scan code for ToUnicode.
        /// </summary>
        public enum MapType : uint {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }
        #endregion

        /// <summary>
        /// Tags must hold at least one element, since First throws on an empty list.
        /// </summary>
        public ChangeTags(List<Tag> tags) {
            Tags = tags;
            // Only this tag seeds the form. Fields the user leaves unchecked on OK keep each tag's
            // own value, so differences between the other tags are not shown here and are not
            // lost.
            var tempTag = Tags.First();
            
            Owner = App.Instance.StartWindow;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            InitializeComponent();
            // The prefix box filters both typed text and key presses against the same allowed set:
            // letters, digits, underscore and dot.
            prefixTB.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            prefixTB.PreviewKeyDown += new KeyEventHandler(Text1_PreviewKeyDown);
            prefixTB.Focus();

            // These handlers are attached before any SelectedIndex or statesTB.Text is set below,
            // so those assignments fire them. That switches group visibility, and it creates the
            // state rows before the loop further down fills them.
            formatTypeCoBo.SelectionChanged += new SelectionChangedEventHandler(formatTypeCB_SelectionChanged);
            valueTypeCoBo.SelectionChanged += new SelectionChangedEventHandler(valueTypeCB_SelectionChanged);
            statesTB.TextChanged += new TextChangedEventHandler(statesTB_TextChanged);

            previousName = tempTag.DisplayName;
            // Only the exact value "register" gets the numeric and multi-state layout; every other
            // value falls through to the coil layout.
            if (tempTag.valueType == "register") {
                registerfields1.Visibility = System.Windows.Visibility.Visible;
                numericFormattingGB.Visibility = System.Windows.Visibility.Visible;
                multistateGroupBox.Visibility = System.Windows.Visibility.Hidden;
                coilfields1.Visibility = System.Windows.Visibility.Hidden;
                formatTypeCoBo.IsEnabled = true;
                // These zero indices are placeholders. The tag's stored indices replace them
                // further down and fire the handlers again.
                formatTypeCoBo.SelectedIndex = 0;
                valueTypeCoBo.IsEnabled = true;
                valueTypeCoBo.SelectedIndex = 0;
                signCoBo.IsEnabled = true;
                signCoBo.SelectedIndex = 0;
                // The access items are added in code in this order, so index 1 is "Read and
                // Write". K_Button_Click compares accessCoBo.Text with that same string.
                accessCoBo.Items.Add("Read Only");
                accessCoBo.Items.Add("Read and Write");
                if (tempTag.access == "Read and Write") {
                    accessCoBo.SelectedIndex = 1;
                }
                else {
                    accessCoBo.SelectedIndex = 0;
                }

                // A key in thingsToInherit marks a field as copied from elsewhere. Its box shows
                // the source and is disabled, and K_Button_Click skips disabled boxes, so an
                // inherited value cannot be overwritten from here.
                if (tempTag.thingsToInherit != null) {
                    if (tempTag.thingsToInherit.ContainsKey("dataFrom")) {
                        dataFromTB.Text = "Copied From : " + tempTag.thingsToInherit["dataFrom"];
                        dataFromTB.IsEnabled = false;
                    }
                    else {
                        dataFromTB.Text = tempTag.dataFrom;
                    }
                    if (tempTag.thingsToInherit.ContainsKey("dataTo")) {
                        dataToTB.Text = "Copied From : " + tempTag.thingsToInherit["dataTo"];
                        dataToTB.IsEnabled = false;
                    }
                    else {
                        dataToTB.Text = tempTag.dataTo;
                    }
                    if (tempTag.thingsToInherit.ContainsKey("displayFrom")) {
                        dispFromTB.Text = "Copied From : " + tempTag.thingsToInherit["displayFrom"];
                        dispFromTB.IsEnabled = false;
                    }
                    else {
                        dispFromTB.Text = tempTag.displayFrom;
                    }
                    if (tempTag.thingsToInherit.ContainsKey("displayTo")) {
                        dispToTB.Text = "Copied From : " + tempTag.thingsToInherit["displayTo"];
                        dispToTB.IsEnabled = false;
                    }
                    else {
                        dispToTB.Text = tempTag.displayTo;
                    }
                }
                else {
                    dataFromTB.Text = tempTag.dataFrom;
                    dataToTB.Text = tempTag.dataTo;
                    dispFromTB.Text = tempTag.displayFrom;
                    dispToTB.Text = tempTag.displayTo;
                }
                minValTB.Text = tempTag.minValue;
                maxValTB.Text = tempTag.maxValue;
                dbdpTB.Text = tempTag.digitsbeforeDP;
                dadpTB.Text = tempTag.digitsafterDP;
                unitsTB.Text = tempTag.Units;
                labelTB.Text = tempTag.dataLabel;
                descrTB.Text = tempTag.dataDescription;
                // Fires formatTypeCB_SelectionChanged. Index 0 shows numeric formatting and index
                // 1 shows the multi-state group.
                formatTypeCoBo.SelectedIndex = tempTag.FormatType;

                // Fires valueTypeCB_SelectionChanged, which can disable or hide signCoBo before
                // the stored sign index is applied on the next line.
                valueTypeCoBo.SelectedIndex = tempTag.valTypeIndex;
                signCoBo.SelectedIndex = tempTag.signIndex;
                limitTB.Text = tempTag.Limit;
                defaultTB.Text = tempTag.Multi_State_Default;
                matchTypeCB.SelectedIndex = tempTag.MatchType;
                // Setting statesTB.Text runs statesTB_TextChanged at once, so the rows exist
                // before this loop looks for them. For example, three states create boxes tagged
                // "1data" through "3text".
                if (tempTag.multiStates != null) {
                    statesTB.Text = tempTag.multiStates.Count.ToString();
                    // Each key j fills the box tagged j+"data" from element 0 and the box tagged
                    // j+"text" from element 1. A key outside 1..Count matches no box and is
                    // skipped.
                    foreach (int j in tempTag.multiStates.Keys) {
                        List<TextBox> tempTextBoxesL = new List<TextBox>();
                        // The loop copies the grid's text boxes into a list before matching
                        // against it.
                        foreach (TextBox tb in multistateGrid.Children.OfType<TextBox>()) {
                            tempTextBoxesL.Add(tb);
                        }
                        foreach (TextBox tb in tempTextBoxesL) {
                            if (tb.Tag != null) {
                                if ((string)tb.Tag == (Convert.ToString(j) + "data")) {
                                    tb.Text = tempTag.multiStates[j][0];
                                }
                                if ((string)tb.Tag == (Convert.ToString(j) + "text")) {
                                    tb.Text = tempTag.multiStates[j][1];
                                }
                            }
                        }
                    }
                }
            }
            else {
                // The coil layout disables the register-only combos and puts the tag's name into
                // the prefix box. The register branch leaves that box empty.
                registerfields1.Visibility = System.Windows.Visibility.Hidden;
                numericFormattingGB.Visibility = System.Windows.Visibility.Hidden;
                multistateGroupBox.Visibility = System.Windows.Visibility.Hidden;
                coilfields1.Visibility = System.Windows.Visibility.Visible;
                formatTypeCoBo.IsEnabled = false;
                valueTypeCoBo.IsEnabled = false;
                signCoBo.IsEnabled = false;
                prefixTB.Text = tempTag.DisplayName;
                accessCoBo.Items.Add("Read Only");
                accessCoBo.Items.Add("Read and Write");
                if (tempTag.access == "Read and Write") {
                    accessCoBo.SelectedIndex = 1;
                }
                else {
                    accessCoBo.SelectedIndex = 0;
                }
                labelTB.Text = tempTag.dataLabel;
                descrTB.Text = tempTag.dataDescription;
                onStateTB.Text = tempTag.OnState;
                offStateTB.Text = tempTag.OffState;
            }
            // Left false so K_Button_Click does not overwrite the symbol's valType unless
            // something sets the flag later.
            newConnection = false;
        }

        #region Methods
        /// <summary>
        /// Translates a virtual key plus a keyboard-state snapshot into the character the current
        /// layout produces; GetCharFromKey calls it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags);
        /// <summary>
        /// Fills a 256-byte array with the up or down and toggle state of every key, so ToUnicode
        /// accounts for Shift and Caps Lock.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        /// <summary>
        /// Converts a virtual key code according to MapType; here it is used to get the scan code
        /// ToUnicode needs.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// Blocks any key, other than editing, navigation and arrow keys and Ctrl shortcuts, that
        /// maps to a space or a character outside letters, digits, underscore and dot. A key that yields no character also maps to
        /// a space and is blocked.
        /// </summary>
        private void Text1_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Editing and navigation keys in this list pass untouched, and so does any key pressed
            // while Ctrl is held, so clipboard shortcuts keep working. Every other key is
            // translated to its character first.
            if (e.Key != Key.Return && e.Key != Key.Back && e.Key != Key.Left && e.Key != Key.Down && e.Key != Key.Right && e.Key != Key.Up && e.Key != Key.Delete && e.Key != Key.LeftCtrl && e.Key != Key.Tab && e.Key != Key.Home && e.Key != Key.End && (Keyboard.Modifiers & ModifierKeys.Control) == 0) {
                if (GetCharFromKey(e.Key) == ' ') {
                    e.Handled = true;
                    return;
                }
                // Checks the single character against the same pattern PreviewTextInput uses, so
                // key presses and composed text follow one rule. For example, a key that yields
                // '-' is blocked and one that yields '_' is let through.
                e.Handled = !IsTextAllowed(GetCharFromKey(e.Key).ToString());
            }

        }
        /// <summary>
        /// Rebuilds the per-state rows to match the count typed in statesTB. Each row is a label
        /// tagged with the int i plus two text boxes tagged i+"data" and i+"text"; every other
        /// lookup in this class finds rows only through these tags. Letters, an empty box, other
        /// non-numeric text or a value beyond Int16 leave the rows as they are.
        /// </summary>
        private void statesTB_TextChanged(object sender, TextChangedEventArgs e) {
            // Parsing into a short caps the count at 32767. Text that fails any check leaves
            // previousNumberofStates alone, so the next valid count is compared with the last one
            // actually applied.
            short stateCount;
            if (Regex.Matches(statesTB.Text, "[a-zA-Z]").Count == 0 && statesTB.Text != "" && short.TryParse(statesTB.Text, out stateCount)) {
                int tempInt = stateCount;
                if (tempInt > previousNumberofStates) {
                    // Adds rows previous+1 through the new count; going from 2 to 5 adds rows 3, 4
                    // and 5. Row i sits 25 units lower per step below the match-type control. Its
                    // data box is offset 40 and its text box 60 from the label's left edge.
                    for (int i = previousNumberofStates + 1; i <= tempInt; i++) {
                        double leftAlign = matchtypeLab.Margin.Left;
                        double topAlign = matchtypeLab.Margin.Top + 25 * i;
                        System.Windows.Controls.Label tempLabel = new System.Windows.Controls.Label();
                        tempLabel.Content = Convert.ToString(i) + " :";
                        tempLabel.Margin = new Thickness(leftAlign, topAlign, 0, 0);
                        tempLabel.Tag = i;
                        System.Windows.Controls.TextBox dataTB = new System.Windows.Controls.TextBox();
                        dataTB.Text = "";
                        dataTB.Margin = new Thickness(leftAlign + 40, topAlign, 0, 0);
                        dataTB.Tag = Convert.ToString(i) + "data";
                        System.Windows.Controls.TextBox textTB = new System.Windows.Controls.TextBox();
                        textTB.Text = "";
                        textTB.Margin = new Thickness(leftAlign + 60, topAlign, 0, 0);
                        textTB.Tag = Convert.ToString(i) + "text";
                        multistateGrid.Children.Add(tempLabel);
                        multistateGrid.Children.Add(dataTB);
                        multistateGrid.Children.Add(textTB);
                    }
                }
                else {
                    // Removes rows from the old count down to new+1; going from 5 to 2 removes
                    // rows 5, 4 and 3. When the count is unchanged this loop runs zero times.
                    for (int i = previousNumberofStates; i > tempInt; i--) {
                        // Children are copied into a list first because removing from a collection
                        // while enumerating it throws.
                        List<Label> tempLabelsL = new List<Label>();
                        foreach (Label tl in multistateGrid.Children.OfType<Label>()) {
                            tempLabelsL.Add(tl);
                        }
                        foreach (Label el in tempLabelsL) {
                            if (el.Tag != null) {
                                // Only the row labels made above carry an int Tag; labels with a
                                // null Tag are skipped before the cast.
                                if ((int)el.Tag == i) {
                                    multistateGrid.Children.Remove(el);
                                }
                            }
                        }
                        List<TextBox> tempTextBoxesL = new List<TextBox>();
                        foreach (TextBox tbx in multistateGrid.Children.OfType<TextBox>()) {
                            tempTextBoxesL.Add(tbx);
                        }
                        foreach (TextBox tb in tempTextBoxesL) {
                            if (tb.Tag != null) {
                                if ((string)tb.Tag == (Convert.ToString(i) + "data")) {
                                    multistateGrid.Children.Remove(tb);
                                }
                            }
                        }
                        foreach (TextBox tb in tempTextBoxesL) {
                            if (tb.Tag != null) {
                                if ((string)tb.Tag == (Convert.ToString(i) + "text")) {
                                    multistateGrid.Children.Remove(tb);
                                }
                            }
                        }
                    }
                }
                // Records the count only after the grid matches it.
                previousNumberofStates = tempInt;
            }
        }
        /// <summary>
        /// Index 0 shows numeric formatting and index 1 shows the state table. Any other index
        /// leaves both groups as they are.
        /// </summary>
        private void formatTypeCB_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (formatTypeCoBo.SelectedIndex == 0) {
                multistateGroupBox.Visibility = System.Windows.Visibility.Hidden;
                numericFormattingGB.Visibility = System.Windows.Visibility.Visible;
            }
            else if (formatTypeCoBo.SelectedIndex == 1) {
                multistateGroupBox.Visibility = System.Windows.Visibility.Visible;
                numericFormattingGB.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        /// <summary>
        /// Index 0 re-enables and shows the sign combo. Index 1 forces it to its first entry and
        /// disables it. Index 2 disables and hides it.
        /// </summary>
        private void valueTypeCB_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            switch (valueTypeCoBo.SelectedIndex) {
                case 0://int
                    if (!signCoBo.IsEnabled) {
                        signCoBo.IsEnabled = true;
                    }
                    if (signCoBo.Visibility == Visibility.Hidden)
                        signCoBo.Visibility = Visibility.Visible;
                    break;
                case 1://unsigned int
                    signCoBo.SelectedIndex = 0;
                    signCoBo.IsEnabled = false;
                    break;
                case 2://float
                    signCoBo.IsEnabled = false;
                    signCoBo.Visibility = Visibility.Hidden;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Joins the parts with underscores after trimming the display name. For example, 3, " Pump
        /// " and "Run" give "B3_Pump_Run".
        /// </summary>
        private string GetTagName(uint BlockNumber, string BlockDisplayName, string ShortName) {
            return "B" + BlockNumber.ToString() + "_" + BlockDisplayName.Trim() + "_" + ShortName;
        }

        //Begin TextInput
        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e) {
            if (e.DataObject.GetDataPresent(typeof(String))) {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!(ChangeTags.IsTextAllowed(text))) {
                    e.CancelCommand();
                }
            }
            else {
                e.CancelCommand();
            }
        }
        private void Addr_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Blocks the whole composition if any of its characters is disallowed.
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// The pattern matches any run of characters outside letters, digits, underscore and dot.
        /// "Tank_1.Level" passes, "Tank-1" fails on '-', and an empty string passes because nothing
        /// matches.
        /// </summary>
        private static bool IsTextAllowed(string text) {
            Regex regex = new Regex("[^a-zA-Z0-9_.]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Converts the WPF key to a Win32 virtual key, takes a keyboard-state snapshot, maps the
        /// key to a scan code and asks ToUnicode for the resulting text. The buffer has room for
        /// two characters.
        /// </summary>
        public static char GetCharFromKey(Key key) {
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            ChangeTags.GetKeyboardState(keyboardState);

            uint scanCode = ChangeTags.MapVirtualKey((uint)virtualKey, ChangeTags.MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ChangeTags.ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            // ToUnicode returns -1 for a dead key and 0 when there is no character; both leave the
            // default space. For 1 or more characters, only the first is returned.
            switch (result) {
                case -1:
                    break;
                case 0:
                    break;
                case 1: {
                    ch = stringBuilder[0];
                    break;
                }
                default: {
                    ch = stringBuilder[0];
                    break;
                }
            }
            return ch;
        }

        /// <summary>
        /// Applies each checked field to every selected point, then rebuilds its tag and resizes
        /// its symbol.
        /// </summary>
        private void K_Button_Click(object sender, RoutedEventArgs e) {
            bool go = true;

            foreach (var item in Tags) {
                
                DesignerItem tag = item.TagBlock;
                // The symbol's parent is cast to the designer canvas, whose view model owns the
                // Modbus list holding the register map.
                DesignerCanvas.DesignerCanvas tempCanvas = (DesignerCanvas.DesignerCanvas)tag.Parent;
                ModbusList tempModbusList = tempCanvas.canVMod.NMtoUse.MDBList;
                List<int> tempCoilAddrList = tempModbusList.usedRegs.Keys.ToList();
                List<int> tempRegAddrList = tempModbusList.usedCoils.Keys.ToList();
                List<Connector> tags = new List<Connector>();
                tags = new List<Connector>();
                ((DesignerCanvas.DesignerCanvas)tag.Parent).GetConnectors(tag, tags);


                // Each mode records its name and frees the tag's register, but only when the map
                // entry at sourceAddress belongs to this symbol. A null sourceAddress converts to
                // 0 for the lookup, and the inner null check then stops key 0 from being freed for
                // it.
                if (modbusModeCB.IsChecked == true) {
                    switch (modAddBox1.SelectedIndex) {
                        case 0:
                            item.addressMode = "F(x)";
                            if (tempModbusList.usedRegs.ContainsKey(Convert.ToInt16(item.sourceAddress))) {
                                if (item.sourceAddress != null && tempModbusList.usedRegs[Convert.ToInt16(item.sourceAddress)] == tag) {
                                    tempModbusList.usedRegs.Remove(Convert.ToInt16(item.sourceAddress));
                                }
                            }
                            break;
                        case 1:
                            item.addressMode = "History";
                            if (tempModbusList.usedRegs.ContainsKey(Convert.ToInt16(item.sourceAddress))) {
                                if (item.sourceAddress != null && tempModbusList.usedRegs[Convert.ToInt16(item.sourceAddress)] == tag) {
                                    tempModbusList.usedRegs.Remove(Convert.ToInt16(item.sourceAddress));
                                }
                            }
                            break;
                        case 2:
                            item.addressMode = "Other";
                            if (tempModbusList.usedRegs.ContainsKey(Convert.ToInt16(item.sourceAddress))) {
                                if (item.sourceAddress != null && tempModbusList.usedRegs[Convert.ToInt16(item.sourceAddress)] == tag) {
                                    tempModbusList.usedRegs.Remove(Convert.ToInt16(item.sourceAddress));
                                }
                            }
                            break;
                        case 3:
                            // Manual mode frees the register first, then claims it again. The else
                            // branch is reached only when another symbol owns the address. In that
                            // case the tag moves to findnextavailableRegister's result, stored
                            // back as a string, and that register is claimed instead.
                            item.addressMode = "Manual";
                            if (tempModbusList.usedRegs.ContainsKey(Convert.ToInt16(item.sourceAddress))) {
                                if (item.sourceAddress != null && tempModbusList.usedRegs[Convert.ToInt16(item.sourceAddress)] == tag) {
                                    tempModbusList.usedRegs.Remove(Convert.ToInt16(item.sourceAddress));
                                }
                            }
                            if (!tempModbusList.usedRegs.ContainsKey(Convert.ToInt16(item.sourceAddress))) {
                                tempModbusList.usedRegs.Add(Convert.ToInt16(item.sourceAddress), tag);
                            }
                            else if (tempModbusList.usedRegs[Convert.ToInt16(item.sourceAddress)] != tag) {
                                item.sourceAddress = (tempModbusList.findnextavailableRegister()).ToString();
                                tempModbusList.usedRegs.Add(Convert.ToInt16(item.sourceAddress), tag);
                            }
                            break;
                        // Any other index is treated the same as "Other".
                        default:
                            item.addressMode = "Other";
                            if (tempModbusList.usedRegs.ContainsKey(Convert.ToInt16(item.sourceAddress))) {
                                if (item.sourceAddress != null && tempModbusList.usedRegs[Convert.ToInt16(item.sourceAddress)] == tag) {
                                    tempModbusList.usedRegs.Remove(Convert.ToInt16(item.sourceAddress));
                                }
                            }
                            break;
                    }


                }

                // The prefix is prepended to the current name each time it is applied. Prefix "P_"
                // on "Flow" gives "P_Flow", and applying it again gives "P_P_Flow".
                if (prefixCB.IsChecked == true) {
                    item.prefixString = prefixTB.Text;
                    item.DisplayName = prefixTB.Text + item.DisplayName;
                }




                // "Read and Write" puts a source arrow on every connection of every connector on
                // the symbol; any other access text removes it.
                if (accessCB.IsChecked == true) {
                    item.access = accessCoBo.Text;
                    if (item.access == "Read and Write") {
                        foreach (Connector c in tags) {
                            foreach (Connection con in c.conVMod.ConnectionsLt) {
                                con.connVMod.SourceArrowSymbolAS = ArrowSymbol.Arrow;
                            }
                        }
                    }
                    else {
                        foreach (Connector c in tags) {
                            foreach (Connection con in c.conVMod.ConnectionsLt) {
                                con.connVMod.SourceArrowSymbolAS = ArrowSymbol.None;
                            }
                        }
                    }
                }


                if (onStateCB.IsChecked == true) {
                    item.OnState = onStateTB.Text;
                }

                if (offStateCB.IsChecked == true) {
                    item.OffState = offStateTB.Text;
                }


                // The per-tag key check matters because the boxes' enabled state reflects only the
                // first tag. Another tag that inherits this field is skipped here even when the
                // box is editable.
                if (item.thingsToInherit != null) {
                    if (!item.thingsToInherit.ContainsKey("dataFrom")) {
                        if (dataFromCB.IsChecked == true && dataFromTB.IsEnabled) {
                            // Any letter in the text marks the tag as referencing; the value is
                            // stored either way. "Tank1.Level" sets referencing, while "100" is
                            // stored and leaves the flag as it was, since nothing here clears it.
                            if (Regex.Matches(dataFromTB.Text, "[a-zA-Z]").Count > 0) {
                                item.referencing = true;
                                item.dataFrom = dataFromTB.Text;
                            }
                            else {
                                item.dataFrom = dataFromTB.Text;
                            }

                        }
                    }
                    if (!item.thingsToInherit.ContainsKey("dataTo")) {
                        if (dataToCB.IsChecked == true && dataToTB.IsEnabled) {
                            if (Regex.Matches(dataToTB.Text, "[a-zA-Z]").Count > 0) {
                                item.referencing = true;

                                item.dataTo = dataToTB.Text;

                            }
                            else {
                                item.dataTo = dataToTB.Text;
                            }
                        }
                    }
                    if (!item.thingsToInherit.ContainsKey("displayFrom")) {
                        if (dispFromCB.IsChecked == true && dispFromTB.IsEnabled) {
                            if (Regex.Matches(dispFromTB.Text, "[a-zA-Z]").Count > 0) {
                                item.referencing = true;
                                item.displayFrom = dispFromTB.Text;
                            }
                            else {
                                item.displayFrom = dispFromTB.Text;
                            }
                        }
                    }
                    if (!item.thingsToInherit.ContainsKey("displayTo")) {
                        if (dispToCB.IsChecked == true && dispToTB.IsEnabled) {
                            if (Regex.Matches(dispToTB.Text, "[a-zA-Z]").Count > 0) {
                                item.referencing = true;

                                item.displayTo = dispToTB.Text;

                            }
                            else {
                                item.displayTo = dispToTB.Text;
                            }
                        }
                    }
                }
                else {
                    // With no inheritance dictionary, only the checkbox and the box's enabled
                    // state decide whether a range value is copied.
                    if (dataFromCB.IsChecked == true && dataFromTB.IsEnabled) {
                        if (Regex.Matches(dataFromTB.Text, "[a-zA-Z]").Count > 0) {
                            item.referencing = true;
                            item.dataFrom = dataFromTB.Text;
                        }
                        else {
                            item.dataFrom = dataFromTB.Text;
                        }
                    }
                    if (dataToCB.IsChecked == true && dataToTB.IsEnabled) {
                        if (Regex.Matches(dataToTB.Text, "[a-zA-Z]").Count > 0) {
                            item.referencing = true;
                            item.dataTo = dataToTB.Text;
                        }
                        else {
                            item.dataTo = dataToTB.Text;
                        }
                    }

                    if (dispFromCB.IsChecked == true && dispFromTB.IsEnabled) {
                        if (Regex.Matches(dispFromTB.Text, "[a-zA-Z]").Count > 0) {
                            item.referencing = true;
                            item.displayFrom = dispFromTB.Text;
                        }
                        else {
                            item.displayFrom = dispFromTB.Text;
                        }
                    }
                    if (dispToCB.IsChecked == true && dispToTB.IsEnabled) {
                        if (Regex.Matches(dispToTB.Text, "[a-zA-Z]").Count > 0) {
                            item.referencing = true;
                            item.displayTo = dispToTB.Text;
                        }
                        else {
                            item.displayTo = dispToTB.Text;
                        }
                    }
                }

                //Only add multi states if there aren't any errors
                if (limitCB.IsChecked == true) {
                    item.Limit = limitTB.Text;
                }
                if (defaultCB.IsChecked == true) {
                    item.Multi_State_Default = defaultTB.Text;
                }
                // matchtypeLab is the match-type checkbox; its margin also anchors the position of
                // the state rows.
                if (matchtypeLab.IsChecked == true) {
                    item.MatchType = matchTypeCB.SelectedIndex;
                }
                short stateCount;
                // Same validation as statesTB_TextChanged. getMultiStates runs once per tag, so
                // each tag gets its own dictionary rather than a shared one.
                if (statesCB.IsChecked == true && Regex.Matches(statesTB.Text, "[a-zA-Z]").Count == 0 && statesTB.Text != "" && short.TryParse(statesTB.Text, out stateCount)) {
                    item.multiStates = getMultiStates();
                }
                if (minValCB.IsChecked == true) {
                    item.minValue = minValTB.Text;
                }
                if (maxValCB.IsChecked == true) {
                    item.maxValue = maxValTB.Text;
                }
                if (dbdpCB.IsChecked == true) {
                    item.digitsbeforeDP = dbdpTB.Text;
                }
                if (dadpCB.IsChecked == true) {
                    item.digitsafterDP = dadpTB.Text;
                }
                if (unitsCB.IsChecked == true) {
                    item.Units = unitsTB.Text;
                }
                if (labelCB.IsChecked == true) {
                    item.dataLabel = labelTB.Text;
                }
                if (descCB.IsChecked == true) {
                    item.dataDescription = descrTB.Text;
                }
                if (scaleAsCB.IsChecked == true) {
                    // Indices outside 0..2 leave the tag's scaling unchanged.
                    switch (scaleAsCoBo.SelectedIndex) {
                        case 0:
                            item.scaling = "Do Not Scale";
                            break;
                        case 1:
                            item.scaling = "Scale to Integer";
                            break;
                        case 2:
                            item.scaling = "Scale to Floating Point";
                            break;
                        default:
                            break;
                    }
                }
                if (signModeCB.IsChecked == true) {
                    // Indices outside 0..2 leave the tag's sign mode unchanged.
                    switch (signModeCoBo.SelectedIndex) {
                        case 0:
                            item.signMode = "Unsigned";
                            break;
                        case 1:
                            item.signMode = "Soft Sign";
                            break;
                        case 2:
                            item.signMode = "Hard Sign";
                            break;
                        default:
                            break;
                    }
                }
                // The node is assigned and every field above is set before createTag, so the
                // rebuilt tag reflects this dialog's values.
                item.TagNode = (tempCanvas.canVMod.Node);
                item.createTag();
                if (newConnection) {
                    tag.valType = valueType;
                }

                // Resizes a multi-state symbol to fit its text, with a minimum of 40, rounded to
                // 20-unit steps plus 5. Text 73 wide gives factor 73/20+1 = 4 and width 85. Text
                // 30 wide is raised to 40, giving factor 3 and width 65. The height is fixed at
                // 20.
                if (tag.itemType == "MultiTagFlag") {
                    var tg = (Grid)tag.Content;
                    var second = tg.Children[0];
                    System.Windows.Controls.Border tempBorder = null;
                    // The first child is used only when it is exactly a Border; otherwise the
                    // symbol keeps its size.
                    if (second.GetType() == typeof(System.Windows.Controls.Border)) {
                        tempBorder = second as System.Windows.Controls.Border;
                    }
                    if (tempBorder != null) {
                        int minWidth = 40;
                        var temp = (System.Windows.Controls.TextBlock)tempBorder.Child;
                        temp.VerticalAlignment = VerticalAlignment.Center;
                        FormattedText formattedText = new FormattedText(
                                 temp.Text,
                                 System.Globalization.CultureInfo.CurrentCulture,
                                 FlowDirection.LeftToRight,
                                 new Typeface(temp.FontFamily, temp.FontStyle, temp.FontWeight, temp.FontStretch),
                                 temp.FontSize,
                                 Brushes.Black);

                        Size tempSize = new Size(formattedText.Width, formattedText.Height);

                        if (tempSize.Width < minWidth) {
                            tempSize.Width = minWidth;
                        }
                        int factor = Convert.ToInt32(tempSize.Width) / 20;
                        factor += 1;
                        temp.Width = tempSize.Width;
                        temp.Height = tempSize.Height;
                        tempBorder.Width = (20 * factor) + 5;
                        tempBorder.Height = 20;
                        tg.Height = tempBorder.Height;
                        tg.Width = tempBorder.Width;
                        tag.Width = tempBorder.Width;
                        tag.Height = tempBorder.Height;
                        tag.updateToolTip();
                    }
                }
                //Begin Data Flag
                if (tag.itemType == "DataTagFlag") {
                    var temp = (Border)tag.Content;
                    var temp1 = (System.Windows.Controls.TextBlock)temp.Child;
                    temp1.VerticalAlignment = VerticalAlignment.Center;
                    FormattedText formattedText = new FormattedText(
                                 temp1.Text,
                                 System.Globalization.CultureInfo.CurrentCulture,
                                 FlowDirection.LeftToRight,
                                 new Typeface(temp1.FontFamily, temp1.FontStyle, temp1.FontWeight, temp1.FontStretch),
                                 temp1.FontSize,
                                 Brushes.Black);

                    Size tempSize = new Size(formattedText.Width, formattedText.Height);
                    int factor = Convert.ToInt32(tempSize.Width) / 20;
                    factor += 1;
                    temp1.Width = tempSize.Width;
                    temp1.Height = tempSize.Height;
                    temp.Width = (20 * factor) + 5;
                    temp.Height = 25;
                    tag.Width = temp.Width;
                    tag.Height = temp.Height;
                    tag.updateToolTip();
                    // Comments are copied only for data symbols; other symbol types ignore the
                    // comment box.
                    if (commentCB.IsChecked == true) {
                        item.TagBlock.Comments = commentTxt.Text;
                    }

                }
            }
            // A true DialogResult tells the caller that the tags were changed.
            if (go) {
                DialogResult = true;
                Close();
            }
        }
        /// <summary>
        /// Builds keys 1..count, each holding [data, text] read from the boxes tagged i+"data" and
        /// i+"text". A missing box leaves that element null. For two rows the result is {1: [d1,
        /// t1], 2: [d2, t2]}. The caller has already validated statesTB.
        /// </summary>
        private Dictionary<int, string[]> getMultiStates() {
            int tempInt = Convert.ToInt16(statesTB.Text);
            Dictionary<int, string[]> tempStates = new Dictionary<int, string[]>();
            for (int i = 1; i <= tempInt; i++) {
                string[] tStrings = new string[2];
                List<TextBox> tempTextBoxesL = new List<TextBox>();
                foreach (TextBox tb in multistateGrid.Children.OfType<TextBox>()) {
                    tempTextBoxesL.Add(tb);
                }
                foreach (TextBox tb in tempTextBoxesL) {
                    if (tb.Tag != null) {
                        if ((string)tb.Tag == (Convert.ToString(i) + "data")) {
                            tStrings[0] = tb.Text;
                        }
                        if ((string)tb.Tag == (Convert.ToString(i) + "text")) {
                            tStrings[1] = tb.Text;
                        }
                    }
                }
                tempStates.Add(i, tStrings);
            }
            return tempStates;
        }

        /// <summary>
        /// Reads a tab-separated file whose first line is a header and is skipped. A cancelled
        /// dialog leaves the text empty, which splits into one element, so nothing changes.
        /// </summary>
        private void importstButton_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            string text = "";
            openFileDialog.Filter = "Text (*.txt)|*.txt|All Files (*.*)|*.*";
            if (openFileDialog.ShowDialog() == true) {
                using (StreamReader reader = new StreamReader(openFileDialog.FileName)) {
                    text = reader.ReadToEnd();
                }

            }
            // The count is the number of lines minus the header, and minus one more when the file
            // ends in a newline. For example, "Data\tText\n5\t\"On\"\n6\t\"Off\"\n" splits into 4
            // pieces with an empty last one, giving 2 states.
            string[] multiEqual = text.Split('\n');
            if (multiEqual.Length > 1) {
                if (multiEqual[multiEqual.Length - 1].Length > 0) {
                    // Setting the count runs statesTB_TextChanged first, so the rows exist before
                    // the boxes are collected below.
                    statesTB.Text = (multiEqual.Length - 1).ToString();
                }
                else {
                    statesTB.Text = (multiEqual.Length - 2).ToString();
                }
                List<TextBox> tempTextBoxes = new List<TextBox>();
                foreach (TextBox tb in multistateGrid.Children.OfType<TextBox>()) {
                    tempTextBoxes.Add(tb);
                }
                for (int i = 1; i < multiEqual.Length; i++) {
                    string[] temp = multiEqual[i].Split('\t');
                    // Lines without a tab are skipped and leave their row's boxes as they were;
                    // the data column is copied as is.
                    if (temp.Length > 1) {
                        foreach (TextBox tb in tempTextBoxes) {
                            if (tb.Tag != null) {
                                if ((string)tb.Tag == (Convert.ToString(i) + "data")) {
                                    tb.Text = temp[0];
                                }
                                if ((string)tb.Tag == (Convert.ToString(i) + "text")) {
                                    // Drops the first and last character, which are the
                                    // surrounding quotes. With CRLF line ends the last character
                                    // is '\r' instead: "\"On\"\r" becomes "On\"", and the next
                                    // step strips the leftover quote to leave "On".
                                    tb.Text = temp[1].Length >= 2 ? temp[1].Substring(1, temp[1].Length - 2) : "";
                                    if (tb.Text.Length > 0 && tb.Text.Substring(tb.Text.Length - 1, 1) == "\"") {
                                        tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
                                    }
                                }

                            }
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Writes a fixed header line, then one line per row with the data, a tab and the text in
        /// double quotes, joined by '\n' with no trailing newline. Importing the file restores the
        /// same count and values. Two rows give the header, "5\t\"On\"" and "6\t\"Off\"".
        /// </summary>
        private void exportstButton_Click(object sender, RoutedEventArgs e) {
            short stateCount;
            if (Regex.Matches(statesTB.Text, "[a-zA-Z]").Count == 0 && statesTB.Text != "" && short.TryParse(statesTB.Text, out stateCount)) {
                // The array holds one slot for the header plus one per state, so a count of 0
                // writes only the header.
                string[] equalToandText = new string[Convert.ToInt16(statesTB.Text) + 1];
                equalToandText[0] = "Data    Text";

                List<TextBox> tempTextBoxes = new List<TextBox>();
                foreach (TextBox tb in multistateGrid.Children.OfType<TextBox>()) {
                    tempTextBoxes.Add(tb);
                }
                for (int i = 1; i < equalToandText.Length; i++) {
                    string[] temp = new string[2];
                    foreach (TextBox tb in tempTextBoxes) {
                        if (tb.Tag != null) {
                            if ((string)tb.Tag == (Convert.ToString(i) + "data")) {
                                temp[0] = tb.Text;
                            }
                            if ((string)tb.Tag == (Convert.ToString(i) + "text")) {
                                temp[1] = "\"" + tb.Text + "\"";
                            }
                        }
                    }
                    // A row whose box is missing joins its null element as an empty string.
                    equalToandText[i] = string.Join("\t", temp);
                }
                string text = string.Join("\n", equalToandText);
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.Filter = "Files (*.txt)|*.txt|All Files (*.*)|*.*";
                // A cancelled save dialog writes nothing.
                if (saveFileDialog1.ShowDialog() == true) {
                    FileIO.WriteToTextFile(saveFileDialog1.FileName, text);
                }
            }
        }
        #endregion

    }
}
