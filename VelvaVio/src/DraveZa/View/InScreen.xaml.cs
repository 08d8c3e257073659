using DraveZa.ViewModel;
using DraveZa_Library;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DraveZa.View.DesignerCanvas;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for InScreen.xaml
    /// </summary>
    public partial class InScreen : Window
    {
        private Connection thisconnection;
        private BlockItem SelectedInput;
        private BlockVM Inblock;
        private DesignerItem InputBlockItem;

        /// <summary>
        ///  Tis constructors initializes a new instance of the InScreen class
        /// </summary>
        /// <param name="inputBlock">the block passed to the inscreen to be displayed for it's input connections</param>
        /// <param name="newThis">the connection passed to be used for alter the connection to be modified or created</param>
        public InScreen(DesignerItem inputBlock, Connection newThis)
        {
            // Unlike InOutScreen, the grid exists before any field is set. Only the input side is
            // shown, because the source end of the connection is already fixed.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            
            this.thisconnection = newThis;
            this.Inblock = ((BlockVM)inputBlock.Content);
            // Hidden inputs are filtered as in InOutScreen. Debug mode shows them all.
            foreach (BlockItem i in Inblock.Inputs)
            {
                if (i.Hidden == false)
                {
                    items.Add(i);
                }
            }
            if (App.Instance.DebugMode == true)//in debug mode shows all inputs regardless of whether or not they are hidden on frontview
            {
                this.inputdgrid.ItemsSource = Inblock.Inputs; // sets item source to input collection
            }
            else
            {
                this.inputdgrid.ItemsSource = items; //sets item source to a collection of none hidden inputs
            }
            
            this.inputdgrid.PreviewKeyDown += dgrid_KeyDown;
            this.InputBlockItem = inputBlock;
            
            // Both lists must exist before the preselection switch, which reads and extends
            // Blacklist.
            buildBlacklist(); // build list of input names not to be used, because they already are used
            buildTagBlacklist(); // build list of input names not to be used, because they will not accept tags
            DesignerItem targetedBlock;
            BlockItem targetedInput;
            // When the source is an adjoiner dot or has no parent item, the chain of branch
            // connections is followed back to the first connection whose source is a real item.
            // That item and its output decide the preselection.
            if (newThis.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || newThis.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
            {//if parent block of source is null or is adjoiner dot
                Connection lastConnection = newThis.connVMod.SourceCt.conVMod.branchConnection;
                if (lastConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || lastConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                {//if the connectiosn source is an adjoiner dot or no  source go backwards through the chain till find block
                    // The do-while runs only when the first step back still lands on a dot or on
                    // no item, and it stops at the first connection with a real source item.
                    do
                    {
                        lastConnection = lastConnection.connVMod.SourceCt.conVMod.branchConnection;
                    }
                    while (lastConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null || lastConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot");
                }
                targetedBlock = lastConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                targetedInput = lastConnection.connVMod.OutputBi;
            }
            else
            {
                targetedBlock = newThis.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                targetedInput = newThis.connVMod.OutputBi;
            }
            // The source item's type picks the preselection rule. Unknown types leave the
            // selection empty.
            switch (targetedBlock.itemType)
            {//finds the next source and makes an assumption about what the destination should be

                case "Block":
                    // Picks the first input that is not in Blacklist and has the same
                    // DefaultTagType string as the source output. TagBlacklist is not checked
                    // here.
                    for (int i = 0; i < this.inputdgrid.Items.Count; i++)
                    {
                        if (((BlockItem)this.inputdgrid.Items[i]).DefaultTagType == targetedInput.DefaultTagType && (!Blacklist.Contains(((BlockItem)this.inputdgrid.Items[i]).Name)))
                        { //selects the first input that is the same as the source and is not blacklisted
                            this.inputdgrid.SelectedItem = this.inputdgrid.Items[i];
                            break;
                        }
                    }
                    break;
                // Inputs already used or untaggable are skipped. Of the rest, only the first X and
                // the first Y input with a DisplayName of at most 3 characters stay free, and
                // every other one is added to Blacklist. For example, X0, X1, Y0 and Z0 leave X0
                // and Y0 free and grey out X1 and Z0. This case selects nothing.
                case "MultiTagFlag":// if the read16 only matches one X0_or _Y0_ value then preselect it
                    // x and y are shared by both FunctionNum branches, but only one branch can run
                    // because FunctionNum holds a single value.
                    bool x = true;
                    bool y = true;
                    if (Inblock.FunctionNum == 42)//if target is 16c
                    {
                        foreach (BlockItem b in inputdgrid.Items)
                        {
                            if (!Blacklist.Contains(b.Name))
                            {
                                if (!TagBlacklist.Contains(b.Name))
                                {
                                    // Substring(0, 1) needs at least one character, so an empty
                                    // DisplayName would throw here.
                                    if (b.DisplayName.Length <= 3)
                                    {
                                        if (b.DisplayName.Substring(0, 1) == "X")
                                        {
                                            if (x == true)
                                            {
                                                x = false;
                                            }
                                            else
                                            {
                                                Blacklist.Add(b.Name);
                                            }
                                        }
                                        else if (b.DisplayName.Substring(0, 1) == "Y")
                                        {
                                            if (y == true)
                                            {
                                                y = false;
                                            }
                                            else
                                            {
                                                Blacklist.Add(b.Name);
                                            }
                                        }
                                        else
                                        {
                                            Blacklist.Add(b.Name);
                                        }
                                    }
                                    else
                                    {
                                        Blacklist.Add(b.Name);
                                    }
                                }
                            }
                        }
                    }
                    // For this function, names of up to 5 characters keep only the first one
                    // starting with Y. Names of 6 to 11 characters keep only the first one
                    // starting with T, tracked by the x flag. Longer names are all blacklisted.
                    if (Inblock.FunctionNum == 41)//if target is 16d
                    {
                        foreach (BlockItem b in inputdgrid.Items)
                        {
                            if (!Blacklist.Contains(b.Name))
                            {
                                if (!TagBlacklist.Contains(b.Name))
                                {
                                    if (b.DisplayName.Length <= 5)
                                    {
                                        if (b.DisplayName.Substring(0, 1) == "Y")
                                        {
                                            if (y == true)
                                            {
                                                y = false;
                                            }
                                            else
                                            {
                                                Blacklist.Add(b.Name);
                                            }
                                        }
                                        else
                                        {
                                            Blacklist.Add(b.Name);
                                        }
                                    }
                                    else if (b.DisplayName.Length <= 11)
                                    {
                                        if (b.DisplayName.Substring(0, 1) == "T")
                                        {
                                            if (x == true)
                                            {
                                                x = false;
                                            }
                                            else
                                            {
                                                Blacklist.Add(b.Name);
                                            }
                                        }
                                        else
                                        {
                                            Blacklist.Add(b.Name);
                                        }
                                    }
                                    else
                                    {
                                        Blacklist.Add(b.Name);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case "DataTagFlag":
                    // Selects the first free, taggable, retentive input. If the data tag has a
                    // valType, the input's DefaultTagType must equal it. With no tag, or a tag
                    // with no valType, the first such input is taken. If none qualifies, nothing
                    // is selected.
                    foreach (BlockItem b in inputdgrid.Items)
                    {
                        if (!Blacklist.Contains(b.Name))//if not blacklisted
                        {
                            if (!TagBlacklist.Contains(b.Name))//if not locked out
                            {
                                if (b.Retentive)//if retentive
                                {//preselect the first input that is the same tagtype as the datatag
                                    // Reads targetedBlock, the data tag flag itself, which the
                                    // trace above reaches through any adjoiner dots.
                                    if (targetedBlock.dt != null)
                                    {
                                        Tag temp = targetedBlock.dt;
                                        if (temp.valType != null)
                                        {
                                            if (b.DefaultTagType == temp.valType)
                                            {
                                                this.inputdgrid.SelectedItem = b;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            this.inputdgrid.SelectedItem = b;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        this.inputdgrid.SelectedItem = b;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case "OffPageConnector":// determine whether the inputs need to be hidden and preselect the best fit
                    // The named off-page connector is looked up again for every input row.
                    foreach (BlockItem b in inputdgrid.Items)
                    {
                        OffPageConnector off = ((DesignerCanvas.DesignerCanvas)targetedBlock.Parent).canVMod.NMtoUse.offpageconnectors.getOFFpageConnector(targetedBlock.OffPageName);
                        // A connector with no Source cannot suggest anything, so nothing is
                        // selected.
                        if (off.Source != null)
                        {
                            List<Connector> connectors = new List<Connector>();
                            ((DesignerCanvas.DesignerCanvas)off.Source.Parent).GetConnectors(off.Source, connectors);
                            foreach (Connector c in connectors)
                            {//Loops through each of the connector to which the parent block is connected 
                                foreach (Connection con in c.conVMod.ConnectionsLt)
                                {//Loops through the connections of the connector
                                    // off.SourceOut ends up as the output of the last connection
                                    // found that comes from an item other than off.Source. Each
                                    // pass writes this onto the shared connector object.
                                    if (con.connVMod.SourceCt.conVMod.ParentDesignerItemDI != off.Source && con.connVMod.SourceCt.conVMod.ParentDesignerItemDI != null)
                                    {
                                        off.SourceOut = con.connVMod.OutputBi;
                                    }
                                }
                            }
                            // Selects the first unblacklisted input whose type matches that
                            // output. TagBlacklist is not checked.
                            if (off.SourceOut != null && !Blacklist.Contains(b.Name) && off.SourceOut.DefaultTagType == b.DefaultTagType)
                            {//if not blacklisted and same DefaultTagTYpe
                                this.inputdgrid.SelectedItem = b;
                                break;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
            // Attached only after the switch, because the MultiTagFlag case adds to Blacklist and
            // rows must be drawn with the final list.
            this.inputdgrid.LoadingRow += new EventHandler<DataGridRowEventArgs>(inrowLoaded);
        }

        private List<string> Blacklist = new List<string>();
        private List<string> TagBlacklist = new List<string>();

        private List<BlockItem> items = new List<BlockItem>();

        /// <summary>
        /// Same rule as InOutScreen: inputs fed by other connections are locked, except the input
        /// of the connection being edited.
        /// </summary>
        private void buildBlacklist()
        {
            Blacklist = new List<string>();
            //Blacklist InputBlockItem's connections
            List<Connector> connectors = new List<Connector>();
            ((DesignerCanvas.DesignerCanvas)(InputBlockItem.Parent)).GetConnectors(InputBlockItem, connectors);
            foreach (Connector c in connectors)
            {//Loops through each of the connector to which the parent block is connected 
                foreach (Connection con in c.conVMod.ConnectionsLt)
                {//Loops through the connections of the connector
                    if (con.connVMod.SourceCt.conVMod.ParentDesignerItemDI != InputBlockItem)
                    {//As long as the connection does not return to the same block
                        for (int i = 0; i < this.inputdgrid.Items.Count; i++)
                        {//Compares the input datagrid with the blacklisted connections
                            if (con.connVMod.InputNameTxT == ((BlockItem)this.inputdgrid.Items[i]).Name && this.thisconnection.connVMod.InputNameTxT != ((BlockItem)this.inputdgrid.Items[i]).Name)
                            {//if the connection is not the one being edited.
                                Blacklist.Add(con.connVMod.InputNameTxT);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Escape closes with DialogResult unset. Ctrl+Enter confirms. Here both are tested with
        /// separate ifs.
        /// </summary>
        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {//Define keyboard shortcuts
            if (e.Key == Key.Escape)
            {//close the window (cancel)
                this.Close();
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.Return)
                {
                    this.confChangesAndClose();
                }
            }
        }

        /// <summary>
        /// Untaggable inputs are collected from the full Inputs collection, so hidden ones are
        /// included too.
        /// </summary>
        private void buildTagBlacklist()
        {//buld a list of strings which cannot be used as inputs fo a tag
            TagBlacklist = new List<string>();
            foreach (BlockItem b in Inblock.Inputs)
            {//loop through all inputs
                if (!b.Tagable)
                {//add to the tag blacklist if it is not allowed to be tagable
                    TagBlacklist.Add(b.Name);
                }
            }
        }

        private void inrowLoaded(object sender, DataGridRowEventArgs e)
        {//when the loading a row in the input datagrid
            BlockItem b = (BlockItem)e.Row.Item;
            // TagBlacklist is tested first, so an input that is both untaggable and used shows red
            // rather than grey.
            if (TagBlacklist.Contains(b.Name))
            {//if black listed by TagBlacklist
                e.Row.Foreground = Brushes.Red;//mark as red
                e.Row.IsEnabled = false;//unable to be selected
            }
            else if (Blacklist.Contains(b.Name))
            {//if black listed by Blacklist
                e.Row.Foreground = Brushes.Gray;//mark gray
                e.Row.IsEnabled = false;//unable to be selected
            }
            else
            {//display as normal and able to be selected
                e.Row.Foreground = Brushes.Black;
                e.Row.IsEnabled = true;
            }

        }

        /// <summary>
        /// With a selection, it is written to the sink end of the connection. With no selection,
        /// row 0 is used only if it is not in Blacklist. Row 0 may still be in TagBlacklist.
        /// Otherwise the window closes with DialogResult unset and the connection unchanged.
        /// </summary>
        private void confChangesAndClose()
        {
            if (this.inputdgrid.SelectedItem != null)
            {//if selection already made
                SelectedInput = (BlockItem)this.inputdgrid.SelectedItem;
                thisconnection.connVMod.InputBi = SelectedInput;
                // addNum is stored next to the input item, as on the source side.
                thisconnection.connVMod.sinkaddNum = Inblock.addNum;
                this.DialogResult = true;
            }
            else if (this.inputdgrid.Items.Count > 0 && Blacklist.Contains(((BlockItem)this.inputdgrid.Items[0]).Name) == false)
            {//if nothing selected and first input not blacklisted
                inputdgrid.SelectedIndex = 0;
                SelectedInput = (BlockItem)this.inputdgrid.SelectedItem;
                thisconnection.connVMod.InputBi = SelectedInput;
                thisconnection.connVMod.sinkaddNum = Inblock.addNum;
                this.DialogResult = true;
            }
            this.Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.confChangesAndClose();
        }
    }
}
