/*
 * Shows one node's configuration in a window. The constructor has the node's block number list
 * build numbered visual blocks from the node and its item definition, binds them to a grid, and
 * fills labels with the node number and version fields. Selecting a grid row lists that block's
 * inputs and outputs. Menu handlers save the node to a .pfscr file, write its configuration to a
 * chosen folder, run the node's configuration comparison, or push its block inputs into the
 * matching node in the application's node manager. The selection and menu action handlers catch
 * any exception and report it in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VelvaVio.FSCBufferObjects.OutBuffer;
using VelvaVio.NewFileStructure.Common;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Interaction logic for FSCEditPage.xaml
    /// </summary>
    public partial class FSCNodeView : Window
    {
        /// <summary>
        /// The node being viewed; its configuration data feeds the labels and the save and export
        /// handlers.
        /// </summary>
        private readonly FSCNode _node;
        /// <summary>
        /// Blocks keyed by number, shared by the grid binding and the parameter export, so the
        /// export sends the same block objects the grid shows.
        /// </summary>
        private readonly Dictionary<int, VisualBlock> _numberedVisualBlockList;

        public FSCNodeView(FSCNode node)
        {
            InitializeComponent();
            _node = node;
            var numberedBlockList = _node.BlockNumberList;
            // MakeNumberedBlockLists must run before NumberedVisualBlockList is read on the next
            // line.
            numberedBlockList.MakeNumberedBlockLists(_node, _node.ConfigurationData.ItemDef);
            _numberedVisualBlockList = numberedBlockList.NumberedVisualBlockList;

            // Binding a dictionary makes each grid row a KeyValuePair, which the selection handler
            // relies on.
            blockListGrid.ItemsSource = _numberedVisualBlockList;

            lblNodeNumber.Content = _node.ConfigurationData.ConfigurationInfo.NodeNumber;
            // Major and minor are joined with a dot, so 2 and 5 give "2.5".
            lblBlockwareVersion.Content = _node.ConfigurationData.ItemDef.BLOCKWARE_MAJOR_VERSION + "." +
                                          _node.ConfigurationData.ItemDef.BLOCKWARE_MINOR_VERSION;
            lblMemoryMapVersion.Content = _node.ConfigurationData.ItemDef.MEMORY_MAP_VERSION;
        }

        private void BlockListGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // SelectedItem is null when the selection is cleared; the input and output lists
                // then keep showing the last block.
                if (blockListGrid.SelectedItem != null)
                {
                    // Unboxing to KeyValuePair<int, VisualBlock> matches the dictionary bound in
                    // the constructor; any other item type throws and shows the error box.
                    var item = (KeyValuePair<int, VisualBlock>) blockListGrid.SelectedItem;
                    BlockInputs.ItemsSource = item.Value.Inputs;
                    BlockOutputs.ItemsSource = item.Value.Outputs;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An error occurred trying to select that block, the data displayed may not correct",
                    "Block Selection Error", MessageBoxButton.OK);
            }
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var fileDialog = new Microsoft.Win32.SaveFileDialog();
                fileDialog.Filter = "Files (*.pfscr)|*.pfscr|All Files (*.*)|*.*";
                // ShowDialog returns a nullable bool, so comparing with true treats both cancel
                // and null as no save.
                if (fileDialog.ShowDialog() == true)
                {
                    FileHandler.SaveAsPFSCR(fileDialog.FileName, _node.ItemDef, _node.ConfigurationData);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An error occurred trying to save this node to a file", "Node Save Error",
                    MessageBoxButton.OK);
            }
        }

        private void ExportToSDCard_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new System.Windows.Forms.FolderBrowserDialog();
                // Because && short-circuits, the overwrite prompt appears only after a folder is
                // chosen; declining either dialog writes nothing.
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && MessageBox.Show(
                        "This operation may overwrite some files it the selected directory. Do you want to continue?",
                        "Informational", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // SaveEEP returns the path it wrote, which is shown to the user.
                    var savedTo = FileHandler.SaveEEP(dialog.SelectedPath, _node.ConfigurationData);
                    MessageBox.Show("Saved to " + savedTo, "Informational", MessageBoxButton.OK);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An error occurred trying to export this node to a file", "Export Error",
                    MessageBoxButton.OK);
            }
        }

        private void CompareWithDraw_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _node.CompareConfigurations();
            }
            catch (Exception)
            {
                MessageBox.Show(
                    "An error occurred trying to compare this node's config to the config open in velvavio",
                    "Comparison Error", MessageBoxButton.OK);
            }
        }

        private void ExportParameters_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The node number is used as the key into Nodes. A number with no matching node
                // throws and lands in the catch below.
                App.Instance.FSCNodeManager.Nodes[_node.ConfigurationData.ConfigurationInfo.NodeNumber]
                    .UpdateVisualBlockInputs(_numberedVisualBlockList.Values.ToList());
                // Reached only if the lookup and update above did not throw.
                MessageBox.Show(
                    String.Format("Successfully exported this node's parameters to node {0} in the velvavio config",
                        _node.ConfigurationData.ConfigurationInfo.NodeNumber), "Export Successful", MessageBoxButton.OK);
            }
            catch (Exception)
            {
                MessageBox.Show(
                    "An error occurred trying to export this node's parameters to the config open in velvavio",
                    "Export Error", MessageBoxButton.OK);
            }
        }

        private void FileMenuItem_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            // Both buttons are enabled only while ExistingCanvas holds at least one entry; the
            // check reruns each time the File menu is pressed, so it follows changes made
            // elsewhere.
            btnCompare.IsEnabled = App.Instance.FSCNodeManager.ExistingCanvas.Count > 0;
            btnExportParameters.IsEnabled = App.Instance.FSCNodeManager.ExistingCanvas.Count > 0;
        }
    }
}
