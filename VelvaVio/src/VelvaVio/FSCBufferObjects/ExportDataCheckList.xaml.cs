/*
 * Lets the user pick nodes of an FSCNodeManager and export each one's configuration to a folder.
 * The constructor adds one checkbox per node key, and an "export all" box overrides and disables
 * the individual boxes. On export, every eligible node is first run through a single shared
 * FSCErrorChecker. Only if its report passes does the user choose a folder; each node is then
 * saved after its own overwrite confirmation, and OIT tag data may follow as a CSV. The window
 * closes at the end, whatever the outcome.
 */
using Microsoft.Win32;
using VelvaVio.NewFileStructure.Common;
using VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Interaction logic for ExportDataCheckList.xaml
    /// </summary>
    public partial class ExportDataCheckList : Window
    {
        /// <summary>
        /// Source of the node dictionary, the MDB list and the build and export helpers used by
        /// both the checks and the save step.
        /// </summary>
        FSCNodeManager nodeManager;
        /// <summary>
        /// One checkbox per node key. Each box's Tag holds the int key that the export loops cast
        /// back to index nodeManager.Nodes.
        /// </summary>
        List<CheckBox> nodes = new List<CheckBox>();

        public ExportDataCheckList(FSCNodeManager thisnodemanager)
        {
            this.InitializeComponent();

            this.nodeManager = thisnodemanager;

            foreach (int key in thisnodemanager.Nodes.Keys)
            {
                CheckBox cb = new CheckBox();
                cb.Name = "nodeCheck" + key;
                cb.Content = "Node " + key;
                cb.Tag = key;
                // Boxes are stacked by key rather than by insertion order: key 0 sits 15 units
                // down and key 2 sits 45. Gaps in the keys leave gaps in the list.
                cb.Margin = new Thickness(0, 15 * (key + 1), 0, 0);
                cb.Click += node_Click;
                nodes.Add(cb);
                sdGroupBox.Children.Add(cb);
            }
        }

        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();

            // A single checker collects results for every node checked below, so CheckReport
            // judges all of them together.
            FSCErrorChecker error = new FSCErrorChecker(nodeManager.Nodes, nodeManager.MDBList);

            if (exportAllNodes.IsChecked == true)
            {
                foreach (int key in nodeManager.Nodes.Keys)
                {
                    // A node is checked only if its page-1 children list is non-empty and an item
                    // definition is loaded. Otherwise it contributes nothing to the report.
                    if (nodeManager.Nodes[key].NodePages[1].Children.Count > 0 && BelviLia.GlobalVariables.LoadedItemDef != null)
                    {
                        BelviLia.FSCItemSet def = BelviLia.GlobalVariables.LoadedItemDef;
                        byte[] blockword = Encoding.ASCII.GetBytes(nodeManager.GetBlockwareName());
                        OutBuffer.BlockwareDefinitions bwDefsPre = nodeManager.GetBlockwareDefinitions(nodeManager.Nodes[key], def);
                        // For each node, the blockware definitions are fetched, the manager is
                        // built for examination, and then block storage, pre-write and open checks
                        // run in turn, all reporting into the shared checker.
                        nodeManager.BuildForExamine();
                        nodeManager.Nodes[key].CheckBlockStorage(error, false);
                        error.PreWriteErrorCheck(false, bwDefsPre);
                        error.OpenCheck(nodeManager.Nodes[key], null, false, false);
                    }
                }
            }
            else
            {
                foreach (CheckBox nodeC in nodes)
                {
                    // Same check sequence as the export-all branch, applied only to ticked boxes,
                    // with the node found through the box's Tag.
                    if (nodeC.IsChecked == true && nodeManager.Nodes[(int)nodeC.Tag].NodePages[1].Children.Count > 0 && BelviLia.GlobalVariables.LoadedItemDef != null)
                    {
                        BelviLia.FSCItemSet def = BelviLia.GlobalVariables.LoadedItemDef;
                        byte[] blockword = Encoding.ASCII.GetBytes(nodeManager.GetBlockwareName());
                        OutBuffer.BlockwareDefinitions bwDefsPre = nodeManager.GetBlockwareDefinitions(nodeManager.Nodes[(int)nodeC.Tag], def);
                        nodeManager.BuildForExamine();
                        nodeManager.Nodes[(int)nodeC.Tag].CheckBlockStorage(error, false);
                        error.PreWriteErrorCheck(false, bwDefsPre);
                        error.OpenCheck(nodeManager.Nodes[(int)nodeC.Tag], null, false, false);
                    }
                }
            }

            // Everything below is gated on this report. If it returns false, no folder is asked
            // for, nothing is saved, and the window still closes.
            if (error.CheckReport(""))
            {
                if (BelviLia.GlobalVariables.FileName != null)
                {
                    // Sets the folder dialog's default to the loaded file's directory by dropping
                    // the last backslash-separated segment, so "C:\proj\plant.x" gives "C:\proj".
                    // A name with no backslash gives an empty path.
                    string[] pathParts = BelviLia.GlobalVariables.FileName.Split('\\');
                    string[] dirList = new string[pathParts.Length - 1];
                    for (int i = 0; i < dirList.Length; i++)
                    {
                        dirList[i] = pathParts[i];
                    }
                    dlg.SelectedPath = string.Join("\\", dirList);
                }

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (exportAllNodes.IsChecked == true)
                    {
                        foreach (int key in nodeManager.Nodes.Keys)
                        {
                            string path = dlg.SelectedPath;
                            FSCConfiguration config = nodeManager.BuildFSCConfiguration(nodeManager.Nodes[key], nodeManager);

                            // The confirmation is asked once per node and all nodes go to the same
                            // folder, so answering No skips only that node's save.
                            if (MessageBox.Show("This operation may overwrite some files it the selected directory. Do you want to continue?", "Informational", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                // SaveEEP returns the path it wrote, which is shown to the user.
                                string save = FileHandler.SaveEEP(path, config);
                                MessageBox.Show("Saved to " + save, "Informational", MessageBoxButton.OK);
                            }
                        }
                    }
                    else
                    {
                        foreach (CheckBox nodeC in nodes)
                        {
                            if (nodeC.IsChecked == true)
                            {
                                string path = dlg.SelectedPath;
                                // Nodes are looked up through the Tag key, and each ticked node
                                // gets its own configuration build and confirmation.
                                FSCConfiguration config = nodeManager.BuildFSCConfiguration(nodeManager.Nodes[(int)nodeC.Tag], nodeManager);
                                if (MessageBox.Show("This operation may overwrite some files it the selected directory. Do you want to continue?", "Informational", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    string save = FileHandler.SaveEEP(path, config);
                                    MessageBox.Show("Saved to " + save, "Informational", MessageBoxButton.OK);
                                }
                            }
                        }
                    }

                    if (oitTagEx.IsChecked == true)
                    {
                        // Used as is when no file is loaded.
                        string filename = "ExportedOITTagData.csv"; 

                        if(BelviLia.GlobalVariables.FileName != null)
                        {
                            filename = Path.GetFileName(BelviLia.GlobalVariables.FileName);
                            // Strips exactly five characters on the assumption of a dot plus
                            // four-letter extension, so "plant.abcd" becomes "plant_OIT.csv".
                            filename = filename.Remove(filename.Length - 5, 5);
                            filename += "_OIT.csv";
                        }

                        Microsoft.Win32.SaveFileDialog dlg2 = new Microsoft.Win32.SaveFileDialog();
                        dlg2.DefaultExt = ".csv";
                        dlg2.Filter = "CSV Documents (.csv)|*.csv";
                        dlg2.FileName = filename;
                        // The CSV dialog opens in the folder just chosen for the configuration
                        // files.
                        dlg2.InitialDirectory = dlg.SelectedPath;

                        if ((bool)dlg2.ShowDialog())
                        {
                            this.nodeManager.ExportTagData(dlg2.FileName);
                        }
                    }
                }
            }
            // Reached on every path: after a failed report, a cancelled folder dialog, or a
            // finished export.
            this.Close();
        }

        /// <summary>
        /// If export-all is on when a node box is clicked, export-all is turned off, every node box
        /// is re-enabled, and the clicked box is forced checked so the click still registers as a
        /// selection.
        /// </summary>
        private void node_Click(object sender, RoutedEventArgs e)
        {
            if (exportAllNodes.IsChecked == true)
            {
                exportAllNodes.IsChecked = false;
                foreach (CheckBox nn in nodes)
                {
                    nn.IsEnabled = true;
                }
                (e.Source as CheckBox).IsChecked = true;
            }
        }

        /// <summary>
        /// While export-all is checked, each node box is cleared and disabled so only the
        /// export-all branch applies. In the other case the boxes are re-enabled.
        /// </summary>
        private void exportAllNodes_Checked(object sender, RoutedEventArgs e)
        {
            if (exportAllNodes.IsChecked == true)
            {
                foreach (CheckBox nn in nodes)
                {
                    if (nn.IsChecked == true)
                    {
                        nn.IsChecked = false;
                    }
                    nn.IsEnabled = false;
                }
            }
            else
            {
                foreach (CheckBox nn in nodes)
                {
                    nn.IsEnabled = true;
                }
            }

        }
    }
}
