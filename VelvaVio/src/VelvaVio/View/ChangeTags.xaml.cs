/*
 * A WPF dialog that edits shared settings of one or more tags in a single pass. The constructor
 * fills the fields from the first tag in the list and shows either the register panels or the coil
 * panel, depending on that tag's valueType. The OK handler walks every tag and copies only the
 * fields whose check box is ticked. It then updates Modbus register claims on the block's canvas,
 * sets connector arrows, calls CreateTag and resizes the block to fit its text. Multi-state rows
 * are built at run time in multistateGrid and found by Tag strings such as "3data" and "3text".
 * The count box, import, export and getMultiStates all depend on that naming and on
 * previousNumberofStates.
 */
using System.Windows.Media;
using DraveZa_Library;
using GongSolutions.Wpf.DragDrop.Utilities;
using Microsoft.Win32;
using VelvaVio.View.DesignerCanvas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using static VelvaVio.View.DesignerCanvas.DesignerCanvas;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for ChangeTags.xaml
    /// </summary>
    public partial class ChangeTags : Window
    {
        /// <summary>
        /// Win32 call that turns a virtual key, its scan code and a 256-byte keyboard state into
        /// characters in the buffer. The return value is the number of characters written; 0 means
        /// none and a negative value means a dead key. GetCharFromKey is its only caller here.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out, MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder pwszBuff, int cchBuff, uint wFlags);

        /// <summary>
        /// Fills the 256-byte array with the up/down and toggle state of each virtual key. This
        /// lets ToUnicode apply Shift and Caps Lock when it picks the character.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        /// <summary>
        /// Translation modes for MapVirtualKey; this class passes only MAPVK_VK_TO_VSC.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }

        /// <summary>
        /// Converts a virtual key to the hardware scan code that ToUnicode expects as its second
        /// argument.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// Number of state rows that exist in multistateGrid right now. It starts at 0, and
        /// statesTB_TextChanged compares each new count with it to decide which rows to add or
        /// remove.
        /// </summary>
        int previousNumberofStates;

        /// <summary>
        /// Tags being edited. The constructor reads only the first one, while the OK handler writes
        /// to every one.
        /// </summary>
        public List<Tag> Tags;

        string previousName;

        /// <summary>
        /// Set to false in the constructor. When it is true, the OK handler copies valueType onto
        /// each tag block's valType.
        /// </summary>
        bool newConnection;
        public string valueType;

        App bas = App.Instance;
        // constructor for the dialog
        public ChangeTags(List<Tag> tags)
        {
            // Tags.First throws on an empty list, so the caller must pass at least one tag.
            Tags = tags;

            var Tag = Tags.First<Tag>();


            App bas = App.Instance;
           
               
                // Owner is set before the window is shown, so CenterOwner centres the dialog over
                // the start window.
                Owner = bas.StartWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                InitializeComponent();

                // The prefix box is filtered twice: typed text goes through Addr_PreviewTextInput
                // and key presses through Text1_PreviewKeyDown. Between them they reject
                // characters outside letters, digits, underscore and period.
                prefixTB.PreviewTextInput += new TextCompositionEventHandler(this.Addr_PreviewTextInput);

                prefixTB.PreviewKeyDown += new KeyEventHandler(Text1_PreviewKeyDown);

                prefixTB.Focus();

                // These handlers are attached before any field is filled, so the assignments below
                // run them. Setting SelectedIndex toggles the numeric and multi-state panels, and
                // setting statesTB.Text creates the rows that the loop below fills.
                formatTypeCoBo.SelectionChanged += formatTypeCB_SelectionChanged;
                valueTypeCoBo.SelectionChanged += valueTypeCB_SelectionChanged;
                statesTB.TextChanged += statesTB_TextChanged;

                previousName = Tag.DisplayName;
                //showing different properties of the block that the designer wants to edit
                if (Tag.valueType == "register" || Tag.valueType == "SINT16" || Tag.valueType == "SINT32" || Tag.valueType == "UINT16" || Tag.valueType == "UINT32")
                {
                    // Register-like value types share this branch: register fields and numeric
                    // formatting are shown, and the coil fields are hidden.
                    registerfields1.Visibility = Visibility.Visible;
                    numericFormattingGB.Visibility = Visibility.Visible;
                    multistateGroupBox.Visibility = Visibility.Hidden;
                    coilfields1.Visibility = Visibility.Hidden;


                    // These indices are set to 0 first and then overwritten with the tag's stored
                    // indices further down.
                    formatTypeCoBo.IsEnabled = true;
                    formatTypeCoBo.SelectedIndex = 0;
                    valueTypeCoBo.IsEnabled = true;
                    valueTypeCoBo.SelectedIndex = 0;
                    signCoBo.IsEnabled = true;
                    signCoBo.SelectedIndex = 0;

                    // Items are added in code, so index 1 means "Read and Write". Any other access
                    // value, including null, selects "Read Only".
                    accessCoBo.Items.Add("Read Only");
                    accessCoBo.Items.Add("Read and Write");
                    if (Tag.access == "Read and Write")
                    {
                        accessCoBo.SelectedIndex = 1;

                    }
                    else
                    {
                        accessCoBo.SelectedIndex = 0;
                    }

                    // An inherited field shows "Copied From : " plus its source and is disabled.
                    // The OK handler skips disabled or inherited fields, so the tag's own value
                    // for that field is kept.
                    if (Tag.thingsToInherit != null)
                    {
                        if (Tag.thingsToInherit.ContainsKey("dataFrom"))
                        {
                            dataFromTB.Text = "Copied From : " + Tag.thingsToInherit["dataFrom"];
                            dataFromTB.IsEnabled = false;
                        }
                        else
                        {
                            dataFromTB.Text = Tag.dataFrom;
                        }

                        if (Tag.thingsToInherit.ContainsKey("dataTo"))
                        {
                            dataToTB.Text = "Copied From : " + Tag.thingsToInherit["dataTo"];
                            dataToTB.IsEnabled = false;
                        }
                        else
                        {
                            dataToTB.Text = Tag.dataTo;
                        }

                        if (Tag.thingsToInherit.ContainsKey("displayFrom"))
                        {
                            dispFromTB.Text = "Copied From : " + Tag.thingsToInherit["displayFrom"];
                            dispFromTB.IsEnabled = false;
                        }
                        else
                        {
                            dispFromTB.Text = Tag.displayFrom;
                        }

                        if (Tag.thingsToInherit.ContainsKey("displayTo"))
                        {
                            dispToTB.Text = "Copied From : " + Tag.thingsToInherit["displayTo"];
                            dispToTB.IsEnabled = false;
                        }
                        else
                        {
                            dispToTB.Text = Tag.displayTo;
                        }
                    }
                    else
                    {
                        dataFromTB.Text = Tag.dataFrom;
                        dataToTB.Text = Tag.dataTo;
                        dispFromTB.Text = Tag.displayFrom;
                        dispToTB.Text = Tag.displayTo;
                    }




                    minValTB.Text = Tag.minValue;
                    maxValTB.Text = Tag.maxValue;
                    dbdpTB.Text = Tag.digitsbeforeDP;
                    dadpTB.Text = Tag.digitsafterDP;
                    unitsTB.Text = Tag.Units;
                    labelTB.Text = Tag.dataLabel;
                    descrTB.Text = Tag.dataDescription;

                    // Restoring FormatType raises formatTypeCB_SelectionChanged, which shows the
                    // multi-state group for index 1 and numeric formatting for index 0.
                    formatTypeCoBo.SelectedIndex = Tag.FormatType;
                    valueTypeCoBo.SelectedIndex = Tag.valTypeIndex;
                    signCoBo.SelectedIndex = Tag.signIndex;
                    limitTB.Text = Tag.Limit;
                    defaultTB.Text = Tag.Multi_State_Default;
                    matchTypeCB.SelectedIndex = Tag.MatchType;

                    // Writing the count into statesTB runs statesTB_TextChanged, which creates
                    // rows 1..count before they are filled. For example, three stored states
                    // create rows tagged "1data"/"1text" through "3data"/"3text". The loop then
                    // matches each dictionary key to those tags, with [0] as the data value and
                    // [1] as the text.
                    if (Tag.multiStates != null)
                    {
                        statesTB.Text = Tag.multiStates.Count.ToString();




                        foreach (var key in Tag.multiStates.Keys)
                        {
                            // The grid's children are copied into a list before matching, because
                            // row lookup goes through Tag strings rather than positions.
                            List<TextBox> txB = new List<TextBox>();
                            foreach (TextBox textBox in multistateGrid.Children.OfType<TextBox>())
                            {
                                txB.Add(textBox);
                            }
                            foreach (TextBox item in txB)
                            {
                                if (item.Tag != null)
                                {
                                    if ((string)item.Tag == key.ToString() + "data")
                                    {
                                        item.Text = Tag.multiStates[key][0];
                                    }
                                    if ((string)item.Tag == key.ToString() + "text")
                                    {
                                        item.Text = Tag.multiStates[key][1];
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Coil-type tags get only the coil panel. The format, value-type and sign
                    // combos are disabled, so their SelectedIndex is never set in this branch.
                    registerfields1.Visibility = Visibility.Hidden;
                    numericFormattingGB.Visibility = Visibility.Hidden;
                    multistateGroupBox.Visibility = Visibility.Hidden;
                    coilfields1.Visibility = Visibility.Visible;


                    formatTypeCoBo.IsEnabled = false;
                    valueTypeCoBo.IsEnabled = false;
                    signCoBo.IsEnabled = false;

                    // Only this branch puts the tag's DisplayName into the prefix box; for
                    // register tags the box starts empty.
                    prefixTB.Text = Tag.DisplayName;

                    accessCoBo.Items.Add("Read Only");
                    accessCoBo.Items.Add("Read and Write");
                    if (Tag.access == "Read and Write")
                    {
                        accessCoBo.SelectedIndex = 1;

                    }
                    else
                    {
                        accessCoBo.SelectedIndex = 0;
                    }


                    labelTB.Text = Tag.dataLabel;
                    descrTB.Text = Tag.dataDescription;
                    onStateTB.Text = Tag.OnState;
                    offStateTB.Text = Tag.OffState;
                }


                // A freshly opened dialog never copies valueType onto the blocks unless
                // newConnection is set to true later.
                newConnection = false;
        }

        private void Text1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Navigation and editing keys pass unchecked. While Ctrl is held every key
            // passes, so shortcuts still reach the box.
            if (e.Key != Key.Return
                && e.Key != Key.Back
                && e.Key != Key.Left
                && e.Key != Key.Down
                && e.Key != Key.Right
                 && e.Key != Key.Up
                && e.Key != Key.Delete
                 && e.Key != Key.LeftCtrl && e.Key != Key.Tab && e.Key != Key.Home && e.Key != Key.End
                 && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
   
                // GetCharFromKey returns ' ' both for the space bar and for any key that produces
                // no character, such as a function key. All of these are swallowed here.
                if(GetCharFromKey(e.Key) == ' ')
                {
                    e.Handled = true;
                    return;
                }

                // Any other character is checked against the same pattern used for typed and
                // pasted text. For example, '-' is blocked and '_' passes.
                e.Handled = !IsTextAllowed(GetCharFromKey(e.Key).ToString());
            }
        }

        private void statesTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text, text containing any letter or text that is not an Int16 leaves the rows
            // as they are. Otherwise the rows grow or shrink to the count, and
            // previousNumberofStates follows it.
            short parsedStates;
            if (Regex.Matches(statesTB.Text, "[a-zA-Z]").Count == 0 && statesTB.Text != "" && short.TryParse(statesTB.Text, out parsedStates))
            {
                int states = parsedStates;
                if (states > previousNumberofStates)
                {
                    // New rows are numbered from previousNumberofStates+1 to the new count. Each
                    // row sits 25 px per index below matchtypeLab's top margin, with the data box
                    // 40 px and the text box 60 px to the right. For example, row 2 lies at
                    // top+50. The label's Tag is an int and the boxes' Tags are strings, and every
                    // other method relies on those types.
                    for (int i = previousNumberofStates + 1; i <= states; i++)
                    {
                        double Xoffset = matchtypeLab.Margin.Left;
                        double Yoffset = matchtypeLab.Margin.Top + 25 * (i);
                        Label lbl = new Label();
                        lbl.Content = i.ToString() + " :";
                        lbl.Margin = new Thickness(Xoffset, Yoffset, 0, 0);
                        lbl.Tag = i;

                        TextBox txtD = new TextBox();
                        txtD.Text = "";
                        txtD.Margin = new Thickness(Xoffset + 40, Yoffset, 0, 0);
                        txtD.Tag = i.ToString() + "data";

                        TextBox txtT = new TextBox();
                        txtT.Text = "";
                        txtT.Margin = new Thickness(Xoffset + 60, Yoffset, 0, 0);
                        txtT.Tag = i.ToString() + "text";

                        multistateGrid.Children.Add(lbl);
                        multistateGrid.Children.Add(txtD);
                        multistateGrid.Children.Add(txtT);
                    }
                }
                else
                {
                    // Rows are removed from the highest index downward. Going from 5 to 3 removes
                    // rows 5 and 4. Children are copied into lists first because a
                    // UIElementCollection cannot be changed while it is being enumerated.
                    for (int i = previousNumberofStates; i > states; i--)
                    {
                        List<Label> labels = new List<Label>();
                        foreach (Label label in multistateGrid.Children.OfType<Label>())
                        {
                            labels.Add(label);
                        }
                        foreach (Label item in labels)
                        {
                            if (item.Tag != null)
                            {
                                if ((int)item.Tag == i)
                                {
                                    multistateGrid.Children.Remove(item);
                                }
                            }
                        }

                        List<TextBox> txB = new List<TextBox>();
                        foreach (TextBox textBox in multistateGrid.Children.OfType<TextBox>())
                        {
                            txB.Add(textBox);
                        }
                        foreach (TextBox item in txB)
                        {
                            if (item.Tag != null)
                            {
                                if ((string)item.Tag == i.ToString() + "data")
                                {
                                    multistateGrid.Children.Remove(item);
                                }
                            }
                        }

                        // The same snapshot is scanned a second time for the text box. Removing
                        // the data box earlier does not affect this list.
                        foreach (TextBox item in txB)
                        {
                            if (item.Tag != null)
                            {
                                if ((string)item.Tag == i.ToString() + "text")
                                {
                                    multistateGrid.Children.Remove(item);
                                }
                            }
                        }
                    }
                }
                // This is updated only after a valid count, so later changes are measured against
                // the rows that actually exist.
                previousNumberofStates = states;
            }
        }


        private void formatTypeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Index 0 is numeric display and index 1 is multi-state; any other index leaves both
            // groups as they are.
            if (formatTypeCoBo.SelectedIndex == 0)
            {
                multistateGroupBox.Visibility = Visibility.Hidden;
                numericFormattingGB.Visibility = Visibility.Visible;
            }
            else if (formatTypeCoBo.SelectedIndex == 1)
            {
                multistateGroupBox.Visibility = Visibility.Visible;
                numericFormattingGB.Visibility = Visibility.Hidden;
            }

        }

        private void valueTypeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 enables and reshows the sign combo, which undoes case 2. Index 1 forces sign
            // index 0 and locks it. Index 2 disables and hides it.
            switch (valueTypeCoBo.SelectedIndex)
            {
                case 0:
                    if (!signCoBo.IsEnabled)
                    {
                        signCoBo.IsEnabled = true;
                    }
                    if (signCoBo.Visibility == Visibility.Hidden)
                    {
                        signCoBo.Visibility = Visibility.Visible;
                    }
                    break;
                case 1:
                    signCoBo.SelectedIndex = 0;
                    signCoBo.IsEnabled = false;
                    break;
                case 2:
                    signCoBo.IsEnabled = false;
                    signCoBo.Visibility = Visibility.Hidden;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Get an automatically generated tag name
        /// </summary>
        /// <param name="BlockNumber"></param>
        /// <param name="BlockDisplayName"></param>
        /// <param name="ShortName"></param>
        /// <returns>
        /// string - tagname
        /// </returns>
        private string GetTagName(uint BlockNumber, string BlockDisplayName, string ShortName)
        {
            // Builds "B" + block number + "_" + trimmed display name + "_" + short name. For
            // example, 7, " Pump " and "SP" give "B7_Pump_SP". Only the display name is trimmed.
            string tagname;
            
            tagname = "B" + BlockNumber.ToString() + "_" + BlockDisplayName.Trim() + "_" + ShortName;

            return tagname;

        }

        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste goes through only if it carries string data made entirely of allowed
            // characters. Any non-text data is refused.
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

        private void Addr_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text that fails the character check is marked handled, so it never reaches the
            // box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            // The pattern matches any run of characters other than ASCII letters, digits,
            // underscore and period. An empty string has no match and is allowed; "ab.1" passes
            // and "a-b" does not.
            Regex regex = new Regex("[^a-zA-Z0-9_.]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

      

        public static char GetCharFromKey(Key key)
        {
            // ' ' is the fallback returned when ToUnicode produces no character. That is why
            // callers cannot tell it apart from a real space.
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            // Reading the live keyboard state lets modifiers shape the result. Shift with the A
            // key yields 'A', and without Shift it yields 'a' under a layout where A maps to that
            // letter.
            GetKeyboardState(keyboardState);

            var scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            // The buffer holds two characters. When ToUnicode writes more than one, only the first
            // is kept by the default branch.
            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
                default:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
            }
            return ch;
        }

        private void K_Button_Click(object sender, RoutedEventArgs e)
        {
            // TagNamesok starts true and is not changed anywhere in this method, so the dialog
            // closes with DialogResult true after the loop.
            bool TagNamesok = true;
          
            foreach (var item in Tags)
            {
                var tagBlock = item.TagBlock;


                // Each tag's block must sit directly on a DesignerCanvas; the cast throws for any
                // other parent. The canvas's view model supplies the Modbus list whose usedRegs
                // maps a register number to the block that claims it.
                DesignerCanvas.DesignerCanvas parentCanvas = (DesignerCanvas.DesignerCanvas)tagBlock.Parent;

                ModbusList modbusList = parentCanvas.canVMod.MDBUSLINK;

                List<int> regUse = modbusList.usedRegs.Keys.ToList();
                List<int> coilUse = modbusList.usedCoils.Keys.ToList();

                List<Connector> connectors = new List<Connector>();

                connectors = new List<Connector>();

                ((DesignerCanvas.DesignerCanvas)tagBlock.Parent).GetConnectors(tagBlock, connectors);


                if (modbusModeCB.IsChecked.GetValueOrDefault())
                {
                // Modes 0–2 and any unknown index set the address mode and release the tag's
                // register, but only if this block is the one holding it, so another block's claim
                // is kept. Convert.ToInt16 parses the address text, so "40" means register 40.
                switch (modAddBox1.SelectedIndex)
                    {
                        case 0:
                            item.addressMode = "F(x)";

                            if (parentCanvas.canVMod.MDBUSLINK.usedRegs.ContainsKey(Convert.ToInt16(item.sourceAddress)) && item.sourceAddress != null)
                            {
                                if (parentCanvas.canVMod.MDBUSLINK.usedRegs[Convert.ToInt16(item.sourceAddress)] == tagBlock)
                                {
                                    parentCanvas.canVMod.MDBUSLINK.usedRegs.Remove(Convert.ToInt16(item.sourceAddress));
                                }
                            }

                            break;
                        case 1:
                            item.addressMode = "History";
                            if (parentCanvas.canVMod.MDBUSLINK.usedRegs.ContainsKey(Convert.ToInt16(item.sourceAddress)) && item.sourceAddress != null)
                            {
                                if (parentCanvas.canVMod.MDBUSLINK.usedRegs[Convert.ToInt16(item.sourceAddress)] == tagBlock)
                                {
                                    parentCanvas.canVMod.MDBUSLINK.usedRegs.Remove(Convert.ToInt16(item.sourceAddress));
                                }
                            }
                            break;
                        case 2:
                            item.addressMode = "Other";

                            if (parentCanvas.canVMod.MDBUSLINK.usedRegs.ContainsKey(Convert.ToInt16(item.sourceAddress)) && item.sourceAddress != null)
                            {
                                if (parentCanvas.canVMod.MDBUSLINK.usedRegs[Convert.ToInt16(item.sourceAddress)] == tagBlock)
                                {
                                    parentCanvas.canVMod.MDBUSLINK.usedRegs.Remove(Convert.ToInt16(item.sourceAddress));
                                }
                            }
                            break;
                        // Manual mode first releases this block's claim and then claims the
                        // address again. If another block already holds it,
                        // findnextavailableRegister supplies a new number. That number is written
                        // back into sourceAddress and then claimed for this block.
                        case 3:
                            item.addressMode = "Manual";

                            if (parentCanvas.canVMod.MDBUSLINK.usedRegs.ContainsKey(Convert.ToInt16(item.sourceAddress)) && item.sourceAddress != null)
                            {
                                if (parentCanvas.canVMod.MDBUSLINK.usedRegs[Convert.ToInt16(item.sourceAddress)] == tagBlock)
                                {
                                    parentCanvas.canVMod.MDBUSLINK.usedRegs.Remove(Convert.ToInt16(item.sourceAddress));
                                }
                            }



                            if (!parentCanvas.canVMod.MDBUSLINK.usedRegs.ContainsKey(Convert.ToInt16(item.sourceAddress)))
                            {
                                parentCanvas.canVMod.MDBUSLINK.usedRegs.Add(Convert.ToInt16(item.sourceAddress), tagBlock);
                            }
                            else
                            {
                                if (parentCanvas.canVMod.MDBUSLINK.usedRegs[Convert.ToInt16(item.sourceAddress)] != tagBlock)
                                {

                                    item.sourceAddress = parentCanvas.canVMod.MDBUSLINK.findnextavailableRegister().ToString();
                                    parentCanvas.canVMod.MDBUSLINK.usedRegs.Add(Convert.ToInt16(item.sourceAddress), tagBlock);
                                }
                            }

                            break;
                        default:
                            item.addressMode = "Other";

                            if (parentCanvas.canVMod.MDBUSLINK.usedRegs.ContainsKey(Convert.ToInt16(item.sourceAddress)) && item.sourceAddress != null)
                            {
                                if (parentCanvas.canVMod.MDBUSLINK.usedRegs[Convert.ToInt16(item.sourceAddress)] == tagBlock)
                                {
                                    parentCanvas.canVMod.MDBUSLINK.usedRegs.Remove(Convert.ToInt16(item.sourceAddress));
                                }
                            }
                            break;
                    }
                }
                
                if (prefixCB.IsChecked.GetValueOrDefault())
                {
                    // The prefix is put in front of the current name rather than replacing an
                    // earlier prefix. "PT_" on "Flow" gives "PT_Flow", and applying it again gives
                    // "PT_PT_Flow".
                    item.prefixString = prefixTB.Text;
                    item.DisplayName = prefixTB.Text + item.DisplayName;
                }

                if (accessCB.IsChecked.GetValueOrDefault())
                {
                    // The combo's display Text is stored as the access value. "Read and Write"
                    // gives every connection on every connector of this block a source arrow; any
                    // other value removes it.
                    item.access = accessCoBo.Text;

                    if (item.access == "Read and Write")
                    {
                        foreach (var co in connectors)
                        {
                            foreach (var a in co.conVMod.ConnectionsLt)
                            {
                                a.connVMod.SourceArrowSymbolAS = VelvaVio.ViewModel.Base.ArrowSymbol.Arrow;
                            }
                        }



                    }
                    else
                    {

                        foreach (var co in connectors)
                        {
                            foreach (var a in co.conVMod.ConnectionsLt)
                            {
                                a.connVMod.SourceArrowSymbolAS = VelvaVio.ViewModel.Base.ArrowSymbol.None;
                            }
                        }




                    }
                }







                if (onStateCB.IsChecked.GetValueOrDefault())
                {
                    item.OnState = onStateTB.Text;
                }
                if (offStateCB.IsChecked.GetValueOrDefault())
                {
                    item.OffState = offStateTB.Text;
                }

                // Each range field is written only if it is not inherited, its check box is ticked
                // and its box is enabled. Text with any ASCII letter, such as "Pump1.Max", also
                // sets referencing to true, while "4095" does not. This method never sets
                // referencing back to false.
                if (item.thingsToInherit != null)
                {
                    if (!item.thingsToInherit.ContainsKey("dataFrom"))
                    {
                        if (dataFromCB.IsChecked.GetValueOrDefault() && dataFromTB.IsEnabled)
                        {
                            if (Regex.Matches(dataFromTB.Text, "[a-zA-Z]").Count <= 0)
                            {
                                item.dataFrom = dataFromTB.Text;
                            }
                            else
                            {
                                item.referencing = true;
                                item.dataFrom = dataFromTB.Text;
                            }
                        }
                    }

                    if (!item.thingsToInherit.ContainsKey("dataTo"))
                    {
                        if (dataToCB.IsChecked.GetValueOrDefault() && dataToTB.IsEnabled)
                        {
                            if (Regex.Matches(dataToTB.Text, "[a-zA-Z]").Count <= 0)
                            {
                                item.dataTo = dataToTB.Text;
                            }
                            else
                            {
                                item.referencing = true;
                                item.dataTo = dataToTB.Text;
                            }
                        }


                    }

                    if (!item.thingsToInherit.ContainsKey("displayFrom"))
                    {
                        if (dispFromCB.IsChecked.GetValueOrDefault() && dispFromTB.IsEnabled)
                        {
                            if (Regex.Matches(dispFromTB.Text, "[a-zA-Z]").Count <= 0)
                            {
                                item.displayFrom = dispFromTB.Text;
                            }
                            else
                            {
                                item.referencing = true;
                                item.displayFrom = dispFromTB.Text;
                            }
                        }

                    }


                    if (!item.thingsToInherit.ContainsKey("displayTo"))
                    {
                        if (dispToCB.IsChecked.GetValueOrDefault() && dispToTB.IsEnabled)
                        {
                            if (Regex.Matches(dispToTB.Text, "[a-zA-Z]").Count <= 0)
                            {
                                item.displayTo = dispToTB.Text;
                            }
                            else
                            {
                                item.referencing = true;
                                item.displayTo = dispToTB.Text;
                            }
                        }

                    }
                }
                else
                {

                    if (dataFromCB.IsChecked.GetValueOrDefault() && dataFromTB.IsEnabled)
                    {
                        if (Regex.Matches(dataFromTB.Text, "[a-zA-Z]").Count <= 0)
                        {
                            item.dataFrom = dataFromTB.Text;
                        }
                        else
                        {
                            item.referencing = true;
                            item.dataFrom = dataFromTB.Text;
                        }
                    }


                    if (dataToCB.IsChecked.GetValueOrDefault() && dataToTB.IsEnabled)
                    {

                        if (Regex.Matches(dataToTB.Text, "[a-zA-Z]").Count <= 0)
                        {
                            item.dataTo = dataToTB.Text;
                        }
                        else
                        {
                            item.referencing = true;
                            item.dataTo = dataToTB.Text;
                        }
                    }

                    if (dispFromCB.IsChecked.GetValueOrDefault() && dispFromTB.IsEnabled)
                    {

                        if (Regex.Matches(dispFromTB.Text, "[a-zA-Z]").Count <= 0)
                        {
                            item.displayFrom = dispFromTB.Text;
                        }
                        else
                        {
                            item.referencing = true;
                            item.displayFrom = dispFromTB.Text;
                        }
                    }


                    if (dispToCB.IsChecked.GetValueOrDefault() && dispToTB.IsEnabled)
                    {

                        if (Regex.Matches(dispToTB.Text, "[a-zA-Z]").Count <= 0)
                        {
                            item.displayTo = dispToTB.Text;
                        }
                        else
                        {
                            item.referencing = true;
                            item.displayTo = dispToTB.Text;
                        }
                    }


                }


                if (limitCB.IsChecked.GetValueOrDefault())
                {
                    item.Limit = limitTB.Text;
                }
                if (defaultCB.IsChecked.GetValueOrDefault())
                {
                    item.Multi_State_Default = defaultTB.Text;
                }
                // matchtypeLab acts as the check box for match type; its Margin also anchors the
                // positions of the state rows.
                if (matchtypeLab.IsChecked.GetValueOrDefault())
                {
                    item.MatchType = matchTypeCB.SelectedIndex;
                }







                // The state table is replaced only when States is checked and the count box holds
                // a count with no letters; otherwise each tag keeps its own table.
                short parsedStates;
                if (statesCB.IsChecked.GetValueOrDefault() && Regex.Matches(statesTB.Text, "[a-zA-Z]").Count == 0 && statesTB.Text != "" && short.TryParse(statesTB.Text, out parsedStates))
                    item.multiStates = getMultiStates();






                // The min/max, digit-count, units, label and description texts are copied
                // verbatim, with no numeric check.
                if (minValCB.IsChecked.GetValueOrDefault())
                {
                    item.minValue = minValTB.Text;
                }
                if (maxValCB.IsChecked.GetValueOrDefault())
                {
                    item.maxValue = maxValTB.Text;
                }
                if (dbdpCB.IsChecked.GetValueOrDefault())
                {
                    item.digitsbeforeDP = dbdpTB.Text;
                }

                if (dadpCB.IsChecked.GetValueOrDefault())
                {
                    item.digitsafterDP = dadpTB.Text;
                }
                if (unitsCB.IsChecked.GetValueOrDefault())
                {
                    item.Units = unitsTB.Text;
                }
                if (labelCB.IsChecked.GetValueOrDefault())
                {
                    item.dataLabel = labelTB.Text;
                }
                if (descCB.IsChecked.GetValueOrDefault())
                {
                    item.dataDescription = descrTB.Text;
                }

                if (scaleAsCB.IsChecked.GetValueOrDefault())
                {
                    // The scaling and sign-mode combos are translated from index to stored
                    // strings. An unknown index leaves the tag's current value.
                    switch (scaleAsCoBo.SelectedIndex)
                    {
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
                if (signModeCB.IsChecked.GetValueOrDefault())
                {
                    switch (signModeCoBo.SelectedIndex)
                    {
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

                // The canvas node is assigned and CreateTag is called only after every field above
                // is set, so the tag is rebuilt from the edited values.
                item.TagNode = parentCanvas.canVMod.Node;
                item.CreateTag();

                if (newConnection)
                {
                    tagBlock.valType = valueType;
                }

                // A multi-state flag's content is a Grid whose first child may be a Border holding
                // a TextBlock. The text is measured with the current culture and font, the width
                // is raised to at least 40, and then it is rounded up to 20-pixel steps plus 5.
                // For example, 59.6 px rounds to 60, 60/20 gives 3, plus 1 gives 4, so the border
                // is 85 px wide and 20 px tall.
                if (tagBlock.itemType == "MultiTagFlag")
                {

                    Grid topGrid = (Grid)tagBlock.Content;

                    object obj = topGrid.Children[0];
                    Border border = null;

                    if (obj.GetType() == typeof(Border))
                    {
                        border = obj as Border;
                    }

                    if (border != null)
                    {
                        int Minimum = 40;
                        var textblock = (TextBlock)border.Child; 
                        textblock.VerticalAlignment = VerticalAlignment.Center;

                        var formatedtext = new FormattedText(textblock.Text,
                        System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(textblock.FontFamily, textblock.FontStyle, 
                        textblock.FontWeight, textblock.FontStretch), textblock.FontSize, System.Windows.Media.Brushes.Black);
                        Size result = new Size(formatedtext.Width, formatedtext.Height);

                        if (result.Width < Minimum)
                            result.Width = Minimum;
                        var range = Convert.ToInt32(result.Width) / 20;
                        range = range + 1;
                        textblock.Width = result.Width;
                        textblock.Height = result.Height;
                        border.Width = 20 * (range) + 5;
                        border.Height = 20;


                        // The grid and the block take the border's size so the block fits its new
                        // text. The tooltip is refreshed afterwards.
                        topGrid.Height = border.Height;
                        topGrid.Width = border.Width;

                        tagBlock.Width = border.Width;
                        tagBlock.Height = border.Height;

                        tagBlock.updateToolTip();
                    }

                }
                // A data flag's content is the Border itself. It has no 40 px minimum and a height
                // of 25. For example, a 30 px text gives 30/20 = 1, plus 1 = 2, so the border is
                // 45 px wide.
                if (tagBlock.itemType == "DataTagFlag")
                {
                    var border = (Border)tagBlock.Content;


                    var textblock = (TextBlock)border.Child;
                    textblock.VerticalAlignment = VerticalAlignment.Center;

                    var formatedtext = new FormattedText(textblock.Text,
                    System.Globalization.CultureInfo.CurrentCulture, 
                    FlowDirection.LeftToRight, new Typeface(textblock.FontFamily, textblock.FontStyle, textblock.FontWeight, textblock.FontStretch),
                    textblock.FontSize, 
                    System.Windows.Media.Brushes.Black);

                    Size result = new Size(formatedtext.Width, formatedtext.Height);

                    var range = Convert.ToInt32(result.Width) / 20;
                    range = range + 1;
                    textblock.Width = result.Width;
                    textblock.Height = result.Height;
                    border.Width = 20 * (range) + 5;
                    border.Height = 25;
                    tagBlock.Width = border.Width;
                    tagBlock.Height = border.Height;

                    tagBlock.updateToolTip();


                    // The comment text is applied only to data flag blocks, and only when its
                    // check box is ticked.
                    if (commentCB.IsChecked.GetValueOrDefault())
                    {
                        item.TagBlock.Comments = commentTxt.Text;
                    }
                   
                }
            }

            if(TagNamesok)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private Dictionary<int, string[]> getMultiStates()
        {
            // Convert.ToInt16 throws on non-numeric text, so callers check the count box first, as
            // the OK handler does.
            int states = Convert.ToInt16(statesTB.Text);
            Dictionary<int,string[]> value = new Dictionary<int, string[]>();
            // Builds one entry per state from 1 to the count, with [0] as the data text and [1] as
            // the display text. For example, a count of 2 gives {1: [d1, t1], 2: [d2, t2]}. A row
            // with no matching box leaves null in that slot.
            for (int i = 1; i <= states; i++)
            {
                string[] txtArray = new string[2];

                List<TextBox> txB = new List<TextBox>();
                foreach (TextBox textBox in multistateGrid.Children.OfType<TextBox>())
                {
                    txB.Add(textBox);
                }
                foreach (TextBox item in txB)
                {
                    if (item.Tag != null)
                    {
                        if ((string)item.Tag == i.ToString() + "data")
                        {
                            txtArray[0] = item.Text;
                        }
                        if ((string)item.Tag == i.ToString() + "text")
                        {
                            txtArray[1] = item.Text;
                        }
                    }
                }
                value.Add(i, txtArray);
            }
            return value;
        }

        private void importstButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog op = new OpenFileDialog();
            String filetext = "";

            op.Filter = "Text (*.txt)|*.txt|All Files (*.*)|*.*";
            if (op.ShowDialog() == true)
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(op.FileName))
                {
                    filetext = reader.ReadToEnd();
                }
            }

            // When the file dialog is cancelled, filetext stays empty and Split returns one
            // element. The length check then skips all work.
            String[] lines = filetext.Split('\n');
            // The first line is treated as a header and skipped. The count is the number of
            // remaining lines, or one fewer when the file ends in '\n' and leaves an empty last
            // element. For example, a header plus 3 rows with a trailing newline splits into 5
            // parts and gives a count of 3.
            if (lines.Length > 1)
            {
                if (lines[lines.Length - 1].Length > 0)
                {
                    // Setting the count here creates or removes rows through statesTB_TextChanged.
                    // This must happen before the text boxes are collected on the next line.
                    statesTB.Text = (lines.Length - 1).ToString();
                }
                else
                {
                    statesTB.Text = (lines.Length - 2).ToString();
                }
                List<TextBox> txB = new List<TextBox>();
                foreach (TextBox textBox in multistateGrid.Children.OfType<TextBox>())
                {
                    txB.Add(textBox);
                }

                for (int i = 1; i < lines.Length; i++)
                {
                    // Columns are separated by tabs. A line with fewer than two columns leaves its
                    // row untouched.
                    String[] colums = lines[i].Split('\t');
                    if (colums.Length > 1)
                    {
                        foreach (TextBox item in txB)
                        {
                            if (item.Tag != null)
                            {
                                if ((string)item.Tag == i.ToString() + "data")
                                {
                                    item.Text = colums[0];
                                }
                                if ((string)item.Tag == i.ToString() + "text")
                                {
                                    // The first and last characters are dropped to remove the
                                    // quotes, and then a remaining trailing quote is dropped as
                                    // well. With Windows line endings, `"Open"\r` becomes `Open"`
                                    // and then `Open`; without them, `"Open"` becomes `Open`
                                    // directly.
                                    item.Text = colums[1].Length >= 2 ? colums[1].Substring(1, colums[1].Length - 2) : "";
                                    if (item.Text.Length > 0 && item.Text.Substring(item.Text.Length - 1, 1) == "\"")
                                    {
                                        item.Text = item.Text.Substring(0, item.Text.Length - 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void exportstButton_Click(object sender, RoutedEventArgs e)
        {
            short parsedStates;
            // Export runs only for a count without letters that parses as an Int16, the same test
            // used by the count box.
            if (Regex.Matches(statesTB.Text, "[a-zA-Z]").Count == 0 && statesTB.Text != "" && short.TryParse(statesTB.Text, out parsedStates))
            {

                // One extra slot holds the header line, which import skips because it starts
                // reading at index 1.
                String[] lines = new String[Convert.ToInt16(statesTB.Text) + 1];
                lines[0] = "Data    Text";
                List<TextBox> txB = new List<TextBox>();
                foreach (TextBox textBox in multistateGrid.Children.OfType<TextBox>())
                {
                    txB.Add(textBox);
                }
                for (int i = 1; i < lines.Length; i++)
                {
                    String[] cols = new String[2];
                    foreach (TextBox item in txB)
                    {
                        if (item.Tag != null)
                        {
                            if ((string)item.Tag == i.ToString() + "data")
                            {
                                cols[0] = item.Text;
                            }
                            if ((string)item.Tag == i.ToString() + "text")
                            {
                                // Display text is wrapped in quotes, which import strips again.
                                // Values without tabs or newlines therefore come back unchanged
                                // after an export and import.
                                cols[1] = "\"" + item.Text + "\"";
                            }
                        }
                    }
                    lines[i] = String.Join("\t", cols);
                }
                // Lines are joined with '\n' and no trailing newline, so import counts lines minus
                // one and gets back the exported count.
                String saveText = String.Join("\n", lines);

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Files (*.txt)|*.txt|All Files (*.*)|*.*";
                if (saveFileDialog.ShowDialog() == true)
                {
                    FileIO.WriteToTextFile(saveFileDialog.FileName, saveText);
                }
            }
        }
    }
}
