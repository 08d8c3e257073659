using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.Printing;
using System.Windows.Media.Imaging;
using VelvaVio.View.DesignerCanvas;
using Xceed.Wpf.AvalonDock.Layout;
using VelvaVio.View;
using VelvaVio.ViewModel;
using Microsoft.Win32;

namespace VelvaVio
{
    /// <summary>
    /// This class clones a canvas, and prints it
    /// </summary>
    /// 

    public static class PrintClass
    {
        /// <summary>
        /// Selects every tab after the first in turn so each canvas is built and laid out, then
        /// selects the first tab again. With zero or one tab nothing happens.
        /// </summary>
        public static void PreloadTabs(LayoutDocumentPane tabControl)
        {
            if (tabControl.Children != null && tabControl.Children.Count > 1)
            {
                Action finalAction = () => { tabControl.Children.First().IsSelected = true; };
                for (int i = 1; i < tabControl.Children.Count; i++)
                {
                    CanvasDocument currentElement = tabControl.Children[i] as CanvasDocument;
                    currentElement.IsSelected = true;
                    currentElement.ForceGeometryUpdate();
                    Action emptyDelegate = delegate () { };
                    // Invoking an empty delegate at ContextIdle blocks until the dispatcher has
                    // run all queued work of higher priority, including layout and render for the
                    // tab just selected. Without it the next tab would be selected before this one
                    // is drawn.
                    tabControl.Dispatcher.Invoke(emptyDelegate, System.Windows.Threading.DispatcherPriority.ContextIdle);
                }
                finalAction();
            }
        }

        /// <summary>
        /// Chained form of the preload: each tab moves on to the next only after its
        /// IsActiveChanged fires, and onComplete runs after the last tab.
        /// </summary>
        static void PreloadTab(LayoutDocumentPane tabControl, CanvasDocument tabItem, Action onComplete = null)
        {
            // Set to null first so the lambda can refer to itself when it unsubscribes.
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                if (tabItem != tabControl.Children.Last())
                {

                    var index = tabControl.Children.IndexOf(tabItem) + 1;
                    var item = tabControl.Children[index] as CanvasDocument;
                    if (item != null)
                    {
                        PreloadTab(tabControl, item, onComplete);
                    }
                } else
                {
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                }
                // Unsubscribing keeps a later activation of this tab from starting the chain
                // again.
                tabItem.IsActiveChanged -= handler;
            };

            // The handler must be attached before IsSelected is set, or the event raised by that
            // selection is missed.
            tabItem.IsActiveChanged += handler;
            tabItem.IsSelected = true;
            Action deleg = delegate ()
            {
                tabItem.ForceGeometryUpdate();
            };
            tabControl.Dispatcher.Invoke(deleg, System.Windows.Threading.DispatcherPriority.Render);

        }





        /// <summary>
        /// Builds the report, sizes it to the printer's printable area and prints it. Nothing is
        /// printed if the dialog is cancelled.
        /// </summary>
        public static void PrintReport(PCCIV_NodeManager thisNodeManager)
        {
            //load in the report

            PrintReport newPrintReport = new PrintReport(thisNodeManager, 0);

            PrintDialog printDlg = new PrintDialog();

            if (printDlg.ShowDialog() == true)
            {
                newPrintReport.ThisDocument.PageHeight = printDlg.PrintableAreaHeight;
                newPrintReport.ThisDocument.PageWidth = printDlg.PrintableAreaWidth;
                newPrintReport.ThisDocument.PagePadding = new Thickness(25);
                newPrintReport.ThisDocument.ColumnGap = 0;
                // One column spans the page: width minus a zero gap minus 25 on each side, e.g. a
                // printable width of 816 gives 766.
                newPrintReport.ThisDocument.ColumnWidth = newPrintReport.ThisDocument.PageWidth
                                                    - newPrintReport.ThisDocument.ColumnGap
                                                    - newPrintReport.ThisDocument.PagePadding.Left
                                                    - newPrintReport.ThisDocument.PagePadding.Right;
                var namestring = "ToPrint";
                if (DrawFileInfo.FileName != null)
                {
                    namestring = System.IO.Path.GetFileName(DrawFileInfo.FileName);
                    // Strips the last five characters of the file name to form the job name. A
                    // name shorter than five characters throws ArgumentOutOfRangeException.
                    namestring = namestring.Remove(namestring.Length - 5, 5);
                }

                printDlg.PrintDocument(((IDocumentPaginatorSource)newPrintReport.ThisDocument).DocumentPaginator, namestring);

            }
        }

        /// <summary>
        /// Same steps as the overload above, for an FSCNodeManager.
        /// </summary>
        public static void PrintReport(FSCNodeManager thisNodeManager)
        {
            //load in the report

            PrintReport newPrintReport = new PrintReport(thisNodeManager, thisNodeManager.Nodes.Keys.First());

            PrintDialog printDlg = new PrintDialog();

            if (printDlg.ShowDialog() == true)
            {
                newPrintReport.ThisDocument.PageHeight = printDlg.PrintableAreaHeight;
                newPrintReport.ThisDocument.PageWidth = printDlg.PrintableAreaWidth;
                newPrintReport.ThisDocument.PagePadding = new Thickness(25);
                newPrintReport.ThisDocument.ColumnGap = 0;
                newPrintReport.ThisDocument.ColumnWidth = newPrintReport.ThisDocument.PageWidth
                                                    - newPrintReport.ThisDocument.ColumnGap
                                                    - newPrintReport.ThisDocument.PagePadding.Left
                                                    - newPrintReport.ThisDocument.PagePadding.Right;
                var namestring = "ToPrint";
                if (DrawFileInfo.FileName != null)
                {
                    namestring = System.IO.Path.GetFileName(DrawFileInfo.FileName);
                    namestring = namestring.Remove(namestring.Length - 5, 5);
                }

                printDlg.PrintDocument(((IDocumentPaginatorSource)newPrintReport.ThisDocument).DocumentPaginator, namestring);
            }
        }




        //New Method from https://stackoverflow.com/questions/46030045/how-do-i-get-text-wpf-visual-to-appear-clear-when-converted-to-png
        
        public static BitmapSource CreateBitmapFromVisual(Visual target, double dpiX, double dpiY)
        {
            if (target == null) return null;

            Rect bounds = VisualTreeHelper.GetContentBounds(target);

            // WPF units are 1/96 inch, so the pixel size scales by dpi/96. Content 800 wide gives
            // 1600 pixels at 192 dpi and stays 800 at 96 dpi.
            RenderTargetBitmap rtb = new RenderTargetBitmap((Int32)(bounds.Width * dpiX / 96.0), (Int32)(bounds.Height * dpiY / 96.0), dpiX, dpiY, PixelFormats.Pbgra32);
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext ctx = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(target);
                // Painting the target through a VisualBrush into a rectangle at the origin puts
                // its content bounds at the bitmap's top-left instead of at the target's own
                // offset.
                ctx.DrawRectangle(vb, null, new Rect(new Point(), bounds.Size));
            }

            rtb.Render(dv);
            return rtb;
        }
        
        /// <summary>
        /// Snapshots every canvas whose Page is not 0 into a PNG, places each image as one page of
        /// an XPS document, and converts that XPS to the PDF path the user picks. The PNG and XPS
        /// files stay in the PrintingTest folder afterwards. If the save dialog is cancelled,
        /// nothing is written.
        /// </summary>
        public static void ExportToPDF(List<DesignerCanvas> ExistingCanvas)
        {

            string pathString = System.IO.Path.Combine(App.Instance.CrashDirectory, "PrintingTest");
            string namestring = "";
            if (DrawFileInfo.FileName != null)
            {
                namestring = System.IO.Path.GetFileName(DrawFileInfo.FileName);
                namestring = namestring.Remove(namestring.Length - 5, 5);
            }
            if (!System.IO.File.Exists(pathString))
            {
                // CreateDirectory does nothing when the folder already exists.
                System.IO.Directory.CreateDirectory(pathString);
            }

            //paths of files to be created
            string outfileXPS = System.IO.Path.Combine(pathString, "myXpsFile_" + namestring + ".xps");
            string outfilePDF = System.IO.Path.Combine(pathString, "myPdfFile_" + namestring + ".pdf");

            FixedDocument myFixedDocument = new FixedDocument();
            // Forces a full collection, with finalizers run, before the new page bitmaps are made.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Files (*.pdf)|*.pdf|All Files (*.*)|*.*";

            if (namestring != null)
            {
                var strlist = namestring.Split('\\');
                saveFileDialog.FileName = strlist[strlist.Length - 1];
            }
            if (saveFileDialog.ShowDialog() == true)
            {
                outfilePDF = saveFileDialog.FileName;

                List<Image> ReportedImages = new List<Image>();
                for (int i = 0; i < ExistingCanvas.Count; i++)
                {
                    

                    // Canvases with Page 0 are left out of the output.
                    if (ExistingCanvas[i].canVMod.Page != 0)
                    {

                        //for some reason SelectedItems isn't working. You can clear it with his command, but if I move an object
                        //around it will still retain whatever I moved last time. It's only effect on the printout is a dotted line.
                        ExistingCanvas[i].SelectionService.ClearSelection();
                        ExistingCanvas[i].ForceGeometryUpdate();
                        
                        Border currentBorder = (Border)ExistingCanvas[i].Parent;
                        currentBorder.Margin = new Thickness(0,0,0,0);
                        currentBorder.ClipToBounds = true;
                        // The transparent canvas, white border and hidden adjoiners apply only to
                        // the snapshot. Each change is undone after the page is added, so the
                        // order must stay change, capture, restore.
                        ExistingCanvas[i].Background.Opacity = 0;
                        currentBorder.Background = Brushes.White;  // we have to do this to make it print out as normal lettering. It's the stupid alpha, or it will default to white with text Alpha.
                        ExistingCanvas[i].canVMod.hideAdjoiners(ExistingCanvas[i]);
                        // The canvas index is in the file name, so each canvas writes its own
                        // image.
                        string filename = "TestImage" + (i).ToString() + ".png";
                     
                        var pngEncoder = new PngBitmapEncoder();
                        pngEncoder.Frames.Add(BitmapFrame.Create(CreateBitmapFromVisual(currentBorder, 96, 96)));
                       
                        
                        using (var fileStream = System.IO.File.OpenWrite(pathString + "\\" + filename))
                        {
                            pngEncoder.Save(fileStream);
                        }
                        var reportImage = new BitmapImage();
                        reportImage.BeginInit();
                        // OnLoad reads the whole file during EndInit and releases it, so the file
                        // is not held open. Freeze then makes the image immutable.
                        reportImage.CacheOption = BitmapCacheOption.OnLoad;
                        reportImage.UriSource = new Uri(pathString + "\\" + filename);
                        reportImage.EndInit();
                        reportImage.Freeze();
                        // Create Drawing Visual and Context
                        DrawingVisual drawingVisual = new DrawingVisual();
                        DrawingContext drawingContext = drawingVisual.RenderOpen();

                        // Draw
                        drawingContext.DrawImage(reportImage, new Rect { Width = reportImage.Width, Height = reportImage.Height });

                        // Dispose of your DrawingContext in order to persist your DrawingVisual
                        drawingContext.Close();

                        // Create your new FixedPage ( and your UI page :D ) that'll contain your image
                        FixedPage page = new FixedPage { Background = Brushes.White, Width = reportImage.Width, Height = reportImage.Height };
                        Image p = new Image {Source = reportImage};
                        FixedPage.SetLeft(p, 0);
                        FixedPage.SetTop(p, 0);
                        page.Children.Add(p);

                        Size pageSize = new Size (reportImage.Width, reportImage.Height);
                        // Measure and Arrange at the image size lay the page out before it is
                        // written to the XPS.
                        page.Measure(pageSize);
                        page.Arrange(new Rect(new System.Windows.Point(), pageSize));
                        page.UpdateLayout();
                        // Each page overwrites this, so the paginator ends with the size of the
                        // last page added. Print uses that size to compute the scale.
                        myFixedDocument.DocumentPaginator.PageSize = pageSize;

                        // Finally add the page to the FixedDocument
                        PageContent pageContent = new PageContent();
                        ((System.Windows.Markup.IAddChild)pageContent).AddChild(page);
                        myFixedDocument.Pages.Add(pageContent);

                        ReportedImages.Add(p);





                        currentBorder.Margin = new Thickness(0, 0, 0, 0);
                        currentBorder.ClipToBounds = true;
                        ExistingCanvas[i].Background.Opacity = 1;
                        currentBorder.Background = Brushes.White;  // we have to do this to make it print out as normal lettering. It's the stupid alpha, or it will default top white with text Alpha
                        ExistingCanvas[i].canVMod.showAdjoiners(ExistingCanvas[i]);
                    }
                }

                // Write your FixedDocument to the XPS
                if (System.IO.File.Exists(outfileXPS))
                {
                    System.IO.File.Delete(outfileXPS);
                }
                XpsDocument document = new XpsDocument(outfileXPS, System.IO.FileAccess.Write);
                XpsDocument.CreateXpsDocumentWriter(document).Write(myFixedDocument);
                // The XPS must be closed before PdfSharp opens the same file for conversion.
                document.Close();

                foreach(Image R_Image in ReportedImages)
                {
                    // Clearing each source drops the Image's reference to its bitmap before the
                    // collection runs.
                    R_Image.Source = null;
                    GC.Collect();
                }

                using (PdfSharp.Xps.XpsModel.XpsDocument doc = PdfSharp.Xps.XpsModel.XpsDocument.Open(outfileXPS))
                {
                    PdfSharp.Xps.XpsConverter.Convert(doc, outfilePDF, 0);
                }
            }
        }



        /// <summary>
        /// Same snapshot steps as ExportToPDF, but the XPS is reopened for reading and sent to the
        /// printer, scaled to the chosen paper.
        /// </summary>
        public static void Print(List<DesignerCanvas> ExistingCanvas)
        {
            //This looks intimidating, but it takes each canvas, converts it into an image, declares a new XPS page with that image on it, and then adds it to a document.
            //We then save the document to "local connection XPS" format, then open it up at a later point to print it. We have our choice of Write and Read. The former is used
            //during the initial document save, the latter appears only to be used as we make the final pages for printing.

            string pathString = System.IO.Path.Combine(App.Instance.CrashDirectory, "PrintingTest");
            string namestring = "";
            if (DrawFileInfo.FileName != null)
            {
                namestring = System.IO.Path.GetFileName(DrawFileInfo.FileName);
                namestring = namestring.Remove(namestring.Length - 5, 5);
            }
            if (!System.IO.File.Exists(pathString))
            {
                System.IO.Directory.CreateDirectory(pathString);
            }

            //paths of files to be created
            string outfileXPS = System.IO.Path.Combine(pathString, "myXpsFile_" + namestring + ".xps");

            FixedDocument myFixedDocument = new FixedDocument();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            List<Image> ReportedImages = new List<Image>();
            for (int i = 0; i < ExistingCanvas.Count; i++)
            {


                if (ExistingCanvas[i].canVMod.Page != 0)
                {

                    //for some reason SelectedItems isn't working. You can clear it with his command, but if I move an object
                    //around it will still retain whatever I moved last time. It's only effect on the printout is a dotted line.
                    ExistingCanvas[i].SelectionService.ClearSelection();
                    ExistingCanvas[i].ForceGeometryUpdate();

                    Border currentBorder = (Border)ExistingCanvas[i].Parent;
                    currentBorder.Margin = new Thickness(0, 0, 0, 0);
                    currentBorder.ClipToBounds = true;
                    ExistingCanvas[i].Background.Opacity = 0;
                    currentBorder.Background = Brushes.White;  // we have to do this to make it print out as normal lettering. It's the stupid alpha, or it will default to white with text Alpha.
                    ExistingCanvas[i].canVMod.hideAdjoiners(ExistingCanvas[i]);
                    string filename = "TestImage" + (i).ToString() + ".png";




                    var pngEncoder = new PngBitmapEncoder();
                    pngEncoder.Frames.Add(BitmapFrame.Create(CreateBitmapFromVisual(currentBorder, 96, 96)));

                    using (var fileStream = System.IO.File.OpenWrite(pathString + "\\" + filename))
                    {
                        pngEncoder.Save(fileStream);
                    }
                    var reportImage = new BitmapImage();
                    reportImage.BeginInit();
                    reportImage.CacheOption = BitmapCacheOption.OnLoad;
                    reportImage.UriSource = new Uri(pathString + "\\" + filename);
                    reportImage.EndInit();
                    reportImage.Freeze();
                    // Create Drawing Visual and Context
                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext drawingContext = drawingVisual.RenderOpen();

                    // Draw
                    drawingContext.DrawImage(reportImage, new Rect { Width = reportImage.Width, Height = reportImage.Height });

                    // Dispose of your DrawingContext in order to persist your DrawingVisual
                    drawingContext.Close();

                    // Create your new FixedPage ( and your UI page :D ) that'll contain your image
                    FixedPage page = new FixedPage { Width = reportImage.Width, Height = reportImage.Height, Background = Brushes.White };
                    Image p = new Image { Source = reportImage };
                    FixedPage.SetLeft(p, 0);
                    FixedPage.SetTop(p, 0);
                    page.Children.Add(p);

                    Size pageSize = new Size(reportImage.Width, reportImage.Height);
                    page.Measure(pageSize);
                    page.Arrange(new Rect(new System.Windows.Point(), pageSize));
                    page.UpdateLayout();
                    myFixedDocument.DocumentPaginator.PageSize = pageSize;

                    // Finally add the page to the FixedDocument
                    PageContent pageContent = new PageContent();
                    ((System.Windows.Markup.IAddChild)pageContent).AddChild(page);
                    myFixedDocument.Pages.Add(pageContent);

                    ReportedImages.Add(p);





                    currentBorder.Margin = new Thickness(0, 0, 0, 0);
                    currentBorder.ClipToBounds = true;
                    ExistingCanvas[i].Background.Opacity = 1;
                    currentBorder.Background = Brushes.White;  // we have to do this to make it print out as normal lettering. It's the stupid alpha, or it will default top white with text Alpha
                    ExistingCanvas[i].canVMod.showAdjoiners(ExistingCanvas[i]);
                }
            }

            // Write your FixedDocument to the XPS
            if (System.IO.File.Exists(outfileXPS))
            {
                System.IO.File.Delete(outfileXPS);
            }
            XpsDocument document = new XpsDocument(outfileXPS, System.IO.FileAccess.Write);
            XpsDocument.CreateXpsDocumentWriter(document).Write(myFixedDocument);
            document.Close();

            foreach (Image R_Image in ReportedImages)
            {
                R_Image.Source = null;
                GC.Collect();
            }

            //let's print it


            document = new XpsDocument(outfileXPS, System.IO.FileAccess.Read);
            PrintDialog printDlg = new PrintDialog();

            if (printDlg.ShowDialog() == true)
            {

                DocumentPaginator paginator = document.GetFixedDocumentSequence().DocumentPaginator;

                // Must run before PrintDocument so the page size and scale are set when printing
                // starts.
                AdjustFlowDocumentToPage(paginator, printDlg.PrintTicket, myFixedDocument.DocumentPaginator);

                var printName = "ToPrint";
                if (DrawFileInfo.FileName != null)
                {
                    printName = System.IO.Path.GetFileName(DrawFileInfo.FileName);
                    printName = printName.Remove(printName.Length - 5, 5);
                }

                printDlg.PrintDocument(paginator, printName);
            }
            // Closing comes before the folder delete, or the XPS file is still open during it. The
            // delete removes the PNGs and the XPS whether or not the print dialog was confirmed.
            document.Close();
            System.IO.Directory.Delete(pathString, true);
             
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Sets the paper size on the first paginator and a whole-percent scale on the ticket,
        /// sized to the page held by the second paginator. The media width is compared with the
        /// page width: 816 by 1056 paper and a 1200 by 800 page give min(816/1200, 1056/800) =
        /// 0.68, so the factor is 68.
        /// </summary>
        public static void AdjustFlowDocumentToPage(DocumentPaginator documentPaginator, System.Printing.PrintTicket printTicket, DocumentPaginator secondPaginator)
        {
            // PageSize ends up as media width by media height. Both media sizes must have
            // values or .Value throws.
            double mediaWidth = printTicket.PageMediaSize.Width.Value;
            double mediaHeight = printTicket.PageMediaSize.Height.Value;
            double height = mediaHeight;
            double width = mediaWidth;
            double factor = Math.Min((width / secondPaginator.PageSize.Width), (height / secondPaginator.PageSize.Height));
            documentPaginator.PageSize = new Size(width, height);
            printTicket.PageScalingFactor = Convert.ToInt32(factor * 100);
            
        }
        }
}
