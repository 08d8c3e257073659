/*
 * Loads a saved drawing from an XML tree into the comparison fields, opens blockware definitions
 * for a requested version, and converts a PCC3 Access database into a PCC4 drawing. openCompXML
 * reads header metadata into CompareVariables and loads blockware through
 * openCompBlockwareVersion. It rebuilds nodes, canvases, panel data and Modbus settings only when
 * the loaded definitions' version equals the file's DingoItemDef value. Conversion builds the same
 * element layout in memory, saves it to a temporary file, then reopens it through
 * cleanupNodeManager and openXML, so a converted drawing goes through the normal load path.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using DraveZa_Library;
using System.Windows;
using System.IO;
using VelvaVio.ViewModel;
using VelvaVio.LibraryInterfaces;
using VelvaVio.View.DesignerCanvas;
using Microsoft.Win32;
using InteropTest;
using System.Reflection;
using System.Diagnostics;
using System.Linq;


namespace VelvaVio
{
    #region CompXMLOpener
    public partial class PCCIV_NodeManager
    {


        /// <summary>
        /// Fills CompareVariables rather than DrawFileInfo, so a second drawing can be loaded next
        /// to the current one; any exception is passed on to the caller.
        /// </summary>
        private void openCompXML(XElement root)
        {
            try
            {
                // Cleared before anything is read, so even a null root leaves ChangesMade false.
                CompareVariables.ChangesMade = false;
                if (root == null) { return; }

                // When both version elements exist, the FSCDraw one wins because it is checked
                // second; when neither exists an empty string is stored.
                string vers = "";
                if (root.Element("CreatedwithDraveZaversion") != null)
                {
                    vers = root.Element("CreatedwithDraveZaversion").Value;
                }
                if (root.Element("CreatedwithFSCDrawversion") != null)
                {
                    vers = root.Element("CreatedwithFSCDrawversion").Value;
                }
                CompareVariables.MadeWithFscDrawVersion = vers;

                if (root.Element("CreatedOnDate") != null)
                    CompareVariables.MadeOnDate = root.Element("CreatedOnDate").Value;

                if (root.Element("LastRevisionDate") != null)
                    CompareVariables.RevisedOnDate = root.Element("LastRevisionDate").Value;

                // DingoItemDef is required, since its Value is read with no null check.
                string version = root.Element("DingoItemDef").Value;
                string MemVersion = null;
                if (root.Element("FirmwareSpec") != null)
                {
                    MemVersion = root.Element("FirmwareSpec").Value;
                }
                // When FirmwareSpec is missing or empty, "1" is passed as the memory version; when
                // DingoItemDef is empty no blockware is opened and LoadedDef keeps whatever it
                // already held.
                if (version != null && version != "" && MemVersion != null && MemVersion != "")
                {
                    openCompBlockwareVersion(version, MemVersion);
                }
                else if (version != null && version != "")
                {
                    openCompBlockwareVersion(version, "1");
                }

                //Check Blockware version
                if (LoadedDef != null && LoadedDef.Version == Convert.ToInt16(version))
                {
                    //open blockware info
                    if (root.Element("DrawingNotes") != null)
                        CompareVariables.DrawingNotes = root.Element("DrawingNotes").Value;
                    // Each blockware metadata element is optional and copied only when present.
                    if (root.Element("BlockwareID") != null)
                        CompareVariables.BlockwareID = root.Element("BlockwareID").Value;
                    if (root.Element("BlockwareRevision") != null)
                        CompareVariables.BlockwareVer = root.Element("BlockwareRevision").Value;
                    if (root.Element("BlockwareDescription") != null)
                        CompareVariables.BlockwareDes = root.Element("BlockwareDescription").Value;
                    // A JobName element is taken to mean the other four job elements exist,
                    // because they are read without null checks.
                    if (root.Element("JobName") != null)
                    {
                        CompareVariables.JobName = root.Element("JobName").Value;
                        CompareVariables.JobNumber = root.Element("JobNumber").Value;
                        CompareVariables.CustomerName = root.Element("CustomerName").Value;
                        CompareVariables.OrigAuthor = root.Element("OriginalAuthor").Value;
                        CompareVariables.RevAuthor = root.Element("RevisionAuthor").Value;
                    }

                    // Old and new global IDs both start at the saved value, which must fit an
                    // unsigned 16-bit range (0 to 65535).
                    if (root.Element("GlobalID") != null)
                    {
                        CompareVariables.oldglobalID = Convert.ToUInt16(root.Element("GlobalID").Value);
                        CompareVariables.newglobalID = CompareVariables.oldglobalID;
                    }

                    // Panels without a PanelName are skipped, and only the one named "Panel1" is
                    // kept in Panel1; other named panels are built and then dropped.
                    foreach (XElement panelRoot in root.Elements("Panels").Elements("Panel"))
                    {
                        if (panelRoot.Element("PanelName") != null)
                        {
                            Block panel = new Block();
                            panel.Name = panelRoot.Element("PanelName").Value.ToString();
                            if (panel.Name == "Panel1")
                            {
                                Panel1 = panel;
                            }
                        }
                    }

                    //open the nodes
                    IEnumerable<XElement> nodes = root.Elements("Nodes").Elements("PCCIV_Node");
                    // PCCIV_Node elements take priority; the generic Node elements are read only
                    // when there are none, never both.
                    if (nodes.Count() == 0)
                    {
                        nodes = root.Elements("Nodes").Elements("Node");
                    }
                    foreach (XElement node in nodes)
                    {
                        PCCIV_Node newnode = new PCCIV_Node(this);
                        // NodeNumber and Description are required for every node.
                        newnode.NodeNumber = Convert.ToInt16(node.Element("NodeNumber").Value);
                        newnode.Description = node.Element("Description").Value;

                        if (node.Element("PLINK_IA_Enabled") != null)
                        {
                            newnode.PLINK_IA_Enabled = Convert.ToByte(node.Element("PLINK_IA_Enabled").Value);
                        }
                        // BlockIncrement is read only when NextBlockNum exists, and is then
                        // required too.
                        if(node.Element("NextBlockNum")!=null)
                        {
                            newnode.nextBlocknum = Convert.ToInt16(node.Element("NextBlockNum").Value);
                            newnode.nextBlockincrement = Convert.ToInt16(node.Element("BlockIncrement").Value);

                        }
                        // With PLINK disabled, registers 1001, 1002 and 1003 are released from
                        // MDBList.usedRegs for reuse.
                        if(newnode.PLINK_IA_Enabled == 0)
                        {
                            MDBList.usedRegs.Remove(1001);
                            MDBList.usedRegs.Remove(1002);
                            MDBList.usedRegs.Remove(1003);

                        }

                        // The node is added only after all its properties are set.
                        addNode(newnode);
                    }

                    // Canvases, panel data and Modbus settings are loaded only when at least one
                    // node was added; every canvas is opened as a PCC4 controller type.
                    if (Nodes.Count    != 0)
                    {
                        foreach (XElement can in root.Elements("Canvases").Elements("Canvas"))
                        {
                            DesignerCanvas newCanvas = new DesignerCanvas(this);
                            newCanvas.canVMod.Open(can, newCanvas, ControllerType.PCC4);
                            
                            addCompCanvas(newCanvas);
                        }
                        if (root.Element("PanelData") != null)
                        {
                            XElement panelData = root.Element("PanelData");
                            panelVM = new PanelDataScreenViewModel(this);
                            panelVM.DeSerialize(panelData);
                        }
                        if (root.Element("ModbusSettings") != null)
                        {
                            XElement modbusSettings = root.Element("ModbusSettings");
                            ourModbusSettings = new ModbusSettings();
                            ourModbusSettings.DeSerialize(modbusSettings);
                        }
                    }
                    // Off-page resolution and colouring run inside the version check even when no
                    // nodes were added.
                    resolveOffpages();
                    colorOffpages();
                }
                // Runs whether or not the version matched: each canvas has its adorner inheritance
                // fixed before MDBList takes it, and the duplicate check waits until every canvas
                // is added.
                foreach (DesignerCanvas dc in ExistingCanvas)
                {
                    dc.canVMod.fixAdjornerInheritance(dc);
                    MDBList.addCanvas(dc);
                }
                MDBList.checkForDuplicates();
                correctInheritedTagValues();


            }
            catch (Exception e)
            {
                // Passes the caught exception on to the caller.
                throw e;
            }

        }


        /// <summary>
        /// The file is read before the manager is cleared, so a read failure leaves the current
        /// drawing in place; any exception ends in a message box with the full exception text
        /// instead of reaching the caller.
        /// </summary>
        public void Open(string filename)
        {
            try
            {
                XElement root = LoadSerializedDataFromFile(filename);
                cleanupNodeManager();
                openXML(root);
            }
            catch(Exception e)
            {
                MessageBox.Show(Application.Current.MainWindow, "This save file is from an incompatable version\n" + e.ToString(), "Can't Open", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Clears the library item definitions, records the version in DrawFileInfo and asks the
        /// library for both definitions and specs; only on success is BlockBox pointed at LoadedDef
        /// and the block expanders reloaded, otherwise the user is only shown a message.
        /// </summary>
        public void openBlockwareVersion(string version, string MemVersion)
        {
            DraveZa_Library.DingoItemDef.clearItemDefs();
            DrawFileInfo.BlockwareVersion = version;
             if(ItemDefInterface.openBlockwareVersion(out LoadedDef, out loadedSpecs, version, MemVersion))
            {
                BlockBox = LoadedDef;
                loadBlockExpanders();
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, "The file you are trying to open uses blockware that this version of PCC4_Draw does not support","Mismatching versions",MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Same steps as openBlockwareVersion, except that the version is recorded in
        /// CompareVariables for the comparison drawing.
        /// </summary>
        public void openCompBlockwareVersion(string version, string MemVersion)
        {
            DraveZa_Library.DingoItemDef.clearItemDefs();
            CompareVariables.BlockwareVersion = version;
            if (ItemDefInterface.openBlockwareVersion(out LoadedDef, out loadedSpecs, version, MemVersion))
            {
                BlockBox = LoadedDef;
                loadBlockExpanders();
            }
            else
            {
                MessageBox.Show(Application.Current.MainWindow, "The file you are trying to open uses blockware that this version of PCC4_Draw does not support", "Mismatching versions", MessageBoxButton.OK);
            }
        }
        #endregion

        #region File IO
        /// <summary>
        /// quickCheck runs whenever conversion succeeded, whatever the report answer; the success
        /// box reads Nodes[0] because the converted tree always holds exactly one node.
        /// </summary>
        public void ConvertPCC3ToPCC4()
        {            
            MasterCheck = new PCC4ErrorChecker();
            if (convertPCC3File(out MasterCheck))
            {
                if (MasterCheck.CheckReport("CAUTION!!!!, Ignoring these errors could result in unexpected blockware behavior and modbus communication failures.\nPlease contact a Northwind Controls engineer to confirm no additional changes need to be made to the blockware."))
                {
                    System.Windows.MessageBox.Show("Error Check Passed!\nNumber of Blocks : " + Nodes[0].blockNum.numberedDesignerItemList.Count.ToString(), "No Errors", System.Windows.MessageBoxButton.OK);
                }
                quickCheck();
                
            }

        }
        /// <summary>
        /// Returns false when the dialog is cancelled, when the temporary file is not found after
        /// saving, or on any exception; newCheck is set to a fresh checker before the dialog, so a
        /// cancel still gives a non-null checker.
        /// </summary>
        public bool convertPCC3File(out PCC4ErrorChecker newCheck)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "PCC3 Access DB Files (*.mdb)|*.mdb|All Files (*.*)|*.*";
            newCheck = new PCC4ErrorChecker();

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    //create AccessDataBaseReader with the specified
                    //mdb file name
                    AccessDBReader accessReader = new AccessDBReader(
                        openFileDialog.FileName);

                    // Blockware is loaded before the blocks are converted, and loadedSpecs is read
                    // later when the FirmwareSpec element is written.
                    openBlockwareVersion();
                    int AOUT = 0;
                    // The AOUT value returned here is later written as the node's
                    // PLINK_IA_Enabled, which turns into a register release on reload when it is
                    // 0.
                    List<BlockVM> newBlocks = ConvertPCC3BlocksToPCC4Blocks(accessReader, out AOUT, out newCheck);
                    // A block with function number 81 whose fourth input (index 3) is "1" triggers
                    // the reversed-output warning; any count above zero shows it once.
                    if (newBlocks.Where(blockVM => blockVM.FunctionNum == 81).Where(blockVM => blockVM.Inputs[3].Value == "1").Count() > 0)
                    {
                        System.Windows.MessageBox.Show("This PCC3 file contains an AOUT block with a reversed (20-4mA) output. Instances where this block output is connected to the input of any other block should be modified to instead use the AOUT block input. If there are any questions, contact Northwind Controls 555-0100.","Warning");
                    }

                    // This is the version element. It is added as the first
                    // child of "Root" below.
                    XElement version = new XElement("CreatedwithDraveZaversion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    // Creation and revision dates are both set to today's date.
                    XElement CreatedOnDate = new XElement("CreatedOnDate", DateTime.Now.Date.ToShortDateString());
                    DrawFileInfo.RevisedOnDate = DateTime.Now.Date.ToShortDateString();
                    XElement LastRevisionDate = new XElement("LastRevisionDate", DrawFileInfo.RevisedOnDate);
                    XElement BlockVer = new XElement("DingoItemDef", DrawFileInfo.BlockwareVersion);

                    XElement usedFirmwareSpec = new XElement("FirmwareSpec", loadedSpecs.Version);

                    XElement BlockwareId = new XElement("BlockwareID", DrawFileInfo.BlockwareID);
                    XElement BlockwareRev = new XElement("BlockwareRevision", DrawFileInfo.BlockwareVer);
                    XElement BlockwareDes = new XElement("BlockwareDescription", DrawFileInfo.BlockwareDes);
                    XElement JobNam = new XElement("JobName", DrawFileInfo.JobName);
                    XElement JobNum = new XElement("JobNumber", DrawFileInfo.JobNumber);
                    XElement custName = new XElement("CustomerName", DrawFileInfo.CustomerName);
                    XElement OrigAuthor = new XElement("OriginalAuthor", DrawFileInfo.OrigAuthor);
                    XElement drawAuthor = new XElement("RevisionAuthor", DrawFileInfo.RevAuthor);
                    // The new global ID is written, then the old ID is set to match it.
                    XElement GlobalID = new XElement("GlobalID", DrawFileInfo.newglobalID); DrawFileInfo.oldglobalID = DrawFileInfo.newglobalID;


                    XElement nodes = new XElement("Nodes");
                    // A single node numbered 0 with an empty description, with fixed starting
                    // values 160 for NextBlockNum and 1 for BlockIncrement.
                    XElement node = new XElement("PCCIV_Node");
                    XElement nodenum = new XElement("NodeNumber", 0);
                    XElement description = new XElement("Description", "");

                    XElement plink = new XElement("PLINK_IA_Enabled", AOUT);


                    XElement nextBlockNum = new XElement("NextBlockNum", 160);
                    XElement blockInc = new XElement("BlockIncrement", 1);
                    
                    node.Add(nodenum);
                    node.Add(description);
                    node.Add(plink);
                    node.Add(nextBlockNum);
                    node.Add(blockInc);
                    nodes.Add(node);

                    // The root holds the same element names that openCompXML and openXML look up,
                    // so the reload finds header, nodes, canvases and panel data.
                    XElement root = new XElement("Root");
                    XElement subRoot = GetCanvases(newBlocks);
                    XElement panelData = GetPanelData(newBlocks, accessReader);

                    root.Add(version);
                    root.Add(CreatedOnDate);
                    root.Add(LastRevisionDate);
                    root.Add(BlockVer);
                    root.Add(usedFirmwareSpec);
                    root.Add(BlockwareId);
                    root.Add(BlockwareRev);
                    root.Add(BlockwareDes);
                    root.Add(JobNam);
                    root.Add(JobNum);
                    root.Add(custName);
                    root.Add(OrigAuthor);
                    root.Add(drawAuthor);
                    root.Add(GlobalID);
                    root.Add(nodes);
                    root.Add(subRoot);
                    root.Add(panelData);
                    

                    //Load the new PCC4 tree into View Model classes
                    DrawFileInfo.FileName = Path.GetTempPath() + "tempfile.pcc4";
                    // Deleting any earlier temporary file first makes the existence check below
                    // reflect only this save; DrawFileInfo.FileName keeps pointing at the
                    // temporary path afterwards.
                    System.IO.File.Delete(DrawFileInfo.FileName);
                    SaveFile(root);
                    if (System.IO.File.Exists(DrawFileInfo.FileName))
                    {
                        // The saved file is reloaded after clearing the manager, so the view
                        // models are built from the serialized tree rather than the in-memory
                        // blocks.
                        XElement newroot = LoadSerializedDataFromFile(DrawFileInfo.FileName);
                        cleanupNodeManager();
                        openXML(newroot);
                        return true;
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Conversion Failed!");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Shows the stack trace as the body and the exception message as the title.
                    System.Windows.MessageBox.Show(
            Application.Current.MainWindow,
            e.StackTrace,
            e.Message,
            MessageBoxButton.OK,
            MessageBoxImage.Error);
                    return false;
                }
            }
            else
            {
                // A cancelled dialog returns false.
                return false;
            }
        }

        #endregion
    }
}
