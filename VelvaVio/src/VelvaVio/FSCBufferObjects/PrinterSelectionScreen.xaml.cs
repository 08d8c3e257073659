/*
 * A print dialog prints every designer canvas page as a grayscale XPS batch to a chosen printer
 * and page size. The constructor lists local and connected print queues for the printer list, and
 * the size list takes the sizes the chosen queue supports. The print button checks the selections,
 * writes the queue's user print ticket and walks every page of every node. Each page's border is
 * detached from its zoom control, restyled for paper, scaled into a margin container and written.
 * Then its parent, transform and editor styling are put back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.ObjectModel;


using System.Windows.Xps;
using System.Printing;
using Microsoft.Win32;
using System.Windows.Xps.Packaging;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.View;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Interaction logic for PrinterSelectionScreen.xaml
    /// </summary>
    public partial class PrinterSelectionScreen : Window
    {
        private FSCNodeManager ndman;
        private App bas = App.Instance;


        public PrinterSelectionScreen()
        {
            App app = App.Instance;
            ndman = app.FSCNodeManager;
            // Filled before InitializeComponent because Printers raises no change notification, so
            // the XAML must find the value already set.
            _Printers = new PrintServer().GetPrintQueues(new EnumeratedPrintQueueTypes[] { EnumeratedPrintQueueTypes.Local,EnumeratedPrintQueueTypes.Connections });
            this.InitializeComponent();
        }
        
        private System.Windows.Controls.PrintDialog printDialog = new System.Windows.Controls.PrintDialog();

        private PrintQueueCollection _Printers;
        public PrintQueueCollection Printers
        {
            get
            {
                return _Printers;
            }
        }

        private bool isLandscape = false;

        /// <summary>
        /// Wraps the border in a ContainerVisual and shrinks it to leave a 0.25-inch (24-unit)
        /// margin on each side. For a width of 816 units, scaleX = (816 - 48) / 816 ≈ 0.941, and
        /// content starts 24 units in.
        /// </summary>
        private ContainerVisual ScaleVisual(Border dc, PrintQueue printQueue)
        {
            const double dpi = 96;
            const double marginInInch = 0.25;

            const double marginX = marginInInch * dpi;
            const double marginY = marginInInch * dpi;

            ContainerVisual result = new ContainerVisual();

            PrintTicket printTicket = printQueue.UserPrintTicket;

            // Reads the user print ticket's media size in WPF units (1/96 inch), so Button_Click
            // must set that ticket first; Value throws if the ticket has no width.
            double pixelWidth = printTicket.PageMediaSize.Width.Value;
            double pixelHeight = printTicket.PageMediaSize.Height.Value;

            double scaleX = (pixelWidth - marginX * 2) / pixelWidth;
            double scaleY = (pixelHeight - marginY * 2) / pixelHeight;
            result.Children.Add(dc);
            result.Transform = new MatrixTransform(scaleX, 0,0, scaleY, marginX, marginY);
                      
            return result;

        }

        /// <summary>
        /// Measures the element inside a Viewbox with unlimited space, then arranges it at its
        /// desired size.
        /// </summary>
        private static void ArrangeElement(UIElement element)
        {
            Viewbox viewbox = new Viewbox { Child = element };
            viewbox.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            viewbox.Arrange(new Rect(viewbox.DesiredSize));
            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PrintQueue selectedPrintQueue = _PrinterList.SelectedItem as PrintQueue;
            if (selectedPrintQueue == null)
            {
                MessageBox.Show("Please select a printer.");
                return;
            }
            PageMediaSize selectedPageSize = _SizeList.SelectedItem as PageMediaSize;
            if (selectedPageSize == null)
            {
                MessageBox.Show("Please select a page size.");
                return;
            }
            // The ticket changes below are read later by ScaleVisual and GetPrintCapabilities, so
            // they must come before the loop.
            selectedPrintQueue.UserPrintTicket.PageMediaSize = selectedPageSize;
                //Declare Output Color as black and white
                selectedPrintQueue.UserPrintTicket.OutputColor = OutputColor.Grayscale;
                // Declare Orientation as Landscape so that designs that are too wide can be printed
                selectedPrintQueue.UserPrintTicket.PageOrientation = PageOrientation.Landscape;

                XpsDocumentWriter xpsWriter = PrintQueue.CreateXpsDocumentWriter(selectedPrintQueue);
                // This is the prefered way to print a doccument. This lets you print mult-page docs 
                VisualsToXpsDocument visualsCollator = (VisualsToXpsDocument)xpsWriter.CreateVisualsCollator();
                // Each Write between BeginBatchWrite and EndBatchWrite adds one page to a single
                // print job; the early returns above come before any batch is opened.
                visualsCollator.BeginBatchWrite();
                ObservableCollection<DesignerCanvas> canvas_list = new ObservableCollection<DesignerCanvas>();
                foreach (int nodeAdr in ndman.Nodes.Keys)
                    foreach (int pgAdr in ndman.Nodes[nodeAdr].NodePages.Keys)
                    {
                        DesignerCanvas child = ndman.Nodes[nodeAdr].NodePages[pgAdr];
                        // Make sure that all components are at default state (nothing selected) and all required component updates are finished
                        child.SelectionService.ClearSelection();
                        // The page is printed as it is now drawn, so selection marks and pending
                        // geometry must be gone first.
                        child.ForceGeometryUpdate();
                        // Bounds are set, since we want to pring borders
                        Border border = (Border)child.Parent;
                        border.Margin = new Thickness(0, 0, 0, 0);
                        border.ClipToBounds = true;
                    child.Background.Opacity = 0;
                     border.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                    
                    // If design is taller than it is wide, print in Portrait instead of Landscape
                       if (child.MaxWidth < child.MaxHeight)
                     {
                                  selectedPrintQueue.UserPrintTicket.PageOrientation = PageOrientation.Portrait;
                        }
                       else
                       {
                                   selectedPrintQueue.UserPrintTicket.PageOrientation = PageOrientation.Landscape;
                         }
                    // Change the parent of the border itself and the old Container
                     ZoomAndPan.ZoomAndPanControl OldParent = (ZoomAndPan.ZoomAndPanControl)border.Parent;
                     // A visual can have only one parent, so the border must leave the zoom
                     // control before ScaleVisual adds it to the container.
                     OldParent.Content = null;
                    // Set the cnavas to the print queue
                    ContainerVisual dc = ScaleVisual(border, selectedPrintQueue);
                        Transform save = border.LayoutTransform;
                        // Queried with the updated ticket so the imageable area matches the page's
                        // chosen orientation and size.
                        PrintCapabilities capabilities =  selectedPrintQueue.GetPrintCapabilities(selectedPrintQueue.UserPrintTicket);
                    // Make the border itself the right size (logical size)
                    double factor = Math.Min(capabilities.PageImageableArea.ExtentWidth / (child.MaxWidth+5), capabilities.PageImageableArea.ExtentHeight / (child.MaxHeight+5));
                        border.LayoutTransform = new ScaleTransform(factor, factor);
                        Size sz = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
                        border.Measure(sz);
                        // Layout is done at the imageable origin before Write, which renders the
                        // border's current arranged state.
                        border.Arrange(new Rect(new Point(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight), sz));
                    visualsCollator.Write(dc);
                        // The border must leave the container before it can be given back to the
                        // zoom control.
                        dc.Children.Remove(border);
                        border.LayoutTransform = save;
                    // Restore Parent
                    OldParent.Content = border;
                    border.ClipToBounds = false;
                    // The editor styling is reset to fixed values, not to values saved before
                    // printing.
                    border.Margin = new Thickness(200, 200, 0, 0);
                    child.Background.Opacity = 1;
                    border.Background = new SolidColorBrush(System.Windows.Media.Colors.WhiteSmoke);
                }



                visualsCollator.EndBatchWrite();
                // The window closes only after EndBatchWrite has finished the print job.
                this.Close();
        }
    }
}
