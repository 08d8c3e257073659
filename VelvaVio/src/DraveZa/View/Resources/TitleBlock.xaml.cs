/*
 * Fills a drawing's title block from the static DrawFileInfo and a DesignerCanvasVM. The block is
 * not hit-testable, so clicks fall through to whatever lies beneath it. The constructor keeps the
 * view model's NodeManager and binds the page text to its Page property. redrawTitleBlock splits
 * the file path into file and folder names, stamps today's date, and copies the job, customer,
 * author and version fields. The two restoreNodePage overloads derive the short file name and
 * folder, then record node, page and description. One reads the view model through the parent
 * DesignerItem and DesignerCanvas, and the other takes it directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Threading;
using DraveZa;
using DraveZa.View.DesignerCanvas;
using DraveZa.ViewModel.DesignerCanvasVM;

using System.Reflection;
using System.IO;

using DraveZa.View.Pane.Palette;

namespace DraveZa.View.Resources
{
    /// <summary>
    /// Interaction logic for TitleBlock.xaml
    /// </summary>
    public partial class TitleBlock : UserControl
    {

        public void redrawTitleBlock()
        {
            string aver = Assembly.GetExecutingAssembly().GetName().Version.ToString();


            if (DrawFileInfo.FileName != null)
            {
                // For "C:\Jobs\Site\draw1" this shows "draw1" as the file and "Site" as the
                // folder; a bare name with no backslash leaves the folder empty.
                string[] nfn = DrawFileInfo.FileName.Split('\\');
                fileNametxt.Text = nfn[nfn.Length - 1];
                folderNametxt.Text = nfn.Length > 1 ? nfn[nfn.Length - 2] : "";
            }

            DateTime dd = System.DateTime.Now;
            // Dropping the time keeps only the day, and ToShortDateString formats it in the
            // current culture.
            dd = dd.Date;
            string dds = dd.ToShortDateString();
            dateTxt.Text = dds;

            jobNumbertxt.Text = DrawFileInfo.JobNumber;
            customerNametxt.Text = DrawFileInfo.CustomerName;

            byTxt.Text = DrawFileInfo.RevAuthor;
            revTxt.Text = DrawFileInfo.BlockwareVer;

            drawntxt.Text = DrawFileInfo.OrigAuthor;

        }

        public TitleBlock(DesignerCanvasVM dv)
        {
            // NMtoUse is captured from the view model that built this block, and the
            // restoreNodePage overloads index into it.
            NMtoUse = dv.NMtoUse;
            InitializeComponent();
            this.IsHitTestVisible = false;
            Binding bin = new Binding("Page");
            bin.Source = dv;
            // Because of this binding, the page text follows the view model's Page property
            // without a redraw.
            pagetxt.SetBinding(TextBlock.TextProperty, bin);

        }
        private int Nodenumber, Pagenumber;
        private NodeManager NMtoUse;
        
        public void restoreNodePage()
        {
            if (DrawFileInfo.FileName != null)
            {
                DrawFileInfo.ShortFileName = System.IO.Path.GetFileName(DrawFileInfo.FileName);
                // The folder keeps its trailing separator: "C:\Jobs\draw1" gives ShortFileName
                // "draw1" and Folder "C:\Jobs\".
                DrawFileInfo.Folder = DrawFileInfo.FileName.Substring(0, DrawFileInfo.FileName.Length - DrawFileInfo.ShortFileName.Length);
            }
            //there will always be a designerItem parent 
            DesignerCanvas dc = (DesignerCanvas)((DesignerItem)this.Parent).Parent;
            // Node and page come from the canvas's view model, which is reached through the cast
            // parent chain; the casts throw if this block is hosted elsewhere.
            Nodenumber = dc.canVMod.Node;
            Pagenumber = dc.canVMod.Page;
            descriptionlabel.Text = dc.canVMod.Description;
            Node n = NMtoUse.Nodes[Nodenumber]; 
            var p = n.NodePages[Pagenumber];
        }

        public void restoreNodePage(DesignerCanvasVM canVMod)
        {
            if (DrawFileInfo.FileName != null)
            {
                DrawFileInfo.ShortFileName = System.IO.Path.GetFileName(DrawFileInfo.FileName);
                DrawFileInfo.Folder = DrawFileInfo.FileName.Substring(0, DrawFileInfo.FileName.Length - DrawFileInfo.ShortFileName.Length);
            }
            // Same steps as the parameterless overload, with the view model passed in instead of
            // found through the parents.
            Nodenumber = canVMod.Node;
            Pagenumber = canVMod.Page;
            descriptionlabel.Text = canVMod.Description;
            Node n = NMtoUse.Nodes[Nodenumber];
            var p = n.NodePages[Pagenumber];
        }
    }
}
