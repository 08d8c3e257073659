/*
 * Dialog for creating or editing the alarm tag carried by an item on a designer canvas, and for
 * reserving the Modbus coil address that item uses. One constructor builds a fresh Tag for a
 * connection just drawn, taking its value type from the block pin or from the source item. The
 * other two load an existing Tag into the form, and the last of them also moves the tag onto the
 * non-block end of a connection. The event-mode combos reshape the trigger lists, and a key filter
 * plus a text filter keep the tag name to letters, digits, underscore and period. OK or Ctrl+Enter
 * runs confChangesAndClose, which copies the form into the Tag, updates connection arrows and the
 * node manager's usedCoils map, compiles the tag and resizes the canvas item. It closes with
 * DialogResult true only when the address was accepted, and Escape closes without writing
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Text;
using DraveZa_Library;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel.Base;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for AlarmTagPage.xaml
    /// </summary>
    public partial class AlarmTagPage : Window
    {

        private List<Connection> _connections = new List<Connection>();
        /// <summary>
        /// Connectors of the tag's canvas item, filled by GetConnectors in the two edit
        /// constructors; confChangesAndClose walks their connections to set the source arrow. In
        /// the new-connection constructor it stays empty, so no arrows change on that path.
        /// </summary>
        private List<Connector> _connectors = new List<Connector>();

        /// <summary>
        /// Tag being created or edited; the constructors set it and confChangesAndClose writes the
        /// form into it.
        /// </summary>
        public Tag newAT;
        /// <summary>
        /// Set to the same Tag reference as newAT once confChangesAndClose has passed the Int16
        /// address parse, and compiled there.
        /// </summary>
        public Tag thispageTag;

        /// <summary>
        /// Canvas item that carries the tag. Its parent is the canvas, its coil reservations in
        /// usedCoils are matched to this object by reference, and it is resized on confirm.
        /// </summary>
        private DesignerItem sinkBlocktoTag;
        /// <summary>
        /// Canvas holding the item; its canVMod supplies the target controller, both node managers
        /// and the node written into the tag.
        /// </summary>
        private DesignerCanvas.DesignerCanvas dc;
        private ControllerType thisController;

        /// <summary>
        /// Passed in by the caller; confirm copies it to the tag's blockInput and sets OffPageable
        /// to its inverse.
        /// </summary>
        private Boolean BlockInput;
        /// <summary>
        /// Alarm name the tag had when an edit constructor loaded it; stays null for a new tag.
        /// </summary>
        private String previousName = null;
        /// <summary>
        /// True only from the first constructor, and makes confirm attach the tag and value type to
        /// the canvas item.
        /// </summary>
        private Boolean newConnection;

        /// <summary>
        /// Either BIT or register, chosen by the first constructor; confirm writes it to the item's
        /// valType for a new connection.
        /// </summary>
        public String valueType;

        /// <summary>
        /// Win32 keyboard calls that GetCharFromKey uses to turn a key plus the current shift state
        /// into the character it would type.
        /// </summary>
        [DllImport("user32.dll")] public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff, int cchBuff, uint wFlags);
        [DllImport("user32.dll")] public static extern bool GetKeyboardState(byte[] lpKeyState);
        [DllImport("user32.dll")] public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// Translation modes for MapVirtualKey; GetCharFromKey uses only the virtual-key to
        /// scan-code mode.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }

        /// <summary>
        /// Builds a new tag for a connection just drawn between sourceblock and sinkblock, where
        /// inout is the block pin involved. When either end is a Block, the value type comes from
        /// the pin's DefaultTagType; otherwise it comes from the source item's valType. Only BIT or
        /// Bit give BIT and anything else gives register, so a lower-case bit becomes register.
        /// </summary>
        public AlarmTagPage(DesignerItem sourceblock, BlockItem inout, DesignerItem sinkblock, Boolean blockInput, Connection newConn)
        {
            // The dialog is owned by the start window and centred on it.
            App a = App.Instance;
            this.Owner = (Window)a.StartWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            // Preview at window level, so Escape and Ctrl+Enter work whichever control has focus.
            this.PreviewKeyDown += new KeyEventHandler(dgrid_KeyDown);
            // The name box has two filters: typed text goes through IsTextAllowed, and key presses
            // go through Text1_PreviewKeyDown.
            this.txtTagName.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            this.txtTagName.PreviewKeyDown += new KeyEventHandler(Text1_PreviewKeyDown);
            this.txtTagName.Focus();

            // Index 0 is the mode that the event-mode handlers treat as off, emptying and
            // disabling the trigger list.
            this.cbxAlarm1EventMode.SelectedIndex = 0;
            this.cbxAlarm2EventMode.SelectedIndex = 0;
            this.cbxAlarm1EventTrigger.SelectedIndex = 0;
            this.cbxAlarm2EventTrigger.SelectedIndex = 0;
            //Setup read/write options
            List<string> lstRW = new List<String>() { "Read Only", "Read and Write" };
            // The access combo is filled in code; its two strings are the exact values compared
            // with Tag.access here and in confChangesAndClose.
            this.cbxAccess.ItemsSource = lstRW;

            this._connections.Add(newConn);


            // The source item's parent is taken as the canvas; the cast fails if it is anything
            // else.
            dc = (DesignerCanvas.DesignerCanvas)sourceblock.Parent;

            thisController = dc.canVMod.TargetController;

            // Both node managers are read whatever the controller; only the one matching
            // thisController is used below.
            PCCIV_NodeManager thisPCC4NMtoUse = dc.canVMod.pcc4NMtoUse;
            FSCNodeManager thisfscNMtoUse = dc.canVMod.fscNMtoUse;
            if (thisController == ControllerType.PCCIV)
            {
                thisPCC4NMtoUse = dc.canVMod.pcc4NMtoUse;
            }
            if (thisController == ControllerType.FSC)
            {
                thisfscNMtoUse = dc.canVMod.fscNMtoUse;
            }
            // The pin type wins when either end is a Block; only a connection between two
            // non-block items falls back to the source item's valType.
            if (sourceblock.itemType == "Block")
            {
                if ((inout.DefaultTagType == "BIT") || (inout.DefaultTagType == "Bit"))
                {
                    valueType = "BIT";
                }
                else
                {
                    valueType = "register";
                }
            }
            else if (sinkblock.itemType == "Block")
            {
                if ((inout.DefaultTagType == "BIT") || (inout.DefaultTagType == "Bit"))
                {
                    valueType = "BIT";
                }
                else
                {
                    valueType = "register";
                }
            }
            else if ((sourceblock.valType == "BIT") || (sourceblock.valType == "Bit"))
            {
                valueType = "BIT";
            }
            else
            { 
                valueType = "register";
            }

            // The tag is bound to the node manager of the target controller.
            if (thisController == ControllerType.PCCIV)
            {
                newAT = new Tag(valueType, thisPCC4NMtoUse);
            }
            if (thisController == ControllerType.FSC)
            {
                newAT = new Tag(valueType, thisfscNMtoUse);
            }
            // A new tag starts in History address mode, which the switch below maps to address
            // combo index 0.
            newAT.addressMode = "History";

            newAT.digitsafterDP = "0";

            // Conversion settings come from the block pin: internal type and decimal point,
            // default tag type, read divisor and write multiplier.
            if ((sourceblock.itemType == "Block") || (sinkblock.itemType == "Block"))
            {
                #region block manipulation
                newAT.internalType = inout.InternalType;
                newAT.internalDecPt = inout.InternalDecPt;
                newAT.defaultTagDecPt = inout.DefaultTagDecPt;
                newAT.defaultTagType = inout.DefaultTagType;
                newAT.tagReadDivisor = inout.TagReadDivisor;
                newAT.tagWriteMultiplier = inout.TagWriteMultiplier;
                #endregion
            }

            this.BlockInput = blockInput;

            // Only the two exact access strings select a row; any other value leaves the access
            // combo unselected.
            if (newAT.access == "Read Only")
            {
                this.cbxAccess.SelectedIndex = 0;
            }
            else if (newAT.access == "Read and Write")
            {
                this.cbxAccess.SelectedIndex = 1;
            }

            // The combo order is History, Other, Manual; an unknown mode selects index 2, the same
            // as Manual.
            switch (newAT.addressMode)
            {
                case "History":
                    this.cbxModbusAddressType.SelectedIndex = 0;
                    break;
                case "Other":
                    this.cbxModbusAddressType.SelectedIndex = 1;
                    break;
                case "Manual":
                    this.cbxModbusAddressType.SelectedIndex = 2;
                    break;
                default:
                    this.cbxModbusAddressType.SelectedIndex = 2;
                    break;
            }
            // Proposes the next free coil from the controller's Modbus list as the address;
            // confChangesAndClose reserves whatever the box holds on confirm.
            if (thisController == ControllerType.FSC)
            {
                this.txtManualModbusAddress.Text = thisfscNMtoUse.MDBList.findnextavailableCoil().ToString();
            }
            if (thisController == ControllerType.PCCIV)
            {
                this.txtManualModbusAddress.Text = thisPCC4NMtoUse.MDBList.findnextavailableCoil().ToString();
            }
            this.txtOnState.Text = newAT.onState;
            this.txtOffState.Text = newAT.offState;
            this.BlockInput = blockInput;

            // The sink item carries the new tag, and TagBlock points back at it; the edit
            // constructors read TagBlock to find the item and its canvas.
            sinkBlocktoTag = sinkblock;
            newAT.TagBlock = sinkBlocktoTag;
            // New tags start as not field-editable; the checkbox value replaces this on confirm.
            newAT.FieldEditable = false;
            this.newConnection = true;
        }

        /// <summary>
        /// Opens an existing tag for editing. The canvas is found through the tag's TagBlock, and a
        /// missing valueType defaults to BIT on both the tag and its item.
        /// </summary>
        public AlarmTagPage(Tag at, Boolean blockInput)
        {
            App a = App.Instance;
            this.Owner = (Window)a.StartWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            this.PreviewKeyDown += new KeyEventHandler(dgrid_KeyDown);
            this.txtTagName.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            this.txtTagName.PreviewKeyDown += new KeyEventHandler(Text1_PreviewKeyDown);

            this.txtTagName.Focus();

            this.sinkBlocktoTag = at.TagBlock;
            this.dc = (DesignerCanvas.DesignerCanvas)sinkBlocktoTag.Parent;

            if (at.valueType == null)
            {
                at.valueType = "BIT";
            }

            // Keeps the item's valType in step with the tag's value type.
            sinkBlocktoTag.valType = at.valueType;

            this.newAT = at;
            this.BlockInput = blockInput;
            this.previousName = newAT.AlarmName;
            this.txtTagName.Text = newAT.AlarmName;
            this.txtOnState.Text = newAT.onState;
            this.txtOffState.Text = newAT.offState;
            this.txtLabel.Text = newAT.dataLabel;
            this.txtDescription.Text = newAT.dataDescription;
            this.txtAlarm1Enable.Text = newAT.Alarm1Enable;
            this.txtAlarm2Enable.Text = newAT.Alarm2Enable;
            //Setup read/write options
            List<string> lstRW = new List<String>() { "Read Only", "Read and Write" };
            this.cbxAccess.ItemsSource = lstRW;
            // Event-mode items are ComboBoxItems, so their Content text is compared with the
            // stored mode. With no match the selection stays as it was, and a later match
            // overrides an earlier one.
            foreach (ComboBoxItem cboitem in cbxAlarm1EventMode.Items)
            {
                if (cboitem.Content.ToString() == newAT.Alarm1EventMode)
                {
                    this.cbxAlarm1EventMode.SelectedItem = cboitem;
                }
            }
            foreach (ComboBoxItem cboitem in cbxAlarm2EventMode.Items)
            {
                if (cboitem.Content.ToString() == newAT.Alarm2EventMode)
                {
                    this.cbxAlarm2EventMode.SelectedItem = cboitem;
                }
            }
            // Trigger items are plain strings, the kind the event-mode handlers add, so they are
            // matched directly. These loops come after the mode loops, since the trigger lists
            // hold only what the mode handlers have put there.
            foreach (String cboitem in cbxAlarm1EventTrigger.Items)
            {
                if (cboitem.ToString() == newAT.Alarm1Trigger)
                {
                    this.cbxAlarm1EventTrigger.SelectedItem = cboitem;
                }
            }
            foreach (String cboitem in cbxAlarm2EventTrigger.Items)
            {
                if (cboitem.ToString() == newAT.Alarm2Trigger)
                {
                    this.cbxAlarm2EventTrigger.SelectedItem = cboitem;
                }
            }
            if (newAT.FieldEditable == true)
            {
                this.chkFieldEditable.IsChecked = true;
            }
            else
            {
                this.chkFieldEditable.IsChecked = false;
            }

            if (newAT.access == "Read Only")
            {
                this.cbxAccess.SelectedIndex = 0;
            }
            else if (newAT.access == "Read and Write")
            {
                this.cbxAccess.SelectedIndex = 1;
            }
            switch (newAT.addressMode)
            {
                case "History":
                    this.cbxModbusAddressType.SelectedIndex = 0;
                    break;
                case "Other":
                    this.cbxModbusAddressType.SelectedIndex = 1;
                    break;
                case "Manual":
                    this.cbxModbusAddressType.SelectedIndex = 2;
                    break;
                default:
                    this.cbxModbusAddressType.SelectedIndex = 2;
                    break;
            }
            // The stored address is shown as is; confChangesAndClose checks it against usedCoils.
            this.txtManualModbusAddress.Text = newAT.sourceAddress;

            ((DesignerCanvas.DesignerCanvas)this.sinkBlocktoTag.Parent).GetConnectors(this.sinkBlocktoTag, this._connectors);
            // GetConnectors above has filled _connectors for the arrow update. Because
            // newConnection is false, confirm will not reassign the item's at or valType.
            this.newConnection = false;
        }

        /// <summary>
        /// Edits an existing tag while re-linking it to a connection. Besides loading the form like
        /// the two-argument constructor, it copies the block pin's conversion settings and moves
        /// the tag onto whichever end of the connection is not the Block.
        /// </summary>
        public AlarmTagPage(Tag at, Boolean blockInput, BlockItem inout, DesignerItem sourceblock, DesignerItem sinkblock)
        {
            App a = App.Instance;
            this.Owner = (Window)a.StartWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            this.PreviewKeyDown += new KeyEventHandler(dgrid_KeyDown);
            this.txtTagName.PreviewTextInput += new TextCompositionEventHandler(Addr_PreviewTextInput);
            this.txtTagName.PreviewKeyDown += new KeyEventHandler(Text1_PreviewKeyDown);

            this.txtTagName.Focus();

            // dc is taken from the tag's current item, before the re-linking below, and is not
            // updated afterwards.
            this.sinkBlocktoTag = at.TagBlock;
            this.dc = (DesignerCanvas.DesignerCanvas)sinkBlocktoTag.Parent;

            if (at.valueType == null)
            {
                at.valueType = "BIT";
            }

            // This valType update goes to the item the tag held on entry, not to the one chosen
            // below.
            sinkBlocktoTag.valType = at.valueType;

            this.newAT = at;
            this.BlockInput = blockInput;
            this.previousName = newAT.AlarmName;
            this.txtTagName.Text = newAT.AlarmName;
            this.txtOnState.Text = newAT.onState;
            this.txtOffState.Text = newAT.offState;
            this.txtLabel.Text = newAT.dataLabel;
            this.txtDescription.Text = newAT.dataDescription;
            this.txtAlarm1Enable.Text = newAT.Alarm1Enable;
            this.txtAlarm2Enable.Text = newAT.Alarm2Enable;
            //Setup read/write options
            List<string> lstRW = new List<String>() { "Read Only", "Read and Write" };
            this.cbxAccess.ItemsSource = lstRW;

            // Decimal digits are reset to 0 on each re-link.
            newAT.digitsafterDP = "0";

            if ((sourceblock.itemType == "Block") || (sinkblock.itemType == "Block"))
            {
                #region block manipulation
                newAT.internalType = inout.InternalType;
                newAT.internalDecPt = inout.InternalDecPt;
                newAT.defaultTagDecPt = inout.DefaultTagDecPt;
                newAT.defaultTagType = inout.DefaultTagType;
                newAT.tagReadDivisor = inout.TagReadDivisor;
                newAT.tagWriteMultiplier = inout.TagWriteMultiplier;
                #endregion
            }

            // The non-block end becomes the tag's item: for a Block source that is sinkblock, and
            // for a Block sink it is sourceblock. If neither end is a Block, the tag keeps its
            // item.
            if (sourceblock.itemType == "Block")
            {
                sinkBlocktoTag = sinkblock;
                newAT.TagBlock = sinkBlocktoTag;
            }
            else if (sinkblock.itemType == "Block")
            {
                sinkBlocktoTag = sourceblock;
                newAT.TagBlock = sinkBlocktoTag;
            }

            foreach (ComboBoxItem cboitem in cbxAlarm1EventMode.Items)
            {
                if (cboitem.Content.ToString() == newAT.Alarm1EventMode)
                {
                    this.cbxAlarm1EventMode.SelectedItem = cboitem;
                }
            }
            foreach (ComboBoxItem cboitem in cbxAlarm2EventMode.Items)
            {
                if (cboitem.Content.ToString() == newAT.Alarm2EventMode)
                {
                    this.cbxAlarm2EventMode.SelectedItem = cboitem;
                }
            }
            foreach (String cboitem in cbxAlarm1EventTrigger.Items)
            {
                if (cboitem.ToString() == newAT.Alarm1Trigger)
                {
                    this.cbxAlarm1EventTrigger.SelectedItem = cboitem;
                }
            }
            foreach (String cboitem in cbxAlarm2EventTrigger.Items)
            {
                if (cboitem.ToString() == newAT.Alarm2Trigger)
                {
                    this.cbxAlarm2EventTrigger.SelectedItem = cboitem;
                }
            }
            if (newAT.FieldEditable == true)
            {
                this.chkFieldEditable.IsChecked = true;
            }
            else
            {
                this.chkFieldEditable.IsChecked = false;
            }

            if (newAT.access == "Read Only")
            {
                this.cbxAccess.SelectedIndex = 0;
            }
            else if (newAT.access == "Read and Write")
            {
                this.cbxAccess.SelectedIndex = 1;
            }
            switch (newAT.addressMode)
            {
                case "History":
                    this.cbxModbusAddressType.SelectedIndex = 0;
                    break;
                case "Other":
                    this.cbxModbusAddressType.SelectedIndex = 1;
                    break;
                case "Manual":
                    this.cbxModbusAddressType.SelectedIndex = 2;
                    break;
                default:
                    this.cbxModbusAddressType.SelectedIndex = 2;
                    break;
            }
            this.txtManualModbusAddress.Text = newAT.sourceAddress;

            ((DesignerCanvas.DesignerCanvas)this.sinkBlocktoTag.Parent).GetConnectors(this.sinkBlocktoTag, this._connectors);
            // _connectors now come from the re-linked item, and with newConnection false the
            // item's at field is not set on confirm.
            this.newConnection = false;
        }

        /// <summary>
        /// Rejects typed text that IsTextAllowed refuses; marking the event handled stops it from
        /// reaching the box.
        /// </summary>
        private void Addr_PreviewTextInput(Object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// The pattern matches any run of characters outside letters, digits, underscore and
        /// period, so text passes only when no such run exists. For example, 'Pump_1.a' passes,
        /// 'Pump-1' and 'Pump 1' fail, and an empty string passes. The Regex is built on each call.
        /// </summary>
        private static Boolean IsTextAllowed(String text)
        {
            Regex regex = new Regex("[^a-zA-Z0-9_.]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// WPF does not raise PreviewTextInput for a space, so character keys are also filtered
        /// here at key level. Keys that yield no character come back from GetCharFromKey as a space
        /// and are blocked too, unless excepted. The listed arrows, Back, Delete, Tab, Home, End,
        /// Return and any Ctrl combination pass.
        /// </summary>
        private void Text1_PreviewKeyDown(Object sender, KeyEventArgs e)
        {
            #region checks
            if ((e.Key != Key.Return)
                && (e.Key != Key.Back)
                && (e.Key != Key.Left)
                && (e.Key != Key.Down)
                && (e.Key != Key.Right)
                && (e.Key != Key.Up)
                && (e.Key != Key.Delete)
                && (e.Key != Key.LeftCtrl)
                && (e.Key != Key.Tab) && (e.Key != Key.Home) && (e.Key != Key.End)
                && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                // Example: for F1, ToUnicode returns 0, so GetCharFromKey gives a space and the
                // key is blocked here without reaching IsTextAllowed.
                if (GetCharFromKey(e.Key) == ' ')
                {
                    e.Handled = true;
                    return;
                }
                // Other keys are judged by the character they would type under the current shift
                // state. With Shift held, Key.D1 gives '!' on a US layout and is blocked, while
                // Key.A gives 'A' and passes.
                e.Handled = !IsTextAllowed(GetCharFromKey(e.Key).ToString());
            }
            #endregion
        }

        /// <summary>
        /// Returns the character the key would type with the current layout and modifier state, or
        /// a space when it types none. It snapshots all 256 key states, maps the virtual key to its
        /// scan code, and asks ToUnicode to translate into a two-character buffer.
        /// </summary>
        public static Char GetCharFromKey(Key key)
        {
            Char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            Byte[] keyboardState = new byte[256];
            // The snapshot carries Shift, Caps Lock and similar states, which is why Key.A comes
            // back as 'A' or 'a'.
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            // Flags 0 asks for a plain translation. The result counts the characters written, and
            // -1 marks a dead key such as an accent.
            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);

            switch (result)
            {
                // Zero and dead-key results keep the default space. One or more characters return
                // the first, so a two-character result loses its second character.
                case 0:
                    break;
                case -1:
                    // dead key
                    break;
                case 1:
                default:
                    ch = stringBuilder[0];
                    break;
            }
            return ch;
        }

        /// <summary>
        /// Sets the trigger choices for event 1 from the chosen mode. Index 0 empties the trigger
        /// list, disables the trigger and enable inputs and blanks the enable text. Indexes 1 and 2
        /// enable them and make sure all three triggers are present. Index 3 enables them but
        /// removes the level trigger, leaving the two edge triggers.
        /// </summary>
        private void cbxAlarm1EventMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxAlarm1EventMode.SelectedIndex == 0)
            {
                if (cbxAlarm1EventTrigger.Items.Contains("Level Triggered Alarm"))
                {
                    cbxAlarm1EventTrigger.Items.Remove("Level Triggered Alarm");
                }
                if (cbxAlarm1EventTrigger.Items.Contains("Edge Triggered Alarm"))
                {
                    cbxAlarm1EventTrigger.Items.Remove("Edge Triggered Alarm");
                }
                if (cbxAlarm1EventTrigger.Items.Contains("Edge Triggered Event"))
                {
                    cbxAlarm1EventTrigger.Items.Remove("Edge Triggered Event");
                }
                this.lblAlarm1EventTrigger.IsEnabled = false;
                this.cbxAlarm1EventTrigger.IsEnabled = false;
                this.lblAlarm1Enable.IsEnabled = false;
                this.txtAlarm1Enable.IsEnabled = false;
                this.txtAlarm1Enable.Text = "";
            }
            if (cbxAlarm1EventMode.SelectedIndex == 1)
            {
                this.lblAlarm1EventTrigger.IsEnabled = true;
                this.cbxAlarm1EventTrigger.IsEnabled = true;
                this.lblAlarm1Enable.IsEnabled = true;
                this.txtAlarm1Enable.IsEnabled = true;
                // Missing items are appended, so the order depends on what was already there:
                // coming from mode 3, the level trigger ends up after the two edge triggers.
                if (!cbxAlarm1EventTrigger.Items.Contains("Level Triggered Alarm"))
                {
                    cbxAlarm1EventTrigger.Items.Add("Level Triggered Alarm");
                }
                if (!cbxAlarm1EventTrigger.Items.Contains("Edge Triggered Alarm"))
                {
                    cbxAlarm1EventTrigger.Items.Add("Edge Triggered Alarm");
                }
                if (!cbxAlarm1EventTrigger.Items.Contains("Edge Triggered Event"))
                {
                    cbxAlarm1EventTrigger.Items.Add("Edge Triggered Event");
                }
            }
            if (cbxAlarm1EventMode.SelectedIndex == 2)
            {
                this.lblAlarm1Enable.IsEnabled = true;
                this.txtAlarm1Enable.IsEnabled = true;
                this.lblAlarm1EventTrigger.IsEnabled = true;
                this.cbxAlarm1EventTrigger.IsEnabled = true;
                if (!cbxAlarm1EventTrigger.Items.Contains("Level Triggered Alarm"))
                {
                    cbxAlarm1EventTrigger.Items.Add("Level Triggered Alarm");
                }
                if (!cbxAlarm1EventTrigger.Items.Contains("Edge Triggered Alarm"))
                {
                    cbxAlarm1EventTrigger.Items.Add("Edge Triggered Alarm");
                }
                if (!cbxAlarm1EventTrigger.Items.Contains("Edge Triggered Event"))
                {
                    cbxAlarm1EventTrigger.Items.Add("Edge Triggered Event");
                }
            }
            if (cbxAlarm1EventMode.SelectedIndex == 3)
            {
                this.lblAlarm1EventTrigger.IsEnabled = true;
                this.cbxAlarm1EventTrigger.IsEnabled = true;
                this.lblAlarm1Enable.IsEnabled = true;
                this.txtAlarm1Enable.IsEnabled = true;
                // Mode 3 offers only edge triggers, so the level trigger is taken out of the list.
                if (cbxAlarm1EventTrigger.Items.Contains("Level Triggered Alarm"))
                {
                    cbxAlarm1EventTrigger.Items.Remove("Level Triggered Alarm");
                }
                if (!cbxAlarm1EventTrigger.Items.Contains("Edge Triggered Alarm"))
                {
                    cbxAlarm1EventTrigger.Items.Add("Edge Triggered Alarm");
                }
                if (!cbxAlarm1EventTrigger.Items.Contains("Edge Triggered Event"))
                {
                    cbxAlarm1EventTrigger.Items.Add("Edge Triggered Event");
                }
            }
        }

        /// <summary>
        /// Same rules as the event 1 handler, applied to the event 2 label, combo and enable box.
        /// </summary>
        private void cbxAlarm2EventMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxAlarm2EventMode.SelectedIndex == 0)
            {
                if (cbxAlarm2EventTrigger.Items.Contains("Level Triggered Alarm"))
                {
                    cbxAlarm2EventTrigger.Items.Remove("Level Triggered Alarm");
                }
                if (cbxAlarm2EventTrigger.Items.Contains("Edge Triggered Alarm"))
                {
                    cbxAlarm2EventTrigger.Items.Remove("Edge Triggered Alarm");
                }
                if (cbxAlarm2EventTrigger.Items.Contains("Edge Triggered Event"))
                {
                    cbxAlarm2EventTrigger.Items.Remove("Edge Triggered Event");
                }
                this.lblAlarm2EventTrigger.IsEnabled = false;
                this.cbxAlarm2EventTrigger.IsEnabled = false;
                this.lblAlarm2Enable.IsEnabled = false;
                this.txtAlarm2Enable.IsEnabled = false;
                this.txtAlarm2Enable.Text = "";
            }
            if (cbxAlarm2EventMode.SelectedIndex == 1)
            {
                this.lblAlarm2EventTrigger.IsEnabled = true;
                this.cbxAlarm2EventTrigger.IsEnabled = true;
                this.lblAlarm2Enable.IsEnabled = true;
                this.txtAlarm2Enable.IsEnabled = true;
                if (!cbxAlarm2EventTrigger.Items.Contains("Level Triggered Alarm"))
                {
                    cbxAlarm2EventTrigger.Items.Add("Level Triggered Alarm");
                }
                if (!cbxAlarm2EventTrigger.Items.Contains("Edge Triggered Alarm"))
                {
                    cbxAlarm2EventTrigger.Items.Add("Edge Triggered Alarm");
                }
                if (!cbxAlarm2EventTrigger.Items.Contains("Edge Triggered Event"))
                {
                    cbxAlarm2EventTrigger.Items.Add("Edge Triggered Event");
                }
            }
            if (cbxAlarm2EventMode.SelectedIndex == 2)
            {
                this.lblAlarm2EventTrigger.IsEnabled = true;
                this.cbxAlarm2EventTrigger.IsEnabled = true;
                this.lblAlarm2Enable.IsEnabled = true;
                this.txtAlarm2Enable.IsEnabled = true;
                if (!cbxAlarm2EventTrigger.Items.Contains("Level Triggered Alarm"))
                {
                    cbxAlarm2EventTrigger.Items.Add("Level Triggered Alarm");
                }
                if (!cbxAlarm2EventTrigger.Items.Contains("Edge Triggered Alarm"))
                {
                    cbxAlarm2EventTrigger.Items.Add("Edge Triggered Alarm");
                }
                if (!cbxAlarm2EventTrigger.Items.Contains("Edge Triggered Event"))
                {
                    cbxAlarm2EventTrigger.Items.Add("Edge Triggered Event");
                }
            }
            if (cbxAlarm2EventMode.SelectedIndex == 3)
            {
                this.lblAlarm2EventTrigger.IsEnabled = true;
                this.cbxAlarm2EventTrigger.IsEnabled = true;
                this.lblAlarm2Enable.IsEnabled = true;
                this.txtAlarm2Enable.IsEnabled = true;
                if (cbxAlarm2EventTrigger.Items.Contains("Level Triggered Alarm"))
                {
                    cbxAlarm2EventTrigger.Items.Remove("Level Triggered Alarm");
                }
                if (!cbxAlarm2EventTrigger.Items.Contains("Edge Triggered Alarm"))
                {
                    cbxAlarm2EventTrigger.Items.Add("Edge Triggered Alarm");
                }
                if (!cbxAlarm2EventTrigger.Items.Contains("Edge Triggered Event"))
                {
                    cbxAlarm2EventTrigger.Items.Add("Edge Triggered Event");
                }
            }
        }

        private void cbxAlarm1EventTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxAlarm1EventTrigger.Items.Count == 3)
            {
                switch (cbxAlarm1EventTrigger.SelectedIndex)
                {
                    case 0:
                        break;
                    case 1:
                        break;
                    case 2:
                        break;
                }
            }
        }

        private void cbxAlarm2EventTrigger_SelectionChanged(object sender, SelectionChangedEventArgs e)

        {
            if (cbxAlarm2EventTrigger.Items.Count == 3)
            {
                switch (cbxAlarm2EventTrigger.SelectedIndex)
                {
                    case 0:
                        break;
                    case 1:
                        break;
                    case 2:
                        break;
                }
            }
        }

        /// <summary>
        /// Window-wide shortcuts. Escape closes without writing to the tag, and Ctrl+Enter with no
        /// other modifier runs the same confirm path as OK.
        /// </summary>
        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            if ((e.KeyboardDevice.Modifiers == ModifierKeys.Control) && (e.Key == Key.Return))
            {
                confChangesAndClose();
            }

        }

        /// <summary>
        /// Writes the form into the tag, updates the connection arrows and the coil reservation,
        /// compiles the tag, resizes the canvas item and closes with DialogResult true. An address
        /// that is not a whole Int16 stops it before anything is written. A Manual address held by
        /// another item stops it only after the form fields are written, and the window stays open.
        /// </summary>
        private void confChangesAndClose()
        {
            // Controller and node managers are read again from the canvas at confirm time.
            thisController = dc.canVMod.TargetController;

            PCCIV_NodeManager thisPCC4NMtoUse = dc.canVMod.pcc4NMtoUse;
            FSCNodeManager thisfscNMtoUse = dc.canVMod.fscNMtoUse;
            if (thisController == ControllerType.PCCIV)
            {
                thisPCC4NMtoUse = dc.canVMod.pcc4NMtoUse;
            }
            if (thisController == ControllerType.FSC)
            {
                thisfscNMtoUse = dc.canVMod.fscNMtoUse;
            }
            Int16 parsedAddress;
            // Int16 bounds the address to -32768 through 32767: '70000' or '12a' is rejected here,
            // while '-5' passes. The later Convert.ToInt16 calls on the box text rely on this
            // check.
            if ((thisController == ControllerType.PCCIV || thisController == ControllerType.FSC) && !Int16.TryParse(txtManualModbusAddress.Text, out parsedAddress))
            {
                MessageBox.Show(this, "Modbus address must be a whole number", "Invalid Modbus address", MessageBoxButton.OK);
                return;
            }
            Boolean check = true;
            Boolean releasedCoil = false;
            newAT.AlarmName = txtTagName.Text;
            newAT.access = "Read Only";
            newAT.blockInput = BlockInput;
            newAT.onState = txtOnState.Text;
            newAT.offState = txtOffState.Text;
            newAT.dataLabel = txtLabel.Text;
            newAT.dataDescription = txtDescription.Text;
            // Mode and trigger are stored as their display text, the same text the edit
            // constructors match against.
            newAT.Alarm1EventMode = cbxAlarm1EventMode.Text;
            newAT.Alarm2EventMode = cbxAlarm2EventMode.Text;
            newAT.Alarm1Enable = txtAlarm1Enable.Text;
            newAT.Alarm2Enable = txtAlarm2Enable.Text;
            // cbxAccess.Text is the selected string, so the tag holds exactly Read Only or Read
            // and Write when a row is selected.
            newAT.access = cbxAccess.Text;
            // Read and Write puts an arrow on the source end of every connection of every
            // connector in _connectors; any other access clears it.
            if (newAT.access == "Read and Write")
            {
                foreach (Connector c in _connectors)
                {
                    foreach (Connection s in c.conVMod.ConnectionsLt)
                    {
                        s.connVMod.SourceArrowSymbolAS = ArrowSymbol.Arrow;
                    }
                }
            }
            else
            {
                foreach (Connector c in _connectors)
                {
                    foreach (Connection s in c.conVMod.ConnectionsLt)
                    {
                        s.connVMod.SourceArrowSymbolAS = ArrowSymbol.None;
                    }
                }
            }
            #region event tasks
            //event 1
            if (cbxAlarm1EventTrigger.Text == "Level Triggered Alarm")
            {
                // A level alarm is accepted automatically and clears both on-active and on-clear,
                // while the edge kinds clear only on-active. When the trigger list is empty, as in
                // mode 0, none of these match and the stored trigger stays unchanged.
                newAT.Alarm1Trigger = "Level Triggered Alarm";
                newAT.Alarm1Accept = "Automatic";
                newAT.Alarm1onActive = "";
                newAT.Alarm1onClear = "";
            }
            if (cbxAlarm1EventTrigger.Text == "Edge Triggered Alarm")
            {
                newAT.Alarm1Trigger = "Edge Triggered Alarm";
                newAT.Alarm1onActive = "";
            }
            if (cbxAlarm1EventTrigger.Text == "Edge Triggered Event")
            {
                newAT.Alarm1Trigger = "Edge Triggered Event";
                newAT.Alarm1onActive = "";
            }

            //event 2
            if (cbxAlarm2EventTrigger.Text == "Level Triggered Alarm")
            {
                // Event 2 follows the same rules as event 1.
                newAT.Alarm2Trigger = "Level Triggered Alarm";
                newAT.Alarm2Accept = "Automatic";
                newAT.Alarm2onActive = "";
                newAT.Alarm2onClear = "";
            }
            if (cbxAlarm2EventTrigger.Text == "Edge Triggered Alarm")
            {
                newAT.Alarm2Trigger = "Edge Triggered Alarm";
                newAT.Alarm2onActive = "";
            }
            if (cbxAlarm2EventTrigger.Text == "Edge Triggered Event")
            {
                newAT.Alarm2Trigger = "Edge Triggered Event";
                newAT.Alarm2onActive = "";
            }
            #endregion

            // Maps the combo index back to a mode string. Unlike loading, an unselected or unknown
            // index gives Other here, not Manual.
            switch (cbxModbusAddressType.SelectedIndex)
            {
                case 0:
                    newAT.addressMode = "History";
                    break;
                case 1:
                    newAT.addressMode = "Other";
                    break;
                case 2:
                    newAT.addressMode = "Manual";
                    break;
                default:
                    newAT.addressMode = "Other";
                    break;
            }
            // Coil bookkeeping for PCCIV. usedCoils maps an address to the item reserving it,
            // compared by reference. The tag's current address is first released if this item
            // holds it, and then the new address is reserved if it is free. Example: the tag is at
            // 12 and the user enters a free 15, so 12 is removed and 15 is added for this item; if
            // the user keeps 12, it is removed and at once added again.
            if (thisController == ControllerType.PCCIV)
            {
                if (newAT.sourceAddress != null && thisPCC4NMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(newAT.sourceAddress)) && (object)thisPCC4NMtoUse.MDBList.usedCoils[Convert.ToInt16(newAT.sourceAddress)] == (object)sinkBlocktoTag)
                {
                    thisPCC4NMtoUse.MDBList.usedCoils.Remove((int)Convert.ToInt16(newAT.sourceAddress));
                    releasedCoil = true;
                }
                if (!thisPCC4NMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(txtManualModbusAddress.Text)))
                {
                    thisPCC4NMtoUse.MDBList.usedCoils.Add((int)Convert.ToInt16(txtManualModbusAddress.Text), sinkBlocktoTag);
                    newAT.sourceAddress = txtManualModbusAddress.Text;
                }
                else if (newAT.addressMode == "Manual" && (object)thisPCC4NMtoUse.MDBList.usedCoils[Convert.ToInt16(txtManualModbusAddress.Text)] != (object)sinkBlocktoTag)
                {
                    // Only Manual mode treats an address held by another item as an error. The
                    // coil released above is put back, so the reservations are as they were, and
                    // check stays false so the dialog stays open.
                    MessageBox.Show(this, "Modbus address already in use, choose another", "Repeat Modbus address", MessageBoxButton.OK);
                    check = false;
                    if (releasedCoil)
                    {
                        thisPCC4NMtoUse.MDBList.usedCoils.Add((int)Convert.ToInt16(newAT.sourceAddress), sinkBlocktoTag);
                    }
                }
            }
            // FSC follows the same release, reserve and restore steps against its own node
            // manager.
            if (thisController == ControllerType.FSC)
            {
                if (newAT.sourceAddress != null && thisfscNMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(newAT.sourceAddress)) && (object)thisfscNMtoUse.MDBList.usedCoils[Convert.ToInt16(newAT.sourceAddress)] == (object)sinkBlocktoTag)
                {
                    thisfscNMtoUse.MDBList.usedCoils.Remove((int)Convert.ToInt16(newAT.sourceAddress));
                    releasedCoil = true;
                }
                if (!thisfscNMtoUse.MDBList.usedCoils.ContainsKey(Convert.ToInt16(txtManualModbusAddress.Text)))
                {
                    thisfscNMtoUse.MDBList.usedCoils.Add((int)Convert.ToInt16(txtManualModbusAddress.Text), sinkBlocktoTag);
                    newAT.sourceAddress = txtManualModbusAddress.Text;
                }
                else if (newAT.addressMode == "Manual" && (object)thisfscNMtoUse.MDBList.usedCoils[Convert.ToInt16(txtManualModbusAddress.Text)] != (object)sinkBlocktoTag)
                {
                    MessageBox.Show(this, "Modbus address already in use, choose another", "Repeat Modbus address", MessageBoxButton.OK);
                    check = false;
                    if (releasedCoil)
                    {
                        thisfscNMtoUse.MDBList.usedCoils.Add((int)Convert.ToInt16(newAT.sourceAddress), sinkBlocktoTag);
                    }
                }
            }

            // When no conflict was reported, the box text becomes the tag's address.
            if (check)
            {
                newAT.sourceAddress = txtManualModbusAddress.Text;
            }
            // The tag records the canvas's node.
            newAT.AlarmNode = dc.canVMod.Node;

            // From here on, thispageTag and newAT are the same object.
            thispageTag = newAT;

            if (chkFieldEditable.IsChecked == true)
            {
                thispageTag.FieldEditable = true;
            }
            else
            {
                thispageTag.FieldEditable = false;
            }
            // Compiled after every field, including FieldEditable, is set.
            thispageTag.CompileTag();

            // Only a new connection attaches the tag and its computed value type to the item.
            if (newConnection)
            {
                this.sinkBlocktoTag.at = thispageTag;
                this.sinkBlocktoTag.valType = valueType;
            }

            // Resizes the item to fit its label; the item's Content must be a Border whose Child
            // is a TextBlock. The text width, at least 20, is cut into 20-unit cells plus one, and
            // the border gets 5 more. Width 47.3 rounds to 47, 47/20 is 2, giving 3 cells and a
            // border of 65; width 10 is raised to 20, giving 2 cells and 45. Height is fixed at
            // 25.
            Border tagBorder = (Border)sinkBlocktoTag.Content;
            TextBlock tagText = (TextBlock)tagBorder.Child;
            tagText.VerticalAlignment = VerticalAlignment.Center;
            System.Windows.Media.FormattedText ft = new System.Windows.Media.FormattedText(tagText.Text, System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new System.Windows.Media.Typeface(tagText.FontFamily, tagText.FontStyle, tagText.FontWeight, tagText.FontStretch), tagText.FontSize, System.Windows.Media.Brushes.Black);
            System.Windows.Size sz = new Size(ft.Width, ft.Height);

            if (ft.Width < 20)
            {
                sz.Width = 20;
            }

            int width = Convert.ToInt32(sz.Width) / 20;
            width = width + 1;


            tagText.Width = sz.Width;
            tagText.Height = sz.Height;

            tagBorder.Width = (20 * width) + 5;
            tagBorder.Height = 25;

            // The canvas item takes the border's size, then its tooltip is refreshed.
            sinkBlocktoTag.Width = tagBorder.Width;
            sinkBlocktoTag.Height = tagBorder.Height;
            sinkBlocktoTag.updateToolTip();

            // OffPageable is the inverse of BlockInput.
            if (BlockInput == false)
            {
                newAT.OffPageable = true;
            }
            else
            {
                newAT.OffPageable = false;
            }



            // Each node manager's check runs only when that manager has nodes.
            if (dc.canVMod.TargetController == ControllerType.PCCIV && dc.canVMod.pcc4NMtoUse.Nodes.Count > 0)
            {
                dc.canVMod.pcc4NMtoUse.quickCheck();
            }

            if (dc.canVMod.TargetController == ControllerType.FSC && dc.canVMod.fscNMtoUse.Nodes.Count > 0)
            {
                dc.canVMod.fscNMtoUse.QuickCheck();
            }
            // On a reported conflict the window stays open, with the other fields already applied
            // to the tag, and the user can change the address and confirm again.
            if (check)
            {
                DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// The OK button takes the same path as Ctrl+Enter.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            confChangesAndClose();
        }
    }

}
