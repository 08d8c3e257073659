using DraveZa.View.DesignerCanvas;
using DraveZa.ViewModel;
using DraveZa.ViewModel.Base;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using DraveZa_Library;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for MultiTagPage.xaml
    /// </summary>
    public partial class MultiTagPage : Window
    {
        /// <summary>
        /// Translation modes for MapVirtualKey, numbered 0 to 3 in declaration order;
        /// GetCharFromKey only uses MAPVK_VK_TO_VSC, which turns a virtual-key code into a hardware
        /// scan code that ToUnicode needs.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0,
            MAPVK_VSC_TO_VK,
            MAPVK_VK_TO_CHAR,
            MAPVK_VSC_TO_VK_EX
        }

        /// <summary>
        /// Number of multi-state rows currently present in multistateGrid; statesTB_TextChanged
        /// compares each new count with it to decide which rows to add or remove, and because it
        /// starts at 0 the first count n creates rows 1 to n.
        /// </summary>
        private int previousNumberofStates;
        /// <summary>
        /// The group being edited; ItemToTagList maps a block item ID to its Tag, and confirming
        /// writes the form into every entry, not just the first one shown.
        /// </summary>
        public MultiTag Tags;
        public MultiTag thispageTags;
        /// <summary>
        /// The block whose tags are edited, even though the first constructor fills it with the
        /// source block; its Parent is the designer canvas, it is the owner value stored in
        /// usedRegs and usedCoils, and it is resized after confirming.
        /// </summary>
        private DesignerItem sinkBlocktoTag;
        /// <summary>
        /// Set only by the second constructor; when it is a Block, confirming renames every tag
        /// from that block's Inputs entry at the tag's key.
        /// </summary>
        private DesignerItem target;
        /// <summary>
        /// Canvas that holds the tagged block; its canVMod.NMtoUse.MDBList provides new addresses
        /// and the used-address dictionaries.
        /// </summary>
        private DesignerCanvas.DesignerCanvas dc;
        /// <summary>
        /// Copied into each tag's blockInput on confirm; only the first constructor assigns it, so
        /// a reopened group writes false.
        /// </summary>
        private bool BlockInput;
        private string previousName;
        /// <summary>
        /// Address shown when the form opened; confChangesAndClose puts it back into textmod when
        /// the new address is rejected.
        /// </summary>
        private string startAddress;
        /// <summary>
        /// Both constructors set this to false; when it is true, confirming copies valueType into
        /// the block's valType.
        /// </summary>
        private bool newConnection;
        public string valueType;


        /// <summary>
        /// Win32 call that turns a virtual key, its scan code and a 256-byte key-state array into
        /// characters in pwszBuff; it returns the number of characters written, 0 for none, or a
        /// negative value for a dead key.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ToUnicode(
            uint wVirtKey,      // virtual-key code
            uint wScanCode,     // scan code
            byte[] lpKeyState,  // key-state array
            [Out, MarshalAs(UnmanagedType.LPWStr)]
            StringBuilder pwszBuff,    // buffer for translated string
            int cchBuff,        // size of buffer
            uint wFlags         // function options
            );

        /// <summary>
        /// Fills a 256-byte array with the up/down and toggle state of every virtual key, so Shift,
        /// Caps Lock and AltGr are applied when ToUnicode translates a key.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        /// <summary>
        /// Converts between key codes according to uMapType; only the virtual-key to scan-code
        /// direction is used here.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);


        /// <summary>
        /// Restricts the name box key by key: any other key is turned into the character it would
        /// type under the current layout and shift state, then held to the same rule as typed and
        /// pasted text.
        /// </summary>
        private void Text1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Editing, navigation and arrow keys, and Ctrl shortcuts, are let through without a
            // check, so they are never blocked.
            if (e.Key == Key.Return || e.Key == Key.Back ||
                e.Key == Key.Left || e.Key == Key.Down ||
                e.Key == Key.Right || e.Key == Key.Up ||
                e.Key == Key.Delete || e.Key == Key.LeftCtrl ||
                e.Key == Key.Tab || e.Key == Key.Home || e.Key == Key.End ||
                (Keyboard.Modifiers & ModifierKeys.Control) != 0)
            { }
            else
            {
                // GetCharFromKey returns a space both for the space bar and for keys that type
                // nothing, such as F1 or Shift on its own, so all of these are swallowed here.
                if (GetCharFromKey(e.Key) == ' ')
                {
                    e.Handled = true;
                    return;
                }

                // For example, 'A', '7', '_' and '.' pass, while '-' or '#' set Handled and never
                // reach the box.
                e.Handled = !IsTextAllowed(GetCharFromKey(e.Key).ToString());
            }
        }

        /// <summary>
        /// Keeps the rows of multistateGrid in step with the count in statesTB: each row i is a
        /// Label tagged with the int i, a data TextBox tagged "idata" and a text TextBox tagged
        /// "itext". Growing from 2 to 4 adds rows 3 and 4; shrinking from 4 to 1 removes rows 4, 3
        /// and 2; text already typed into the rows that remain is kept.
        /// </summary>
        private void statesTB_TextChanged(object sender, TextChangedEventArgs e)
        {


            // Only text with no letters and not empty is parsed; other text leaves the rows as
            // they are. Text that is not a valid Int16, such as symbols, also leaves them as they are.
            if (Regex.Matches(statesTB.Text, "[a-zA-Z]").Count == 0 && statesTB.Text != "")
            {

                short parsedStates;
                if (!short.TryParse(statesTB.Text, out parsedStates))
                {
                    return;
                }
                int newNumberofStates = parsedStates;


                // An equal count falls into the else branch, where the loop condition is false at
                // once, so nothing changes.
                if (newNumberofStates > previousNumberofStates)
                {
                    // Only the missing rows are created, for example previous 2 and new 5 gives i
                    // = 3, 4, 5.
                    for (int i = previousNumberofStates + 1; i <= newNumberofStates; i++)
                    {
                        double newLeft = matchtypeLab.Margin.Left;
                        // Row i sits 25 units per row below matchtypeLab, so row 1 is 25 below it
                        // and row 3 is 75 below; the three controls share that top and start at
                        // the label's left, +40 and +60.
                        double newTop = matchtypeLab.Margin.Top + 25 * i;
                        Label temp = new Label();
                        temp.Content = i + " :";
                        temp.Margin = new Thickness(newLeft, newTop, 0, 0);
                        // The int tag on the label and the "3data"/"3text" strings on the boxes
                        // are the keys that removal, getMultiStates, import, export and both
                        // constructors use to find a row.
                        temp.Tag = i;

                        TextBox data = new TextBox();
                        data.Text = "";
                        data.Margin = new Thickness(newLeft + 40, newTop, 0, 0);
                        data.Tag = i + "data";


                        TextBox text = new TextBox();
                        text.Text = "";
                        text.Margin = new Thickness(newLeft + 60, newTop, 0, 0);
                        text.Tag = i + "text";

                        multistateGrid.Children.Add(temp);
                        multistateGrid.Children.Add(data);
                        multistateGrid.Children.Add(text);
                    }
                }
                else
                {
                    // Rows are removed from the old count down to new + 1, for example 4 to 2
                    // removes rows 4 and 3.
                    for (int i = previousNumberofStates; i > newNumberofStates; i--)
                    {

                        // The labels are copied into a list first, because removing from Children
                        // while still enumerating OfType over it would change the collection
                        // during enumeration.
                        List<Label> labellist = new List<Label>();

                        foreach (Label item in multistateGrid.Children.OfType<Label>())
                        {
                            labellist.Add(item);
                        }

                        foreach (Label label in labellist)
                        {
                            if (label.Tag != null)
                            {
                                // Unboxes the row number stored when the row was created; only
                                // that row's label is removed.
                                if ((int)label.Tag == i)
                                {
                                    multistateGrid.Children.Remove(label);
                                }

                            }
                        }

                        // One snapshot of the text boxes serves both passes below, one for the
                        // data box and one for the text box of row i.
                        List<TextBox> myTextboxList = new List<TextBox>();

                        foreach (TextBox item in multistateGrid.Children.OfType<TextBox>())
                        {
                            myTextboxList.Add(item);
                        }

                        foreach (TextBox currentTB in myTextboxList)
                        {
                            if (currentTB.Tag != null)
                            {
                                if ((string)currentTB.Tag == "" + i + "data")
                                {
                                    multistateGrid.Children.Remove(currentTB);
                                }
                            }
                        }

                        foreach (TextBox currentTB in myTextboxList)
                        {
                            if (currentTB.Tag != null)
                            {
                                if ((string)currentTB.Tag == "" + i + "text")
                                {
                                    multistateGrid.Children.Remove(currentTB);
                                }
                            }
                        }
                    }
                }
                // Stored only after a successful parse, so text that was ignored leaves the stored
                // count as it was.
                previousNumberofStates = newNumberofStates;
            }
        }

        /// <summary>
        /// Index 0 shows the numeric formatting group and index 1 the multi-state group; any other
        /// index, including -1 for no selection, leaves both as they are.
        /// </summary>
        private void formatTypeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (formatTypeCB.SelectedIndex == 0)
            {
                multistateGroupBox.Visibility = Visibility.Hidden;
                numericFormattingGB.Visibility = Visibility.Visible;
            }
            else if (formatTypeCB.SelectedIndex == 1)
            {
                multistateGroupBox.Visibility = Visibility.Visible;
                numericFormattingGB.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Matches the index mapping used when tags are created: 0 is the 16-bit choice, where the
        /// sign can be chosen; 1 is the 32-bit choice, where the sign box is reset to index 0 and
        /// locked; 2 is the float choice, where it is locked and hidden.
        /// </summary>
        private void valueTypeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {



            switch (valueTypeCB.SelectedIndex)
            {
                case 0:
                    {
                        if (!signCB.IsEnabled)
                        {
                            signCB.IsEnabled = true;
                        }
                        if (signCB.Visibility == Visibility.Hidden)
                        {
                            signCB.Visibility = Visibility.Visible;
                        }
                    }
                    break;
                case 1:
                    {
                        signCB.SelectedIndex = 0;
                        signCB.IsEnabled = false;
                    }
                    break;
                case 2:
                    {
                        signCB.IsEnabled = false;
                        signCB.Visibility = Visibility.Hidden;
                    }
                    break;

            }
        }

        /// <summary>
        /// Builds names like "B7_Test A_X1" from block 7, display name "Test (A)" and short name
        /// "X1": callers strip "(", ")" and "/" first, and Trim only removes spaces at the ends, so
        /// inner spaces stay.
        /// </summary>
        private string GetTagName(uint BlockNumber, string BlockDisplayName, string ShortName)
        {
            return "B" + BlockNumber.ToString() + "_" + BlockDisplayName.Trim() + "_" + ShortName;
        }

        List<Connection> thisConnections = new List<Connection>();
        /// <summary>
        /// Filled by GetConnectors for the tagged block; confirming sets the source arrow of every
        /// connection on these connectors from the chosen access.
        /// </summary>
        List<Connector> connectors = new List<Connector>();

        /// <summary>
        /// Application instance whose StartWindow becomes this window's Owner, so the dialog opens
        /// centered over it.
        /// </summary>
        private App bas = App.Instance;

        /// <summary>
        /// Constructor used when a new MultiTagPage is created.
        /// Creates tags for all inputs and outputs of a block through a new connection.
        /// 
        /// </summary>
        /// <param name="sourceblock">
        /// This is the source block in a new connection.
        ///</param>
        /// <param name="inout">
        /// This is the BlockItem in the source block that this connection originates from.
        /// </param>
        /// <param name="sinkblock">
        /// This is the sink block in a new connection.
        /// </param>
        /// <param name="blockInput">
        /// This indicates whether the connection can be used to move data into the block.
        /// If the connection is type block, both are set to true.
        /// </param>
        /// <param name="newConn">
        /// This is the connection that triggered the creation of this multiTag.
        /// </param>
        /// <param name="moreConns">
        /// These are all the other connections created following the constraint that the first connections
        /// creates the multiTag.
        /// </param>
        public MultiTagPage(DesignerItem sourceblock, BlockItem inout, DesignerItem sinkblock, bool blockInput, Connection newConn, out List<Connection> moreConns)
        {

            // The out list must be assigned on every path; when the sink is not a Block the
            // constructor ends here with an empty list and InitializeComponent is never called.
            moreConns = new List<Connection>();
            this.BlockInput = blockInput;
            Tags = new MultiTag();

            if (sinkblock.itemType == "Block")
            {
                List<int> listofInputs = new List<int>();
                // Function number 42 and 41 select inputs by name below; any other number selects
                // none.
                BlockVM currentBlock = (BlockVM)sinkblock.Content;

                //below is the use case added for when a test block and test result block are connected on the screen directly 
                if (currentBlock.FunctionNum == 42)
                {
                    //manage test block
                    for (int i = 0; i < currentBlock.Inputs.Count; i++)
                    {
                        // Only short input names qualify, and the first letter must match the
                        // connected item's name: with inout "X2", inputs "X1", "X2" and "X10" are
                        // taken, while "Y1" and the longer "Xaxis" are not.
                        if (currentBlock.Inputs[i].DisplayName.Length <= 3)
                        {

                            if (inout.DisplayName.Substring(0, 1) == "X" && currentBlock.Inputs[i].DisplayName.Substring(0, 1) == "X")
                            {
                                listofInputs.Add(i);
                            }


                            if (inout.DisplayName.Substring(0, 1) == "Y" && currentBlock.Inputs[i].DisplayName.Substring(0, 1) == "Y")
                            {
                                listofInputs.Add(i);
                            }
                        }

                    }

                }
                else if (currentBlock.FunctionNum == 41)
                {
                    //manage test result
                    for (int i = 0; i < currentBlock.Inputs.Count; i++)
                    {
                        // Y inputs are limited to 5 characters and T inputs to 11; an input can be
                        // added only once, because its first letter matches at most one of the two
                        // tests.
                        if (currentBlock.Inputs[i].DisplayName.Length <= 5)
                        {
                            if (inout.DisplayName.Substring(0, 1) == "Y" && currentBlock.Inputs[i].DisplayName.Substring(0, 1) == "Y")
                            {
                                listofInputs.Add(i);
                            }

                        }
                        

                        if (currentBlock.Inputs[i].DisplayName.Length <= 11)
                        {
                            if (inout.DisplayName.Substring(0, 1) == "T" && currentBlock.Inputs[i].DisplayName.Substring(0, 1) == "T")
                            {
                                listofInputs.Add(i);
                            }

                        }
                        
                     }

                }

                // The source block, not the sink, becomes the tagged block, and its parent canvas
                // supplies the address list for every tag built below.
                sinkBlocktoTag = sourceblock;
                Tags.TagBlock = sinkBlocktoTag;
                dc = (DesignerCanvas.DesignerCanvas)this.sinkBlocktoTag.Parent;

                foreach (int i in listofInputs)
                {
                    // Each selected input of the sink block gets its own Tag built against the
                    // canvas's NMtoUse.
                    Tag newTag = new Tag(currentBlock.Inputs[i], dc.canVMod.NMtoUse);

                    // Only the tag of the first selected input records the group size, for example
                    // Extent 3 when three inputs were selected.
                    if (listofInputs[0] == i)
                    {
                        newTag.Extent = listofInputs.Count;
                    }

                    // Names come from the sink block and the input's short name, giving, for
                    // example, "B12_TestBlock_Y1".
                    string newName = GetTagName((uint) currentBlock.blockNumber, currentBlock.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""),
                        currentBlock.Inputs[i].shortName);


                    newTag.DisplayName = newName;

                    // The address is stored as text and the mode is fixed to Manual;
                    // confChangesAndClose later turns it into usedRegs or usedCoils entries.
                    newTag.sourceAddress = dc.canVMod.NMtoUse.MDBList.findnextavailableRegister().ToString();

                    newTag.addressMode = "Manual";





                    // The input's own type is set first and then replaced, because the condition
                    // below always holds here: this code only runs when sinkblock is a Block, so
                    // every tag takes its numeric attributes from inout.
                    newTag.internalType = currentBlock.Inputs[i].InternalType;

                    //use the attributes of the block selected because it has been tested
                    if (sourceblock.itemType == "Block" || sinkblock.itemType == "Block")
                    {
                        newTag.internalType = inout.InternalType;
                        newTag.internalDecPt = inout.InternalDecPt;
                        newTag.defaultTagDecPt = inout.DefaultTagDecPt;
                        newTag.defaultTagType = inout.DefaultTagType;
                        newTag.tagReadDivisor = inout.TagReadDivisor;
                        newTag.tagWriteMultiplier = inout.TagWriteMultiplier;
                    }

                    // Maps the default type onto the combo indexes: valTypeIndex 0 for 16-bit, 1
                    // for SINT32 and 2 for FLOAT; signIndex 0 for unsigned and 1 for signed. BIT
                    // and any other string leave the values set by the Tag constructor.
                    switch (newTag.defaultTagType)
                    {
                        case "UINT16":
                            newTag.valTypeIndex = 0;
                            newTag.signIndex = 0;
                            break;
                        case "SINT16":
                            newTag.valTypeIndex = 0;
                            newTag.signIndex = 1;
                            break;
                        case "SINT32":
                            newTag.valTypeIndex = 1;
                            newTag.signIndex = 1;
                            break;
                        case "FLOAT":
                            newTag.valTypeIndex = 2;
                            newTag.signIndex = 0;
                            break;
                        case "BIT":
                            break;


                    }

                    // Keyed by the input's item ID; a second input with the same ID would make
                    // Dictionary.Add throw ArgumentException.
                    if (newTag!=null)
                    Tags.ItemToTagList.Add((int)currentBlock.Inputs[i].itemID, newTag);

                    // Marks the input as tagged so it is known to be covered by this group.
                    currentBlock.Inputs[i].IsTagged = 1;

                    // One extra connection per selected input joins the same two connectors as
                    // newConn but points at that input through InputBi; the caller receives it
                    // through moreConns, and newConn keeps it in dependentConns.
                    Connection tempCon = new Connection(newConn.connVMod.SourceCt, newConn.connVMod.SinkCt, true);
                    
                    tempCon.connVMod.InputBi = currentBlock.Inputs[i];
                    moreConns.Add(tempCon);
                    newConn.connVMod.dependentConns.Add(tempCon);

                }

                // The form shows only this first tag's values, while confirming writes the form
                // into every tag of the group.
                Tag currentTag = Tags.ItemToTagList.Values.First();

                this.Owner = bas.StartWindow;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;


                // The XAML controls do not exist until InitializeComponent runs, so every handler
                // and field assignment on them comes after this call.
                InitializeComponent();


                // Window-level preview handler: Escape closes the window and Ctrl+Enter confirms,
                // wherever the focus is.
                this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(dgrid_KeyDown);
                text1.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
                text1.PreviewKeyDown += Text1_PreviewKeyDown;
                text1.Focus();


                // The handlers are attached before the combos and statesTB are given values below,
                // so those assignments already switch the visible groups and create the state
                // rows.
                formatTypeCB.SelectionChanged += formatTypeCB_SelectionChanged;
                valueTypeCB.SelectionChanged += valueTypeCB_SelectionChanged;

                statesTB.TextChanged += statesTB_TextChanged;


                // The block's valType follows the first tag's value type.
                sinkBlocktoTag.valType = currentTag.valueType;
                previousName = currentTag.DisplayName;

                connectors = new List<Connector>();
                ((DesignerCanvas.DesignerCanvas)this.sinkBlocktoTag.Parent).GetConnectors(this.sinkBlocktoTag, connectors);

                // The group name is shown here; the coil branch below replaces it with the tag's
                // DisplayName.
                text1.Text = Tags.Name;
                // Register tags get the numeric and multi-state fields; every other value type
                // gets the coil fields with On and Off texts.
                if (currentTag.valueType == "register")
                {
                    this.registerfields1.Visibility = Visibility.Visible;
                    this.numericFormattingGB.Visibility = Visibility.Visible;
                    this.multistateGroupBox.Visibility = Visibility.Hidden;


                    this.coilfields1.Visibility = Visibility.Hidden;



                    // Each combo is reset to 0 here and set from the tag further down; the handler
                    // runs on each of these changes that actually changes the selection.
                    this.formatTypeCB.IsEnabled = true;
                    this.formatTypeCB.SelectedIndex = 0;



                    this.valueTypeCB.IsEnabled = true;
                    this.valueTypeCB.SelectedIndex = 0;


                    this.signCB.IsEnabled = true;
                    this.signCB.SelectedIndex = 0;
                    // The items are added in code, so index 1 is "Read and Write"; confirming
                    // reads comboBox1.Text back into each tag's access.
                    comboBox1.Items.Add("Read Only");
                    comboBox1.Items.Add("Read and Write");

                    // Any other access value, including null, shows as "Read Only".
                    if (currentTag.access == "Read and Write")
                    {
                        this.comboBox1.SelectedIndex = 1;
                    }
                    else
                    {
                        comboBox1.SelectedIndex = 0;
                    }

                    // A key in thingsToInherit marks a field as taken from elsewhere: its box
                    // shows "Copied From : " plus the stored value and is disabled, so
                    // thingsToInherit["dataFrom"] = "Tank1" shows "Copied From : Tank1";
                    // confirming does not write such fields back.
                    if (currentTag.thingsToInherit != null)
                    {

                        if (currentTag.thingsToInherit.ContainsKey("dataFrom"))
                        {

                            this.text3.Text = "Copied From : " + currentTag.thingsToInherit["dataFrom"];
                            this.text3.IsEnabled = false;
                        }
                        else
                        {
                            this.text3.Text = currentTag.dataFrom;
                        }

                        if (currentTag.thingsToInherit.ContainsKey("dataTo"))
                        {

                            this.text4.Text = "Copied From : " + currentTag.thingsToInherit["dataTo"];
                            this.text4.IsEnabled = false;
                        }
                        else
                        {
                            this.text4.Text = currentTag.dataTo;
                        }

                        if (currentTag.thingsToInherit.ContainsKey("displayFrom"))
                        {

                            this.text5.Text = "Copied From : " + currentTag.thingsToInherit["displayFrom"];
                            this.text5.IsEnabled = false;
                        }
                        else
                        {
                            this.text5.Text = currentTag.displayFrom;
                        }

                        if (currentTag.thingsToInherit.ContainsKey("displayTo"))
                        {

                            this.text6.Text = "Copied From : " + currentTag.thingsToInherit["displayTo"];
                            this.text6.IsEnabled = false;
                        }
                        else
                        {
                            this.text6.Text = currentTag.displayTo;
                        }
                    }
                    else
                    {

                        this.text3.Text = currentTag.dataFrom;
                        this.text4.Text = currentTag.dataTo;
                        this.text5.Text = currentTag.displayFrom;
                        this.text6.Text = currentTag.displayTo;
                    }
                    this.text7.Text = currentTag.minValue;
                    this.text8.Text = currentTag.maxValue;
                    this.text9.Text = currentTag.digitsbeforeDP;
                    this.text10.Text = currentTag.digitsafterDP;
                    this.text11.Text = currentTag.Units;

                    this.text12.Text = currentTag.dataLabel;
                    this.text13.Text = currentTag.dataDescription;

                    this.formatTypeCB.SelectedIndex = currentTag.FormatType;
                    this.valueTypeCB.SelectedIndex = currentTag.valTypeIndex;
                    this.signCB.SelectedIndex = currentTag.signIndex;

                    this.limitTB.Text = currentTag.Limit;
                    this.defaultTB.Text = currentTag.Multi_State_Default;
                    this.matchTypeCB.SelectedIndex = currentTag.MatchType;



                    // Setting statesTB.Text fires statesTB_TextChanged, which creates rows 1 to
                    // Count before this loop fills them; each value is a pair of data and text,
                    // and a key outside 1 to Count finds no box.
                    if (currentTag.multiStates!=null)
                    {
                        statesTB.Text = currentTag.multiStates.Count.ToString();
                        foreach (int key in currentTag.multiStates.Keys)
                        {



                            List<TextBox> myTextboxList = new List<TextBox>();

                            foreach (TextBox item in multistateGrid.Children.OfType<TextBox>())
                            {
                                myTextboxList.Add(item);
                            }

                            foreach (TextBox currentTB in myTextboxList)
                            {
                                if (currentTB.Tag != null)
                                {
                                    if ((string)currentTB.Tag == "" + key + "data")
                                    {
                                        currentTB.Text = currentTag.multiStates[key][0];

                                    }

                                    if ((string)currentTB.Tag == "" + key + "text")
                                    {
                                        currentTB.Text = currentTag.multiStates[key][1];
                                    }
                                }
                            }
                        }
                    }
                    // Only the last four characters are kept and parsed as a short, so "40012"
                    // becomes "0012" and then "12", and "400123" becomes "123"; text that is not a
                    // number makes Convert.ToInt16 throw FormatException.
                    if (currentTag.sourceAddress.Length > 4)
                    {
                        currentTag.sourceAddress = Convert.ToInt16(currentTag.sourceAddress.Remove(0, currentTag.sourceAddress.Length - 4)).ToString();
                    }

                    this.textmod.Text = currentTag.sourceAddress;


                    // Saved so that a rejected address can be restored on confirm.
                    startAddress = textmod.Text;
                }
                else
                {
                    // Coil tags hide the register groups, lock the format, value-type and sign
                    // combos, and show the On and Off state boxes.
                    this.registerfields1.Visibility = Visibility.Hidden;
                    this.numericFormattingGB.Visibility = Visibility.Hidden;
                    this.multistateGroupBox.Visibility = Visibility.Hidden;

                    this.coilfields1.Visibility = Visibility.Visible;




                    this.formatTypeCB.IsEnabled = false;


                    this.valueTypeCB.IsEnabled = false;


                    this.signCB.IsEnabled = false;




                    // Coil tags show their own display name in the name box instead of the group
                    // name.
                    text1.Text = currentTag.DisplayName;
                    comboBox1.Items.Add("Read Only");
                    comboBox1.Items.Add("Read and Write");
                    if (currentTag.access == "Read and Write")
                    {
                        this.comboBox1.SelectedIndex = 1;
                    }
                    else
                    {
                        comboBox1.SelectedIndex = 0;
                    }



                    this.text12.Text = currentTag.dataLabel;
                    this.text13.Text = currentTag.dataDescription;


                    this.text16.Text = currentTag.OnState;
                    this.text17.Text = currentTag.OffState;

                    if (currentTag.sourceAddress.Length > 4)
                    {
                        currentTag.sourceAddress = Convert.ToInt16(currentTag.sourceAddress.Remove(0, currentTag.sourceAddress.Length - 4)).ToString();
                    }

                    this.textmod.Text = currentTag.sourceAddress;

                    startAddress = textmod.Text;

                }

                // The block's comments are shown for editing; they are written back only when the
                // block is resized on confirm.
                newConnection = false;
                commentTxt.Text = Tags.TagBlock.Comments;
                // The source block now holds the new group.
                sourceblock.MultiTag = Tags;

            }

        }

        /// <summary>
        /// Reopens an existing group: the block, canvas and connectors come from Tags.TagBlock.
        /// Unlike the other constructor, it also finds the item that the block feeds and restores
        /// the address mode, but it leaves BlockInput false and does not attach the group to a
        /// block.
        /// </summary>
        public MultiTagPage(MultiTag tags)
        {
            Tags = tags;

            // Read before InitializeComponent; an empty ItemToTagList makes First throw
            // InvalidOperationException.
            Tag currentTag = Tags.ItemToTagList.Values.First();

            this.Owner = bas.StartWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;


            InitializeComponent();


            this.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(dgrid_KeyDown);
            text1.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            text1.PreviewKeyDown += Text1_PreviewKeyDown;
            text1.Focus();


            formatTypeCB.SelectionChanged += formatTypeCB_SelectionChanged;
            valueTypeCB.SelectionChanged += valueTypeCB_SelectionChanged;

            statesTB.TextChanged += statesTB_TextChanged;


            sinkBlocktoTag = Tags.TagBlock;
            dc = (DesignerCanvas.DesignerCanvas)this.sinkBlocktoTag.Parent;

            sinkBlocktoTag.valType = currentTag.valueType;
            previousName = currentTag.DisplayName;

            connectors = new List<Connector>();
            ((DesignerCanvas.DesignerCanvas)this.sinkBlocktoTag.Parent).GetConnectors(this.sinkBlocktoTag, connectors);

            // Every connection on the block's connectors is scanned, and the sink item of the last
            // one whose source is this block becomes target; target stays null when there is none.
            foreach (Connector itscon in connectors)
            {
                foreach (Connection thiscon in itscon.conVMod.ConnectionsLt)
                {
                    if (thiscon.connVMod.SourceCt.conVMod.ParentDesignerItemDI == this.sinkBlocktoTag)
                    {
                        target = (DesignerItem)thiscon.connVMod.SinkCt.conVMod.ParentDesignerItemDI;
                    }

                }
            }

            text1.Text = Tags.Name;

            // "F(x)" selects index 0; "Manual" and every other value, including null, select
            // Manual at index 1.
            switch (currentTag.addressMode)
            {
                case "F(x)":
                    modAddBox1.SelectedIndex = 0;
                    break;
                case "Manual":
                    modAddBox1.SelectedIndex = 1;
                    break;
                default:
                    modAddBox1.SelectedIndex = 1;
                    break;
            }

            // The same register and coil branches as in the first constructor, filled from the
            // first tag of the existing group.
            if (currentTag.valueType == "register")
            {
                this.registerfields1.Visibility = Visibility.Visible;
                this.numericFormattingGB.Visibility = Visibility.Visible;
                this.multistateGroupBox.Visibility = Visibility.Hidden;

                this.coilfields1.Visibility = Visibility.Hidden;



                this.formatTypeCB.IsEnabled = true;
                this.formatTypeCB.SelectedIndex = 0;



                this.valueTypeCB.IsEnabled = true;
                this.valueTypeCB.SelectedIndex = 0;


                this.signCB.IsEnabled = true;
                this.signCB.SelectedIndex = 0;
                comboBox1.Items.Add("Read Only");
                comboBox1.Items.Add("Read and Write");

                if (currentTag.access == "Read and Write")
                {
                    this.comboBox1.SelectedIndex = 1;
                }
                else
                {
                    comboBox1.SelectedIndex = 0;
                }

                // Inherited fields show their source and are locked, as in the first constructor.
                if (currentTag.thingsToInherit != null)
                {

                    if (currentTag.thingsToInherit.ContainsKey("dataFrom"))
                    {

                        this.text3.Text = "Copied From : " + currentTag.thingsToInherit["dataFrom"];
                        this.text3.IsEnabled = false;
                    }
                    else
                    {
                        this.text3.Text = currentTag.dataFrom;
                    }

                    if (currentTag.thingsToInherit.ContainsKey("dataTo"))
                    {

                        this.text4.Text = "Copied From : " + currentTag.thingsToInherit["dataTo"];
                        this.text4.IsEnabled = false;
                    }
                    else
                    {
                        this.text4.Text = currentTag.dataTo;
                    }

                    if (currentTag.thingsToInherit.ContainsKey("displayFrom"))
                    {

                        this.text5.Text = "Copied From : " + currentTag.thingsToInherit["displayFrom"];
                        this.text5.IsEnabled = false;
                    }
                    else
                    {
                        this.text5.Text = currentTag.displayFrom;
                    }

                    if (currentTag.thingsToInherit.ContainsKey("displayTo"))
                    {

                        this.text6.Text = "Copied From : " + currentTag.thingsToInherit["displayTo"];
                        this.text6.IsEnabled = false;
                    }
                    else
                    {
                        this.text6.Text = currentTag.displayTo;
                    }
                }
                else
                {

                    this.text3.Text = currentTag.dataFrom;
                    this.text4.Text = currentTag.dataTo;
                    this.text5.Text = currentTag.displayFrom;
                    this.text6.Text = currentTag.displayTo;
                }
                this.text7.Text = currentTag.minValue;
                this.text8.Text = currentTag.maxValue;
                this.text9.Text = currentTag.digitsbeforeDP;
                this.text10.Text = currentTag.digitsafterDP;
                this.text11.Text = currentTag.Units;

                this.text12.Text = currentTag.dataLabel;
                this.text13.Text = currentTag.dataDescription;

                this.formatTypeCB.SelectedIndex = currentTag.FormatType;
                this.valueTypeCB.SelectedIndex = currentTag.valTypeIndex;
                this.signCB.SelectedIndex = currentTag.signIndex;

                this.limitTB.Text = currentTag.Limit;
                this.defaultTB.Text = currentTag.Multi_State_Default;
                this.matchTypeCB.SelectedIndex = currentTag.MatchType;



                // Rows are created by the statesTB handler when the count is set, then filled from
                // the stored pairs.
                if (currentTag.multiStates != null)
                {
                    statesTB.Text = currentTag.multiStates.Count.ToString();
                    foreach (int key in currentTag.multiStates.Keys)
                    {



                        List<TextBox> myTextboxList = new List<TextBox>();

                        foreach (TextBox item in multistateGrid.Children.OfType<TextBox>())
                        {
                            myTextboxList.Add(item);
                        }

                        foreach (TextBox currentTB in myTextboxList)
                        {
                            if (currentTB.Tag != null)
                            {
                                if ((string)currentTB.Tag == "" + key + "data")
                                {
                                    currentTB.Text = currentTag.multiStates[key][0];

                                }

                                if ((string)currentTB.Tag == "" + key + "text")
                                {
                                    currentTB.Text = currentTag.multiStates[key][1];
                                }
                            }
                        }
                    }
                }
                // Trims a stored address to its last four digits, for example "30005" to "5".
                if (currentTag.sourceAddress.Length > 4)
                {
                    currentTag.sourceAddress = Convert.ToInt16(currentTag.sourceAddress.Remove(0, currentTag.sourceAddress.Length - 4)).ToString();
                }

                this.textmod.Text = currentTag.sourceAddress;


                startAddress = textmod.Text;
            }
            else
            {
                this.registerfields1.Visibility = Visibility.Hidden;
                this.numericFormattingGB.Visibility = Visibility.Hidden;
                this.multistateGroupBox.Visibility = Visibility.Hidden;

                this.coilfields1.Visibility = Visibility.Visible;




                this.formatTypeCB.IsEnabled = false;


                this.valueTypeCB.IsEnabled = false;


                this.signCB.IsEnabled = false;




                // As for a new group, coil tags show their own display name in the name box.
                text1.Text = currentTag.DisplayName;
                comboBox1.Items.Add("Read Only");
                comboBox1.Items.Add("Read and Write");
                if (currentTag.access == "Read and Write")
                {
                    this.comboBox1.SelectedIndex = 1;
                }
                else
                {
                    comboBox1.SelectedIndex = 0;
                }



                this.text12.Text = currentTag.dataLabel;
                this.text13.Text = currentTag.dataDescription;


                this.text16.Text = currentTag.OnState;
                this.text17.Text = currentTag.OffState;

                if (currentTag.sourceAddress.Length > 4)
                {
                    currentTag.sourceAddress = Convert.ToInt16(currentTag.sourceAddress.Remove(0, currentTag.sourceAddress.Length - 4)).ToString();
                }

                this.textmod.Text = currentTag.sourceAddress;

                startAddress = textmod.Text;

            }

            // Shows the block's comments for editing.
            newConnection = false;
            commentTxt.Text = Tags.TagBlock.Comments;


        }


        #region used to restrict text typed into the text box

        /// <summary>
        /// Pastes are held to the same rule as typed text: a pasted string such as "Tank_1.A" is
        /// accepted, "Tank 1" is cancelled because of the space, and anything that is not text is
        /// always cancelled.
        /// </summary>
        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {

            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                String text = (String)e.DataObject.GetData(typeof(string));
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
        /// Applies to text composed into the name box, which also covers characters that reach it
        /// without a key-down check.
        /// </summary>
        private void Addr_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// The regex matches any run of characters outside ASCII letters, digits, underscore and
        /// dot, so text passes only when there is no match; an empty string passes, and accented
        /// letters such as "é" fail.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {

            //the changes to use for variable names 
            Regex regex = new Regex("[^a-zA-Z0-9_.]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }
        #endregion

        #region for getting the correct character for a key pressed
        /// <summary>
        /// Converts the WPF key to a Win32 virtual key, reads the whole keyboard state so Shift,
        /// Caps Lock and AltGr count, maps the key to its scan code and asks ToUnicode for the
        /// character. Key.A gives 'a', or 'A' with Shift held; on a US layout Key.D1 with Shift
        /// gives '!'. Keys that type nothing return the space set as the default.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {

            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            // The buffer holds two characters, and ToUnicode is told that size through Capacity.
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                // A dead key (-1) and a key with no character (0) both leave the default space.
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                    {
                        ch = (char)stringBuilder[0];
                        break;
                    }
                // When ToUnicode writes more than one character, only the first is returned.
                default:
                    {
                        ch = (char)stringBuilder[0];
                        break;
                    }
            }
            return ch;
        }


        /// <summary>
        /// Escape closes without setting DialogResult, so ShowDialog reports false; the confirm
        /// shortcut needs Control as the only modifier, so Ctrl+Shift+Enter does nothing.
        /// </summary>
        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }

            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
            {
                confChangesAndClose();
            }
        }

        #endregion

        #region The stuff I added for to do the modbus and other checks


        /// <summary>
        /// Validates the address text, checks for address clashes in Manual mode, frees the group's
        /// old addresses, then writes the form into every tag in ascending key order while
        /// reserving addresses, calls createTag, and resizes the block to its label. The window
        /// closes with DialogResult true only when no clash was reported.
        /// </summary>
        private void confChangesAndClose()
        {



            // Kept so the address box can be put back when the new address is rejected.
            string oldAddr = startAddress;

            // startIndex walks the addresses during the clash check; secondIndex walks the same
            // sequence while the addresses are actually reserved.
            int startIndex = 0;
            int secondIndex = 0;

            // Only the last four characters are kept, as in the constructor. Text that is not a
            // number is left as it is and reported below.
            short trimmedAddr;
            if (textmod.Text.Length > 4 && short.TryParse(textmod.Text.Remove(0, textmod.Text.Length - 4), out trimmedAddr))
            {
                // For example, "40100" keeps "0100" and becomes "100".
                textmod.Text = trimmedAddr.ToString();
            }

            // Sorted so that tags take addresses in ascending key order: keys 12, 5 and 9 get the
            // start address, the next address and the one after that, in the order 5, 9, 12.
            List<int> allKeys = Tags.ItemToTagList.Keys.ToList();

            allKeys.Sort();

            bool pass = true;

            bool returnself = true;

            DesignerCanvas.DesignerCanvas curDC = (DesignerCanvas.DesignerCanvas)sinkBlocktoTag.Parent;

            // usedRegs and usedCoils map an address to the designer item that holds it.
            var modlist = curDC.canVMod.NMtoUse.MDBList;




            // Copies of the used addresses, so the group's own current addresses can be dropped
            // for the clash check without touching the real dictionaries.
            List<int> regUsedKeys = modlist.usedRegs.Keys.ToList();
            List<int> coilUsedKeys = modlist.usedCoils.Keys.ToList();

            //removing 
            foreach (int index in allKeys)
            {
                // Each tag's current address is removed from the copy, so moving the group over
                // its own addresses does not count as a clash.
                Tag temptag = Tags.ItemToTagList[index];


                if (temptag.valueType == "register")
                {

                    if (regUsedKeys.Contains(Convert.ToInt16(temptag.sourceAddress)))
                    {
                        regUsedKeys.Remove(Convert.ToInt16(temptag.sourceAddress));

                    }
                }
                else
                {
                    if (coilUsedKeys.Contains(Convert.ToInt16(temptag.sourceAddress)))
                    {
                        coilUsedKeys.Remove(Convert.ToInt16(temptag.sourceAddress));

                    }

                }

                // When the block feeds another Block, every tag is renamed from that block's input
                // at the same index as the tag's key, using GetTagName.
                if (target != null)
                {
                    if (target.itemType == "Block")
                    {
                        BlockVM myBlock = (BlockVM)target.Content;
                        string newName = GetTagName((uint)myBlock.blockNumber, myBlock.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), myBlock.Inputs[index].shortName);

                        temptag.DisplayName = newName;
                    }
                }

            }


            // Text that is not a number is reported and nothing is saved. Each tag then takes the
            // next address: startIndex for the first, startIndex+1 for the second, and so on.
            if (!int.TryParse(textmod.Text, out startIndex))
            {
                MessageBox.Show(this, "Modbus address must be a number", "Invalid Modbus address",
                System.Windows.MessageBoxButton.OK);
                textmod.Text = oldAddr;
                return;
            }

            // secondIndex starts at the same address that the clash check starts from.
            secondIndex = startIndex;

            // Only Manual mode checks for clashes; with F(x) the typed address is not used for any
            // tag.
            if (modAddBox1.SelectedIndex == 1)
            {

                foreach (int index in allKeys)
                {

                    Tag temptag = Tags.ItemToTagList[index];

                    // A tag already at the candidate address is not checked. With start 100 and
                    // two 16-bit register tags, the addresses checked are 100 and 101; with the
                    // 32-bit or float choice they are 100 and 102.
                    if (temptag.sourceAddress != startIndex.ToString())
                    {
                        if (temptag.valueType == "register")
                        {

                            // A clash needs the address to be in use and held by a different item;
                            // each clashing tag shows its own message.
                            if (regUsedKeys.Contains(startIndex) && temptag.sourceAddress != null)
                            {

                                if (modlist.usedRegs[startIndex] != sinkBlocktoTag)
                                {
                                    MessageBox.Show(this, "Modbus address already in use, choose another", "Repeat Modbus address",
                                    System.Windows.MessageBoxButton.OK);
                                    pass = false;
                                    returnself = false;
                                }

                            }

                        }
                        else
                        {
                            if (coilUsedKeys.Contains(startIndex) && temptag.sourceAddress != null)
                            {

                                if (modlist.usedCoils[startIndex] != sinkBlocktoTag)
                                {
                                    MessageBox.Show(this, "Modbus address already in use, choose another", "Repeat Modbus address",
                                    System.Windows.MessageBoxButton.OK);
                                    pass = false;
                                    returnself = false;
                                }

                            }

                        }
                    }

                    startIndex += 1;
                    // 32 bit and Float registers take two addresses, as when the tags are saved.
                    if (temptag.valueType == "register" && (valueTypeCB.SelectedIndex == 1 || valueTypeCB.SelectedIndex == 2))
                    {
                        startIndex += 1;
                    }



                }


            }

            // A rejected address is put back and nothing is written; because returnself is false,
            // the window stays open.
            if (!pass)
            {

                textmod.Text = oldAddr;
            }
            else
            {


                #region removing dictionary values
                // Every tag's current address is dropped from the real dictionaries, whichever
                // item holds it, before new addresses are reserved below, so a tag that keeps its
                // address can take it again.
                foreach (int index in allKeys)
                {
                    Tag temptag = Tags.ItemToTagList[index];

                    if (temptag.valueType == "register")
                    {


                        if (curDC.canVMod.NMtoUse.MDBList.usedRegs.ContainsKey(Convert.ToInt16(temptag.sourceAddress)))
                        {
                            curDC.canVMod.NMtoUse.MDBList.usedRegs.Remove(Convert.ToInt16(temptag.sourceAddress));

                        }
                    }
                    else
                    {
                        if (curDC.canVMod.NMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(temptag.sourceAddress)))
                        {
                            curDC.canVMod.NMtoUse.MDBList.usedCoils.Remove(Convert.ToInt16(temptag.sourceAddress));

                        }

                    }


                }

                #endregion



                // The group name is also stored as ArrayName on the first tag only.
                this.Tags.Name = text1.Text;
                Tags.ItemToTagList.First().Value.ArrayName = this.Tags.Name;

                foreach (int index in allKeys)
                {
                    Tag temptag = Tags.ItemToTagList[index];

                    // Every tag gets the same access from the combo text; the arrows below are set
                    // on every connection of the block, so the final arrow matches that shared
                    // access.
                    temptag.access = comboBox1.Text;

                    // "Read and Write" shows an arrow at the source end of each connection; any
                    // other access shows none.
                    if (temptag.access == "Read and Write")
                    {
                        foreach (Connector itscon in connectors)
                        {
                            foreach (Connection thiscon in itscon.conVMod.ConnectionsLt)
                            {
                                thiscon.connVMod.SourceArrowSymbolAS = ArrowSymbol.Arrow;
                            }
                        }
                    }
                    else
                    {

                        foreach (Connector itscon in connectors)
                        {
                            foreach (Connection thiscon in itscon.conVMod.ConnectionsLt)
                            {
                                thiscon.connVMod.SourceArrowSymbolAS = ArrowSymbol.None;
                            }
                        }
                    }


                    temptag.blockInput = this.BlockInput;

                    temptag.OnState = this.text16.Text;
                    temptag.OffState = this.text17.Text;

                    // F(x) (index 0) leaves the tag's stored address untouched; Manual (index 1)
                    // assigns secondIndex.
                    switch (modAddBox1.SelectedIndex)
                    {
                        case 0:
                            temptag.addressMode = "F(x)";
                            break;
                        case 1:
                            temptag.addressMode = "Manual";
                            temptag.sourceAddress = secondIndex.ToString();
                            if (temptag.valueType == "register")
                            {
                                // An entry this block already holds at the address is removed and
                                // added again just below; an entry held by another item shows a
                                // message, suggests the next free register in textmod, and keeps
                                // the window open.
                                if (curDC.canVMod.NMtoUse.MDBList.usedRegs.ContainsKey(secondIndex) && 
                                    temptag.sourceAddress != null)
                                {
                                    if (curDC.canVMod.NMtoUse.MDBList.usedRegs[secondIndex] == this.sinkBlocktoTag)
                                    {
                                        curDC.canVMod.NMtoUse.MDBList.usedRegs.Remove(secondIndex);
                                    }
                                    
                                }

                                if (!curDC.canVMod.NMtoUse.MDBList.usedRegs.ContainsKey(secondIndex))
                                {

                                    curDC.canVMod.NMtoUse.MDBList.usedRegs.Add(secondIndex, this.sinkBlocktoTag);
                                    temptag.sourceAddress = secondIndex.ToString();


                                }
                                else
                                {
                                    if (curDC.canVMod.NMtoUse.MDBList.usedRegs[secondIndex] != this.sinkBlocktoTag)
                                    {
                                        MessageBox.Show(this, "Modbus address already in use, choose another", "Repeat Modbus address",
                                        System.Windows.MessageBoxButton.OK);
                                        textmod.Text = curDC.canVMod.NMtoUse.MDBList.findnextavailableRegister().ToString();
                                        returnself = false;
                                    }
                                }

                            }
                            else
                            {
                                // Coils follow the same steps as registers, with
                                // findnextavailableCoil supplying the suggestion.
                                if (curDC.canVMod.NMtoUse.MDBList.usedCoils.ContainsKey(secondIndex) && temptag.sourceAddress != null)
                                {

                                    if (curDC.canVMod.NMtoUse.MDBList.usedCoils[secondIndex] == this.sinkBlocktoTag)
                                    {
                                        curDC.canVMod.NMtoUse.MDBList.usedCoils.Remove(secondIndex);
                                    }
                                }

                                if (!curDC.canVMod.NMtoUse.MDBList.usedCoils.ContainsKey(secondIndex))
                                {
                                    curDC.canVMod.NMtoUse.MDBList.usedCoils.Add(secondIndex, this.sinkBlocktoTag);
                                    temptag.sourceAddress = secondIndex.ToString();
                                }
                                else
                                {
                                    if (curDC.canVMod.NMtoUse.MDBList.usedCoils[secondIndex] != this.sinkBlocktoTag)
                                    {
                                        MessageBox.Show(this, "Modbus address already in use, choose another", "Repeat Modbus address",
                                        System.Windows.MessageBoxButton.OK);
                                        textmod.Text = curDC.canVMod.NMtoUse.MDBList.findnextavailableCoil().ToString();
                                        returnself = false;
                                    }
                                }
                            }
                            break;
                    }

                    // Inherited fields are skipped, and every other range box is copied as typed;
                    // any ASCII letter in the text, as in "Tank1.Max" but not "100", also sets
                    // referencing to true, and nothing here sets it back to false.
                    if (temptag.thingsToInherit != null)
                    {
                        if (!temptag.thingsToInherit.ContainsKey("dataFrom"))
                        {
                            if (Regex.Matches(text3.Text, "[a-zA-Z]").Count <= 0)
                            {
                                temptag.dataFrom = this.text3.Text;
                            }
                            else
                            {
                                temptag.referencing = true;
                                temptag.dataFrom = this.text3.Text;
                            }
                        }

                        if (!temptag.thingsToInherit.ContainsKey("dataTo"))
                        {
                            if (Regex.Matches(text4.Text, "[a-zA-Z]").Count <= 0)
                            {
                                temptag.dataTo = this.text4.Text;
                            }
                            else
                            {
                                temptag.referencing = true;
                                temptag.dataTo = this.text4.Text;
                            }
                        }

                        if (!temptag.thingsToInherit.ContainsKey("displayFrom"))
                        {
                            if (Regex.Matches(text5.Text, "[a-zA-Z]").Count <= 0)
                            {
                                temptag.displayFrom = this.text5.Text;
                            }
                            else
                            {
                                temptag.referencing = true;
                                temptag.displayFrom = this.text5.Text;
                            }
                        }

                        if (!temptag.thingsToInherit.ContainsKey("displayTo"))
                        {
                            if (Regex.Matches(text6.Text, "[a-zA-Z]").Count <= 0)
                            {
                                temptag.displayTo = this.text6.Text;
                            }
                            else
                            {
                                temptag.referencing = true;
                                temptag.displayTo = this.text6.Text;
                            }
                        }
                    }
                    else
                    {
                        if (Regex.Matches(text3.Text, "[a-zA-Z]").Count <= 0)
                        {
                            temptag.dataFrom = this.text3.Text;
                        }
                        else
                        {
                            temptag.referencing = true;
                            temptag.dataFrom = this.text3.Text;
                        }


                        if (Regex.Matches(text4.Text, "[a-zA-Z]").Count <= 0)
                        {
                            temptag.dataTo = this.text4.Text;
                        }
                        else
                        {
                            temptag.referencing = true;
                            temptag.dataTo = this.text4.Text;
                        }


                        if (Regex.Matches(text5.Text, "[a-zA-Z]").Count <= 0)
                        {
                            temptag.displayFrom = this.text5.Text;
                        }
                        else
                        {
                            temptag.referencing = true;
                            temptag.displayFrom = this.text5.Text;
                        }


                        if (Regex.Matches(text6.Text, "[a-zA-Z]").Count <= 0)
                        {
                            temptag.displayTo = this.text6.Text;
                        }
                        else
                        {
                            temptag.referencing = true;
                            temptag.displayTo = this.text6.Text;
                        }
                    }

                    

                    // Register tags store the three combo indexes. For the 32-bit and float
                    // choices, secondIndex + 1 is passed to handle32bitRequest and skipped, so
                    // with the increment at the end of the loop, two float tags starting at 100
                    // use 100-101 and 102-103, the same layout the clash check assumed.
                    if (temptag.valueType == "register")
                    {


                        temptag.FormatType = this.formatTypeCB.SelectedIndex;
                        temptag.valTypeIndex = valueTypeCB.SelectedIndex;
                        temptag.signIndex = signCB.SelectedIndex;

                        switch (this.valueTypeCB.SelectedIndex)
                        {
                            case 1:
                                curDC.canVMod.NMtoUse.MDBList.handle32bitRequest(secondIndex + 1, this.sinkBlocktoTag);
                                secondIndex += 1;
                                break;
                            case 2:
                                curDC.canVMod.NMtoUse.MDBList.handle32bitRequest(secondIndex + 1, this.sinkBlocktoTag);
                                secondIndex += 1;
                                break;
                        }
                    }

                    temptag.Limit = this.limitTB.Text;
                    temptag.Multi_State_Default = this.defaultTB.Text;
                    temptag.MatchType = this.matchTypeCB.SelectedIndex;

                    // The stored states are replaced only when statesTB holds a valid count;
                    // otherwise the tag keeps the states it had.
                    short parsedStates;
                    if (Regex.Matches(statesTB.Text, "[a-zA-Z]").Count == 0 && statesTB.Text != "" && short.TryParse(statesTB.Text, out parsedStates))
                    {
                        temptag.multiStates = getMultiStates();
                    }


                    temptag.minValue = this.text7.Text;
                    temptag.maxValue = this.text8.Text;
                    temptag.digitsbeforeDP = this.text9.Text;
                    temptag.digitsafterDP = this.text10.Text;
                    temptag.Units = this.text11.Text;

                    temptag.dataLabel = this.text12.Text;
                    temptag.dataDescription = this.text13.Text;

                    // createTag is called last, after every field of this tag has been written.
                    temptag.TagNode = curDC.canVMod.Node;
                    temptag.createTag();//this creates the tags as well

                    if (newConnection)
                    {
                        sinkBlocktoTag.valType = valueType;
                    }
                    // Moves on to the next address for the next tag.
                    secondIndex += 1;
                }

                // The block's Content is a Grid whose first child, when it is a Border, wraps the
                // TextBlock that is measured below.
                Grid myShape = (Grid)sinkBlocktoTag.Content;

                var shapeBorder = myShape.Children[0];

                Border myBorder = null;
                if (shapeBorder.GetType() == typeof(Border))
                {
                    myBorder = shapeBorder as Border;
                }


                if (myBorder != null)
                {
                    int minWidth = 40;
                    TextBlock txtb = (TextBlock)myBorder.Child;

                    txtb.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                    FormattedText formattedText = new FormattedText(
                    txtb.Text,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(txtb.FontFamily, txtb.FontStyle, txtb.FontWeight, txtb.FontStretch),
                    txtb.FontSize,
                    Brushes.Black);

                    // The label text is measured in its own font and size with FormattedText.
                    Size mybSize = new Size(formattedText.Width, formattedText.Height);

                    if (mybSize.Width < minWidth)
                    {
                        mybSize.Width = minWidth;
                    }

                    // Width is rounded up in steps of 20 plus a 5 margin, with a minimum of 40:
                    // text 73 wide gives 73 / 20 = 3, plus 1 is 4, so 85; text 30 wide is raised
                    // to 40, giving 2 + 1 = 3, so 65. Convert.ToInt32 rounds the measured width to
                    // the nearest whole number first.
                    int newWidth = Convert.ToInt32(mybSize.Width) / 20;
                    newWidth += 1;
                    txtb.Width = mybSize.Width;
                    txtb.Height = mybSize.Height;

                    myBorder.Width = 20 * (newWidth) + 5;
                    // The border, grid and designer item all take the same size, 20 units high.
                    myBorder.Height = 20;

                    myShape.Height = myBorder.Height;
                    myShape.Width = myBorder.Width;

                    sinkBlocktoTag.Width = myBorder.Width;
                    sinkBlocktoTag.Height = myBorder.Height;

                    // The tooltip is refreshed and the comments are saved only when the first
                    // child is a Border.
                    sinkBlocktoTag.updateToolTip();

                    Tags.TagBlock.Comments = commentTxt.Text;
                }


            }

            // Setting DialogResult to true requires the window to have been opened with
            // ShowDialog; a clash leaves it open so the address can be corrected.
            if (returnself)
            {
                DialogResult = true;
                this.Close();
            }

        }


        /// <summary>
        /// Get the multi state parameters on the multistate tab on the UI.
        /// </summary>
        /// <returns></returns>
        private Dictionary<int, string[]> getMultiStates()
        {
            //the key is the state where 1 is the initial, the value is the data and the text, all empty unless otherwise specified

            int numberOfStates = Convert.ToInt16(statesTB.Text);

            // Builds state number to [data, text] from the row boxes for rows 1 to the count in
            // statesTB, for example {1: ["0", "Off"], 2: ["1", "On"]}; callers check the count
            // first, since Convert.ToInt16 throws on text that is not a number.
            Dictionary<int, string[]> temp = new Dictionary<int, string[]>();

            for (int i = 1; i <= numberOfStates; i++)
            {
                string[] pair = new string[2];

                // The text boxes are gathered again for each state; a row with no box leaves null
                // in its half of the pair.
                List<TextBox> myTextboxList = new List<TextBox>();

                foreach (TextBox item in multistateGrid.Children.OfType<TextBox>())
                {
                    myTextboxList.Add(item);
                }

                    foreach (TextBox currentTB in myTextboxList)
                    {
                        if (currentTB.Tag != null)
                        {
                            if ((string)currentTB.Tag == "" + i + "data")
                            {
                                pair[0] = currentTB.Text;
                                
                            }

                            if ((string)currentTB.Tag == "" + i + "text")
                            {
                                pair[1] = currentTB.Text;
                            }
                        }
                    }

                // State numbers start at 1, matching the row tags.
                temp.Add(i, pair);
            }

            return temp;
        }

        /// <summary>
        /// The OK button runs the same confirmation as Ctrl+Enter.
        /// </summary>
        private void K_Button_Click(object sender, RoutedEventArgs e)
        {
            confChangesAndClose();
        }
        #endregion

        /// <summary>
        /// Reads a file in the format written by the export: a header line, then one line per state
        /// holding data, a tab, and the text in quotes. Setting statesTB.Text creates the rows
        /// before they are filled; cancelling the dialog leaves the text empty, which splits into a
        /// single piece, so nothing happens.
        /// </summary>
        private void importstButton_Click(object sender, RoutedEventArgs e)
        {

            Microsoft.Win32.OpenFileDialog ofd1 = new Microsoft.Win32.OpenFileDialog();
            string fileString = "";
            ofd1.Filter = "Text (*.txt)|*.txt|All Files (*.*)|*.*";

            if (ofd1.ShowDialog() == true)
            {
                using (StreamReader rdr1 = new StreamReader(ofd1.FileName))
                {
                    fileString = rdr1.ReadToEnd();
                }
            }

            // Splitting only on '\n' leaves any '\r' at the end of each line; the quote handling
            // below strips it.
            string[] lines = fileString.Split('\n');

            // More than one piece means a header plus at least one state line.
            if (lines.Length > 1)
            {
                // "Data    Text\n0\t\"Off\"\n1\t\"On\"" splits into 3 pieces, giving 2 states; the
                // same text with a trailing newline gives 4 pieces with an empty last one, which
                // is not counted.
                if (lines[lines.Length - 1].Length > 0)
                {
                    statesTB.Text = (lines.Length - 1).ToString();

                }
                else
                {
                    statesTB.Text = (lines.Length - 2).ToString();
                }


                List<TextBox> myTextboxList = new List<TextBox>();

                foreach (TextBox item in multistateGrid.Children.OfType<TextBox>())
                {
                    myTextboxList.Add(item);
                }

                // Line i after the header fills row i; a line without a tab is skipped but still
                // counts toward the number of states.
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] pair = lines[i].Split('\t');

                    if (pair.Length > 1)
                    {

                        foreach (TextBox currentTB in myTextboxList)
                        {
                            if (currentTB.Tag != null)
                            {
                                if ((string)currentTB.Tag == "" + i + "data")
                                {
                                    currentTB.Text = pair[0];

                                }

                                if ((string)currentTB.Tag == "" + i + "text")
                                {
                                    // The first and last characters are dropped: "\"On\"" becomes
                                    // "On", while "\"On\"\r" from a file with CRLF line ends
                                    // becomes "On\"", and the check below then removes that
                                    // remaining quote.
                                    currentTB.Text = pair[1].Length >= 2 ? pair[1].Substring(1, pair[1].Length-2) : "";
                                    if (currentTB.Text.Length > 0 && currentTB.Text.Substring(currentTB.Text.Length-1,1) == "\"")
                                    {
                                        currentTB.Text = currentTB.Text.Substring(0, currentTB.Text.Length - 1);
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
            // Export runs only when statesTB holds an Int16 count; otherwise nothing is written.
            short parsedStates;
            if (Regex.Matches(statesTB.Text, "[a-zA-Z]").Count == 0 && statesTB.Text != "" && short.TryParse(statesTB.Text, out parsedStates))
            {
                // One line per state plus the header line: 3 states give 4 lines, and a count of 0
                // writes only the header.
                string[] fileText = new string[Convert.ToInt16(statesTB.Text) + 1];
                // The header is separated by spaces, not a tab; import skips it without reading
                // it.
                fileText[0] = "Data    Text";

                List<TextBox> myTextboxList = new List<TextBox>();

                foreach (TextBox item in multistateGrid.Children.OfType<TextBox>())
                {
                    myTextboxList.Add(item);
                }

                for (int i = 1; i < fileText.Length; i++)
                {
                    string[] temp = new string[2];
                    foreach (TextBox currentTB in myTextboxList)
                    {
                        if (currentTB.Tag != null)
                        {
                            if ((string)currentTB.Tag == "" + i + "data")
                            {
                                temp[0] = currentTB.Text;

                            }

                            if ((string)currentTB.Tag == "" + i + "text")
                            {
                                // Text is wrapped in quotes, which the import strips again.
                                temp[1] = "\"" + currentTB.Text + "\"";
                            }
                        }
                    }

                    // A state with no row leaves null in the pair, which string.Join writes as
                    // empty text.
                    fileText[i] = string.Join("\t", temp);



                }

                // Lines are joined with '\n' and no newline at the end, so rows ("0", "Off") and
                // ("1", "On") give "Data    Text\n0\t\"Off\"\n1\t\"On\"".
                string toExport = string.Join("\n", fileText);

                Microsoft.Win32.SaveFileDialog sfd1 = new Microsoft.Win32.SaveFileDialog();

                sfd1.Filter = "Files (*.txt)|*.txt|All Files (*.*)|*.*";
                if (sfd1.ShowDialog() == true)
                {
                    FileIO.WriteToTextFile(sfd1.FileName, toExport);
                }


            }



        }
    }
}
