/*
 * Serializes the open drawing into one XElement tree and writes it gzip-compressed to disk, and
 * reads such files back. The tree holds the DrawFileInfo metadata, the node list, each node's page
 * canvases, the ExistingCanvas backups, and optional panel and Modbus data. Save builds the tree,
 * then picks SaveFileName (explicit path), SaveFile (the current DrawFileInfo.FileName) or
 * SaveAsFile (a path from a dialog). Each of the three buffers the XML in a MemoryStream and
 * passes it through CopyStream into a GZipStream. The loaders check the file's first three bytes
 * against the gzip header and only decompress on a match; otherwise they parse the file as plain
 * XML.
 */
namespace VelvaVio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Xml.Linq;

    using Microsoft.Win32;

    public partial class PCCIV_NodeManager
    {
        #region save

        public void Save(bool saveAs, string filename)
        {        
            XElement version = new XElement("CreatedwithDraveZaversion",Assembly.GetExecutingAssembly().GetName().Version.ToString());
            XElement createdOn = new XElement("CreatedOnDate",DrawFileInfo.MadeOnDate);

            XElement lastRev;

            // When changes are pending, RevisedOnDate is stamped with today's short date before it
            // is written; otherwise the stored date is written unchanged, so both branches emit
            // the same element name.
            if (DrawFileInfo.ChangesMade)
            {
                DrawFileInfo.RevisedOnDate = DateTime.Now.Date.ToShortDateString();

                lastRev = new XElement("LastRevisionDate", DrawFileInfo.RevisedOnDate);
            }
            else
                lastRev = new XElement("LastRevisionDate", DrawFileInfo.RevisedOnDate);

            XElement ruleSet = new XElement("RuleSet",DrawFileInfo.RuleSet);
            XElement ItemDef = new XElement("DingoItemDef",DrawFileInfo.BlockwareVersion);
            XElement firmware = new XElement("FirmwareSpec",loadedSpecs.Version);

            XElement notes = new XElement("DrawingNotes",DrawFileInfo.DrawingNotes);

            XElement op1 = new XElement("OptionBoard1", DrawFileInfo.OptionBoard1);
            XElement op2 = new XElement("OptionBoard2", DrawFileInfo.OptionBoard2);
            XElement op3 = new XElement("OptionBoard3", DrawFileInfo.OptionBoard3);

            XElement blockID = new XElement("BlockwareID", DrawFileInfo.BlockwareID);
            XElement blockVer = new XElement("BlockwareRevision", DrawFileInfo.BlockwareVer);
            XElement blockDes = new XElement("BlockwareDescription", DrawFileInfo.BlockwareDes);

            XElement jobname = new XElement("JobName", DrawFileInfo.JobName);
            XElement jobnum = new XElement("JobNumber", DrawFileInfo.JobNumber);
            XElement customer = new XElement("CustomerName", DrawFileInfo.CustomerName);
            XElement author = new XElement("OriginalAuthor", DrawFileInfo.OrigAuthor);
            XElement revauthor = new XElement("RevisionAuthor", DrawFileInfo.RevAuthor);

            // Writing newglobalID also copies it into oldglobalID, so after any save the two IDs
            // are equal even if the file write later fails.
            XElement globalID = new XElement("GlobalID", DrawFileInfo.newglobalID); DrawFileInfo.oldglobalID = DrawFileInfo.newglobalID;

            XElement nodes = new XElement("Nodes");

            //Add nodes
            for (int i = 0; i < this.loadedSpecs.MAX_NUM_NODES; i++)
            {
                // The loop runs over node numbers 0 to MAX_NUM_NODES - 1 in ascending order, so a
                // key outside that range gets no node element. For example, with MAX_NUM_NODES 4
                // and keys {0, 2, 5}, only nodes 0 and 2 are written.
                if (this.Nodes.ContainsKey(i))
                {
                    XElement node = new XElement("PCCIV_Node");
                    XElement nodeNum = new XElement("NodeNumber", Nodes[i].NodeNumber);
                    XElement nodeDes = new XElement("Description", Nodes[i].Description);
                    XElement nodeEthernet = new XElement("PLINK_IA_Enabled", Nodes[i].PLINK_IA_Enabled);
                    XElement nbn = new XElement("NextBlockNum", Nodes[i].nextBlocknum);
                    XElement nbi = new XElement("BlockIncrement", Nodes[i].nextBlockincrement);

                    node.Add(nodeNum);
                    node.Add(nodeDes);
                    node.Add(nodeEthernet);
                    node.Add(nbn);
                    node.Add(nbi);
                    nodes.Add(node);
                }

            }

            XElement root = new XElement("Root");

            XElement canvases = new XElement("Canvases");
            XElement backupcanvases = new XElement("BackupCanvases");

            // Add canvases
            foreach (int i in Nodes.Keys)
            {
                // Page keys are sorted so each node's canvases are written in ascending page
                // order. The outer loop follows Nodes.Keys as enumerated, with no sort, and has no
                // MAX_NUM_NODES limit.
                List<int> tmpL = Nodes[i].NodePages.Keys.ToList();
                tmpL.Sort();
                foreach (int j in tmpL)
                {
                    XElement canVMod = Nodes[i].NodePages[j].canVMod.Save();

                    canvases.Add(canVMod);
                }
            }

            // Canvases in ExistingCanvas go into a separate BackupCanvases element, so they stay
            // apart from the per-node page canvases above.
            foreach (View.DesignerCanvas.DesignerCanvas cv1 in ExistingCanvas)
            {
                XElement canVMod = cv1.canVMod.Save();

                backupcanvases.Add(canVMod);
            }

            // These calls fix the order of Root's children: the metadata elements, then Nodes,
            // Canvases and BackupCanvases, then the optional panel and Modbus elements.
            root.Add(version);
            root.Add(createdOn);
            root.Add(lastRev);
            root.Add(ruleSet);
            root.Add(ItemDef);
            root.Add(firmware);            
            root.Add(notes);
            root.Add(op1);
            root.Add(op2);
            root.Add(op3);

            root.Add(blockID);
            root.Add(blockVer);
            root.Add(blockDes);

            root.Add(jobname);
            root.Add(jobnum);
            root.Add(customer);
            root.Add(author);
            root.Add(revauthor);
            root.Add(globalID);

            root.Add(nodes);

            root.Add(canvases);
            root.Add(backupcanvases);

            // The panel and Modbus elements are left out entirely when their objects are null, so
            // a reader of the file must allow them to be absent.
            if (panelVM != null)
            {
                XElement panelData = panelVM.Serialize();

                root.Add(panelData);
            }
                       
            if(this.ourModbusSettings != null)
            {
                XElement moDat = this.ourModbusSettings.Serialize();

                root.Add(moDat);
            }

            // A non-empty filename argument always goes to SaveFileName, whatever saveAs is.
            // Otherwise, a known FileName with saveAs false is overwritten in place, and any other
            // case opens the Save As dialog. For example, saveAs true with filename "" leads to
            // SaveAsFile.
            if (DrawFileInfo.FileName != null && saveAs == false)
            {
                if (filename != "")
                {
                    this.SaveFileName(root, filename);
                }
                else
                    this.SaveFile(root);

            }
            else
            {
                if (filename != "")
                {
                    this.SaveFileName(root, filename);
                }
                else
                    this.SaveAsFile(root);
            }
        }

       /// <summary>
       /// Writes to the given path without changing DrawFileInfo.FileName, the title bar or the
       /// status text. Errors are shown in a message box with the stack trace and are not rethrown.
       /// </summary>
       private void SaveFileName(XElement xElement, string filename)
        {
            try
            {
                MemoryStream memoryStream = new MemoryStream();
                // The XML is serialized fully into memory first, so the target file is only
                // created and truncated once serialization has succeeded.
                xElement.Save(memoryStream);

                using (Stream zip = File.Create(filename))
                using (Stream str = new System.IO.Compression.GZipStream(zip, System.IO.Compression.CompressionMode.Compress))
                    PCCIV_NodeManager.CopyStream(memoryStream, str);
                // Reached only when the write did not throw, so a failed save leaves ChangesMade
                // set.
                DrawFileInfo.ChangesMade = false;
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(App.Current.MainWindow, ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                
            }
        }

        /// <summary>
        /// Overwrites the file at DrawFileInfo.FileName. Status bar updates are skipped when
        /// App.Instance is null.
        /// </summary>
        private void SaveFile(XElement xElement)
        {
            string temp;
            temp = DrawFileInfo.FileName;

            App app = App.Instance;

            try
            {
                if (app != null)
                    app.StartWindow.ChangeStatus("Saving...");

                MemoryStream memoryStream = new MemoryStream();
                xElement.Save(memoryStream);

                using (Stream zip = File.Create(temp))
                using (Stream str = new System.IO.Compression.GZipStream(zip, System.IO.Compression.CompressionMode.Compress))
                    PCCIV_NodeManager.CopyStream(memoryStream, str);
                DrawFileInfo.ChangesMade = false;

                if (app != null)
                    app.StartWindow.ChangeStatus("Saved As " + DrawFileInfo.FileName);
            }
            catch (Exception ex) { MessageBox.Show(App.Current.MainWindow, ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        /// <summary>
        /// Copies the buffered XML into the compressing stream in 8192-byte chunks until Read
        /// returns 0. It does not flush or close the output; the callers' using blocks dispose the
        /// GZipStream first, which finishes the gzip data before the file stream closes.
        /// </summary>
        public static void CopyStream(MemoryStream input, Stream output)
        {
            byte[] buffer = new byte[8192];

            // XElement.Save leaves the memory stream positioned at its end. Without rewinding, the
            // first Read would return 0 and an empty gzip file would be written.
            input.Position = 0;

            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                output.Write(buffer, 0, bytesRead);
        }

        /// <summary>
        /// Asks the user for a path, writes the file there, and makes that path the drawing's
        /// FileName.
        /// </summary>
        private void SaveAsFile(XElement xElement)
        {
            App app = App.Instance;

            string temp;
            temp = DrawFileInfo.FileName;
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Files (*.pcc4)|*.pcc4|All Files (*.*)|*.*"
            };

            if (temp != null)
            {
                // Only the last backslash-separated segment fills in the dialog's file name, so
                // "D:\work\plant.pcc4" offers "plant.pcc4".
                string[] split = temp.Split('\\');


                saveFileDialog.FileName = split[split.Length - 1];
            }

            if (saveFileDialog.ShowDialog() == true)
                try
                {
                    if (app != null)
                        app.StartWindow.ChangeStatus("Saving...");

                    MemoryStream memoryStream = new MemoryStream();
                    xElement.Save(memoryStream);

                    using (Stream zip = File.Create(saveFileDialog.FileName))
                    using (Stream str = new System.IO.Compression.GZipStream(zip, System.IO.Compression.CompressionMode.Compress))
                        PCCIV_NodeManager.CopyStream(memoryStream, str);
                    // FileName changes only after the compressed write has finished, so a failed
                    // write keeps the previous name and title.
                    DrawFileInfo.FileName = saveFileDialog.FileName;
                    if (app != null)
                    {
                        app.StartWindow.ChangeTitleBar();
                        app.StartWindow.ChangeStatus("Saved As " + DrawFileInfo.FileName);
                        // After a Save As, every TitleBlock item on every node page is redrawn
                        // from its canvas's canVMod. This happens only when App.Instance is not
                        // null.
                        foreach (var node in Nodes.Values)
                        {
                            foreach (var canvas in node.NodePages.Values)
                            {
                                IEnumerable<View.DesignerCanvas.DesignerItem> neededObj = canvas.Children.OfType<View.DesignerCanvas.DesignerItem>();
                                foreach (View.DesignerCanvas.DesignerItem c in neededObj)
                                {
                                    if (c.itemType == "TitleBlock")
                                    {
                                        (c.Content as View.Resources.TitleBlock).redrawTitleBlock(canvas.canVMod);
                                    }
                                }
                            }
                        }
                    }
                    DrawFileInfo.ChangesMade = false;
                }
                catch (Exception ex) { MessageBox.Show(App.Current.MainWindow, ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error); }
            else
            {
                // Cancelling the dialog writes nothing, leaves ChangesMade as it was, and clears
                // the status text.
                app.StartWindow.ChangeStatus("");
            }
        }
        #endregion save

        #region save commands 
        /// <summary>
        /// The save command is available only while at least one node exists.
        /// </summary>
        internal void Save_Enabled(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (this.Nodes.Count > 0)
                e.CanExecute = true;
            else
                e.CanExecute = false;
        }

        public void Open_Executed()
        {
            this.Open();
        }


        #endregion save commands 

        /// <summary>
        /// Loads a file picked in a dialog and records its path in CompareVariables.FileName rather
        /// than DrawFileInfo, so the open drawing's name and title stay as they are. Returns null
        /// on cancel or on any error.
        /// </summary>
        private XElement LoadSerializedDataFromCompFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "PCC4 Controller Files (*.pcc4)|*.pcc4|All Files (*.*)|*.*"
            };

            if (openFileDialog.ShowDialog() == true)
                try
                {
                    CompareVariables.FileName = openFileDialog.FileName;
                    // 1F-8B-08 is the gzip header with the deflate method, which the save methods
                    // above produce. Files without it are read as uncompressed XML.
                    if (PCCIV_NodeManager.FileChecker.CheckSignature(openFileDialog.FileName, 3, "1F-8B-08"))
                    {
                        XElement returner;
                        using (Stream zip = File.Open(openFileDialog.FileName, FileMode.OpenOrCreate))
                        using (Stream str = new System.IO.Compression.GZipStream(zip, System.IO.Compression.CompressionMode.Decompress))
                            returner = XElement.Load(str);

                        return returner;
                    }
                    else
                        return XElement.Load(openFileDialog.FileName);
                }
                catch (Exception ex) { MessageBox.Show(ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error); }
            return null;
        }

        private XElement LoadSerializedDataFromFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "PCC4 Controller Files (*.pcc4)|*.pcc4|All Files (*.*)|*.*"
            };
            // The current name is kept so the outer catch can put it back.
            string openFileName = DrawFileInfo.FileName;
            if (openFileDialog.ShowDialog() == true)
                try
                {
                    // Set before reading. A failed read keeps the open design, so the catch puts
                    // its file name and title back.
                    DrawFileInfo.FileName = openFileDialog.FileName;
                    App.Instance.StartWindow.ChangeTitleBar();
                    if (PCCIV_NodeManager.FileChecker.CheckSignature(openFileDialog.FileName, 3, "1F-8B-08"))
                    {
                        // The first attempt opens the file with ReadWrite access and
                        // FileShare.None, so it fails while another process has the file open. Any
                        // exception here, including one from a damaged gzip stream, leads to a
                        // read-only retry after a notice. If the retry also throws, the outer
                        // catch handles it.
                        try
                        {
                            XElement returner;
                            using (FileStream tmp = File.Open(openFileDialog.FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                                returner = XElement.Load(new System.IO.Compression.GZipStream(tmp, System.IO.Compression.CompressionMode.Decompress));

                            return returner;
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(System.Windows.Application.Current.MainWindow, "Opening in Read Only.", "Opening in Read Only.", MessageBoxButton.OK, MessageBoxImage.Error);
                            XElement returner;
                            using (FileStream tmp = File.Open(openFileDialog.FileName, FileMode.OpenOrCreate, FileAccess.Read))
                                returner = XElement.Load(new System.IO.Compression.GZipStream(tmp, System.IO.Compression.CompressionMode.Decompress));
                            return returner;
                        }
                    }
                    else
                        return XElement.Load(openFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    DrawFileInfo.FileName = openFileName;
                    App.Instance.StartWindow.ChangeTitleBar();
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            return null;
        }

        /// <summary>
        /// Loads a drawing from a given path. A null path returns null without touching
        /// DrawFileInfo. Here FileName and the title bar are set before reading, and a failed read
        /// leaves that new name in place, since the catch only shows the error.
        /// </summary>
        private XElement LoadSerializedDataFromFile(string file)
        {
            if (file != null)
                try
                {
                    DrawFileInfo.FileName = file;
                    App.Instance.StartWindow.ChangeTitleBar();

                    if (PCCIV_NodeManager.FileChecker.CheckSignature(file, 3, "1F-8B-08"))
                    {
                        try
                        {
                            XElement returner;

                            // FileShare.Read lets other readers open the file while this handle is
                            // held, unlike the FileShare.None used by the dialog overload. A
                            // failure falls back to the same read-only retry.
                            using (FileStream tmp = File.Open(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
                                returner = XElement.Load(new System.IO.Compression.GZipStream(tmp, System.IO.Compression.CompressionMode.Decompress));

                            return returner;
                        }
                        catch (Exception)
                        {
                            MessageBox.Show(App.Current.MainWindow, "Opening in Read Only.", "Opening in Read Only.", MessageBoxButton.OK, MessageBoxImage.Error);
                            XElement returner;
                            using (FileStream tmp = File.Open(file, FileMode.OpenOrCreate, FileAccess.Read))
                                returner = XElement.Load(new System.IO.Compression.GZipStream(tmp, System.IO.Compression.CompressionMode.Decompress));
                            return returner;
                        }
                    }
                    else
                        return XElement.Load(file);
                }
                catch (Exception ex) { MessageBox.Show(App.Current.MainWindow, ex.StackTrace, ex.Message, MessageBoxButton.OK, MessageBoxImage.Error); }
            return null;
        }

    }
}
