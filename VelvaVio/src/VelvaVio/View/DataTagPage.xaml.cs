/*
 * Runs a modal WPF dialog that creates or edits the Tag attached to a block on a designer canvas,
 * and writes the user's choices back into that Tag and into the canvas's Modbus address
 * bookkeeping. The first constructor builds a fresh Tag for a newly drawn connection. The other
 * two load an existing Tag, and the third also refreshes its conversion settings and reattaches it
 * to a different block. A register-type value shows the scaling, numeric and multi-state groups;
 * any other value type shows the discrete on/off group. ConfirmChangesAndClose, reached through
 * the OK button or Ctrl+Enter, releases or reserves register or coil addresses, copies every
 * control back into the Tag, calls CreateTag, resizes the tag block to fit its text, and closes
 * only if no manual address collided.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel.Base;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using DraveZa_Library;
using VelvaVio;

namespace VelvaVio.View
{
    /// <summary>
    ///Interaction logic for DataTagPage.xaml
    /// </summary>
    public partial class DataTagPage : Window
    {
        /// <summary>
        /// The block the tag is drawn on. ConfirmChangesAndClose stores it as the owner value in
        /// the usedRegs and usedCoils maps, and resizes its Border and TextBlock content to fit the
        /// text.
        /// </summary>
        private readonly DesignerItem _sinkBlocktoTag;
        /// <summary>
        /// Canvas that holds the tag block. Its canVMod gives the target controller, the node
        /// managers and MDBUSLINK, which keeps the register and coil address maps.
        /// </summary>
        private readonly DesignerCanvas.DesignerCanvas _designerCanvas;

        /// <summary>
        /// Holds the connection passed to the first constructor.
        /// </summary>
        private readonly List<Connection> _connections = new List<Connection>( );
        /// <summary>
        /// Connectors whose connections get their source arrow set or cleared on confirm. The first
        /// constructor fills it with the new connection's two ends; the edit constructors replace
        /// it with a list filled by the canvas's GetConnectors for the tag block.
        /// </summary>
        private readonly List<Connector> _connectors = new List<Connector>( );
        /// <summary>
        /// Copied to the Tag's blockInput on confirm. In the first constructor it also picks the
        /// default access: true gives "Read and Write", false gives "Read Only".
        /// </summary>
        private readonly bool _blockInput;
        /// <summary>
        /// True only for the first constructor. ConfirmChangesAndClose checks it to decide whether
        /// the block's dt and valType are overwritten.
        /// </summary>
        private readonly bool _newConnection;
        /// <summary>
        /// Upper bound of the state-count combo box. With 500 the box lists 0 through 500, so each
        /// item's index equals its count.
        /// </summary>
        private readonly int _maxNumberOfStates = 500;
        public Tag NewDataTag { get; private set; }

        /// <summary>
        /// Set only inside ConfirmChangesAndClose, to the same object as NewDataTag, after the
        /// dialog's values have been written into it.
        /// </summary>
        public Tag PageTag { get; private set; }

        /// <summary>
        /// Assigned only by the first constructor, as "BIT", "register" or left null. It is written
        /// to the block's valType when a new connection is confirmed.
        /// </summary>
        public string ValueType { get; private set; }

        /// <summary>
        /// Builds a new Tag for a freshly drawn connection between sourceblock and sinkblock. inout
        /// describes the block port and supplies the default type, range and decimal settings.
        /// PreferredName, when not empty, replaces the Tag's generated display name, but only for
        /// register values.
        /// </summary>
        public DataTagPage(DesignerItem sourceblock, BlockItem inout, DesignerItem sinkblock, bool blockInput, Connection newConn, string PreferredName)
        {
            var app = App.Instance;
            Owner = app.StartWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            InitializeComponent( );

            // Window-level preview handler, so Escape and Ctrl+Enter work whichever control has
            // focus.
            PreviewKeyDown += dgrid_KeyDown;

            txtTagName.PreviewTextInput += Addr_PreviewTextInput;
            txtTagName.PreviewKeyDown += Text1_PreviewKeyDown;
            txtTagName.Focus( );

            cbxFormatType.SelectionChanged += cbxFormatType_SelectionChanged;
            cbxDataType.SelectionChanged += cbxDataType_SelectionChanged;

            // Enumerable.Range(0, 501) yields 0..500. Because each item's index equals its value,
            // later code can select a count by setting SelectedIndex to that count.
            var counts = Enumerable.Range( 0, _maxNumberOfStates + 1 );
            cbxStatesCount.ItemsSource = counts;
            cbxStatesCount.SelectedIndex = 0;

            // Both ends of the new connection are kept so that confirming can set or clear the
            // source arrow on every connection at those connectors.
            _connections.Add( newConn );
            _connectors.Add( newConn.connVMod.SourceCt );
            _connectors.Add( newConn.connVMod.SinkCt );

            // The explicit cast requires the source block's parent to be a DesignerCanvas; any
            // other parent throws InvalidCastException.
            _designerCanvas = (DesignerCanvas.DesignerCanvas)sourceblock.Parent;
           


            // Chooses the value kind. If either end is a Block, the port's DefaultTagType decides:
            // "BIT" or "Bit" gives "BIT", and anything else gives "register". Otherwise the source
            // block's own valType decides, and the string "null" leaves ValueType null, which
            // leads to the discrete layout below.
            if (sourceblock.itemType == "Block")
            {
                if (inout.DefaultTagType == "BIT" || inout.DefaultTagType == "Bit")
                {
                    ValueType = "BIT";
                }
                else
                {
                    ValueType = "register";
                }
            }
            else if (sinkblock.itemType == "Block")
            {
                if (inout.DefaultTagType == "BIT" || inout.DefaultTagType == "Bit")
                {
                    ValueType = "BIT";
                }
                else
                {
                    ValueType = "register";
                }
            }
            else if (sourceblock.valType == "BIT" || sourceblock.valType == "Bit")
            {
                ValueType = "BIT";
            }
            else if (sourceblock.valType != "null")
            {
                ValueType = "register";
            }

            // The node manager handed to Tag depends on the target controller. For any controller
            // other than PCC4 or FSC, NewDataTag stays null and the next line throws
            // NullReferenceException.
            switch (_designerCanvas.canVMod.TargetController)
            {
                case ControllerType.PCC4:
                    NewDataTag = new Tag( ValueType, _designerCanvas.canVMod.pcc4NMtoUse );
                    break;
                case ControllerType.FSC:
                    NewDataTag = new Tag( ValueType, _designerCanvas.canVMod.fscNMtoUse );
                    break;
            }

            // Because addressMode is fixed to "Other" here and nothing changes it before the
            // address-mode switch below, a new tag always opens with the address-type box on index
            // 2.
            NewDataTag.addressMode = "Other";

            // Copies the port's conversion settings into the tag only when a Block is one of the
            // ends. For tag-to-tag links, the values from the Tag constructor stay.
            if (sourceblock.itemType == "Block" || sinkblock.itemType == "Block")
            {
                NewDataTag.internalType = inout.InternalType;
                NewDataTag.internalDecPt = inout.InternalDecPt;
                NewDataTag.defaultTagDecPt = inout.DefaultTagDecPt;
                NewDataTag.defaultTagType = inout.DefaultTagType;
                NewDataTag.tagReadDivisor = inout.TagReadDivisor;
                NewDataTag.tagWriteMultiplier = inout.TagWriteMultiplier;
            }

            _blockInput = blockInput;

            // ValueType is only ever "BIT", "register" or null in this constructor, so in practice
            // only "register" takes the numeric branch.
            if (ValueType == "register" || ValueType == "SINT16" || ValueType == "SINT32" || ValueType == "UINT16" ||
                ValueType == "UINT32")
            {
                gbxScaling.Visibility = Visibility.Visible;
                gbxNumericFormatting.Visibility = Visibility.Visible;
                gbxMultiState.Visibility = Visibility.Collapsed;
                gbxDiscreteFormating.Visibility = Visibility.Collapsed;
                gbxSignType.Visibility = Visibility.Visible;

                // These initial indexes fire the format and data-type handlers subscribed above,
                // which set the group visibility before the tag's own values are applied.
                cbxFormatType.SelectedIndex = 0;
                cbxDataType.SelectedIndex = 0;
                cbxSignType.SelectedIndex = 0;

                if (PreferredName != "")
                {
                    txtTagName.Text = PreferredName;
                }
                else
                {
                    txtTagName.Text = NewDataTag.DisplayName;
                }

                cbxAccess.Items.Add( "Read Only" );
                cbxAccess.Items.Add( "Read and Write" );

                // The default access follows the port direction: index 1 is "Read and Write" and
                // index 0 is "Read Only", in the order the items were just added.
                if (_blockInput)
                {
                    if (!cbxAccess.Items.Contains( "Read and Write" ))
                    {
                        cbxAccess.Items.Add( "Read and Write" );
                    }

                    NewDataTag.access = "Read and Write";
                    cbxAccess.SelectedIndex = 1;
                }
                else
                {
                    NewDataTag.access = "Read Only";
                    cbxAccess.SelectedIndex = 0;
                }

                // For each range bound named in thingsToInherit, the box shows "Copied From : "
                // plus the inherited source and is disabled, so that field cannot be edited. The
                // bounds not named there show the tag's own value.
                if (NewDataTag.thingsToInherit != null)
                {
                    if (NewDataTag.thingsToInherit.ContainsKey( "dataFrom" ))
                    {
                        txtDataFrom.Text = "Copied From : " + NewDataTag.thingsToInherit["dataFrom"];
                        txtDataFrom.IsEnabled = false;
                    }
                    else
                    {
                        txtDataFrom.Text = NewDataTag.dataFrom;
                    }

                    if (NewDataTag.thingsToInherit.ContainsKey( "dataTo" ))
                    {
                        txtDataTo.Text = "Copied From : " + NewDataTag.thingsToInherit["dataTo"];
                        txtDataTo.IsEnabled = false;
                    }
                    else
                    {
                        txtDataTo.Text = NewDataTag.dataTo;
                    }

                    if (NewDataTag.thingsToInherit.ContainsKey( "displayFrom" ))
                    {
                        txtDisplayFrom.Text = "Copied From : " + NewDataTag.thingsToInherit["displayFrom"];
                        txtDisplayFrom.IsEnabled = false;
                    }
                    else
                    {
                        txtDisplayFrom.Text = NewDataTag.displayFrom;
                    }

                    if (NewDataTag.thingsToInherit.ContainsKey( "displayTo" ))
                    {
                        txtDisplayTo.Text = "Copied From : " + NewDataTag.thingsToInherit["displayTo"];
                        txtDisplayTo.IsEnabled = false;
                    }
                    else
                    {
                        txtDisplayTo.Text = NewDataTag.displayTo;
                    }
                }
                else
                {
                    txtDataFrom.Text = NewDataTag.dataFrom;
                    txtDataTo.Text = NewDataTag.dataTo;
                    txtDisplayFrom.Text = NewDataTag.displayFrom;
                    txtDisplayTo.Text = NewDataTag.displayTo;
                }

                NewDataTag.minValue = inout.Min;
                // The port's range is reduced by the read divisor using integer division, which
                // truncates toward zero. For example, Min "1005" with divisor 10 becomes 100, and
                // "-15" becomes -1. A divisor of 0 leaves the value unchanged. A non-numeric Min
                // makes Convert.ToInt64 throw FormatException.
                long minToTest = System.Convert.ToInt64( NewDataTag.minValue );
                if (NewDataTag.tagReadDivisor != 0)
                {
                    minToTest = minToTest / NewDataTag.tagReadDivisor;
                }
                NewDataTag.minValue = minToTest.ToString( );

                NewDataTag.maxValue = inout.Max;
                long maxToTest = System.Convert.ToInt64( NewDataTag.maxValue );
                if (NewDataTag.tagReadDivisor != 0)
                {
                    maxToTest = maxToTest / NewDataTag.tagReadDivisor;
                }
                NewDataTag.maxValue = maxToTest.ToString( );
                NewDataTag.digitsafterDP = inout.DefaultTagDecPt.ToString( );
                // Five digits are split between the two sides of the point. A DefaultTagDecPt of 2
                // gives "2" after and "3" before.
                NewDataTag.digitsbeforeDP = (5 - System.Convert.ToInt16( NewDataTag.digitsafterDP )).ToString( );


                txtMinimumValue.Text = NewDataTag.minValue;
                txtMaximumValue.Text = NewDataTag.maxValue;
                txtDigitsBeforeDecimal.Text = NewDataTag.digitsbeforeDP;
                txtDigitsAfterDecimal.Text = NewDataTag.defaultTagDecPt.ToString( );
                NewDataTag.digitsafterDP = NewDataTag.defaultTagDecPt.ToString( );
                txtUnits.Text = NewDataTag.Units;

                txtLabel.Text = NewDataTag.dataLabel;
                txtDescription.Text = NewDataTag.dataDescription;

                txtManualModbusAddress.Text = NewDataTag.sourceAddress;
                // The second assignment overwrites the first, so a new register tag opens with the
                // next free register from MDBUSLINK in the address box.
                txtManualModbusAddress.Text = _designerCanvas.canVMod.MDBUSLINK.findnextavailableRegister( ).ToString( );


                // Setting FormatType fires cbxFormatType_SelectionChanged. Index 1 shows the
                // multi-state group and gives the grid an empty collection if it has none yet.
                cbxFormatType.SelectedIndex = NewDataTag.FormatType;

                // Translates the port's default type into combo indexes. UINT16 and SINT16 share
                // the 16-bit data type and differ only in sign. Any other type keeps the indexes
                // the Tag already had.
                switch (NewDataTag.defaultTagType)
                {
                    case "UINT16":
                        NewDataTag.valTypeIndex = (int)TagValType.short_signed;
                        NewDataTag.signIndex = (int)TagSignType.unsigned;
                        break;
                    case "SINT16":
                        NewDataTag.valTypeIndex = (int)TagValType.short_signed;
                        NewDataTag.signIndex = (int)TagSignType.signed;
                        break;
                    case "SINT32":
                        NewDataTag.valTypeIndex = (int)TagValType.Long_integer;
                        NewDataTag.signIndex = (int)TagSignType.signed;
                        break;
                    case "FLOAT":
                        NewDataTag.valTypeIndex = (int)TagValType.Float;
                        NewDataTag.signIndex = (int)TagSignType.unsigned;
                        break;
                }

                cbxDataType.SelectedIndex = NewDataTag.valTypeIndex;
                cbxSignType.SelectedIndex = NewDataTag.signIndex;

                // Derives valType from the two combo boxes. Data index 0 with sign 0 gives
                // "UINT16", index 0 with sign 1 gives "SINT16", 1 gives "SINT32" and 2 gives
                // "FLOAT". Any other index leaves valType unchanged.
                switch (cbxDataType.SelectedIndex)
                {
                    case 0:
                        if (cbxSignType.SelectedIndex == 0)
                        {
                            NewDataTag.valType = "UINT16";
                        }
                        else
                        {
                            NewDataTag.valType = "SINT16";
                        }
                        break;
                    case 1:
                        NewDataTag.valType = "SINT32";
                        break;
                    case 2:
                        NewDataTag.valType = "FLOAT";
                        break;
                }

                // Each stored scaling or sign-mode text selects its combo index. An unknown text
                // leaves the box on whatever it held before.
                switch (NewDataTag.scaling)
                {
                    case "Do Not Scale":
                        cbxScaleType.SelectedIndex = 0;
                        break;
                    case "Scale to Integer":
                        cbxScaleType.SelectedIndex = 1;
                        break;
                    case "Scale to Floating Point":
                        cbxScaleType.SelectedIndex = 2;
                        break;
                }

                switch (NewDataTag.signMode)
                {
                    case "Unsigned":
                        cbxSignMode.SelectedIndex = 0;
                        break;
                    case "Soft Sign":
                        cbxSignMode.SelectedIndex = 1;
                        break;
                    case "Hard Sign":
                        cbxSignMode.SelectedIndex = 2;
                        break;
                }


                txtLimit.Text = NewDataTag.Limit;
                txtDefault.Text = NewDataTag.Multi_State_Default;
                cbxMatchType.SelectedIndex = NewDataTag.MatchType;

                // Load stateData if tag has some and when we load the content
                if (NewDataTag.multiStates != null)
                {
                    // Selecting index n picks the count n. The count handler is not yet
                    // subscribed, so this does not add or remove rows.
                    cbxStatesCount.SelectedIndex = NewDataTag.multiStates.Count;

                    ObservableCollection<State> states = new ObservableCollection<State>( );

                    // Each dictionary entry becomes a row. The key is the row number, Value[0] is
                    // the data and Value[1] is the text, the same order GetMultiStates writes
                    // back.
                    foreach (var state in NewDataTag.multiStates.Select( kv => new State( kv.Key, kv.Value[0], kv.Value[1] ) ))
                    {
                        states.Add( state );
                    }

                    dgrStates.DataContext = states;
                    dgrStates.ItemsSource = states;
                }

                // Subscribed only after the stored states are loaded. From here on, picking a
                // count grows or shrinks the grid rows.
                cbxStatesCount.SelectionChanged += cbxStatesCount_SelectionChanged;

                // Maps the stored address mode to the address-type box: F(x)=0, History=1,
                // Other=2, Manual=3. An unrecognised or null mode falls back to Manual.
                switch (NewDataTag.addressMode)
                {
                    case "F(x)":
                        cbxModbusAddressType.SelectedIndex = 0;
                        break;
                    case "History":
                        cbxModbusAddressType.SelectedIndex = 1;
                        break;
                    case "Other":
                        cbxModbusAddressType.SelectedIndex = 2;
                        break;
                    case "Manual":
                        cbxModbusAddressType.SelectedIndex = 3;
                        break;
                    default:
                        cbxModbusAddressType.SelectedIndex = 3;
                        break;
                }
            }
            else
            {
                // Discrete layout: only the on/off text group is shown, and the format and
                // data-type boxes are disabled because they apply only to registers.
                gbxScaling.Visibility = Visibility.Collapsed;
                gbxNumericFormatting.Visibility = Visibility.Collapsed;
                gbxMultiState.Visibility = Visibility.Collapsed;
                gbxDiscreteFormating.Visibility = Visibility.Visible;
                gbxSignType.Visibility = Visibility.Collapsed;

                cbxFormatType.IsEnabled = false;
                cbxDataType.IsEnabled = false;

                txtTagName.Text = NewDataTag.DisplayName;

                cbxAccess.Items.Add( "Read Only" );
                cbxAccess.Items.Add( "Read and Write" );

                if (_blockInput)
                {
                    if (!cbxAccess.Items.Contains( "Read and Write" ))
                    {
                        cbxAccess.Items.Add( "Read and Write" );
                    }

                    NewDataTag.access = "Read and Write";
                    cbxAccess.SelectedIndex = 1;
                }
                else
                {
                    NewDataTag.access = "Read Only";
                    cbxAccess.SelectedIndex = 0;
                }

                txtLabel.Text = NewDataTag.dataLabel;
                txtDescription.Text = NewDataTag.dataDescription;
                txtOnState.Text = NewDataTag.OnState;
                txtOffState.Text = NewDataTag.OffState;

                txtManualModbusAddress.Text = NewDataTag.sourceAddress;
                // Discrete values use coils, so the box starts at the next free coil rather than a
                // register.
                txtManualModbusAddress.Text = _designerCanvas.canVMod.MDBUSLINK.findnextavailableCoil( ).ToString( );


                switch (NewDataTag.addressMode)
                {
                    case "F(x)":
                        cbxModbusAddressType.SelectedIndex = 0;
                        break;
                    case "History":
                        cbxModbusAddressType.SelectedIndex = 1;
                        break;
                    case "Other":
                        cbxModbusAddressType.SelectedIndex = 2;
                        break;
                    case "Manual":
                        cbxModbusAddressType.SelectedIndex = 3;
                        break;
                    default:
                        cbxModbusAddressType.SelectedIndex = 3;
                        break;
                }
            }

            // The end that is not a Block becomes the tag's block. The Block end is the one whose
            // port described the value.
            if (sourceblock.itemType == "Block")
            {
                _sinkBlocktoTag = sinkblock;

                NewDataTag.TagBlock = _sinkBlocktoTag;
            }
            else if (sinkblock.itemType == "Block")
            {
                _sinkBlocktoTag = sourceblock;

                NewDataTag.TagBlock = _sinkBlocktoTag;
            }

            // Marks this dialog as creating a tag, so confirming also stores the Tag and ValueType
            // on the block.
            _newConnection = true;
            txtComments.Text = NewDataTag.TagBlock.Comments;
        }
        /// <summary>
        /// Opens an existing Tag for editing. The tag block, canvas and connectors all come from
        /// dt.TagBlock, and the controls show the tag's stored values with no defaults recomputed.
        /// </summary>
        public DataTagPage(Tag dt, bool blockInput)
        {
            var app = App.Instance;
            Owner = app.StartWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            InitializeComponent( );

            PreviewKeyDown += dgrid_KeyDown;

            txtTagName.PreviewTextInput += Addr_PreviewTextInput;
            txtTagName.PreviewKeyDown += Text1_PreviewKeyDown;
            txtTagName.Focus( );

            cbxFormatType.SelectionChanged += cbxFormatType_SelectionChanged;
            cbxDataType.SelectionChanged += cbxDataType_SelectionChanged;

            var counts = Enumerable.Range( 0, _maxNumberOfStates + 1 );
            cbxStatesCount.ItemsSource = counts;
            cbxStatesCount.SelectedIndex = 0;

            _sinkBlocktoTag = dt.TagBlock;
            _designerCanvas = (DesignerCanvas.DesignerCanvas)_sinkBlocktoTag.Parent;

            // Keeps the block's valType in step with the tag's value type before the layout branch
            // reads it.
            _sinkBlocktoTag.valType = dt.valueType;
            NewDataTag = dt;
            _blockInput = blockInput;

            // The field initializer's list is replaced with a new list, which GetConnectors
            // receives along with the tag block. ConfirmChangesAndClose later walks whatever
            // connectors that list holds.
            _connectors = new List<Connector>( );
            ((DesignerCanvas.DesignerCanvas)_sinkBlocktoTag.Parent).GetConnectors( _sinkBlocktoTag, _connectors );

            // Unlike the first constructor, this check sees the stored type names, so "SINT16",
            // "SINT32", "UINT16" and "UINT32" also get the numeric layout.
            if (dt.valueType == "register" || dt.valueType == "SINT16" || dt.valueType == "SINT32" || dt.valueType == "UINT16" ||
                dt.valueType == "UINT32")
            {
                gbxScaling.Visibility = Visibility.Visible;
                gbxNumericFormatting.Visibility = Visibility.Visible;
                gbxMultiState.Visibility = Visibility.Collapsed;
                gbxDiscreteFormating.Visibility = Visibility.Collapsed;
                gbxSignType.Visibility = Visibility.Visible;

                cbxFormatType.SelectedIndex = 0;
                cbxDataType.SelectedIndex = 0;
                cbxSignType.SelectedIndex = 0;

                txtTagName.Text = NewDataTag.DisplayName;

                cbxAccess.Items.Add( "Read Only" );
                cbxAccess.Items.Add( "Read and Write" );

                // Access is restored from the stored value. Anything other than exactly "Read and
                // Write" shows as "Read Only".
                if (NewDataTag.access == "Read and Write")
                {
                    cbxAccess.SelectedIndex = 1;
                }
                else
                {
                    cbxAccess.SelectedIndex = 0;
                }

                if (NewDataTag.thingsToInherit != null)
                {
                    if (NewDataTag.thingsToInherit.ContainsKey( "dataFrom" ))
                    {
                        txtDataFrom.Text = "Copied From : " + NewDataTag.thingsToInherit["dataFrom"];
                        txtDataFrom.IsEnabled = false;
                    }
                    else
                    {
                        txtDataFrom.Text = NewDataTag.dataFrom;
                    }

                    if (NewDataTag.thingsToInherit.ContainsKey( "dataTo" ))
                    {
                        txtDataTo.Text = "Copied From : " + NewDataTag.thingsToInherit["dataTo"];
                        txtDataTo.IsEnabled = false;
                    }
                    else
                    {
                        txtDataTo.Text = NewDataTag.dataTo;
                    }

                    if (NewDataTag.thingsToInherit.ContainsKey( "displayFrom" ))
                    {
                        txtDisplayFrom.Text = "Copied From : " + NewDataTag.thingsToInherit["displayFrom"];
                        txtDisplayFrom.IsEnabled = false;
                    }
                    else
                    {
                        txtDisplayFrom.Text = NewDataTag.displayFrom;
                    }

                    if (NewDataTag.thingsToInherit.ContainsKey( "displayTo" ))
                    {
                        txtDisplayTo.Text = "Copied From : " + NewDataTag.thingsToInherit["displayTo"];
                        txtDisplayTo.IsEnabled = false;
                    }
                    else
                    {
                        txtDisplayTo.Text = NewDataTag.displayTo;
                    }
                }
                else
                {
                    txtDataFrom.Text = NewDataTag.dataFrom;
                    txtDataTo.Text = NewDataTag.dataTo;
                    txtDisplayFrom.Text = NewDataTag.displayFrom;
                    txtDisplayTo.Text = NewDataTag.displayTo;
                }

                // Range and digit values are shown as stored. The divisor scaling happens only
                // when a tag is first created.
                txtMinimumValue.Text = NewDataTag.minValue;
                txtMaximumValue.Text = NewDataTag.maxValue;
                txtDigitsBeforeDecimal.Text = NewDataTag.digitsbeforeDP;
                txtDigitsAfterDecimal.Text = NewDataTag.digitsafterDP;
                txtUnits.Text = NewDataTag.Units;

                txtLabel.Text = NewDataTag.dataLabel;
                txtDescription.Text = NewDataTag.dataDescription;

                cbxFormatType.SelectedIndex = NewDataTag.FormatType;
                cbxDataType.SelectedIndex = NewDataTag.valTypeIndex;
                cbxSignType.SelectedIndex = NewDataTag.signIndex;

                txtLimit.Text = NewDataTag.Limit;
                txtDefault.Text = NewDataTag.Multi_State_Default;
                cbxMatchType.SelectedIndex = NewDataTag.MatchType;

                // Load stateData if tag has some and when we load the content
                if (NewDataTag.multiStates != null)
                {
                    cbxStatesCount.SelectedIndex = NewDataTag.multiStates.Count;

                    ObservableCollection<State> states = new ObservableCollection<State>( );

                    foreach (var state in NewDataTag.multiStates.Select( kv => new State( kv.Key, kv.Value[0], kv.Value[1] ) ))
                    {
                        states.Add( state );
                    }

                    dgrStates.DataContext = states;
                    dgrStates.ItemsSource = states;
                }

                cbxStatesCount.SelectionChanged += cbxStatesCount_SelectionChanged;
                // An address longer than four characters keeps only its last four digits. For
                // example, "40012" loses one leading character, leaving "0012", which parses to 12
                // and is stored back as "12". The address must not be null, and its last four
                // characters must parse as an Int16.
                if (NewDataTag.sourceAddress.Length > 4)
                {
                    NewDataTag.sourceAddress = System.Convert.ToInt16( NewDataTag.sourceAddress.Remove( 0, NewDataTag.sourceAddress.Length - 4 ) ).ToString( );
                }
                switch (NewDataTag.scaling)
                {
                    case "Do Not Scale":
                        cbxScaleType.SelectedIndex = 0;
                        break;
                    case "Scale to Integer":
                        cbxScaleType.SelectedIndex = 1;
                        break;
                    case "Scale to Floating Point":
                        cbxScaleType.SelectedIndex = 2;
                        break;
                }

                switch (NewDataTag.signMode)
                {
                    case "Unsigned":
                        cbxSignMode.SelectedIndex = 0;
                        break;
                    case "Soft Sign":
                        cbxSignMode.SelectedIndex = 1;
                        break;
                    case "Hard Sign":
                        cbxSignMode.SelectedIndex = 2;
                        break;
                }


                // This is the tag's own address, not a newly suggested free one, so reopening a
                // tag keeps its reservation.
                txtManualModbusAddress.Text = NewDataTag.sourceAddress;

                switch (NewDataTag.addressMode)
                {
                    case "F(x)":
                        cbxModbusAddressType.SelectedIndex = 0;
                        break;
                    case "History":
                        cbxModbusAddressType.SelectedIndex = 1;
                        break;
                    case "Other":
                        cbxModbusAddressType.SelectedIndex = 2;
                        break;
                    case "Manual":
                        cbxModbusAddressType.SelectedIndex = 3;
                        break;
                    default:
                        cbxModbusAddressType.SelectedIndex = 3;
                        break;
                }
            }
            else
            {
                gbxScaling.Visibility = Visibility.Collapsed;
                gbxNumericFormatting.Visibility = Visibility.Collapsed;
                gbxMultiState.Visibility = Visibility.Collapsed;
                gbxDiscreteFormating.Visibility = Visibility.Visible;
                gbxSignType.Visibility = Visibility.Collapsed;

                cbxFormatType.IsEnabled = false;
                cbxDataType.IsEnabled = false;

                txtTagName.Text = NewDataTag.DisplayName;

                cbxAccess.Items.Add( "Read Only" );
                cbxAccess.Items.Add( "Read and Write" );

                if (NewDataTag.access == "Read and Write")
                {
                    cbxAccess.SelectedIndex = 1;
                }
                else
                {
                    cbxAccess.SelectedIndex = 0;
                }

                txtLabel.Text = NewDataTag.dataLabel;
                txtDescription.Text = NewDataTag.dataDescription;
                txtOnState.Text = NewDataTag.OnState;
                txtOffState.Text = NewDataTag.OffState;

                if (NewDataTag.sourceAddress.Length > 4)
                {
                    NewDataTag.sourceAddress = System.Convert.ToInt16( NewDataTag.sourceAddress.Remove( 0, NewDataTag.sourceAddress.Length - 4 ) ).ToString( );
                }
                txtManualModbusAddress.Text = NewDataTag.sourceAddress;

                switch (NewDataTag.addressMode)
                {
                    case "F(x)":
                        cbxModbusAddressType.SelectedIndex = 0;
                        break;
                    case "History":
                        cbxModbusAddressType.SelectedIndex = 1;
                        break;
                    case "Other":
                        cbxModbusAddressType.SelectedIndex = 2;
                        break;
                    case "Manual":
                        cbxModbusAddressType.SelectedIndex = 3;
                        break;
                    default:
                        cbxModbusAddressType.SelectedIndex = 3;
                        break;
                }
            }

            _newConnection = false;
            txtComments.Text = NewDataTag.TagBlock.Comments;
        }


        /// <summary>
        /// Edits an existing Tag that is being tied to a block port again. The port's conversion
        /// settings are copied into it, and its tag block moves to the non-Block end before the
        /// controls are filled the same way as in the plain edit constructor.
        /// </summary>
        public DataTagPage(Tag dt, bool blockInput, BlockItem inout, DesignerItem sourceblock, DesignerItem sinkblock)
        {
            var app = App.Instance;
            Owner = app.StartWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            InitializeComponent( );

            PreviewKeyDown += dgrid_KeyDown;

            txtTagName.PreviewTextInput += Addr_PreviewTextInput;
            txtTagName.PreviewKeyDown += Text1_PreviewKeyDown;
            txtTagName.Focus( );

            cbxFormatType.SelectionChanged += cbxFormatType_SelectionChanged;
            cbxDataType.SelectionChanged += cbxDataType_SelectionChanged;

            var counts = Enumerable.Range( 0, _maxNumberOfStates + 1 );
            cbxStatesCount.ItemsSource = counts;
            cbxStatesCount.SelectedIndex = 0;

            _sinkBlocktoTag = dt.TagBlock;
            _designerCanvas = (DesignerCanvas.DesignerCanvas)_sinkBlocktoTag.Parent;

            _sinkBlocktoTag.valType = dt.valueType;
            NewDataTag = dt;
            _blockInput = blockInput;

            // Refreshes the stored conversion data from inout, so the port's current settings
            // override the tag's earlier ones.
            if (sourceblock.itemType == "Block" || sinkblock.itemType == "Block")
            {
                NewDataTag.internalType = inout.InternalType;
                NewDataTag.internalDecPt = inout.InternalDecPt;
                NewDataTag.defaultTagDecPt = inout.DefaultTagDecPt;
                NewDataTag.defaultTagType = inout.DefaultTagType;
                NewDataTag.tagReadDivisor = inout.TagReadDivisor;
                NewDataTag.tagWriteMultiplier = inout.TagWriteMultiplier;
            }

            // Reassigns the tag block before connectors are gathered, so the arrows updated on
            // confirm belong to the newly chosen block.
            if (sourceblock.itemType == "Block")
            {
                _sinkBlocktoTag = sinkblock;

                NewDataTag.TagBlock = _sinkBlocktoTag;
            }
            else if (sinkblock.itemType == "Block")
            {
                _sinkBlocktoTag = sourceblock;

                NewDataTag.TagBlock = _sinkBlocktoTag;
            }

            _connectors = new List<Connector>( );
            ((DesignerCanvas.DesignerCanvas)_sinkBlocktoTag.Parent).GetConnectors( _sinkBlocktoTag, _connectors );

            if (dt.valueType == "register" || dt.valueType == "SINT16" || dt.valueType == "SINT32" || dt.valueType == "UINT16" || dt.valueType == "UINT32")
            {
                gbxScaling.Visibility = Visibility.Visible;
                gbxNumericFormatting.Visibility = Visibility.Visible;
                gbxMultiState.Visibility = Visibility.Collapsed;
                gbxDiscreteFormating.Visibility = Visibility.Collapsed;
                gbxSignType.Visibility = Visibility.Visible;

                // Both boxes are explicitly re-enabled for register values, the state a discrete
                // layout would otherwise have turned off.
                cbxFormatType.IsEnabled = true;
                cbxFormatType.SelectedIndex = 0;
                cbxDataType.IsEnabled = true;
                cbxDataType.SelectedIndex = 0;
                cbxSignType.SelectedIndex = 0;

                txtTagName.Text = NewDataTag.DisplayName;

                cbxAccess.Items.Add( "Read Only" );
                cbxAccess.Items.Add( "Read and Write" );

                if (NewDataTag.access == "Read and Write")
                {
                    cbxAccess.SelectedIndex = 1;
                }
                else
                {
                    cbxAccess.SelectedIndex = 0;
                }

                if (NewDataTag.thingsToInherit != null)
                {
                    if (NewDataTag.thingsToInherit.ContainsKey( "dataFrom" ))
                    {
                        txtDataFrom.Text = "Copied From : " + NewDataTag.thingsToInherit["dataFrom"];
                        txtDataFrom.IsEnabled = false;
                    }
                    else
                    {
                        txtDataFrom.Text = NewDataTag.dataFrom;
                    }

                    if (NewDataTag.thingsToInherit.ContainsKey( "dataTo" ))
                    {
                        txtDataTo.Text = "Copied From : " + NewDataTag.thingsToInherit["dataTo"];
                        txtDataTo.IsEnabled = false;
                    }
                    else
                    {
                        txtDataTo.Text = NewDataTag.dataTo;
                    }

                    if (NewDataTag.thingsToInherit.ContainsKey( "displayFrom" ))
                    {
                        txtDisplayFrom.Text = "Copied From : " + NewDataTag.thingsToInherit["displayFrom"];
                        txtDisplayFrom.IsEnabled = false;
                    }
                    else
                    {
                        txtDisplayFrom.Text = NewDataTag.displayFrom;
                    }

                    if (NewDataTag.thingsToInherit.ContainsKey( "displayTo" ))
                    {
                        txtDisplayTo.Text = "Copied From : " + NewDataTag.thingsToInherit["displayTo"];
                        txtDisplayTo.IsEnabled = false;
                    }
                    else
                    {
                        txtDisplayTo.Text = NewDataTag.displayTo;
                    }
                }
                else
                {
                    txtDataFrom.Text = NewDataTag.dataFrom;
                    txtDataTo.Text = NewDataTag.dataTo;
                    txtDisplayFrom.Text = NewDataTag.displayFrom;
                    txtDisplayTo.Text = NewDataTag.displayTo;
                }

                txtMinimumValue.Text = NewDataTag.minValue;
                txtMaximumValue.Text = NewDataTag.maxValue;
                txtDigitsBeforeDecimal.Text = NewDataTag.digitsbeforeDP;
                txtDigitsAfterDecimal.Text = NewDataTag.digitsafterDP;
                txtUnits.Text = NewDataTag.Units;

                txtLabel.Text = NewDataTag.dataLabel;
                txtDescription.Text = NewDataTag.dataDescription;

                cbxFormatType.SelectedIndex = NewDataTag.FormatType;
                cbxDataType.SelectedIndex = NewDataTag.valTypeIndex;
                cbxSignType.SelectedIndex = NewDataTag.signIndex;

                txtLimit.Text = NewDataTag.Limit;
                txtDefault.Text = NewDataTag.Multi_State_Default;
                cbxMatchType.SelectedIndex = NewDataTag.MatchType;

                // Load multistates if tag has some and when we load the content
                if (NewDataTag.multiStates != null)
                {
                    cbxStatesCount.SelectedIndex = NewDataTag.multiStates.Count;

                    ObservableCollection<State> states = new ObservableCollection<State>( );

                    foreach (var state in NewDataTag.multiStates.Select( kv => new State( kv.Key, kv.Value[0], kv.Value[1] ) ))
                    {
                        states.Add( state );
                    }

                    dgrStates.DataContext = states;
                    dgrStates.ItemsSource = states;
                }

                cbxStatesCount.SelectionChanged += cbxStatesCount_SelectionChanged;
                if (NewDataTag.sourceAddress.Length > 4)
                {
                    NewDataTag.sourceAddress = System.Convert.ToInt16( NewDataTag.sourceAddress.Remove( 0, NewDataTag.sourceAddress.Length - 4 ) ).ToString( );
                }
                switch (NewDataTag.scaling)
                {
                    case "Do Not Scale":
                        cbxScaleType.SelectedIndex = 0;
                        break;
                    case "Scale to Integer":
                        cbxScaleType.SelectedIndex = 1;
                        break;
                    case "Scale to Floating Point":
                        cbxScaleType.SelectedIndex = 2;
                        break;
                }

                switch (NewDataTag.signMode)
                {
                    case "Unsigned":
                        cbxSignMode.SelectedIndex = 0;
                        break;
                    case "Soft Sign":
                        cbxSignMode.SelectedIndex = 1;
                        break;
                    case "Hard Sign":
                        cbxSignMode.SelectedIndex = 2;
                        break;
                }

                txtManualModbusAddress.Text = NewDataTag.sourceAddress;

                switch (NewDataTag.addressMode)
                {
                    case "F(x)":
                        cbxModbusAddressType.SelectedIndex = 0;
                        break;
                    case "History":
                        cbxModbusAddressType.SelectedIndex = 1;
                        break;
                    case "Other":
                        cbxModbusAddressType.SelectedIndex = 2;
                        break;
                    case "Manual":
                        cbxModbusAddressType.SelectedIndex = 3;
                        break;
                    default:
                        cbxModbusAddressType.SelectedIndex = 3;
                        break;
                }
            }
            else
            {
                gbxScaling.Visibility = Visibility.Collapsed;
                gbxNumericFormatting.Visibility = Visibility.Collapsed;
                gbxMultiState.Visibility = Visibility.Collapsed;
                gbxDiscreteFormating.Visibility = Visibility.Visible;
                gbxSignType.Visibility = Visibility.Collapsed;

                cbxFormatType.IsEnabled = false;
                cbxDataType.IsEnabled = false;

                txtTagName.Text = NewDataTag.DisplayName;

                cbxAccess.Items.Add( "Read Only" );
                cbxAccess.Items.Add( "Read and Write" );

                if (NewDataTag.access == "Read and Write")
                {
                    cbxAccess.SelectedIndex = 1;
                }
                else
                {
                    cbxAccess.SelectedIndex = 0;
                }

                txtLabel.Text = NewDataTag.dataLabel;
                txtDescription.Text = NewDataTag.dataDescription;
                txtOnState.Text = NewDataTag.OnState;
                txtOffState.Text = NewDataTag.OffState;

                if (NewDataTag.sourceAddress.Length > 4)
                {
                    NewDataTag.sourceAddress = System.Convert.ToInt16( NewDataTag.sourceAddress.Remove( 0, NewDataTag.sourceAddress.Length - 4 ) ).ToString( );
                }
                txtManualModbusAddress.Text = NewDataTag.sourceAddress;

                switch (NewDataTag.addressMode)
                {
                    case "F(x)":
                        cbxModbusAddressType.SelectedIndex = 0;
                        break;
                    case "History":
                        cbxModbusAddressType.SelectedIndex = 1;
                        break;
                    case "Other":
                        cbxModbusAddressType.SelectedIndex = 2;
                        break;
                    case "Manual":
                        cbxModbusAddressType.SelectedIndex = 3;
                        break;
                    default:
                        cbxModbusAddressType.SelectedIndex = 3;
                        break;
                }
            }

            _newConnection = false;
            txtComments.Text = NewDataTag.TagBlock.Comments;
        }



        /// <summary>
        /// Space does not raise PreviewTextInput in a WPF TextBox, so this key-down filter is what
        /// keeps it out of the name. Navigation keys, Tab, Home, End, Return, Back, Delete and anything
        /// pressed with Ctrl held pass through, so copy and paste keep working.
        /// </summary>
        private void Text1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return ||
                e.Key == Key.Back ||
                e.Key == Key.Left ||
                e.Key == Key.Down ||
                e.Key == Key.Right ||
                e.Key == Key.Up ||
                e.Key == Key.Delete ||
                e.Key == Key.LeftCtrl ||
                e.Key == Key.Tab || e.Key == Key.Home || e.Key == Key.End ||
                (Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                // allow stuff
            }
            else
            {
                if (GetCharFromKey( e.Key ) == ' ')
                {
                    e.Handled = true;
                    return;
                }
                e.Handled = !IsTextAllowed( GetCharFromKey( e.Key ).ToString( ) );
            }
        }

        /// <summary>
        /// Makes the grid's row count match the chosen count. Going from 3 rows to 5 adds rows
        /// numbered 4 and 5 with empty data and text; going from 3 to 1 removes from the end,
        /// indexes 2 then 1. Equal counts change nothing. Any exception is reported in a message
        /// box instead of propagating.
        /// </summary>
        private void cbxStatesCount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Ensures an ObservableCollection exists, so the type test below succeeds even
                // before any states were loaded.
                if ((dgrStates.DataContext == null) || (dgrStates.ItemsSource == null))
                {
                    ObservableCollection<State> states = new ObservableCollection<State>( );
                    dgrStates.DataContext = states;
                    dgrStates.ItemsSource = states;
                }

                if (int.TryParse( cbxStatesCount.SelectedValue.ToString(), out int rowCount ))
                {
                    if (dgrStates.DataContext is ObservableCollection<State> states)
                    {
                        if (rowCount > states.Count)
                        {
                            for (var i = states.Count + 1; i <= rowCount; i++)
                            {
                                states.Add( new State( i, string.Empty, string.Empty ) );
                            }
                        }
                        if (rowCount < states.Count)
                        {
                            for (var i = states.Count - 1; i >= rowCount; i--)
                            {
                                states.RemoveAt( i );
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show( "An error occurred manipulating the tags states", "Multi-State Error" );
            }
        }

        /// <summary>
        /// Index 0 shows numeric formatting and disables state import and export. Index 1 shows the
        /// multi-state group and enables them.
        /// </summary>
        private void cbxFormatType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (cbxFormatType.SelectedIndex)
            {
                case 0://Numeric
                    muiImportStates.IsEnabled = false;
                    muiExportStates.IsEnabled = false;
                    gbxMultiState.Visibility = Visibility.Collapsed;
                    gbxNumericFormatting.Visibility = Visibility.Visible;
                    break;
                case 1://Multi-State
                    // Import and export act only when the grid's DataContext is an
                    // ObservableCollection<State>, so one is created here on first switch to
                    // multi-state.
                    if (dgrStates.DataContext == null)
                    {
                        ObservableCollection<State> states = new ObservableCollection<State>( );
                        dgrStates.DataContext = states;
                        dgrStates.ItemsSource = states;
                    }
                    muiImportStates.IsEnabled = true;
                    muiExportStates.IsEnabled = true;
                    gbxNumericFormatting.Visibility = Visibility.Collapsed;
                    gbxMultiState.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// The sign choice applies only to integers, so the sign group is hidden for floating
        /// point, index 2.
        /// </summary>
        private void cbxDataType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (cbxDataType.SelectedIndex)
            {
                case 0://16-bit integer
                    gbxSignType.Visibility = Visibility.Visible;
                    break;
                case 1://32-bit Integer
                    gbxSignType.Visibility = Visibility.Visible;
                    break;
                case 2://Floating point
                    gbxSignType.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Typed text reaching the name box is kept only if every character is a letter, digit,
        /// underscore or dot.
        /// </summary>
        private void Addr_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed( e.Text );
        }

        /// <summary>
        /// Escape closes without setting DialogResult. Ctrl+Enter does the same as the OK button;
        /// Control must be the only modifier held.
        /// </summary>
        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close( );
            }

            if ((e.KeyboardDevice.Modifiers == ModifierKeys.Control) && (e.Key == Key.Return))
            {
                ConfirmChangesAndClose( );
            }
        }

        /// <summary>
        /// Win32 call that translates a virtual key and scan code into characters using the given
        /// 256-byte keyboard state. It returns the number of characters written, 0 for none, or a
        /// negative value for a dead key.
        /// </summary>
        [DllImport( "user32.dll" )]
        public static extern int ToUnicode(
            uint wVirtKey,
            uint wScanCode,
            byte[ ] lpKeyState,
            [Out, MarshalAs( UnmanagedType.LPWStr )]
            StringBuilder pwszBuff,
            int cchBuff,
            uint wFlags );

        /// <summary>
        /// Fills the 256-byte array with the current state of every virtual key, so ToUnicode sees
        /// Shift and Caps Lock.
        /// </summary>
        [DllImport( "user32.dll" )]
        public static extern bool GetKeyboardState(byte[ ] lpKeyState);

        /// <summary>
        /// Win32 conversion between virtual keys, scan codes and characters. The direction is
        /// picked by MapType.
        /// </summary>
        [DllImport( "user32.dll" )]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        private void K_Button_Click(object sender, RoutedEventArgs e)
        {
            ConfirmChangesAndClose( );
        }

        /// <summary>
        /// One row of the multi-state grid. Number is fixed at creation and becomes the key in the
        /// tag's multiStates dictionary, while Data and Text can be edited through the grid.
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

        /// <summary>
        /// The uMapType values accepted by MapVirtualKey. Only MAPVK_VK_TO_VSC is used here, to get
        /// the scan code for ToUnicode.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }

        /// <summary>
        /// Replaces the grid's states with the contents of a tab-separated text file chosen by the
        /// user. Any failure while reading or parsing is caught and shown as an "Import Error"
        /// message.
        /// </summary>
        private void importStates_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog { Filter = "Text (*.txt)|*.txt|All Files (*.*)|*.*" };
                if (openFileDialog.ShowDialog( ) == true)
                {
                    List<string> lines = File.ReadAllLines( openFileDialog.FileName ).ToList( );

                    if (lines.Count > 0)
                    {
                        // The header only needs to begin with "Data" and end with "Text", which
                        // the header written by exportStates_Click satisfies.
                        if (lines.First( ).StartsWith( "Data" ) && lines.First( ).EndsWith( "Text" ))
                        {
                            // Each later line is split on tabs. Field 0 becomes Data, and field 1
                            // loses its first and last characters, so 5, a tab and "Running" in
                            // quotes yields Data "5" and Text Running. Rows are numbered 1, 2, 3
                            // by line order. A line with no tab, or an empty second field, throws
                            // and ends the import.
                            List<State> states = lines.Skip( 1 )
                                .Select( line => line.Split( '\t' ) )
                                .Select( ( stateData, index ) =>
                                    new State( index + 1, stateData[ 0 ], stateData[ 1 ].Remove( stateData[ 1 ].Length - 1, 1 ).Remove( 0, 1 ) ) )
                                .ToList( );

                            // The parsed list is complete before Clear runs, so a parse error
                            // leaves the existing rows untouched.
                            if (dgrStates.DataContext is ObservableCollection<State> multiStates)
                            {
                                multiStates.Clear( );

                                foreach (State state in states)
                                {
                                    multiStates.Add( state );
                                }

                                // Brings the count box in line with the imported rows. Counts
                                // match, so the count handler adds or removes nothing.
                                cbxStatesCount.SelectedIndex = multiStates.Count;
                            }
                        }
                        else
                        {
                            MessageBox.Show( "The file opened did not contain the proper header required by a Multi-States file", "Format Error" );
                        }
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show( "An error occurred importing the Multi-States file", "Import Error" );
            }
        }

        /// <summary>
        /// Writes the grid's states to a chosen text file in the same layout importStates_Click
        /// reads. If the grid has no state collection, no dialog opens.
        /// </summary>
        private void exportStates_Click(object sender, RoutedEventArgs e)
        {
            List<string> lines = new List<string>
            {
                "Data    Text"
            };


            if (dgrStates.DataContext is ObservableCollection<State> multiStates)
            {
                // Rows go out in Number order, one per line: Data, a tab, then Text wrapped in
                // double quotes. For example, row 1 with data "0" and text Off writes 0, a tab,
                // and "Off" in quotes.
                foreach (State state in multiStates.OrderBy( state => state.Number ))
                {
                    string line = string.Empty;
                    line += state.Data + "\t";
                    line += "\"" + state.Text + "\"";
                    lines.Add( line );
                }

                var openFile = new SaveFileDialog { Filter = "Files (*.txt)|*.txt|All Files (*.*)|*.*" };
                if (openFile.ShowDialog( ) == true)
                {
                    File.WriteAllLines( openFile.FileName, lines );
                }
            }
        }

        /// <summary>
        /// Rejects text that contains any character outside a–z, A–Z, 0–9, underscore and dot.
        /// "Pump_1.in" passes, while "Pump-1" fails on the hyphen. An empty string passes.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            Regex regex = new Regex( "[^a-zA-Z0-9_.]+" );
            return !regex.IsMatch( text );
        }

        /// <summary>
        /// Returns the character the key would type under the current keyboard state, so Shift+A
        /// gives 'A'. Keys that produce no character, and dead keys, return a space, which
        /// Text1_PreviewKeyDown then swallows.
        /// </summary>
        private static char GetCharFromKey(Key key)
        {
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey( key );
            // ToUnicode needs the whole 256-entry key state to apply Shift and Caps Lock.
            byte[ ] keyboardState = new byte[ 256 ];
            GetKeyboardState( keyboardState );
            uint scanCode = MapVirtualKey( (uint)virtualKey, DataTagPage.MapType.MAPVK_VK_TO_VSC );

            // A two-character buffer. Only the first character ToUnicode writes is used.
            StringBuilder stringBuilder = new StringBuilder( 2 );
            switch (ToUnicode( (uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0 ))
            {   // if the key could not be mapped (buffer == 0), use a whitespace since the unmapped key may have a symbol
                //VK_SOMETHING http://msdn.microsoft.com/en-us/library/windows/desktop/dd375731(v=vs.85).aspx

            case -1:
                break;
            case 0:
                break;
            default:
                ch = stringBuilder[ 0 ];   // the actual character
                break;
            }

            return ch;
        }

        /// <summary>
        /// Writes every control back into NewDataTag and updates the Modbus address maps, the
        /// connection arrows and the tag block's size. It closes with DialogResult true unless a
        /// manual address collided with another block.
        /// </summary>
        private void ConfirmChangesAndClose()
        {
            // Cleared only by a manual-address collision. In that case the other writes below
            // still go into the tag, CreateTag still runs, and only the close is skipped.
            var isConfirmed = true;


            NewDataTag.DisplayName = txtTagName.Text;
            NewDataTag.access = cbxAccess.Text;

            // Every connection on each collected connector gets a source arrow for "Read and
            // Write", and none for any other access text.
            if (NewDataTag.access == "Read and Write")
            {
                foreach (Connector con in _connectors)
                {
                    foreach (Connection connection in con.conVMod.ConnectionsLt)
                    {
                        connection.connVMod.SourceArrowSymbolAS = ArrowSymbol.Arrow;
                    }
                }
            }
            else
            {
                foreach (Connector con in _connectors)
                {
                    foreach (Connection connection in con.conVMod.ConnectionsLt)
                    {
                        connection.connVMod.SourceArrowSymbolAS = ArrowSymbol.None;
                    }
                }
            }

            NewDataTag.blockInput = _blockInput;

            // Discreet Parameters ==========================================>>>>>
            NewDataTag.OnState = txtOnState.Text;
            NewDataTag.OffState = txtOffState.Text;

            //Address Mode
            if (txtManualModbusAddress.Text.Length > 4)
            {
                txtManualModbusAddress.Text = System.Convert.ToInt16( txtManualModbusAddress.Text.Remove( 0, txtManualModbusAddress.Text.Length - 4 ) ).ToString( );
                NewDataTag.sourceAddress = txtManualModbusAddress.Text;
            }
            // Register value types keep their addresses in usedRegs and discrete types keep theirs
            // in usedCoils; the two switches are otherwise the same.
            if (NewDataTag.valueType == "register" || NewDataTag.valueType == "SINT16" || NewDataTag.valueType == "SINT32" || NewDataTag.valueType == "UINT16" ||
                NewDataTag.valueType == "UINT32")
            {
                // For F(x), History and Other, the block gives up its reservation at its previous
                // sourceAddress, if the map holds the box's address and the previous address
                // belongs to this block. No new address is reserved in these modes.
                switch (cbxModbusAddressType.SelectedIndex)
                {
                    case 0: //F(x)
                        NewDataTag.addressMode = "F(x)";
                        if (_designerCanvas.canVMod.MDBUSLINK.usedRegs.ContainsKey( System.Convert.ToInt16( txtManualModbusAddress.Text ) ))
                        {
                            if ((NewDataTag.sourceAddress != null) &&
                                _designerCanvas.canVMod.MDBUSLINK.usedRegs[ System.Convert.ToInt16( NewDataTag.sourceAddress ) ] == _sinkBlocktoTag)
                            {
                                _designerCanvas.canVMod.MDBUSLINK.usedRegs.Remove( System.Convert.ToInt16( NewDataTag.sourceAddress ) );
                            }
                        }
                        break;
                    case 1: //History
                        NewDataTag.addressMode = "History";
                        if (_designerCanvas.canVMod.MDBUSLINK.usedRegs.ContainsKey( System.Convert.ToInt16( txtManualModbusAddress.Text ) ))
                        {
                            if ((NewDataTag.sourceAddress != null) &&
                                _designerCanvas.canVMod.MDBUSLINK.usedRegs[ System.Convert.ToInt16( NewDataTag.sourceAddress ) ] == _sinkBlocktoTag)
                            {
                                _designerCanvas.canVMod.MDBUSLINK.usedRegs.Remove( System.Convert.ToInt16( NewDataTag.sourceAddress ) );
                            }
                        }
                        break;
                    case 2: //other
                        NewDataTag.addressMode = "Other";
                        if (_designerCanvas.canVMod.MDBUSLINK.usedRegs.ContainsKey( System.Convert.ToInt16( txtManualModbusAddress.Text ) ))
                        {
                            if ((NewDataTag.sourceAddress != null) &&
                                _designerCanvas.canVMod.MDBUSLINK.usedRegs[ System.Convert.ToInt16( NewDataTag.sourceAddress ) ] == _sinkBlocktoTag)
                            {
                                _designerCanvas.canVMod.MDBUSLINK.usedRegs.Remove( System.Convert.ToInt16( NewDataTag.sourceAddress ) );
                            }
                        }
                        break;
                    // Manual first frees the block's old address, then reserves the typed one. A
                    // tag at 12 moved to a free 15 drops 12 and adds 15 for this block. If another
                    // block owns 15, a warning is shown and the box gets the next free register.
                    // If this block already owns 15, nothing changes.
                    case 3: //Manual
                        NewDataTag.addressMode = "Manual";
                        if (_designerCanvas.canVMod.MDBUSLINK.usedRegs.ContainsKey( System.Convert.ToInt16( txtManualModbusAddress.Text ) ))
                        {
                            if ((NewDataTag.sourceAddress != null) &&
                                _designerCanvas.canVMod.MDBUSLINK.usedRegs[ System.Convert.ToInt16( NewDataTag.sourceAddress ) ] == _sinkBlocktoTag)
                            {
                                _designerCanvas.canVMod.MDBUSLINK.usedRegs.Remove( System.Convert.ToInt16( NewDataTag.sourceAddress ) );
                            }
                        }
                        if (!_designerCanvas.canVMod.MDBUSLINK.usedRegs.ContainsKey( System.Convert.ToInt16( txtManualModbusAddress.Text ) ))
                        {
                            _designerCanvas.canVMod.MDBUSLINK.usedRegs.Add( System.Convert.ToInt16( txtManualModbusAddress.Text ), _sinkBlocktoTag );
                            NewDataTag.sourceAddress = txtManualModbusAddress.Text;
                        }
                        else if (_designerCanvas.canVMod.MDBUSLINK.usedRegs[ System.Convert.ToInt16( txtManualModbusAddress.Text ) ] != _sinkBlocktoTag)
                        {
                            MessageBox.Show( this, "Modbus address already in use, choose another", "Repeat Modbus address", MessageBoxButton.OK );
                            txtManualModbusAddress.Text = _designerCanvas.canVMod.MDBUSLINK.findnextavailableRegister( ).ToString( );
                            isConfirmed = false;
                        }
                        break;
                    default:
                        NewDataTag.addressMode = "Other";
                        if (_designerCanvas.canVMod.MDBUSLINK.usedRegs.ContainsKey( System.Convert.ToInt16( txtManualModbusAddress.Text ) ))
                        {
                            if ((NewDataTag.sourceAddress != null) &&
                                _designerCanvas.canVMod.MDBUSLINK.usedRegs[ System.Convert.ToInt16( NewDataTag.sourceAddress ) ] == _sinkBlocktoTag)
                            {
                                _designerCanvas.canVMod.MDBUSLINK.usedRegs.Remove( System.Convert.ToInt16( NewDataTag.sourceAddress ) );
                            }
                        }
                        break;
                }
            }
            else
            {
                switch (cbxModbusAddressType.SelectedIndex)
                {
                    case 0: //F(x)
                        NewDataTag.addressMode = "F(x)";
                        if (_designerCanvas.canVMod.MDBUSLINK.usedCoils.ContainsKey( System.Convert.ToInt16( txtManualModbusAddress.Text ) ))
                        {
                            if ((NewDataTag.sourceAddress != null) &&
                                _designerCanvas.canVMod.MDBUSLINK.usedCoils[ System.Convert.ToInt16( NewDataTag.sourceAddress ) ] == _sinkBlocktoTag)
                            {
                                _designerCanvas.canVMod.MDBUSLINK.usedCoils.Remove( System.Convert.ToInt16( NewDataTag.sourceAddress ) );
                            }
                        }
                        break;
                    case 1: //History
                        NewDataTag.addressMode = "History";
                        if (_designerCanvas.canVMod.MDBUSLINK.usedCoils.ContainsKey( System.Convert.ToInt16( txtManualModbusAddress.Text ) ))
                        {
                            if ((NewDataTag.sourceAddress != null) &&
                                _designerCanvas.canVMod.MDBUSLINK.usedCoils[ System.Convert.ToInt16( NewDataTag.sourceAddress ) ] == _sinkBlocktoTag)
                            {
                                _designerCanvas.canVMod.MDBUSLINK.usedCoils.Remove( System.Convert.ToInt16( NewDataTag.sourceAddress ) );
                            }
                        }
                        break;
                    case 2: //other
                        NewDataTag.addressMode = "Other";
                        if (_designerCanvas.canVMod.MDBUSLINK.usedCoils.ContainsKey( System.Convert.ToInt16( txtManualModbusAddress.Text ) ))
                        {
                            if ((NewDataTag.sourceAddress != null) &&
                                _designerCanvas.canVMod.MDBUSLINK.usedCoils[ System.Convert.ToInt16( NewDataTag.sourceAddress ) ] == _sinkBlocktoTag)
                            {
                                _designerCanvas.canVMod.MDBUSLINK.usedCoils.Remove( System.Convert.ToInt16( NewDataTag.sourceAddress ) );
                            }
                        }
                        break;
                    case 3: //manual
                        NewDataTag.addressMode = "Manual";
                        if (_designerCanvas.canVMod.MDBUSLINK.usedCoils.ContainsKey( System.Convert.ToInt16( txtManualModbusAddress.Text ) ))
                        {
                            if ((NewDataTag.sourceAddress != null) &&
                                _designerCanvas.canVMod.MDBUSLINK.usedCoils[ System.Convert.ToInt16( NewDataTag.sourceAddress ) ] == _sinkBlocktoTag)
                            {
                                _designerCanvas.canVMod.MDBUSLINK.usedCoils.Remove( System.Convert.ToInt16( NewDataTag.sourceAddress ) );
                            }
                        }
                        if (!_designerCanvas.canVMod.MDBUSLINK.usedCoils.ContainsKey( System.Convert.ToInt16( txtManualModbusAddress.Text ) ))
                        {
                            _designerCanvas.canVMod.MDBUSLINK.usedCoils.Add( System.Convert.ToInt16( txtManualModbusAddress.Text ), _sinkBlocktoTag );
                            NewDataTag.sourceAddress = txtManualModbusAddress.Text;
                        }
                        else if (_designerCanvas.canVMod.MDBUSLINK.usedCoils[ System.Convert.ToInt16( txtManualModbusAddress.Text ) ] != _sinkBlocktoTag)
                        {
                            MessageBox.Show( this, "Modbus address already in use, choose another", "Repeat Modbus address", MessageBoxButton.OK );
                            txtManualModbusAddress.Text = _designerCanvas.canVMod.MDBUSLINK.findnextavailableCoil( ).ToString( );
                            isConfirmed = false;
                        }
                        break;
                    default:
                        NewDataTag.addressMode = "Other";
                        if (_designerCanvas.canVMod.MDBUSLINK.usedCoils.ContainsKey( System.Convert.ToInt16( txtManualModbusAddress.Text ) ))
                        {
                            if ((NewDataTag.sourceAddress != null) &&
                                _designerCanvas.canVMod.MDBUSLINK.usedCoils[ System.Convert.ToInt16( NewDataTag.sourceAddress ) ] == _sinkBlocktoTag)
                            {
                                _designerCanvas.canVMod.MDBUSLINK.usedCoils.Remove( System.Convert.ToInt16( NewDataTag.sourceAddress ) );
                            }
                        }
                        break;
                }
            }

            // Bounds named in thingsToInherit are left untouched. Each other bound is copied from
            // its box, and any ASCII letter in the text, such as "TankMax" but not "100", sets
            // referencing to true. Nothing here sets referencing back to false.
            if (NewDataTag.thingsToInherit != null)
            {
                if (!NewDataTag.thingsToInherit.ContainsKey( "dataFrom" )) //No Inheritance
                {
                    if (Regex.Matches( txtDataFrom.Text, "[a-zA-Z]" ).Count <= 0)
                    {
                        NewDataTag.dataFrom = txtDataFrom.Text;
                    }
                    else
                    {
                        NewDataTag.referencing = true;
                        NewDataTag.dataFrom = txtDataFrom.Text;
                    }
                }
                if (!NewDataTag.thingsToInherit.ContainsKey( "dataTo" )) //No Inheritance
                {
                    if (Regex.Matches( txtDataTo.Text, "[a-zA-Z]" ).Count <= 0)
                    {
                        NewDataTag.dataTo = txtDataTo.Text;
                    }
                    else
                    {
                        NewDataTag.referencing = true;
                        NewDataTag.dataTo = txtDataTo.Text;
                    }
                }
                if (!NewDataTag.thingsToInherit.ContainsKey( "displayFrom" )) //No Inheritance
                {
                    if (Regex.Matches( txtDisplayFrom.Text, "[a-zA-Z]" ).Count <= 0)
                    {
                        NewDataTag.displayFrom = txtDisplayFrom.Text;
                    }
                    else
                    {
                        NewDataTag.referencing = true;
                        NewDataTag.displayFrom = txtDisplayFrom.Text;
                    }
                }
                if (!NewDataTag.thingsToInherit.ContainsKey( "displayTo" )) //No Inheritance
                {
                    if (Regex.Matches( txtDisplayTo.Text, "[a-zA-Z]" ).Count <= 0)
                    {
                        NewDataTag.displayTo = txtDisplayTo.Text;
                    }
                    else
                    {
                        NewDataTag.referencing = true;
                        NewDataTag.displayTo = txtDisplayTo.Text;
                    }
                }
            }
            else
            {
                if (Regex.Matches( txtDataFrom.Text, "[a-zA-Z]" ).Count <= 0)
                {
                    NewDataTag.dataFrom = txtDataFrom.Text;
                }
                else
                {
                    NewDataTag.referencing = true;
                    NewDataTag.dataFrom = txtDataFrom.Text;
                }

                if (Regex.Matches( txtDataTo.Text, "[a-zA-Z]" ).Count <= 0)
                {
                    NewDataTag.dataTo = txtDataTo.Text;
                }
                else
                {
                    NewDataTag.referencing = true;
                    NewDataTag.dataTo = txtDataTo.Text;
                }

                if (Regex.Matches( txtDisplayFrom.Text, "[a-zA-Z]" ).Count <= 0)
                {
                    NewDataTag.displayFrom = txtDisplayFrom.Text;
                }
                else
                {
                    NewDataTag.referencing = true;
                    NewDataTag.displayFrom = txtDisplayFrom.Text;
                }

                if (Regex.Matches( txtDisplayTo.Text, "[a-zA-Z]" ).Count <= 0)
                {
                    NewDataTag.displayTo = txtDisplayTo.Text;
                }
                else
                {
                    NewDataTag.referencing = true;
                    NewDataTag.displayTo = txtDisplayTo.Text;
                }
            }
            // Register Parameters ==========================================>>>>>

            if (NewDataTag.valueType == "register" || NewDataTag.valueType == "SINT16" || NewDataTag.valueType == "SINT32" || NewDataTag.valueType == "UINT16" ||
                NewDataTag.valueType == "UINT32")
            {
                // Stores the combo indexes as they are, so reopening the dialog restores the same
                // selections.
                NewDataTag.FormatType = cbxFormatType.SelectedIndex;

                NewDataTag.valTypeIndex = cbxDataType.SelectedIndex;
                NewDataTag.signIndex = cbxSignType.SelectedIndex;

                switch (cbxDataType.SelectedIndex)
                {
                    case 0://16-bit integer
                        break;
                    case 1://32-bit integer
                        // 32-bit integers and floats take two registers, so the next address goes
                        // to handle32bitRequest with the block. An address of 12 passes 13.
                        _designerCanvas.canVMod.MDBUSLINK.handle32bitRequest( System.Convert.ToInt16( txtManualModbusAddress.Text ) + 1, _sinkBlocktoTag );
                        break;
                    case 2://Floating Point
                        _designerCanvas.canVMod.MDBUSLINK.handle32bitRequest( System.Convert.ToInt16( txtManualModbusAddress.Text ) + 1, _sinkBlocktoTag );
                        break;
                }
            }

            NewDataTag.Limit = txtLimit.Text;
            NewDataTag.Multi_State_Default = txtDefault.Text;
            NewDataTag.MatchType = cbxMatchType.SelectedIndex;
            // Always yields a dictionary, empty when the grid has no rows, so a reopened tag runs
            // the state-loading code with a count of 0.
            NewDataTag.multiStates = GetMultiStates( );

            NewDataTag.minValue = txtMinimumValue.Text;
            NewDataTag.maxValue = txtMaximumValue.Text;
            NewDataTag.digitsbeforeDP = txtDigitsBeforeDecimal.Text;
            NewDataTag.digitsafterDP = txtDigitsAfterDecimal.Text;
            NewDataTag.Units = txtUnits.Text;

            NewDataTag.dataLabel = txtLabel.Text;
            NewDataTag.dataDescription = txtDescription.Text;

            // Always overwrites sourceAddress with the box. After a collision the box holds the
            // suggested free address, and that value is stored.
            NewDataTag.sourceAddress = txtManualModbusAddress.Text;


            NewDataTag.TagNode = _designerCanvas.canVMod.Node;

            // PageTag is the same object as NewDataTag, so CreateTag sees all the values written
            // above.
            PageTag = NewDataTag;
            PageTag.CreateTag( );

            // Only the new-connection constructor sets ValueType, so only that path attaches the
            // tag to the block and sets its valType.
            if (_newConnection)
            {
                _sinkBlocktoTag.dt = PageTag;
                _sinkBlocktoTag.valType = ValueType;
            }

            // Resize TextBlock to fit ==========================================>>>>>
            var sinkTextBox = (Border)_sinkBlocktoTag.Content;
            var text1 = (TextBlock)sinkTextBox.Child;
            text1.VerticalAlignment = VerticalAlignment.Center;

            var formattedText = new FormattedText(
                text1.Text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface( text1.FontFamily, text1.FontStyle, text1.FontWeight, text1.FontStretch ),
                text1.FontSize,
                Brushes.Black );
            Size size = new Size( formattedText.Width, formattedText.Height );

            // The border grows in 20-unit steps with at least one step of slack. A text width of
            // 47.3 rounds to 47, and 47 / 20 + 1 gives 3, so the border is 65 wide. Widths under
            // 20 are raised to 20, giving 20 / 20 + 1 = 2 steps and 45 wide.
            if (formattedText.Width < 20)
            {
                size.Width = 20;

            }
            int gridMod = System.Convert.ToInt32( size.Width ) / 20;
            gridMod++;

            text1.Width = size.Width;
            text1.Height = size.Height;
            text1.Margin = new Thickness( 0 );

            sinkTextBox.Width = 20*gridMod+5;// This gives the desired connector gap
            sinkTextBox.Height = 20 + 5; // This gives the desired connector gap
            sinkTextBox.Margin = new Thickness( 0 );

            _sinkBlocktoTag.Width = sinkTextBox.Width;
            _sinkBlocktoTag.Height = sinkTextBox.Height;
            _sinkBlocktoTag.updateToolTip( );

            // Resize TextBlock to fit ==========================================<<<<<
            NewDataTag.TagBlock.Comments = txtComments.Text;
            // Stores scaling and sign mode as the text the constructors switch on. A box with no
            // selection leaves the stored value unchanged.
            switch (cbxScaleType.SelectedIndex)
            {
                case 0:
                    NewDataTag.scaling = "Do Not Scale";
                    break;
                case 1:
                    NewDataTag.scaling = "Scale to Integer";
                    break;
                case 2:
                    NewDataTag.scaling = "Scale to Floating Point";
                    break;
            }

            switch (cbxSignMode.SelectedIndex)
            {
                case 0:
                    NewDataTag.signMode = "Unsigned";
                    break;
                case 1:
                    NewDataTag.signMode = "Soft Sign";
                    break;
                case 2:
                    NewDataTag.signMode = "Hard Sign";
                    break;
            }

            NewDataTag.OffPageable = true;
            // Runs the controller's node-manager check only when the node manager for the current
            // target has at least one node.
            if ((_designerCanvas.canVMod.TargetController == ControllerType.PCC4) && (_designerCanvas.canVMod.pcc4NMtoUse.Nodes.Count > 0))
            {
                _designerCanvas.canVMod.pcc4NMtoUse.quickCheck( );
            }
            if ((_designerCanvas.canVMod.TargetController == ControllerType.FSC) && (_designerCanvas.canVMod.fscNMtoUse.Nodes.Count > 0))
            {
                _designerCanvas.canVMod.fscNMtoUse.QuickCheck( );
            }

            if (isConfirmed)
            {
                DialogResult = true;
                Close( );
            }
        }

        /// <summary>
        /// Builds the multiStates dictionary from the grid: the row Number is the key, and the
        /// value is the array of Data then Text. If the grid has no state collection, the
        /// dictionary is empty.
        /// </summary>
        private Dictionary<int, string[ ]> GetMultiStates()
        {
            Dictionary<int, string[ ]> states = new Dictionary<int, string[ ]>( );
            if (dgrStates.DataContext is ObservableCollection<State> observableStates)
                foreach (var state in observableStates)
                {
                    states.Add( state.Number, new string[2] { state.Data, state.Text } );
                }
            return states;
        }
    }
}
