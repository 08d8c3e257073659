/*
 * Edits one Tag tied to a tag block on a DesignerCanvas. Each of the three constructors fills the
 * controls, either from a fresh Tag made for a new connection or from an existing Tag, and shows
 * either the register layout or the coil layout. confChangesAndClose then writes the controls back
 * into that Tag and updates the canvas's usedRegs or usedCoils address maps. It also calls
 * createTag, resizes the tag block to its label and closes with DialogResult true. The fields
 * newDT, sinkBlocktoTag, dc and connectors are set by a constructor and read at confirm time.
 * Multi-state rows are built at run time in multistateGrid by statesTB_TextChanged, tagged
 * "<n>data" and "<n>text"; the constructors, getMultiStates, import and export all find them by
 * those tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DraveZa.View;
using Microsoft.Win32;
using DraveZa.ViewModel.Base;
using System.Text.RegularExpressions;
using System.Text;
using DraveZa_Library;
using DraveZa.View.DesignerCanvas;


namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for DataTagPage.xaml
    /// </summary>
    public partial class DataTagPage : Window
    {

        /// <summary>
        /// Mapping modes for MapVirtualKey; GetCharFromKey uses only MAPVK_VK_TO_VSC, to turn a
        /// virtual key into a scan code before calling ToUnicode.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }

        /// <summary>
        /// Win32 call that turns a virtual key, its scan code and a 256-byte keyboard state into
        /// characters written to pwszBuff. It returns the count of characters written, 0 when the
        /// key has no translation, and a negative value for a dead key.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [System.Runtime.InteropServices.Out, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr, SizeConst = 64)]System.Text.StringBuilder pwszBuff, int cchBuff, uint wFlags);

        /// <summary>
        /// Win32 call that fills a 256-byte array with the up/down and toggle state of every
        /// virtual key. This lets ToUnicode take Shift and Caps Lock into account.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        /// <summary>
        /// Win32 call that converts between virtual-key codes, scan codes and characters, according
        /// to the MapType passed in.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);


        /// <summary>
        /// Count of multi-state rows currently built in multistateGrid. It starts at 0 and is
        /// updated only by statesTB_TextChanged, which compares the new count with it to decide
        /// whether to add rows or remove them.
        /// </summary>
        private int previousNumberofStates;
        /// <summary>
        /// Receives the connection passed to the first constructor.
        /// </summary>
        private List<Connection> thisConnections = new List<Connection>();
        /// <summary>
        /// The Tag being edited. The first constructor creates it; the other two use the Tag passed
        /// in. confChangesAndClose copies every control back into it.
        /// </summary>
        public Tag newDT;
        /// <summary>
        /// Set to newDT during confirm, so after the dialog returns true a caller can read the
        /// finished tag from it.
        /// </summary>
        public Tag thispageTag;
        /// <summary>
        /// Connectors whose connections get their source arrow set or cleared on confirm. For a new
        /// connection these are the two ends of that connection; otherwise the canvas's
        /// GetConnectors fills the list for the tag block.
        /// </summary>
        private List<Connector> connectors = new List<Connector>();
        /// <summary>
        /// The tag block: the end of the connection that is not a "Block" item. It is stored as the
        /// owner in usedRegs/usedCoils, gets the tag assigned on a new connection, and is resized
        /// to its label.
        /// </summary>
        private DesignerItem sinkBlocktoTag;
        private App bas = App.Instance;
        /// <summary>
        /// Canvas holding the blocks. Its canVMod.NMtoUse.MDBList supplies the used-address maps
        /// and the next free register or coil.
        /// </summary>
        private DesignerCanvas.DesignerCanvas dc;
        /// <summary>
        /// Whether the tag is a block input. In the first constructor it picks the default access;
        /// on confirm it is copied into newDT.blockInput.
        /// </summary>
        private bool BlockInput;
        private string previousName;
        /// <summary>
        /// True only when the first constructor ran. On confirm this makes the tag block take the
        /// tag and valueType.
        /// </summary>
        private bool newConnection;
        /// <summary>
        /// "BIT" or "register", chosen by the first constructor. If the source item's valType is
        /// the string "null" it stays unset, and the page then takes the coil layout because it is
        /// not "register".
        /// </summary>
        public string valueType;

        /// <summary>
        /// This method initializes the page using the parameters: a block designeritem, a boolean to know which block is the sink, 
        /// and a block inout.
        /// This landing/entry page is then decided via a 'switch' using the tag's datatype.
        /// </summary>
        public DataTagPage(DesignerItem sourceblock, DraveZa_Library.BlockItem inout, DesignerItem sinkblock, bool blockInput, Connection newConn, string PreferredName)
        {
            //our parent window is the start window
            App App = App.Instance;
            // The window is owned by the start window and centred over it, so as a dialog it stays
            // on top of that window.
            Owner = App.StartWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            // Window-level preview handler: Escape closes the window, and Ctrl+Enter runs the same
            // confirm as the OK button.
            this.PreviewKeyDown += dgrid_KeyDown;
            // The name box is filtered twice: typed text through IsTextAllowed, and raw key
            // presses through Text1_PreviewKeyDown, which also blocks space and keys that yield no
            // character.
            text1.PreviewTextInput += Addr_PreviewTextInput;
            text1.PreviewKeyDown += Text1_PreviewKeyDown;
            text1.Focus();
            // These handlers are attached before the SelectedIndex and Text assignments below, so
            // those assignments run them. Setting formatTypeCB switches the visible group, setting
            // valueTypeCB adjusts signCB, and setting statesTB builds the multi-state rows before
            // the code below fills them.
            formatTypeCB.SelectionChanged += formatTypeCB_SelectionChanged;
            valueTypeCB.SelectionChanged += valueTypeCB_SelectionChanged;
            statesTB.TextChanged += statesTB_TextChanged;
            // The connection's two connectors are kept so confirm can set the source arrow on
            // their connections.
            thisConnections.Add(newConn);
            connectors.Add(newConn.connVMod.SourceCt);
            connectors.Add(newConn.connVMod.SinkCt);
            // The canvas is taken as the source block's parent; the cast throws if that parent is
            // not a DesignerCanvas.
            dc = (DesignerCanvas.DesignerCanvas)sourceblock.Parent;
            // When either end is a "Block", the BlockItem's DefaultTagType decides the kind: "BIT"
            // gives BIT and any other type gives register. When neither end is a Block, the source
            // item's own valType is used the same way.
            if (sourceblock.itemType == "Block")
            {
                if (inout.DefaultTagType == "BIT")
                { valueType = "BIT"; }
                else
                { valueType = "register"; }
            }
            else if (sinkblock.itemType == "Block")
            {
                if (inout.DefaultTagType == "BIT")
                { valueType = "BIT"; }
                else
                { valueType = "register"; }
            }
            else
            {
                // Here "BIT" gives BIT, and any valType other than the string "null" gives
                // register; "null" leaves valueType unchanged.
                if (sourceblock.valType == "BIT")
                { valueType = "BIT"; }
                else if (sourceblock.valType != "null")
                { valueType = "register"; }
            }

            // A new Tag is built from the chosen kind and the canvas's NMtoUse, and its address
            // mode is set to "Other" so the address-mode switch below selects index 2.
            newDT = new Tag(valueType, dc.canVMod.NMtoUse);
            newDT.addressMode = "Other";
            // The block item's internal type, decimal points and read/write scale factors are
            // copied only when a Block is at one end; otherwise the new Tag keeps its own values.
            if (sourceblock.itemType == "Block" || sinkblock.itemType == "Block")
            {
                newDT.internalType = inout.InternalType;
                newDT.internalDecPt = inout.InternalDecPt;
                newDT.defaultTagDecPt = inout.DefaultTagDecPt;
                newDT.defaultTagType = inout.DefaultTagType;
                newDT.tagReadDivisor = inout.TagReadDivisor;
                newDT.tagWriteMultiplier = inout.TagWriteMultiplier;
            }
            BlockInput = blockInput;

            // Register layout: numeric formatting and register fields are shown, coil fields
            // hidden. The value, sign and format combo boxes are enabled and reset to index 0
            // before the tag's values are loaded.
            if (valueType == "register")
            {
                registerfields1.Visibility = Visibility.Visible;
                numericFormattingGB.Visibility = Visibility.Visible;
                multistateGroupBox.Visibility = Visibility.Hidden;
                coilfields1.Visibility = Visibility.Hidden;
                formatTypeCB.IsEnabled = true;
                formatTypeCB.SelectedIndex = 0;
                valueTypeCB.IsEnabled = true;
                valueTypeCB.SelectedIndex = 0;
                signCB.IsEnabled = true;
                signCB.SelectedIndex = 0;
                // A non-empty PreferredName replaces the tag's generated name in the box, but
                // previousName still records the tag's own DisplayName.
                if (PreferredName != "")
                {
                    text1.Text = PreferredName;
                }
                else
                {
                    text1.Text = newDT.DisplayName;
                }
                previousName = newDT.DisplayName;
                // Index 0 is "Read Only" and index 1 is "Read and Write"; the selection set here
                // is what confirm later reads back through comboBox1.Text.
                comboBox1.Items.Add("Read Only");
                comboBox1.Items.Add("Read and Write");
                // A block input defaults to "Read and Write", anything else to "Read Only"; the
                // tag's access is set to match the selection.
                if (BlockInput == true)
                {
                    if (!comboBox1.Items.Contains("Read and Write"))
                    {
                        comboBox1.Items.Add("Read and Write");
                    }
                    newDT.access = "Read and Write";
                    comboBox1.SelectedIndex = 1;
                }
                else
                {
                    newDT.access = "Read Only";
                    comboBox1.SelectedIndex = 0;
                }
                // For each of the four range fields, a key in thingsToInherit makes the box show
                // "Copied From : " plus the inherited value and disables it. Confirm skips those
                // keys, so that text is never written back into the tag.
                if (newDT.thingsToInherit != null)
                {
                    if (newDT.thingsToInherit.ContainsKey("dataFrom"))
                    {
                        text3.Text = "Copied From : " + newDT.thingsToInherit["dataFrom"];
                        text3.IsEnabled = false;
                    }
                    else
                    {
                        text3.Text = newDT.dataFrom;
                    }

                    if (newDT.thingsToInherit.ContainsKey("dataTo"))
                    {
                        text4.Text = "Copied From : " + newDT.thingsToInherit["dataTo"];
                        text4.IsEnabled = false;
                    }
                    else
                    {
                        text4.Text = newDT.dataTo;
                    }

                    if (newDT.thingsToInherit.ContainsKey("displayFrom"))
                    {
                        text5.Text = "Copied From : " + newDT.thingsToInherit["displayFrom"];
                        text5.IsEnabled = false;
                    }
                    else
                    {
                        text5.Text = newDT.displayFrom;
                    }

                    if (newDT.thingsToInherit.ContainsKey("displayTo"))
                    {
                        text6.Text = "Copied From : " + newDT.thingsToInherit["displayTo"];
                        text6.IsEnabled = false;
                    }
                    else
                    {
                        text6.Text = newDT.displayTo;
                    }
                }
                else
                {
                    text3.Text = newDT.dataFrom;
                    text4.Text = newDT.dataTo;
                    text5.Text = newDT.displayFrom;
                    text6.Text = newDT.displayTo;
                }
                // Min and max come from the BlockItem and are divided by tagReadDivisor with
                // integer division; a divisor of 0 skips the division. Example: Min "1000" with
                // divisor 10 gives "100", and Max "-25" with divisor 10 gives "-2", truncated
                // toward zero. Text that is not a whole number makes Convert.ToInt64 throw a
                // FormatException.
                newDT.minValue = inout.Min;
                long minReadVal = Convert.ToInt64(newDT.minValue);
                if (newDT.tagReadDivisor != 0)
                {
                    minReadVal = minReadVal / newDT.tagReadDivisor;
                }
                newDT.minValue = minReadVal.ToString();
                newDT.maxValue = inout.Max;
                long maxReadVal = Convert.ToInt64(newDT.maxValue);
                if (newDT.tagReadDivisor != 0)
                {
                    maxReadVal = maxReadVal / newDT.tagReadDivisor;
                }
                newDT.maxValue = maxReadVal.ToString();

                // Digits before the point are 5 minus the default decimals. Example:
                // DefaultTagDecPt 2 gives 3 before and 2 after.
                newDT.digitsafterDP = inout.DefaultTagDecPt.ToString();
                newDT.digitsbeforeDP = (5 - Convert.ToInt16(newDT.digitsafterDP)).ToString();

                text7.Text = newDT.minValue;
                text8.Text = newDT.maxValue;
                text9.Text = newDT.digitsbeforeDP;
                text10.Text = newDT.defaultTagDecPt.ToString();
                // digitsafterDP is then taken from the tag's defaultTagDecPt, which matches
                // inout.DefaultTagDecPt whenever a Block end copied it at the top.
                newDT.digitsafterDP = newDT.defaultTagDecPt.ToString();

                text11.Text = newDT.Units;
                text12.Text = newDT.dataLabel;
                text13.Text = newDT.dataDescription;
                textmod.Text = newDT.sourceAddress;
                // The address box is filled with the next free register from MDBList. This only
                // proposes the address; it is reserved on confirm only in Manual mode.
                textmod.Text = dc.canVMod.NMtoUse.MDBList.findnextavailableRegister().ToString();
                // Setting FormatType here runs formatTypeCB_SelectionChanged: 0 shows numeric
                // formatting, 1 shows the multi-state group.
                formatTypeCB.SelectedIndex = newDT.FormatType;

                // Maps the default tag type to value-type and sign indices: UINT16 gives (0,0),
                // SINT16 (0,1), SINT32 (1,1), FLOAT (2,0). BIT and unlisted types leave the tag's
                // existing indices.
                switch (newDT.defaultTagType)
                {
                    case "UINT16":
                        newDT.valTypeIndex = 0;
                        newDT.signIndex = 0;
                        break;
                    case "SINT16":
                        newDT.valTypeIndex = 0;
                        newDT.signIndex = 1;
                        break;
                    case "SINT32":
                        newDT.valTypeIndex = 1;
                        newDT.signIndex = 1;
                        break;
                    case "FLOAT":
                        newDT.valTypeIndex = 2;
                        newDT.signIndex = 0;
                        break;
                    case "BIT":

                        break;
                }
                // The value-type index is set before the sign index. For SINT32 the handler first
                // forces signCB to 0 and disables it, then the next line selects 1, so the box
                // shows signed but stays disabled.
                valueTypeCB.SelectedIndex = newDT.valTypeIndex;
                signCB.SelectedIndex = newDT.signIndex;

                // valType is rebuilt from the two combo boxes: value index 0 with sign 0 gives
                // UINT16, with sign 1 SINT16; 1 gives SINT32; 2 gives FLOAT. Any other index
                // leaves valType as it was.
                switch (valueTypeCB.SelectedIndex)
                {
                    case 0:
                        if (signCB.SelectedIndex == 0)
                        { newDT.valType = "UINT16"; }
                        else
                        { newDT.valType = "SINT16"; }
                        break;
                    case 1:
                        newDT.valType = "SINT32";
                        break;
                    case 2:
                        newDT.valType = "FLOAT";
                        break;
                }
                // Scaling and sign-mode text are mapped to combo indices; text that matches no
                // case leaves the combo's current selection.
                switch (newDT.scaling)
                {
                    case "Do Not Scale":
                        scaleasCB.SelectedIndex = 0;
                        break;
                    case "Scale to Integer":
                        scaleasCB.SelectedIndex = 1;
                        break;
                    case "Scale to Floating Point":
                        scaleasCB.SelectedIndex = 2;
                        break;
                }
                switch (newDT.signMode)
                {
                    case "Unsigned":
                        signModeCB.SelectedIndex = 0;
                        break;
                    case "Soft Sign":
                        signModeCB.SelectedIndex = 1;
                        break;
                    case "Hard Sign":
                        signModeCB.SelectedIndex = 2;
                        break;
                }

                limitTB.Text = newDT.Limit;
                defaultTB.Text = newDT.Multi_State_Default;
                matchTypeCB.SelectedIndex = newDT.MatchType;

                // Setting the count text runs statesTB_TextChanged, which builds rows 1..Count.
                // Each key then fills the data and text boxes whose tags match it. A key larger
                // than the count, such as 5 among keys 1, 2 and 5, finds no box and is not shown.
                if (newDT.multiStates != null)
                {
                    statesTB.Text = newDT.multiStates.Count.ToString();
                    foreach (int key in newDT.multiStates.Keys)
                    {
                        List<TextBox> tbsChildren = new List<TextBox>();
                        // The TextBox list is rebuilt for each key, so it includes every row the
                        // count change above created.
                        foreach (var t in multistateGrid.Children.OfType<TextBox>())
                        {
                            tbsChildren.Add(t);
                        }
                        foreach (var tb in tbsChildren)
                        {
                            if (tb.Tag != null)
                            {
                                if ((string)tb.Tag == key + "data")
                                {
                                    tb.Text = newDT.multiStates[key][0];
                                }
                                if ((string)tb.Tag == key + "text")
                                {
                                    tb.Text = newDT.multiStates[key][1];
                                }
                            }
                        }
                    }
                }
                // Address mode text maps to modAddBox1: F(x) 0, History 1, Other 2, Manual 3. Any
                // other value, including an address mode from another list, also selects 3.
                switch (newDT.addressMode)
                {
                    case "F(x)":
                        modAddBox1.SelectedIndex = 0;
                        break;
                    case "History":
                        modAddBox1.SelectedIndex = 1;
                        break;
                    case "Other":
                        modAddBox1.SelectedIndex = 2;
                        break;
                    case "Manual":
                        modAddBox1.SelectedIndex = 3;
                        break;
                    default://if its from another mod list
                        modAddBox1.SelectedIndex = 3;
                        break;
                }
            }
            else
            {
                // Coil layout: register and formatting groups are hidden and the on/off fields
                // shown. The value, sign and format combo boxes are disabled, so confirm keeps
                // their register-only values out of play.
                registerfields1.Visibility = Visibility.Hidden;
                numericFormattingGB.Visibility = Visibility.Hidden;
                multistateGroupBox.Visibility = Visibility.Hidden;
                coilfields1.Visibility = Visibility.Visible;
                formatTypeCB.IsEnabled = false;
                valueTypeCB.IsEnabled = false;
                signCB.IsEnabled = false;
                // The coil layout always shows the tag's DisplayName; PreferredName is used only
                // in the register layout.
                text1.Text = newDT.DisplayName;
                comboBox1.Items.Add("Read Only");
                comboBox1.Items.Add("Read and Write");
                if (BlockInput == true)
                {
                    if (!comboBox1.Items.Contains("Read and Write"))
                    {
                        comboBox1.Items.Add("Read and Write");
                    }
                    newDT.access = "Read and Write";
                    comboBox1.SelectedIndex = 1;
                }
                else
                {
                    newDT.access = "Read Only";
                    comboBox1.SelectedIndex = 0;
                }
                text12.Text = newDT.dataLabel;
                text13.Text = newDT.dataDescription;
                text16.Text = newDT.OnState;
                text17.Text = newDT.OffState;
                textmod.Text = newDT.sourceAddress;
                // Proposes the next free coil address; as for registers, it is only reserved on
                // confirm in Manual mode.
                textmod.Text = dc.canVMod.NMtoUse.MDBList.findnextavailableCoil().ToString();
                switch (newDT.addressMode)
                {
                    case "F(x)":
                        modAddBox1.SelectedIndex = 0;
                        break;
                    case "History":
                        modAddBox1.SelectedIndex = 1;
                        break;
                    case "Other":
                        modAddBox1.SelectedIndex = 2;
                        break;
                    case "Manual":
                        modAddBox1.SelectedIndex = 3;
                        break;
                    default://if its from another mod list
                        modAddBox1.SelectedIndex = 3;
                        break;
                }
            }


            // The tag block is the end that is not a Block: the sink when the source is a Block,
            // otherwise the source when the sink is a Block. If neither end is a Block, neither
            // field is set here.
            if (sourceblock.itemType == "Block")
            {
                sinkBlocktoTag = sinkblock;
                newDT.TagBlock = sinkBlocktoTag;
            }
            else if (sinkblock.itemType == "Block")
            {
                sinkBlocktoTag = sourceblock;
                newDT.TagBlock = sinkBlocktoTag;
            }
            // Marks this page as created for a new connection, so confirm assigns the tag and
            // value type to the tag block.
            newConnection = true;
            commentTxt.Text = newDT.TagBlock.Comments;
        }

        /// <summary>
        /// Editing and navigation keys (Enter, Backspace, arrows, Delete, Left Ctrl, Tab, Home,
        /// End) and any key held with Ctrl pass straight through. Every other key is turned into
        /// the character it would type under the current keyboard state.
        /// </summary>
        private void Text1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key != Key.Return) && (e.Key != Key.Back) && (e.Key != Key.Left) && (e.Key != Key.Down) && (e.Key != Key.Right)
                && (e.Key != Key.Up) && (e.Key != Key.Delete) && (e.Key != Key.LeftCtrl)
                && (e.Key != Key.Tab) && (e.Key != Key.Home) && (e.Key != Key.End) && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                // GetCharFromKey returns a space both for the space bar and for keys that produce
                // no character, such as function keys, so all of these are blocked. Example:
                // Shift+1 gives '!', which IsTextAllowed rejects, while 'a' passes.
                if (GetCharFromKey(e.Key) == ' ')
                {
                    e.Handled = true;
                }
                else
                {
                    e.Handled = !IsTextAllowed(GetCharFromKey(e.Key).ToString());
                }
            }
        }

        /// <summary>
        /// Keeps one row (label, data box, text box) in multistateGrid for each state from 1 to the
        /// number in statesTB, adding or removing rows at the end to match.
        /// </summary>
        private void statesTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text containing letters is ignored and the rows are left as they are. Other
            // non-digit text, or a number outside the Int16 range, is ignored the same way.
            // Clearing the box also leaves the rows in place.
            if (Regex.Matches(statesTB.Text, "[a-zA-Z]").Count == 0)
            {
                if (statesTB.Text != "")
                {
                    short parsedStates;
                    if (!short.TryParse(statesTB.Text, out parsedStates))
                    {
                        return;
                    }
                    // The parsed short is widened to int. Values above Int16's range already
                    // failed TryParse and returned above.
                    int s = parsedStates;
                    if (s > this.previousNumberofStates)
                    {
                        // Each new row i sits 25 units lower per step below matchtypeLab's top
                        // margin. Its label is at the label's left, the data box 40 units right
                        // and the text box 60 units right. Example: going from 2 to 4 states adds
                        // rows 3 and 4 with tags 3, "3data" and "3text", then 4, "4data" and
                        // "4text".
                        for (int i = previousNumberofStates + 1; i <= s; i++)
                        {
                            double x = matchtypeLab.Margin.Left;
                            double y = matchtypeLab.Margin.Top + (25 * i);
                            Label lab = new Label();
                            lab.Content = i + " :";
                            lab.Margin = new Thickness(x, y, 0, 0);
                            // The label's Tag is the int i and the boxes' Tags are strings;
                            // removal, getMultiStates, import and export all find rows by these
                            // exact values.
                            lab.Tag = i;
                            TextBox tb = new TextBox();
                            tb.Text = "";
                            tb.Margin = new Thickness(x + 40, y, 0, 0);
                            tb.Tag = i + "data";
                            TextBox tb2 = new TextBox();
                            tb2.Text = "";
                            tb2.Margin = new Thickness(x + 60, y, 0, 0);
                            tb2.Tag = i + "text";
                            multistateGrid.Children.Add(lab);
                            multistateGrid.Children.Add(tb);
                            multistateGrid.Children.Add(tb2);
                        }
                    }
                    else//loop for each number removed
                    {
                        // Rows are removed from the highest number down to s+1. Example: going
                        // from 4 to 1 removes rows 4, 3 and 2.
                        for (int i = previousNumberofStates; i > s; i--)
                        {
                            //remove all texts and labs with the 'i' in thier tag.
                            List<Label> labChildren = new List<Label>();
                            // Children are copied into a list before removal, because removing
                            // from multistateGrid.Children while enumerating it would throw.
                            foreach (var j in multistateGrid.Children.OfType<Label>())
                            {
                                labChildren.Add(j);
                            }
                            foreach (var l in labChildren)
                            {
                                if (l.Tag != null)
                                {
                                    if ((int)l.Tag == i)
                                    {
                                        multistateGrid.Children.Remove(l);
                                    }
                                }
                            }
                            List<TextBox> tbsChildren = new List<TextBox>();
                            foreach (var j in multistateGrid.Children.OfType<TextBox>())
                            {
                                tbsChildren.Add(j);
                            }

                            foreach (var tb in tbsChildren)
                            {
                                if (tb.Tag != null)
                                {
                                    if ((string)tb.Tag == i + "data")
                                    {
                                        multistateGrid.Children.Remove(tb);
                                    }
                                }
                            }
                            foreach (var tb in tbsChildren)
                            {
                                if (tb.Tag != null)
                                {
                                    if ((string)tb.Tag == i + "text")
                                    {
                                        multistateGrid.Children.Remove(tb);
                                    }
                                }
                            }
                        }
                    }
                    // The new count is recorded even when nothing changed, so the next edit
                    // compares against it.
                    previousNumberofStates = s;
                }
            }
        }

        /// <summary>
        /// Index 0 shows the numeric formatting group and index 1 the multi-state group; any other
        /// index leaves both as they are.
        /// </summary>
        private void formatTypeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //display formatting
            if (formatTypeCB.SelectedIndex == 0)
            {
                multistateGroupBox.Visibility = Visibility.Hidden;
                numericFormattingGB.Visibility = Visibility.Visible;
            }
            //state formatting
            else if (formatTypeCB.SelectedIndex == 1)
            {
                multistateGroupBox.Visibility = Visibility.Visible;
                numericFormattingGB.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Keeps the sign box in line with the value type: index 0 enables and shows it, index 1
        /// forces index 0 and disables it, index 2 disables and hides it.
        /// </summary>
        private void valueTypeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (valueTypeCB.SelectedIndex)
            {
                case 0: //UINT16
                    if (signCB.IsEnabled == false)
                    {
                        signCB.IsEnabled = true;
                    }
                    if (signCB.Visibility == Visibility.Hidden)
                    {
                        signCB.Visibility = Visibility.Visible;
                    }
                    break;
                case 1: //INT32
                    signCB.SelectedIndex = 0;
                    signCB.IsEnabled = false;
                    break;
                case 2: //float
                    signCB.IsEnabled = false;
                    signCB.Visibility = Visibility.Hidden;
                    break;
            }
        }
        /// <summary>
        /// This method initializes the page using a tag that has been selected from the mod list. Also requires a bool to tell if that tag 
        /// was opened by the 'add data' button, or whether it was from an existing input or output.
        /// </summary>
        public DataTagPage(Tag dt, bool blockInput)
        {
            //our parent window is the start window
            App App = App.Instance;
            // Same window setup as the first constructor; the handlers are again attached before
            // the controls are filled, so the fills below run them.
            Owner = App.StartWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();

            this.PreviewKeyDown += dgrid_KeyDown;

            text1.PreviewTextInput += Addr_PreviewTextInput;
            text1.PreviewKeyDown += Text1_PreviewKeyDown;
            text1.Focus();

            formatTypeCB.SelectionChanged += formatTypeCB_SelectionChanged;
            valueTypeCB.SelectionChanged += valueTypeCB_SelectionChanged;
            statesTB.TextChanged += statesTB_TextChanged;

            // The tag's own block is the tag block, and its parent must be the DesignerCanvas. The
            // block's valType is set to the tag's valueType.
            sinkBlocktoTag = dt.TagBlock;
            dc = (DesignerCanvas.DesignerCanvas)sinkBlocktoTag.Parent;
            sinkBlocktoTag.valType = dt.valueType;
            newDT = dt;
            BlockInput = blockInput;
            previousName = newDT.DisplayName;
            // Connectors are collected from the canvas for the tag block, so confirm updates
            // arrows on every connection of that block.
            connectors = new List<Connector>();
            ((DesignerCanvas.DesignerCanvas)sinkBlocktoTag.Parent).GetConnectors(sinkBlocktoTag, connectors);

            // Register layout, filled directly from the existing tag. Unlike a new connection,
            // access follows the tag's stored access rather than blockInput.
            if (dt.valueType == "register")
            {
                registerfields1.Visibility = Visibility.Visible;
                numericFormattingGB.Visibility = Visibility.Visible;
                multistateGroupBox.Visibility = Visibility.Hidden;
                coilfields1.Visibility = Visibility.Hidden;
                formatTypeCB.IsEnabled = true;
                formatTypeCB.SelectedIndex = 0;
                valueTypeCB.IsEnabled = true;
                valueTypeCB.SelectedIndex = 0;
                signCB.IsEnabled = true;
                signCB.SelectedIndex = 0;
                text1.Text = newDT.DisplayName;
                comboBox1.Items.Add("Read Only");
                comboBox1.Items.Add("Read and Write");
                if (newDT.access == "Read and Write")
                {
                    comboBox1.SelectedIndex = 1;
                }
                else
                {
                    comboBox1.SelectedIndex = 0;
                }
                if (newDT.thingsToInherit != null)
                {
                    if (newDT.thingsToInherit.ContainsKey("dataFrom"))
                    {
                        text3.Text = "Copied From : " + newDT.thingsToInherit["dataFrom"];
                        text3.IsEnabled = false;
                    }
                    else
                    {
                        text3.Text = newDT.dataFrom;
                    }

                    if (newDT.thingsToInherit.ContainsKey("dataTo"))
                    {
                        text4.Text = "Copied From : " + newDT.thingsToInherit["dataTo"];
                        text4.IsEnabled = false;
                    }
                    else
                    {
                        text4.Text = newDT.dataTo;
                    }

                    if (newDT.thingsToInherit.ContainsKey("displayFrom"))
                    {
                        text5.Text = "Copied From : " + newDT.thingsToInherit["displayFrom"];
                        text5.IsEnabled = false;
                    }
                    else
                    {
                        text5.Text = newDT.displayFrom;
                    }

                    if (newDT.thingsToInherit.ContainsKey("displayTo"))
                    {
                        text6.Text = "Copied From : " + newDT.thingsToInherit["displayTo"];
                        text6.IsEnabled = false;
                    }
                    else
                    {
                        text6.Text = newDT.displayTo;
                    }
                }
                else
                {
                    text3.Text = newDT.dataFrom;
                    text4.Text = newDT.dataTo;
                    text5.Text = newDT.displayFrom;
                    text6.Text = newDT.displayTo;
                }
                text7.Text = newDT.minValue;
                text8.Text = newDT.maxValue;
                text9.Text = newDT.digitsbeforeDP;
                text10.Text = newDT.digitsafterDP;
                text11.Text = newDT.Units;
                text12.Text = newDT.dataLabel;
                text13.Text = newDT.dataDescription;
                // Format, then value type, then sign, in that order: the value-type handler may
                // reset signCB, and the following line then restores the tag's sign index.
                formatTypeCB.SelectedIndex = newDT.FormatType;
                valueTypeCB.SelectedIndex = newDT.valTypeIndex;
                signCB.SelectedIndex = newDT.signIndex;
                limitTB.Text = newDT.Limit;
                defaultTB.Text = newDT.Multi_State_Default;
                matchTypeCB.SelectedIndex = newDT.MatchType;

                // As in the first constructor, setting the count builds the rows first, then
                // stored states are written into the boxes by tag.
                if (newDT.multiStates != null)
                {
                    statesTB.Text = newDT.multiStates.Count.ToString();
                    foreach (int key in newDT.multiStates.Keys)
                    {
                        List<TextBox> tbsChildren = new List<TextBox>();
                        foreach (var t in multistateGrid.Children.OfType<TextBox>())
                        {
                            tbsChildren.Add(t);
                        }
                        foreach (var tb in tbsChildren)
                        {
                            if (tb.Tag != null)
                            {
                                if ((string)tb.Tag == key + "data")
                                {
                                    tb.Text = newDT.multiStates[key][0];
                                }
                                if ((string)tb.Tag == key + "text")
                                {
                                    tb.Text = newDT.multiStates[key][1];
                                }
                            }
                        }
                    }
                }
                // Addresses longer than four characters keep only their last four, parsed as Int16
                // to drop leading zeros. Example: "40012" becomes "0012" and then "12". Addresses
                // of four characters or fewer are left as they are.
                if (newDT.sourceAddress.Length > 4)
                {
                    newDT.sourceAddress = Convert.ToInt16(newDT.sourceAddress.Remove(0, newDT.sourceAddress.Length - 4)).ToString();
                }
                switch (newDT.scaling)
                {
                    case "Do Not Scale":
                        scaleasCB.SelectedIndex = 0;
                        break;
                    case "Scale to Integer":
                        scaleasCB.SelectedIndex = 1;
                        break;
                    case "Scale to Floating Point":
                        scaleasCB.SelectedIndex = 2;
                        break;
                }
                switch (newDT.signMode)
                {
                    case "Unsigned":
                        signModeCB.SelectedIndex = 0;
                        break;
                    case "Soft Sign":
                        signModeCB.SelectedIndex = 1;
                        break;
                    case "Hard Sign":
                        signModeCB.SelectedIndex = 2;
                        break;
                }
                textmod.Text = newDT.sourceAddress;
                switch (newDT.addressMode)
                {
                    case "F(x)":
                        modAddBox1.SelectedIndex = 0;
                        break;
                    case "History":
                        modAddBox1.SelectedIndex = 1;
                        break;
                    case "Other":
                        modAddBox1.SelectedIndex = 2;
                        break;
                    case "Manual":
                        modAddBox1.SelectedIndex = 3;
                        break;
                    default://if its from another mod list
                        modAddBox1.SelectedIndex = 3;
                        break;
                }
            }
            else
            {
                // Coil layout for an existing tag, filled from its stored name, access, label,
                // description and on/off texts.
                registerfields1.Visibility = Visibility.Hidden;
                numericFormattingGB.Visibility = Visibility.Hidden;
                multistateGroupBox.Visibility = Visibility.Hidden;
                coilfields1.Visibility = Visibility.Visible;
                formatTypeCB.IsEnabled = false;
                valueTypeCB.IsEnabled = false;
                signCB.IsEnabled = false;
                text1.Text = newDT.DisplayName;
                comboBox1.Items.Add("Read Only");
                comboBox1.Items.Add("Read and Write");
                if (newDT.access == "Read and Write")
                {
                    comboBox1.SelectedIndex = 1;
                }
                else
                {
                    comboBox1.SelectedIndex = 0;
                }
                text12.Text = newDT.dataLabel;
                text13.Text = newDT.dataDescription;
                text16.Text = newDT.OnState;
                text17.Text = newDT.OffState;
                // Same trimming as for registers: "10007" keeps "0007" and stores "7".
                if (newDT.sourceAddress.Length > 4)
                {
                    newDT.sourceAddress = Convert.ToInt16(newDT.sourceAddress.Remove(0, newDT.sourceAddress.Length - 4)).ToString();
                }
                textmod.Text = newDT.sourceAddress;
                switch (newDT.addressMode)
                {
                    case "F(x)":
                        modAddBox1.SelectedIndex = 0;
                        break;
                    case "History":
                        modAddBox1.SelectedIndex = 1;
                        break;
                    case "Other":
                        modAddBox1.SelectedIndex = 2;
                        break;
                    case "Manual":
                        modAddBox1.SelectedIndex = 3;
                        break;
                    default://if its from another mod list
                        modAddBox1.SelectedIndex = 3;
                        break;
                }
            }

            // An existing tag is already attached to its block, so confirm does not reassign the
            // block's dt or valType.
            newConnection = false;
            commentTxt.Text = newDT.TagBlock.Comments;
        }

        /// <summary>
        /// Opens an existing tag for a connection between two items. It refreshes the tag's
        /// BlockItem data and its tag block from that pair, then fills the controls from the tag as
        /// the second constructor does.
        /// </summary>
        public DataTagPage(Tag dt, bool blockInput, BlockItem inout, DesignerItem sourceblock, DesignerItem sinkblock)
        {
            //our parent window is the start window
            App App = App.Instance;
            Owner = App.StartWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            this.PreviewKeyDown += dgrid_KeyDown;
            text1.PreviewTextInput += Addr_PreviewTextInput;
            text1.PreviewKeyDown += Text1_PreviewKeyDown;
            text1.Focus();
            formatTypeCB.SelectionChanged += formatTypeCB_SelectionChanged;
            valueTypeCB.SelectionChanged += valueTypeCB_SelectionChanged;
            statesTB.TextChanged += statesTB_TextChanged;

            // dc is taken from the tag's previous block before the tag block may be replaced
            // below, so it stays the canvas of that previous block.
            sinkBlocktoTag = dt.TagBlock;
            dc = (DesignerCanvas.DesignerCanvas)sinkBlocktoTag.Parent;
            sinkBlocktoTag.valType = dt.valueType;
            newDT = dt;
            BlockInput = blockInput;
            previousName = newDT.DisplayName;
            // When a Block is at either end, the BlockItem's type, decimal and scale settings
            // overwrite the ones stored in the tag.
            if (sourceblock.itemType == "Block" || sinkblock.itemType == "Block")
            {
                newDT.internalType = inout.InternalType;
                newDT.internalDecPt = inout.InternalDecPt;
                newDT.defaultTagDecPt = inout.DefaultTagDecPt;
                newDT.defaultTagType = inout.DefaultTagType;
                newDT.tagReadDivisor = inout.TagReadDivisor;
                newDT.tagWriteMultiplier = inout.TagWriteMultiplier;
            }
            // As in the first constructor, the tag block becomes the non-Block end and the tag's
            // TagBlock follows. If neither end is a Block, the tag's previous block is kept.
            if (sourceblock.itemType == "Block")
            {
                sinkBlocktoTag = sinkblock;
                newDT.TagBlock = sinkBlocktoTag;
            }
            else if (sinkblock.itemType == "Block")
            {
                sinkBlocktoTag = sourceblock;
                newDT.TagBlock = sinkBlocktoTag;
            }
            // Connectors are collected through the parent of the tag block chosen above, which may
            // differ from the block the tag came with.
            connectors = new List<Connector>();
            ((DesignerCanvas.DesignerCanvas)sinkBlocktoTag.Parent).GetConnectors(sinkBlocktoTag, connectors);

            // Register layout filled from the tag, same as the second constructor; min and max are
            // shown as stored, with no divisor applied.
            if (dt.valueType == "register")
            {
                registerfields1.Visibility = Visibility.Visible;
                numericFormattingGB.Visibility = Visibility.Visible;
                multistateGroupBox.Visibility = Visibility.Hidden;
                coilfields1.Visibility = Visibility.Hidden;
                formatTypeCB.IsEnabled = true;
                formatTypeCB.SelectedIndex = 0;
                valueTypeCB.IsEnabled = true;
                valueTypeCB.SelectedIndex = 0;
                signCB.IsEnabled = true;
                signCB.SelectedIndex = 0;
                text1.Text = newDT.DisplayName;
                comboBox1.Items.Add("Read Only");
                comboBox1.Items.Add("Read and Write");
                if (newDT.access == "Read and Write")
                {
                    comboBox1.SelectedIndex = 1;
                }
                else
                {
                    comboBox1.SelectedIndex = 0;
                }
                if (newDT.thingsToInherit != null)
                {
                    if (newDT.thingsToInherit.ContainsKey("dataFrom"))
                    {
                        text3.Text = "Copied From : " + newDT.thingsToInherit["dataFrom"];
                        text3.IsEnabled = false;
                    }
                    else
                    {
                        text3.Text = newDT.dataFrom;
                    }

                    if (newDT.thingsToInherit.ContainsKey("dataTo"))
                    {
                        text4.Text = "Copied From : " + newDT.thingsToInherit["dataTo"];
                        text4.IsEnabled = false;
                    }
                    else
                    {
                        text4.Text = newDT.dataTo;
                    }

                    if (newDT.thingsToInherit.ContainsKey("displayFrom"))
                    {
                        text5.Text = "Copied From : " + newDT.thingsToInherit["displayFrom"];
                        text5.IsEnabled = false;
                    }
                    else
                    {
                        text5.Text = newDT.displayFrom;
                    }

                    if (newDT.thingsToInherit.ContainsKey("displayTo"))
                    {
                        text6.Text = "Copied From : " + newDT.thingsToInherit["displayTo"];
                        text6.IsEnabled = false;
                    }
                    else
                    {
                        text6.Text = newDT.displayTo;
                    }
                }
                else
                {
                    text3.Text = newDT.dataFrom;
                    text4.Text = newDT.dataTo;
                    text5.Text = newDT.displayFrom;
                    text6.Text = newDT.displayTo;
                }
                text7.Text = newDT.minValue;
                text8.Text = newDT.maxValue;
                text9.Text = newDT.digitsbeforeDP;
                text10.Text = newDT.digitsafterDP;
                text11.Text = newDT.Units;
                text12.Text = newDT.dataLabel;
                text13.Text = newDT.dataDescription;
                formatTypeCB.SelectedIndex = newDT.FormatType;
                valueTypeCB.SelectedIndex = newDT.valTypeIndex;
                signCB.SelectedIndex = newDT.signIndex;
                limitTB.Text = newDT.Limit;
                defaultTB.Text = newDT.Multi_State_Default;
                matchTypeCB.SelectedIndex = newDT.MatchType;

                if (newDT.multiStates != null)
                {
                    statesTB.Text = newDT.multiStates.Count.ToString();
                    foreach (int key in newDT.multiStates.Keys)
                    {
                        List<TextBox> tbsChildren = new List<TextBox>();
                        foreach (var t in multistateGrid.Children.OfType<TextBox>())
                        {
                            tbsChildren.Add(t);
                        }
                        foreach (var tb in tbsChildren)
                        {
                            if (tb.Tag != null)
                            {
                                if ((string)tb.Tag == key + "data")
                                {
                                    tb.Text = newDT.multiStates[key][0];
                                }
                                if ((string)tb.Tag == key + "text")
                                {
                                    tb.Text = newDT.multiStates[key][1];
                                }
                            }
                        }
                    }
                }
                // Last-four-character trimming of the stored address, as in the other
                // constructors.
                if (newDT.sourceAddress.Length > 4)
                {
                    newDT.sourceAddress = Convert.ToInt16(newDT.sourceAddress.Remove(0, newDT.sourceAddress.Length - 4)).ToString();
                }
                switch (newDT.scaling)
                {
                    case "Do Not Scale":
                        scaleasCB.SelectedIndex = 0;
                        break;
                    case "Scale to Integer":
                        scaleasCB.SelectedIndex = 1;
                        break;
                    case "Scale to Floating Point":
                        scaleasCB.SelectedIndex = 2;
                        break;
                }
                switch (newDT.signMode)
                {
                    case "Unsigned":
                        signModeCB.SelectedIndex = 0;
                        break;
                    case "Soft Sign":
                        signModeCB.SelectedIndex = 1;
                        break;
                    case "Hard Sign":
                        signModeCB.SelectedIndex = 2;
                        break;
                }
                textmod.Text = newDT.sourceAddress;
                switch (newDT.addressMode)
                {
                    case "F(x)":
                        modAddBox1.SelectedIndex = 0;
                        break;
                    case "History":
                        modAddBox1.SelectedIndex = 1;
                        break;
                    case "Other":
                        modAddBox1.SelectedIndex = 2;
                        break;
                    case "Manual":
                        modAddBox1.SelectedIndex = 3;
                        break;
                    default://if its from another mod list
                        modAddBox1.SelectedIndex = 3;
                        break;
                }
            }
            else
            {
                // Coil layout for this constructor, same as the second constructor's coil layout.
                registerfields1.Visibility = Visibility.Hidden;
                numericFormattingGB.Visibility = Visibility.Hidden;
                multistateGroupBox.Visibility = Visibility.Hidden;
                coilfields1.Visibility = Visibility.Visible;
                formatTypeCB.IsEnabled = false;
                valueTypeCB.IsEnabled = false;
                signCB.IsEnabled = false;
                text1.Text = newDT.DisplayName;
                comboBox1.Items.Add("Read Only");
                comboBox1.Items.Add("Read and Write");
                if (newDT.access == "Read and Write")
                {
                    comboBox1.SelectedIndex = 1;
                }
                else
                {
                    comboBox1.SelectedIndex = 0;
                }
                text12.Text = newDT.dataLabel;
                text13.Text = newDT.dataDescription;
                text16.Text = newDT.OnState;
                text17.Text = newDT.OffState;
                if (newDT.sourceAddress.Length > 4)
                {
                    newDT.sourceAddress = Convert.ToInt16(newDT.sourceAddress.Remove(0, newDT.sourceAddress.Length - 4)).ToString();
                }
                textmod.Text = newDT.sourceAddress;
                switch (newDT.addressMode)
                {
                    case "F(x)":
                        modAddBox1.SelectedIndex = 0;
                        break;
                    case "History":
                        modAddBox1.SelectedIndex = 1;
                        break;
                    case "Other":
                        modAddBox1.SelectedIndex = 2;
                        break;
                    case "Manual":
                        modAddBox1.SelectedIndex = 3;
                        break;
                    default://if its from another mod list
                        modAddBox1.SelectedIndex = 3;
                        break;
                }
            }
            // Treated as an existing tag: confirm leaves the block's dt and valType alone.
            newConnection = false;
            commentTxt.Text = newDT.TagBlock.Comments;

        }

        /// <summary>
        /// Cancels a paste unless it carries string data made only of allowed characters; any
        /// non-text paste is cancelled.
        /// </summary>
        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));

                if (!IsTextAllowed(text))
                { e.CancelCommand(); }
            }
            else
            { e.CancelCommand(); }
        }

        /// <summary>
        /// Rejects typed text that contains any character outside letters, digits, underscore and
        /// dot.
        /// </summary>
        private void Addr_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// The pattern matches any run of characters other than ASCII letters, digits, '_' and '.',
        /// so text passes only if no such run exists. Example: "Tank_1.Level" passes, while "Tank
        /// 1" and "Tank-1" fail. An empty string passes.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("[^a-zA-Z0-9_.]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Turns a WPF Key into the character it would type now. The Key becomes a virtual key, the
        /// live keyboard state is read so Shift and Caps Lock count, a scan code is looked up, and
        /// ToUnicode fills a two-character buffer. Example: Key.A with Shift down gives 'A'.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                // -1 (dead key) and 0 (no translation) keep the default space, which
                // Text1_PreviewKeyDown treats as a blocked key.
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
                // When ToUnicode writes two characters, only the first is returned.
                default:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
            }
            return ch;
        }

        /// <summary>
        /// Escape closes without setting DialogResult, so the dialog returns false and nothing is
        /// saved. Ctrl+Enter confirms, but only when Control is the sole modifier held.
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

        /// <summary>
        /// Copies every control back into newDT and updates source arrows on the tag block's
        /// connections. It then releases or reserves the address in usedRegs or usedCoils, calls
        /// createTag and resizes the tag block. The window closes with DialogResult true only when
        /// the address was accepted.
        /// </summary>
        private void confChangesAndClose()
        {
            bool modAllowed = true;
            // Access is read from comboBox1's text, which is the selected item's string.
            newDT.DisplayName = text1.Text;
            newDT.access = comboBox1.Text;
            // "Read and Write" puts an arrow at the source end of every connection on each stored
            // connector; any other access removes it.
            if (newDT.access == "Read and Write")
            {
                foreach (Connector connector in connectors)
                {
                    foreach (var connection in connector.conVMod.ConnectionsLt)
                    {
                        connection.connVMod.SourceArrowSymbolAS = ArrowSymbol.Arrow;
                    }
                }
            }
            else
            {
                foreach (Connector connector in connectors)
                {
                    foreach (var connection in connector.conVMod.ConnectionsLt)
                    {
                        connection.connVMod.SourceArrowSymbolAS = ArrowSymbol.None;
                    }
                }
            }
            newDT.blockInput = BlockInput;
            newDT.OnState = text16.Text;
            newDT.OffState = text17.Text;
            // A five-character address keeps its last four characters as an Int16 and is written
            // into sourceAddress right away. Example: "40123" becomes "0123" and then "123".
            // Shorter text is used as typed.
            if (textmod.Text.Length > 4)//should only ever be 5 characters
            {
                textmod.Text = Convert.ToInt16(textmod.Text.Remove(0, textmod.Text.Length - 4)).ToString();
                newDT.sourceAddress = textmod.Text;
            }
            // Registers use usedRegs and coils use usedCoils; both map an Int16 address to the
            // block that owns it.
            if (newDT.valueType == "register")
            {
                // For F(x), History and Other, the tag's current address is released when the
                // typed address is in the map and the entry under the tag's own address belongs to
                // this tag block. These modes add no new entry.
                switch (modAddBox1.SelectedIndex)
                {
                    case 0:
                        newDT.addressMode = "F(x)";
                        if (dc.canVMod.NMtoUse.MDBList.usedRegs.ContainsKey(Convert.ToInt16(textmod.Text)))
                        {
                            if ((newDT.sourceAddress != null))
                            {
                                if ((dc.canVMod.NMtoUse.MDBList.usedRegs[Convert.ToInt16(newDT.sourceAddress)] == sinkBlocktoTag))
                                {
                                    dc.canVMod.NMtoUse.MDBList.usedRegs.Remove(Convert.ToInt16(newDT.sourceAddress));
                                }
                            }
                        }
                        break;
                    case 1:
                        newDT.addressMode = "History";
                        if (dc.canVMod.NMtoUse.MDBList.usedRegs.ContainsKey(Convert.ToInt16(textmod.Text)))
                        {
                            if ((newDT.sourceAddress != null))
                            {
                                if ((dc.canVMod.NMtoUse.MDBList.usedRegs[Convert.ToInt16(newDT.sourceAddress)] == sinkBlocktoTag))
                                {
                                    dc.canVMod.NMtoUse.MDBList.usedRegs.Remove(Convert.ToInt16(newDT.sourceAddress));
                                }
                            }
                        }
                        break;
                    case 2:
                        newDT.addressMode = "Other";
                        if (dc.canVMod.NMtoUse.MDBList.usedRegs.ContainsKey(Convert.ToInt16(textmod.Text)))
                        {
                            if ((newDT.sourceAddress != null))
                            {
                                if ((dc.canVMod.NMtoUse.MDBList.usedRegs[Convert.ToInt16(newDT.sourceAddress)] == sinkBlocktoTag))
                                {
                                    dc.canVMod.NMtoUse.MDBList.usedRegs.Remove(Convert.ToInt16(newDT.sourceAddress));
                                }
                            }
                        }
                        break;
                    // Manual mode first releases this block's old address in the same way, then
                    // tries to reserve the typed one.
                    case 3:
                        newDT.addressMode = "Manual";
                        if (dc.canVMod.NMtoUse.MDBList.usedRegs.ContainsKey(Convert.ToInt16(textmod.Text)))
                        {
                            if (newDT.sourceAddress != null) //if this tag already has an address assigned
                            {
                                if (dc.canVMod.NMtoUse.MDBList.usedRegs[Convert.ToInt16(newDT.sourceAddress)] == sinkBlocktoTag)
                                {
                                    dc.canVMod.NMtoUse.MDBList.usedRegs.Remove(Convert.ToInt16(newDT.sourceAddress));
                                }
                            }
                        }

                        // A free typed address is reserved for this block and becomes the tag's
                        // address; an address this block already owns is kept. Example: the tag
                        // had 12 and the user types 15: if 15 is free, 12 is released when owned
                        // here, 15 is added, and sourceAddress becomes "15".
                        if (!dc.canVMod.NMtoUse.MDBList.usedRegs.ContainsKey(Convert.ToInt16(textmod.Text)))
                        {
                            dc.canVMod.NMtoUse.MDBList.usedRegs.Add(Convert.ToInt16(textmod.Text), sinkBlocktoTag);
                            newDT.sourceAddress = textmod.Text;
                        }
                        else
                        {
                            // If another block owns the typed address, the user is told, the box
                            // is refilled with the next free register, and modAllowed stops the
                            // window from closing. The remaining fields below are still written
                            // into the tag.
                            if (dc.canVMod.NMtoUse.MDBList.usedRegs[Convert.ToInt16(textmod.Text)] != sinkBlocktoTag) //if address in use and the address
                            {                                                                                          //isnt this obj, then alert the user and choose another address
                                MessageBox.Show(this, "Modbus address already in use, choose another", "Repeat Modbus address", MessageBoxButton.OK);
                                textmod.Text = dc.canVMod.NMtoUse.MDBList.findnextavailableRegister().ToString();
                                modAllowed = false;
                            }
                        }
                        break;
                    // Any index outside 0..3, such as no selection, is handled as "Other".
                    default://other
                        newDT.addressMode = "Other";
                        if (dc.canVMod.NMtoUse.MDBList.usedRegs.ContainsKey(Convert.ToInt16(textmod.Text)))
                        {
                            if ((newDT.sourceAddress != null))
                            {
                                if ((dc.canVMod.NMtoUse.MDBList.usedRegs[Convert.ToInt16(newDT.sourceAddress)] == sinkBlocktoTag))
                                {
                                    dc.canVMod.NMtoUse.MDBList.usedRegs.Remove(Convert.ToInt16(newDT.sourceAddress));
                                }
                            }
                        }
                        break;
                }
            }
            else
            {
                // Coil addresses follow the same rules as registers, using usedCoils and
                // findnextavailableCoil.
                switch (modAddBox1.SelectedIndex)
                {
                    case 0:
                        newDT.addressMode = "F(x)";
                        if (dc.canVMod.NMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(textmod.Text)))
                        {
                            if ((newDT.sourceAddress != null))
                            {
                                if ((dc.canVMod.NMtoUse.MDBList.usedCoils[Convert.ToInt16(newDT.sourceAddress)] == sinkBlocktoTag))
                                {
                                    dc.canVMod.NMtoUse.MDBList.usedCoils.Remove(Convert.ToInt16(newDT.sourceAddress));
                                }
                            }
                        }
                        break;
                    case 1:
                        newDT.addressMode = "History";
                        if (dc.canVMod.NMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(textmod.Text)))
                        {
                            if ((newDT.sourceAddress != null))
                            {
                                if ((dc.canVMod.NMtoUse.MDBList.usedCoils[Convert.ToInt16(newDT.sourceAddress)] == sinkBlocktoTag))
                                {
                                    dc.canVMod.NMtoUse.MDBList.usedCoils.Remove(Convert.ToInt16(newDT.sourceAddress));
                                }
                            }
                        }
                        break;
                    case 2:
                        newDT.addressMode = "Other";
                        if (dc.canVMod.NMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(textmod.Text)))
                        {
                            if ((newDT.sourceAddress != null))
                            {
                                if ((dc.canVMod.NMtoUse.MDBList.usedCoils[Convert.ToInt16(newDT.sourceAddress)] == sinkBlocktoTag))
                                {
                                    dc.canVMod.NMtoUse.MDBList.usedCoils.Remove(Convert.ToInt16(newDT.sourceAddress));
                                }
                            }
                        }
                        break;
                    case 3:
                        newDT.addressMode = "Manual";

                        if (dc.canVMod.NMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(textmod.Text)))
                        {
                            if (newDT.sourceAddress != null) //if this tag already has an address assigned
                            {
                                if (dc.canVMod.NMtoUse.MDBList.usedCoils[Convert.ToInt16(newDT.sourceAddress)] == sinkBlocktoTag)
                                {
                                    dc.canVMod.NMtoUse.MDBList.usedCoils.Remove(Convert.ToInt16(newDT.sourceAddress));
                                }
                            }
                        }
                        // Reserves a free coil address for this block, or keeps one it already
                        // owns; an address owned by another block gets the same message and refill
                        // as for registers.
                        if (!dc.canVMod.NMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(textmod.Text)))
                        {
                            dc.canVMod.NMtoUse.MDBList.usedCoils.Add(Convert.ToInt16(textmod.Text), sinkBlocktoTag);
                            newDT.sourceAddress = textmod.Text;
                        }
                        else
                        {
                            if (dc.canVMod.NMtoUse.MDBList.usedCoils[Convert.ToInt16(textmod.Text)] != sinkBlocktoTag)
                            {
                                MessageBox.Show(this, "Modbus address already in use, choose another", "Repeat Modbus address", MessageBoxButton.OK);
                                textmod.Text = dc.canVMod.NMtoUse.MDBList.findnextavailableCoil().ToString();
                                modAllowed = false;
                            }
                        }
                        break;
                    default://other
                        newDT.addressMode = "Other";
                        if (dc.canVMod.NMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(textmod.Text)))
                        {
                            if ((newDT.sourceAddress != null))
                            {
                                if ((dc.canVMod.NMtoUse.MDBList.usedCoils[Convert.ToInt16(newDT.sourceAddress)] == sinkBlocktoTag))
                                {
                                    dc.canVMod.NMtoUse.MDBList.usedCoils.Remove(Convert.ToInt16(newDT.sourceAddress));
                                }
                            }
                        }
                        break;
                }
            }
            // For each of the four range fields not locked by thingsToInherit, the box text is
            // stored. Any letter in it also sets referencing to true; this code never sets it back
            // to false. Example: "TankLevel" sets referencing, while "0" or "-100" does not.
            if (newDT.thingsToInherit != null)
            {
                if (!newDT.thingsToInherit.ContainsKey("dataFrom"))
                {
                    if (Regex.Matches(text3.Text, "[a-zA-Z]").Count > 0)
                    {
                        newDT.referencing = true;
                        newDT.dataFrom = text3.Text;
                    }
                    else
                    {
                        newDT.dataFrom = text3.Text;
                    }
                }
                if (!newDT.thingsToInherit.ContainsKey("dataTo"))
                {
                    if (Regex.Matches(text4.Text, "[a-zA-Z]").Count > 0)
                    {
                        newDT.referencing = true;
                        newDT.dataTo = text4.Text;
                    }
                    else
                    {
                        newDT.dataTo = text4.Text;
                    }
                }

                if (!newDT.thingsToInherit.ContainsKey("displayFrom"))
                {
                    if (Regex.Matches(text5.Text, "[a-zA-Z]").Count > 0)
                    {
                        newDT.referencing = true;
                        newDT.displayFrom = text5.Text;
                    }
                    else
                    {
                        newDT.displayFrom = text5.Text;
                    }
                }

                if (!newDT.thingsToInherit.ContainsKey("displayTo"))
                {
                    if (Regex.Matches(text6.Text, "[a-zA-Z]").Count > 0)
                    {
                        newDT.referencing = true;
                        newDT.displayTo = text6.Text;
                    }
                    else
                    {
                        newDT.displayTo = text6.Text;
                    }
                }
            }
            else
            {
                // With nothing inherited, all four range boxes are written back using the same
                // letter check.
                if (Regex.Matches(text3.Text, "[a-zA-Z]").Count > 0)
                {
                    newDT.referencing = true;
                    newDT.dataFrom = text3.Text;
                }
                else
                {
                    newDT.dataFrom = text3.Text;
                }

                if (Regex.Matches(text4.Text, "[a-zA-Z]").Count > 0)
                {
                    newDT.referencing = true;
                    newDT.dataTo = text4.Text;
                }
                else
                {
                    newDT.dataTo = text4.Text;
                }

                if (Regex.Matches(text5.Text, "[a-zA-Z]").Count > 0)
                {
                    newDT.referencing = true;
                    newDT.displayFrom = text5.Text;
                }
                else
                {
                    newDT.displayFrom = text5.Text;
                }

                if (Regex.Matches(text6.Text, "[a-zA-Z]").Count > 0)
                {
                    newDT.referencing = true;
                    newDT.displayTo = text6.Text;
                }
                else
                {
                    newDT.displayTo = text6.Text;
                }
            }
            // Register tags store the three combo indices. SINT32 (index 1) and FLOAT (index 2)
            // also call handle32bitRequest with the address after the tag's, for example 100 gives
            // 101, together with the tag block.
            if (newDT.valueType == "register")
            {
                newDT.FormatType = formatTypeCB.SelectedIndex;
                newDT.valTypeIndex = valueTypeCB.SelectedIndex;
                newDT.signIndex = signCB.SelectedIndex;
                switch (valueTypeCB.SelectedIndex)
                {
                    case 1://int32
                        dc.canVMod.NMtoUse.MDBList.handle32bitRequest(Convert.ToInt16(textmod.Text) + 1, sinkBlocktoTag);
                        break;
                    case 2://float
                        dc.canVMod.NMtoUse.MDBList.handle32bitRequest(Convert.ToInt16(textmod.Text) + 1, sinkBlocktoTag);
                        break;
                }
            }
            // Multi-state settings are written back whatever the format type is.
            newDT.Limit = limitTB.Text;
            newDT.Multi_State_Default = defaultTB.Text;
            newDT.MatchType = matchTypeCB.SelectedIndex;

            // States are saved only when the count box holds an Int16 count.
            // Otherwise the tag keeps its existing multiStates.
            if (Regex.Matches(statesTB.Text, "[a-zA-Z]").Count == 0)
            {
                short parsedStates;
                if (statesTB.Text != "" && short.TryParse(statesTB.Text, out parsedStates))
                {
                    //setting the key/value pairs of the dictionary, using the 2 textboxes.
                    newDT.multiStates = getMultiStates();
                }
            }
            // Min, max and digit counts are stored exactly as typed; no divisor or multiplier is
            // applied here.
            newDT.minValue = text7.Text;
            newDT.maxValue = text8.Text;
            newDT.digitsbeforeDP = text9.Text;
            newDT.digitsafterDP = text10.Text;
            newDT.Units = text11.Text;
            newDT.dataLabel = text12.Text;
            newDT.dataDescription = text13.Text;
            // The address box text becomes the tag's address in every mode. After a rejected
            // manual address, the box already holds the suggested free address, so that is what is
            // stored.
            newDT.sourceAddress = textmod.Text;
            // The tag is bound to the canvas's Node before createTag runs.
            newDT.TagNode = dc.canVMod.Node;
            thispageTag = newDT;//should be the same as the passed in dt

            // createTag runs after every field above is set, so it sees the final values.
            thispageTag.createTag();

            // A new connection hands the finished tag and its value kind to the tag block.
            if (newConnection)
            {
                sinkBlocktoTag.dt = thispageTag;
                sinkBlocktoTag.valType = valueType;
            }
            //Need to find the letter width for the font/size and set the maximum width of the 
            //block and its label to that
            Border thisBorder = (Border)(sinkBlocktoTag.Content);

            // The tag block's content is expected to be a Border holding a TextBlock; the casts
            // throw for any other structure.
            TextBlock t = (TextBlock)thisBorder.Child;
            t.VerticalAlignment = VerticalAlignment.Center;
            FormattedText ft = new FormattedText(
                t.Text, //the text to measure
                System.Globalization.CultureInfo.CurrentCulture, //the current culture
                FlowDirection.LeftToRight, //baseline-relative directionality
            new Typeface(t.FontFamily, t.FontStyle, t.FontWeight, t.FontStretch),
                t.FontSize,
                Brushes.Black); //create the formatted text obj that contains metrics

            // The label's rendered size comes from FormattedText using the TextBlock's own font,
            // size and style.
            Size ftsize = new Size(ft.Width, ft.Height);//set size based on the formatted text object

            // Width is rounded to the nearest whole number, integer-divided by 20, then raised by
            // one step. Example: a width of 47.3 rounds to 47, gives 2 and then 3, so the border
            // is 20*3+5 = 65 wide. A width of 59.6 rounds to 60, gives 3 and then 4, so the border
            // is 85 wide.
            int modVal = Convert.ToInt32(ftsize.Width) / 20;//casting a U32 to a int32 using Convert, divide by 20 since the block width is .8 width of both the source block and the datatagblock
            modVal++;//add one so the block uses the smallest possible multiple block size it can
            t.Width = ftsize.Width;
            t.Height = ftsize.Height;
            thisBorder.Width = 20 * modVal + 5; //20 is pixelsToDips(50)
            thisBorder.Height = 25;//previous height testing
            // The designer item takes the border's size, so its selection and connector layout
            // match the label.
            sinkBlocktoTag.Width = thisBorder.Width;
            sinkBlocktoTag.Height = thisBorder.Height;
            sinkBlocktoTag.updateToolTip();

            // Comments are stored on the tag's block, which for a new connection is the tag block
            // chosen in the constructor.
            newDT.TagBlock.Comments = commentTxt.Text;

            // Combo indices map back to the scaling and sign-mode strings the constructors read;
            // index -1 leaves the tag's values unchanged.
            switch (scaleasCB.SelectedIndex)
            {
                case 0:
                    newDT.scaling = "Do Not Scale";
                    break;
                case 1:
                    newDT.scaling = "Scale to Integer";
                    break;
                case 2:
                    newDT.scaling = "Scale to Floating Point";
                    break;
            }
            switch (signModeCB.SelectedIndex)
            {
                case 0:
                    newDT.signMode = "Unsigned";
                    break;
                case 1:
                    newDT.signMode = "Soft Sign";
                    break;
                case 2:
                    newDT.signMode = "Hard Sign";
                    break;
            }
            newDT.OffPageable = true;
            // Setting DialogResult true ends ShowDialog with true; closing is skipped only when a
            // manual address clashed.
            if (modAllowed)
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// OK button: same path as Ctrl+Enter.
        /// </summary>
        private void K_Button_Click(object sender, RoutedEventArgs e)
        {
            confChangesAndClose();
        }

        /// <summary>
        /// Builds the state dictionary from the rows: keys 1..count, each holding the data box text
        /// at [0] and the text box text at [1]. Example: count 2 with rows "0"/"Off" and "1"/"On"
        /// gives {1: ["0","Off"], 2: ["1","On"]}. A row with no matching box leaves null in that
        /// slot. The count is parsed with Convert.ToInt16, so the caller checks it first.
        /// </summary>
        private Dictionary<int, string[]> getMultiStates()
        {
            int counts = Convert.ToInt16(statesTB.Text);
            Dictionary<int, string[]> states = new Dictionary<int, string[]>();

            for (int i = 1; i <= counts; i++)//we start at string 1 to get the right match by using 'i'
            {
                string[] state = new string[2];
                List<TextBox> tbsChildren = new List<TextBox>();
                foreach (var t in multistateGrid.Children.OfType<TextBox>())
                {
                    tbsChildren.Add(t);
                }
                foreach (var tb in tbsChildren)
                {
                    if (tb.Tag != null)
                    {
                        if ((string)tb.Tag == i + "data")
                        {
                            state[0] = tb.Text;
                        }
                        if ((string)tb.Tag == i + "text")
                        {
                            state[1] = tb.Text;
                        }
                    }
                }
                states.Add(i, state);
            }
            return states;
        }

        /// <summary>
        /// Loads states from a text file: the first line is a header, and each later line is data,
        /// a tab, then the text in quotes. If the dialog is cancelled the text stays empty, splits
        /// into one element, and nothing changes.
        /// </summary>
        private void importstButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            string fileText = "";

            openFileDialog.Filter = "Text (*.txt)|*.txt|All Files (*.*)|*.*";

            if (openFileDialog.ShowDialog() == true)
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(openFileDialog.FileName))
                {
                    fileText = sr.ReadToEnd();
                }
            }
            // Splitting on '\n' alone leaves a '\r' at the end of each line of a CRLF file; the
            // quote handling below deals with it.
            string[] linesWithTabs = fileText.Split('\n');//better if we trust the format from the txt file

            //If the user inputs a decent file, set the parameters
            if (linesWithTabs.Length > 1)
            {
                //This says if the number of states is last, then adjust the states to take it into account
                if (linesWithTabs[linesWithTabs.Length - 1].Length > 0)
                {
                    // A file ending without a newline has states on every line after the header;
                    // one ending with a newline has an empty last element that is not counted.
                    // Example: "Data\tText\n0\t\"Off\"\n1\t\"On\"\n" splits into 4 parts, the last
                    // empty, so the count is 2.
                    statesTB.Text = (linesWithTabs.Length - 1).ToString();
                }
                else
                {
                    statesTB.Text = (linesWithTabs.Length - 2).ToString();
                }

                // The TextBox list is taken after the count is set, so it includes rows just
                // created by statesTB_TextChanged.
                List<TextBox> tbsChildren = new List<TextBox>();
                foreach (var t in multistateGrid.Children.OfType<TextBox>())
                {
                    tbsChildren.Add(t);
                }

                //start with 1, accounting for the header line.
                for (int i = 1; i < linesWithTabs.Length; i++)
                {
                    // Line i fills row i. Parts after the second tab are ignored, and lines
                    // without a tab leave their row untouched.
                    string[] splitsubstring = linesWithTabs[i].Split('\t');

                    //if the line had a chunk before and after the delimiter
                    if (splitsubstring.Length > 1)
                    {
                        foreach (var tb in tbsChildren)
                        {
                            if (tb.Tag != null)
                            {
                                if ((string)tb.Tag == i + "data")
                                {
                                    tb.Text = splitsubstring[0];
                                }
                                if ((string)tb.Tag == i + "text")
                                {
                                    // The first and last characters are dropped to remove the
                                    // quotes. Example: "\"On\"" becomes "On", while "\"On\"\r"
                                    // becomes "On\"", and the check below then removes the
                                    // leftover quote. A text part shorter than two characters
                                    // gives empty text.
                                    tb.Text = splitsubstring[1].Length >= 2 ? splitsubstring[1].Substring(1, splitsubstring[1].Length - 2) : "";

                                    //taking away the " in the string if it was included
                                    if (tb.Text.Length > 0 && tb.Text.Substring(tb.Text.Length - 1, 1) == "\"")
                                        tb.Text = tb.Text.Substring(0, tb.Text.Length - 1);
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Writes the multi-state rows to a text file in the layout import reads: a header line,
        /// then one line per row holding the data, a tab, and the text wrapped in quotes. It does
        /// nothing unless the count box holds a valid Int16.
        /// </summary>
        private void exportstButton_Click(object sender, RoutedEventArgs e)
        {
            //verify that what is in the textboxes is ok to export.
            short parsedStates;
            if (Regex.Matches(statesTB.Text, "[a-zA-Z]").Count == 0 && statesTB.Text != "" && short.TryParse(statesTB.Text, out parsedStates))
            {
                // The array holds the header plus one line per state. Example: count 2 gives 3
                // lines, joined without a trailing newline, which import reads back as 2 states.
                string[] lines = new string[Convert.ToInt16(statesTB.Text) + 1];
                lines[0] = "Data    Text";
                List<TextBox> tbsChildren = new List<TextBox>();
                foreach (var t in multistateGrid.Children.OfType<TextBox>())
                {
                    tbsChildren.Add(t);
                }

                for (int i = 1; i < lines.Length; i++)//we start at string 1 to get the right match by using 'i'
                {
                    string[] states = new string[2];
                    foreach (var tb in tbsChildren)
                    {
                        if (tb.Tag != null)
                        {
                            if ((string)tb.Tag == i + "data")
                            {
                                states[0] = tb.Text;
                            }
                            if ((string)tb.Tag == i + "text")
                            {
                                states[1] = "\"" + tb.Text + "\"";
                            }
                        }
                    }
                    // A missing box leaves null in states, which string.Join writes as an empty
                    // part.
                    lines[i] = string.Join("\t", states);
                }

                //Combine the string array to one string splitting it at the '\n's
                string fileText = string.Join("\n", lines);


                SaveFileDialog saveFileDialog = new SaveFileDialog();

                saveFileDialog.Filter = "Files (*.txt)|*.txt|All Files (*.*)|*.*";

                if (saveFileDialog.ShowDialog() == true)
                {
                    // The file is written only if the user picks a path; cancelling the dialog
                    // writes nothing.
                    FileIO.WriteToTextFile(saveFileDialog.FileName, fileText);


                }
            }
        }
    }
}
