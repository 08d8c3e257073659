/*
 * Dialog that picks which output of a source block a connection carries. It lists the block's
 * non-hidden outputs, or all outputs in debug mode. Outputs that cannot be tagged are listed by
 * name, and their rows are shown red and disabled. When just one visible taggable output exists,
 * it is assigned at once and AutoAssigned is set. Each assignment writes the chosen output and the
 * source block's addNum into the connection's view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using DraveZa.View.DesignerCanvas;
using DraveZa.ViewModel;
using DraveZa_Library;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for OutScreen.xaml
    /// </summary>
    public partial class OutScreen : Window
    {
        /// <summary>
        /// Visible outputs only; auto-assignment and the OK fallback pick from this list even when
        /// debug mode shows every output.
        /// </summary>
        List<BlockItem> outputItems = new List<BlockItem>();
        Connection thisconnection;
        BlockItem SelectedOutput;
        BlockVM Outblock;
        /// <summary>
        /// Names of outputs whose Tagable flag is false; matching is by name, so outputs that share
        /// a name are treated alike.
        /// </summary>
        List<string> TagBlacklist = new List<string>();
        public bool AutoAssigned;
        public OutScreen(DesignerItem outputBlock, Connection newThis)
        {
            var bas = App.Instance;
            Owner = (Window)bas.StartWindow ;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            thisconnection = newThis;
            // The cast throws if the block's content is not a BlockVM.
            Outblock = (BlockVM)outputBlock.Content;
           
            foreach (BlockItem item in Outblock.Outputs)
            {
                if (!item.Hidden)
                {
                    outputItems.Add(item);
                }
            }
            if (App.Instance.DebugMode)
                outputdgrid.ItemsSource = Outblock.Outputs;
            else
                outputdgrid.ItemsSource = outputItems;
            
            buildTagBlacklist();
            // Auto-assigns when exactly one visible output is not blacklisted.
            if(outputItems.Count(i => !TagBlacklist.Contains(i.Name)) == 1)//if there is only one available output signal, auto assign it
            {
                foreach(BlockItem itm in outputItems)
                {
                   // Only one visible output is taggable here, so it is the one assigned.
                   if(!TagBlacklist.Contains(itm.Name))
                    {
                        autoAssign(itm);
                    }
                }    
            }
            // Row styling reads TagBlacklist, which is built above before any row loads.
            outputdgrid.LoadingRow += outrowLoaded;
        }

        private void buildTagBlacklist()
        {
            TagBlacklist = new List<string>();
            foreach(BlockItem bitm in Outblock.Outputs)
            {
                if(!bitm.Tagable)
                {
                    TagBlacklist.Add(bitm.Name);
                }
            }
        }

        private void outrowLoaded(object sender, DataGridRowEventArgs e)
        {
            BlockItem bitm = (BlockItem)e.Row.Item;
            if(TagBlacklist.Contains(bitm.Name))
            {
                e.Row.Foreground = Brushes.Red;
                e.Row.IsEnabled = false;
            }
            else
            {
                e.Row.Foreground = Brushes.Black;
                e.Row.IsEnabled = true;
            }
        }



        private void autoAssign(BlockItem bItem)
        {
            SelectedOutput = bItem;
            thisconnection.connVMod.OutputBi = SelectedOutput;
            thisconnection.connVMod.sourceaddNum = Outblock.addNum;
            // Lets the caller see that an output was chosen without the user; auto-assignment does
            // not close the window.
            AutoAssigned = true;
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if(outputdgrid.SelectedItem != null)
            { 
            SelectedOutput = (BlockItem)outputdgrid.SelectedItem;
            thisconnection.connVMod.OutputBi = SelectedOutput;
            thisconnection.connVMod.sourceaddNum = Outblock.addNum;
            }
            else
            {
                // With nothing selected, OK falls back to the first visible taggable output;
                // if there is none, OutputBi is left null.
                outputdgrid.SelectedItem = outputItems.FirstOrDefault(i => !TagBlacklist.Contains(i.Name));
                SelectedOutput = (BlockItem)outputdgrid.SelectedItem;
                thisconnection.connVMod.OutputBi = SelectedOutput;
                thisconnection.connVMod.sourceaddNum = Outblock.addNum;
            }
            this.DialogResult = true;
            this.Close();
        }
    }
}
