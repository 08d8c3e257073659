/*
 * Writes the current drawing to disk as a GZip-compressed XML document and reads such documents
 * back as an XElement. Save gathers drawing metadata, the node table, every page canvas, the
 * backup canvases and the optional panel and Modbus settings under one Root element, then hands it
 * to one of three writers chosen by the saveAs flag, the filename argument and whether
 * DrawFileInfo.FileName is set. Each writer serializes the tree into memory, copies it through
 * CopyStream into a GZipStream over a newly created file, and clears DrawFileInfo.ChangesMade only
 * once that succeeds. The loaders choose GZip or plain XML by a signature check on the file, show
 * any error in a message box and return null on cancel or failure.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using DraveZa.View.DesignerCanvas;
using DraveZa.View.Resources;
using Microsoft.Win32;

namespace DraveZa
{
    public partial class NodeManager
    {
        /// <summary>
        /// Builds the whole document in memory before anything touches the disk, so a failure while
        /// building leaves any existing file as it was.
        /// </summary>
        public void Save(bool saveAs, string filename)
        {
            // xml elements init
            XElement xdroot = new XElement("CreatedwithDraveZaversion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            XElement xcreatedOn = new XElement("CreatedOnDate", DrawFileInfo.MadeOnDate);
            XElement xlastrevised;
            // When there are unsaved changes, today's short date is stored back into
            // DrawFileInfo.RevisedOnDate as well as written, so later saves without changes keep
            // writing that same date.
            if(DrawFileInfo.ChangesMade)
            {
                DrawFileInfo.RevisedOnDate = DateTime.Now.Date.ToShortDateString();
                xlastrevised = new XElement("LastRevisionDate",  DrawFileInfo.RevisedOnDate);
            }
            else
            {
                xlastrevised = new XElement("LastRevisionDate", DrawFileInfo.RevisedOnDate);
            }
            XElement xitemdef = new XElement("DingoItemDef", DrawFileInfo.BlockwareVersion);
            XElement xfirmspec = new XElement("FirmwareSpec", loadedSpecs.Version);
            XElement xdrawnotes = new XElement("DrawingNotes", DrawFileInfo.DrawingNotes);
            XElement xobalegacy1 = new XElement("OptionBoard1", DrawFileInfo.OptionBoard1);
            XElement xobalegacy2 = new XElement("OptionBoard2", DrawFileInfo.OptionBoard2);
            XElement xobalegacy3 = new XElement("OptionBoard3", DrawFileInfo.OptionBoard3);
            XElement xbwid = new XElement("BlockwareID", DrawFileInfo.BlockwareID);
            XElement xbwver = new XElement("BlockwareRevision", DrawFileInfo.BlockwareVer);
            XElement xbwdes = new XElement("BlockwareDescription", DrawFileInfo.BlockwareDes);
            XElement xjobname = new XElement("JobName", DrawFileInfo.JobName);
            XElement xjobnumb = new XElement("JobNumber", DrawFileInfo.JobNumber);
            XElement xcusname = new XElement("CustomerName", DrawFileInfo.CustomerName);
            XElement xocc = new XElement("OriginalAuthor", DrawFileInfo.OrigAuthor);
            XElement xrevauthor = new XElement("RevisionAuthor", DrawFileInfo.RevAuthor);
            XElement xglobalid = new XElement("GlobalID", DrawFileInfo.newglobalID);
            // The ID being written is copied into oldglobalID while the elements are built, before
            // any write is attempted.
            DrawFileInfo.oldglobalID = DrawFileInfo.newglobalID;

            XElement xNodes = new XElement("Nodes");
            // Walking 0 to MAX_NUM_NODES - 1 writes Node elements in ascending node number and
            // skips any key outside that range; with nodes 3 and 1 present, node 1 is written
            // first.
            for(int i = 0; i < loadedSpecs.MAX_NUM_NODES; i++)
            {
                // Get Node info
                if(Nodes.ContainsKey(i))
                {
                    XElement xNode = new XElement("Node");
                    XElement xNodeNumber = new XElement("NodeNumber", Nodes[i].NodeNumber);
                    XElement xNodeDescription = new XElement("Description", Nodes[i].Description);
                    XElement xPLINK_IA_Enabled = new XElement("PLINK_IA_Enabled", Nodes[i].PLINK_IA_Enabled);
                    XElement xNextBlockNum = new XElement("NextBlockNum", Nodes[i].nextBlocknum);
                    XElement xBlockIncrement = new XElement("BlockIncrement", Nodes[i].nextBlockincrement);
                    xNode.Add(xNodeNumber);
                    xNode.Add(xNodeDescription);
                    xNode.Add(xPLINK_IA_Enabled);
                    xNode.Add(xNextBlockNum);
                    xNode.Add(xBlockIncrement);
                    xNodes.Add(xNode);
                }
            }

            XElement xroot = new XElement("Root");
            XElement xcanvases = new XElement("Canvases");
            XElement xbackupCanvases = new XElement("BackupCanvases");
            // Canvas elements follow the enumeration order of Nodes.Keys, not the sorted order
            // used for the Node elements above.
            foreach(var nodenum in Nodes.Keys)
            {
                var pages = Nodes[nodenum].NodePages.Keys.ToList();
                // Pages are sorted so each node's canvases are written in ascending page number
                // whatever order NodePages returns them in.
                pages.Sort();
                foreach(int page in pages)
                {
                    // Each page's canvas model produces its own element, so the file holds one
                    // canvas element per page, grouped by node.
                    XElement save = Nodes[nodenum].NodePages[page].canVMod.Save();
                    xcanvases.Add(save);
                }
            }

            // ExistingCanvas does not depend on nodenum, so the whole set is written once.
            foreach (var savedcontent in ExistingCanvas)
            {
                XElement save = savedcontent.canVMod.Save();
                xbackupCanvases.Add(save);
            }

            // Root children are added in a fixed order: version, dates, specs, notes, option
            // boards, blockware fields, job and author fields, global ID, then nodes, canvases and
            // backup canvases.
            xroot.Add(xdroot);
            xroot.Add(xcreatedOn);
            xroot.Add(xlastrevised);
            xroot.Add(xitemdef);
            xroot.Add(xfirmspec);
            xroot.Add(xdrawnotes);
            xroot.Add(xobalegacy1);
            xroot.Add(xobalegacy2);
            xroot.Add(xobalegacy3);
            xroot.Add(xbwid);
            xroot.Add(xbwver);
            xroot.Add(xbwdes);
            xroot.Add(xjobname);
            xroot.Add(xjobnumb);
            xroot.Add(xcusname);
            xroot.Add(xocc);
            xroot.Add(xrevauthor);
            xroot.Add(xglobalid);
            xroot.Add(xNodes);
            xroot.Add(xcanvases);
            xroot.Add(xbackupCanvases);
            // The panel and Modbus elements are appended only when those objects exist, so a file
            // may lack either one.
            if(panelVM != null)
            {
                XElement xscreen = panelVM.Serialize();
                xroot.Add(xscreen);
            }

            if(ourModbusSettings != null)
            {
                XElement xmodbussettings = ourModbusSettings.Serialize();
                xroot.Add(xmodbussettings);
            }

            // A non-empty filename always goes to SaveFileName. Otherwise, with a stored name and
            // saveAs false the drawing is written silently to that name; with no stored name or
            // saveAs true the save dialog is shown.
            if (DrawFileInfo.FileName != null && !saveAs)
            {
                if (filename != "")
                {
                    SaveFileName(xroot, filename);
                }
                else
                {
                    SaveFile(xroot);
                }
            }
            else
            {
                if (filename != "")
                {
                    SaveFileName(xroot, filename);
                }
                else
                {
                    SaveAsFile(xroot);
                }
            }
        }

        /// <summary>
        /// Writes to the given path without changing DrawFileInfo.FileName, the title bar or the
        /// status text.
        /// </summary>
        private void SaveFileName(XElement xElement, string filename)
        {
            try
            {
                MemoryStream stream2 = new MemoryStream();

                // Serializing into memory first means an exception here is raised before
                // File.Create, so the target file is not truncated.
                xElement.Save(stream2);

                // File.Create truncates an existing file. The nested using disposes the GZipStream
                // before the file stream, which writes the last compressed data before the file
                // closes.
                using (var outfile = File.Create(filename))
                using (var zip = new GZipStream(outfile, CompressionMode.Compress))
                {
                    CopyStream(stream2, zip);
                }

                // Reached only when the write did not throw, so a failed save leaves the drawing
                // marked as changed.
                DrawFileInfo.ChangesMade = false;
            }
            catch (Exception e)
            {
                // Errors are not rethrown: the stack trace is shown as the message text and the
                // exception message as the caption.
                MessageBox.Show(System.Windows.Application.Current.MainWindow, e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Overwrites the file named by DrawFileInfo.FileName and reports progress in the start
        /// window when the application instance exists.
        /// </summary>
        private void SaveFile(XElement xElement)
        {
            string fname = DrawFileInfo.FileName;
            var application = App.Instance;
            try
            {
                if (application != null) application.StartWindow.changeStatus("Saving...");

                MemoryStream stream2 = new MemoryStream();

                xElement.Save(stream2);

                using (var outfile = File.Create(fname))
                using (var zip = new GZipStream(outfile, CompressionMode.Compress))
                {
                    CopyStream(stream2, zip);
                }

                DrawFileInfo.ChangesMade = false;
                if (application != null) application.StartWindow.changeStatus("Saved As " + DrawFileInfo.FileName);
            }
            catch (Exception e)
            {
                MessageBox.Show(System.Windows.Application.Current.MainWindow, e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Copies the whole memory stream into the output in 8 KB chunks; a 20 KB document takes
        /// three reads of 8, 8 and 4 KB followed by a read of 0 that ends the loop.
        /// </summary>
        public static void CopyStream(MemoryStream input, Stream output)
        {
            byte[] buffer = new byte[8 * 1024];
            int len;
            // XElement.Save leaves the position at the end of the stream; without this rewind the
            // first Read returns 0 and the output gets no XML.
            input.Position = 0;
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, len);
            }
        }

        /// <summary>
        /// Asks the user for a target path and adopts that path as the drawing's file name once the
        /// write succeeds.
        /// </summary>
        private void SaveAsFile(XElement xElement)
        {
            var application = App.Instance;
            string fname = DrawFileInfo.FileName;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Files (*.pcc4)|*.pcc4|All Files (*.*)|*.*";
            if (fname != null)
            {
                // Only the last backslash-separated part pre-fills the dialog, so a stored name of
                // C:\jobs\a.pcc4 suggests a.pcc4.
                var fileParts = fname.Split('\\');
                sfd.FileName = fileParts[fileParts.Length - 1];
            }
            // Cancelling the dialog writes nothing and leaves ChangesMade and FileName as they
            // were.
            if (sfd.ShowDialog() == true)
            {
                try
                {
                    if (application != null) application.StartWindow.changeStatus("Saving...");

                    MemoryStream stream2 = new MemoryStream();

                    xElement.Save(stream2);

                    using (var outfile = File.Create(sfd.FileName))
                    using (var zip = new GZipStream(outfile, CompressionMode.Compress))
                    {
                        CopyStream(stream2, zip);
                    }
                    // The new name is stored only after the file was written, so a failed write
                    // keeps the previous name.
                    DrawFileInfo.FileName = sfd.FileName;
                    if (application != null)
                    {
                        application.StartWindow.changeTitleBar();
                        application.StartWindow.changeStatus("Saved As " + DrawFileInfo.FileName);

                        // After the name changes, every TitleBlock item on every page of every
                        // node is redrawn; this runs only when the application instance exists.
                        foreach (var node in Nodes.Values)
                        {
                            foreach(var page in node.NodePages.Values)
                            foreach (var item in page.Children.OfType<DesignerItem>())
                            {
                                if (item.itemType == "TitleBlock")
                                {
                                    (item.Content as TitleBlock).redrawTitleBlock();
                                }
                            }
                        }
                        
                    }
                    DrawFileInfo.ChangesMade = false;
                }
                catch (Exception e)
                {
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Save is offered only while at least one node exists.
        /// </summary>
        internal void Save_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            if (Nodes.Count > 0)
            {
                e.CanExecute = true;
                return;
            }
            e.CanExecute = false;
        }

        public void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Open();
        }

        /// <summary>
        /// Loads a file picked for comparison; it records the path in CompareVariables and leaves
        /// DrawFileInfo untouched.
        /// </summary>
        private XElement LoadSerializedDataFromCompFile()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "PCC4 Controller Files (*.pcc4)|*.pcc4|All Files (*.*)|*.*";
            if (ofd.ShowDialog() == true)
            {
                try
                {
                    CompareVariables.FileName = ofd.FileName;
                    // A passing signature check reads the file through a GZip decompressor; any
                    // other file is parsed as plain XML.
                    if (FileChecker.CheckSignature(ofd.FileName, 3, "1F-8B-08"))
                    {
                        using (var file = File.Open(ofd.FileName, FileMode.OpenOrCreate))
                        {
                            using (var zip = new GZipStream(file, CompressionMode.Decompress))
                            {
                                return XElement.Load(zip);
                            }
                        }
                    }
                    else
                    {
                        return XElement.Load(ofd.FileName);
                    }
                }
                catch (Exception e)
                {
                    // A failure shows the error and falls through to return null, as does
                    // cancelling the dialog.
                    MessageBox.Show(e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return null;
        }

        /// <summary>
        /// Opens a file picked by the user as the current drawing and returns its root element, or
        /// null on cancel or failure.
        /// </summary>
        private XElement LoadSerializedDataFromFile()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "PCC4 Controller Files (*.pcc4)|*.pcc4|All Files (*.*)|*.*";
            string openFileName = DrawFileInfo.FileName;
            if (ofd.ShowDialog() == true)
            {
                try
                {
                    // The file name and title bar change before the content is read. A failed load
                    // keeps the open drawing, so the catch puts its name and title back.
                    DrawFileInfo.FileName = ofd.FileName;
                    App.Instance.StartWindow.changeTitleBar();
                    if (FileChecker.CheckSignature(ofd.FileName, 3, "1F-8B-08"))
                    {
                        try
                        {
                            // This handle with FileShare.None is released when the method returns.
                            // While it is open, any other open of the same file fails, and that
                            // caller drops to the read-only branch below.
                            using (var file = File.Open(ofd.FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                            using (var zip = new GZipStream(file, CompressionMode.Decompress))
                            {
                                return XElement.Load(zip);
                            }
                        }
                        catch (Exception)
                        {
                            // This catch handles any failure of the exclusive open, the
                            // decompression or the XML parse, and retries the whole read with
                            // read-only access.
                            MessageBox.Show(System.Windows.Application.Current.MainWindow, "Opening in Read Only.", "Opening in Read Only.", MessageBoxButton.OK, MessageBoxImage.Error);
                            using (var file = File.Open(ofd.FileName, FileMode.OpenOrCreate, FileAccess.Read))
                            {
                                using (var zip = new GZipStream(file, CompressionMode.Decompress))
                                {
                                    return XElement.Load(zip);
                                }
                            }
                        }
                    }
                    else
                    {
                        return XElement.Load(ofd.FileName);
                    }
                }
                catch (Exception e)
                {
                    // Reached when both attempts fail or the plain XML load fails; the name and
                    // title saved before the dialog are restored.
                    DrawFileInfo.FileName = openFileName;
                    App.Instance.StartWindow.changeTitleBar();
                    MessageBox.Show(Application.Current.MainWindow, e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the given path as the current drawing without a dialog; a null path returns null
        /// and changes nothing.
        /// </summary>
        private XElement LoadSerializedDataFromFile(string file)
        {
            if (file != null)
            {
                try
                {
                    DrawFileInfo.FileName = file;
                    App.Instance.StartWindow.changeTitleBar();
                    if (FileChecker.CheckSignature(file, 3, "1F-8B-08"))
                    {
                        try
                        {
                            // Unlike the dialog overload, this open shares the file for reading,
                            // so other readers are not blocked while it is held.
                            using (var f = File.Open(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                            {
                                using (var zip = new GZipStream(f, CompressionMode.Decompress))
                                {
                                    return XElement.Load(zip);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(Application.Current.MainWindow, "Opening in Read Only.", "Opening in Read Only.", MessageBoxButton.OK, MessageBoxImage.Error);
                            using (var f = File.Open(file, FileMode.OpenOrCreate, FileAccess.Read))
                            {
                                using (var zip = new GZipStream(f, CompressionMode.Decompress))
                                {
                                    return XElement.Load(zip);
                                }
                            }
                        }
                    }
                    else
                    {
                        return XElement.Load(file);
                    }
                }
                catch (Exception e)
                {
                    // On failure the file name and title bar set above stay pointing at the path
                    // that could not be read.
                    MessageBox.Show(Application.Current.MainWindow, e.StackTrace, e.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            // Callers get null both for a null path and for a file that could not be read.
            return null;
        }
    }
}
