/*
 * Turns Modbus failures into message boxes, exports OIT tag data to CSV, prints the drawing pages,
 * and switches the examiner and watch window on and off for the NodeManager. Both Modbus error
 * paths release CommSem before showing their message, so a failed exchange frees the communication
 * semaphore. Export and printing read the node and canvas collections (Nodes, ExistingCanvas) and
 * take their default file names from DrawFileInfo.FileName. Printing renders each non-zero page to
 * a PNG in a temp folder, wraps the PNGs in an XPS file, prints that file and then deletes the
 * folder. A nested FileChecker compares a file's leading bytes against an expected hex string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using System.IO.Ports;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Diagnostics;
using System.Security.Permissions;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Windows.Input;
using System.Windows.Annotations;
using System.Windows.Annotations.Storage;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using System.Printing;
using System.Drawing.Printing;
using System.Windows.Resources;
using System.Data.OleDb;
using System.Timers;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using DraveZa.View;
using DraveZa.View.DesignerCanvas;
using DraveZa.Model;
using System.Windows.Media.Imaging;
using Modbus.Device;
using Modbus.Data;
using Xceed.Wpf.AvalonDock.Converters;
using DraveZa_Library;




namespace DraveZa
{
    public partial class NodeManager
    {
        /// <summary>
        /// Shows a message for a caught exception and returns true when the caller should treat the
        /// error as severe. The type test is an exact match, so a subclass of Modbus.SlaveException
        /// falls into the generic "Other Error" branch, which is always severe.
        /// </summary>
        private bool HandleModbusException(Exception ex)
        {
            // Stays false for slave code 5 and for any code not listed below; in those cases the
            // message is only the "Modbus says error: " prefix plus nothing else.
            bool errorSevere = false;
            
            if (ex.GetType() == typeof(Modbus.SlaveException))    // Modbus slave exception
            {
                // Released before the message box so the semaphore is not held while the modal
                // dialog waits for the user.
                CommSem.TryRelease();

                string message = "Modbus says error: ";
                // Case order has no effect; each listed code adds its own text. Every listed code
                // except 5 appends ExtraMessage on a new line and marks the error severe.
                switch (((Modbus.SlaveException)ex).SlaveExceptionCode)
                {
                    case 0:
                        message += "Connection Lost!\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 1:
                        message += "Illegal function!\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 2:
                        message += "Illegal data adress!\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 3:
                        message += "Illegal data value!\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 4:
                        message += "Slave device failure!\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 5:
                        // Code 5 is the only listed case that leaves errorSevere false and does
                        // not append ExtraMessage.
                        message += "Acknowledge!";
                        break;

                    case 10:
                        message += "Gateway path unavailable!\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 255:
                        message += "Slave timed out!\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true; 
                        break;

                    case 254:
                        message += "Connection is lost!\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 253:
                        message += "Not connected!\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    

                    case 15:
                        message += "Missing Config Init\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 16:
                        message += "Missing Config Packet\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 18:
                        message += "Missing Config Data\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 13:
                        message += "Invalid Config Write\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 14:
                        message += "Buffer Failure\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 17:
                        message += "CRC Mismatch\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 19:
                        message += "Add Tag Failed\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 20:
                        // Codes 20 through 23 also append a line saying the controller will revert
                        // to its last good configuration; codes 24 to 29 do not.
                        message += "A5 - Unknown message type\n" + ((Modbus.SlaveException)ex).ExtraMessage + "\nController will revert to the last good config.";
                        errorSevere = true;
                        break;

                    case 21:
                        message += "A5 - Failed to send message to M4\n" + ((Modbus.SlaveException)ex).ExtraMessage + "\nController will revert to the last good config.";
                        errorSevere = true;
                        break;

                    case 22:
                        message += "A5 - Failed to receive message from M4\n" + ((Modbus.SlaveException)ex).ExtraMessage + "\nController will revert to the last good config.";
                        errorSevere = true;
                        break;

                    case 23:
                        message += "A5 - M4 operation failure\n" + ((Modbus.SlaveException)ex).ExtraMessage + "\nController will revert to the last good config.";
                        errorSevere = true;
                        break;

                    case 24:
                        message += "A5 - Taglist full\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 25:
                        message += "A5 - Taglist other\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 26:
                        message += "A5 - failed to open file\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 27:
                        message += "A5 - failed to read file\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 28:
                        message += "A5 - failure other\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;

                    case 29:
                        message += "A5 - failure unimplemented\n" + ((Modbus.SlaveException)ex).ExtraMessage;
                        errorSevere = true;
                        break;
                       
                }
                // Modal over the main window, so the return value reaches the caller only after
                // the user closes the box.
                MessageBox.Show(Application.Current.MainWindow, message, "Modbus slave exception", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
            }
            else
            {
                // Any exception that is not exactly a SlaveException is reported with its message,
                // source and stack trace and counts as severe.
                errorSevere = true;
                MessageBox.Show(Application.Current.MainWindow, "Other Error \n" + ex.Message + "\n" + ex.Source + "\n" + ex.StackTrace, "_error", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
            }

            return errorSevere;
        }


        /* ------------ Modbus Exception Handeling ------------------*/
        private void MBmaster_OnException(ushort id, byte unit, byte function, byte exception)
        {
            {
                // Frees the communication semaphore first, the same step HandleModbusException
                // takes for slave exceptions.
                CommSem.TryRelease();
                
                string message = "Modbus says error: ";
                // Only the exception code is used; id, unit and function are ignored. Unlike
                // HandleModbusException, no severity is returned and no extra text is appended,
                // and an unlisted code shows just the prefix.
                switch (exception)
                {
                    case 1:
                        message += "Illegal function!";
                        break;
                    case 2:
                        message += "Illegal data adress!";
                        break;
                    case 3:
                        message += "Illegal data value!";
                        break;
                    case 4:
                        message += "Slave device failure!";
                        break;
                    case 5:
                        message += "Acknowledge!";
                        break;
                    case 10:
                        message += "Gateway path unavailable!";
                        break;
                    case 255:
                        message += "Slave timed out!";
                        break;
                    case 254:
                        message += "Connection is lost!";
                        break;
                    case 253:
                        message += "Not connected!";
                        break;

                    case 15:
                        message += "Missing Config Init";
                        break;
                    case 16:
                        message += "Missing Config Packet";
                        break;
                    case 18:
                        message += "Missing Config Data";
                        break;
                    case 13:
                        message += "Invalid Config Write";
                        break;
                    case 14:
                        message += "Buffer Failure";
                        break;
                    case 17:
                        message += "CRC Mismatch";
                        break;
                    case 19:
                        message += "Add Tag Failed";
                        break;

                    case 20:
                        message += "A5 - Unknown message type";
                        break;
                    case 21:
                        message += "A5 - Failed to send message from M4";
                        break;
                    case 22:
                        message += "A5 - Failed to receive message from M4";
                        break;
                    case 23:
                        message += "A5 - M4 operation failure";
                        break;
                    case 24:
                        message += "A5 - Taglist full";
                        break;
                    case 25:
                        message += "A5 - Taglist other";
                        break;
                    case 26:
                        message += "A5 - failed to open file";
                        break;
                    case 27:
                        message += "A5 - failed to read file";
                        break;
                    case 28:
                        message += "A5 - failure other";
                        break;
                    case 29:
                        message += "A5 - failure unimplemented";
                        break;
                }
                MessageBox.Show(Application.Current.MainWindow, message, "Modbus slave exception");
            }
        }
        /// <summary>
        /// Writes newvalue into input slot initemNumber of every block whose blockNumber equals
        /// inBlockNumber, on every page of the given node except page 0. A null newvalue changes
        /// nothing.
        /// </summary>
        public void importParameter(int NodeNumber, int inBlockNumber, int initemNumber, string newvalue)
        {
            foreach (int PageNo in Nodes[NodeNumber].NodePages.Keys)
            {
                // Page 0 is skipped here, as it is in Print.
                if (PageNo != 0)
                {
                    DesignerCanvas canvas = Nodes[NodeNumber].NodePages[PageNo];
      
                    // The loop runs over a copied list of the canvas's DesignerItem children
                    // rather than over the live Children collection.
                    List<DesignerItem> AllDIToTest = new List<DesignerItem>();
                    
                    foreach (DesignerItem item in canvas.Children.OfType<DesignerItem>())
                    {
                        AllDIToTest.Add(item);
                    }
                    
                    foreach (DesignerItem di in AllDIToTest)
                    {
                        if (di.itemType == "Block")
                        {
                            // Assumes any item typed "Block" carries a BlockVM as its Content; any
                            // other content makes this cast throw.
                            DraveZa.ViewModel.BlockVM blk = (DraveZa.ViewModel.BlockVM)(di.Content);
                            if (newvalue != null)
                            {

                                // No early exit, so duplicate block numbers across pages are all
                                // updated.
                                if (blk.blockNumber == inBlockNumber)
                                {
                                    blk.Inputs[initemNumber].Value = newvalue.ToString();
                                    // Refreshes the block's displayed text after its input value
                                    // has changed.
                                    blk.changeTextBlock();
                                }
                            }

                        }
                    }
                }
            }
        }


        /*----------------------- OIT Tag output  ---------------------------*/
        public void exportOitTags()
        {
            // Asks for a device name first. If the dialog is cancelled, Nodes[0] keeps its earlier
            // DeviceName, and the export still goes ahead with it.
            RenameScreen newwindowRen = new RenameScreen("Device Name");

            var newStart = newwindowRen.ShowDialog();

            if (newStart == true)
            {
                Nodes[0].DeviceName = newwindowRen.Comment.Text;
            }

            // Default name used when no drawing file is open; tempdir then stays empty and the
            // dialog picks its own starting folder.
            string tempfilename = "ExportedOITTagData.csv";
            string tempdir = "";

            if (DrawFileInfo.FileName != null)
            {
                tempfilename = Path.GetFileName(DrawFileInfo.FileName);
                if (tempfilename.Contains('.'))
                {
                    // Cuts from the first dot onward, so "Plant.v2.drz" becomes "Plant" and then
                    // "Plant_OIT.csv".
                    tempfilename = tempfilename.Remove(tempfilename.IndexOf('.'), tempfilename.Length - tempfilename.IndexOf('.'));
                }
                tempfilename = tempfilename + "_OIT.csv";

                // Folder is the open file's path minus its last backslash segment, e.g.
                // "C:\Work\Plant.drz" gives "C:\Work".
                string[] temp = DrawFileInfo.FileName.Split('\\');
                string[] temp2 = new string[temp.Length - 1];
                for (int i = 0; i < temp2.Length; i++)
                {
                    temp2[i] = temp[i];
                }
                tempdir = string.Join("\\", temp2);
            }            

            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.DefaultExt = ".csv";
            saveFileDialog.Filter = "CSV Documents (.csv)|*.csv";
            saveFileDialog.FileName = tempfilename;
            saveFileDialog.InitialDirectory = tempdir;

            // if not file open, show default filename and directory with .csv

            var result = saveFileDialog.ShowDialog();


            if (result == true)
            {
                try
                {
                    // The Modbus lists are rebuilt before a new TagList is built from this
                    // manager, and the TagList is made only after the user confirms a file name.
                    MDBList.createModbuslists();
                    TagList tlist = new TagList(this);

                    
                    // The file is written only when every tag name is unique; otherwise
                    // checkTagNames has already shown which name repeats.
                    if (checkTagNames(tlist))
                    {
                        tlist.ExportDataTagList(saveFileDialog.FileName, Nodes[0].DeviceName);
                    }
                    
                    
                }
                catch (Exception ex)
                {
                    // Any failure while building or writing the list is reported here and not
                    // rethrown.
                    MessageBox.Show(Application.Current.MainWindow, "Export Tag Data Failed\n\n" + ex.Message + "\n" + ex.Source + "\n" + ex.Data + "\n" + ex.StackTrace, "Error", MessageBoxButton.OK);
                }
            }
        }
        /*---------------------         -------------------------*/
        public bool checkTagNames(TagList dTList)
        {
            // A single name list is shared by both loops, so a data tag and an alarm tag with the
            // same DisplayName also count as a repeat. Null entries are skipped.
            List<string> names = new List<string>();
            bool noBadTags = true;
            foreach (Tag t in dTList.dTList)
            {
                if (t != null)
                {
                    if (!names.Contains(t.DisplayName))
                    {
                        names.Add(t.DisplayName);
                        // Reset on every new name, so after the loop the flag reflects only
                        // whether a break happened.
                        noBadTags = true;
                    }
                    else
                    {
                        noBadTags = false;
                        MessageBox.Show(Application.Current.MainWindow, "The Tag name \"" + t.DisplayName + 
                                       "\" is used more then once.  All tags must have a unique name before writing",
                                       "Repeated Tag", MessageBoxButton.OK);

                        // Stops at the first repeat, so only one duplicate name is reported per
                        // call.
                        break;
                    }
                }
            }
            // The alarm-tag loop is skipped once a data-tag repeat is found.
            if (!noBadTags)
            {
                return false;
            }
            foreach (Tag t in dTList.aTList)
            {
                if (t != null)
                {
                    if (!names.Contains(t.DisplayName))
                    {
                        names.Add(t.DisplayName);
                        noBadTags = true;
                    }
                    else
                    {
                        noBadTags = false;
                        MessageBox.Show(Application.Current.MainWindow, "The Tag name \"" + t.DisplayName + "\" is used more then once.  All tags, including Alarm tags,  must have a unique name before writing",
                                         "Repeated Tag", MessageBoxButton.OK); 
                        break;
                    }
                }
            }
            // True when both lists were scanned with no repeat, including when both are empty.
            return noBadTags;
        }
        /*---------------------         -------------------------*/
        
        internal void Print_Enabled(object sender, CanExecuteRoutedEventArgs e)
        {
            // The print command is enabled only while at least one node exists.
            if (Nodes.Count > 0)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }


        }
        
        /*--------------------          PRINTING STUFF       -------------------*/

        
        public static void PreloadTabs(LayoutDocumentPane tabControl)
        {
            // With one tab or none there is nothing to preload, and the current selection is left
            // alone.
            if(tabControl.Children != null && tabControl.Children.Count > 1)
            {
                Action onCompleteMethod = new Action(() => { tabControl.Children.First().IsSelected = true; } );
                // Starts at index 1; each later tab is selected in turn and its geometry forced,
                // so its content is laid out before printing. Every tab from index 1 must be a
                // CanvasDocument, or the null cast result throws on the next line.
                for (int i = 1; i < tabControl.Children.Count; i++)
                {
                    CanvasDocument item = tabControl.Children[i] as CanvasDocument;
                    item.IsSelected = true;
                    item.ForceGeometryUpdate();
                    Action s = new Action(() => {  });
                    // Invoking an empty action at ContextIdle blocks until the dispatcher has
                    // handled everything of higher priority, which lets layout and render finish
                    // for this tab before the next is selected.
                    tabControl.Dispatcher.Invoke(s, System.Windows.Threading.DispatcherPriority.ContextIdle);
                }
                // Returns the selection to the first tab once all others have been visited.
                onCompleteMethod();
            }
        }
        /// <summary>
        /// Recursive, event-driven form of tab preloading. Each tab's IsActiveChanged handler
        /// starts preloading the next tab, and the last tab calls onComplete.
        /// </summary>
        private static void PreloadTab(LayoutDocumentPane tabControl, CanvasDocument tabItem, Action onComplete = null)
        {

            EventHandler handler = null;
            handler = (sender, e) =>
            {
                // Compares against the pane's last child; for a tab that is not last, the next
                // index is used, and a non-CanvasDocument there ends the chain without calling
                // onComplete.
                if (tabItem != tabControl.Children.Last())
                {
                    // preload the next tab in the TabControl by triggering the
                    // IsSelected property via the dispatcher with a lower priority
                    var index = tabControl.Children.IndexOf(tabItem) + 1;
                    CanvasDocument nextTab = tabControl.Children[index] as CanvasDocument;
                    if (nextTab != null)
                    {
                        PreloadTab(tabControl, nextTab, onComplete);
                    }
                }
                else if (onComplete != null)
                {
                    onComplete();
                }
                // The handler removes itself, so each tab triggers the chain step only once.
                tabItem.IsActiveChanged -= handler;
            };
            // Subscribed before IsSelected is set so the activation caused by selecting is caught.
            tabItem.IsActiveChanged += handler;
            tabItem.IsSelected = true;
            Action a = new Action(() => { tabItem.ForceGeometryUpdate(); });
            // Runs the geometry update synchronously at Render priority after selection has been
            // queued.
            tabControl.Dispatcher.Invoke(a, System.Windows.Threading.DispatcherPriority.Render);
        }
        public void PrintReport()
        {
            // Builds the report document for node index 0 before the dialog is shown, even if the
            // user then cancels.
            PrintReport printreport = new PrintReport(this, 0);
            
            
            PrintDialog printDialog = new PrintDialog();
            var open = printDialog.ShowDialog();
            if (open == true)
            {
                printreport.ThisDocument.PageHeight = printDialog.PrintableAreaHeight;
                printreport.ThisDocument.PageWidth = printDialog.PrintableAreaWidth;
                printreport.ThisDocument.PagePadding = new Thickness(25);
                printreport.ThisDocument.ColumnGap = 0;
                // One column spanning the printable width minus padding, e.g. 768 − 0 − 25 − 25 =
                // 718, so the flow document is not split into columns.
                printreport.ThisDocument.ColumnWidth = printreport.ThisDocument.PageWidth - printreport.ThisDocument.ColumnGap - printreport.ThisDocument.PagePadding.Left - printreport.ThisDocument.PagePadding.Right;

                string TempFileName = "ToPrint";

                if (DrawFileInfo.FileName != null)
                {
                    TempFileName = Path.GetFileName(DrawFileInfo.FileName);
                    // Drops the last five characters, e.g. "Line1.abcd" becomes "Line1"; the name
                    // must be at least five characters long.
                    TempFileName = TempFileName.Remove(TempFileName.Length - 5, 5);
                }

                printDialog.PrintDocument(((IDocumentPaginatorSource)printreport.ThisDocument).DocumentPaginator, TempFileName);
            }
        }
        /// <summary>
        /// Renders a visual into a bitmap at the given DPI; returns null for a null target.
        /// </summary>
        public static BitmapSource CreateBitmapFromVisual(Visual target, double dpiX, double dpiY)
        {
            if (target == null)
                return null;

            Rect bounds = VisualTreeHelper.GetContentBounds(target);

            // Pixel size scales the bounds from 96 DPI units, e.g. 500×300 at 192 DPI gives
            // 1000×600 pixels.
            RenderTargetBitmap rtb = new RenderTargetBitmap(
                (int)(bounds.Width * dpiX / 96.0),
                (int)(bounds.Height * dpiY / 96.0),
                dpiX,
                dpiY,
                PixelFormats.Pbgra32);

            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext ctx = dv.RenderOpen())
            {
                // Painting through a VisualBrush into a rectangle at the origin places the content
                // at the bitmap's top-left corner, whatever offset the content bounds had.
                var vb = new VisualBrush(target);
                ctx.DrawRectangle(vb, null, new Rect(new Point(), bounds.Size));
            }

            rtb.Render(dv);
            return rtb;
        }
        /// <summary>
        /// Prints every canvas except page 0, one image per page, by way of a temporary XPS file.
        /// The temp folder and all its files are deleted at the end, once the document has been
        /// printed or the print dialog cancelled.
        /// </summary>
        public void Print(object sender, ExecutedRoutedEventArgs e)
        {
            string tempFolder = Path.Combine(App.Instance.TempDirectory, "PrintingTest");
            string TempFileName = "";

            if (DrawFileInfo.FileName != null)
            {
                TempFileName = Path.GetFileName(DrawFileInfo.FileName);
                TempFileName = TempFileName.Remove(TempFileName.Length - 5, 5);
            }

            // CreateDirectory does nothing when the folder already exists, so this path is safe to
            // run again.
            if (!File.Exists(tempFolder))
            {
                Directory.CreateDirectory(tempFolder);
            }
            string xpsFileName = System.IO.Path.Combine(tempFolder, "myXpsFile_" + TempFileName + ".xps");

            FixedDocument FixedDoc = new FixedDocument();

            // Collecting twice around the finalizer wait frees any bitmaps and file handles left
            // from earlier runs before new images are written.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            List<System.Windows.Controls.Image> delimgs = new List<System.Windows.Controls.Image>();
            for (int i = 0; i < ExistingCanvas.Count; i++)
            {
                // Page 0 is left out of the printout.
                if (ExistingCanvas[i].canVMod.Page != 0)
                {
                    // Selection marks, the canvas's own background and the adjoiners are removed
                    // or hidden so they do not appear in the captured image; all of these except
                    // the selection are restored after capture.
                    ExistingCanvas[i].SelectionService.ClearSelection();
                    ExistingCanvas[i].ForceGeometryUpdate();
                    // Requires each canvas to sit directly inside a Border; the border is what
                    // gets rendered, with a white background.
                    Border canvasBorder = (Border)(ExistingCanvas[i].Parent);
                    canvasBorder.Margin = new Thickness(0, 0, 0, 0);
                    canvasBorder.ClipToBounds = true;
                    ExistingCanvas[i].Background.Opacity = 0;
                    canvasBorder.Background = System.Windows.Media.Brushes.White;
                    ExistingCanvas[i].canVMod.hideAdjoiners(ExistingCanvas[i]);

                    // Named by loop index, so each canvas gets its own file in the temp folder.
                    string imageName = "TestImage" + i + ".png";

                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(CreateBitmapFromVisual(canvasBorder, 96, 96)));

                    using (var stream = File.OpenWrite(tempFolder + "\\" + imageName))
                    {
                        encoder.Save(stream);
                    }

                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad reads the whole file into memory at EndInit and does not keep the PNG
                    // open, which lets the folder be deleted later.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.UriSource = new Uri(tempFolder + "\\" + imageName);
                    bitmap.EndInit();
                    // Freezing makes the bitmap read-only and shareable with the XPS writer.
                    bitmap.Freeze();


                    // The drawing context is opened and closed but the drawing visual is never
                    // added to the page; the page content is the Image below.
                    var drawingVisual = new DrawingVisual();
                    var ctx = drawingVisual.RenderOpen();
                    ctx.DrawImage(bitmap, new Rect { Width = bitmap.Width, Height = bitmap.Height });
                    ctx.Close();

                    var page = new FixedPage { Background = System.Windows.Media.Brushes.White, Width = bitmap.Width, Height = bitmap.Height };

                    var image = new System.Windows.Controls.Image { Source = bitmap };
                    FixedPage.SetLeft(image, 0);
                    FixedPage.SetTop(image, 0);
                    page.Children.Add(image);

                    var size = new System.Windows.Size(bitmap.Width, bitmap.Height);
                    page.Measure(size);
                    page.Arrange(new Rect(new Point(), size));
                    page.UpdateLayout();

                    // Set on every pass, so the paginator ends up with the size of the last
                    // captured page.
                    FixedDoc.DocumentPaginator.PageSize = size;
                    var pageContent = new PageContent();
                    ((IAddChild)pageContent).AddChild(page);
                    FixedDoc.Pages.Add(pageContent);

                    // Kept so that each image source can be released after the XPS is written.
                    delimgs.Add(image);

                    canvasBorder.Margin = new Thickness(0, 0, 0, 0);
                    canvasBorder.ClipToBounds = true;
                    ExistingCanvas[i].Background.Opacity = 1;
                    canvasBorder.Background = System.Windows.Media.Brushes.White;
                    ExistingCanvas[i].canVMod.showAdjoiners(ExistingCanvas[i]);
                }
            }
            // Writes all fixed pages at once, then closes the file before it is reopened for
            // reading.
            XpsDocument xpsDocument = new XpsDocument(xpsFileName, FileAccess.Write);
            XpsDocument.CreateXpsDocumentWriter(xpsDocument).Write(FixedDoc);
            xpsDocument.Close();

            foreach (System.Windows.Controls.Image image in delimgs)
            {
                // Dropping each source lets the collector free the decoded bitmaps.
                image.Source = null;
                GC.Collect();

            }
                

            // Reopened read-only; the document is printed from this file rather than from FixedDoc
            // directly.
            xpsDocument = new XpsDocument(xpsFileName, FileAccess.Read);
            PrintDialog printDialog = new PrintDialog();

            var printb = printDialog.ShowDialog();
            if (printb == true)
            {
                DocumentPaginator dp = xpsDocument.GetFixedDocumentSequence().DocumentPaginator;
                // Sets the paginator's page size to the chosen media size and a scaling factor on
                // the ticket, based on the last captured page size.
                AdjustFlowDocumentToPage(dp, printDialog.PrintTicket, FixedDoc.DocumentPaginator);

                string printName = "ToPrint";

                if (DrawFileInfo.FileName != null)
                {
                    printName = Path.GetFileName(DrawFileInfo.FileName);
                    printName = printName.Remove(printName.Length - 5, 5);
                }

                printDialog.PrintDocument(dp, printName);
            }
            // Closed whether or not the user printed, so the folder can be removed right after.
            xpsDocument.Close();
            Directory.Delete(tempFolder, true);

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Sizes the paginator to the ticket's media and stores a percentage scale on the ticket.
        /// The media width and height must be set on the ticket or the casts throw.
        /// </summary>
        public static void AdjustFlowDocumentToPage(System.Windows.Documents.DocumentPaginator documentPaginator, System.Printing.PrintTicket printQueue, System.Windows.Documents.DocumentPaginator secondPaginator)
        {
            var ticket = printQueue;
            double width = (double)ticket.PageMediaSize.Width;
            double height = (double)ticket.PageMediaSize.Height;

            double pageWidth = width;
            double pageHeight = height;


            // Media height is compared with the page width and media width with the page height.
            // For example, media 816×1056 and a page of 1200×800 give min(1056/1200, 816/800) =
            // min(0.88, 1.02) = 0.88.
            double scale = Math.Min(height / secondPaginator.PageSize.Width, width / secondPaginator.PageSize.Height);


            documentPaginator.PageSize = new Size(pageWidth, pageHeight);
            // Stored as a whole percent, so 0.88 becomes 88.
            ticket.PageScalingFactor = Convert.ToInt32(scale * 100);
        }
        /*--------------------         END PRINT           -------------------*/

        public void colorOffpages()
        {
            // Recolours the off-page connectors across all existing canvases.
            offpageconnectors.colorAllOffpages(ExistingCanvas);
        }

        /// <summary>
        /// Starts, stops or restarts the examiner each time it is called, and does nothing while
        /// there are no nodes.
        /// </summary>
        public void enterExamineMode()
        {


            if (Nodes.Count > 0)
            {
                if (newEx == null)
                {
                    newEx = new Examiner(this);
                    newEx.startExaminer();
                }
                else
                {
                    // An examiner that is still reading is stopped and cleared; one that has
                    // stopped reading is replaced by a new one that starts again.
                    if (newEx.continueReading == true)
                    {
                        newEx.endExaminer();
                        newEx = null;
                    }
                    else
                    {
                        newEx.endExaminer();
                        newEx = null;
                        newEx = new Examiner(this);
                        newEx.startExaminer();
                    }
                }
            }
        }

        public void togglecloseOffpagesMode()
        {
            closeOffpagesMode = !closeOffpagesMode;
        }

        /// <summary>
        /// Shuts down the examiner and hides the watch window, clearing their active flags; each
        /// step runs only if that part is currently active.
        /// </summary>
        public void closeExandWW()
        {
            if(newEx != null)
            {
                EXActive = false;
                newEx.endExaminer();
                newEx = null;
            }
            if (WWActive == true)
            {
                WWActive = false;
                ActiveWatchWindow.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// True whenever an examiner instance exists, whether or not it is reading.
        /// </summary>
        internal bool checkForExaminer()
        {
            if (newEx != null)
                return true;
            return false;
        }

        /// <summary>
        /// Builds a new dock pane on each call and adds it to the start window's right pane group.
        /// </summary>
        internal void showWatchWindow()
        {
            Xceed.Wpf.AvalonDock.Layout.LayoutAnchorablePane watchPane = new Xceed.Wpf.AvalonDock.Layout.LayoutAnchorablePane();
            Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable watchAnchorable = new Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable();
            watchAnchorable.Title = "Watch Window";
            watchAnchorable.Content = ActiveWatchWindow;
            watchPane.Children.Add(watchAnchorable);
            watchPane.DockWidth = System.Windows.GridLength.Auto;

            App.Instance.StartWindow.RPaneGroup.Children.Add(watchPane);
        }
        
        /// <summary>
        /// The dock pane is built only while the backing field _activewatchwindow is null; wwPane
        /// and wwAnc are then reused by later calls. The anchorable is shown again if its pane is
        /// hidden, and the items are added to the watch window.
        /// </summary>
        internal void addToWatchWindow(List<Object> itemsTosend)
        {
            if(_activewatchwindow == null)
            {
                
                wwPane = new Xceed.Wpf.AvalonDock.Layout.LayoutAnchorablePane();
                wwAnc = new Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable();
                wwAnc.Title = "Watch Window";
                wwAnc.Content = ActiveWatchWindow;
                wwPane.Children.Add(wwAnc);
                wwPane.DockWidth = System.Windows.GridLength.Auto;

                App.Instance.StartWindow.RPaneGroup.Children.Add(wwPane);
            }
            if (wwPane.IsVisible == false)
            {
                wwAnc.Show();
            }
            ActiveWatchWindow.AddWatch(itemsTosend);

        }

        public void resolveOffpages()
        {
            // Resolves off-page connections across all canvases, passing false as the second
            // argument.
            offpageconnectors.resolveOffpageConnections(ExistingCanvas, false);
        }
        /// <summary>
        /// Static helper for checking a file's leading bytes.
        /// </summary>
        public static class FileChecker
        {
            /// <summary>
            /// Check whether the start of the file matches the provided signature
            /// </summary>
            public static bool CheckSignature(string filepath, int signatureSize, string expectedSignature)
            {
                // An empty path or empty expected signature throws ArgumentException before the
                // file is opened.
                if (string.IsNullOrEmpty(filepath))
                {
                    throw new ArgumentException("Must specify a filepath");
                }

                if (string.IsNullOrEmpty(expectedSignature))
                {
                    throw new ArgumentException("Must specify a value for the expected file signature");
                }

                // FileShare.ReadWrite lets the file be opened even while another handle has it
                // open for writing.
                using (FileStream fs = new FileStream(filepath,
                                                      FileMode.Open, FileAccess.Read,
                                                       FileShare.ReadWrite))
                {
                    // A file shorter than the signature cannot match and returns false.
                    if (fs.Length < signatureSize)
                    {
                        return false;
                    }

                    byte[] signature = new byte[signatureSize];
                    int bytesRequired = signatureSize;
                    int index = 0;
                    // Loops because Read may return fewer bytes than asked for; the length check
                    // above means enough bytes exist.
                    while (bytesRequired > 0)
                    {
                        int bytesRead = fs.Read(signature, index, bytesRequired);
                        bytesRequired -= bytesRead;
                        index += bytesRead;
                    }
                    // Gives uppercase hex pairs joined by hyphens, e.g. bytes 0x50 0x4B become
                    // "50-4B", so expectedSignature must use that exact format.
                    string actualSignature = BitConverter.ToString(signature);

                    if (actualSignature == expectedSignature)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Value type of five integer fields; copying it copies all five.
        /// </summary>
        private struct DisplayChannelParams
        {
            public int ChannelNum;
            public int DecPtParamNum;
            public int ZeroParamNum;
            public int SpanParamNum;
            public int MessageOffset;
        }
    }
}
