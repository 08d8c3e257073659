/*
 * Keeps the FSC nodes and designer canvases of one open design and runs the operations that span
 * the whole design: opening and saving gzip-compressed XML files, loading a blockware version and
 * memory map, adding and removing nodes, pages and tabs, and running error checks before a
 * configuration is built. Nodes maps a node number to its FSCNode, whose NodePages map page
 * numbers to canvases. ExistingCanvas holds the same canvases as a flat list, which offpage
 * resolution and the lazily built Modbus list work from. Opening parses the XML root and loads the
 * blockware version first, so ItemDef and GlobalVariables.LoadedItemDef exist before nodes and
 * canvases are rebuilt; offpages are then resolved and colored and a quick check runs. Much state
 * is shared through the static GlobalVariables, DrawFileInfo and CompareVariables and through the
 * App.Instance start window, so most methods need that window to exist.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using DraveZa_Library;
using Microsoft.Win32;
using System.Windows;
using VelvaVio.FSCBufferObjects;
using VelvaVio.FSCBufferObjects.OutBuffer;
using VelvaVio.NewFileStructure.Common;
using VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller.Configuration;
using VelvaVio.NewFileStructure.Controllers.FSCAndFSCB.Controller;
using VelvaVio.View;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.View.Resources;
using VelvaVio.ViewModel;
using BelviLia;
using VelvaVio.NewFileStructure.Controllers.FSCAndFSCB;

namespace VelvaVio
{
	/// <summary>
	///     This class manages all FSCNodes and handles all complex program functions that affect most of the node
	/// </summary>
	public class FSCNodeManager
	{
		/// <summary>
		/// Error log shown in the start window's error grid. RunErrorCheck replaces it with a fresh
		/// checker, while QuickCheck, ResolveOffpages, RunOffPageCheck and CheckTagNames add to or
		/// clear whichever instance is current, so their errors build up until the next replacement
		/// or ClearLog.
		/// </summary>
		private FSCErrorChecker _masterErrorChecker;
		/// <summary>
		/// Backing field for MDBList, created on the first read of MDBList and rebuilt by
		/// CleanupNodeManager.
		/// </summary>
		private ModbusList _modbusList;
		/// <summary>
		/// Captured from App.Instance when the manager is built; the save-as, open and tab paths
		/// skip their window updates when it is null.
		/// </summary>
		private readonly App _applicationBase;

		/// <summary>
		///     Standard Constructor
		/// </summary>
		public FSCNodeManager()
		{
			// BlockBox, ItemDef and the viewed node and page stay null until a blockware version
			// is opened and a canvas is viewed, so callers that read them rely on that order.
			OffpageConnectors = new OffPageConnectorList();
			InheritanceManager = new InheritanceManager();
			ExistingCanvas = new List<DesignerCanvas>();
			_applicationBase = App.Instance;
			Nodes = new Dictionary<int, FSCNode>();
			_masterErrorChecker = new FSCErrorChecker();
		}

		/// <summary>
		///     gets or sets the default offset.
		/// </summary>
		/// <value>The default offset.</value>
		public int DefaultOffset { get; set; }

		/// <summary>
		///     gets or sets the blockware identifier.
		/// </summary>
		/// <value>The blockware identifier.</value>
		public string BlockwareID { get; set; }

		/// <summary>
		///     gets or sets the name of the file.
		/// </summary>
		/// <value>The name of the file.</value>
		public string FileName { get; set; }

		/// <summary>
		///     gets or sets the item library.
		/// </summary>
		/// <value>The item library.</value>
		public FSCItemEnvironment BlockBox { get; set; }

		/// <summary>
		///     gets or sets the offpage connector list.
		/// </summary>
		/// <value>The offpage connector list.</value>
		public OffPageConnectorList OffpageConnectors { get; set; }

		/// <summary>
		///     gets or sets the inheritance manager.
		/// </summary>
		/// <value>The inheritance manager.</value>
		public InheritanceManager InheritanceManager { get; set; }

		/// <summary>
		///     gets or sets the item definition.
		/// </summary>
		/// <value>The item definition.</value>
		public FSCItemDef ItemDef { get; set; }

		/// <summary>
		///     get or sets the dictionary of the nodes.
		/// </summary>
		/// <value>The nodes.</value>
		public Dictionary<int, FSCNode> Nodes { get; set; }

		/// <summary>
		///     gets or sets existing canvas.
		/// </summary>
		/// <value>The existing canvas.</value>
		public List<DesignerCanvas> ExistingCanvas { get; set; }

		/// <summary>
		///     gets the mdb list.
		/// </summary>
		/// <value>The MDB list.</value>
		public ModbusList MDBList => _modbusList ?? (_modbusList = new ModbusList(ExistingCanvas));

		/// <summary>
		///     gets or sets the fsc,fscb node currently or most recently being viewed by the application.
		/// </summary>
		/// <value>The currently viewed node.</value>
		public FSCNode CurrentlyViewedNode { get; set; }

		/// <summary>
		///     gets or sets the currently viewed designer canvas.
		/// </summary>
		/// <value>The currently viewed page.</value>
		public DesignerCanvas CurrentlyViewedPage { get; set; }

		/// <summary>
		///     gets or sets the FSC connection chosen for live I/O.
		/// </summary>
		public FSCConnection Connection { get; set; }

		/// <summary>
		///     gets the FSC system tags, loaded by FileHandler.LoadRequiredFSCFiles.
		/// </summary>
		public List<Tag> DefaultTagList => FileHandler.FSCSystemTags;

		/// <summary>
		///     Returns true while the FSC live values examiner runs.
		/// </summary>
		public bool checkForExaminer()
		{
			return FSCExaminer.IsRunning;
		}

		/// <summary>
		/// Created once by addToWatchWindow and kept for the life of the manager.
		/// </summary>
		private WatchWindowPane _watchWindowPane;
		private Window _watchWindow;

		/// <summary>
		///     Shows the FSC watch window and adds the given tags to it.
		/// </summary>
		public void addToWatchWindow(List<object> itemsToSend)
		{
			// The window is built on first use only; later calls reuse the same pane, so earlier
			// watches stay listed.
			if (_watchWindowPane == null)
			{
				_watchWindowPane = new WatchWindowPane(this);
				_watchWindow = new Window { Title = "Watch Window", Content = _watchWindowPane };
				// Closing is cancelled and the window hidden instead, so the pane is kept and the
				// next Show brings it back.
				_watchWindow.Closing += (sender, e) => { e.Cancel = true; _watchWindow.Hide(); };
			}

			_watchWindow.Show();
			_watchWindowPane.AddWatch(itemsToSend);
		}

		/// <summary>
		///     Updates the viewed canvas and node.
		/// </summary>
		/// <param name="selected">Selected.</param>
		public void UpdateViewed(CanvasDocument selected)
		{
			// A document whose node number is not in Nodes changes nothing, not even the viewed
			// page.
			if (Nodes.ContainsKey(selected.NodeNumber))
			{
				// try to link to currently viewed node
				CurrentlyViewedNode = Nodes[selected.NodeNumber];

				// find corresponding canvas in nodes canvas list
				foreach (var node in ExistingCanvas)
				{
					// Matches on both node and page; the old page's selection is cleared before
					// the switch, so it does not stay selected on a page that is no longer viewed.
					if ((node.canVMod.Node == selected.NodeNumber) && (node.canVMod.Page == selected.PageNumber))
					{
						CurrentlyViewedPage?.SelectionService.ClearSelection();
						CurrentlyViewedPage = node;
					}
				}

				// Update
				App.Instance.StartWindow.UpdateNextBlockandIncrement(CurrentlyViewedNode.NextBlockNumber,
					CurrentlyViewedNode.NextBlockincrement);
			}
		}


		/// <summary>
		///     updates the next block number and block incrementer.
		/// </summary>
		/// <param name="next">The next.</param>
		/// <param name="incr">The incr.</param>
		public void UpdateNextBlockAndIncrement(int next, int incr)
		{
			// A negative next block number is ignored and the stored one kept, while the increment
			// is always written. CurrentlyViewedNode must already be set.
			if (next >= 0)
				CurrentlyViewedNode.NextBlockNumber = next;

			CurrentlyViewedNode.NextBlockincrement = incr;
		}


		/// <summary>
		///     Method to clean up the node manager when you open a new file to overwrite the old file
		/// </summary>
		public void CleanupNodeManager()
		{
			// Children are copied to a list first, because removing items from the pane's
			// collection while enumerating that same collection would break the enumeration.
			var toRemove = new List<CanvasDocument>();
			foreach (CanvasDocument item in App.Instance.StartWindow.CanvasPane.Children)
				toRemove.Add(item);

			foreach (var item in toRemove)
				App.Instance.StartWindow.CanvasPane.Children.Remove(item);

			OffpageConnectors = null;
			OffpageConnectors = new OffPageConnectorList();
			ExistingCanvas = new List<DesignerCanvas>();
			_modbusList = new ModbusList(ExistingCanvas);
			// BlockBox and FileName are cleared; the open that follows reloads BlockBox from the
			// file's blockware version.
			BlockBox = null;
			FileName = null;
			Nodes = new Dictionary<int, FSCNode>();
			ExistingCanvas = new List<DesignerCanvas>();
		}


		/// <summary>
		///     Adds a canvas space for to the currently viewed node
		/// </summary>
		/// <returns>bool indication of success</returns>
		/// <param name="dc">Dc.</param>
		public bool AddCanvas(DesignerCanvas dc)
		{
			// The title block is added before the page number is settled, including when the
			// method then returns false because the canvas's node is not in Nodes.
			dc.canVMod.addFixedTitleBlock(dc);

			// Only keys from 0 up to MAX_NUM_NODES minus 1 are searched, so a canvas for a node
			// outside that range is never added.
			for (var i = 0; i < GlobalVariables.MAX_NUM_NODES; i++)
				if (Nodes.ContainsKey(i) && (dc.canVMod.Node == Nodes[i].NodeNumber))
				{
					// Page 0 means no page has been chosen, and the number after the current page
					// count is tried first. Example: pages {1, 2} give Count 2, so page 3 is used.
					if (dc.canVMod.Page == 0)
					{
						dc.canVMod.Page = Nodes[i].NodePages.Count + 1;

						if (!Nodes[i].NodePages.ContainsKey(dc.canVMod.Page))
						{
							// Each successful path registers the canvas in three places, the
							// node's page map, ExistingCanvas and the Modbus list, which
							// DeleteCanvas later undoes.
							Nodes[i].NodePages.Add(dc.canVMod.Page, dc);
							ExistingCanvas.Add(dc);
							MDBList.addCanvas(dc);
							return true;
						}

						// If the guessed page is taken, the first free number from 0 up to Count
						// is used. Example: pages {1, 3} give Count 2; page 3 is taken, so the
						// scan picks 0.
						for (var j = 0; j < Nodes[i].NodePages.Count + 1; j++)
							if (!Nodes[i].NodePages.ContainsKey(j))
							{
								dc.canVMod.Page = j;
								Nodes[i].NodePages.Add(dc.canVMod.Page, dc);
								ExistingCanvas.Add(dc);
								MDBList.addCanvas(dc);
								return true;
							}
					}
					else
					{
						// An explicit page number is kept when free; a clash falls back to the
						// same first-free scan as the page 0 case.
						if (!Nodes[i].NodePages.ContainsKey(dc.canVMod.Page))
						{
							Nodes[i].NodePages.Add(dc.canVMod.Page, dc);
							ExistingCanvas.Add(dc);
							MDBList.addCanvas(dc);
							return true;
						}

						for (var j = 0; j < Nodes[i].NodePages.Count + 1; j++)
							if (!Nodes[i].NodePages.ContainsKey(j))
							{
								dc.canVMod.Page = j;
								Nodes[i].NodePages.Add(dc.canVMod.Page, dc);
								ExistingCanvas.Add(dc);
								MDBList.addCanvas(dc);
								return true;
							}
					}
				}

			// Reached only when no node in range has the canvas's node number: the 0..Count scan
			// covers Count + 1 numbers against Count keys, so it always finds a free one.
			return false;
		}

		/// <summary>
		/// Used when loading a comparison file. The canvas goes into ExistingCanvas and the Modbus
		/// list first, whatever its node, and joins the node's page map only when its page number
		/// is free; a clash leaves it out of NodePages, with no fallback scan. Nodes are searched
		/// up to CompareVariables.MAX_NUM_NODES.
		/// </summary>
		public void AddCompareCanvas(DesignerCanvas dc)
		{
			dc.canVMod.addFixedTitleBlock(dc);
			ExistingCanvas.Add(dc);
			MDBList.addCanvas(dc);
			for (var i = 0; i < BelviLia.CompareVariables.MAX_NUM_NODES; i++)
				if (Nodes.ContainsKey(i) && (dc.canVMod.Node == Nodes[i].NodeNumber))
				{
					if (dc.canVMod.Page == 0)
						dc.canVMod.Page = Nodes[i].NodePages.Count + 1;

					if (!Nodes[i].NodePages.ContainsKey(dc.canVMod.Page))
						Nodes[i].NodePages.Add(dc.canVMod.Page, dc);
				}
		}

		/// <summary>
		///     Deletes the canvas from the node and takes it off the screen
		/// </summary>
		/// <param name="dc">Dc.</param>
		public void DeleteCanvas(DesignerCanvas dc)
		{
			for (var i = 0; i < App.Instance.StartWindow.CanvasPane.Children.Count; i++)
			{
				var temp = (CanvasDocument) App.Instance.StartWindow.CanvasPane.Children[i];

				if ((temp.NodeNumber == dc.canVMod.Node) && (temp.PageNumber == dc.canVMod.Page))
					App.Instance.StartWindow.CanvasPane.Children.Remove(temp);
			}

			// Undoes the registrations made by AddCanvas: ExistingCanvas and the Modbus list here,
			// then the node's page map below.
			ExistingCanvas.Remove(dc);
			MDBList.removeCanvas(dc);
			dc.DeleteAllChildren();

			for (var i = 0; i < GlobalVariables.MAX_NUM_NODES; i++)
				if (Nodes.ContainsKey(i) && (dc.canVMod.Node == Nodes[i].NodeNumber) &&
				    Nodes[i].NodePages.ContainsKey(dc.canVMod.Page))
					Nodes[i].NodePages.Remove(dc.canVMod.Page);
		}

		/// <summary>
		///     Adds a node to the Node Manager
		/// </summary>
		/// <param name="node">Node.</param>
		public void AddNode(FSCNode node)
		{
			// A duplicate node number is ignored and the first node kept. A new node gets its
			// configuration from ItemDef and the padded blockware name, so ItemDef must already be
			// loaded by OpenBlockwareVersion(string, string) or PrepareBlockwareVersion.
			if (!Nodes.ContainsKey(node.NodeNumber))
			{
				Nodes.Add(node.NodeNumber, node);
				node.ConfigurationData = new FSCConfiguration(Nodes, node, Encoding.ASCII.GetBytes(GetBlockwareName()),
					ItemDef);
			}
		}

		/// <summary>
		/// Removes the node's tabs, deletes each of its pages through DeleteCanvas, then drops the
		/// node from Nodes.
		/// </summary>
		public void DeleteNode(FSCNode nd)
		{
			for (var i = 0; i < App.Instance.StartWindow.CanvasPane.Children.Count; i++)
			{
				var temp = (CanvasDocument) App.Instance.StartWindow.CanvasPane.Children[i];

				if (temp.NodeNumber == nd.NodeNumber)
					App.Instance.StartWindow.CanvasPane.Children.Remove(temp);
			}

			// Page keys are copied first, because DeleteCanvas removes entries from nd.NodePages,
			// and removing from it while enumerating its live key collection would break the loop.
			List<int> idset = new List<int>();

			foreach (var id in nd.NodePages.Keys)
			{
				idset.Add(id);
			}

			foreach (var id in idset)
			{
				// Null page entries are skipped and stay in NodePages.
				if (nd.NodePages[id] != null)
				{
					DeleteCanvas(nd.NodePages[id]);
				}
			}

			if (Nodes.ContainsKey(nd.NodeNumber))
				Nodes.Remove(nd.NodeNumber);
		}

		public void ToggleCloseOffpagesMode()
		{
			App.Instance.CloseOffpagesMode = !App.Instance.CloseOffpagesMode;
		}

		/// <summary>
		///     Save text to a file
		/// </summary>
		/// <param name="filename">Filename.</param>
		/// <param name="toWrite">To write.</param>
		public void SaveText(string filename, string toWrite)
		{
			BelviLia.FileIO.WriteToTextFile(filename, toWrite);
		}

		/// <summary>
		///     Saves the file to a chosen location
		/// </summary>
		public void SaveAs_Executed()
		{
			Save(true);
		}

		/// <summary>
		///     Saves the file to last used location or save as
		/// </summary>
		public void Save_Executed()
		{
			Save(false);
		}

		/// <summary>
		///     Saves
		/// </summary>
		/// <param name="saveAs">If set to <c>true</c> Allows to choose where to save then saves.  If <c>false</c> saves the
		///     file to its previous save location.</param>
		/// <param name="filename">Filename.</param>
		public void Save(bool saveAs, string filename)
		{
			// Builds the same XML as Save(bool); only the routing at the end differs, where a
			// non-empty filename is written to directly, with no dialog, whatever saveAs is.
			var madeWithFSCDrawVersion = new XElement("CreatedwithFSCDrawversion",
				Assembly.GetExecutingAssembly().GetName().Version.ToString());
			var createdOnDate = new XElement("CreatedOnDate", GlobalVariables.MadeOnDate);
			XElement revisedOnDate;

			// The revision date becomes today's date, as a short date string in the current
			// culture, only when there are unsaved changes; otherwise the date loaded from the
			// file is written back.
			if (DrawFileInfo.ChangesMade == true)
			{
				var dtm = DateTime.Now;
				dtm = dtm.Date;
				GlobalVariables.RevisedOnDate = dtm.ToShortDateString();
				revisedOnDate = new XElement("LastRevisionDate", GlobalVariables.RevisedOnDate);
			}
			else
			{
				revisedOnDate = new XElement("LastRevisionDate", GlobalVariables.RevisedOnDate);
			}

			var revRule = new XElement("RuleSet", DrawFileInfo.RuleSet);
			var blockwareVersion = new XElement("FSCItemDef", GlobalVariables.BlockwareVersion);
			var memoryMap = new XElement("FSCMemMap", GlobalVariables.MEMORY_MAP_VERSION);
			var drawingNotes = new XElement("DrawingNotes", GlobalVariables.DrawingNotes);
			var blockwareID = new XElement("BlockwareID", GlobalVariables.BlockwareID);
			var blockwareRev = new XElement("BlockwareRevision", GlobalVariables.BlockwareVer);
			var blockwareDescrip = new XElement("BlockwareDescription", GlobalVariables.BlockwareDes);
			var jobName = new XElement("JobName", GlobalVariables.JobName);
			var jobNumber = new XElement("JobNumber", GlobalVariables.JobNumber);
			var customerName = new XElement("CustomerName", GlobalVariables.CustomerName);
			var origAuthor = new XElement("OriginalAuthor", GlobalVariables.OrigAuthor);
			var revAuthor = new XElement("RevisionAuthor", GlobalVariables.RevAuthor);

			// 2 marks the alarm tag style as unknown, which OpenXML sets when a file lacks
			// IsNewStyleAlarmTags. Yes stores 1 and No stores 0; Cancel leaves 2, so the question
			// comes back on the next save or tag export.
			if (GlobalVariables.IsNewStyleAlarmTags == 2)
			{
				var isOk = MessageBox.Show("Are you using the new style Alarm Tags (Alarm scripts)?", "More Info Needed",
					MessageBoxButton.YesNoCancel);

				switch (isOk)
				{
					case MessageBoxResult.Yes:
						GlobalVariables.IsNewStyleAlarmTags = 1;
						break;
					case MessageBoxResult.No:
						GlobalVariables.IsNewStyleAlarmTags = 0;
						break;
				}
			}

			var IsNewStyleAlarmTags = new XElement("IsNewStyleAlarmTags", GlobalVariables.IsNewStyleAlarmTags);
			var globalID = new XElement("GlobalID", GlobalVariables.newglobalID);

			// The ID being saved also becomes the old ID, the same pairing OpenXML sets when it
			// loads GlobalID.
			GlobalVariables.oldglobalID = GlobalVariables.newglobalID;
			var nodeData = new XElement("Nodes");

			// Only keys 0 to MAX_NUM_NODES minus 1 are written, in ascending order. Each Node
			// element holds the number, description, next block number and increment that OpenXML
			// reads back.
			for (var j = 0; j < GlobalVariables.MAX_NUM_NODES; j++)
				if (Nodes.ContainsKey(j))
				{
					var nd = new XElement("Node");
					var number = new XElement("NodeNumber", Nodes[j].NodeNumber);
					var descrip = new XElement("Description", Nodes[j].Description);
					var nextBlockNumber = new XElement("NextBlockNum", Nodes[j].NextBlockNumber);
					var bincrement = new XElement("BlockIncrement", Nodes[j].NextBlockincrement);

					nd.Add(number);
					nd.Add(descrip);
					nd.Add(nextBlockNumber);
					nd.Add(bincrement);
					nodeData.Add(nd);
				}

			var root = new XElement("Root");
			var canvasData = new XElement("Canvases");

			// Each canvas serialises itself, in ExistingCanvas order, and OpenXML recreates them
			// in that order.
			foreach (var designer in ExistingCanvas)
			{
				var canvasXML = designer.canVMod.Save();

				canvasData.Add(canvasXML);
			}

			// The element order here is the file layout: header values, then InheritanceManager
			// when any relations exist, then Nodes and Canvases.
			root.Add(madeWithFSCDrawVersion);
			root.Add(createdOnDate);
			root.Add(revisedOnDate);
			root.Add(revRule);
			root.Add(blockwareVersion);
			root.Add(memoryMap);
			root.Add(drawingNotes);
			root.Add(blockwareID);
			root.Add(blockwareRev);
			root.Add(blockwareDescrip);
			root.Add(jobName);
			root.Add(jobNumber);
			root.Add(customerName);
			root.Add(origAuthor);
			root.Add(revAuthor);
			root.Add(IsNewStyleAlarmTags);
			root.Add(globalID);

			// Each ancestor's DisplayName becomes a Relation with one Descendant element per
			// linked tag; OpenXML reads these back as plain names for
			// InheritanceManager.setTempList.
			if (InheritanceManager.checkInheritanceSize() > 0)
			{
				var manager = new XElement("InheritanceManager");
				var set = InheritanceManager.getLinkedList();

				foreach (var item in set.Keys)
				{
					var relation = new XElement("Relation");
					var ancestor = new XElement("Ancestor", item.DisplayName);

					relation.Add(ancestor);

					foreach (var tag in set[item])
					{
						var descendant = new XElement("Descendant", tag.DisplayName);

						relation.Add(descendant);
					}

					manager.Add(relation);
				}

				root.Add(manager);
			}

			root.Add(nodeData);
			root.Add(canvasData);

			// we aren't saving before, save the file then
			if ((GlobalVariables.FileName != null) && (saveAs == false))
			{
				// A non-empty filename wins over both branches; an empty string falls back to
				// SaveFile or to the Save As dialog.
				if (filename != "")
				{
					SaveFileName(root, filename);
				}
				else
				{
					SaveFile(root);
				}
			}
			else
			{
				if (filename != "")
				{
					SaveFileName(root, filename);
				}
				else
				{
					SaveAsFile(root);
				}
			}
		}


		/// <summary>
		/// Rewinds the memory stream and copies it to the output in 8 KiB chunks until Read returns
		/// 0. The output is not closed here; the callers' using blocks dispose the GZipStream,
		/// which writes the compressed tail.
		/// </summary>
		public static void CopyStream(MemoryStream input, Stream output)
		{
			var buffer = new byte[8 * 1024];
			input.Position = 0; // rewind the memory stream

			int len;

			while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
				output.Write(buffer, 0, len);
		}

		/// <summary>
		///     Saves
		/// </summary>
		/// <param name="saveAs">If set to <c>true</c> save as.</param>
		public void Save(bool saveAs)
		{
			// Builds the XML root in memory, then writes it through SaveFile or SaveAsFile;
			// nothing is written if the Save As dialog is cancelled.
			var madeWithFSCDrawVersion = new XElement("CreatedwithFSCDrawversion",
				Assembly.GetExecutingAssembly().GetName().Version.ToString());
			var createdOnDate = new XElement("CreatedOnDate", GlobalVariables.MadeOnDate);
			XElement revisedOnDate;

			if (DrawFileInfo.ChangesMade == true)
			{
				var dtm = DateTime.Now;
				dtm = dtm.Date;
				GlobalVariables.RevisedOnDate = dtm.ToShortDateString();
				revisedOnDate = new XElement("LastRevisionDate", GlobalVariables.RevisedOnDate);
			}
			else
			{
				revisedOnDate = new XElement("LastRevisionDate", GlobalVariables.RevisedOnDate);
			}

			var revRule = new XElement("RuleSet", DrawFileInfo.RuleSet);
			var blockwareVersion = new XElement("FSCItemDef", GlobalVariables.BlockwareVersion);
			var memoryMap = new XElement("FSCMemMap", GlobalVariables.MEMORY_MAP_VERSION);
			var drawingNotes = new XElement("DrawingNotes", GlobalVariables.DrawingNotes);
			var blockwareID = new XElement("BlockwareID", GlobalVariables.BlockwareID);
			var blockwareRev = new XElement("BlockwareRevision", GlobalVariables.BlockwareVer);
			var blockwareDescrip = new XElement("BlockwareDescription", GlobalVariables.BlockwareDes);
			var jobName = new XElement("JobName", GlobalVariables.JobName);
			var jobNumber = new XElement("JobNumber", GlobalVariables.JobNumber);
			var customerName = new XElement("CustomerName", GlobalVariables.CustomerName);
			var origAuthor = new XElement("OriginalAuthor", GlobalVariables.OrigAuthor);
			var revAuthor = new XElement("RevisionAuthor", GlobalVariables.RevAuthor);

			if (GlobalVariables.IsNewStyleAlarmTags == 2)
			{
				var isOk = MessageBox.Show("Are you using the new style Alarm Tags (Alarm scripts)?", "More Info Needed",
					MessageBoxButton.YesNoCancel);
				switch (isOk)
				{
					case MessageBoxResult.Yes:
						GlobalVariables.IsNewStyleAlarmTags = 1;
						break;
					case MessageBoxResult.No:
						GlobalVariables.IsNewStyleAlarmTags = 0;
						break;
				}
			}


			var IsNewStyleAlarmTags = new XElement("IsNewStyleAlarmTags", GlobalVariables.IsNewStyleAlarmTags);
			var globalID = new XElement("GlobalID", GlobalVariables.newglobalID);

			GlobalVariables.oldglobalID = GlobalVariables.newglobalID;
			var nodeData = new XElement("Nodes");

			for (var j = 0; j < GlobalVariables.MAX_NUM_NODES; j++)
				if (Nodes.ContainsKey(j))
				{
					var nd = new XElement("Node");
					var number = new XElement("NodeNumber", Nodes[j].NodeNumber);
					var descrip = new XElement("Description", Nodes[j].Description);
					var nextBlockNumber = new XElement("NextBlockNum", Nodes[j].NextBlockNumber);
					var bincrement = new XElement("BlockIncrement", Nodes[j].NextBlockincrement);

					nd.Add(number);
					nd.Add(descrip);
					nd.Add(nextBlockNumber);
					nd.Add(bincrement);

					nodeData.Add(nd);
				}

			var root = new XElement("Root");
			var canvasData = new XElement("Canvases");

			foreach (var designer in ExistingCanvas)
			{
				var canvasXML = designer.canVMod.Save();
				canvasData.Add(canvasXML);
			}

			// Same header element order as Save(bool, string), so both overloads produce files
			// that OpenXML reads the same way.
			var rootListing = new XElement[]
			{
				madeWithFSCDrawVersion,
				createdOnDate,
				revisedOnDate,
				revRule,
				blockwareVersion,
				memoryMap,
				drawingNotes,
				blockwareID,
				blockwareRev,
				blockwareDescrip,
				jobName,
				jobNumber,
				customerName,
				origAuthor,
				revAuthor,
				IsNewStyleAlarmTags,
				globalID
			};
			foreach (var ele in rootListing) root.Add(ele);
			if (InheritanceManager.checkInheritanceSize() > 0)
			{
				var manager = new XElement("InheritanceManager");
				var set = InheritanceManager.getLinkedList();

				foreach (var item in set.Keys)
				{
					var relation = new XElement("Relation");
					var ancestor = new XElement("Ancestor", item.DisplayName);
					relation.Add(ancestor);

					foreach (var tag in set[item])
					{
						var descendant = new XElement("Descendant", tag.DisplayName);
						relation.Add(descendant);
					}

					manager.Add(relation);
				}

				root.Add(manager);
			}
			var appendedElements = new XElement[]
			{
				nodeData,
				canvasData
			};
			foreach (var ele in appendedElements) root.Add(ele);
			// we aren't saving before, save the file then
			if ((GlobalVariables.FileName != null) && (saveAs == false))
			{
				// A known file name with saveAs false is overwritten in place; having no file name
				// yet, or passing saveAs true, goes through the dialog.
				SaveFile(root);
			}
			else
			{
				SaveAsFile(root);
			}
		}


		/// <summary>
		/// The XML is saved to memory first and then gzip-compressed into the file, which
		/// File.Create truncates. ChangesMade is cleared only after a complete write; any exception
		/// is shown with its stack trace and leaves the flag set.
		/// </summary>
		private void SaveFile(XElement xElement)
		{
			var fileLoc = GlobalVariables.FileName;
			try
			{
				var saveFile = new MemoryStream();

				xElement.Save(saveFile);

				using (var writeFile = File.Create(fileLoc))
				{
					using (var zipStream = new GZipStream(writeFile, CompressionMode.Compress))
					{
						CopyStream(saveFile, zipStream);
					}
				}

				DrawFileInfo.ChangesMade = false;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Cancelling the dialog writes nothing and leaves FileName and ChangesMade unchanged.
		/// </summary>
		private void SaveAsFile(XElement xElement)
		{
			var file = new SaveFileDialog();


			file.Filter = "Files (*.pfscs)|*.pfscs|All Files (*.*)|*.*";

			if ((bool) file.ShowDialog())
			{
				try
				{
					xElement.Save(file.FileName);

					var compressStream = new MemoryStream();
					xElement.Save(compressStream);

					using (var writeFile = File.Create(file.FileName))
					{
						using (var zipStream = new GZipStream(writeFile, CompressionMode.Compress))
						{
							CopyStream(compressStream, zipStream);
						}
					}

					// FileName is updated only after the compressed write succeeds, so a failed
					// Save As keeps the previous path for the next plain Save.
					GlobalVariables.FileName = file.FileName;

					if (_applicationBase != null)
					{
						_applicationBase.StartWindow.ChangeTitleBar();
						_applicationBase.StartWindow.ChangeStatus("Saved As " + GlobalVariables.FileName);

						// Every title block across all nodes is redrawn from its canvas view model
						// after the new file name is set.
						foreach (var node in Nodes.Values)
							foreach (var canvas in node.NodePages.Values)
								foreach (var designerItem in canvas.Children.OfType<DesignerItem>())
									if (designerItem.itemType == "TitleBlock")
										(designerItem.Content as TitleBlock).redrawTitleBlock(canvas.canVMod);
					}

					DrawFileInfo.ChangesMade = false;
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// Writes the compressed XML to a given path, with no dialog and without changing FileName
		/// or the title bar; ChangesMade is cleared on success.
		/// </summary>
		private void SaveFileName(XElement xElement, string filename)
		{
			try
			{
				var compressStream = new MemoryStream();
				xElement.Save(compressStream);

				using (var writeFile = File.Create(filename))
				{
					using (var zipStream = new GZipStream(writeFile, CompressionMode.Compress))
					{
						CopyStream(compressStream, zipStream);
					}
				}

				DrawFileInfo.ChangesMade = false;
			}
			catch (Exception ex)
			{
				MessageBox.Show(Application.Current.MainWindow, ex.StackTrace, ex.Message, MessageBoxButton.OK,
					MessageBoxImage.Error);
			}
		}

		/// <summary>
		///     Opens the file from dialog choice
		/// </summary>
		public void Open_Executed()
		{
			// Open leaves the design as it was when the dialog is cancelled or the read fails, but
			// the title bar is refreshed in either case.
			Open();

			if (_applicationBase != null)
				_applicationBase.StartWindow.ChangeTitleBar();
		}

		/// <summary>
		///     Adds a tab for the nodeNumber,Page selected
		/// </summary>
		public void AddTab()
		{
			// With tabs already open, NewTabScreen chooses between page 1 on a typed node number
			// and a new page on an existing node; with none open, NewNodePage asks for the first
			// node.
			if (App.Instance.StartWindow.CanvasPane.Children.Count != 0)
			{
				var tabScreen = new NewTabScreen(this);

				tabScreen.ShowDialog();

				if (tabScreen.DialogResult != null && (bool) tabScreen.DialogResult)
					if (tabScreen.newNodeBl)
					{
						var node = -1;

						node = tabScreen.nodeNum;

						var dc = new DesignerCanvas(this);
						dc.canVMod.Node = node;
						// AddCanvas only succeeds for a node already in Nodes, so a number with no
						// FSCNode opens no tab; page 1 moves to the first free number if it is
						// taken.
						dc.canVMod.Page = 1;

						var worked = AddCanvas(dc);

						if (_applicationBase != null)
							if (worked)
								AddTab(dc);
					}
					else
					{
						var node = tabScreen.fscSelectedNode.NodeNumber;

						var dc = new DesignerCanvas(this);
						dc.canVMod.Node = node;
						// Page 0 lets AddCanvas choose the next page number for the selected node.
						dc.canVMod.Page = 0;

						var worked = AddCanvas(dc);

						if (_applicationBase != null)
							if (worked)
								AddTab(dc);
					}
			}
			else
			{
				var nnp = new NewNodePage();

				// A cancelled dialog leaves -1, which is below the range AddCanvas searches, so it
				// returns false and no tab opens.
				var nodeNum = -1;
				if (nnp.ShowDialog() == true)
					nodeNum = nnp.nodeNum;

				var dc = new DesignerCanvas(this);
				dc.canVMod.Node = nodeNum;
				dc.canVMod.Page = 1;

				var worked = AddCanvas(dc);
				if (_applicationBase != null)
					if (worked)
					{
						AddTab(dc);
					}
			}
		}

		/// <summary>
		///     Adds a tab.
		/// </summary>
		/// <returns>The tab.</returns>
		/// <param name="dc">Dc.</param>
		public CanvasDocument AddTab(DesignerCanvas dc)
		{
			// Each tab wraps one canvas, and the node tree is rebuilt after every tab added.
			var n = new CanvasDocument(dc);

			App.Instance.StartWindow.CanvasPane.Children.Add(n);
			App.Instance.StartWindow.AddNodesToTree();

			return n;
		}

		/// <summary>
		///     Checks the current state and asks what to do if the file needs saving checks to see if we want to open a new file
		///     and opens a new one if we do.
		/// </summary>
		public void Open()
		{
			// The current design is cleared only after the file has been read into XML, so a
			// cancelled or failed read leaves it in place. OpenCheck(false) then builds each
			// node's data map, which can run a full error check.
			var root = LoadSerializedDataFromFile();

			if (root != null)
			{
				CleanupNodeManager();
				OpenXML(root);
				OpenCheck(false);
			}
		}

		public void OpenCheck(bool comp)
		{
			if (comp)
			{
				foreach (var node in Nodes.Values)
				{
				}
			}
			else
			{
				// Builds each node's configuration and runs its open check; the configuration
				// returned through buff is discarded here.
				foreach (var node in Nodes.Values)
				{
					FSCConfiguration buff;
					BuildDataMap(node, out buff, null);
				}
			}
		}

		/// <summary>
		/// Loads a second file for comparison. Unlike Open, the current design is not cleared: the
		/// file's nodes and canvases join this manager, and AddNode keeps any node already present
		/// under the same number.
		/// </summary>
		public void OpenCompare()
		{
			var root = LoadSerializedDataFromCompFile();

			if (root != null)
			{
				OpenCompareXML(root);
			}
		}

		/// <summary>
		/// Opens a path given by the caller, with no dialog and without the OpenCheck pass that
		/// Open runs.
		/// </summary>
		public void Open(string filename)
		{
			try
			{
				var root = LoadSerializedDataFromFile(filename);

				CleanupNodeManager();
				OpenXML(root);
			}
			catch (NullReferenceException ex)
			{
				MessageBox.Show("This save file is from an incompatable version/n" + ex.ToString(), "Can't Open",
					MessageBoxButton.OK);
			}
		}

		/// <summary>
		///     Opens a Memory Map version picker and upgrades to to blockware 2.0.
		/// </summary>
		public void SetMemoryMap()
		{
			FSCItemDef.clearItemDefs();
			var newMemMap =
				new selMemMapScreen(Convert.ToInt16(GlobalVariables.BlockwareVersion),
					Convert.ToInt16(GlobalVariables.MEMORY_MAP_VERSION));

			newMemMap.ShowDialog();

			if (newMemMap.DialogResult != null && (bool) newMemMap.DialogResult)
			{
				var firmwarePos = 0;

				// Row 0 of the compatibility table is a header, and these loops find the columns
				// named Firmware and Memory. A missing header leaves column 0, and a repeated one
				// resolves to its last occurrence.
				for (var m = 0; m < GlobalVariables.FirmwareCompatibilityTable[0].Length; m++)
					if (GlobalVariables.FirmwareCompatibilityTable[0][m] == "Firmware")
						firmwarePos = m;

				var memoryPos = 0;

				for (var m = 0; m < GlobalVariables.FirmwareCompatibilityTable[0].Length; m++)
					if (GlobalVariables.FirmwareCompatibilityTable[0][m] == "Memory")
						memoryPos = m;

				// The chosen row, SelectedCombo, supplies the memory map number; BlockBox and
				// LoadedItemDef are both built from the current blockware version with that map.
				BlockBox =
					FSCItemDef.GetMemAdjustedItemDef(Convert.ToInt16(GlobalVariables.BlockwareVersion),
						newMemMap.MemModifier.GetMemMap(
							Convert.ToInt16(
								GlobalVariables.FirmwareCompatibilityTable[newMemMap.SelectedCombo][
									memoryPos]))).NewBlockLibrary();
				GlobalVariables.LoadedItemDef =
					FSCItemDef.GetMemAdjustedItemDef(Convert.ToInt16(GlobalVariables.BlockwareVersion),
						newMemMap.MemModifier.GetMemMap(
							Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[newMemMap.SelectedCombo][memoryPos])));

				((FSCItemSet) GlobalVariables.LoadedItemDef).FIRMWARE_MAJOR_VERSION =
					Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[newMemMap.SelectedCombo][firmwarePos]);
				// The firmware major version is stored both on the loaded item set and globally.
				GlobalVariables.FIRMWARE_MAJOR_VERSION =
					Convert.ToInt16(GlobalVariables.FirmwareCompatibilityTable[newMemMap.SelectedCombo][firmwarePos]);

				// LoadedItemDef is set before LoadBlockExpanders, which converts blocks through
				// it.
				LoadBlockExpanders();

				// Every node is rechecked against the new map with specialError true, and each
				// check may show its own message box.
				foreach (var id in Nodes.Keys)
					RunErrorCheck(Nodes[id], true);
			}
		}

		/// <summary>
		///     Loads the block expanders.
		/// </summary>
		public void LoadBlockExpanders()
		{
			// Wraps each block of BlockBox, converted to the DraveZa_Library form, in a BlockVM
			// and publishes the collection as the start window's "Bloxen" resource. BlockBox must
			// be an FSCItemSet or the cast throws; with no App instance the list is built but not
			// published.
			var expanders = new ObservableCollection<BlockVM>();

			foreach (BelviLia.Block blck in ((FSCItemSet) BlockBox).GetAllBlocks())
			{
				var temp = new BlockVM(FSCBlocktoPCC4BlockConverter(blck));

				expanders.Add(temp);
			}

			var app = App.Instance;

			if (app != null)
				((FrameworkElement) app.StartWindow).Resources["Bloxen"] = expanders;
		}


		/// <summary>
		///     Opens a Blockware Version selection dialog and opens the blockware version chosen
		/// </summary>
		public bool OpenBlockwareVersion()
		{
			FSCItemDef.clearItemDefs();
			var selectVersionScreen = new FSCBufferObjects.SelVersionForm();

			selectVersionScreen.ShowDialog();

			// Only an accepted dialog changes anything; cancelling returns false with the version,
			// BlockBox and LoadedItemDef untouched.
			if (selectVersionScreen.DialogResult != null && (bool) selectVersionScreen.DialogResult)
			{
				GlobalVariables.BlockwareVersion = selectVersionScreen.SelectedVersion.ToString();
				// Clears this manager's FileName property; GlobalVariables.FileName, which saving
				// uses, is not changed here.
				FileName = null;


				BlockBox =
					FSCItemDef.GetMemAdjustedItemDef(selectVersionScreen.SelectedVersion,
						selectVersionScreen.MemModifier.GetMemMap(selectVersionScreen.SelectedMemoryMap))
						.NewBlockLibrary();
				GlobalVariables.LoadedItemDef =
					FSCItemDef.GetMemAdjustedItemDef(selectVersionScreen.SelectedVersion,
						selectVersionScreen.MemModifier.GetMemMap(selectVersionScreen.SelectedMemoryMap));
				((FSCItemSet) GlobalVariables.LoadedItemDef).FIRMWARE_MAJOR_VERSION = selectVersionScreen.SelectedFirmware;
				GlobalVariables.FIRMWARE_MAJOR_VERSION = selectVersionScreen.SelectedFirmware;

				// Nodes are rechecked before the expanders are reloaded, the reverse of the order
				// in SetMemoryMap.
				foreach (var node in Nodes.Keys)
					RunErrorCheck(Nodes[node], true);

				LoadBlockExpanders();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Loads a blockware version and memory map for a comparison file, storing the result in
		/// CompareVariables.LoadedItemSet and ItemDef but not in GlobalVariables. An unknown
		/// version leaves both unchanged.
		/// </summary>
		public void PrepareBlockwareVersion(int blockwareVersion, int memoryMapVersion)
		{
			var itemDef = FSCItemDef.GetItemDef(blockwareVersion);
			if (itemDef != null)
			{
				var memModifier = new FSCMemModifier(itemDef);
				memModifier.getAvailableMaps();
				var loadedItemDef =
					FSCItemDef.GetMemAdjustedItemDef(Convert.ToInt16(blockwareVersion),
						memModifier.GetMemMap(Convert.ToInt16(memoryMapVersion)));

				BelviLia.CompareVariables.LoadedItemSet = loadedItemDef;

				ItemDef = loadedItemDef;
			}
		}

		/// <summary>
		/// Called by OpenXML with the version strings from the file; both must parse as 16-bit
		/// integers, or Convert.ToInt16 throws. On success BlockBox, GlobalVariables.LoadedItemDef
		/// and ItemDef are all set from the same version and map and the block palette is rebuilt;
		/// an unknown version only shows a message, with its own wording for version "1".
		/// </summary>
		public void OpenBlockwareVersion(string version, string MemVersion)
		{
			Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);

			FSCItemDef.clearItemDefs();
			// The global version string is set before the lookup, even when the version turns out
			// to be unsupported.
			GlobalVariables.BlockwareVersion = version;
			FileName = null;

			if (FSCItemDef.GetItemDef(Convert.ToInt16(version)) != null)
			{
				var memModifier = new FSCMemModifier(FSCItemDef.GetItemDef(Convert.ToInt16(version)));
				memModifier.getAvailableMaps();

				BlockBox =
					FSCItemDef.GetMemAdjustedItemDef(Convert.ToInt16(version),
						memModifier.GetMemMap(Convert.ToInt16(MemVersion))).NewBlockLibrary();
				GlobalVariables.LoadedItemDef =
					FSCItemDef.GetMemAdjustedItemDef(Convert.ToInt16(version),
						memModifier.GetMemMap(Convert.ToInt16(MemVersion)));

				ItemDef =
					FSCItemDef.GetMemAdjustedItemDef(Convert.ToInt16(version),
						memModifier.GetMemMap(Convert.ToInt16(MemVersion)));

				LoadBlockExpanders();
			}
			else
			{
				if (version == "1")
					MessageBox.Show(
						"The file you are trying to open uses beta blockware 1.0 and cannot be opened by this version of draw.  Please contact Northwind Controls to see if your file can be converted to blockware 2.0.",
						"Unsupported Beta Version", MessageBoxButton.OK);
				else
					MessageBox.Show(
						"The file you are trying to open uses blockware that this version of FSC Draw does not support",
						"Mismatching versions", MessageBoxButton.OK);
			}
		}


		/// <summary>
		///     Reads the current blockware definition file and changes the blockwares of old FSC Draw to work with the new
		///     blockware version
		/// </summary>
		/// <returns>The block to pC c4 block converter.</returns>
		/// <param name="vb">Vb.</param>
		private static DraveZa_Library.Block FSCBlocktoPCC4BlockConverter(BelviLia.Block vb)
		{
			var @set = GlobalVariables.LoadedItemDef;
			var nb = new BelviLia.Block();

			nb.Name = vb.Name;
			nb.FunctionNum = vb.FunctionNum;
			((BelviLia.FSCItem) nb).Description = ((BelviLia.FSCItem) vb).Description;
			((BelviLia.FSCItem) nb).DisplayName = ((BelviLia.FSCItem) vb).DisplayName;
			nb.blockNumber = vb.blockNumber;

			var inputCount = 1;
			var paramCount = 1;
			var ouputcount = 1;
			var volatileCount = 1;

			// got to do the inputs
			if (vb.InputNames != null)
				foreach (var name in vb.InputNames)
				{
					var newinput = (Input) @set.GetInputItem(name).Clone();
					if (newinput.Persistent && !newinput.Volatile)
					{
						newinput.parameterNumber = paramCount;
						paramCount++;
						newinput.inputNumber = inputCount;
						inputCount++;
					}
					else
					{
						if (newinput.Persistent && newinput.Volatile)
						{
							newinput.volatileNumber = volatileCount;
							volatileCount++;
							newinput.parameterNumber = paramCount;
							paramCount++;
							newinput.inputNumber = inputCount;
							inputCount++;
						}
						else
						{
							newinput.inputNumber = inputCount;
							inputCount++;
						}
					}

					nb.addInput(newinput);
				}

			if (vb.OutputNames != null)
				foreach (var name in vb.OutputNames)
				{
					var newoutput = (Output) @set.GetOutputItem(name).Clone();
					newoutput.outputNumber = ouputcount;
					ouputcount++;
					nb.addOutput(newoutput);
				}

			// The returned DraveZa_Library block copies description, display name, name and
			// function number from the source block, converts its input and output lists item by
			// item, and receives a new Guid, so converting the same block twice gives two
			// different UniqueIDs.
			var retBlock = new DraveZa_Library.Block();
			((DingoItem) retBlock).Description = ((BelviLia.FSCItem) vb).Description;
			((DingoItem) retBlock).DisplayName = ((BelviLia.FSCItem) vb).DisplayName;
			((DingoItem) retBlock).Name = vb.Name;
			// Convert.ToUInt16 throws when FunctionNum lies outside 0 to 65535.
			retBlock.FunctionNumber = Convert.ToUInt16(vb.FunctionNum);

			foreach (var fscInItem in vb.InputList)
			{
				var pccItem = ItemConverter._InputToBlockItem(fscInItem);
				retBlock.InputList.Add(pccItem);
			}

			foreach (var fscOutItem in vb.OutputList)
			{
				// Each output conversion is given the block's input count, for example 3 when
				// three inputs were converted, so the input loop must run first.
				var pccItem = ItemConverter._OutputToBlockItem(fscOutItem, Convert.ToUInt16(retBlock.InputList.Count));
				retBlock.OutputList.Add(pccItem);
			}

			retBlock.UniqueID = Guid.NewGuid();

			vb = null;

			return retBlock;
		}

		/// <summary>
		///     Loads the serialized data from the last save.
		/// </summary>
		/// <returns>The serialized data from file.</returns>
		private XElement LoadSerializedDataFromCompFile()
		{
			// The comparison path goes into CompareVariables.FileName rather than
			// GlobalVariables.FileName, so the open design's save path is not touched. A cancelled
			// dialog or a read error returns null.
			var file = new OpenFileDialog();
			file.Filter = "Fuel System Controller Files (*.pfsc/*.pfscs)|*.pfsc;*.pfscs|All Files (*.*)|*.*";

			if ((bool) file.ShowDialog())
				try
				{
					BelviLia.CompareVariables.FileName = file.FileName;

					// Files that start with the GZIP signature are decompressed while loading;
					// anything else is read as plain XML, so both compressed and uncompressed
					// saves open.
					if (FileHandler.HasFileSignature(file.FileName, FileSignatures.GZIP.Offset,
						FileSignatures.GZIP.Signature))
						using (var gZipFile = File.Open(file.FileName, FileMode.OpenOrCreate, FileAccess.Read))
						{
							return XElement.Load(new GZipStream(
								gZipFile,
								CompressionMode.Decompress
							));
						}

					return XElement.Load(file.FileName);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
				}

			return null;
		}

		/// <summary>
		///     Loads the serialized data from file.
		/// </summary>
		/// <returns>The serialized data from file.</returns>
		private XElement LoadSerializedDataFromFile()
		{
			var file = new OpenFileDialog();

			file.Filter = "Fuel System Controller Files (*.pfsc/*.pfscs)|*.pfsc;*.pfscs;";
			var openFileName = GlobalVariables.FileName;

			if ((bool) file.ShowDialog())
				try
				{
					// FileName is recorded before the read. A failed read keeps the open design,
					// so the catch puts its file name back.
					GlobalVariables.FileName = file.FileName;

					if (FileHandler.HasFileSignature(file.FileName, FileSignatures.GZIP.Offset,
						FileSignatures.GZIP.Signature))
						using (var gZipFile = File.Open(file.FileName, FileMode.OpenOrCreate, FileAccess.Read))
						{
							return XElement.Load(new GZipStream(
								gZipFile,
								CompressionMode.Decompress
							));
						}

					return XElement.Load(file.FileName);
				}
				catch (Exception ex)
				{
					GlobalVariables.FileName = openFileName;
					MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
				}

			return null;
		}

		/// <summary>
		///     Loads the serialized data from file.
		/// </summary>
		/// <returns>The serialized data from file.</returns>
		/// <param name="file">File.</param>
		private XElement LoadSerializedDataFromFile(string file)
		{
			// A null path returns null without touching GlobalVariables.FileName; otherwise the
			// path is recorded before the read, and the same GZIP signature check chooses
			// compressed or plain loading.
			if (file != null)
				try
				{
					GlobalVariables.FileName = file;
					if (FileHandler.HasFileSignature(file, FileSignatures.GZIP.Offset, FileSignatures.GZIP.Signature))
						using (var gZipFile = File.Open(file, FileMode.OpenOrCreate, FileAccess.Read))
						{
							return XElement.Load(new GZipStream(
								gZipFile,
								CompressionMode.Decompress
							));
						}

					return XElement.Load(file);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
				}

			return null;
		}

		/// <summary>
		///     Opens the file based on an XML FILE
		/// </summary>
		/// <param name="root">The XML File</param>
		private void OpenXML(XElement root)
		{
			// ChangesMade is cleared first, so a freshly opened file starts unmodified.
			// CreatedwithFSCDrawversion and FSCItemDef must be present, since their Value is read
			// without a null check; most other header elements are optional.
			DrawFileInfo.ChangesMade = false;
			if (root == null) return;
			GlobalVariables.MadeWithFscDrawVersion = root.Element("CreatedwithFSCDrawversion").Value;

			if (root.Element("CreatedOnDate") != null)
				GlobalVariables.MadeOnDate = root.Element("CreatedOnDate")?.Value;

			if (root.Element("LastRevisionDate") != null)
				GlobalVariables.RevisedOnDate = root.Element("LastRevisionDate")?.Value;

			// A file without RuleSet gets rule set 0 in both places.
			if (root.Element("RuleSet") != null)
			{
				GlobalVariables.RuleSet = Convert.ToInt16(root.Element("RuleSet")?.Value);
				DrawFileInfo.RuleSet = Convert.ToInt16(root.Element("RuleSet")?.Value);
			}
			else
			{
				GlobalVariables.RuleSet = 0;
				DrawFileInfo.RuleSet = 0;
			}

			var version = root.Element("FSCItemDef").Value;

			string memMap = null;

			if (root.Element("FSCMemMap") != null) memMap = root.Element("FSCMemMap").Value;

			// A missing or empty FSCMemMap falls back to memory map "1"; an empty version loads no
			// blockware at all.
			if ((version != null) && (version != ""))
				if ((memMap != null) && (memMap != ""))
					OpenBlockwareVersion(version, memMap);
				else if ((version != null) && (version != "")) OpenBlockwareVersion(version, "1");

			// The rest of the file is read only when the loaded blockware has the file's version
			// number; otherwise the method stops here, leaving the design that CleanupNodeManager
			// emptied.
			if ((GlobalVariables.LoadedItemDef != null) && (GlobalVariables.LoadedItemDef.Version == Convert.ToInt16(version)))
			{
				if (root.Element("DrawingNotes") != null) GlobalVariables.DrawingNotes = root.Element("DrawingNotes")?.Value;

				if (root.Element("BlockwareID") != null)
				{
					var value = root.Element("BlockwareID")?.Value;
					GlobalVariables.BlockwareID = BlockwareID = value;
				}

				if (root.Element("BlockwareRevision") != null)
					GlobalVariables.BlockwareVer = root.Element("BlockwareRevision")?.Value;

				if (root.Element("BlockwareDescription") != null)
					GlobalVariables.BlockwareDes = root.Element("BlockwareDescription")?.Value;

				// JobName marks the whole job block: when it exists, JobNumber, CustomerName,
				// OriginalAuthor and RevisionAuthor must all exist as well.
				if (root.Element("JobName") != null)
				{
					GlobalVariables.JobName = root.Element("JobName")?.Value;
					GlobalVariables.JobNumber = root.Element("JobNumber").Value;
					GlobalVariables.CustomerName = root.Element("CustomerName").Value;
					GlobalVariables.OrigAuthor = root.Element("OriginalAuthor").Value;
					GlobalVariables.RevAuthor = root.Element("RevisionAuthor").Value;
				}

				// Files without this element get 2, the unknown value that makes the next save or
				// tag export ask which alarm tag style is used.
				if (root.Element("IsNewStyleAlarmTags") != null)
					GlobalVariables.IsNewStyleAlarmTags = Convert.ToByte(root.Element("IsNewStyleAlarmTags")?.Value);
				else
					GlobalVariables.IsNewStyleAlarmTags = 2;

				if (root.Element("GlobalID") != null)
				{
					GlobalVariables.oldglobalID = Convert.ToUInt16(root.Element("GlobalID")?.Value);
					GlobalVariables.newglobalID = GlobalVariables.oldglobalID;
				}

				if (root.Element("GlobalID") != null)
				{
					GlobalVariables.oldglobalID = Convert.ToUInt16(root.Element("GlobalID")?.Value);
					GlobalVariables.newglobalID = GlobalVariables.oldglobalID;
				}

				// Only the presence of GlobalIDBypass matters; its content is not read, and its
				// absence does not reset the flag.
				if (root.Element("GlobalIDBypass") != null)
					GlobalVariables.bypassGlobalID = true;

				if (root.Element("InheritanceManager") != null)
				{
					var relations = root.Element("InheritanceManager")?.Elements("Relation");

					// Ancestor and descendant names are kept as strings and handed to
					// InheritanceManager.setTempList. A repeated Ancestor name makes
					// Dictionary.Add throw.
					var data = new Dictionary<string, List<string>>();
					if (relations != null)
						foreach (var rel in relations)
						{
							var ancestor = rel.Element("Ancestor").Value;

							var descendants = new List<string>();
							foreach (var child in rel.Elements("Descendant"))
								descendants.Add(child.Value);

							data.Add(ancestor, descendants);
						}

					InheritanceManager.setTempList(data);
				}

				// Nodes are rebuilt before canvases because AddCanvas only places a canvas on a
				// node that already exists.
				foreach (var node in root.Elements("Nodes").Elements("Node"))
				{
					var newNode = new FSCNode();

					// NextBlockNum and BlockIncrement are read as a pair, so BlockIncrement must
					// exist whenever NextBlockNum does.
					newNode.NodeNumber = Convert.ToInt16(node.Element("NodeNumber").Value);
					newNode.Description = node.Element("Description").Value;

					if (node.Element("NextBlockNum") != null)
					{
						newNode.NextBlockNumber = Convert.ToInt16(node.Element("NextBlockNum")?.Value);
						newNode.NextBlockincrement = Convert.ToInt16(node.Element("BlockIncrement").Value);
					}

					AddNode(newNode);
				}

				// With nodes in the file, each Canvas element becomes a page and a tab. A file
				// with no Nodes element uses the older layout, where the root itself holds one
				// canvas and the user chooses its node number.
				if (Nodes.Count != 0)
				{
					foreach (var canvas in root.Elements("Canvases").Elements("Canvas"))
					{
						var dc = new DesignerCanvas(this);
						dc.canVMod.Open(canvas, dc, ControllerType.FSC);

						var worked = AddCanvas(dc);

						if (_applicationBase != null)
							if (worked)
								AddTab(dc);
					}

					App.Instance.StartWindow.AddNodesToTree();
				}
				else
				{
					var nnp = new NewNodePage();

					var nodeNum = -1;
					if (nnp.ShowDialog() == true)
						nodeNum = nnp.nodeNum;

					// so essentially old files do this
					var dc = new DesignerCanvas(this);
					// The canvas is parsed from the whole root, then given the chosen node and
					// page 1, and every data tag flag on it is moved to that node.
					dc.canVMod.Open(root, dc, ControllerType.FSC);
					dc.canVMod.Node = nodeNum;
					dc.canVMod.Page = 1;

					foreach (var item in dc.Children.OfType<DesignerItem>())
					{
						if (item.itemType == "DataTagFlag")
							item.dt.TagNode = nodeNum;
					}

					var worked = AddCanvas(dc);

					if (_applicationBase != null)
						if (worked)
							AddTab(dc);
				}

				App.Instance.StartWindow.AddNodesToTree();

				// Title blocks run restoreNodePage only after every canvas has its final page
				// number from AddCanvas.
				foreach (var canvas in ExistingCanvas)
				foreach (var designerItem in canvas.Children.OfType<DesignerItem>())
					if (designerItem.itemType == "TitleBlock")
						((TitleBlock) designerItem.Content).restoreNodePage();

				// Offpages are resolved and colored across all canvases before QuickCheck, which
				// resolves them again and checks tag names; adjorner inheritance is fixed last,
				// once every canvas is loaded.
				ResolveOffpages();
				ColorOffpages();
				QuickCheck();

				foreach (var dc in ExistingCanvas)
				{
					dc.canVMod.fixAdjornerInheritance(dc);
					MDBList.addCanvas(dc);
				}

				// Duplicate checking runs once all canvases are registered with the Modbus list.
				MDBList.checkForDuplicates();
			}
		}

		private void OpenCompareXML(XElement root)
		{
			BelviLia.CompareVariables.ChangesMade = false;

			if (root == null) return;

			// Convert.ToInt32 turns a missing element's null into 0, so a file without FSCMemMap
			// uses memory map 1 and one without FSCItemDef asks for version 0.
			var version = Convert.ToInt32(root.Element("FSCItemDef")?.Value);

			var memMap = Convert.ToInt32(root.Element("FSCMemMap")?.Value);
			PrepareBlockwareVersion(version, memMap > 0 ? memMap : 1);

			// Header values go into CompareVariables rather than GlobalVariables, but the nodes
			// and canvases join this manager's Nodes and ExistingCanvas.
			if ((BelviLia.CompareVariables.LoadedItemSet != null)
			    && (BelviLia.CompareVariables.LoadedItemSet.Version == version))
			{
				if (root.Element("BlockwareID") != null)
					BelviLia.CompareVariables.BlockwareID = root.Element("BlockwareID")?.Value;

				if (root.Element("BlockwareRevision") != null)
					BelviLia.CompareVariables.BlockwareVer = root.Element("BlockwareRevision")?.Value;

				if (root.Element("BlockwareDescription") != null)
					BelviLia.CompareVariables.BlockwareDes = root.Element("BlockwareDescription")?.Value;

				if (root.Element("JobName") != null)
				{
					BelviLia.CompareVariables.JobName = root.Element("JobName")?.Value;
					BelviLia.CompareVariables.JobNumber = root.Element("JobNumber").Value;
					BelviLia.CompareVariables.CustomerName = root.Element("CustomerName").Value;
					BelviLia.CompareVariables.OrigAuthor = root.Element("OriginalAuthor").Value;
					BelviLia.CompareVariables.RevAuthor = root.Element("RevisionAuthor").Value;
				}

				// Only the old ID is recorded for the comparison file.
				if (root.Element("GlobalID") != null)
					BelviLia.CompareVariables.oldglobalID = Convert.ToInt32(root.Element("GlobalID")?.Value);

				foreach (var node in root.Elements("Nodes").Elements("Node"))
				{
					var newNode = new FSCNode();

					newNode.NodeNumber = Convert.ToInt16(node.Element("NodeNumber").Value);
					newNode.Description = node.Element("Description").Value;

					if (node.Element("NextBlockNum") != null)
					{
						newNode.NextBlockNumber = Convert.ToInt16(node.Element("NextBlockNum")?.Value);
						newNode.NextBlockincrement = Convert.ToInt16(node.Element("BlockIncrement").Value);
					}

					AddNode(newNode);
				}

				if (Nodes.Count != 0)
				{
					foreach (var canvas in root.Elements("Canvases").Elements("Canvas"))
					{
						var dc = new DesignerCanvas(this);
						dc.canVMod.Open(canvas, dc, ControllerType.FSC);

						// AddCompareCanvas registers every canvas, even when its page number is
						// already taken on its node.
						AddCompareCanvas(dc);
					}
				}
				else
				{
					var nnp = new NewNodePage();

					var nodeNum = -1;
					if (nnp.ShowDialog() == true)
						nodeNum = nnp.nodeNum;

					// so essentially old files do this
					var dc = new DesignerCanvas(this);
					dc.canVMod.Open(root, dc, ControllerType.FSC);
					dc.canVMod.Node = nodeNum;
					dc.canVMod.Page = 1;

					foreach (var item in dc.Children.OfType<DesignerItem>())
					{
						if (item.itemType == "DataTagFlag")
							item.dt.TagNode = nodeNum;
					}

					AddCompareCanvas(dc);
				}

				// Only offpage coloring and resolution follow; there is no quick check or Modbus
				// duplicate check as in OpenXML.
				ColorOffpages();
			}
		}

		/// <summary>
		///     Imports parameter data from an outside source via a batch file that has a set of block numbers and param number
		///     followed by a set of modbus indexs for each base device.
		///     the program will only set the values if the values have been changed.
		/// </summary>
		/// <param name="NodeNumber">Node number.</param>
		/// <param name="inBlockNumber">In block number.</param>
		/// <param name="initemNumber">Initem number.</param>
		/// <param name="outBlockNumber">Out block number.</param>
		/// <param name="outOutputNumber">Out output number.</param>
		/// <param name="newvalue">Newvalue.</param>
		public void ImportParameter(int NodeNumber, int inBlockNumber, int initemNumber, int outBlockNumber,
			int outOutputNumber, string newvalue)
		{
			// NodeNumber must be a key of Nodes, or the lookup throws. Every block whose
			// blockNumber equals inBlockNumber gets input initemNumber set, counting from 1:
			// initemNumber 3 writes Inputs[2]. A null newvalue changes nothing.
			foreach (var page in Nodes[NodeNumber].NodePages.Keys)
			{
				var can = Nodes[NodeNumber].NodePages[page];
				var items = new List<DesignerItem>();
				foreach (var item in can.Children.OfType<DesignerItem>())
				{
					items.Add(item);
				}

				foreach (var item in items)
					if (item.itemType == "Block")
					{
						var visualBlock = can.canVMod.BlockVMtoVisualBlockConverter((BlockVM) item.Content,
							(FSCItemSet) GlobalVariables.LoadedItemDef);

						if ((newvalue != null) && (visualBlock.blockNumber == inBlockNumber))
						{
							visualBlock.Inputs[initemNumber - 1].Value = newvalue.ToString();
							visualBlock.changeTextBlock();
						}
					}
			}
		}

		/// <summary>
		///     Exports the tag data to a PCC4 Compatable Open Device Table.
		/// </summary>
		/// <param name="fileName">File name.</param>
		public void ExportTagData(string fileName)
		{
			try
			{
				// Modbus lists are rebuilt before tag names are checked, and nothing is written
				// when a duplicate tag name is found.
				MDBList.createModbuslists();

				if (CheckTagNames())
				{
					var returnToggle = true;

					// returnToggle is false only for new-style alarm tags (1); old style (0) or
					// any other value gives true. The unknown value 2 asks Yes or No here, with no
					// Cancel, and stores the answer.
					if (GlobalVariables.IsNewStyleAlarmTags == 2)
					{
						var isOk = MessageBox.Show("Are you using the new style Alarm Tags (Alarm scripts)?", "More Info Needed",
							MessageBoxButton.YesNo);
						if (isOk == MessageBoxResult.Yes)
						{
							returnToggle = false;
							GlobalVariables.IsNewStyleAlarmTags = 1;
						}
						else
						{
							returnToggle = true;
							GlobalVariables.IsNewStyleAlarmTags = 0;
						}
					}
					else if (GlobalVariables.IsNewStyleAlarmTags == 1)
					{
						returnToggle = false;
					}
					else
					{
						returnToggle = true;
					}

					var totalTagList =
						FileHandler.BuildOITTagList(this, FileHandler.FSCSystemTags, returnToggle);
					var newList = totalTagList.Item1;
					var newListSimple = FileHandler.BuildSimpleOITTagList(this, FileHandler.FSCSystemTags);

					FileHandler.Write(fileName, newList);
					// The simple list goes to a second file, with "_Simple" inserted before the
					// last FileExtensions.CSV.Length characters of fileName; if that extension
					// were ".csv", "tags.csv" would become "tags_Simple.csv". fileName must be at
					// least that long, or Insert throws.
					FileHandler.Write(fileName.Insert(fileName.Length - FileExtensions.CSV.Length, "_Simple"),
						newListSimple);
				}
			}
			catch (Exception ex)
			{
				// Any failure, a bad file name included, is reported in a message box and not
				// rethrown.
				MessageBox.Show("Export Tag Data Failed\n\n" + ex.Message + "\n" + ex.Source + "\n" + ex.Data + "\n" + ex.StackTrace,
					"Error", MessageBoxButton.OK);
			}
		}

		/// <summary>
		///     Returns a tuple containing both the regular Tags and the Alarm Tags In the entire design.
		/// </summary>
		/// <returns>The tag lists.</returns>
		public (List<Tag> analogs, List<Tag> discretes) BuildTagLists()
		{
			// Returns data tags in Item1 and alarm tags in Item2. Within each canvas, tags that
			// reference another tag are appended after that canvas's other data tags. Data flags
			// without a tag are skipped, but alarm flags are added even when their tag is null.
			var totalDataTagList = new List<Tag>();
			var totalAlarmTagList = new List<Tag>();

			foreach (var node in Nodes.Values)
			foreach (var canvas in node.NodePages.Values)
			{
				var referencingTags = new List<Tag>();

				foreach (var item in canvas.Children.OfType<DesignerItem>())
				{
					if (item.itemType == "DataTagFlag")
					{
						if (item.dt != null)
						{
							// does this tag reference another tag
							// if so add to reffering tag list
							if (item.dt.referencing)
								referencingTags.Add(item.dt);
							// otherwise add normally

							else
								totalDataTagList.Add(item.dt);
						}
					}
					else if (item.itemType == "AlarmTagFlag")
					{
						totalAlarmTagList.Add(item.at);
					}
				}

				totalDataTagList.AddRange(referencingTags);
			}

			return (totalDataTagList, totalAlarmTagList);
		}

		/// <summary>
		///     Checks for any repeated Tag Names and alerts the user to the first duplicate found.
		/// </summary>
		/// <returns><c>true</c>, if tag names was checked, <c>false</c> otherwise.</returns>
		public bool CheckTagNames()
		{
			var bothTagLists = BuildTagLists();
			// One name list serves both passes, so an alarm tag that reuses a data tag's name
			// counts as a duplicate. Each pass stops at its first duplicate, so at most two errors
			// are logged. Example: data tags A, B, A and alarm tag B log one error for the second
			// A and one for B, and the method returns false.
			var listCurrent = new List<string>();
			var condition = true;
			foreach (var item in bothTagLists.Item1)
			{
				if (item == null) continue;
				if (!listCurrent.Contains(item.DisplayName))
				{
					listCurrent.Add(item.DisplayName);
				}
				else
				{
					condition = false;
					_masterErrorChecker.AddError("Repeated Tag",
						"The Tag name \"" + item.DisplayName +
						"\" is used more then once.  All tags must have a unique name before writing",
						item.TagBlock);
					break;
				}
			}

			foreach (var item in bothTagLists.Item2)
			{
				if (item == null) continue;
				if (!listCurrent.Contains(item.DisplayName))
				{
					listCurrent.Add(item.DisplayName);
				}
				else
				{
					condition = false;
					_masterErrorChecker.AddError("Repeated Tag",
						"The Tag name \"" + item.DisplayName +
						"\" is used more then once.  All tags, including Alarm tags,  must have a unique name before writing",
						item.TagBlock);
					break;
				}
			}

			return condition;
		}


		/// <summary>
		///     Gets the name of the blockware.
		/// </summary>
		/// <returns>The blockware name.</returns>
		public string GetBlockwareName()
		{
			// Pads the ID and revision to 16 characters and the description to 32, giving 64
			// characters when each fits; longer values are not cut and shift the later fields.
			// Example: ID "AB" becomes "AB" followed by 14 spaces. All three globals must be
			// non-null.
			var id = GlobalVariables.BlockwareID;
			var ver = GlobalVariables.BlockwareVer;
			var des = GlobalVariables.BlockwareDes;

			return id.PadRight(16) + ver.PadRight(16) + des.PadRight(32);
		}

		/// <summary>
		///     Builds the node data.
		/// </summary>
		/// <returns>The node data.</returns>
		/// <param name="currentNode">Current node.</param>
		public FSCConfiguration BuildNodeData(FSCNode currentNode)
		{
			// Offpages, block storage (with true) and global IDs are checked against a checker
			// local to this call, so these errors do not reach the error grid; the configuration
			// is then built from GlobalVariables.LoadedItemDef.
			var masterChecker = new FSCErrorChecker(Nodes, MDBList);

			OffpageConnectors.ResolveOffpageConnections(ExistingCanvas, masterChecker);
			currentNode.CheckBlockStorage(masterChecker, true);
			masterChecker.GlobalIDCheck();

			return new FSCConfiguration(Nodes, currentNode, Encoding.ASCII.GetBytes(GetBlockwareName()),
				GlobalVariables.LoadedItemDef);
		}

		public void BuildDataMap(FSCNode currentNode, out FSCConfiguration buff, FSCConnection fsc)
		{
			// The configuration is built after offpages are resolved but before the block storage
			// and global ID checks, and is returned through buff whether or not those checks pass.
			var blockSet = GlobalVariables.LoadedItemDef;
			var blockwareName = Encoding.ASCII.GetBytes(GetBlockwareName());

			var mastererrorChecker = new FSCErrorChecker(Nodes, MDBList);
			OffpageConnectors.ResolveOffpageConnections(ExistingCanvas, mastererrorChecker);
			buff = new FSCConfiguration(Nodes, currentNode, blockwareName, blockSet);
			currentNode.CheckBlockStorage(mastererrorChecker, false);
			mastererrorChecker.GlobalIDCheck();
			//RUN OPEN CHECK
			var transferReady = mastererrorChecker.OpenCheck(currentNode, fsc, false, true);
			//if the connection is open close it
			if (fsc != null) fsc.Close();

			//if the open check fails refresh the error log back up for the user to look at later
			if (!transferReady ) RunErrorCheck(currentNode, false);
			
		}

		public bool CheckBlockVersions(FSCNode dcs, FSCItemSet set, FSCErrorChecker eCheck)
		{
			// Returns true when every block matches the item set, the opposite sense to
			// BlockVersionCheck, which returns true on an error. All pages are checked without
			// stopping, so every mismatch is logged.
			var returnVal = true;

			foreach (var page in dcs.NodePages.Keys)
				foreach (var item in dcs.NodePages[page].Children.OfType<DesignerItem>())
					if (item.itemType == "Block")
					{
						var block = dcs.NodePages[page].canVMod.BlockVMtoVisualBlockConverter(item, set);


						if (BlockVersionCheck(block, set, eCheck))
							returnVal = false;
					}

			return returnVal;
		}

		public bool BlockVersionCheck(VisualBlock blck, FSCItemSet set, FSCErrorChecker eCheck)
		{
			var hasError = false;

			BelviLia.Block fsb;
			// A lookup that throws is treated like a missing block.
			try
			{
				fsb = set.GetBlockItem(blck.qName);
			}
			catch (Exception)
			{
				fsb = null;
			}

			if (fsb != null)
			{
				// Checks run in order: name, function number, storage, retentive storage, then
				// inputs and outputs. The first failing step logs one error and skips the later
				// ones, except that outputs are still compared after an input mismatch.
				if (blck.qName == fsb.Name)
				{
					if (blck.FunctionNum == fsb.FunctionNum)
					{
						if (blck.blockStorage == fsb.BlockStorage)
						{
							if (blck.blockRetStorage == fsb.BlockRetStorage)
							{
								if (blck.Inputs.Count == fsb.InputList.Count)
								{
									// Inputs are compared by position on name, Min1 and Max1; the
									// first mismatch logs one error and ends the loop.
									for (var j = 0; j < blck.Inputs.Count; j++)
									{
										if (blck.Inputs[j].Name != fsb.InputList[j].Name)
										{
											hasError = true;
											eCheck.AddError("Inputs Don't Match",
												"The blockware version for block \"" + blck.blockNumber +
												"\" is the wrong version. Block must be replaced before it can be transferred.", null);
											break;
										}

										if (blck.Inputs[j].Min1 != fsb.InputList[j].Min1)
										{
											hasError = true;
											eCheck.AddError("Inputs Don't Match",
												"The blockware version for block \"" + blck.blockNumber +
												"\" is the wrong version. Block must be replaced before it can be transferred.", null);
											break;
										}

										if (blck.Inputs[j].Max1 != fsb.InputList[j].Max1)
										{
											hasError = true;
											eCheck.AddError("Inputs Don't Match",
												"The blockware version for block \"" + blck.blockNumber +
												"\" is the wrong version. Block must be replaced before it can be transferred.", null);
											break;
										}
									}
								}
								else
								{
									hasError = true;
									eCheck.AddError("Inputs Don't Match",
										"The blockware version for block \"" + blck.blockNumber +
										"\" is the wrong version. Block must be replaced before it can be transferred.", null);
								}

								if (blck.Outputs.Count == fsb.OutputList.Count)
								{
									for (var j = 0; j < blck.Outputs.Count; j++)
									{
										if (blck.Outputs[j].Name != fsb.OutputList[j].Name)
										{
											hasError = true;
											eCheck.AddError("Outputs Don't Match",
												"The blockware version for block \"" + blck.blockNumber +
												"\" is the wrong version. Block must be replaced before it can be transferred.", null);
											break;
										}

										if (blck.Outputs[j].Min != fsb.OutputList[j].Min)
										{
											hasError = true;
											eCheck.AddError("Outputs Don't Match",
												"The blockware version for block \"" + blck.blockNumber +
												"\" is the wrong version. Block must be replaced before it can be transferred.", null);
											break;
										}

										if (blck.Outputs[j].Max != fsb.OutputList[j].Max)
										{
											hasError = true;
											eCheck.AddError("Outputs Don't Match",
												"The blockware version for block \"" + blck.blockNumber +
												"\" is the wrong version. Block must be replaced before it can be transferred.", null);
											break;
										}
									}
								}
								else
								{
									eCheck.AddError("Outputs Don't Match",
										"The blockware version for block \"" + blck.blockNumber +
										"\" is the wrong version. Block must be replaced before it can be transferred.", null);
									hasError = true;
								}
							}
							else
							{
								// A storage or retentive storage mismatch is corrected on the
								// block in place, yet still reported as an error, and the message
								// asks the user to run the check again.
								blck.blockRetStorage = fsb.BlockRetStorage;
								eCheck.AddError("Block Retentive Storage Didn't Match",
									"The block retentive storage value for block \"" + blck.blockNumber +
									"\" was wrong. This value has been corrected. Try running Error Check or writing the config again.",
									null);
								hasError = true;
							}
						}
						else
						{
							blck.blockStorage = fsb.BlockStorage;
							eCheck.AddError("Block Storage Didn't Match",
								"The block storage value for block \"" + blck.blockNumber +
								"\" was wrong. This value has been corrected. Try running Error Check or writing the config again.", null);
							hasError = true;
						}
					}
					else
					{
						eCheck.AddError("Function number Doesn't Match",
							"The blockware version for block \"" + blck.blockNumber +
							"\" is the wrong version. Block must be replaced before it can be transferred.", null);
						hasError = true;
					}
				}
				else
				{
					eCheck.AddError("Function name Doesn't Match",
						"The blockware version for block \"" + blck.blockNumber +
						"\" is the wrong version. Block must be replaced before it can be transferred.", null);
					hasError = true;
				}
			}
			else
			{
				eCheck.AddError("Function name Doesn't Exist",
					"The block \"" + blck.blockNumber +
					"\" does not exist in this blockware version. Block must be removed before it can be transferred.", null);
				hasError = true;
			}

			return hasError;
		}


		/// <summary>
		///     Runs the error check to see if there are any errors in the file
		/// </summary>
		/// <param name="currentNode">Current node.</param>
		/// <param name="specialError">Special error for running the inherited tags errror check</param>
		public void RunErrorCheck(FSCNode currentNode, bool specialError)
		{
			var blockwareDefinition = GlobalVariables.LoadedItemDef;
			var brwName = Encoding.ASCII.GetBytes(GetBlockwareName());
			// A new checker replaces the shared one, so errors from earlier quick checks drop out
			// of the grid.
			_masterErrorChecker = new FSCErrorChecker(Nodes, MDBList);

			// Each gate must pass before the next runs: block versions, offpage resolution, then a
			// valid configuration CRC. Only then do the storage, global ID, pre-write and open
			// checks run; a failing gate leaves just the errors logged so far.
			if (CheckBlockVersions(currentNode, blockwareDefinition, _masterErrorChecker))
				if (OffpageConnectors.ResolveOffpageConnections(ExistingCanvas, _masterErrorChecker))
					if (new FSCConfiguration(Nodes, currentNode, brwName, blockwareDefinition).IsCRCValid())
					{
						currentNode.CheckBlockStorage(_masterErrorChecker, false);
						_masterErrorChecker.GlobalIDCheck();
						var defs = GetBlockwareDefinitions(currentNode, blockwareDefinition);
						var prewriteResult = _masterErrorChecker.PreWriteErrorCheck(false, defs);

						_masterErrorChecker.OpenCheck(currentNode, null, false, specialError);
						// A pre-write result of 2 goes with block numbers above MAX_NUM_BLOCKS.
						// Answering Yes clears the log and reruns the storage, global ID and
						// pre-write checks with renumbering turned on.
						if (prewriteResult == 2)
						{
							var result = MessageBox.Show("Some Block numbers exceed the max of " + GlobalVariables.MAX_NUM_BLOCKS +
							                             ".\nWould You like to automatically renumber blocks exceeding the Maximum Block Number?",
								"Auto Block Renumbering",
								MessageBoxButton.YesNo);

							if (result == MessageBoxResult.Yes)
							{
								_masterErrorChecker.ClearLog();
								currentNode.CheckBlockStorage(_masterErrorChecker, false);
								_masterErrorChecker.GlobalIDCheck();
								_masterErrorChecker.PreWriteErrorCheck(true, defs);
							}
						}
					}

			// The pass message counts numbered items whose content is a BlockVM not displayed as
			// "NOP". The grid is rebound whether or not the check passed.
			if (_masterErrorChecker.CheckReport("")
			    && currentNode.BlockNumberList.NumberedDesignerItemList != null)
				MessageBox.Show(
					"Error Check Passed!\nNumber of Blocks : " + currentNode.BlockNumberList.NumberedDesignerItemList
						.Where(block => block.Value.Content is BlockVM)
						.Where(block => ((BlockVM) block.Value.Content).DisplayName != "NOP")
						.Count(),
					"No Errors",
					MessageBoxButton.OK);

			App.Instance.StartWindow.errorGrid.ItemsSource = _masterErrorChecker.ErrorLog;
		}

		/// <summary>
		///     Does the master error checker to resolve offpage connections
		/// </summary>
		public void BuildForExamine()
		{
			// Resolves offpages into a checker local to this call, so its errors are not shown in
			// the grid.
			var mastererrorChecker = new FSCErrorChecker(Nodes, MDBList);
			OffpageConnectors.ResolveOffpageConnections(ExistingCanvas, mastererrorChecker);
		}

		/// <summary>
		///     Were only checking some things not everything.
		/// </summary>
		public void QuickCheck()
		{
			// Does nothing when there are no nodes. Otherwise it clears the current log, recolors
			// and resolves offpages, rebuilds the Modbus lists and checks tag names, then binds
			// the log to the grid; block versions, storage and CRC are not checked here.
			if (Nodes.Count > 0)
			{
				_masterErrorChecker.ClearLog();
				OffpageConnectors.colorAllOffpages(ExistingCanvas);
				RunOffPageCheck();
				MDBList.createModbuslists();
				CheckTagNames();
				App.Instance.StartWindow.errorGrid.ItemsSource = _masterErrorChecker.ErrorLog;
			}
		}

		/// <summary>
		///     Toggles the io terminal. for all nodes
		/// </summary>
		public void ToggleIOTerminal()
		{
			// Sets DisplayIOTabs to true on every block of every page and redraws it for its
			// canvas's target controller.
			foreach (var node in Nodes.Values)
			foreach (var canvas in node.NodePages.Values)
			foreach (var item in canvas.Children.OfType<DesignerItem>())
				if (item.itemType == "Block")
				{
					var vm = (BlockVM) item.Content;

					vm.DisplayIOTabs = true;
					vm.changeTextBlock(canvas.canVMod.TargetController);
				}
		}

		/// <summary>
		///     Runs the off page check on each node
		/// </summary>
		public void RunOffPageCheck()
		{
			// Adds offpage errors to the current checker without rebinding the grid;
			// ResolveOffpages does the same and also rebinds it.
			OffpageConnectors.ResolveOffpageConnections(ExistingCanvas, _masterErrorChecker);
		}

		/// <summary>
		///     Does the master error checker to resolve offpage connections
		/// </summary>
		public void ResolveOffpages()
		{
			OffpageConnectors.ResolveOffpageConnections(ExistingCanvas, _masterErrorChecker);
			App.Instance.StartWindow.errorGrid.ItemsSource = _masterErrorChecker.ErrorLog;
		}

		/// <summary>
		///     Gets the blockware definitions.
		/// </summary>
		/// <returns>The blockware definitions.</returns>
		/// <param name="node">Node.</param>
		/// <param name="itemSet">Item set.</param>
		public BlockwareDefinitions GetBlockwareDefinitions(FSCNode node, FSCItemSet itemSet)
		{
			return new BlockwareDefinitions(Nodes, node, itemSet);
		}

		/// <summary>
		///     exposed functions to resolve all offpages and recolor them if they change
		/// </summary>
		public void ColorOffpages()
		{
			// Colors first, then resolves, the same order QuickCheck uses.
			OffpageConnectors.colorAllOffpages(ExistingCanvas);
			RunOffPageCheck();
		}

		public FSCConfiguration BuildFSCConfiguration(FSCNode exportNode, FSCNodeManager nodeManager)
		{
			// Returns null unless every step passes: a loaded item definition, a non-empty page 1,
			// offpage resolution, a pre-write result of 1, a clean report and storage totals
			// within MAX_BLOCK_STORAGE and MAX_BLOCK_RETENTIVE_STORAGE. The nodeManager argument,
			// not this instance, supplies the nodes, lists and blockware name.
			FSCConfiguration fscConfig = null;

			var masterChecker =
				new FSCErrorChecker(nodeManager.Nodes, nodeManager.MDBList);

			var curNode = exportNode;


			if (GlobalVariables.LoadedItemDef != null)
			{
				var def = GlobalVariables.LoadedItemDef;

				// These three generate calls run before any check, so they run even when null is
				// returned.
				def.generateHeaderFile();
				def.generateCFile();
				def.generateCSVBlockInfo();
				
				var defs = nodeManager.GetBlockwareDefinitions(curNode, def);

				// Page 1 must exist on the node, or the lookup throws; an empty page 1 returns
				// null without logging anything.
				if (curNode.NodePages[1].Children.Count != 0)
				{
					if (nodeManager.OffpageConnectors.ResolveOffpageConnections(nodeManager.ExistingCanvas, masterChecker))
					{
						var result = masterChecker.PreWriteErrorCheck(false, defs);

						if (result == 1)
						{
							if (masterChecker.CheckReport(""))
							{
								// Storage over either maximum logs errors through
								// CheckBlockStorage and returns null instead of a configuration.
								if (
									(curNode.GetBlockStorageTotal() > GlobalVariables.MAX_BLOCK_STORAGE)
									|| (curNode.GetBlockRetentiveStorageTotal() > GlobalVariables.MAX_BLOCK_RETENTIVE_STORAGE))
								{
									curNode.CheckBlockStorage(masterChecker, true);
								}
								else
								{
									masterChecker.GlobalIDCheck();
									fscConfig = new FSCConfiguration(nodeManager.Nodes, exportNode,
										Encoding.ASCII.GetBytes(nodeManager.GetBlockwareName()), GlobalVariables.LoadedItemDef);
								}
							}
						}
						else
						{
							masterChecker.CheckReport("");
						}
					}
					else
					{
						masterChecker.CheckReport("");
					}
				}
			}

			return fscConfig;
		}
	}
}
