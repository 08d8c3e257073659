/*
 * Keeps the project state behind the designer window: a dictionary of nodes keyed by node number,
 * the list of every registered canvas page, the ModbusList (MDBList) built over that canvas list,
 * and the system tag list loaded from SystemTags.xml in the ItemDefs folder beside the executable.
 * Canvas tabs are created in the AvalonDock pane of App.Instance.StartWindow, registered with a
 * node through addCanvas or addCompCanvas, which assign page numbers, and removed through
 * deleteCanvas or deleteNode. ReadSystemTags turns each XML tag into a Tag with a per-kind buffer
 * position and a CRC16 over its fields, and claims its coil or register address in MDBList.
 * openBlockwareVersion and generateStuff load the item definition and loadedSpecs, which must be
 * set before addCanvas, addCompCanvas or deleteCanvas read MAX_NUM_NODES from them.
 * cleanupNodeManager closes every tab, resets the shared collections and reloads the system tags.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using DraveZa.View;
using DraveZa.ViewModel;
using System.Windows.Input;
using System.Collections;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using System.Windows.Shapes;
using System.IO;
using DraveZa_Library;
using DraveZa.View.DesignerCanvas;
using MintUpload;
using ModbusTCP;
using Modbus.Device;
using SerialComms;
using SerialAlt;
using Microsoft.Win32;
using System.Net.Sockets;

namespace DraveZa {
    public partial class NodeManager
    {
        /************************************************
         * Variables and subclasses
         * 
         * **********************************************/
         #region variables

        public bool WWActive { get; set; }
        public bool EXActive { get; set; }  
        public ModbusTCP.Master ModbusMaster { get; set; }
        public Modbus.Device.IModbusSerialMaster SerialMaster { get; set; }
        public SerialAlt.SerialPort examinerPort { get; set; }
        /// <summary>
        /// Used to determine if the example launch has the Offpages visible
        /// Offpages sometimes append to the example launch code
        /// </summary>
        public bool closeOffpagesMode { get; set; }

        /// <summary>
        /// Set from the root's SystemTagsLayoutID element by ReadSystemTags and passed to
        /// SystemTagCGenerator.generateHeaderFile in generateStuff.
        /// </summary>
        public string SystemTagLayoutID { get; set; }
        public ushort TagsLayoutID;

        public int defaultOffset;

        public Block Panel1;

        private ModbusList mdbList;

        /// <summary>
        /// Keyed by each Node's NodeNumber (see addNode). The canvas methods only scan keys 0 to
        /// loadedSpecs.MAX_NUM_NODES - 1, so a node numbered outside that range is never given
        /// pages.
        /// </summary>
        public Dictionary<int, Node> Nodes;

        // OffPageConnectors for comparing between Nodes
        public OffPageConnectorList offpageconnectors { get; set; }
        //Modbus Settings window has it's own variables
        //But the connection settings need to be stored here.
        public ModbusSettings ourModbusSettings;

        /// <summary>
        /// Backing field for BlockBox. It is set by openBlockwareVersion and cleared by
        /// cleanupNodeManager, and loadBlockExpanders needs it to be non-null.
        /// </summary>
        private DingoItemDef _blockBox;
        public DingoItemDef LoadedDef;

        /// <summary>
        /// Replaced with a new list on every ReadSystemTags call; each Tag's bufferPosition and CRC
        /// are fixed when it is loaded.
        /// </summary>
        public List<Tag> DefaultTagList; //the default system tag list
        private const string _sItemDefPrefix = "dingodef";
        private const string _sItemDefFolder = "ItemDefs";

        public FirmwareSpecs loadedSpecs;

        /// <summary>
        /// Every canvas registered through addCanvas or addCompCanvas, across all nodes. MDBList is
        /// built over this list, so replacing it also needs a new ModbusList, as cleanupNodeManager
        /// does.
        /// </summary>
        private List<DesignerCanvas> ExistingCanvas { get;  set; }
        private List<ContentPresenter> ExistingCanvasContents { get; set; }
        /// <summary>
        /// Set by updateViewed; updateNextblockandIncrement dereferences it, so it must be set
        /// before that method runs.
        /// </summary>
        public Node CurrentlyviewedNode;
        public DesignerCanvas CurrentlyViewedPage;

        public PanelDataScreenViewModel panelVM;
        LayoutAnchorablePane wwPane;
        LayoutAnchorable wwAnc;
        DraveZa.View.WatchWindowPane _activewatchwindow;

        private ushort calculatedTagCRC;

        PanelDataScreen singleScreen;

        public CusSemaphore CommSem = new CusSemaphore(0, 1);

        public Examiner newEx;
        
        #endregion

        /************************************************
        * Constructors
        * 
        * **********************************************/

        /// <summary>
        /// Nodemanager constructor
        /// </summary>
        public NodeManager()
        {
            //List for holding offpage connectors
            offpageconnectors= new OffPageConnectorList();
            //Make a new instance of modbus settings
            ourModbusSettings = new ModbusSettings();
            //For holding responding canvasses
            ExistingCanvas = new List<DesignerCanvas>();
            //Nodes for holding different Dingo devices
            Nodes = new Dictionary<int, Node>();
            // Runs once per instance after the collections exist; cleanupNodeManager does not
            // recreate CommSem, so its state carries across a cleanup.
            CommSem.TryRelease();
        }


        /************************************************
        * Methods
        * 
        * **********************************************/

        #region methods

        //Container for nodes side panel
        public ModbusList MDBList
        {
            // Created on first read over the current ExistingCanvas. Later reads return the same
            // instance even if ExistingCanvas is replaced, until the setter assigns a new one.
            get
            {
                if (mdbList == null)
                {
                    mdbList = new ModbusList(ExistingCanvas);
                }
                return mdbList;
            }
            set
            {
                // Assigns only when the reference differs; nothing else happens on set.
                if (mdbList != value)
                {
                    mdbList = value;

                }
            }
        }

        #region Node Manager Accesors


        public DingoItemDef BlockBox
        {
            get
            {
                return _blockBox;
            }
            set
            {
                _blockBox = value;
            }
        }

        public WatchWindowPane ActiveWatchWindow
        {
            get {
                // Built on first access with this manager and kept for the instance's lifetime.
                // There is no setter, and cleanupNodeManager does not clear it.
                if (_activewatchwindow == null)
                {
                    _activewatchwindow = new WatchWindowPane(this);
                }
                return _activewatchwindow;
            }
        }


        public ushort CalculatedTagCRC
        {
            get
            {
                return calculatedTagCRC;
            }

            set
            {
                calculatedTagCRC = value;
            }
        }

        /// <summary>
        /// Register numbers kept as public mutable fields; the four version octets use the four
        /// consecutive numbers after the transfer speed register.
        /// </summary>
        public ushort A5TransferSpeedReg = 8800;

        public ushort A5versionOctet1 = 8801;

        public ushort A5versionOctet2 = 8802;

        public ushort A5versionOctet3 = 8803;

        public ushort A5versionOctet4 = 8804;

        public bool IsSerial = true;

        #endregion


        /***********************************
         * Panel stuff
         * 
         * **********************************/
        public void openPanelSettings()
        {
            // Only one panel window is kept. The first call builds the view model if needed and
            // shows a new PanelDataScreen around it.
            if (singleScreen == null)
            {
                if (panelVM == null)
                {
                    panelVM = new PanelDataScreenViewModel(this);
                }

                singleScreen = new PanelDataScreen(panelVM);
                singleScreen.Show();
            }
            else
            {
                // When the window exists but is not active it is focused. If it is also no longer
                // loaded, for example after it was closed, a new window is built around the same
                // panelVM, so the earlier view model state is shown again. An active window is
                // left untouched.
                if (!singleScreen.IsActive)
                {
                    singleScreen.Focus();

                    if (!singleScreen.IsLoaded)
                    {
                        if (panelVM == null)
                        {
                            panelVM = new PanelDataScreenViewModel(this);
                        }

                        singleScreen = new PanelDataScreen(panelVM);
                        singleScreen.Show();
                    }
                }
            }
        }

        #region Modbus stuff

        /// <summary>
        /// Every call opens another window, and all of them edit the one shared ourModbusSettings
        /// instance. Its values therefore outlive each window and are only reset by
        /// cleanupNodeManager.
        /// </summary>
        public void openModbusSettings()
        {
            if (ourModbusSettings == null)
            {
                ourModbusSettings = new ModbusSettings();
            }

            ModbusSettingsWindow newModbusSettings = new ModbusSettingsWindow(ourModbusSettings);
            newModbusSettings.Show();
        }

        #endregion

        /**************************
        * Blockware Version Things
        * 
        * ***********************/

        public bool openBlockwareVersion()
        {
            // The library fills LoadedDef and loadedSpecs through out parameters. The returned
            // flag is passed back unchanged whether or not a definition was loaded.
            bool retVal = LibraryInterfaces.ItemDefInterface.openBlockwareVersion(out LoadedDef, out loadedSpecs);
            // The block list is refreshed only when a definition arrived, because
            // loadBlockExpanders enumerates BlockBox.
            if (LoadedDef != null)
            {
                BlockBox = LoadedDef;
                // deal with blockvm here
                loadBlockExpanders();
            }
            return retVal;
        }

         #region Add remove Canvas
        public void addTab()
        {
            // Set only when the new file dialog is dismissed; it stops the tab from being created.
            bool cancelled = false;
            // Nothing happens until loadedSpecs has been loaded, because addCanvas reads
            // MAX_NUM_NODES from it.
            if (loadedSpecs != null)
            {
                DesignerCanvas designercanvas = new DesignerCanvas(this);
                // Node and page start at 0; page 0 tells addCanvas to pick the next free page
                // number.
                designercanvas.canVMod.Node = 0;
                designercanvas.canVMod.Page = 0;

                // With no nodes yet, the dialog decides the node number. If the dialog is accepted
                // with newNodeBl false, addCanvas is skipped, but the tab below is still created.
                if (Nodes.Count <= 0)
                {
                    NewFileScreen nfs = new NewFileScreen(this);
                    if (nfs.ShowDialog() == true)
                    {
                       
                        if (nfs.newNodeBl)
                        {
                            designercanvas.canVMod.Node = nfs.nodeNum;
                            addCanvas(designercanvas);
                        }
                    }
                    else
                    {
                        cancelled = true;
                    }
                }
                else
                {
                   // Once nodes exist, new tabs go to node 0. addCanvas only registers the page if
                   // a node numbered 0 is stored in Nodes.
                   designercanvas.canVMod.Node = 0;
                   addCanvas(designercanvas);
                   
                   
                }

                // The tab is selected so it becomes the active document, and the node tree is
                // rebuilt to show the new page.
                if (!cancelled)
                {
                    MDBList.addCanvas(designercanvas);
                    CanvasDocument cd = new CanvasDocument(designercanvas);
                    App.Instance.StartWindow.CanvasPane.Children.Add(cd);
                    cd.IsSelected = true;
                    App.Instance.StartWindow.addNodesToTree();
                }
            }
        }

        public void addScratchTab()
        {
            if (loadedSpecs != null)
            {
                // Scratch canvases are only wrapped in a tab. They are not added to
                // ExistingCanvas, Nodes or MDBList, and the new tab is not selected.
                ScratchCanvas designercanvas = new ScratchCanvas(this);
                designercanvas.canVMod.Node = 0;
                designercanvas.canVMod.Page = 0;
                designercanvas.canVMod.Title = "Scratch Canvas";
                designercanvas.canVMod.Node = 0;



                CanvasDocument cd = new CanvasDocument(designercanvas);
                App.Instance.StartWindow.CanvasPane.Children.Add(cd);
            }

        }

        /// <summary>
        /// Wraps a canvas in a tab without selecting it. It does not touch ExistingCanvas, Nodes or
        /// MDBList; addTabFS differs only in selecting the new tab.
        /// </summary>
        public CanvasDocument addTab(DesignerCanvas dc)
        {

            CanvasDocument cd = new CanvasDocument(dc);
             App.Instance.StartWindow.CanvasPane.Children.Add(cd);

                App.Instance.StartWindow.addNodesToTree();
            return cd;
        }

        public CanvasDocument addTabFS(DesignerCanvas dc)
        {

            CanvasDocument cd = new CanvasDocument(dc);
            App.Instance.StartWindow.CanvasPane.Children.Add(cd);
            cd.IsSelected = true;
            App.Instance.StartWindow.addNodesToTree();
            return cd;
        }
        #endregion

        #region Mutual functions 
        ///<summary>
        ///Loads the block reference window with entries
        ///
        ///</summary>
        public void loadBlockExpanders()
        {
            // A fresh collection replaces the Bloxen resource wholesale on each call, instead of
            // the old collection being edited.
            ObservableCollection<BlockVM> NewCollection = new ObservableCollection<BlockVM>();
            foreach (DraveZa_Library.DingoItem block in BlockBox.GetAllBlocks())
            {
                // Each item is cast to Block, so a definition returning any other DingoItem kind
                // throws InvalidCastException here.
                BlockVM newblock = new BlockVM((Block)block);
                NewCollection.Add(newblock);
            }
            App app = App.Instance;
            // Without an App instance, the collection is built and then discarded.
            if (app != null)
            {
                app.StartWindow.Resources["Bloxen"] = NewCollection;
            }
        }

        #endregion

        #region Generator stuff
        public void generateStuff()
        {
            // BaseDirectory ends in a separator, so GetDirectoryName just trims it. For
            // C:\App\bin\ the tag file resolves to C:\App\bin\ItemDefs\SystemTags.xml.
            string exePathLength = AppDomain.CurrentDomain.BaseDirectory;

            exePathLength = System.IO.Path.GetDirectoryName(exePathLength);
            string _sItemDefFullFolder = String.Format(@"{0}\{1}", exePathLength, _sItemDefFolder);
            string sItemDefFilePathPlusName = _sItemDefFullFolder + "\\" + "SystemTags.xml";
            // System tags are reloaded first, so DefaultTagList and SystemTagLayoutID are current
            // for the generators below.
            ReadSystemTags(sItemDefFilePathPlusName);
            // generatorReturn is reassigned by each generator call, so the warning below reflects
            // only the last one that ran: generateDefFile when no definition loads, otherwise
            // generateA5HeaderFile. No result from the system tag, tag space or password level
            // generators is checked.
            bool generatorReturn = Generators.generateDefFile(App.Instance.TempDirectory);
            // Reloads LoadedDef and loadedSpecs from the library but, unlike openBlockwareVersion,
            // does not refresh BlockBox or the block list.
            LibraryInterfaces.ItemDefInterface.openBlockwareVersion(out LoadedDef, out loadedSpecs);
            if (LoadedDef != null)
            {
                generatorReturn = Generators.generateCFile(LoadedDef, loadedSpecs, App.Instance.TempDirectory);
                generatorReturn = Generators.generateA5CFile(LoadedDef, loadedSpecs, App.Instance.TempDirectory);
                generatorReturn = Generators.generateHeaderFile(LoadedDef, loadedSpecs, App.Instance.TempDirectory);
                generatorReturn = Generators.generateA5HeaderFile(LoadedDef, loadedSpecs, App.Instance.TempDirectory);

                SystemTagCGenerator.generateHeaderFile(DefaultTagList, SystemTagLayoutID);
                SystemTagCGenerator.generateCFile(DefaultTagList);
                SystemTagCGenerator.generateA5CFile(DefaultTagList);
                TagSpaceHGenerator.generateHFile(loadedSpecs);

                PasswordLevelsHeaderGenerator.generateHFile(loadedSpecs);
            }
            if (!generatorReturn)
            {
                MessageBox.Show("Temp Directory is missing or cannot be created", "Missing Temp Directory", MessageBoxButton.OK);
            }
        }
        #endregion

        #region Decouplers for half measures

        /// <summary>
        /// Put a canvas in the existingcanvas and nodes so it knows about it, used when 
        /// component being added would interfere with assessing what the existing node
        /// would need
        /// </summary>
        /// <param name="dc"></param>
        public void addCanvas(DesignerCanvas dc)
        {
            // Added to ExistingCanvas first, whether or not a matching node is found below.
            ExistingCanvas.Add(dc);
            // Keys are node numbers (see addNode), so this scans numbers 0 to MAX_NUM_NODES - 1
            // and matches at most the one node with this canvas's number.
            for (int i = 0; i < loadedSpecs.MAX_NUM_NODES; i++)
            {
                if (Nodes.ContainsKey(i))
                {
                    if (dc.canVMod.Node == Nodes[i].NodeNumber)
                    {
                        //add to canvaslist
                        if (dc.canVMod.Page == 0)
                        {
                            // Page 0 means unassigned. A node with pages {1, 2} has Count 2, so
                            // the canvas becomes page 3.
                            dc.canVMod.Page = (Nodes[i].NodePages.Count) + 1;
                        }
                        if (!Nodes[i].NodePages.ContainsKey(dc.canVMod.Page))
                        {
                            this.Nodes[i].NodePages.Add(dc.canVMod.Page, dc);
                        }
                        else
                        {
                            // When the chosen page is taken, the lowest free number from 0 to
                            // Count is used. That range holds Count + 1 numbers against Count
                            // keys, so one is always free. Example: pages {1, 3} give Count 2, the
                            // default pick 3 collides, and j = 0 is free, so the canvas becomes
                            // page 0.
                            for (int j = 0; j < Nodes[i].NodePages.Count + 1; j++)
                            {
                                if (!Nodes[i].NodePages.ContainsKey(j))
                                {
                                    dc.canVMod.Page = j;
                                    this.Nodes[i].NodePages.Add(dc.canVMod.Page, dc);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Add a canvas
        /// </summary>
        /// <param name="dc"></param>
        public void addCompCanvas(DesignerCanvas dc)
        {
            // Works like addCanvas but also registers the canvas with MDBList, and it has no
            // collision search. If the page number is already used, the canvas stays in
            // ExistingCanvas and MDBList but is not added to the node's pages.
            ExistingCanvas.Add(dc);
            MDBList.addCanvas(dc);
            for (int i = 0; i < loadedSpecs.MAX_NUM_NODES; i++)
            {
                if (Nodes.ContainsKey(i))
                {
                    if (dc.canVMod.Node == Nodes[i].NodeNumber)
                    {
                        //add to canvaslist
                        if (dc.canVMod.Page == 0)
                        {
                            dc.canVMod.Page = (Nodes[i].NodePages.Count) + 1;
                        }


                        if (!Nodes[i].NodePages.ContainsKey(dc.canVMod.Page))
                        {
                            this.Nodes[i].NodePages.Add(dc.canVMod.Page, dc);
                        }
                    }
                }
            }
        }

        public void deleteCanvas(DraveZa.View.DesignerCanvas.DesignerCanvas dc)
        {
            // Closes the tab whose node and page match this canvas before the canvas itself is
            // torn down.
            for (int i = 0; i < App.Instance.StartWindow.CanvasPane.Children.Count; i++)
            {

                CanvasDocument cd = (CanvasDocument)App.Instance.StartWindow.CanvasPane.Children[i];
                if (cd.NodeNumber == dc.canVMod.Node && cd.PageNumber == dc.canVMod.Page)
                {
                    App.Instance.StartWindow.CanvasPane.Children.Remove(cd);
                }
            }
            // updateViewed searches ExistingCanvas, so once removed here a deleted page can no
            // longer become CurrentlyViewedPage.
            ExistingCanvas.Remove(dc);

            dc.DeleteAllChildren();
            
            // Only the node whose number matches loses the page; pages with the same number in
            // other nodes are untouched.
            for (int i = 0; i < loadedSpecs.MAX_NUM_NODES; i++)
            {
                if (Nodes.ContainsKey(i))
                {
                    if (dc.canVMod.Node == Nodes[i].NodeNumber)
                    {
                        //remove from canvaslist
                        if (Nodes[i].NodePages.ContainsKey(dc.canVMod.Page))
                        {
                            Nodes[i].NodePages.Remove(dc.canVMod.Page);
                        }
                    }
                }
            }
        }

        public void addNode(Node nd)
        {
            // A node whose number is already present is ignored, so the first node registered
            // under a number is kept.
            if (!Nodes.ContainsKey(nd.NodeNumber))
            {
                Nodes.Add(nd.NodeNumber, nd);
            }
        }

        public void deleteNode(Node nd)
        {
            //Remove node from any document in viewed list
            for (int i = 0; i < App.Instance.StartWindow.CanvasPane.Children.Count; i++)
            {

                CanvasDocument cd = (CanvasDocument)App.Instance.StartWindow.CanvasPane.Children[i];
                if (cd.NodeNumber == nd.NodeNumber)
                {
                    App.Instance.StartWindow.CanvasPane.Children.Remove(cd);
                    // Stepping i back re-checks the slot that the next document shifted into after
                    // the removal.
                    i--;
                }
            }
            //Make a list of the page indexes
            List<int> delpageList = new List<int>();
            // Page keys are copied first because deleteCanvas removes entries from nd.NodePages,
            // and changing a Dictionary while enumerating it throws InvalidOperationException.
            foreach (int pageidx in nd.NodePages.Keys)
            {
                delpageList.Add(pageidx);
            }
            //Use the list of page indexes to delete every page
            foreach (int pageNumber in delpageList)
            {
                // A null page entry is skipped and its key stays in NodePages, but the node itself
                // is still dropped below.
                if (nd.NodePages[pageNumber] != null)
                {
                    deleteCanvas(nd.NodePages[pageNumber]);
                }
            }
            // Removal goes by nd's number, so whatever node is stored under that number is
            // removed, even if it is a different instance from nd.
            if (Nodes.ContainsKey(nd.NodeNumber))
            {
                Nodes.Remove(nd.NodeNumber);
            }
        }

        
        #endregion

        /// <summary>
        /// Cleanup a nodemanager instance
        /// </summary>
        public void cleanupNodeManager()
        {
            //Delete any open Canvases
            List<CanvasDocument> cdList = new List<CanvasDocument>();
            // Tabs are copied to a list first, because removing them while enumerating Children
            // would change the collection during the loop.
            foreach (CanvasDocument cd in App.Instance.StartWindow.CanvasPane.Children)
            {
                cdList.Add(cd);
            }
            foreach (CanvasDocument cd in cdList)
            {
                App.Instance.StartWindow.CanvasPane.Children.Remove(cd);
            }
            // The panel view model is dropped along with the window, so the next openPanelSettings
            // builds both again.
            panelVM = null;
            if (singleScreen != null)
            {
                // Only a loaded window is closed; the reference is cleared either way.
                if (singleScreen.IsLoaded)
                {
                    singleScreen.Close();
                }
            }
            singleScreen = null;
            offpageconnectors = null;
            offpageconnectors = new OffPageConnectorList();
            ourModbusSettings = null;
            ourModbusSettings = new ModbusSettings();
            // ExistingCanvas must be replaced before MDBList, since the new ModbusList is built
            // over the new canvas list.
            ExistingCanvas = new List<DesignerCanvas>();
            _blockBox = null;

            Nodes = new Dictionary<int, Node>();
            MDBList = new ModbusList(ExistingCanvas); ;


            string exePathLength = AppDomain.CurrentDomain.BaseDirectory;

            exePathLength = System.IO.Path.GetDirectoryName(exePathLength);
            string _sItemDefFullFolder = String.Format(@"{0}\{1}", exePathLength, _sItemDefFolder);
            string sItemDefFilePathPlusName = _sItemDefFullFolder + "\\" + "SystemTags.xml";

            // The tag file path is built the same way as in generateStuff. Reading the tags last
            // refills DefaultTagList and claims the system tag addresses in the fresh MDBList.
            ReadSystemTags(sItemDefFilePathPlusName);
        }


        /// <summary>
        /// Builds the CRC input in a fixed order: bufferLoc as 4 bytes, the source address as a
        /// 4-byte unsigned value, the ASCII display name, one bit flag byte, then each state's data
        /// and text for multi-state tags. BitConverter uses the machine's byte order, so on a
        /// little-endian machine bufferLoc 2 and address 123 start the input with 02 00 00 00 7B 00
        /// 00 00.
        /// </summary>
        private ushort calculateSystemTagCRC(Tag systemTag,int bufferLoc)
        {
            CRC16 crc16As = new CRC16();
            List<byte> byteStr = new List<byte>();

            byte[] byteString = BitConverter.GetBytes(bufferLoc);
            for (int i = 0; i < byteString.Length; i++)
            {
                byteStr.Add(byteString[i]);
            }

            // Convert.ToUInt32 throws for text that is not a number in the UInt32 range, which
            // stops ReadSystemTags at this tag.
            byteString = BitConverter.GetBytes(Convert.ToUInt32(systemTag.sourceAddress));
            for (int i = 0; i < byteString.Length; i++)
            {
                byteStr.Add(byteString[i]);
            }

            // Characters outside ASCII are encoded as '?', so names that differ only in such
            // characters give the same bytes.
            byteString = System.Text.Encoding.ASCII.GetBytes(systemTag.DisplayName);
            for (int i = 0; i < byteString.Length; i++)
            {
                byteStr.Add(byteString[i]);
            }

            //indicate bit or not
            if (systemTag.valueType == "BIT")
            {
                byteStr.Add(1);
            }
            else
            {
                byteStr.Add(0);
            }

            // Numeric tags (FormatType 0) contribute no state bytes even if they have states. For
            // each state, index 0 holds the data string and index 1 the text, as ReadSystemTags
            // fills them, in the dictionary's enumeration order.
            if (systemTag.FormatType == 1 && systemTag.multiStates.Count > 0)
            {
                foreach (int key in systemTag.multiStates.Keys)
                {
                    byteString = System.Text.Encoding.ASCII.GetBytes(systemTag.multiStates[key][0]);
                    for (int i = 0; i < byteString.Length; i++)
                    {
                        byteStr.Add(byteString[i]);
                    }

                    byteString = System.Text.Encoding.ASCII.GetBytes(systemTag.multiStates[key][1]);
                    for (int i = 0; i < byteString.Length; i++)
                    {
                        byteStr.Add(byteString[i]);
                    }
                }
            }



            return crc16As.CRCrev16(byteStr.ToArray());

        }

        /// <summary>
        /// Loads the tag file into a new DefaultTagList, one Tag per SystemTags/SystemTag element,
        /// and records each tag's address in MDBList. Elements read with Element(...).Value and no
        /// null check (SystemTagsLayoutID, ExternalValueType, Name, ModbusAddress, ReadOnly,
        /// FormatType) must exist, or a NullReferenceException stops the load part way through.
        /// </summary>
        public void ReadSystemTags(string filename)
        {
            // Bits and registers are numbered separately in file order, so tags BIT, UINT16, BIT
            // get buffer positions 0, 0 and 1.
            int bitIndexMain = 0;
            int regIndexMain = 0;

            DefaultTagList = new List<Tag>();

            XElement xml = XElement.Load(filename);
            SystemTagLayoutID = xml.Element("SystemTagsLayoutID").Value.ToString();
            foreach (XElement element in
                xml.Elements("SystemTags").Elements("SystemTag"))
            {
                Tag newTag;
                //Check external reg/bit/string
                string valTypeReg = element.Element("ExternalValueType").Value.ToString();
                // Only the exact text BIT makes a bit tag; every other external type is created as
                // a register.
                if (valTypeReg == "BIT")
                {
                    newTag = new Tag(valTypeReg, this);
                }
                else
                {
                    newTag = new Tag("register", this);
                }

                newTag.addressMode = "Manual";



                newTag.valType = valTypeReg;
                newTag.SystemTagFlag = true;
                newTag.DisplayName = element.Element("Name").Value.ToString();


                if (element.Element("InternalValueType") != null)
                {
                    newTag.internalType = element.Element("InternalValueType").Value.ToString();
                }
                if (element.Element("Label") != null)
                {
                    newTag.dataLabel = element.Element("Label").Value.ToString();
                }
                if (element.Element("Description") != null)
                {
                    newTag.dataDescription = element.Element("Description").Value.ToString();
                }
                newTag.sourceAddress = element.Element("ModbusAddress").Value.ToString();

                //keep only the last 5 digits
                if (newTag.sourceAddress.Length > 5)
                {
                    // Convert.ToInt32 drops leading zeros, so "4000123" keeps "00123" and is
                    // stored as "123".
                    newTag.sourceAddress = Convert.ToInt32(newTag.sourceAddress.Remove(0, newTag.sourceAddress.Length - 5)).ToString();
                }
                //Read/Write vs readonly
                string readOnlyCheck = element.Element("ReadOnly").Value.ToString();

                // Only the exact value 1 marks a tag read-only; 0, empty or any other text gives
                // read and write.
                if (readOnlyCheck == "1")
                {
                    newTag.ReadOnly = 1;
                    newTag.access = "Read Only";
                }

                else
                {
                    newTag.ReadOnly = 0;
                    newTag.access = "Read and Write";
                }

                //Handle "string" type tags
                //TreatAs
                if (element.Element("Manipulation") != null)
                {
                    newTag.manipulation = element.Element("Manipulation").Value.ToString();
                }
                if (element.Element("TreatAs") != null)
                {
                    newTag.treatAs = element.Element("TreatAs").Value.ToString();
                }
                // Runs after treatAs is assigned from the file, and also runs when the file has no
                // TreatAs element.
                newTag.reverseTreatAs();
                //Scaling
                if (element.Element("Scaling") != null)
                {
                    newTag.scaling = element.Element("Scaling").Value.ToString();
                }
                
                string formatType = element.Element("FormatType").Value.ToString();
                // Numeric and Two-State map to 0. Any other text, including a misspelling or a
                // different case, maps to 1, which makes calculateSystemTagCRC include the states.
                if (formatType == "Numeric" || formatType == "Two-State")
                {
                    newTag.FormatType = 0;
                }
                else
                {
                    newTag.FormatType = 1;
                }
               //objects of various types
                if (element.Element("Limit") != null)
                {
                    newTag.Limit = element.Element("Limit").Value;
                }
                if (element.Element("Multi_State_Default") != null)
                {
                    newTag.Multi_State_Default = element.Element("Multi_State_Default").Value;
                }
                if (element.Element("MatchType") != null)
                {
                    // Convert.ToInt16 throws on non-numeric text or values outside -32768 to
                    // 32767; the same holds for TagWriteMultiplier and TagReadDivisor below.
                    newTag.MatchType = Convert.ToInt16(element.Element("MatchType").Value);
                }

                //This whole chunk here builds itemstates like they were user made
                if (element.Elements("States") != null)
                {
                    // Each State child becomes an entry keyed from 1 upward holding its data and
                    // text, and a missing data or text child throws. With no States element the
                    // sequence is empty, and multiStates keeps whatever the Tag constructor gave
                    // it.
                    IEnumerable<XElement> states = element.Elements("States").Elements("State");

                    Dictionary<int, string[]> alldata = new Dictionary<int, string[]>();
                    int singleentry = 1;
                    foreach (var stateel in states)
                    {
                        //[0] = dataval [1] = dataText
                        String[] singleent = new String[2];
                        singleent[0] = stateel.Element("data").Value;
                        singleent[1] = stateel.Element("text").Value;
                        alldata.Add(singleentry, singleent);
                        singleentry++;
                    }
                    if (alldata.Count >= 1)
                    {
                        newTag.multiStates = alldata;
                    }
                }
                

                //Min/Max/Default
                if (element.Element("Min") != null)
                {
                    newTag.minValue = element.Element("Min").Value.ToString();
                }
                if (element.Element("Max") != null)
                {
                    newTag.maxValue = element.Element("Max").Value.ToString();
                }
                if (element.Element("Default") != null)
                {
                    newTag.Default = element.Element("Default").Value.ToString();
                }

                //Signmode, radix, digits
                if (element.Element("SignMode") != null)
                {
                    newTag.signMode = element.Element("SignMode").Value.ToString();
                }
                if (element.Element("NumberBase") != null)
                {
                    newTag.radix = element.Element("NumberBase").Value.ToString();
                }
                if (element.Element("DigBeforeDP") != null)
                {
                    newTag.digitsbeforeDP = element.Element("DigBeforeDP").Value.ToString();
                }
                if (element.Element("DigAfterDP") != null)
                {
                    newTag.digitsafterDP = element.Element("DigAfterDP").Value.ToString();
                }
                if (element.Element("Units") != null)
                {
                    newTag.Units = element.Element("Units").Value;
                }
                if (element.Element("Alarm1EventName") != null)
                {
                    newTag.Alarm1EventName = element.Element("Alarm1EventName").Value;
                }
                if (element.Element("Alarm2EventName") != null)
                {
                    newTag.Alarm2EventName = element.Element("Alarm2EventName").Value;
                }
                if (element.Element("OnState") != null)
                {
                    newTag.OnState = element.Element("OnState").Value;
                }
                if (element.Element("OffState") != null)
                {
                    newTag.OffState = element.Element("OffState").Value;
                }
                if (element.Element("Alarm1EventMode") != null)
                {
                    newTag.Alarm1EventMode = element.Element("Alarm1EventMode").Value;
                }
                if (element.Element("Alarm2EventMode") != null)
                {
                    newTag.Alarm2EventMode = element.Element("Alarm2EventMode").Value;
                }
                if (element.Element("Alarm1Trigger") != null)
                {
                    newTag.Alarm1Trigger = element.Element("Alarm1Trigger").Value;
                }
                if (element.Element("Alarm2Trigger") != null)
                {
                    newTag.Alarm2Trigger = element.Element("Alarm2Trigger").Value;
                }
                if (element.Element("Alarm1Siren") != null)
                {
                    newTag.Alarm1Siren = element.Element("Alarm1Siren").Value;
                }
                if (element.Element("Alarm1Accept") != null)
                {
                    newTag.Alarm1Accept = element.Element("Alarm1Accept").Value;
                }
                if (element.Element("Alarm2Siren") != null)
                {
                    newTag.Alarm2Siren = element.Element("Alarm2Siren").Value;
                }
                if (element.Element("Alarm2Accept") != null)
                {
                    newTag.Alarm2Accept = element.Element("Alarm2Accept").Value;
                }
                if (element.Element("Alarm1onActive") != null)
                {
                    newTag.Alarm1onActive = element.Element("Alarm1onActive").Value;
                }
                if (element.Element("Alarm1onClear") != null)
                {
                    newTag.Alarm1onClear = element.Element("Alarm1onClear").Value;
                }
                if (element.Element("Alarm2onActive") != null)
                {
                    newTag.Alarm2onActive = element.Element("Alarm2onActive").Value;
                }
                if (element.Element("Alarm2onClear") != null)
                {
                    newTag.Alarm2onClear = element.Element("Alarm2onClear").Value;
                }
                if (element.Element("TagWriteMultiplier") != null)
                {
                    newTag.tagWriteMultiplier = Convert.ToInt16(element.Element("TagWriteMultiplier").Value);
                }
                if (element.Element("TagReadDivisor") != null)
                {
                    newTag.tagReadDivisor = Convert.ToInt16(element.Element("TagReadDivisor").Value);
                }
                if (element.Element("PasswordLevel") != null)
                {
                    newTag.passwordLevel = element.Element("PasswordLevel").Value.ToString();
                }
                if (element.Element("HookFunc") != null)
                {
                    newTag.hookFunc = element.Element("HookFunc").Value.ToString();
                }

                // Buffer position and CRC are set last, after every field the CRC reads (address,
                // name, FormatType and states) has been filled in.
                if (newTag.valueType == "BIT")
                {
                    newTag.bufferPosition = bitIndexMain;
                    newTag.CRC = calculateSystemTagCRC(newTag, bitIndexMain);
                    bitIndexMain++;
                }
                else
                {
                    newTag.bufferPosition = regIndexMain;
                    newTag.CRC = calculateSystemTagCRC(newTag, regIndexMain);
                    regIndexMain++;
                }

                DefaultTagList.Add(newTag);

                // One placeholder DesignerItem per tag serves as the owner of its addresses in
                // MDBList.
                DesignerItem dsgi = new DesignerItem("null");
                if (newTag.valueType == "BIT")
                {
                    // An address that is already claimed is skipped silently, so the first tag at
                    // an address keeps it. checkForDuplicates runs once, after the whole file has
                    // been read.
                    if (!MDBList.usedCoils.ContainsKey(Convert.ToInt32(newTag.sourceAddress)))
                    {
                        MDBList.usedCoils.Add(Convert.ToInt32(newTag.sourceAddress), dsgi);
                    }
                }
                else
                {
                    if (!MDBList.usedRegs.ContainsKey(Convert.ToInt32(newTag.sourceAddress)))
                    {

                        // The 32-bit test uses valType, the ExternalValueType text from the file,
                        // so only the exact names UINT32, SINT32 and FLOAT take two registers.
                        if (newTag.valType == "UINT32" || newTag.valType == "SINT32" || newTag.valType == "FLOAT")
                        {
                            // A 32-bit tag takes two register keys. The second is the address
                            // plus one, so address "250" claims 250 and 251. Only the first key is checked
                            // before adding; Dictionary.Add throws ArgumentException if the second
                            // key is already in usedRegs.
                            MDBList.handle32bitRequest(Convert.ToInt32(newTag.sourceAddress) + 1, dsgi);
                            MDBList.usedRegs.Add(Convert.ToInt32(newTag.sourceAddress), dsgi);
                            MDBList.usedRegs.Add(Convert.ToInt32(newTag.sourceAddress) + 1, dsgi);
                        }
                        else
                        {
                            MDBList.usedRegs.Add(Convert.ToInt32(newTag.sourceAddress), dsgi);
                        }
                    }
                }

            }
            MDBList.checkForDuplicates();
        }

        /// <summary>
        /// Does nothing if the tab's node is not in Nodes. Otherwise the last canvas in
        /// ExistingCanvas matching the tab's node and page becomes CurrentlyViewedPage. With no
        /// match the previous page stays set, while CurrentlyviewedNode already points at the new
        /// node.
        /// </summary>
        public void updateViewed(CanvasDocument selected)
        {
            if (Nodes.ContainsKey(selected.NodeNumber))
            {

                CurrentlyviewedNode = Nodes[selected.NodeNumber];

                foreach (DesignerCanvas dc in ExistingCanvas)
                {
                    if (dc.canVMod.Node == selected.NodeNumber && dc.canVMod.Page == selected.PageNumber)
                    {
                        CurrentlyViewedPage = dc;

                    }
                }
                // Pushes the node's stored next block values to the main window.
                App.Instance.StartWindow.updateNextBlockandIncrement(CurrentlyviewedNode.nextBlocknum, CurrentlyviewedNode.nextBlockincrement);
            }

        }

        /// <summary>
        /// CurrentlyviewedNode must already be set by updateViewed, or this throws
        /// NullReferenceException. A negative next leaves the block number unchanged while the
        /// increment is always stored. For example, next -1 with incr 10 keeps the number, sets the
        /// increment to 10 and refreshes both boxes.
        /// </summary>
        public void updateNextblockandIncrement(int next, int incr)
        {
            if (next >= 0)
            {
                CurrentlyviewedNode.nextBlocknum = next;
            }
            CurrentlyviewedNode.nextBlockincrement = incr;
            //Update the textboxes
            App.Instance.StartWindow.nextBlockNumber.Text = CurrentlyviewedNode.nextBlocknum.ToString();
            App.Instance.StartWindow.blockIncrement.Text = CurrentlyviewedNode.nextBlockincrement.ToString();
        }


        #region SaveStuff



        /// <summary>
        /// Command handlers for Save As and Save; the two differ only in the first argument they
        /// pass to Save.
        /// </summary>
        public void SaveAs_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Save(true, "");
        }

        public void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Save(false, "");
        }


        /// <summary>
        /// Writes toWrite to filename through the library's FileIO helper, with no checks of its
        /// own.
        /// </summary>
        public void SaveText(string filename,string toWrite)
        {
                    DraveZa_Library.FileIO.WriteToTextFile(filename, toWrite);
        }



        #endregion

        #endregion
    }
}
