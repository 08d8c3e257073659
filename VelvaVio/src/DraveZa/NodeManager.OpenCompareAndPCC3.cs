/*
 * Loads drawing data from serialized XML into the node manager, either as a comparison file whose
 * metadata goes into CompareVariables or as a PCC3 Access database converted into the same XML
 * layout. A load first picks the blockware definitions through ItemDefInterface, which fills the
 * shared LoadedDef, loadedSpecs and BlockBox. It then rebuilds the nodes, canvases, panel data and
 * Modbus settings from the XML. The PCC3 path builds a root element from the converted blocks,
 * saves it to a temporary file, then reads that file back and opens it through openXML as an
 * ordinary save file. Both open paths call cleanupNodeManager only after the XML has loaded, so a
 * file that cannot be read leaves the current drawing in place.
 */
using GongSolutions.Wpf.DragDrop.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using DragDeltaEventArgs = System.Windows.Controls.Primitives.DragDeltaEventArgs;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventHandler = System.Windows.DragEventHandler;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using DataObject = System.Windows.DataObject;
using DraveZa_Library;
using DraveZa.View.DesignerCanvas;
using DraveZa.ViewModel;
using System.Windows;
using PowerLink;

namespace DraveZa
{
    public partial class NodeManager
    {
        /// <summary>
        /// Fills CompareVariables and the manager's nodes, canvases and settings from a comparison
        /// save file. Most content is read only when the loaded definition version matches
        /// DingoItemDef. The Modbus list update, duplicate check and inherited tag correction run
        /// whether or not the versions match.
        /// </summary>
        void openCompXML(XElement root)
        {
            try
            {
                // Reset before anything is read, so a comparison that fails partway still starts
                // out marked as unchanged.
                CompareVariables.ChangesMade = false;
                if (root == null)
                    return;
                // Both version element names are checked in turn. If a file carries both, the
                // second one read overrides the first.
                string fscDrawVer = "";
                if (root.Element("CreatedwithDraveZaversion") != null)
                    fscDrawVer = root.Element("CreatedwithDraveZaversion").Value;
                if (root.Element("CreatedwithFSCDrawversion") != null)
                    fscDrawVer = root.Element("CreatedwithFSCDrawversion").Value;
                CompareVariables.MadeWithFscDrawVersion = fscDrawVer;
                if (root.Element("CreatedOnDate") != null)
                    CompareVariables.MadeOnDate = root.Element("CreatedOnDate").Value;
                if (root.Element("LastRevisionDate") != null)
                    CompareVariables.RevisedOnDate = root.Element("LastRevisionDate").Value;
                // Element(...) returns null when DingoItemDef is absent, so reading .Value throws
                // and the load stops at this point.
                string blockwareVer = root.Element("DingoItemDef").Value; // Blockware version is required.
                string memoryVer = null;
                if (root.Element("FirmwareSpec") != null)
                    memoryVer = root.Element("FirmwareSpec").Value; // this one is optional, the program will default to 1 if this returns null.
                // Both values are set, so the stated memory spec is used. With only a blockware
                // version, memory spec "1" is used. With neither, no definitions are opened and
                // the previously loaded LoadedDef stays in effect.
                if (blockwareVer != null && blockwareVer != "" && memoryVer != null && memoryVer != "") // open the blockware version if there are values
                    openCompBlockwareVersion(blockwareVer, memoryVer);
                else
                if (blockwareVer != null && blockwareVer != "")
                    openCompBlockwareVersion(blockwareVer, "1");

                // The body runs only if definitions are loaded and their version equals the file's
                // number. For example, a file with "5" and LoadedDef.Version 5 proceeds. A failed
                // open or a different version skips all node and canvas loading.
                if (LoadedDef != null && LoadedDef.Version == Convert.ToInt16(blockwareVer))
                {
                    if (root.Element("DrawingNotes") != null)
                        CompareVariables.DrawingNotes = root.Element("DrawingNotes").Value;
                    if (root.Element("BlockwareID") != null)
                        CompareVariables.BlockwareID = root.Element("BlockwareID").Value;
                    if (root.Element("BlockwareRevision") != null)
                        CompareVariables.BlockwareVer = root.Element("BlockwareRevision").Value;
                    if (root.Element("BlockwareDescription") != null)
                        CompareVariables.BlockwareDes = root.Element("BlockwareDescription").Value;
                    // JobName acts as the marker for the whole job block, so the four elements
                    // that follow must also exist or their .Value throws.
                    if (root.Element("JobName") != null)
                    {
                        CompareVariables.JobName = root.Element("JobName").Value;
                        CompareVariables.JobNumber = root.Element("JobNumber").Value;
                        CompareVariables.CustomerName = root.Element("CustomerName").Value;
                        CompareVariables.OrigAuthor = root.Element("OriginalAuthor").Value;
                        CompareVariables.RevAuthor = root.Element("RevisionAuthor").Value;
                    }
                    if (root.Element("GlobalID") != null)
                    {
                        // Both IDs start equal. A later difference between newglobalID and
                        // oldglobalID therefore reflects a change made after opening.
                        CompareVariables.oldglobalID = Convert.ToUInt16(root.Element("GlobalID").Value);
                        CompareVariables.newglobalID = CompareVariables.oldglobalID;
                    }
                    // A Block is created for every named panel, but only the one named "Panel1" is
                    // kept. The others are discarded.
                    foreach (var node in root.Elements("Panels").Elements("Panel"))
                    {
                        if (node.Element("PanelName") != null)
                        {
                            Block newBlock = new Block();
                            newBlock.Name = node.Element("PanelName").Value.ToString();
                            if (newBlock.Name == "Panel1")
                                Panel1 = newBlock;
                        }
                    }
                    // NodeNumber and Description are required on each node. Missing
                    // PLINK_IA_Enabled or NextBlockNum elements leave the Node's own starting
                    // values in place.
                    foreach (var node in root.Elements("Nodes").Elements("Node")) // Get All Nodes to compare to
                    {
                        Node newNode = new Node(this);
                        newNode.NodeNumber = Convert.ToInt16(node.Element("NodeNumber").Value);
                        newNode.Description = node.Element("Description").Value;
                        if (node.Element("PLINK_IA_Enabled") != null)
                            newNode.PLINK_IA_Enabled = Convert.ToByte(node.Element("PLINK_IA_Enabled").Value);
                        if (node.Element("NextBlockNum") != null)
                        {
                            // BlockIncrement is read only inside this branch, so it must be
                            // present whenever NextBlockNum is.
                            newNode.nextBlocknum = Convert.ToInt16(node.Element("NextBlockNum").Value);
                            newNode.nextBlockincrement = Convert.ToInt16(node.Element("BlockIncrement").Value);
                        }
                        // When PLINK_IA_Enabled is absent, this check uses whatever value a new
                        // Node starts with.
                        if (newNode.PLINK_IA_Enabled == 0)
                        {
                            // Special case, we need to remove the PLINK_IA regs if the Node doesn't have it enabled..
                            MDBList.usedRegs.Remove(1001);
                            // Removing a register that is not in usedRegs has no effect, so this
                            // is harmless when several nodes have the feature disabled.
                            MDBList.usedRegs.Remove(1002);
                            MDBList.usedRegs.Remove(1003);
                        }
                        addNode(newNode);
                    }
                    // Canvases, panel data and Modbus settings are loaded only once at least one
                    // node is present.
                    if (Nodes.Count > 0)
                    {
                        foreach (var node in root.Elements("Canvases").Elements("Canvas"))
                        {
                            // Each canvas is given this manager and fills itself from its own XML
                            // element before being registered as a comparison canvas.
                            DesignerCanvas newCanvas = new DesignerCanvas(this);
                            newCanvas.canVMod.Open(node, newCanvas);
                            addCompCanvas(newCanvas);
                        }

                        if (root.Element("PanelData") != null)
                        {
                            XElement PanelDataSerialized = root.Element("PanelData");
                            // A new view model replaces any previous panelVM, and the same holds
                            // for ourModbusSettings below. When an element is missing, the earlier
                            // object is kept.
                            panelVM = new ViewModel.PanelDataScreenViewModel(this);
                            panelVM.DeSerialize(PanelDataSerialized);
                        }
                        if (root.Element("ModbusSettings") != null)
                        {
                            XElement ourModbusSerialized = root.Element("ModbusSettings");
                            ourModbusSettings = new ModbusSettings();
                            ourModbusSettings.DeSerialize(ourModbusSerialized);
                        }
                    }
                    // Runs after every canvas is registered, so all canvases are present when
                    // off-page connectors are colored.
                    colorOffpages();
                }
                // populate the modbus list with all the canvases in the file
                foreach (DesignerCanvas existingCanvas in ExistingCanvas)
                    MDBList.addCanvas(existingCanvas);
                // Runs through and unchecks repeating modbus addresses. 
                MDBList.checkForDuplicates();
                //Make sure all inherited tag values are the same as in it's parent.
                correctInheritedTagValues();
            }
            catch (Exception ex)
            { throw ex; }
        }

        /// <summary>
        /// Errors from reading or parsing the file are reported as an incompatible version, with
        /// the full exception text appended.
        /// </summary>
        public void Open(string filename)
        {
            try
            {
                // Loading comes before cleanup, so if reading the file throws, the existing nodes
                // are not cleared.
                XElement root = LoadSerializedDataFromFile(filename);
                cleanupNodeManager();
                openXML(root);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Application.Current.MainWindow, "This save file is from an incompatable version\n" + ex.ToString(), "Can't Open", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Selects the blockware for the main drawing. It records the version in DrawFileInfo and
        /// fills the shared LoadedDef, loadedSpecs and BlockBox.
        /// </summary>
        public void openBlockwareVersion(string version, string MemVersion)
        {
            // Item definitions from an earlier load are cleared first, so only those of the
            // requested version remain.
            DingoItemDef.clearItemDefs(); // making sure there are no leftover itemdefs to mess up our file.
            // Set before the open is attempted, so the requested version stays recorded even if
            // loading fails.
            DrawFileInfo.BlockwareVersion = version;
            if (LibraryInterfaces.ItemDefInterface.openBlockwareVersion(out LoadedDef, out loadedSpecs, version, MemVersion))
            {
                // The block expanders are rebuilt from the new BlockBox, so they must be loaded
                // after it is assigned.
                this.BlockBox = LoadedDef;
                loadBlockExpanders();
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, "The file you are trying to open uses blockware that this version of PCC4_Draw does not support", "Mismatching versions", MessageBoxButton.OK);
                // Adding is blocked only when the drawing has no nodes yet. A drawing that already
                // has nodes keeps its current state.
                if (Nodes.Count == 0)
                    App.Instance.StartWindow.readyToAdd = false;
            }
        }

        /// <summary>
        /// Same steps as openBlockwareVersion, except the version is stored in CompareVariables and
        /// DrawFileInfo is left untouched. Both methods share LoadedDef, loadedSpecs and BlockBox.
        /// </summary>
        public void openCompBlockwareVersion(string version, string MemVersion)
        {
            DingoItemDef.clearItemDefs(); // making sure there are no leftover itemdefs to mess up our file.
            CompareVariables.BlockwareVersion = version;
            if (LibraryInterfaces.ItemDefInterface.openBlockwareVersion(out LoadedDef, out loadedSpecs, version, MemVersion))
            {
                BlockBox = LoadedDef;
                loadBlockExpanders();
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, "The file you are trying to open uses blockware that this version of PCC4_Draw does not support", "Mismatching versions", MessageBoxButton.OK);
                if (Nodes.Count == 0)
                    App.Instance.StartWindow.readyToAdd = false;
            }
        }

        /// <summary>
        /// Converts a PCC3 database and then shows the error report. The "passed" message appears
        /// only when CheckReport returns true.
        /// </summary>
        public void OpenPCC3_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // This checker is replaced by the one returned from convertPCC3File.
            ErrorChecker newCheck = new ErrorChecker();
            convertPCC3File(out newCheck);
            if(newCheck.CheckReport("CAUTION!!!!, Ignoring these errors could result in unexpected blockware behavior and modbus communication failures.\n" +
                                          "Please contact a BRATAREX engineer to confirm no additional changes need to be made to the blockware."))
            {
                MessageBox.Show("Error Check Passed!", "No Errors", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Asks for an .mdb file, converts its blocks, writes them into the XML layout that openXML
        /// expects, saves it to a temp file and reopens it.
        /// </summary>
        public void convertPCC3File(out ErrorChecker newCheck)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "PCC3 Access DB Files (*.mdb)|*.mdb|All Files (*.*)|*.*";
            // Assigned before the dialog opens, so the out parameter holds a valid checker even
            // when the user cancels.
            newCheck = new ErrorChecker();
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    AccessDBReader mdbReader = new AccessDBReader(dialog.FileName);
                    openBlockwareVersion();
                    int linkbaseSetting = 0;
                    // Returns the converted view models and also outputs the link base setting and
                    // the checker with any conversion errors.
                    var ourVMList = ConvertPCC3BlocksToPCC4Blocks(mdbReader, out linkbaseSetting, out newCheck);
                    // and now the export

                    XElement root = new XElement("Root");
                    // first we write the constant information
                    XElement draw = new XElement("CreatedwithDraveZaversion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    // ToShortDateString follows the current culture, so the stored date format
                    // depends on the machine that runs the conversion.
                    XElement created = new XElement("CreatedOnDate", DateTime.Now.Date.ToShortDateString());
                    DrawFileInfo.RevisedOnDate = DateTime.Now.Date.ToShortDateString();
                    XElement revised = new XElement("LastRevisionDate", DrawFileInfo.RevisedOnDate);
                    XElement version = new XElement("DingoItemDef", DrawFileInfo.BlockwareVersion);
                    XElement firmwareVersion = new XElement("FirmwareSpec", loadedSpecs.Version);
                    XElement jobno = new XElement("BlockwareID", DrawFileInfo.BlockwareID);
                    XElement jobver = new XElement("BlockwareRevision", DrawFileInfo.BlockwareVer);
                    XElement jobdes = new XElement("BlockwareDescription", DrawFileInfo.BlockwareDes);
                    XElement jobName = new XElement("JobName", DrawFileInfo.JobName);
                    XElement repairnum = new XElement("JobNumber", DrawFileInfo.JobNumber);
                    XElement custName = new XElement("CustomerName", DrawFileInfo.CustomerName);
                    XElement origAuthor = new XElement("OriginalAuthor", DrawFileInfo.OrigAuthor);
                    XElement revAuthor = new XElement("RevisionAuthor", DrawFileInfo.RevAuthor);
                    XElement globalID = new XElement("GlobalID", DrawFileInfo.newglobalID);
                    // The IDs are made equal so the converted drawing starts with no pending
                    // global ID change.
                    DrawFileInfo.oldglobalID = DrawFileInfo.newglobalID;
                    XElement nodes = new XElement("Nodes");
                    // A PCC3 conversion always produces a single node numbered 0, with an empty
                    // description. Its next block number starts at 160 and its increment is 1.
                    XElement node1 = new XElement("Node");
                    XElement nodeNum = new XElement("NodeNumber", 0);
                    XElement nodeDes = new XElement("Description", "");
                    // Written as text, so it is read back through the same Convert.ToByte path as
                    // a normal save file.
                    XElement plinkIA = new XElement("PLINK_IA_Enabled", linkbaseSetting.ToString());
                    XElement nextblocknum = new XElement("NextBlockNum", 160);
                    XElement blockIncrement = new XElement("BlockIncrement", 1);
                    node1.Add(nodeNum);
                    node1.Add(nodeDes);
                    node1.Add(plinkIA);
                    node1.Add(nextblocknum);
                    node1.Add(blockIncrement);
                    nodes.Add(node1);

                    XElement canvases = GetCanvases(ourVMList);
                    XElement panelData = GetPanelData(ourVMList, mdbReader);

                    root.Add(draw);
                    root.Add(created);
                    root.Add(revised);
                    root.Add(version);
                    root.Add(firmwareVersion);
                    root.Add(jobno);
                    root.Add(jobver);
                    root.Add(jobdes);
                    root.Add(jobName);
                    root.Add(repairnum);
                    root.Add(custName);
                    root.Add(origAuthor);
                    root.Add(revAuthor);
                    root.Add(globalID);
                    root.Add(nodes);
                    root.Add(canvases);
                    root.Add(panelData);
                    // save this to a temp file.
                    DrawFileInfo.FileName = System.IO.Path.GetTempPath() + "tempfile.pcc4"; // we need to change the file name to just tempfile.pcc4
                    // File.Delete does not throw when the file is absent, so removing a stale temp
                    // file is safe on the first run.
                    System.IO.File.Delete(DrawFileInfo.FileName);
                    SaveFile(root);
                    // and now open the XML and continue as normal, we need to convert the PCC3 block values to PCC4 values.
                    if (System.IO.File.Exists(DrawFileInfo.FileName))
                    {
                        XElement Data = LoadSerializedDataFromFile(DrawFileInfo.FileName);
                        cleanupNodeManager();
                        openXML(Data);
                    }
                    else
                        MessageBox.Show("Conversion Failed!");
                }
                catch (Exception ex)
                {
                    // Any conversion error is shown with its stack trace as the body and its
                    // message as the title. No partial drawing is opened in that case.
                    System.Windows.MessageBox.Show(Application.Current.MainWindow, ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
