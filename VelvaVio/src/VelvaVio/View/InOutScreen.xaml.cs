/*
 * Lets the user choose which visible output of one block feeds which visible input of another for
 * a single Connection. On confirm it writes the pair and both blocks' addNum values into the
 * connection's view model. The constructor fills the two grids, checks that both blocks have
 * ports, lists the inputs that other connections already use and preselects a matching pair. The
 * selection handlers keep SelectedInput, SelectedOutput and the two discrete flags current.
 * closeAndConfirm runs from OK, the ConfirmEnter command or Ctrl+Return, and uses those flags to
 * refuse a discrete-to-analog link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using VelvaVio.ViewModel;
using VelvaVio.Command;
using Action = System.Action;
using DraveZa_Library;
using VelvaVio.View.DesignerCanvas;
namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for InOutScreen.xaml
    /// </summary>
    public partial class InOutScreen : Window
    {
        /// <summary>
        /// Names of inputs already fed by other connections; their rows are shown grey and
        /// disabled, and preselection skips them.
        /// </summary>
        List<string> Blacklist = new List<string>();
        Connection thisconnection;
        BlockItem SelectedInput;
        BlockItem SelectedOutput;
        BlockVM Outblock;
        BlockVM Inblock;
        DesignerItem InputBlockItem;
        DesignerItem OutputBlockItem;
        /// <summary>
        /// A caller can read this after construction; false means checkInOut failed, so no
        /// handlers, blacklist or preselection were set up and thisconnection is null.
        /// </summary>
        public bool valid = true;
        /// <summary>
        /// True when the selected item's DefaultTagType is "BIT" or "Bit"; closeAndConfirm compares
        /// it with isOutputDiscrete.
        /// </summary>
        private bool isInputDiscrete;
        private bool isOutputDiscrete;
        List<BlockItem> inputItems = new List<BlockItem>();
        List<BlockItem> outputItems = new List<BlockItem>();
        ICommand someCommand;


        public InOutScreen(DesignerItem outputBlock, DesignerItem inputBlock, Connection newThis)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            thisconnection = newThis;
            Outblock = (BlockVM)outputBlock.Content;
            Inblock = (BlockVM)inputBlock.Content;
            InputBlockItem = inputBlock;
            OutputBlockItem = outputBlock;
            InitializeComponent();

            // Hidden ports are left out, so grid indexes refer to these filtered lists, not to
            // Inputs and Outputs.
            foreach (BlockItem i in Inblock.Inputs)
            {
                if (!(i.Hidden))
                {
                    inputItems.Add(i);
                }
            }
            foreach (BlockItem i in Outblock.Outputs)
            {
                if (!(i.Hidden))
                {
                    outputItems.Add(i);
                }
            }
            outputdgrid.ItemsSource = outputItems;
            inputdgrid.ItemsSource = inputItems;
            // checkInOut counts hidden ports too, so it can pass while a grid is empty; the
            // Items.Count guards below handle that case.
            if ((bool)checkInOut())
            {
                // The handlers are attached before the preselection below, so assigning
                // SelectedItem runs them and sets the discrete flags.
                inputdgrid.SelectionChanged += inputdgrid_SelectionChanged;
                inputdgrid.PreviewKeyDown += inputdgrid_PreviewKeyDown;
                outputdgrid.SelectionChanged += outputdgrid_SelectionChanged;
                outputdgrid.PreviewKeyDown += outputdgrid_PreviewKeyDown;
                inputdgrid.LoadingRow += inrowLoaded;
                // Built before preselection, so an input that is already taken is never chosen
                // automatically.
                buildBlacklist();
                if (outputdgrid.Items.Count > 0)
                    outputdgrid.SelectedItem = outputdgrid.Items[0];
                // Selects the first free input whose DefaultTagType equals the first output's. For
                // example, with a BIT output and inputs of another type, BIT (taken) and BIT, the
                // third input is chosen; if none matches, nothing is selected.
                for (int i = 0; outputdgrid.Items.Count > 0 && i < inputdgrid.Items.Count; i++)
                {
                    if (((BlockItem)inputdgrid.Items[i]).DefaultTagType == ((BlockItem)outputdgrid.Items[0]).DefaultTagType)
                    {
                        if (!Blacklist.Contains(((BlockItem)inputdgrid.Items[i]).Name))
                        {
                            inputdgrid.SelectedItem = inputdgrid.Items[i];
                            break;
                        }
                    }
                }
                valid = true; ;
            }
            else
            {
                valid = false;
            }
        }

        private void outputdgrid_PreviewKeyDown(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) { Close(); }
            // Ctrl+Return confirms, while Escape closes with DialogResult unset and the connection
            // untouched.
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
                    case Key.Right:
                        // Deferred at Background priority so the move runs after the grid has
                        // handled the key, sending focus to the element right of the output grid.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            outputdgrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                        }), System.Windows.Threading.DispatcherPriority.Background);
                        break;
                    case Key.Return:

                        break;
                    default:
                        break;
                }
            }
        }
        private void inputdgrid_PreviewKeyDown(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) { Close(); }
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
                        // Mirrors the output grid: Left sends focus to the element left of the
                        // input grid, deferred in the same way.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            inputdgrid.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                        }), System.Windows.Threading.DispatcherPriority.Background);
                        break;
                    case Key.Return:

                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// The input block is tested first, so when neither block has ports only the input block's
        /// message appears; either failure sets thisconnection to null and returns false.
        /// </summary>
        private bool? checkInOut()
        {
            if (Inblock.Inputs.Count >= 1 && Outblock.Outputs.Count >= 1)
            {
                return true;
            }
            if (Inblock.Inputs.Count < 1)
            {
                MessageBox.Show(this, "The block " + Inblock.DisplayName + " has no inputs.  A connection cannot be made.", "Invalid action", MessageBoxButton.OK);
                thisconnection = null;
                return false;
            }
            if (Outblock.Outputs.Count < 1)
            {
                MessageBox.Show(this, "The block " + Outblock.DisplayName + " has no outputs.  A connection cannot be made.", "Invalid action", MessageBoxButton.OK);
                thisconnection = null;
                return false;
            }
            return false;
        }

        /// <summary>
        /// For each connection on InputBlockItem's connectors that comes from another item, its
        /// InputNameTxT is added if it names a row. The input this connection already uses is not
        /// added, so editing keeps it selectable.
        /// </summary>
        private void buildBlacklist()
        {
            Blacklist = new List<string>();
            List<Connector> buffer = new List<Connector>();
            // InputBlockItem must sit directly on a DesignerCanvas; thisconnection is non-null
            // here because this runs only after checkInOut has passed.
            DesignerCanvas.DesignerCanvas parentdc = (DesignerCanvas.DesignerCanvas)InputBlockItem.Parent;
            parentdc.GetConnectors(InputBlockItem, buffer);
            foreach (Connector c in buffer)
            {
                foreach (Connection conn in c.conVMod.ConnectionsLt)
                {
                    if (conn.connVMod.SourceCt.conVMod.ParentDesignerItemDI != InputBlockItem)
                    {
                        for (int i = 0; i < inputdgrid.Items.Count; i++)
                        {
                            if (conn.connVMod.InputNameTxT == ((BlockItem)inputdgrid.Items[i]).Name)
                            {
                                if (thisconnection.connVMod.InputNameTxT != ((BlockItem)inputdgrid.Items[i]).Name)
                                {
                                    Blacklist.Add(conn.connVMod.InputNameTxT);
                                }
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Runs as each row is generated; both branches set the colour and IsEnabled, so a row's
        /// look depends only on its own item.
        /// </summary>
        private void inrowLoaded(object sender, DataGridRowEventArgs e)
        {
            BlockItem i = (BlockItem)e.Row.Item;
            if (Blacklist.Contains(i.Name))
            {
                e.Row.Foreground = Brushes.Gray;
                e.Row.IsEnabled = false;
            }
            else
            {
                e.Row.Foreground = Brushes.Black;
                e.Row.IsEnabled = true;
            }
        }


        private void inputdgrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (inputdgrid.SelectedItem != null)
            {
                SelectedInput = (BlockItem)inputdgrid.SelectedItem;
                // Only these two spellings count as discrete, and any other DefaultTagType is
                // analog; a null selection keeps the previous values.
                if (SelectedInput.DefaultTagType == "BIT" || SelectedInput.DefaultTagType == "Bit")
                {
                    isInputDiscrete = true;
                }
                else
                {
                    isInputDiscrete = false;
                }
            }

        }

        private void outputdgrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (outputdgrid.SelectedItem != null)
            {
                SelectedOutput = (BlockItem)outputdgrid.SelectedItem;

                if (SelectedOutput.DefaultTagType == "BIT" || SelectedOutput.DefaultTagType == "Bit")
                {
                    isOutputDiscrete = true;
                }
                else
                {
                    isOutputDiscrete = false;
                }
            }
        }

        public ICommand ConfirmEnter
        {
            get
            {
                // Created on first read and cached, so every read returns the same command.
                return someCommand ?? (someCommand = new ActionCommand(() =>
                {
                    closeAndConfirm();
                }));
            }
        }
        /// <summary>
        /// Fills in missing selections, then links the pair if both are the same kind. A mismatch
        /// shows a message and leaves the window open; a side still missing closes with
        /// DialogResult false.
        /// </summary>
        private void closeAndConfirm()
        {
            if (outputdgrid.SelectedItem != null)
                SelectedOutput = (BlockItem)outputdgrid.SelectedItem;
            else
            {
                // Setting SelectedIndex fires outputdgrid_SelectionChanged, which refreshes
                // isOutputDiscrete before the comparison below.
                outputdgrid.SelectedIndex = 0;
                SelectedOutput = (BlockItem)outputdgrid.SelectedItem;
            }
            if (inputdgrid.SelectedItem != null)
                SelectedInput = (BlockItem)inputdgrid.SelectedItem;
            else
            {
                // The first row is used only if it is free; otherwise SelectedInput keeps the
                // value it already had.
                if (inputdgrid.Items.Count > 0 && !Blacklist.Contains(((BlockItem)inputdgrid.Items[0]).Name))
                {
                    inputdgrid.SelectedIndex = 0;
                    SelectedInput = (BlockItem)inputdgrid.SelectedItem;
                }
            }  
            if (SelectedInput != null && SelectedOutput != null)
            {
                if (isOutputDiscrete == isInputDiscrete)
                {
                    thisconnection.connVMod.OutputBi = SelectedOutput;
                    thisconnection.connVMod.sourceaddNum = Outblock.addNum;
                    thisconnection.connVMod.InputBi = SelectedInput;
                    thisconnection.connVMod.sinkaddNum = Inblock.addNum;
                    DialogResult = true;
                    Close();
                }
                else
                {
                    // The message names the output's kind first and the input's second; for
                    // example, a BIT output with a non-BIT input gives "Discrete" then "Analog".
                    string discrete;
                    string analog;
                    if (isOutputDiscrete)
                        discrete = "Discrete";
                    else
                        discrete = "Analog";
                    if (isInputDiscrete)
                        analog = "Discrete";
                    else
                        analog = "Analog";
                    MessageBox.Show(this, "An output of type " + discrete + " can not be connected to an input of type " + analog + ".", "Type Mismatch", MessageBoxButton.OK);
                }

            }
            else
            {
                // Reached when either side has no selection; thisconnection is also dropped here.
                thisconnection = null;
                DialogResult = false;
                Close();
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            closeAndConfirm();
        }

    }
}
