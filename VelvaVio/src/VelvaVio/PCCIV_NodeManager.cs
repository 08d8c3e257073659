/*
 * Holds the editor's node and page model: a dictionary of nodes keyed by node number, each with
 * its own page dictionary of canvases, plus a flat list of every registered canvas and a lazily
 * built Modbus address map. The tab methods create canvases, register them through addCanvas and
 * show each in a CanvasDocument in the start window's pane. The delete methods remove those tabs,
 * list entries and page entries again. ReadSystemTags parses the system-tag XML into
 * DefaultTagList, gives each tag a buffer slot and a CRC, and reserves its address in MDBList.
 * Most canvas methods read loadedSpecs.MAX_NUM_NODES, so openBlockwareVersion or generateStuff
 * must have filled loadedSpecs first.
 */
using DraveZa_Library;
using ModbusTCP;
using Modbus.Device;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.LibraryInterfaces;
using VelvaVio.ViewModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using VelvaVio.View;
using System.Collections.ObjectModel;
using System.Windows.Input;
using SerialAlt;
using System.Xml.Linq;
using CRC16 = BelviLia.CRC16;

namespace VelvaVio
{
    public partial class PCCIV_NodeManager
    {
        public bool exActive; //Examiner Active
        /// <summary>
        /// The setter assigns only when the value differs and raises no notification, so it behaves
        /// like the public field it wraps.
        /// </summary>
        public bool EXActive
        {
            get { return exActive; }
            set
            {
                if (exActive != value)
                {
                    exActive = value;
                }
            }
        }
        /// <summary>
        /// Watch window active; WatchWindowPane sets it.
        /// </summary>
        public bool WWActive { get; set; }
        public ModbusTCP.Master ModbusMaster;
        public Modbus.Device.IModbusSerialMaster SerialMaster;
        public SerialPort examinerPort;
        public string SystemTagLayoutID;
        public ushort TagsLayoutID;
        /// <summary>
        /// Register numbers held as settable fields, with defaults 8800 to 8804.
        /// </summary>
        public ushort A5TransferSpeedReg = 8800;
        public ushort A5versionOctet1 = 8801;
        public ushort A5versionOctet2 = 8802;
        public ushort A5versionOctet3 = 8803;
        public ushort A5versionOctet4 = 8804;
        public int defaultOffset;
        public bool IsSerial = true;
        /// <summary>
        /// Created with arguments 0 and 1, and released once in the constructor before any other
        /// member can use it.
        /// </summary>
        public CusSemaphore CommSem = new CusSemaphore(0, 1);
        public Block Panel1;
        private ModbusList mdbList;
        /// <summary>
        /// The list is built on first read from whatever ExistingCanvas holds at that moment.
        /// cleanupNodeManager assigns a new ExistingCanvas first and then builds a new ModbusList
        /// from it, so the two stay paired.
        /// </summary>
        public ModbusList MDBList
        {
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
                if (mdbList != value)
                {
                    mdbList = value;
                }
            }
        }
        /// <summary>
        /// Keyed by PCCIV_Node.NodeNumber (see addNode). The canvas methods scan only keys 0 to
        /// MAX_NUM_NODES - 1, so a node stored under any other key is never matched to a canvas.
        /// </summary>
        public Dictionary<int, PCCIV_Node> Nodes;
        public OffPageConnectorList offpageconnectors;
        public ModbusSettings ourModbusSettings;
        public DingoItemDef LoadedDef;
        private DingoItemDef _blockBox;
        /// <summary>
        /// loadBlockExpanders enumerates this definition, so it must be set before that call;
        /// openBlockwareVersion sets it only when a definition was loaded.
        /// </summary>
        public DingoItemDef BlockBox
        {
            get { return _blockBox; }
            set
            {
                _blockBox = value;
            }
        }
        public List<Tag> DefaultTagList;
        public FirmwareSpecs loadedSpecs;
        
        /// <summary>
        /// Every canvas registered by addCanvas or addCompCanvas, across all nodes. updateViewed
        /// searches it by node and page, and deleteCanvas removes from it.
        /// </summary>
        public List<DesignerCanvas> ExistingCanvas;
        public PCCIV_Node CurrentlyviewedNode;
        public DesignerCanvas CurrentlyViewedPage;
        public VelvaVio.ViewModel.PanelDataScreenViewModel panelVM;
        private ushort calculatedTagCRC;
        public ushort CalculatedTagCRC
        {
            get { return calculatedTagCRC; }
            set { calculatedTagCRC = value; }
        }

        /// <summary>
        /// The one panel-data window that openPanelSettings creates or reuses; cleanupNodeManager
        /// closes it and clears it.
        /// </summary>
        private PanelDataScreen singleScreen;
        private const string _sItemDefPrefix = "dingodef";
        private const string _sItemDefFolder = "ItemDefs";
        public Examiner newEx;

        public PCC4ErrorChecker MasterCheck = new PCC4ErrorChecker();  // used to monitor the Comms Errors on the Master Side
        
        /// <summary>
        /// Only the collections and settings are created here. DefaultTagList, LoadedDef,
        /// loadedSpecs and BlockBox stay null until ReadSystemTags or openBlockwareVersion runs.
        /// </summary>
        public PCCIV_NodeManager()
        {


            offpageconnectors = new OffPageConnectorList();
            ourModbusSettings = new ModbusSettings();
            ExistingCanvas = new List<DesignerCanvas>();
            Nodes = new Dictionary<int, PCCIV_Node>();
            // Replaces the checker already created by the field initializer.
            MasterCheck = new PCC4ErrorChecker();

            CommSem.TryRelease();
        }

        /// <summary>
        /// Opens the panel window once and reuses the view model across reopenings. If the window
        /// exists and is active, nothing happens. If it is inactive, it is focused, and if it is no
        /// longer loaded a new window is built on the same panelVM and shown.
        /// </summary>
        public void openPanelSettings()
        {
            if (singleScreen == null)
            {

                if (panelVM == null)
                {
                    panelVM = new VelvaVio.ViewModel.PanelDataScreenViewModel(this);
                }
                singleScreen = new VelvaVio.View.PanelDataScreen(panelVM);
                singleScreen.Show();
            }
            else
            {
                if (!singleScreen.IsActive)
                {
                    singleScreen.Focus();
                    if (!singleScreen.IsLoaded)
                    {
                        if (panelVM == null)
                        {
                            panelVM = new VelvaVio.ViewModel.PanelDataScreenViewModel(this);
                        }
                        singleScreen = new VelvaVio.View.PanelDataScreen(panelVM);
                        singleScreen.Show();
                    }
                }
            }
        }
        /// <summary>
        /// Opens a new, non-modal window on the shared settings object at each call, so any window
        /// that is open edits the same ModbusSettings instance.
        /// </summary>
        public void openModbusSettings()
        {
            if (ourModbusSettings == null)
            {
                ourModbusSettings = new ModbusSettings();
            }
            VelvaVio.View.ModbusSettingsWindow msw = new VelvaVio.View.ModbusSettingsWindow(ourModbusSettings);
            msw.Show();
            
            
        }
        public bool openBlockwareVersion()
        {
            // Fills LoadedDef and loadedSpecs through out parameters. The block palette is rebuilt
            // only when a definition came back, and the returned flag is the library's result
            // whether or not that happened.
            bool success = ItemDefInterface.openBlockwareVersion(out LoadedDef, out loadedSpecs);
            if (LoadedDef != null)
            {
                BlockBox = LoadedDef;
                loadBlockExpanders();
            }
            return success;
        }

        

        /// <summary>
        /// Wraps each block of BlockBox in a BlockVM and publishes the collection as the start
        /// window's "Bloxen" resource, which replaces the previous collection. Nothing is published
        /// when App.Instance is null.
        /// </summary>
        public void loadBlockExpanders()
        {
            ObservableCollection<VelvaVio.ViewModel.BlockVM> expanders = new ObservableCollection<VelvaVio.ViewModel.BlockVM>();
            foreach (DingoItem item in BlockBox.GetAllBlocks())
            {
                VelvaVio.ViewModel.BlockVM newB = new VelvaVio.ViewModel.BlockVM((Block)item);
                expanders.Add(newB);
            }
            App app = App.Instance;
            if (app != null)
            {
                app.StartWindow.Resources["Bloxen"] = expanders;
            }
        }

        /// <summary>
        /// Only works once loadedSpecs is loaded. With no nodes yet, the new-file dialog must be
        /// accepted with newNodeBl set before the canvas is registered under the chosen node. If
        /// the dialog is cancelled, no tab is shown.
        /// </summary>
        public void addTab()
        {
            bool cancel = false;
            if (loadedSpecs != null)
            {
                DesignerCanvas dc = new DesignerCanvas(this);
                dc.canVMod.Node = 0;
                dc.canVMod.Page = 0;
                if (Nodes.Count <= 0)
                {
                    NewFileScreen fScreen = new NewFileScreen(this);
                    if (fScreen.ShowDialog() == true)
                    {
                        if (fScreen.newNodeBl == true)
                        {
                            dc.canVMod.Node = fScreen.nodeNum;
                            addCanvas(dc);
                        }
                    }
                    else { cancel = true; }
                }
                else
                {
                    // With nodes present, the canvas goes to node 0 with page 0, so addCanvas
                    // picks its page number.
                    dc.canVMod.Node = 0;
                    addCanvas(dc);
                }

                // The canvas is added to MDBList before its tab is created. The new tab is
                // selected and the node tree rebuilt so it lists the page.
                if (!cancel)
                {
                    MDBList.addCanvas(dc);
                    View.CanvasDocument cd = new View.CanvasDocument(dc);
                    App.Instance.StartWindow.CanvasPane.Children.Add(cd);

                    cd.IsSelected = true;
                    App.Instance.StartWindow.AddNodesToTree();
                }
            }
        }

        /// <summary>
        /// A scratch canvas gets a tab only. It is not added to ExistingCanvas, Nodes or MDBList,
        /// so updateViewed and the node page lookups never find it.
        /// </summary>
        public void addScratchTab()
        {
            if (loadedSpecs != null)
            {
                ScratchCanvas dc = new ScratchCanvas(this);

                dc.canVMod.Node = 0;
                dc.canVMod.Page = 0;
                dc.canVMod.Title = "Scratch Canvas";
                dc.canVMod.Node = 0;
                  View.CanvasDocument cd = new View.CanvasDocument(dc);
                  App.Instance.StartWindow.CanvasPane.Children.Add(cd);
            }
        }

        /// <summary>
        /// Shows a canvas in a new tab and refreshes the node tree, but leaves the tab unselected;
        /// addTabFS does the same and selects it.
        /// </summary>
        public View.CanvasDocument addTab(DesignerCanvas dc)
        {
            View.CanvasDocument cd = new View.CanvasDocument(dc);
            App.Instance.StartWindow.CanvasPane.Children.Add(cd);
            App.Instance.StartWindow.AddNodesToTree();

            return cd;
        }

        public View.CanvasDocument addTabFS(DesignerCanvas dc)
        {
            View.CanvasDocument cd = new View.CanvasDocument(dc);
            App.Instance.StartWindow.CanvasPane.Children.Add(cd);

            cd.IsSelected = true;
            App.Instance.StartWindow.AddNodesToTree();
            return cd;
        }

        /// <summary>
        /// Reads the system tags first, so that DefaultTagList and SystemTagLayoutID are filled
        /// when the generators use them. It then regenerates the definition file, reloads the
        /// definition and specs, and runs the C and header generators.
        /// </summary>
        public void generateStuff()
        {
            // GetDirectoryName on a base directory that ends in a separator gives that directory
            // without it: a base of ...\bin\ becomes ...\bin, so the tags are read from
            // ...\bin\ItemDefs\SystemTags.xml.
            string startupPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            string filepath = String.Format("{0}\\{1}", startupPath, _sItemDefFolder);
            string systemTagPath = filepath + "\\SystemTags.xml";
            ReadSystemTags(systemTagPath);
            bool success = DraveZa_Library.Generators.generateDefFile(App.Instance.CrashDirectory);
            ItemDefInterface.openBlockwareVersion(out LoadedDef, out loadedSpecs);
            if (LoadedDef != null)
            {
                // success is overwritten by each call, so the message depends only on the last
                // Generators result: generateA5HeaderFile, or generateDefFile when no definition
                // loaded. The SystemTag, TagSpace and PasswordLevels generator results are not
                // read.
                success = DraveZa_Library.Generators.generateCFile(LoadedDef, loadedSpecs, App.Instance.CrashDirectory);
                success = DraveZa_Library.Generators.generateA5CFile(LoadedDef, loadedSpecs, App.Instance.CrashDirectory);
                success = DraveZa_Library.Generators.generateHeaderFile(LoadedDef, loadedSpecs, App.Instance.CrashDirectory);
                success = DraveZa_Library.Generators.generateA5HeaderFile(LoadedDef, loadedSpecs, App.Instance.CrashDirectory);
                SystemTagCGenerator.generateHeaderFile(DefaultTagList, SystemTagLayoutID);
                SystemTagCGenerator.generateCFile(DefaultTagList );
                SystemTagCGenerator.generateA5CFile(DefaultTagList );
                TagSpaceHGenerator.generateHFile(loadedSpecs);
                PasswordLevelsHeaderGenerator.generateHFile(loadedSpecs);
            }


            if (!success)
            {
                MessageBox.Show("Temp Directory is missing or cannot be created","Missing Temp Directory", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Registers a canvas with its node. Page 0 means "next page": a node with pages {1,2} gets
        /// page 3. When the wanted number is taken, it scans 1 to Count+1 for the first gap: with
        /// pages {1,3}, Count+1 is 3, which is taken, so page 2 is used. Count keys cannot fill
        /// Count+1 slots, so the scan always finds one.
        /// </summary>
        public void addCanvas(DesignerCanvas dc)
        {
            dc.canVMod.addFixedTitleBlock(dc);
            ExistingCanvas.Add(dc);
            // If no node has the canvas's node number, the canvas stays in ExistingCanvas with no
            // page entry.
            for (int i = 0; i < loadedSpecs.MAX_NUM_NODES; i++)
            {
                if (Nodes.ContainsKey(i))
                {
                    if (dc.canVMod.Node == Nodes[i].NodeNumber)
                    {
                        if (dc.canVMod.Page == 0)
                        {
                            dc.canVMod.Page = Nodes[i].NodePages.Count + 1;
                        }
                        if (!Nodes[i].NodePages.ContainsKey(dc.canVMod.Page))
                        { Nodes[i].NodePages.Add(dc.canVMod.Page, dc); }
                        else
                        {
                            for (int j = 1; j <= Nodes[i].NodePages.Count + 1; j++)
                            {
                                if (!Nodes[i].NodePages.ContainsKey(j))
                                {
                                    dc.canVMod.Page = j;
                                    Nodes[i].NodePages.Add(dc.canVMod.Page, dc);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Unlike addCanvas, it also registers with MDBList and has no gap search. A page number
        /// that is already taken leaves the canvas in ExistingCanvas and MDBList but in no node's
        /// page dictionary.
        /// </summary>
        public void addCompCanvas(DesignerCanvas dc)
        {
            ExistingCanvas.Add(dc);
            dc.canVMod.addFixedTitleBlock(dc);
            MDBList.addCanvas(dc);
            for (int i = 0; i < loadedSpecs.MAX_NUM_NODES; i++)
            {
                if (Nodes.ContainsKey(i))
                {
                    if (dc.canVMod.Node == Nodes[i].NodeNumber)
                    {
                        if (dc.canVMod.Page == 0)
                        {
                            dc.canVMod.Page = Nodes[i].NodePages.Count + 1;
                        }
                        if (!Nodes[i].NodePages.ContainsKey(dc.canVMod.Page))
                        { Nodes[i].NodePages.Add(dc.canVMod.Page, dc); }
                        
                    }
                }
            }
        }

        public void deleteCanvas(DesignerCanvas dc)
        {
            // Every child of the pane is cast to CanvasDocument, so any other kind of child throws
            // InvalidCastException here; tabs are matched by node and page number.
            for (int i = 0; i < App.Instance.StartWindow.CanvasPane.Children.Count; i++)
            {
                View.CanvasDocument cd = (View.CanvasDocument)App.Instance.StartWindow.CanvasPane.Children[i];
                if (cd.NodeNumber == dc.canVMod.Node && cd.PageNumber == dc.canVMod.Page)
                {
                    App.Instance.StartWindow.CanvasPane.Children.Remove(cd);
                }
            }
            ExistingCanvas.Remove(dc);
            // Remaining pages are not renumbered. The freed number becomes a gap that a later
            // addCanvas collision fills.
            dc.DeleteAllChildren();
            for (int i = 0; i < loadedSpecs.MAX_NUM_NODES; i++)
            {
                if (Nodes.ContainsKey(i))
                {
                    if ((dc.canVMod.Node == Nodes[i].NodeNumber) && Nodes[i].NodePages.ContainsKey(dc.canVMod.Page))
                    {
                        Nodes[i].NodePages.Remove(dc.canVMod.Page);
                    }
                }
            }
        }

        public void addNode(PCCIV_Node nd)
        {
            // A second node with the same number is ignored; the first one stays.
            if (!Nodes.ContainsKey(nd.NodeNumber))
            {
                Nodes.Add(nd.NodeNumber, nd);
            }
        }
        public void deleteNode(PCCIV_Node nd)
        {
            // j is stepped back after a removal because the next child moves into index j and
            // would otherwise be skipped.
            for (int j = 0; j < App.Instance.StartWindow.CanvasPane.Children.Count; j++)
            {
                View.CanvasDocument cd = (View.CanvasDocument)App.Instance.StartWindow.CanvasPane.Children[j];
                if (cd.NodeNumber == nd.NodeNumber)
                {
                    App.Instance.StartWindow.CanvasPane.Children.Remove(cd);
                    j--;
                }
            }

            // The keys are copied first because deleteCanvas removes entries from nd.NodePages,
            // and changing a Dictionary while enumerating it throws InvalidOperationException.
            List<int> keys = new List<int>();
            foreach (int key in nd.NodePages.Keys)
            {

                keys.Add(key);
            }
            foreach (int key in keys)
            {
                // Null page entries are skipped. This node's tabs are already gone, so
                // deleteCanvas finds no tab left to remove for them.
                if (nd.NodePages[key] != null)
                {
                    deleteCanvas(nd.NodePages[key]);
                }
            }
            if (Nodes.ContainsKey(nd.NodeNumber))
            {
                Nodes.Remove(nd.NodeNumber);
            }
        }

        public void cleanupNodeManager()
        {
            // The children are copied to a list first because removing from the collection during
            // its own foreach would break the enumeration.
            List<View.CanvasDocument> temp = new List<View.CanvasDocument>();
            foreach (View.CanvasDocument item in App.Instance.StartWindow.CanvasPane.Children)
            {
                temp.Add(item);
            }
            foreach (View.CanvasDocument item in temp)
            {
                App.Instance.StartWindow.CanvasPane.Children.Remove(item);
            }
            panelVM = null;
            if (singleScreen != null)
            {
                // Close is called only on a window still loaded; the reference is cleared either
                // way, so the next openPanelSettings builds a new one.
                if (singleScreen.IsLoaded)
                {
                    singleScreen.Close();
                }
            }
            singleScreen = null;
           

            if (offpageconnectors != null) offpageconnectors = null;
            offpageconnectors = new OffPageConnectorList();
            if (ourModbusSettings != null) ourModbusSettings = null;
            ourModbusSettings = new ModbusSettings();
            // ExistingCanvas is replaced before MDBList so the new address map is built on the new
            // canvas list. CurrentlyviewedNode, CurrentlyViewedPage, LoadedDef and loadedSpecs are
            // not reset here.
            ExistingCanvas = new List<DesignerCanvas>();
            if (_blockBox != null) _blockBox = null;
            Nodes = new Dictionary<int, PCCIV_Node>();
            MDBList = new ModbusList(ExistingCanvas);
            string startupPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            string filepath = String.Format("{0}\\{1}", startupPath, _sItemDefFolder);
            string systemTagPath = filepath + "\\SystemTags.xml";
            // Rereading the tags fills DefaultTagList again and puts the system addresses back
            // into the new MDBList.
            ReadSystemTags(systemTagPath);
        }

        /// <summary>
        /// Hashes, in order: the 4 BitConverter bytes of bufferLoc, the 4 bytes of the address as
        /// UInt32, the ASCII name, a 1 for BIT or 0 otherwise, then for FormatType 1 each state's
        /// data and text. For example bufferLoc 2, address "17", name "AB", not BIT gives 02 00 00
        /// 00 11 00 00 00 41 42 00 on a little-endian machine.
        /// </summary>
        private ushort calculateSystemTagCRC(Tag systemTag, int bufferLoc)
        {
            List<byte> list = new List<byte>();
            byte[] preBytes = BitConverter.GetBytes(bufferLoc);
            for (int i = 0; i < preBytes.Length; i++)
            {
                list.Add(preBytes[i]);
            }
            // Convert.ToUInt32 throws FormatException or OverflowException if the address string
            // is not a non-negative number.
            preBytes = BitConverter.GetBytes(Convert.ToUInt32(systemTag.sourceAddress));
            for (int i = 0; i < preBytes.Length; i++)
            {
                list.Add(preBytes[i]);
            }
                    
            preBytes = Encoding.ASCII.GetBytes(systemTag.DisplayName);
            for (int i = 0; i < preBytes.Length; i++)
            {
                list.Add(preBytes[i]);
            }
            if (systemTag.valueType == "BIT")
            {
                list.Add(1);
            }
            else
            {
                list.Add(0);
            }
                    
            if (systemTag.FormatType == 1)
            {
                if (systemTag.multiStates.Count > 0)
                {
                    foreach (int key in systemTag.multiStates.Keys)
                    {
                                
                        preBytes = Encoding.ASCII.GetBytes(systemTag.multiStates[key][0]);
                        for (int i = 0; i < preBytes.Length; i++)
                        {
                            list.Add(preBytes[i]);
                        }
                        preBytes = Encoding.ASCII.GetBytes(systemTag.multiStates[key][1]);
                        for (int i = 0; i < preBytes.Length; i++)
                        {
                            list.Add(preBytes[i]);
                        }
                    }
                }
            }
            
            // The CRC runs over the whole byte list, so any change in name, address, slot, type
            // flag or state text changes the result.
            return CRC16.CRCrev16(list.ToArray());
        }

        /// <summary>
        /// The root needs a SystemTagsLayoutID element, and each SystemTags/SystemTag needs
        /// ExternalValueType, Name, ModbusAddress, ReadOnly and FormatType; reading .Value on a
        /// missing one throws NullReferenceException. All other elements are optional and leave the
        /// tag's value unchanged when absent. Coils and registers use separate slot counters that
        /// start at zero on each call.
        /// </summary>
        public void ReadSystemTags(string filename)
        {
            int regBufferLoc = 0;
            int coilBufferLoc = 0;
            DefaultTagList = new List<Tag>();
            XElement myXml = XElement.Load(filename);
            SystemTagLayoutID = myXml.Element("SystemTagsLayoutID").Value.ToString();          
               foreach (var item in myXml.Elements("SystemTags").Elements("SystemTag"))
                {
                    Tag newTag;
                    string validString = item.Element("ExternalValueType").Value.ToString();
                    // Only "BIT" is passed to the Tag constructor as is; every other external type
                    // builds a "register" tag, while valType keeps the original string.
                    if (validString == "BIT")
                    {
                        newTag = new Tag(validString, this);
                    }
                    else
                    {
                        newTag = new Tag("register", this);
                    }
                    newTag.addressMode = "Manual";
                    newTag.valType = validString;
                    newTag.SystemTagFlag = true;
                    newTag.DisplayName = item.Element("Name").Value.ToString();
                    if (item.Element("InternalValueType") != null)
                    {
                        newTag.internalType = item.Element("InternalValueType").Value.ToString();
                    }
                    if (item.Element("Label") != null)
                    {
                        newTag.dataLabel = item.Element("Label").Value.ToString();
                    }
                    if (item.Element("Description") != null)
                    {
                        newTag.dataDescription = item.Element("Description").Value.ToString();
                    }
                    newTag.sourceAddress = item.Element("ModbusAddress").Value.ToString();
                    // Keeps only the last five characters. For example, "400017" becomes "00017"
                    // and then "17".
                    if (newTag.sourceAddress.Length > 5 )
                    {
                        newTag.sourceAddress = Convert.ToInt32(newTag.sourceAddress.Remove(0, newTag.sourceAddress.Length -5)).ToString();
                    }
                    // Only the text "1" makes the tag read-only; any other value gives read and
                    // write access.
                    if (item.Element("ReadOnly").Value.ToString() == "1")
                    {
                        newTag.ReadOnly = 1;
                        newTag.access = "Read Only";
                    }
                    else
                    {
                        newTag.ReadOnly = 0;
                        newTag.access = "Read and Write";
                    }
                    if (item.Element("Manipulation") != null)
                    {
                        newTag.manipulation = item.Element("Manipulation").Value.ToString();
                    }
                    if (item.Element("TreatAs") != null)
                    {
                        newTag.treatAs = item.Element("TreatAs").Value.ToString();
                    }
                    // Runs after TreatAs has been read, whether or not that element was present.
                    newTag.reverseTreatAs();
                    if (item.Element("Scaling") != null)
                    {
                        newTag.scaling = item.Element("Scaling").Value.ToString();
                    }

                    string formatTypeString = item.Element("FormatType").Value.ToString();
                    // "Numeric" and "Two-State" give 0; any other string gives 1, and only 1 makes
                    // calculateSystemTagCRC include the states.
                    if (formatTypeString == "Numeric" || formatTypeString == "Two-State")
                    {
                        newTag.FormatType = 0;
                    }
                    else
                    {
                        newTag.FormatType = 1;
                    }
                    if (item.Element("Limit") != null)
                    {
                        newTag.Limit = item.Element("Limit").Value;
                    }
                    if (item.Element("Multi_State_Default") != null)
                    {
                        newTag.Multi_State_Default = item.Element("Multi_State_Default").Value;
                    }
                    if (item.Element("MatchType") != null)
                    {
                        // Convert.ToInt16 throws on text that is not a number or lies outside the
                        // Int16 range; the same holds for the multiplier and divisor below.
                        newTag.MatchType = Convert.ToInt16(item.Element("MatchType").Value);
                    }
                    // Elements returns an empty sequence, never null, so this block always runs.
                    // States are numbered from 1 in document order, and multiStates is replaced
                    // only when at least one State exists. Each State must have data and text
                    // children.
                    if (item.Elements("States") != null)
                    {
                        IEnumerable<XElement> xstates = item.Elements("States").Elements("State");
                        Dictionary<int, string[]> states = new Dictionary<int,string[]>();
                        int positionsCounter = 1;
                        foreach ( XElement state in xstates)
                        {
                        string[] stateVal = new string[2];
                        stateVal[0] = state.Element("data").Value;
                        stateVal[1] = state.Element("text").Value;
                        states.Add(positionsCounter, stateVal);
                        positionsCounter++;
                        }
                        if (states.Count >= 1)
                        {
                        newTag.multiStates = states;
                        }
                    }
                    if (item.Element("Min") != null)
                    {
                        newTag.minValue = item.Element("Min").Value.ToString();
                    }
                    if (item.Element("Max") != null)
                    {
                        newTag.maxValue = item.Element("Max").Value.ToString();
                    }
                    if (item.Element("Default") != null)
                    {
                        newTag.Default = item.Element("Default").Value.ToString();
                    }
                    if (item.Element("SignMode") != null)
                    {
                        newTag.signMode = item.Element("SignMode").Value.ToString();
                    }
                    if (item.Element("NumberBase") != null)
                    {
                        newTag.radix = item.Element("NumberBase").Value.ToString();
                    }

                    if (item.Element("DigBeforeDP") != null)
                    {
                        newTag.digitsbeforeDP = item.Element("DigBeforeDP").Value.ToString();
                    }
                    if (item.Element("DigAfterDP") != null)
                    {
                        newTag.digitsafterDP = item.Element("DigAfterDP").Value.ToString();
                    }
                    if (item.Element("Units") != null)
                    {
                        newTag.Units = item.Element("Units").Value;
                    }
                    if (item.Element("Alarm1EventName") != null)
                    {
                        newTag.Alarm1EventName = item.Element("Alarm1EventName").Value;
                    }
                    if (item.Element("Alarm2EventName") != null)
                    {
                        newTag.Alarm2EventName = item.Element("Alarm2EventName").Value;
                    }
                    if (item.Element("OnState") != null)
                    {
                        newTag.OnState = item.Element("OnState").Value;
                    }
                    if (item.Element("OffState") != null)
                    {
                        newTag.OffState = item.Element("OffState").Value;
                    }
                    if (item.Element("Alarm1EventMode") != null)
                    {
                        newTag.Alarm1EventMode = item.Element("Alarm1EventMode").Value;
                    }
                    if (item.Element("Alarm2EventMode") != null)
                    {
                        newTag.Alarm2EventMode = item.Element("Alarm2EventMode").Value;
                    }
                    if (item.Element("Alarm1Trigger") != null)
                    {
                        newTag.Alarm1Trigger = item.Element("Alarm1Trigger").Value;
                    }
                    if (item.Element("Alarm2Trigger") != null)
                    {
                        newTag.Alarm2Trigger = item.Element("Alarm2Trigger").Value;
                    }
                    if (item.Element("Alarm1Siren") != null)
                    {
                        newTag.Alarm1Siren = item.Element("Alarm1Siren").Value;
                    }
                    if (item.Element("Alarm1Accept") != null)
                    {
                        newTag.Alarm1Accept = item.Element("Alarm1Accept").Value;
                    }
                    if (item.Element("Alarm2Siren") != null)
                    {
                        newTag.Alarm2Siren = item.Element("Alarm2Siren").Value;
                    }
                    if (item.Element("Alarm2Accept") != null)
                    {
                        newTag.Alarm2Accept = item.Element("Alarm2Accept").Value;
                    }
                    if (item.Element("Alarm1onActive") != null)
                    {
                        newTag.Alarm1onActive = item.Element("Alarm1onActive").Value;
                    }
                    if (item.Element("Alarm1onClear") != null)
                    {
                        newTag.Alarm1onClear = item.Element("Alarm1onClear").Value;
                    }
                    if (item.Element("Alarm2onActive") != null)
                    {
                        newTag.Alarm2onActive = item.Element("Alarm2onActive").Value;
                    }
                    if (item.Element("Alarm2onClear") != null)
                    {
                        newTag.Alarm2onClear = item.Element("Alarm2onClear").Value;
                    }
                    if (item.Element("TagWriteMultiplier") != null)
                    {
                        newTag.tagWriteMultiplier = Convert.ToInt16(item.Element("TagWriteMultiplier").Value);
                    }
                    if (item.Element("TagReadDivisor") != null)
                    {
                        newTag.tagReadDivisor = Convert.ToInt16(item.Element("TagReadDivisor").Value);
                    }
                    if (item.Element("PasswordLevel") != null)
                    {
                        newTag.passwordLevel = item.Element("PasswordLevel").Value.ToString();
                    }
                    if (item.Element("HookFunc") != null)
                    {
                        newTag.hookFunc = item.Element("HookFunc").Value.ToString();
                    }
                    // Slots are handed out in file order within each kind. For example BIT,
                    // UINT16, BIT gives coil 0, register 0, coil 1. The CRC is taken here because
                    // it covers the name, format type and states set above.
                    if (newTag.valueType == "BIT")
                    {
                        newTag.bufferPosition = coilBufferLoc;
                        newTag.CRC = calculateSystemTagCRC(newTag, coilBufferLoc);
                        coilBufferLoc++;  
                    }
                    else
                    {
                        newTag.bufferPosition = regBufferLoc;
                        newTag.CRC = calculateSystemTagCRC(newTag, regBufferLoc);
                        regBufferLoc++;
                    }
                   

                    DefaultTagList.Add(newTag);
                    // Each reserved address maps to a placeholder DesignerItem built from the
                    // string "null", which holds the address against later user assignments.
                    DesignerItem newitem = new DesignerItem("null");
                    if (newTag.valueType == "BIT")
                    {
                        if (!(MDBList.usedCoils.ContainsKey(Convert.ToInt32(newTag.sourceAddress))))
                        {
                            MDBList.usedCoils.Add(Convert.ToInt32(newTag.sourceAddress), newitem);
                        }
                    }
                    else
                    {
                        // An address already in usedRegs is left as it is, and the tag gets no new
                        // entry. UINT32, SINT32 and FLOAT reserve two consecutive registers:
                        // address 17 takes 17 and 18, and handle32bitRequest is given 18 before
                        // either is added.
                        if (!(MDBList.usedRegs.ContainsKey(Convert.ToInt32(newTag.sourceAddress))))
                        {
                            if (newTag.valType != "UINT32" && newTag.valType != "SINT32" && newTag.valType != "FLOAT")
                            {
                                MDBList.usedRegs.Add(Convert.ToInt32(newTag.sourceAddress), newitem);
                            }
                            else
                            {
                                MDBList.handle32bitRequest((Convert.ToInt32(newTag.sourceAddress) + 1), newitem);
                                MDBList.usedRegs.Add(Convert.ToInt32(newTag.sourceAddress), newitem);
                                MDBList.usedRegs.Add(Convert.ToInt32(newTag.sourceAddress) + 1, newitem);
                            }
                        }
                    }
                }
            // Runs once after every system tag has been reserved.
            MDBList.checkForDuplicates();
            
        }

        /// <summary>
        /// A node number not in Nodes leaves the current node and page unchanged. The previous
        /// page's selection is cleared before the matching canvas becomes current, so a selection
        /// is not left on a page that is no longer viewed. The node's block numbering is then
        /// pushed to the start window.
        /// </summary>
        public void updateViewed(View.CanvasDocument selected)
        {
            if (Nodes.ContainsKey(selected.NodeNumber))
            {
                CurrentlyviewedNode = Nodes[selected.NodeNumber];

                foreach (DesignerCanvas dc in ExistingCanvas)
                {
                    if (dc.canVMod.Node == selected.NodeNumber)
                    {
                        if (dc.canVMod.Page == selected.PageNumber)
                        {
                            if (CurrentlyViewedPage != null)
                            {
                                CurrentlyViewedPage.SelectionService.ClearSelection();
                            }
                            CurrentlyViewedPage = dc;
                        }

                    }
                }
                App.Instance.StartWindow.UpdateNextBlockandIncrement(CurrentlyviewedNode.nextBlocknum, CurrentlyviewedNode.nextBlockincrement);
            }
        }

        /// <summary>
        /// Needs CurrentlyviewedNode to be set, normally by updateViewed. A negative next keeps the
        /// current block number, but the increment is always stored. Both text boxes are refreshed
        /// from the node afterwards.
        /// </summary>
        public void updateNextblockandIncrement(int next, int incr)
        {
            if (next >= 0)
            {
                CurrentlyviewedNode.nextBlocknum = next;
            }
          CurrentlyviewedNode.nextBlockincrement = incr;
          App.Instance.StartWindow.nextBlockNumber.Text = CurrentlyviewedNode.nextBlocknum.ToString();
          App.Instance.StartWindow.blockIncrement.Text = CurrentlyviewedNode.nextBlockincrement.ToString();
        }

        #region fileFunctions

        public void SaveAs_Executed()
        {
            // Differs from Save_Executed only in the first argument passed to Save, which is true
            // here.
            Save(true,"");

        }
        public void Save_Executed()
        {
            Save(false,"");
        }
        
        /// <summary>
        /// Passes the file name and text straight to FileIO.WriteToTextFile.
        /// </summary>
        public void SaveText(string filename,string toWrite)
        {

                FileIO.WriteToTextFile(filename, toWrite);
           
        }

        #endregion fileFunctions


    }
}
