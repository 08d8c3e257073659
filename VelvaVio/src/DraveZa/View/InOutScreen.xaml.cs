using DraveZa.Command;
using DraveZa.View.DesignerCanvas;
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

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for InOutScreen.xaml
    /// </summary>
    public partial class InOutScreen : Window
    {
        private Connection thisconnection;
        private BlockItem SelectedInput;
        private BlockItem SelectedOutput;
        private BlockVM Outblock;
        private BlockVM Inblock;
        private DesignerItem InputBlockItem;
        private DesignerItem OutputBlockItem;
        private bool isInputDiscrete;
        private bool isOutputDiscrete;

        /// <summary>
        /// Tis constructors initializes a new instance of the InOutScreen class
        /// </summary>
        /// <param name="outputBlock">the block passed to the inout screen to be displayed for it's output connections</param>
        /// <param name="inputBlock">the block passed to the inout screen to be diayed for it's input connections</param>
        /// <param name="newThis">the connection passed to be used for alter the connection to be modified or created</param>
        public InOutScreen(DesignerItem outputBlock, DesignerItem inputBlock, Connection newThis)
        {
            // Everything below reads the two blocks' view models, so both DesignerItems must hold
            // a BlockVM as Content or the casts throw here.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.thisconnection = newThis;
            this.Outblock = (BlockVM)outputBlock.Content;
            this.Inblock = (BlockVM)inputBlock.Content;
            this.InputBlockItem = inputBlock;
            this.OutputBlockItem = outputBlock;
            this.InitializeComponent();
            // The filtered lists are always built, but they are only shown outside debug mode;
            // debug mode binds the full collections so hidden items can be picked too.
            foreach(BlockItem i in Inblock.Inputs)
            {
                if(i.Hidden == false)
                {
                    inputItems.Add(i); 
                }
            }
            foreach (BlockItem o in Outblock.Outputs)
            {
                if (o.Hidden == false)
                {
                    outputItems.Add(o);
                }
            }
            if (App.Instance.DebugMode == true)//In Debug mode will show every input and output regardless of whether they are hidden on frontview or not.
            {
                this.outputdgrid.ItemsSource = Outblock.Outputs; // sets the item Source of the output datagrid to the blocks output collection
                this.inputdgrid.ItemsSource = Inblock.Inputs;// sets the item Source of the input datagrid to the blocks input collection
            }
            else
            {
                this.outputdgrid.ItemsSource = outputItems; // sets the item Source of the output datagrid to the output collection of none hidden inputs
                this.inputdgrid.ItemsSource = inputItems; // sets the item Source of the input datagrid to the input collection of none hidden inputs
            }
            // checkInOut counts the full Inputs and Outputs, not the filtered lists. A block whose
            // items are all hidden still passes, and then shows an empty grid outside debug mode.
            if (checkInOut() == true)
            {//if both connecting blocks have inputs and outputs
                #region events
                //add select changed events to the datagrids so that there are events to update the standard prop panel.
                this.inputdgrid.SelectionChanged += inputdgrid_SelectionChanged;
                this.inputdgrid.PreviewKeyDown += inputdgrid_PreviewKeyDown;
                this.outputdgrid.SelectionChanged += outputdgrid_SelectionChanged;
                this.outputdgrid.PreviewKeyDown += outputdgrid_PreviewKeyDown;
                // Rows are created after the constructor returns, so Blacklist is already filled
                // when inrowLoaded first runs, even though it is built after this line.
                this.inputdgrid.LoadingRow += new EventHandler<DataGridRowEventArgs>(inrowLoaded);
                #endregion
                // Must run before the preselection loop, which skips blacklisted inputs.
                buildBlacklist(); // build the list of input names to not be used, these are names already used.
                // The first output is always the default. The preferred input is the first free
                // one whose DefaultTagType string equals that output's. If none matches, no input
                // is selected and closeAndConfirm falls back to row 0.
                if (this.outputdgrid.Items.Count > 0)
                    this.outputdgrid.SelectedItem = this.outputdgrid.Items[0];
                for (int i = 0; this.outputdgrid.Items.Count > 0 && i < this.inputdgrid.Items.Count; i++)
                {//loop through to find a default best fit input to select
                    if(((BlockItem)this.inputdgrid.Items[i]).DefaultTagType == ((BlockItem)this.outputdgrid.Items[0]).DefaultTagType && !Blacklist.Contains(((BlockItem)this.inputdgrid.Items[i]).Name))
                    {
                        this.inputdgrid.SelectedItem = this.inputdgrid.Items[i];
                        break;
                    }
                }
                // Callers read valid to decide whether to show the dialog. When it is false,
                // checkInOut has already told the user why.
                valid = true;
            }
            else
            {
                valid = false;
            }
        }

        private List<string> Blacklist = new List<string>();
        public bool valid = true;

        /// <summary>
        /// Keys are handled in PreviewKeyDown so Escape and Ctrl+Enter act before the DataGrid uses
        /// them.
        /// </summary>
        private void outputdgrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {//Keyboard shortcuts
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            else if (e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (e.Key == Key.Return)
                {
                    closeAndConfirm();
                }
            }
            else
            {
                switch (e.Key)
                {
                    case Key.Right:
                        // The focus move is queued at Background priority so it runs after the
                        // DataGrid has finished its own handling of the arrow key. Right moves
                        // focus from the output grid toward the input grid.
                        this.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    this.outputdgrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                                }), System.Windows.Threading.DispatcherPriority.Background);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Escape here is tested with a separate if, so Escape held with Ctrl still falls into the
        /// Ctrl branch. Close does not set DialogResult.
        /// </summary>
        private void inputdgrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {//Keyboard shortcuts
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.Return)
                {
                    closeAndConfirm();
                }
            }
            else
            {
                switch (e.Key)
                {
                    case Key.Left:
                        this.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    this.inputdgrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                                }), System.Windows.Threading.DispatcherPriority.Background);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true only when both blocks have at least one input or output. On failure it
        /// tells the user which block is empty and drops the connection reference.
        /// </summary>
        private bool? checkInOut()
        {
            if (Inblock.Inputs.Count >= 1 && Outblock.Outputs.Count >= 1)
            {
                return true;
            }
            else if (Inblock.Inputs.Count < 1)
            {
                MessageBox.Show(this, "The block " + Inblock.DisplayName + " has no inputs.  A connection cannot be made.", "Invalid action", MessageBoxButton.OK);
                thisconnection = null;
                return false;
            }
            else if (Outblock.Outputs.Count < 1)
            {
                MessageBox.Show(this, "The block " + Outblock.DisplayName + " has no outputs.  A connection cannot be made.", "Invalid action", MessageBoxButton.OK);
                thisconnection = null;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Collects the names of this block's inputs that other connections already feed. The
        /// connection being edited is left out, so its current input stays selectable when it is
        /// edited again. Names are matched against the grid's items, so in normal mode only visible
        /// inputs can be blacklisted.
        /// </summary>
        private void buildBlacklist()
        {
            //Blacklist InputBlockItem's connections
            Blacklist = new List<string>();
            List<Connector> connectors = new List<Connector>();
            ((DesignerCanvas.DesignerCanvas)InputBlockItem.Parent).GetConnectors(InputBlockItem, connectors);
            foreach (Connector c in connectors)
            {//Loops through each of the connector toz which the parent block is connected 
                foreach (Connection con in c.conVMod.ConnectionsLt)
                {//Loops through the connections of the connector
                    // Connections whose source is the input block itself are ignored, so its own
                    // outgoing links do not lock its inputs.
                    if (con.connVMod.SourceCt.conVMod.ParentDesignerItemDI != InputBlockItem)
                    {//if the connection does not come from the input block itself
                        for (int i = 0; i < this.inputdgrid.Items.Count; i++)
                        {//loops through the items on the input datagrid
                            if (con.connVMod.InputNameTxT == ((BlockItem)this.inputdgrid.Items[i]).Name && this.thisconnection.connVMod.InputNameTxT != ((BlockItem)this.inputdgrid.Items[i]).Name)
                            {//if the input on the datagrid matches the connection and that connection is not the connection to be changed
                                Blacklist.Add(con.connVMod.InputNameTxT);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Blacklisted rows are disabled as well as greyed, so the user cannot click them. Code can
        /// still select them.
        /// </summary>
        private void inrowLoaded(object sender, DataGridRowEventArgs e)
        {//when the input data grid(of blockitems (inputs)) is loaded
            BlockItem b = (BlockItem)e.Row.Item;
            if (Blacklist.Contains(b.Name))
            {//if the current row is blacklisted
                e.Row.Foreground = Brushes.Gray;//to display the row as gray
                e.Row.IsEnabled = false; // and disable it so it cannot be selected
            }
            else
            {
                // Rows are recycled by the DataGrid, so the normal look is set explicitly for rows
                // that are not blacklisted.
                e.Row.Foreground = Brushes.Black;
                e.Row.IsEnabled = true;
            }
        }
        
        private List<BlockItem> inputItems = new List<BlockItem>();
        private List<BlockItem> outputItems = new List<BlockItem>();
        
        private void inputdgrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {//when the input datagrid selection has changed
            if (this.inputdgrid.SelectedItem != null)
            {
                SelectedInput = (BlockItem)this.inputdgrid.SelectedItem;
                // Only the exact string "BIT" counts as discrete. Every other tag type, including
                // null, is treated as analog.
                if (SelectedInput.DefaultTagType == "BIT")
                {//a boolean for check whether current input is a digital input
                    isInputDiscrete = true;
                }
                else
                {
                    isInputDiscrete = false;
                }
            }
        }
        private void outputdgrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {//when the output datagrid selection has changed
            if (this.outputdgrid.SelectedItem != null)
            {
                SelectedOutput = (BlockItem)this.outputdgrid.SelectedItem;
                if (SelectedOutput.DefaultTagType == "BIT")
                {//a boolean for check whether current output is a digital output
                    isOutputDiscrete = true;
                }
                else
                {
                    isOutputDiscrete = false;
                }
            }
        }

        private ICommand someCommand;
        public ICommand ConfirmEnter
        {//saves and closes the window
            get
            {
                return someCommand ?? (someCommand = new ActionCommand(() =>
                {
                    closeAndConfirm();
                }));
            }
        }

        /// <summary>
        /// Shared by the OK button, Ctrl+Enter and ConfirmEnter.
        /// </summary>
        private void closeAndConfirm()
        {
            if (outputdgrid.SelectedItem != null)
            {
                SelectedOutput = (BlockItem)this.outputdgrid.SelectedItem;
            }
            else
            {
                // With no output selected, row 0 is selected. This raises SelectionChanged, which
                // also refreshes isOutputDiscrete.
                outputdgrid.SelectedIndex = 0;
                SelectedOutput = (BlockItem)this.outputdgrid.SelectedItem;
            }
            if (inputdgrid.SelectedItem != null)
            {
                SelectedInput = (BlockItem)this.inputdgrid.SelectedItem;
            }
            else if (this.inputdgrid.Items.Count > 0 && Blacklist.Contains(((BlockItem)this.inputdgrid.Items[0]).Name) == false)
            {//nothing selected and the first input not blacklisted
                inputdgrid.SelectedIndex = 0;
                SelectedInput = (BlockItem)this.inputdgrid.SelectedItem;
            }
            if (SelectedInput != null && SelectedOutput != null)
            {
                // Only the two discrete flags are compared. Any two analog types pass, for example
                // a REAL output into an INT input.
                if (isOutputDiscrete == isInputDiscrete)
                {//if both values are discrete or both are analog
                    // Each end gets both the item and the owning block's addNum.
                    thisconnection.connVMod.OutputBi = SelectedOutput;
                    thisconnection.connVMod.sourceaddNum = Outblock.addNum;                    
                    thisconnection.connVMod.InputBi = SelectedInput;
                    thisconnection.connVMod.sinkaddNum = Inblock.addNum;
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {//analog and discrete mixed.
                    string outputvl;
                    if (isOutputDiscrete)
                    {
                        outputvl = "Discrete";
                    }
                    else
                    {
                        outputvl = "Analog";
                    }
                    string inputvl;
                    if (isInputDiscrete)
                    {
                        inputvl = "Discrete";
                    }
                    else
                    {
                        inputvl = "Analog";
                    }
                    // On a mismatch the dialog stays open with DialogResult unset, so the user can
                    // pick again.
                    MessageBox.Show(this, "An output of type " + outputvl + " can not be connected to an input of type " + inputvl + ".", "Type Mismatch", MessageBoxButton.OK);
                }
            }
            else
            {
                // Reached when no input or no output could be resolved. The connection reference
                // is dropped and the dialog reports false.
                thisconnection = null;
                this.DialogResult = false;
                this.Close();
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.closeAndConfirm();
        }
    }
}
