using DraveZa_Library;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for AlarmTagPage.xaml
    /// </summary>
    public partial class AlarmTagPage : Window
    {
        public Tag newAT;
        public Tag thispageTag;
        DesignerCanvas.DesignerItem sinkBlocktoTag;
        DesignerCanvas.DesignerCanvas dc;
        bool BlockInput;
        string previousName;
        bool newConnection;
        public string valueType;

        // Get a set of custom methods for getting a char from a key.
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,
            MAPVK_VSC_TO_VK = 0x1,
            MAPVK_VK_TO_CHAR = 0x2,
            MAPVK_VSC_TO_VK_EX = 0x3,
        }

        [DllImport("user32.dll")]
        public static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState,
           [Out, MarshalAs(UnmanagedType.LPWStr, SizeConst = 64)]
       StringBuilder pwszBuff, int cchBuff, uint wFlags);

        [DllImport("user32.dll")]
        public static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        /// <summary>
        /// Returns the character the key would type under the current keyboard state (shift, caps
        /// lock, layout). A space means "no single printable character", which callers use to
        /// reject the key.
        /// </summary>
        static public char GetCharFromKey(Key key)
        {
            char ch = ' ';

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            byte[] keyboardState = new byte[256];
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            StringBuilder stringBuilder = new StringBuilder(2);

            // ToUnicode returns -1 for a dead key, 0 when the key yields nothing, and the
            // character count otherwise. Only the first character is kept for any positive count.
            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);
            switch (result)
            {
                // Dead keys and keys with no character both fall through and leave the space
                // result.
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

        private void Addr_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed or pasted text that holds any disallowed character is dropped as a whole, not
            // trimmed.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            // Only letters, digits, underscore and dot may go into the alarm name. Any other
            // character, including a space, makes the input rejected.
            Regex regex = new Regex("[^a-zA-Z0-9_.]+");

            return !regex.IsMatch(text);
        }

        private void Text1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter, Backspace, Delete, the arrows, Tab, Home, End and Ctrl still pass so editing and the
            // Ctrl+Enter shortcut keep working. Every other key is checked by the character it
            // would produce.
            if (e.Key != Key.Return && e.Key != Key.Back && e.Key != Key.Left && e.Key != Key.Down
               && e.Key != Key.Right && e.Key != Key.Up && e.Key != Key.Delete && e.Key != Key.LeftCtrl
               && e.Key != Key.Tab && e.Key != Key.Home && e.Key != Key.End && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                // The space bar maps to ' ' and is blocked here too, so names can never contain
                // spaces.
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
       
        //so the alarm/event tag pages have their own version of "connections" and "connectors", which is basically the same, 
        //but they are only updated once the "OK" button has been pressed
        List<DesignerCanvas.Connection> thisConnections = new List<DesignerCanvas.Connection>();
        /// <summary>
        /// Filled only when an existing tag is opened. Tags created from a new connection leave
        /// this empty.
        /// </summary>
        List<DesignerCanvas.Connector> connectors = new List<DesignerCanvas.Connector>();

        //case 1: the alarm page is being opened for a new block-alarm connection onto a 'block'
        public AlarmTagPage(DesignerCanvas.DesignerItem sourceblock, BlockItem inout, DesignerCanvas.DesignerItem sinkblock, bool blockInput, DesignerCanvas.Connection newConn)
        {
            App thisApp = App.Instance;

            this.Owner = (Window)thisApp.StartWindow;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            InitializeComponent();

            //--------------------------------Widget state changes-----------------
            this.PreviewKeyDown += new KeyEventHandler(dgrid_KeyDown);

            text1.PreviewTextInput += Addr_PreviewTextInput;
            text1.PreviewKeyDown += Text1_PreviewKeyDown;
            text1.Focus();

            a1EM.SelectedIndex = 0;
            a2EM.SelectedIndex = 0;

            event1TriggerCB.SelectedIndex = 0;
            event2TriggerCB.SelectedIndex = 0;

            //so the alarm gets this connection so that the edits are temporary until the OK button is pressed
            thisConnections.Add(newConn);

            //---------------------------------Tag block data reference--------------

            dc = (DesignerCanvas.DesignerCanvas)sourceblock.Parent;
            NodeManager views =  dc.canVMod.NMtoUse;

            //----------------------------------Tag data---------------------------

            //examine the type of the connection to the output/input pane, to asssure the alarm has a valid internal type
            if (sourceblock.itemType == "Block")
            {
                // When either end is a "Block", the block pin's default tag type decides between
                // "BIT" and "register". Any value other than "BIT" counts as "register".
                if (inout.DefaultTagType == "BIT")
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
                if (inout.DefaultTagType == "BIT")
                {
                    valueType = "BIT";
                }
                else
                {
                    valueType = "register";
                }
            }
            else
            {
                // Neither end is a Block, so the source item's own value type is used instead.
                if (sourceblock.valType == "BIT")
                {
                    valueType = "BIT";
                }
                else
                {
                    valueType = "register";
                }
            }

            //make a new Tag, with a type that is the above type
            newAT = new Tag(valueType, views); 

            //the default address mode for an alarm is "History"
            newAT.addressMode = "History";
            //alarm tags have no decimal points, default is 0
            newAT.digitsafterDP = "0";

            //for printing history
            if (sourceblock.itemType == "Block" || sinkblock.itemType == "Block")
            {
                // Scaling and type data are copied from the block pin so history output matches
                // the pin. A connection with no Block end keeps the Tag defaults.
                newAT.internalType = inout.InternalType;
                newAT.internalDecPt = inout.InternalDecPt;
                newAT.defaultTagDecPt = inout.DefaultTagDecPt;
                newAT.defaultTagType = inout.DefaultTagType;
                newAT.tagReadDivisor = inout.TagReadDivisor;
                newAT.tagWriteMultiplier = inout.TagWriteMultiplier;
            }

            //that type tells it whether it was connected to a block input or output
            BlockInput = blockInput;

            //select the modbus address mode:
            switch (newAT.addressMode)
            {
                // A new tag was just set to "History", so index 0 is always chosen here. The other
                // cases matter only if that default changes.
                case "History":
                    modAddBox1.SelectedIndex = 0;
                    break;
                case "Other":
                    modAddBox1.SelectedIndex = 1;
                    break;
                case "Manual":
                    modAddBox1.SelectedIndex = 2;
                    break;
                default:
                    modAddBox1.SelectedIndex = 2;
                    break;
            }

            //this is giving the alarm a default modbus address; it's the next one in that nodes mdb. 
            textmod.Text = views.MDBList.findnextavailableCoil().ToString();

            //set these as part of the namespace
            onstatetb.Text = newAT.onState;
            offstatetb.Text = newAT.offState;

            // BlockInput is assigned a second time with the same value; both assignments agree.
            BlockInput = blockInput;
            sinkBlocktoTag = (sourceblock.itemType != "Block" && sinkblock.itemType == "Block") ? sourceblock : sinkblock;
            //tells us which block this tag is associated with
            newAT.TagBlock = sinkBlocktoTag;

            //of course this happens when you open the page, don't want the basic alarm to be field editable
            newAT.FieldEditable = false;
            //importantly, this alarm has no connection yet because the user needs to confirm once the name has been written.
            newConnection = true;

        }
       
        //Case 2: this is to open up an alarm page from an alarm that already exists on the canvas (and has connections), this gets called from an alarm context menu item
        public AlarmTagPage(Tag at, bool blockInput)
        {
            App thisApp = App.Instance;

            this.Owner = (Window)thisApp.StartWindow;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            InitializeComponent();

            this.PreviewKeyDown += new KeyEventHandler(dgrid_KeyDown);

            text1.PreviewTextInput += Addr_PreviewTextInput;
            text1.PreviewKeyDown += Text1_PreviewKeyDown;
            text1.Focus();
            sinkBlocktoTag = at.TagBlock;

            dc = (DesignerCanvas.DesignerCanvas)sinkBlocktoTag.Parent;

            // A tag with no value type is treated as "BIT". The block's value type is then forced
            // to match the tag's.
            if (at.valueType == null) at.valueType = "BIT";
            sinkBlocktoTag.valType = at.valueType;

            newAT = at;

            BlockInput = blockInput;
            // Keeps the name from before editing.
            previousName = newAT.AlarmName;

            text1.Text = newAT.AlarmName;

            onstatetb.Text = newAT.onState;
            offstatetb.Text = newAT.offState;
            labName.Text = newAT.dataLabel;
            commentTXT.Text = newAT.dataDescription;

            //selecte the first alarm event
            foreach (ComboBoxItem item in a1EM.Items)
            {
                // The saved modes are matched by their display text. A stored string that matches
                // no item leaves the earlier selection in place. A new page starts at index 0 and
                // a reopened one starts with no selection.
                if (item.Content.ToString() == newAT.Alarm1EventMode)
                {
                    a1EM.SelectedItem = item;
                }
            }

            //...and the second
            foreach (ComboBoxItem item in a2EM.Items)
            {
                if (item.Content.ToString() == newAT.Alarm2EventMode)
                {
                    a2EM.SelectedItem = item;
                }
            }

            //...first trigger mode
            foreach (string item in event1TriggerCB.Items)
            {
                if (item.ToString() == newAT.Alarm1Trigger)
                {
                    event1TriggerCB.SelectedItem = item;
                }
            }

            //second
            foreach (string item in event2TriggerCB.Items)
            {
                if (item.ToString() == newAT.Alarm2Trigger)
                {
                    event2TriggerCB.SelectedItem = item;
                }
            }

            //...are we field editable?
            if (newAT.FieldEditable)
            {
                fieldEdit.IsChecked = true;
            }
            else
            {
                fieldEdit.IsChecked = false;
            }

            switch (newAT.addressMode) 
            {
                case "History":
                    modAddBox1.SelectedIndex = 0;
                    break;
                case "Other":
                    modAddBox1.SelectedIndex = 1;
                    break;
                case "Manual":
                    modAddBox1.SelectedIndex = 2;
                    break;
                default:
                    modAddBox1.SelectedIndex = 2;
                    break;
            }
            textmod.Text = newAT.sourceAddress;
            ((DesignerCanvas.DesignerCanvas) sinkBlocktoTag.Parent).GetConnectors(sinkBlocktoTag, connectors);
            // Editing an existing tag: OK rewrites its fields but does not reattach it to the
            // block.
            newConnection = false;

        }

        //case 3 for an alarm page, this is for when an existing block's internal type is changed
        public AlarmTagPage(Tag at, bool blockInput, BlockItem inout, DesignerCanvas.DesignerItem sourceblock, DesignerCanvas.DesignerItem sinkblock)
        {
            App thisApp = App.Instance;

            this.Owner = (Window)thisApp.StartWindow;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            InitializeComponent();

            this.PreviewKeyDown += new KeyEventHandler(dgrid_KeyDown);

            text1.PreviewTextInput += Addr_PreviewTextInput;
            text1.PreviewKeyDown += Text1_PreviewKeyDown;
            text1.Focus();

            sinkBlocktoTag = at.TagBlock;
            dc = (DesignerCanvas.DesignerCanvas)sinkBlocktoTag.Parent;

            if (at.valueType == null) at.valueType = "BIT";
            sinkBlocktoTag.valType = at.valueType;

            newAT = at;
           
            BlockInput = blockInput;
            previousName = newAT.AlarmName;

            //set these as part of the namespace
            text1.Text = newAT.AlarmName;
            onstatetb.Text = newAT.onState;
            offstatetb.Text = newAT.offState;
            labName.Text = newAT.dataLabel;
            commentTXT.Text = newAT.dataDescription;
            //alarm tags have no decimal points past 0
            newAT.digitsafterDP = "0";
            //get type data from the block we've connected to, this tells us its internal type
            if (sourceblock.itemType == "Block" || sinkblock.itemType == "Block")
            {
                newAT.internalType = inout.InternalType;
                newAT.internalDecPt = inout.InternalDecPt;
                newAT.defaultTagDecPt = inout.DefaultTagDecPt;
                newAT.defaultTagType = inout.DefaultTagType;
                newAT.tagReadDivisor = inout.TagReadDivisor;
                newAT.tagWriteMultiplier = inout.TagWriteMultiplier;
            }
            //this is to assign the block that we're connected to
            if(sourceblock.itemType == "Block")
            {
                // The tag is tied to the end of the connection that is not the Block. When neither
                // end is a Block, the tag's existing TagBlock is kept.
                sinkBlocktoTag = sinkblock;
                newAT.TagBlock = sinkBlocktoTag;
            }
            else if (sinkblock.itemType == "Block")
            {
                sinkBlocktoTag = sourceblock;
                newAT.TagBlock = sinkBlocktoTag;
            }

            //selecte the first alarm event
            foreach (ComboBoxItem item in a1EM.Items)
            {
                if (item.Content.ToString() == newAT.Alarm1EventMode)
                {
                    a1EM.SelectedItem = item;
                }
            }

            //...and the second
            foreach (ComboBoxItem item in a2EM.Items)
            {
                if (item.Content.ToString() == newAT.Alarm2EventMode)
                {
                    a2EM.SelectedItem = item;
                }
            }

            //...first trigger mode
            foreach (string item in event1TriggerCB.Items)
            {
                if (item.ToString() == newAT.Alarm1Trigger)
                {
                    event1TriggerCB.SelectedItem = item;
                }
            }

            //second
            foreach (string item in event2TriggerCB.Items)
            {
                if (item.ToString() == newAT.Alarm2Trigger)
                {
                    event2TriggerCB.SelectedItem = item;
                }
            }

            //...are we field editable?
            if (newAT.FieldEditable)
            {
                fieldEdit.IsChecked = true;
            }
            else
            {
                fieldEdit.IsChecked = false;
            }

            switch (newAT.addressMode)
            {
                case "History":
                    modAddBox1.SelectedIndex = 0;
                    break;
                case "Other":
                    modAddBox1.SelectedIndex = 1;
                    break;
                case "Manual":
                    modAddBox1.SelectedIndex = 2;
                    break;
                default:
                    modAddBox1.SelectedIndex = 2;
                    break;
            }
            textmod.Text = newAT.sourceAddress;

            ((DesignerCanvas.DesignerCanvas)sinkBlocktoTag.Parent).GetConnectors(sinkBlocktoTag, connectors);
            newConnection = false;

        }

        #region selectionchanged
        private void a1EM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            //no events
            if (a1EM.SelectedIndex == 0)
            {
                //resets the trigger types as level, edge, or advisory
                if (event1TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    // "No Events" empties the trigger list. The trigger saved for this alarm then
                    // stays whatever it was, because confChangesAndClose matches none of the three
                    // strings.
                    event1TriggerCB.Items.Remove("Level Triggered Alarm");
                }
                if (event1TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event1TriggerCB.Items.Remove("Edge Triggered Alarm");
                }
                if (event1TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event1TriggerCB.Items.Remove("Edge Triggered Event");
                }

                // The label is disabled together with the list so the row reads as unused.
                event1trigger.IsEnabled = false;
                event1TriggerCB.IsEnabled = false;
            }

            //ACTIVE, ACKNOWLEDGED, CLEAR
            if (a1EM.SelectedIndex == 1)
            {
                //resets the trigger types as level, edge, or advisory
                event1trigger.IsEnabled = true;
                event1TriggerCB.IsEnabled = true;

                    // Missing entries are added back at the end of the list, so their order can
                    // differ from the XAML order after switching modes. Code must not rely on
                    // trigger indexes.
                    if (!event1TriggerCB.Items.Contains("Level Triggered Alarm"))
                    {
                        event1TriggerCB.Items.Add("Level Triggered Alarm");
                    }
                    if (!event1TriggerCB.Items.Contains("Edge Triggered Alarm"))
                    {
                        event1TriggerCB.Items.Add("Edge Triggered Alarm");
                    }
                    if (!event1TriggerCB.Items.Contains("Edge Triggered Event"))
                    {
                        event1TriggerCB.Items.Add("Edge Triggered Event");
                    }
                    int currentselection = event1TriggerCB.SelectedIndex;
                
            }

            //ACTIVE, CLEAR
            if (a1EM.SelectedIndex == 2)
            {
                event1trigger.IsEnabled = true;
                event1TriggerCB.IsEnabled = true;
                if (!event1TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    event1TriggerCB.Items.Add("Level Triggered Alarm");
                }
                if (!event1TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event1TriggerCB.Items.Add("Edge Triggered Alarm");
                }
                if (!event1TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event1TriggerCB.Items.Add("Edge Triggered Event");
                }
                int currentselection = event1TriggerCB.SelectedIndex;
            }

            //no ACTIVE state; the other two events are seen as one
            if (a1EM.SelectedIndex == 3)
            {
                event1trigger.IsEnabled = true;
                event1TriggerCB.IsEnabled = true;
                // "Clear" alone has no active state, so the level-triggered choice is removed and
                // only the edge choices remain.
                if (event1TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    event1TriggerCB.Items.Remove("Level Triggered Alarm");
                }
                if (!event1TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event1TriggerCB.Items.Add("Edge Triggered Alarm");
                }
                if (!event1TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event1TriggerCB.Items.Add("Edge Triggered Event");
                }

            }
            
        }

        private void a2EM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            //no events
            if (a2EM.SelectedIndex == 0)
            {
                //resets the trigger types as level, edge, or advisory
                if (event2TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    // Same rules as for alarm 1, applied to the second alarm's trigger list.
                    event2TriggerCB.Items.Remove("Level Triggered Alarm");
                }
                if (event2TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event2TriggerCB.Items.Remove("Edge Triggered Alarm");
                }
                if (event2TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event2TriggerCB.Items.Remove("Edge Triggered Event");
                }
                event2trigger.IsEnabled = false;
                event2TriggerCB.IsEnabled = false;
            }

            //ACTIVE, ACKNOWLEDGED, CLEAR
            if (a2EM.SelectedIndex == 1)
            {
                //resets the trigger types as level, edge, or advisory
                event2trigger.IsEnabled = true;
                event2TriggerCB.IsEnabled = true;
                
                    if (!event2TriggerCB.Items.Contains("Level Triggered Alarm"))
                    {
                        event2TriggerCB.Items.Add("Level Triggered Alarm");
                    }
                    if (!event2TriggerCB.Items.Contains("Edge Triggered Alarm"))
                    {
                        event2TriggerCB.Items.Add("Edge Triggered Alarm");
                    }
                    if (!event2TriggerCB.Items.Contains("Edge Triggered Event"))
                    {
                        event2TriggerCB.Items.Add("Edge Triggered Event");
                    }

                    int currentselection = event2TriggerCB.SelectedIndex;
                
            }

            //ACTIVE, CLEAR
            if (a2EM.SelectedIndex == 2)
            {

                event2trigger.IsEnabled = true;
                event2TriggerCB.IsEnabled = true;
                if (!event2TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    event2TriggerCB.Items.Add("Level Triggered Alarm");
                }
                if (!event2TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event2TriggerCB.Items.Add("Edge Triggered Alarm");
                }
                if (!event2TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event2TriggerCB.Items.Add("Edge Triggered Event");
                }
                int currentselection = event2TriggerCB.SelectedIndex;
            }

            //no ACTIVE state; the other two events are seen as one
            if (a2EM.SelectedIndex == 3)
            {
                event2trigger.IsEnabled = true;
                event2TriggerCB.IsEnabled = true;
                // As for alarm 1: no level trigger without an active state.
                if (event2TriggerCB.Items.Contains("Level Triggered Alarm"))
                {
                    event2TriggerCB.Items.Remove("Level Triggered Alarm");
                }
                if (!event2TriggerCB.Items.Contains("Edge Triggered Alarm"))
                {
                    event2TriggerCB.Items.Add("Edge Triggered Alarm");
                }
                if (!event2TriggerCB.Items.Contains("Edge Triggered Event"))
                {
                    event2TriggerCB.Items.Add("Edge Triggered Event");
                }
            }
        }

        private void event1TriggerCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only while all three triggers are listed. Every case is currently empty.
            if (event1TriggerCB.Items.Count == 3)
            {
                switch (event1TriggerCB.SelectedIndex)
                {
                    //level for alarms
                    case 0:
                        break;
                    //advisory/edge for alarm, edge for event
                    case 1:
                        break;
                    //edge
                    case 2:
                        break;
                }
            }
        }

        private void event2TriggerCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (event2TriggerCB.Items.Count == 3)
            {
                switch (event2TriggerCB.SelectedIndex)
                {
                    //level for alarms
                    case 0:
                        break;
                    //advisory/edge for alarm, edge for event
                    case 1:
                        break;
                    //edge
                    case 2:
                        break;
                }
            }
        }
        #endregion

        #region window event handling
        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            // Ctrl+Enter commits like the OK button. Escape closes without committing.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
            {
                confChangesAndClose();
            }
        }

        #endregion
        
        //the action for the okay button and ctrl+enter:
        private void confChangesAndClose()
        {
            // The coil table of the canvas's node is where address clashes are checked.
            NodeManager pc4 = dc.canVMod.NMtoUse;
            bool allClear = true;     //used to signal whether any edit wasn't allowed

            //this is just giving tag and alarm instances their data and behavior from the options they've decided/set
            
            newAT.AlarmName = text1.Text;
            newAT.access = "Read Only";
            newAT.blockInput = BlockInput;

            newAT.onState = onstatetb.Text;
            newAT.offState = offstatetb.Text;
            newAT.dataLabel = labName.Text;
            newAT.dataDescription = commentTXT.Text;

            // The ComboBox Text is the selected item's content. These strings are what the
            // constructors match on when the tag is reopened.
            newAT.Alarm1EventMode = a1EM.Text;
            newAT.Alarm2EventMode = a2EM.Text;

            // Trigger text from an empty or disabled list matches no branch, so the stored trigger
            // is left unchanged.
            if (event1TriggerCB.Text == "Level Triggered Alarm")
            {
                newAT.Alarm1Trigger = "Level Triggered Alarm";
                // A level-triggered alarm is accepted automatically and clears any on-active and
                // on-clear texts. Edge triggers clear only the on-active text.
                newAT.Alarm1Accept = "Automatic";
                newAT.Alarm1onActive = "";
                newAT.Alarm1onClear = "";
            }
            else if (event1TriggerCB.Text == "Edge Triggered Alarm")
            {
                newAT.Alarm1Trigger = "Edge Triggered Alarm";
                newAT.Alarm1onActive = "";
            }
            else if (event1TriggerCB.Text == "Edge Triggered Event")
            {
                newAT.Alarm1Trigger = "Edge Triggered Event";
                newAT.Alarm1onActive = "";
            }


            if (event2TriggerCB.Text == "Level Triggered Alarm")
            {
                newAT.Alarm2Trigger = "Level Triggered Alarm";
                newAT.Alarm2Accept = "Automatic";
                newAT.Alarm2onActive = "";
                newAT.Alarm2onClear = "";
            }
            else if (event2TriggerCB.Text == "Edge Triggered Alarm")
            {
                newAT.Alarm2Trigger = "Edge Triggered Alarm";
                newAT.Alarm2onActive = "";
            }
            else if (event2TriggerCB.Text == "Edge Triggered Event")
            {
                newAT.Alarm2Trigger = "Edge Triggered Event";
                newAT.Alarm2onActive = "";
            }

            //thats the common data, now assign Modbus adress/data writing/reading data
            switch (modAddBox1.SelectedIndex)
            {
                // An unexpected index is saved as "Other", while the constructors map unknown
                // modes to "Manual".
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

            short typedCoil;
            if (!short.TryParse(textmod.Text, out typedCoil))
            {
                MessageBox.Show(this, "Modbus address must be a number between -32768 and 32767", "Invalid Modbus address", MessageBoxButton.OK);
                return;
            }
            bool oldCoilFreed = false;

            //erase the old address from the mdb, only if it isn't used by another control
            if(newAT.sourceAddress != null)
            {
                // The old coil is freed only if this block owns it. Convert.ToInt16 throws on text
                // that is not a number or lies outside -32768..32767; the typed address was
                // checked above.
                if(pc4.MDBList.usedCoils.ContainsKey(Convert.ToInt16(newAT.sourceAddress)))
                {
                    if(pc4.MDBList.usedCoils[Convert.ToInt16(newAT.sourceAddress)] == sinkBlocktoTag)
                    {
                        pc4.MDBList.usedCoils.Remove(Convert.ToInt16(newAT.sourceAddress));
                        oldCoilFreed = true;
                    }
                }
            }
           
            //now check to make sure this address is free  
            if (!pc4.MDBList.usedCoils.ContainsKey(Convert.ToInt16(textmod.Text)))
            {
                // Free address: it is claimed for this block before being stored on the tag.
                pc4.MDBList.usedCoils.Add(Convert.ToInt16(textmod.Text), sinkBlocktoTag);
                newAT.sourceAddress = textmod.Text;
            }
            //if the address isn't free, then have the user pick a different one
            else
            {
                // A taken address is refused only in Manual mode and only when another block owns
                // it. In History or Other mode a clash is accepted silently.
                if (newAT.addressMode == "Manual" && pc4.MDBList.usedCoils[Convert.ToInt16(textmod.Text)] != sinkBlocktoTag)
                {
                    MessageBox.Show(this, "Modbus address already in use, choose another", "Repeat Modbus address", MessageBoxButton.OK);
                    allClear = false;
                    if (oldCoilFreed)
                    {
                        pc4.MDBList.usedCoils.Add(Convert.ToInt16(newAT.sourceAddress), sinkBlocktoTag);
                    }

                }
            }

            // The typed address is stored only when it was not refused above. The refusal keeps
            // the dialog open; the other tag fields set so far are already written.
            if (allClear)
            {
                newAT.sourceAddress = textmod.Text;
            }

            //the modbus address that will be used for alarm communication is the node address that has called the create alarm option
            newAT.AlarmNode = dc.canVMod.Node;

            //assign the tag more important characteristics
            thispageTag = newAT;
            if (fieldEdit.IsChecked == true)
            {
                thispageTag.FieldEditable = true;
            }
            else
            {
                thispageTag.FieldEditable = false;
            }

            // Compiled after every field, including FieldEditable, has been set.
            thispageTag.CompileTag();

            //if this is a connection from a block, update the block's connection
            if (newConnection)
            {
                // Only a new connection attaches the tag and value type to the block. Existing
                // tags are already referenced by it.
                sinkBlocktoTag.at = thispageTag;
                sinkBlocktoTag.valType = valueType;
            }

            //now resize the block itself according to the new number of characters in the name of the tag
            Border b = (Border)sinkBlocktoTag.Content;
            // Assumes the block's content is a Border wrapping a TextBlock; any other layout makes
            // these casts throw.
            TextBlock t = (TextBlock)b.Child;
            //make sure the text is centered in the block
            t.VerticalAlignment = VerticalAlignment.Center;

            //the block is sized directly according to the size of the textbox
            FormattedText formattedText = new FormattedText(
            t.Text,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
             new Typeface(t.FontFamily, t.FontStyle, t.FontWeight, t.FontStretch),
            t.FontSize,
            Brushes.Black);
            // The text is measured with the TextBlock's own font, so the block follows the name as
            // displayed.
            System.Windows.Size newSize = new System.Windows.Size(formattedText.Width, formattedText.Height);

            //now convert this into a number of squares
            int squares = Convert.ToInt32(newSize.Width) / 20;
            // The width is rounded to whole 20-unit squares, with two extra squares for padding.
            // For example, text 47 wide gives 47/20 = 2, then 4 squares, and the border is 20*4+8
            // = 88 wide. Convert.ToInt32 rounds half to even before the integer division.
            squares++;
            squares++;
            t.Width = newSize.Width;
            t.Height = newSize.Height;

            //assign this number of squures to width of the border which suronds this, and the Designer item it is a part of
            b.Width = (double)(20 * squares + 8);
            // The height is always one square plus 5, i.e. 25, whatever the font size.
            b.Height = 20 + 5;
            sinkBlocktoTag.Width = b.Width;
            sinkBlocktoTag.Height = b.Height;
            sinkBlocktoTag.updateToolTip();
            

        // A tag on a block output can be used off-page; a tag on a block input cannot.
        if (!BlockInput)
            {
                newAT.OffPageable = true;
            }
            else
            {
                newAT.OffPageable = false;
            }

            // The dialog stays open after a refused address so the user can pick another. Every
            // other path closes it with DialogResult true.
            if (allClear)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        //the only button clicked here is the okay button
        private void K_Button_Click(object sender, RoutedEventArgs e)
        {
            confChangesAndClose();
        }
    }
}
