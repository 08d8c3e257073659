/*
 * A WPF dialog that creates or edits a group of tags belonging to one block on a designer canvas,
 * including the Modbus register or coil address of each tag. One constructor builds new tags from
 * selected inputs of a sink block when a connection is made and attaches them to the source block.
 * The other constructor opens an existing MultiTag. Both fill the form from the first tag in the
 * group. Saving runs through confChangesAndClose, from the button or Ctrl+Enter: it checks the
 * whole run of addresses against the canvas's shared used-register and used-coil maps, frees the
 * old addresses, assigns consecutive new ones, writes every form field to every tag and resizes
 * the block. The multi-state table is an ObservableCollection of State rows stored in the grid's
 * DataContext, which the count combo, file import/export and GetMultiStates all read or rewrite.
 */
using DraveZa_Library;
using VelvaVio.ViewModel;
using VelvaVio.ViewModel.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Media;
using Microsoft.Win32;
using LinqExtensions;
using VelvaVio.View.DesignerCanvas;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for MultiTagPage.xaml
    /// </summary>
    public partial class MultiTagPage : Window
    {
        #region Members
        private int _previousNumberofStates;
        /// <summary>
        /// Block whose tags this dialog edits, despite the name: the first constructor stores the
        /// source block here and the second stores Tags.TagBlock. Its Parent must be the
        /// DesignerCanvas, and it is the owner value recorded against every address in the shared
        /// Modbus maps.
        /// </summary>
        private readonly DesignerItem _sinkBlockToTag;
        /// <summary>
        /// Parent canvas of the tagged block; its canVMod supplies the Modbus list used for address
        /// lookup and the connector search.
        /// </summary>
        private readonly DesignerCanvas.DesignerCanvas _designerCanvas;
        /// <summary>
        /// Copied onto every tag's blockInput when changes are saved.
        /// </summary>
        private readonly bool _isBlockInput;
        /// <summary>
        /// When true, saving copies ValueType onto the block's valType; both constructors set it to
        /// false.
        /// </summary>
        private readonly bool _isNewConnection;
        /// <summary>
        /// Block at the far end of a connection that starts at the tagged block, found only by the
        /// second constructor; when it is a "Block", saving renames each tag after one of its
        /// inputs.
        /// </summary>
        private readonly DesignerItem _target;
        /// <summary>
        /// Address text shown when the dialog opened; it is put back into the address box whenever
        /// a save is rejected.
        /// </summary>
        private readonly string _startAddress;
        /// <summary>
        /// The states-count combo lists 0 through this value inclusive, so its selected index
        /// always equals the number of states.
        /// </summary>
        private readonly int _maxNumberOfStates = 500;

        /// <summary>
        /// One row of the multi-state grid. Number becomes the dictionary key in GetMultiStates,
        /// Data is the value matched and Text is the label shown; Data and Text stay editable in
        /// the grid, Number does not.
        /// </summary>
        private class State
        {
            public int Number { get; }
            public string Data { get; set; }
            public string Text { get; set; }

            public State(int number, string data, string text)
            {
                Number = number;
                Data = data;
                Text = text;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The tag group being edited, keyed by input item ID. The first constructor builds it and
        /// hands it to the source block; the second receives it.
        /// </summary>
        public MultiTag Tags { get; private set; }
        public MultiTag PageTags { get; private set; }
        public string ValueType { get; private set; }
        /// <summary>
        /// Translation modes for MapVirtualKey; only MAPVK_VK_TO_VSC, virtual key to scan code, is
        /// used by GetCharFromKey.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x00,
            MAPVK_VSC_TO_VK = 0x01,
            MAPVK_VK_TO_CHAR = 0x02,
            MAPVK_VSC_TO_VK_EX = 0x03,
        }
         #endregion

         #region[Functions]

        /// <summary>
        /// Win32 call that turns a virtual key, its scan code and a 256-byte keyboard state into
        /// the characters the active layout produces, written into the buffer; the return value is
        /// the character count, 0 for none and negative for a dead key.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ToUnicode(
            uint wVirtKey, 
            uint wScanCode, 
            byte[] lpKeyState, 
            [Out, MarshalAs(UnmanagedType.LPWStr, SizeConst = 64)]
            StringBuilder pwszBuff, 
            int cchBuff, 
            uint wFlags);

        /// <summary>
        /// Win32 call that fills a 256-byte array with the current up/down and toggle state of
        /// every virtual key, so ToUnicode can apply Shift or Caps Lock.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        /// <summary>
        /// Win32 call that converts a key code according to the given MapType.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        #endregion
        /// <summary>
        /// Connectors of the tagged block, refilled by GetConnectors in each constructor. The
        /// second constructor searches their connections for _target, and saving sets the
        /// arrowheads of all their connections from the access choice.
        /// </summary>
        private readonly List<DesignerCanvas.Connector> _connectors = new List<DesignerCanvas.Connector>();

        /// <summary>
        /// Builds a new tag group for a fresh connection from sourceblock to sinkblock. All setup,
        /// InitializeComponent included, happens inside the check that sinkblock is a "Block".
        /// inout is the input or output that started the connection, and its first letter and type
        /// settings decide which inputs get tagged and how.
        /// </summary>
        public MultiTagPage(DesignerItem sourceblock, BlockItem inout, DesignerItem sinkblock, bool blockInput, Connection newConn, out List<Connection> moreConns)
        {
            // An out parameter must be assigned on every path, so the list is created first; it
            // then receives one extra Connection for each input that gets tagged.
            moreConns = new List<Connection>();
            _isBlockInput = blockInput;
            Tags = new MultiTag();
            if (sinkblock.itemType == "Block")
            {
                // Indexes into the sink block's Inputs chosen for tagging; the loop below makes
                // one tag per entry, and the first entry also carries the group size.
                List<int> inputNumbers = new List<int>();
                BlockVM vm = (BlockVM)sinkblock.Content;
                // For function 42, an input is taken when its display name has at most 3
                // characters and starts with the same letter as inout, "X" or "Y". For example, an
                // inout beginning with "Y" selects every short input beginning with "Y" and none
                // beginning with "X".
                if (vm.FunctionNum == 42)//Compare block can be changed to compare registers or to compare coils
                {
                    for (int i = 0; i < vm.Inputs.Count; i++)
                    {
                        if (vm.Inputs[i].DisplayName.Length <= 3)//"XnnX-" are the minimum # of characters in the display name of either a coil or register input to compare
                        {
                            if ((inout.DisplayName.Substring(0,1) == "X" && vm.Inputs[i].DisplayName.Substring(0,1) == "X"))//if this is a coil "X" compare add it in
                            {
                                inputNumbers.Add(i);
                            }
                            if ((inout.DisplayName.Substring(0,1) == "Y" && vm.Inputs[i].DisplayName.Substring(0,1) == "Y"))//if this is a register "Y" compare add it in
                            {
                                inputNumbers.Add(i);
                            }
                        }
                    }
                }
                // For function 41, inputs starting with "Y" are taken when their name has at most
                // 5 characters, and inputs starting with "T" when it has at most 11, each only if
                // inout starts with the same letter. Any other function number leaves the list
                // empty.
                if (vm.FunctionNum == 41)//Constant unit can be changed to constant registers, coils, or timers
                {
                    for (int i = 0; i < vm.Inputs.Count; i++)
                    {
                        if (vm.Inputs[i].DisplayName.Length <= 5 && inout.DisplayName.Substring(0,1) == "Y" && vm.Inputs[i].DisplayName.Substring(0,1) == "Y") { inputNumbers.Add(i); }//"YnnnY" is the minimum displayname for a "Register" constant
                        if (vm.Inputs[i].DisplayName.Length <= 11 && inout.DisplayName.Substring(0,1) == "T" && vm.Inputs[i].DisplayName.Substring(0,1) == "T") { inputNumbers.Add(i); }//"TnnnnXnnnnT" is the minimum displayname for a timer input
                    }
                }
                // The tags belong to the source block, not the sink whose inputs were scanned; the
                // canvas comes from that block's Parent.
                _sinkBlockToTag = sourceblock;
                Tags.TagBlock = _sinkBlockToTag;
                _designerCanvas = _sinkBlockToTag.Parent as DesignerCanvas.DesignerCanvas;
                foreach (int inputnum in inputNumbers)
                {
                    Tag t = new Tag(vm.Inputs[inputnum], _designerCanvas.canVMod.pcc4NMtoUse);
                    // Only the tag for the first selected input records how many inputs the group
                    // covers; for three selected inputs that tag gets Extent 3 and the others keep
                    // theirs.
                    if (inputNumbers[0] == inputnum) { t.Extent = inputNumbers.Count; }
                    // The name joins block number, block display name and input short name. A
                    // block 7 shown as "Cmp (A/B)" with input "X1" loses "(", ")" and "/" to give
                    // "Cmp AB", so the tag becomes "B7_Cmp AB_X1".
                    string tagname = GetTagName((uint)vm.blockNumber, vm.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), vm.Inputs[inputnum].shortName);
                    t.DisplayName = tagname;
                    // Each new tag starts at whatever register the shared Modbus list reports as
                    // next available, in Manual address mode.
                    t.sourceAddress = _designerCanvas.canVMod.MDBUSLINK.findnextavailableRegister().ToString();//next available register;
                    t.addressMode = "Manual";//change to Manual, address type 
                    t.internalType = vm.Inputs[inputnum].InternalType;
                    if (sourceblock.itemType == "Block" || sinkblock.itemType == "Block")
                    {
                        // The type, decimal point, default type and read/write scaling factors
                        // come from inout, overriding the input's own internal type set just
                        // above.
                        t.internalType = inout.InternalType;
                        t.internalDecPt = inout.InternalDecPt;
                        t.defaultTagDecPt = inout.DefaultTagDecPt;
                        t.defaultTagType = inout.DefaultTagType;
                        t.tagReadDivisor = inout.TagReadDivisor;
                        t.tagWriteMultiplier = inout.TagWriteMultiplier;
                    }

                    // Turns the default type string into the data-type and sign combo indexes the
                    // form shows later. "BIT" and "Bit" leave both indexes as they were, and an
                    // unknown string does the same.
                    switch (t.defaultTagType)
                    {
                        case "UINT16":
                            t.valTypeIndex = (int)TagValType.short_signed;
                            t.signIndex = (int)TagSignType.unsigned;
                            break;
                        case "SINT16":
                            t.valTypeIndex = (int)TagValType.short_signed;
                            t.signIndex = (int)TagSignType.signed;
                            break;
                        case "SINT32":
                            t.valTypeIndex = (int)TagValType.Long_integer;
                            t.signIndex = (int)TagSignType.signed;
                            break;
                        case "FLOAT":
                            t.valTypeIndex = (int)TagValType.Float;
                            t.signIndex = (int)TagSignType.unsigned;//required by change but not used because float is always signed
                            break;
                        case "BIT":
                        case "Bit":
                            break;
                    }

                    // Tags are keyed by the input's item ID; Dictionary.Add throws if two selected
                    // inputs share an ID.
                    if (t != null) { Tags.ItemToTagList.Add((int)vm.Inputs[inputnum].itemID, t); }
                    vm.Inputs[inputnum].IsTagged = 1;//mark this block's input as already tagged, for further tagging decision making
                    // Each tagged input gets its own copy of the new connection, with the same
                    // source and sink connectors and InputBi pointing at that input. The copy is
                    // returned to the caller through moreConns and also recorded as a dependent of
                    // the original connection.
                    var newConn2 = new Connection(newConn.connVMod.SourceCt, newConn.connVMod.SinkCt, true);
                    newConn2.connVMod.InputBi = vm.Inputs[inputnum];
                    moreConns.Add(newConn2);//from the new connection, copy the rest of the connections and add to connection list
                    newConn.connVMod.dependentConns.Add(newConn2);
                }


                // The form shows the first tag in dictionary order. First throws
                // InvalidOperationException when no input was selected above.
                Tag tag1 = Tags.ItemToTagList.Values.First();//defaults to the top row tag

                // The dialog is owned by the application's start window so it opens centered over
                // it.
                Owner = (Window)App.Instance.StartWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;

                InitializeComponent();
                // Window-level key handling: Escape closes without saving and Ctrl+Enter saves.
                PreviewKeyDown += dgrid_KeyDown;
                // The tag name box has two filters: typed text must pass IsTextAllowed, and key
                // presses are checked by their translated character.
                txtTagName.PreviewTextInput += Addr_PreviewTextInput;
                txtTagName.PreviewKeyDown += Text1_PreviewKeyDown;
                txtTagName.Focus();
                //add event handler
                cbxFormatType.SelectionChanged += cbxFormatType_SelectionChanged;

                // Items 0..500 make the selected index equal to the state count. Setting it to 0
                // here, before the count handler is attached, adds or removes no rows.
                cbxStatesCount.ItemsSource = Enumerable.Range(0, _maxNumberOfStates + 1);
                cbxStatesCount.SelectedIndex = 0;
                _sinkBlockToTag.valType = tag1.valueType;
                _connectors = new List<DesignerCanvas.Connector>();
                // Collects the tagged block's connectors into _connectors.
                _designerCanvas.GetConnectors(_sinkBlockToTag, _connectors);

                txtTagName.Text = Tags.Name;
                // In this constructor only the exact value "register" gets the numeric layout;
                // every other value type is treated as a discrete.
                if (tag1.valueType == "register")
                {
                    //change some properties of the widgets
                    gbxScaling.Visibility = Visibility.Visible;
                    gbxNumericFormatting.Visibility = Visibility.Visible;
                    gbxMultiState.Visibility = Visibility.Hidden;
                    gbxDiscreteFormating.Visibility = Visibility.Hidden;
                    gbxSignType.Visibility = Visibility.Visible;//For registers allows selection
                    cbxFormatType.IsEnabled = true;//for normal registers, enable to change to multi state
                    cbxFormatType.SelectedIndex = 0;

                    cbxDataType.IsEnabled = true;//for normal registers, enable to change to 32 bit register
                    cbxDataType.SelectedIndex = 0;

                    cbxSignType.IsEnabled = true;//for normal registers, enable to change to unsigned
                    cbxSignType.SelectedIndex = 0;

                    cbxScaleType.IsEnabled = true;

                    // The scale combo is set only when every tag shares the same scaling; mixed or
                    // unknown scaling leaves the combo at its default.
                    if (Tags.ItemToTagList.Values.All(tag => tag.scaling == "Do Not Scale"))
                    {
                        cbxScaleType.SelectedIndex = 0;
                    }
                    else if (Tags.ItemToTagList.Values.All(tag => tag.scaling == "Scale to Integer"))
                    {
                        cbxScaleType.SelectedIndex = 1;
                    }
                    else if (Tags.ItemToTagList.Values.All(tag => tag.scaling == "Scale to Floating Point"))
                    {
                        cbxScaleType.SelectedIndex = 2;
                    }

                    // Access choices are added in code, so index 0 is "Read Only" and index 1 is
                    // "Read and Write"; any access value other than "Read and Write" selects index
                    // 0.
                    cbxAccess.Items.Add("Read Only"); //this should not be changed when this page is called for multiple pages, or through a connection
                    cbxAccess.Items.Add("Read and Write");
                    if (Equals(tag1.access, "Read and Write"))
                    {
                        cbxAccess.SelectedIndex = 1;

                    }
                    else
                    {
                        cbxAccess.SelectedIndex = 0;
                    }

                    //set the properties's values
                    if (tag1.thingsToInherit != null)
                    {
                        // A key in thingsToInherit marks a field whose value comes from elsewhere.
                        // The box then shows "Copied From : " plus the source and is disabled, and
                        // saving leaves that field of the tag untouched.
                        if (tag1.thingsToInherit.ContainsKey("dataFrom"))
                        {
                            txtDataFrom.Text = "Copied From : " + tag1.thingsToInherit["dataFrom"];
                            txtDataFrom.IsEnabled = false;
                        }
                        else
                        {
                            txtDataFrom.Text = tag1.dataFrom;
                        }

                        if (tag1.thingsToInherit.ContainsKey("dataTo"))
                        {
                            txtDataTo.Text = "Copied From : " + tag1.thingsToInherit["dataTo"];
                            txtDataTo.IsEnabled = false;
                        }
                        else
                        {
                            txtDataTo.Text = tag1.dataTo;
                        }
                        if (tag1.thingsToInherit.ContainsKey("displayFrom"))
                        {
                            txtDisplayFrom.Text = "Copied From : " + tag1.thingsToInherit["displayFrom"];
                            txtDisplayFrom.IsEnabled = false;
                        }
                        else
                        {
                            txtDisplayFrom.Text = tag1.displayFrom;
                        }
                        if (tag1.thingsToInherit.ContainsKey("displayTo"))
                        {
                            txtDisplayTo.Text = "Copied From : " + tag1.thingsToInherit["displayTo"];
                            txtDisplayTo.IsEnabled = false;
                        }
                        else
                        {
                            txtDisplayTo.Text = tag1.displayTo;
                        }
                    }
                    else
                    {
                        txtDataFrom.Text = tag1.dataFrom;

                        txtDataTo.Text = tag1.dataTo;

                        txtDisplayFrom.Text = tag1.displayFrom;

                        txtDisplayTo.Text = tag1.displayTo;
                    }
                    
                    txtMinimumValue.Text = tag1.minValue;

                    txtMaximumValue.Text = tag1.maxValue;

                    txtDigitsBeforeDecimal.Text = tag1.digitsbeforeDP;

                    txtDigitsAfterDecimal.Text = tag1.digitsafterDP;

                    txtUnits.Text = tag1.Units;
                    txtLabel.Text = tag1.dataLabel;
                    txtDescription.Text = tag1.dataDescription;
                    // These stored indexes replace the zeros set above. Changing the format index
                    // raises cbxFormatType_SelectionChanged, which switches between the numeric
                    // and multi-state panels.
                    cbxFormatType.SelectedIndex = tag1.FormatType;
                    cbxDataType.SelectedIndex = tag1.valTypeIndex;
                    cbxSignType.SelectedIndex = tag1.signIndex;
                    txtLimit.Text = tag1.Limit;

                    txtDefault.Text = tag1.Multi_State_Default;
                    cbxMatchType.SelectedIndex = tag1.MatchType;
                    // Each stored state maps its key to Number, value[0] to Data and value[1] to
                    // Text. The count combo is set to match before its handler is attached, so no
                    // rows are added or removed.
                    if (tag1.multiStates != null)
                    {
                        cbxStatesCount.SelectedIndex = tag1.multiStates.Count;
                        ObservableCollection<State> states = new ObservableCollection<State>();
                        foreach (State st in tag1.multiStates.Select(kv => new State(kv.Key, kv.Value[0], kv.Value[1])))
                        {
                            states.Add(st);
                        }
                        dgrStates.DataContext = states;
                        dgrStates.ItemsSource = states;
                    }
                    //add event handler when everything is loaded
                    cbxStatesCount.SelectionChanged += cbxStatesCount_SelectionChanged;
                    // An address longer than four characters keeps only its last four digits:
                    // "40012" becomes "0012", which parses as 12 and is stored back on the tag as
                    // "12". Convert.ToInt16 throws on text that is not a number.
                    if (tag1.sourceAddress.Length > 4) { tag1.sourceAddress = Convert.ToInt16(tag1.sourceAddress.Remove(0, tag1.sourceAddress.Length - 4)).ToString(); }
                    txtManualModbusAddress.Text = tag1.sourceAddress;
                    // Remembered so a rejected save can restore this text.
                    _startAddress = txtManualModbusAddress.Text;
                }
                else
                {//its a discrete
                    gbxScaling.Visibility = Visibility.Hidden;
                    gbxNumericFormatting.Visibility = Visibility.Hidden;
                    gbxMultiState.Visibility = Visibility.Hidden;
                    gbxDiscreteFormating.Visibility = Visibility.Visible;
                    gbxSignType.Visibility = Visibility.Hidden;//For discretes always unsigned
                    cbxFormatType.IsEnabled = false;
                    cbxDataType.IsEnabled = false;
                    cbxSignType.IsEnabled = false;

                    // For discretes the name box shows the tag's own display name, replacing the
                    // group name set above.
                    txtTagName.Text = tag1.DisplayName;
                    cbxAccess.Items.Add("Read Only"); //this should not be changed when this page is called for multiple pages, or through a connection
                    cbxAccess.Items.Add("Read and Write");

                    if (Equals(tag1.access, "Read and Write"))
                    {
                        cbxAccess.SelectedIndex = 1;

                    }
                    else
                    {
                        cbxAccess.SelectedIndex = 0;
                    }

                    txtLabel.Text = tag1.dataLabel;
                    txtDescription.Text = tag1.dataDescription;

                    txtOnState.Text = tag1.OnState;
                    txtOffState.Text = tag1.OffState;

                    // Same four-digit trim as the register branch: "10005" becomes 5.
                    if (tag1.sourceAddress.Length > 4) { tag1.sourceAddress = Convert.ToInt16(tag1.sourceAddress.Remove(0, tag1.sourceAddress.Length - 4)).ToString(); }
                    txtManualModbusAddress.Text = tag1.sourceAddress;
                    _startAddress = txtManualModbusAddress.Text;
                }
                _isNewConnection = false;

                txtComments.Text = Tags.TagBlock.Comments;
                // The new group is attached to the source block right away, before the user
                // confirms or cancels the dialog.
                sourceblock.MultiTag = Tags;
            }
        }

        /// <summary>
        /// Opens an existing tag group for editing. It needs at least one tag, because the form is
        /// filled from the first one, and its TagBlock must sit on a DesignerCanvas. Unlike the
        /// first constructor it also reacts to data-type changes and offers both address modes.
        /// </summary>
        public MultiTagPage(MultiTag tags)
        {
            Tags = tags;
            Tag baseTag = Tags.ItemToTagList.Values.First();
            _isBlockInput = baseTag.blockInput;
            App app = App.Instance;
            Owner = (Window)app.StartWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            PreviewKeyDown += dgrid_KeyDown;
            txtTagName.PreviewTextInput += Addr_PreviewTextInput;
            txtTagName.PreviewKeyDown += Text1_PreviewKeyDown;
            txtTagName.Focus();

            //add event handler
            cbxFormatType.SelectionChanged += cbxFormatType_SelectionChanged;
            // Only this constructor hides the sign group when the data type changes to floating
            // point.
            cbxDataType.SelectionChanged += valueTypeCB_SelectionChanged;

            cbxStatesCount.ItemsSource = Enumerable.Range(0, _maxNumberOfStates + 1);
            cbxStatesCount.SelectedIndex = 0;
            // The block being edited comes from the group itself, and the canvas from that block's
            // Parent.
            _sinkBlockToTag = Tags.TagBlock;
            _designerCanvas = _sinkBlockToTag.Parent as DesignerCanvas.DesignerCanvas;
            _sinkBlockToTag.valType = baseTag.valueType;
            _connectors = new List<DesignerCanvas.Connector>();
            _designerCanvas.GetConnectors(Tags.TagBlock, _connectors);

            //find the target block associated with this tag
            foreach (DesignerCanvas.Connector con in _connectors)
            {
                // A connection counts when its source connector belongs to the tagged block; its
                // sink block becomes _target, and if several connections match, the last one found
                // wins.
                foreach(Connection con2 in con.conVMod.ConnectionsLt)
                {
                    if (Equals(con2.connVMod.SourceCt.conVMod.ParentDesignerItemDI, _sinkBlockToTag))
                    {
                        _target = con2.connVMod.SinkCt.conVMod.ParentDesignerItemDI;
                    }
                }
            }

            txtTagName.Text = Tags.Name;
            // "F(x)" selects index 0 and "Manual" index 1; any other mode, including null, also
            // shows Manual.
            switch (baseTag.addressMode)
            {
                case "F(x)":
                    cbxModbusAddressType.SelectedIndex = 0;
                    break;
                case "Manual":
                    cbxModbusAddressType.SelectedIndex = 1;
                    break;

                default:
                    cbxModbusAddressType.SelectedIndex = 1;//default to manual
                    break;
            }


            // Five value type names count as a register here, the same set saving uses; anything
            // else gets the discrete layout.
            if (baseTag.valueType == "register" || baseTag.valueType == "SINT16" || baseTag.valueType == "SINT32" || baseTag.valueType == "UINT16" || baseTag.valueType == "UINT32")
            {
                //change some properties of the widgets
                gbxScaling.Visibility = Visibility.Visible;
                gbxNumericFormatting.Visibility = Visibility.Visible;
                gbxMultiState.Visibility = Visibility.Hidden;
                gbxDiscreteFormating.Visibility = Visibility.Hidden;
                gbxSignType.Visibility = Visibility.Visible;//For registers allows selection
                cbxFormatType.IsEnabled = true;//for normal registers, enable to change to multi state
                cbxFormatType.SelectedIndex = 0;

                cbxDataType.IsEnabled = true;//for normal registers, enable to change to 32 bit register
                cbxDataType.SelectedIndex = 0;

                cbxSignType.IsEnabled = true;//for normal registers, enable to change to unsigned
                cbxSignType.SelectedIndex = 0;

                // As in the first constructor, the scale combo is set only when all tags agree.
                if (Tags.ItemToTagList.Values.All(tag => tag.scaling == "Do Not Scale"))
                {
                    cbxScaleType.SelectedIndex = 0;
                }
                else if (Tags.ItemToTagList.Values.All(tag => tag.scaling == "Scale to Integer"))
                {
                    cbxScaleType.SelectedIndex = 1;
                }
                else if (Tags.ItemToTagList.Values.All(tag => tag.scaling == "Scale to Floating Point"))
                {
                    cbxScaleType.SelectedIndex = 2;
                }

                cbxAccess.Items.Add("Read Only"); //this should not be changed when this page is called for multiple pages, or through a connection
                cbxAccess.Items.Add("Read and Write");
                if (Equals(baseTag.access, "Read and Write"))
                {
                    cbxAccess.SelectedIndex = 1;

                }
                else
                {
                    cbxAccess.SelectedIndex = 0;
                }

                //set the properties's values
                if (baseTag.thingsToInherit != null)
                {
                    if (baseTag.thingsToInherit.ContainsKey("dataFrom"))
                    {
                        txtDataFrom.Text = "Copied From : " + baseTag.thingsToInherit["dataFrom"];
                        txtDataFrom.IsEnabled = false;
                    }
                    else
                    {
                        txtDataFrom.Text = baseTag.dataFrom;
                    }

                    if (baseTag.thingsToInherit.ContainsKey("dataTo"))
                    {
                        txtDataTo.Text = "Copied From : " + baseTag.thingsToInherit["dataTo"];
                        txtDataTo.IsEnabled = false;
                    }
                    else
                    {
                        txtDataTo.Text = baseTag.dataTo;
                    }
                    if (baseTag.thingsToInherit.ContainsKey("displayFrom"))
                    {
                        txtDisplayFrom.Text = "Copied From : " + baseTag.thingsToInherit["displayFrom"];
                        txtDisplayFrom.IsEnabled = false;
                    }
                    else
                    {
                        txtDisplayFrom.Text = baseTag.displayFrom;
                    }
                    if (baseTag.thingsToInherit.ContainsKey("displayTo"))
                    {
                        txtDisplayTo.Text = "Copied From : " + baseTag.thingsToInherit["displayTo"];
                        txtDisplayTo.IsEnabled = false;
                    }
                    else
                    {
                        txtDisplayTo.Text = baseTag.displayTo;
                    }
                }
                else
                {
                    txtDataFrom.Text = baseTag.dataFrom;

                    txtDataTo.Text = baseTag.dataTo;

                    txtDisplayFrom.Text = baseTag.displayFrom;

                    txtDisplayTo.Text = baseTag.displayTo;
                }

                txtMinimumValue.Text = baseTag.minValue;

                txtMaximumValue.Text = baseTag.maxValue;

                txtDigitsBeforeDecimal.Text = baseTag.digitsbeforeDP;

                txtDigitsAfterDecimal.Text = baseTag.digitsafterDP;

                txtUnits.Text = baseTag.Units;
                txtLabel.Text = baseTag.dataLabel;
                txtDescription.Text = baseTag.dataDescription;
                // Setting these indexes raises the format and data-type handlers, so the
                // multi-state panel and the sign group end up matching the stored tag.
                cbxFormatType.SelectedIndex = baseTag.FormatType;
                cbxDataType.SelectedIndex = baseTag.valTypeIndex;
                cbxSignType.SelectedIndex = baseTag.signIndex;
                txtLimit.Text = baseTag.Limit;

                txtDefault.Text = baseTag.Multi_State_Default;
                cbxMatchType.SelectedIndex = baseTag.MatchType;
                // Loads the stored states as grid rows before the count handler is attached, so
                // setting the count adds or removes nothing.
                if (baseTag.multiStates != null)
                {
                    cbxStatesCount.SelectedIndex = baseTag.multiStates.Count;
                    ObservableCollection<State> states = new ObservableCollection<State>();
                    foreach (State st in baseTag.multiStates.Select(kv => new State(kv.Key, kv.Value[0], kv.Value[1])))
                    {
                        states.Add(st);
                    }
                    dgrStates.DataContext = states;
                    dgrStates.ItemsSource = states;
                }
                //add event handler when everything is loaded
                cbxStatesCount.SelectionChanged += cbxStatesCount_SelectionChanged;
                // Keeps the last four digits of a long address, as in the first constructor:
                // "40100" becomes 100.
                if (baseTag.sourceAddress.Length > 4) { baseTag.sourceAddress = Convert.ToInt16(baseTag.sourceAddress.Remove(0, baseTag.sourceAddress.Length - 4)).ToString(); }
                txtManualModbusAddress.Text = baseTag.sourceAddress;
                _startAddress = txtManualModbusAddress.Text;
            }
            else
            {//its a discrete
                gbxScaling.Visibility = Visibility.Hidden;
                gbxNumericFormatting.Visibility = Visibility.Hidden;
                gbxMultiState.Visibility = Visibility.Hidden;
                gbxDiscreteFormating.Visibility = Visibility.Visible;
                gbxSignType.Visibility = Visibility.Hidden;//For discretes always unsigned
                cbxFormatType.IsEnabled = false;
                cbxDataType.IsEnabled = false;
                cbxSignType.IsEnabled = false;

                // Discretes show the tag's display name in the name box, replacing the group name
                // set above.
                txtTagName.Text = baseTag.DisplayName;
                cbxAccess.Items.Add("Read Only"); //this should not be changed when this page is called for multiple pages, or through a connection
                cbxAccess.Items.Add("Read and Write");

                if (Equals(baseTag.access, "Read and Write"))
                {
                    cbxAccess.SelectedIndex = 1;

                }
                else
                {
                    cbxAccess.SelectedIndex = 0;
                }

                txtLabel.Text = baseTag.dataLabel;
                txtDescription.Text = baseTag.dataDescription;
                txtOnState.Text = baseTag.OnState;
                txtOffState.Text = baseTag.OffState;

                // Same four-digit trim for coil addresses.
                if (baseTag.sourceAddress.Length > 4) { baseTag.sourceAddress = Convert.ToInt16(baseTag.sourceAddress.Remove(0, baseTag.sourceAddress.Length - 4)).ToString(); }
                txtManualModbusAddress.Text = baseTag.sourceAddress;
                _startAddress = txtManualModbusAddress.Text;
            }
            _isNewConnection = false;

            txtComments.Text = Tags.TagBlock.Comments;
        }

        /// <summary>
        /// Second filter on the tag name box, applied to key presses before any text is produced.
        /// </summary>
        private void Text1_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                // Return, editing, navigation and arrow keys, and any key pressed with Ctrl held,
                // pass unchecked. Every other key is turned into the character the current
                // keyboard layout gives it.
                if (e.Key != Key.Back && e.Key != Key.Left && e.Key != Key.Down && e.Key != Key.Right && e.Key != Key.Up && e.Key != Key.Delete && e.Key != Key.LeftCtrl &&
                    e.Key != Key.Tab && e.Key != Key.Home && e.Key != Key.End && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
                {
                    // GetCharFromKey also returns a space when the key produces no character, so
                    // keys such as F5 or Shift alone are swallowed here as well as the space bar.
                    if (GetCharFromKey(e.Key) == ' ')//no spaces allowed
                    {
                        e.Handled = true;
                        return;
                    }
                    // Any other character passes only if IsTextAllowed accepts it, for example
                    // "a", "7", "_" or ".".
                    e.Handled = !IsTextAllowed(GetCharFromKey(e.Key).ToString());
                }
            }
        }

        /// <summary>
        /// Resizes the multi-state rows to the chosen count. Going from 2 rows to 5 adds rows
        /// numbered 3, 4 and 5 with empty Data and Text, and going from 5 rows to 1 removes rows
        /// from the end back to index 1. New numbers come from the row count, whatever numbers the
        /// existing rows have.
        /// </summary>
        private void cbxStatesCount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                int statecount;
                // The grid may have no collection yet, when the tag had no stored states and
                // multi-state was never selected, so one is created before resizing.
                if (dgrStates.DataContext == null || dgrStates.ItemsSource == null)
                {
                    ObservableCollection<State> states = new ObservableCollection<State>();
                    dgrStates.DataContext = states;
                    dgrStates.ItemsSource = states;
                }
                if (Int32.TryParse(cbxStatesCount.SelectedValue.ToString(), out statecount))
                {
                    ObservableCollection<State> states = dgrStates.DataContext as ObservableCollection<State>;
                    if (states != null)
                    {
                        if (statecount > states.Count)
                        {
                            for (int i = states.Count + 1; i <= statecount; i++)
                            {
                                states.Add(new State(i, string.Empty, string.Empty));
                            }
                        }

                        if (statecount < states.Count)
                        {
                            for (int i = states.Count - 1; i >= statecount; i--)
                            {
                                states.RemoveAt(i);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An error occurred manipulating the tags states", "Multi-State Error");
            }

        }


        /// <summary>
        /// Index 0 shows numeric formatting and index 1 shows the multi-state table; state import
        /// and export are enabled only for multi-state. Other indexes change nothing.
        /// </summary>
        private void cbxFormatType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (cbxFormatType.SelectedIndex)
            {
                case 0://numeric
                    muiImportStates.IsEnabled = false;
                    muiExportStates.IsEnabled = false;
                    gbxMultiState.Visibility = Visibility.Hidden;
                    gbxNumericFormatting.Visibility = Visibility.Visible;
                    break;
                case 1://MultiState
                    {
                        // Makes sure the grid has a collection so the count combo, import and
                        // GetMultiStates all have rows to work on.
                        if (dgrStates.DataContext == null)
                        {
                            ObservableCollection<State> states = new ObservableCollection<State>();
                            dgrStates.DataContext = states;
                            dgrStates.ItemsSource = states;
                        }
                        muiImportStates.IsEnabled = true;
                        muiExportStates.IsEnabled = true;
                        gbxNumericFormatting.Visibility = Visibility.Hidden;
                        gbxMultiState.Visibility = Visibility.Visible;
                        break;
                    }//default gets ignored
            }
        }

        /// <summary>
        /// Data-type index 2 is floating point, which has no sign choice, so the sign group is
        /// hidden; indexes 0 and 1 show it again.
        /// </summary>
        private void valueTypeCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (cbxDataType.SelectedIndex)
            {
                case 0:
                    gbxSignType.Visibility = Visibility.Visible;
                    break;
                case 1:
                    gbxSignType.Visibility = Visibility.Visible;
                    break;
                case 2://float
                    gbxSignType.Visibility = Visibility.Hidden;//unless its a float
                    break;
            }
        }

        //generates a new tag name based off the selected item's block number/ display name and this input's shortname
        private string GetTagName(uint BlockNumber, string BlockDisplayName, string ShortName)
        {
            // Block 12 with display name " Pump " and short name "Y3" gives "B12_Pump_Y3", since
            // Trim removes only outer spaces.
            return "B" + BlockNumber + "_" + BlockDisplayName.Trim() + "_" + ShortName;
        }

        /// <summary>
        /// Paste filter: string data is accepted only when IsTextAllowed passes, and anything that
        /// is not a string is refused.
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

        private void Addr_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text containing any character outside letters, digits, "_" and ".".
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// True when the text has no character outside ASCII letters, digits, underscore and
        /// period, so "Tank_1.A" passes, "Tank-1" fails and an empty string passes.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex("[^a-zA-Z0-9_.]+");
            {
                return !regex.IsMatch(text);
            }
        }

        /// <summary>
        /// Translates a WPF key into the character the current keyboard layout and modifier state
        /// produce, using the live keyboard state so Shift and Caps Lock apply. A space is returned
        /// when the key produces nothing or is a dead key, so callers cannot tell that apart from
        /// the space bar.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            // A two-character buffer is enough for one character or one pair from ToUnicode; only
            // the first is returned.
            StringBuilder stringBuilder = new StringBuilder(2);

            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                // -1 marks a dead key and 0 means no character; both keep the default space.
                case -1:
                    break;
                case 0:
                    break;
                case 1:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
                // Results above 1 still return only the first character written.
                default:
                    {
                        ch = stringBuilder[0];
                        break;
                    }
            }
            return ch;
        }

        /// <summary>
        /// Escape closes without setting DialogResult; Ctrl+Enter saves only when Ctrl is the only
        /// modifier held.
        /// </summary>
        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) { Close(); }

            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
            {
                confChangesAndClose();
            }
        }

        //saves changes and closes but not only used by press apply button, can also be called in more specific conditions
        private void confChangesAndClose()
        {
            //reset the address to its valid form
            string lastAddress = _startAddress;

            //first trim the manual address
            int inputModbusAddress = 0;
            // Saving works in phases: the address text is trimmed and parsed, the whole run of
            // addresses is checked against copies of the used-address maps, then each tag's old
            // address is released from the shared maps, new consecutive addresses are assigned and
            // all form fields are written, and finally the block is resized. Nothing in the shared
            // maps changes unless the check phase passes.
            int lastAddressEdited = 0;

            bool apply = true;
            bool valAddress = true;//this variable is used to stop showing the "no change" pop up when rejecting a address.

            // Only the last four characters are kept and parsed as a 16-bit number, so "40012"
            // becomes 12 and leading zeros drop. Text that is not a number is left as it is and
            // reported below.
            short trimmedAddress;
            if (txtManualModbusAddress.Text.Length > 4 && Int16.TryParse(txtManualModbusAddress.Text.Remove(0, txtManualModbusAddress.Text.Length - 4), out trimmedAddress))
            { txtManualModbusAddress.Text = trimmedAddress.ToString(); }

            // Tag keys in ascending order fix the order in which addresses are checked and handed
            // out, so the same key always gets the same offset from the start address.
            List<int> inputNumbers = Tags.ItemToTagList.Keys.ToList();
            inputNumbers.Sort();

            //the following is done to handle the possibility that the tag being edited is at the target location of a connection with a unique address
            apply = true;
            valAddress = true;

            // The shared Modbus list maps each used register or coil number to the block that owns
            // it.
            DesignerCanvas.DesignerCanvas designerCanvas = (DesignerCanvas.DesignerCanvas)_sinkBlockToTag.Parent;
            ModbusList MDBUSLINK = designerCanvas.canVMod.MDBUSLINK;
            // These are copies of the used keys. Removing this group's current addresses from them
            // lets the check accept addresses the group already holds, without changing the shared
            // maps before the check passes.
            List<int> usedRegs = MDBUSLINK.usedRegs.Keys.ToList();
            List<int> usedCoils = MDBUSLINK.usedCoils.Keys.ToList();

            foreach (int inputNumber in inputNumbers)
            {
                Tag Tag = Tags.ItemToTagList[inputNumber];

                if (Tag.valueType == "register" || Tag.valueType == "SINT16" || Tag.valueType == "SINT32" || Tag.valueType == "UINT16" || Tag.valueType == "UINT32")
                {
                    //validate the address if its edited then remove the original usage tracker
                    if (usedRegs.Contains(Convert.ToInt16(Tag.sourceAddress))) { usedRegs.Remove(Convert.ToInt16(Tag.sourceAddress)); }
                }
                else//its a bit
                {
                    if (usedCoils.Contains(Convert.ToInt16(Tag.sourceAddress))) { usedCoils.Remove(Convert.ToInt16(Tag.sourceAddress)); }
                }

                // When the tagged block feeds a "Block", each tag is renamed after the target
                // input whose index equals the tag's key, using the same naming rule as
                // GetTagName.
                if (_target != null)
                {
                    //rename the tag after the target block's input
                    if (_target.itemType == "Block")
                    {
                        BlockVM vm = (BlockVM)_target.Content;

                        //generate a new multitag name here, based off the input#
                        string tagname = GetTagName((uint)vm.blockNumber, vm.DisplayName.Replace("(", "").Replace(")", "").Replace("/", ""), vm.Inputs[inputNumber].shortName);
                        Tag.DisplayName = tagname;
                    }
                }
            }

            {
                // A non-number in the address box stops the save before anything changes; the box
                // gets its opening text back and the dialog stays open.
                if (!Int32.TryParse(txtManualModbusAddress.Text, out inputModbusAddress))
                {
                    MessageBox.Show(this, "Modbus address must be a number", "Invalid Modbus address", MessageBoxButton.OK);
                    txtManualModbusAddress.Text = lastAddress;
                    return;
                }
                lastAddressEdited = inputModbusAddress;
                //validate the manual addresses of the whole sequence before any changes are made
                if (cbxModbusAddressType.SelectedIndex == 1)
                {
                    // Validation steps through the addresses in ascending key order as saving
                    // hands them out, so a start of 100 with three tags checks 100, 101 and 102,
                    // or 100, 102 and 104 for 32-bit or floating point. A taken address passes only
                    // when the shared map names this same block as its owner. A tag already at its
                    // proposed address is not checked.
                    foreach (int inputNumber in inputNumbers)
                    {
                        Tag Tag = Tags.ItemToTagList[inputNumber];

                        // A tag already sitting at its proposed address needs no check.
                        if (!Equals(Tag.sourceAddress, inputModbusAddress.ToString()))
                        {
                            if (Tag.valueType == "register" || Tag.valueType == "SINT16" || Tag.valueType == "SINT32" || Tag.valueType == "UINT16" || Tag.valueType == "UINT32")
                            {
                                //validate the address if its edited
                                if (usedRegs.Contains(inputModbusAddress))
                                {
                                    //accept the address if it belongs to the block being edited
                                    if (Tag.sourceAddress != null && !Equals(designerCanvas.canVMod.MDBUSLINK.usedRegs[inputModbusAddress], _sinkBlockToTag))
                                    {
                                        MessageBox.Show(this, "Modbus address already in use, choose another", "Repeat Modbus address", MessageBoxButton.OK);
                                        apply = false;
                                        valAddress = false;
                                    }
                                }
                            }
                            else//its a bit
                            {
                                if (usedCoils.Contains(inputModbusAddress))
                                {
                                    //accept the address if it belongs to the block being edited
                                    if (Tag.sourceAddress != null && !Equals(designerCanvas.canVMod.MDBUSLINK.usedCoils[inputModbusAddress], _sinkBlockToTag))
                                    {
                                        MessageBox.Show(this, "Modbus address already in use, choose another", "Repeat Modbus address", MessageBoxButton.OK);
                                        apply = false;
                                        valAddress = false;
                                    }
                                }
                            }
                        }
                        inputModbusAddress++;
                        if ((Tag.valueType == "register" || Tag.valueType == "SINT16" || Tag.valueType == "SINT32" || Tag.valueType == "UINT16" || Tag.valueType == "UINT32") &&
                            (cbxDataType.SelectedIndex == 1 || cbxDataType.SelectedIndex == 2))
                        {
                            inputModbusAddress++;
                        }
                    }
                }
            }

            // A failed check leaves the tags and maps as they were, restores the opening address
            // text and keeps the dialog open.
            if (!apply)
            {
                txtManualModbusAddress.Text = lastAddress;
            }
            else
            {
                // Every tag's current address is released from the shared maps before new ones are
                // assigned. In F(x) mode the loop below assigns no address, so the released
                // entries stay free.
                foreach (int inputNumber in inputNumbers)
                {
                    //get the tag
                    Tag Tag = Tags.ItemToTagList[inputNumber];

                    if (Tag.valueType == "register" || Tag.valueType == "SINT16" || Tag.valueType == "SINT32" || Tag.valueType == "UINT16" || Tag.valueType == "UINT32")
                    {
                        //validate the address if its edited
                        if (MDBUSLINK.usedRegs.ContainsKey(Convert.ToInt16(Tag.sourceAddress)))
                        {
                            MDBUSLINK.usedRegs.Remove(Convert.ToInt16(Tag.sourceAddress));
                        }
                    }
                    else//its a bit
                    {
                        if (MDBUSLINK.usedCoils.ContainsKey(Convert.ToInt16(Tag.sourceAddress)))
                        {
                            MDBUSLINK.usedCoils.Remove(Convert.ToInt16(Tag.sourceAddress));
                        }
                    }
                }

                // The group name also becomes the array name of the first tag in dictionary order.
                Tags.Name = txtTagName.Text;
                Tags.ItemToTagList.First().Value.ArrayName = Tags.Name;
                // This text already parsed as a number above, so the conversion succeeds.
                inputModbusAddress = Convert.ToInt32(txtManualModbusAddress.Text);//manual modbus address is validated here
                foreach (int inputNumber in inputNumbers)
                {
                    //get the tag
                    Tag Tag = Tags.ItemToTagList[inputNumber];

                    // The access text sets the source arrowhead on every connection of the block's
                    // connectors: an arrow for "Read and Write" and none otherwise. Every tag
                    // writes the same value, so the result is the same for all tags.
                    Tag.access = cbxAccess.Text;
                    if (Equals(Tag.access, "Read and Write"))
                    {
                        foreach (DesignerCanvas.Connector connector in _connectors)
                        {
                            foreach (Connection conn in connector.conVMod.ConnectionsLt)
                            {
                                conn.connVMod.SourceArrowSymbolAS = ArrowSymbol.Arrow;
                            }
                        }

                    }
                    else
                    {
                        foreach (DesignerCanvas.Connector connector in _connectors)
                        {
                            foreach (Connection conn in connector.conVMod.ConnectionsLt)
                            {
                                conn.connVMod.SourceArrowSymbolAS = ArrowSymbol.None;
                            }
                        }

                    }
                    Tag.blockInput = _isBlockInput;
                    Tag.OnState = txtOnState.Text;
                    Tag.OffState = txtOffState.Text;

                    switch (cbxModbusAddressType.SelectedIndex)
                    {
                        case 0:
                            Tag.addressMode = "F(x)";
                            break;
                        case 1:
                            Tag.addressMode = "Manual";
                            // In Manual mode the tag takes the running address before the map
                            // checks below.
                            Tag.sourceAddress = inputModbusAddress.ToString();

                            if (Tag.valueType == "register" || Tag.valueType == "SINT16" || Tag.valueType == "SINT32" || Tag.valueType == "UINT16" || Tag.valueType == "UINT32")
                            {
                                // An entry this block already owns is removed and re-added so the
                                // map ends with this block as owner of the address.
                                if (MDBUSLINK.usedRegs.ContainsKey(inputModbusAddress) && Tag.sourceAddress != null && Equals(MDBUSLINK.usedRegs[inputModbusAddress], _sinkBlockToTag))
                                {
                                    MDBUSLINK.usedRegs.Remove(inputModbusAddress);
                                }

                                if (!MDBUSLINK.usedRegs.ContainsKey(inputModbusAddress))
                                {
                                    MDBUSLINK.usedRegs.Add(inputModbusAddress, _sinkBlockToTag);
                                    Tag.sourceAddress = inputModbusAddress.ToString();
                                }
                                else if (!Equals(MDBUSLINK.usedRegs[inputModbusAddress], _sinkBlockToTag))//we want to look at tags only associated with this block, not a block stored in the dictionary, because there could be many blocks with the same tags in them...
                                {
                                    MessageBox.Show(this, "Modbus address already in use, choose another", "Repeat Modbus address", MessageBoxButton.OK);
                                    //suggest the next available address
                                    txtManualModbusAddress.Text = MDBUSLINK.findnextavailableRegister().ToString();
                                    apply = false;
                                }
                            }
                            else//its a bit
                            {
                                if (MDBUSLINK.usedCoils.ContainsKey(inputModbusAddress) && Tag.sourceAddress != null && Equals(MDBUSLINK.usedCoils[inputModbusAddress], _sinkBlockToTag))
                                {
                                    MDBUSLINK.usedCoils.Remove(inputModbusAddress);
                                }

                                if (!MDBUSLINK.usedCoils.ContainsKey(inputModbusAddress))
                                {
                                    MDBUSLINK.usedCoils.Add(inputModbusAddress, _sinkBlockToTag);
                                    Tag.sourceAddress = inputModbusAddress.ToString();
                                }
                                else if (!Equals(MDBUSLINK.usedCoils[inputModbusAddress], _sinkBlockToTag))//same as above
                                {
                                    MessageBox.Show(this, "Modbus address already in use, choose another", "Repeat Modbus address", MessageBoxButton.OK);
                                    //suggest the next available address
                                    txtManualModbusAddress.Text = MDBUSLINK.findnextavailableCoil().ToString();
                                    apply = false;
                                }
                            }
                            break;
                    }

                    // Inherited fields are skipped. For the others, any ASCII letter in the text
                    // marks the tag as referencing, so "250" is stored plainly while "TankMax" is
                    // stored and also sets referencing to true. The flag is never cleared here.
                    if (Tag.thingsToInherit != null)
                    {
                        if (!Tag.thingsToInherit.ContainsKey("dataFrom"))
                        {
                            if (Regex.Matches(txtDataFrom.Text, "[a-zA-Z]").Count <= 0)
                            {
                                Tag.dataFrom = txtDataFrom.Text;
                            }
                            else
                            {
                                Tag.referencing = true;
                                Tag.dataFrom = txtDataFrom.Text;
                            }
                        }

                        if (!Tag.thingsToInherit.ContainsKey("dataTo"))
                        {
                            if (Regex.Matches(txtDataTo.Text, "[a-zA-Z]").Count <= 0)
                            {
                                Tag.dataTo = txtDataTo.Text;
                            }
                            else
                            {
                                Tag.referencing = true;
                                Tag.dataTo = txtDataTo.Text;
                            }
                        }

                        if (!Tag.thingsToInherit.ContainsKey("displayFrom"))
                        {
                            if (Regex.Matches(txtDisplayFrom.Text, "[a-zA-Z]").Count <= 0)
                            {
                                Tag.displayFrom = txtDisplayFrom.Text;
                            }
                            else
                            {
                                Tag.referencing = true;
                                Tag.displayFrom = txtDisplayFrom.Text;
                            }
                        }

                        if (!Tag.thingsToInherit.ContainsKey("displayTo"))
                        {
                            if (Regex.Matches(txtDisplayTo.Text, "[a-zA-Z]").Count <= 0)
                            {
                                Tag.displayTo = txtDisplayTo.Text;
                            }
                            else
                            {
                                Tag.referencing = true;
                                Tag.displayTo = txtDisplayTo.Text;
                            }
                        }
                    }
                    else
                    {
                        if (Regex.Matches(txtDataFrom.Text, "[a-zA-Z]").Count <= 0)
                        {
                            Tag.dataFrom = txtDataFrom.Text;
                        }
                        else
                        {
                            Tag.referencing = true;
                            Tag.dataFrom = txtDataFrom.Text;
                        }

                        if (Regex.Matches(txtDataTo.Text, "[a-zA-Z]").Count <= 0)
                        {
                            Tag.dataTo = txtDataTo.Text;
                        }
                        else
                        {
                            Tag.referencing = true;
                            Tag.dataTo = txtDataTo.Text;
                        }

                        if (Regex.Matches(txtDisplayFrom.Text, "[a-zA-Z]").Count <= 0)
                        {
                            Tag.displayFrom = txtDisplayFrom.Text;
                        }
                        else
                        {
                            Tag.referencing = true;
                            Tag.displayFrom = txtDisplayFrom.Text;
                        }

                          if (Regex.Matches(txtDisplayTo.Text, "[a-zA-Z]").Count <= 0)
                        {
                            Tag.displayTo = txtDisplayTo.Text;
                        }
                        else
                        {
                            Tag.referencing = true;
                            Tag.displayTo = txtDisplayTo.Text;
                        }
                    }

                    // Format, data type and sign are written only for register types. For 32-bit
                    // or floating point, the next address is also reserved for this block and
                    // skipped. Three 32-bit tags from 100 take 100, 102 and 104, with 101, 103 and
                    // 105 reserved, which matches the check above.
                    if (Tag.valueType == "register" || Tag.valueType == "SINT16" || Tag.valueType == "SINT32" || Tag.valueType == "UINT16" || Tag.valueType == "UINT32")
                    {
                        Tag.FormatType = cbxFormatType.SelectedIndex;
                        Tag.valTypeIndex = cbxDataType.SelectedIndex;
                        Tag.signIndex = cbxSignType.SelectedIndex;

                        switch (cbxDataType.SelectedIndex)
                        {
                            case 1:
                                {
                                    MDBUSLINK.handle32bitRequest((inputModbusAddress + 1), _sinkBlockToTag);//sets the address availibility
                                    inputModbusAddress++;
                                    break;
                                }
                            case 2:
                                {
                                    MDBUSLINK.handle32bitRequest((inputModbusAddress + 1), _sinkBlockToTag);//sets the address availibility
                                    inputModbusAddress++;
                                    break;
                                }
                        }
                    }

                    Tag.Limit = txtLimit.Text;
                    Tag.Multi_State_Default = txtDefault.Text;
                    Tag.MatchType = cbxMatchType.SelectedIndex;
                    // Each tag gets its own dictionary built from the grid rows; see
                    // GetMultiStates.
                    Tag.multiStates = GetMultiStates();
                    Tag.minValue = txtMinimumValue.Text;
                    Tag.maxValue = txtMaximumValue.Text;
                    Tag.digitsbeforeDP = txtDigitsBeforeDecimal.Text;
                    Tag.digitsafterDP = txtDigitsAfterDecimal.Text;
                    Tag.Units = txtUnits.Text;
                    Tag.dataLabel = txtLabel.Text;
                    Tag.dataDescription = txtDescription.Text;
                    //Set the parents node to this one!
                    Tag.TagNode = designerCanvas.canVMod.Node;
                    Tag.CreateTag();
                    if (_isNewConnection)
                    {
                        _sinkBlockToTag.valType = ValueType;
                    }
                    // Steps to the next address for the next tag in key order.
                    inputModbusAddress++;//now is ready for next...
                }
                //Find the resizing bit at the end of all the tag edits
                Grid myContent = (Grid)_sinkBlockToTag.Content;
                UIElement firstChild = myContent.Children[0];
                if (firstChild.GetType() == typeof(Border))
                {
                    Border target = firstChild as Border;
                    if (target != null)
                    {
                        //sizing and formatting
                        int minWidth = 40;

                        TextBlock myBlock = (TextBlock)target.Child;
                        myBlock.VerticalAlignment = VerticalAlignment.Center;

                        // Measures the label text in its own font to find the width the block
                        // needs.
                        FormattedText formattedText = new FormattedText(myBlock.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(myBlock.FontFamily, myBlock.FontStyle, myBlock.FontWeight, myBlock.FontStretch), myBlock.FontSize, Brushes.Black);
                        Size newSize = new Size(formattedText.Width, formattedText.Height);

                        // Widths are at least 40, so even short text gets three grid units.
                        if (newSize.Width < minWidth)
                        {
                            newSize.Width = minWidth;
                        }

                        //and re-sizing the box().
                        int newNumBlocks = (Convert.ToInt32(newSize.Width) / 20) + 1;
                        myBlock.Width = newSize.Width;
                        myBlock.Height = newSize.Height;
                        target.Width = 20 * newNumBlocks + 5;//resize works with multi of 20, plus an offset for line widths to make for a clean left indent alignment
                        target.Height = 20;//resize works with multi of 20

                        // The content grid and the block take the border's size so the block on
                        // the canvas matches its label.
                        myContent.Height = target.Height;
                        myContent.Width = target.Width;
                        _sinkBlockToTag.Width = target.Width;
                        _sinkBlockToTag.Height = target.Height;

                        _sinkBlockToTag.updateToolTip();
                        Tags.TagBlock.Comments = txtComments.Text;
                    }
                }

                // The scale choice applies to every tag in the group; with no selection (-1) all
                // tags keep their scaling.
                foreach (Tag scaledTag in Tags.ItemToTagList.Values)
                {
                    switch (cbxScaleType.SelectedIndex)
                    {
                        case 0:
                            scaledTag.scaling = "Do Not Scale";
                            break;
                        case 1:
                            scaledTag.scaling = "Scale to Integer";
                            break;
                        case 2:
                            scaledTag.scaling = "Scale to Floating Point";
                            break;
                    }
                }
            }

            // Closes with DialogResult true only when both the check and the assignment found no
            // address clash.
            if (apply)
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// The apply button runs the same save as Ctrl+Enter.
        /// </summary>
        private void K_Button_Click(object sender, RoutedEventArgs e)
        {
            confChangesAndClose();
        }

        private void importStates_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog op = new OpenFileDialog();
                op.Filter = "Text (*.txt)|*.txt|All Files (*.*)|*.*";
                if (op.ShowDialog() == true)
                {
                    List<string> lines = File.ReadAllLines(op.FileName).ToList();
                    if (lines.Count > 0)
                    {
                        if (lines.First().StartsWith("Data") && lines.First().EndsWith("Text"))
                        {
                            // Rows are numbered by position from 0. A line without a tab, or with
                            // a second field shorter than two characters, throws, and the catch
                            // below reports it.
                            List<State> states = lines.Skip(1).Select(line => line.Split('\t')).Select((stateData, index) => new State(index, stateData[0], stateData[1].Remove(stateData[1].Length - 1, 1).Remove(0, 1))).ToList();
                            var ds = dgrStates.DataContext as ObservableCollection<State>;
                            // Rows are replaced only when the grid already has a collection;
                            // otherwise the file is read and nothing changes.
                            if (ds != null)
                            {
                                ds.Clear();
                                foreach (var state in states)
                                {
                                    ds.Add(state);
                                }
                                // Setting the count to the imported row count makes the count
                                // handler find nothing to add or remove.
                                cbxStatesCount.SelectedIndex = ds.Count;
                            }
                        }
                        else
                        {
                            MessageBox.Show("The file opened did not contain the proper header required by a Multi-States file", "Format Error");
                        }
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An error occurred importing the Multi-States file", "Import Error");
            }
        }

        /// <summary>
        /// Writes the state rows to a text file in the form importStates_Click reads. The header
        /// starts with "Data" and ends with "Text", each row is Data, a tab, then Text in double
        /// quotes, and rows are ordered by Number. Nothing is written when the grid has no
        /// collection.
        /// </summary>
        private void exportStates_Click(object sender, RoutedEventArgs e)
        {
            List<string> strLines = new List<string>();
            strLines.Add("Data    Text");
            ObservableCollection<State> states = dgrStates.DataContext as ObservableCollection<State>;
            if (states != null)
            {
                foreach (State state in states.OrderBy(state => state.Number))
                {
                    string data = string.Empty;
                    data += state.Data + "\t";
                    data += "\"" + state.Text + "\"";
                    strLines.Add(data);
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Files (*.txt)|*.txt|All Files (*.*)|*.*";
                if (saveFileDialog.ShowDialog() == true)
                {
                    File.WriteAllLines(saveFileDialog.FileName, strLines);
                }
            }
        }

        /// <summary>
        /// Builds the dictionary stored on each tag: key Number, value Data then Text. With no
        /// collection it returns an empty dictionary, and two rows with the same Number make Add
        /// throw.
        /// </summary>
        private Dictionary<int, string[]> GetMultiStates()
        {
            Dictionary<int, string[]> keyValuePairs = new Dictionary<int, string[]>();
            ObservableCollection<State> states = dgrStates.DataContext as ObservableCollection<State>;
            if (states != null)
            {
                foreach (State state in states)
                {
                    keyValuePairs.Add(state.Number, new string[] { state.Data, state.Text });
                }
            }
            return keyValuePairs;
        }
    }
}
