/*
 * Shows the visible outputs of a source block and writes the chosen one into a connection's view
 * model as its output item, together with the source block's address number. Outputs whose Tagable
 * flag is off are collected into a blacklist and shown as red, disabled rows. When exactly one
 * visible output is not blacklisted, it is assigned in the constructor and AutoAssigned is set.
 * Otherwise the user confirms with OK or Ctrl+Enter, and Escape closes without a result.
 */
using DraveZa_Library;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace VelvaVio.View
{
    /// <summary>
    /// Window that allows users to select a specific block output for connections
    /// </summary>
    public partial class OutScreen : Window
    {
        /// <summary>
        /// Outputs not marked Hidden, in the block's order; these are the grid's rows.
        /// </summary>
        private List<BlockItem> outputItems = new List<BlockItem>();
        /// <summary>
        /// Names of non-taggable outputs; rows and choices are matched against it by name.
        /// </summary>
        private List<string> TagBlacklist = new List<string>();
        Connection thisconnection;
        BlockItem SelectedOutput;
        BlockVM Outblock;
        public bool AutoAssigned;
        public OutScreen(DesignerItem outputBlock, Connection newThis)
        {
            App bas = App.Instance;
            Owner = bas.StartWindow;

            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            InitializeComponent();


            thisconnection = newThis;

            // The block's content must be a BlockVM, or the cast throws.
            Outblock = (BlockVM)outputBlock.Content;
            foreach (BlockItem bItem in Outblock.Outputs)
            {
                if (!bItem.Hidden)
                {
                    outputItems.Add(bItem);
                }
            }

            outputdgrid.ItemsSource = outputItems;
            outputdgrid.PreviewKeyDown += dgrid_KeyDown;

            // The blacklist must exist before the auto-assign count, which depends on it.
            buildTagBlacklist();

            // Auto-assigns when exactly one visible output is not blacklisted.
            if (outputItems.Count(i => !TagBlacklist.Contains(i.Name)) == 1)
            {
                // Only one item passes the test, so autoAssign runs once; e.g. outputs A
                // (taggable), B (not taggable) and hidden C leave only A to assign.
                foreach(BlockItem bItem in outputItems)
                {
                    if(!TagBlacklist.Contains(bItem.Name))
                    {
                        autoAssign(bItem);
                    }
                }
            }

            outputdgrid.LoadingRow += outrowLoaded;

        }

        /// <summary>
        /// Scans all outputs, hidden ones included, and rebuilds the list from scratch.
        /// </summary>
        private void buildTagBlacklist()
        {
            TagBlacklist = new List<string>();
            foreach (BlockItem bItem in Outblock.Outputs)
            {
                if (!bItem.Tagable)
                {
                    TagBlacklist.Add(bItem.Name);
                }
            }
        }

        private void outrowLoaded(object sender, DataGridRowEventArgs e)
        {
            BlockItem bItem = (BlockItem)e.Row.Item;
            // Non-taggable outputs are drawn red and disabled; other rows are explicitly reset to
            // black and enabled.
            if (TagBlacklist.Contains(bItem.Name))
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

        /// <summary>
        /// Escape closes without setting DialogResult; Ctrl+Enter, with Control as the only
        /// modifier, confirms like OK, and PreviewKeyDown sees these keys before the grid handles
        /// them.
        /// </summary>
        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
            {
                confChangesAndClose();
            }
        }
        /// <summary>
        /// A selected row is used as is; both paths write the output item and the block's addNum to
        /// the connection view model, then close with a true result.
        /// </summary>
        private void confChangesAndClose()
        {
            if (outputdgrid.SelectedItem != null)
            {
                SelectedOutput = (BlockItem)outputdgrid.SelectedItem;
                thisconnection.connVMod.OutputBi = SelectedOutput;
                thisconnection.connVMod.sourceaddNum = Outblock.addNum;
            }
            else
            {
                // With no selection the first visible taggable output is used. If there is none,
                // the selection stays null and OutputBi is set to null.
                outputdgrid.SelectedItem = outputItems.FirstOrDefault(i => !TagBlacklist.Contains(i.Name));
                SelectedOutput = (BlockItem)outputdgrid.SelectedItem;
                thisconnection.connVMod.OutputBi = SelectedOutput;
                thisconnection.connVMod.sourceaddNum = Outblock.addNum;
            }
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Writes the same fields as a confirm but leaves the window open, only raising
        /// AutoAssigned.
        /// </summary>
        private void autoAssign(BlockItem bItem)
        {
            SelectedOutput = bItem;
            thisconnection.connVMod.OutputBi = SelectedOutput;
            thisconnection.connVMod.sourceaddNum = Outblock.addNum;
            AutoAssigned = true;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            confChangesAndClose();
        }
    }
}
