using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Shapes;
using static BelviLia.GlobalVariables;

namespace VelvaVio.View.Resources
{
    /// <summary>
    /// Interaction logic for TitleBlock.xaml
    /// </summary>
    public partial class TitleBlock : UserControl
    {
        /// <summary>
        /// Stays 0 until restoreNodePage runs, so the constructor's FSC label reads "FSC : Node 0"
        /// until then.
        /// </summary>
        int Nodenumber = 0;
        int Pagenumber = 0;
        PCCIV_NodeManager NMtoUse;
        FSCNodeManager fscNMtoUse;

        //variables that will hold the node and page numbers

        public TitleBlock(ViewModel.DesignerCanvasVM.DesignerCanvasVM dv)
        {
            NMtoUse = dv.pcc4NMtoUse;
            fscNMtoUse = dv.fscNMtoUse;
            InitializeComponent();
            // Mouse input passes through the title block to the elements beneath it.
            this.IsHitTestVisible = false;

            //Binds Page Block text to Viewmodel Page property
            Binding b = new Binding("Page");
            // The "Page" path resolves against dv, so the page text follows the view model's Page
            // property.
            b.Source = dv;
            pagetxt.SetBinding(TextBlock.TextProperty, b);

            //Changes the block Title and Node id based on target controller
            if (dv.TargetController == ControllerType.PCC4)
            {
                blockTitle.Content = "PCC4 Blockware";
                nodetxt.Text = "PCC4";
            }
            // Only PCC4 and FSC are handled; any other controller type leaves the title and node
            // text empty.
            if (dv.TargetController == ControllerType.FSC)
            {
                blockTitle.Content = "FSC Blockware";
                nodetxt.Text = "FSC : Node " + Nodenumber.ToString();
            }          

        }

        /// <summary>
        /// redraws Title Block, called by the DesignerCanvasVM at Node/Page creation, and when the
        /// user edits the page's description.
        /// </summary>
        /// <param name="dv">the AdornedCanvas's ViewModel</param>
        public void redrawTitleBlock(ViewModel.DesignerCanvasVM.DesignerCanvasVM dv)
        {
            //variables used for setting the date
            Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
            string DrawnDate;
            if (dv.TargetController == ControllerType.PCC4)
            {
                //gets FileName
                if (DrawFileInfo.FileName != null)
                {
                    // "C:\Jobs\A.drw" gives file "A.drw" and folder "Jobs"; a name with no
                    // backslash gives an empty folder.
                    string[] filesplit = DrawFileInfo.FileName.Split('\\');
                    fileNametxt.Text = filesplit[filesplit.Length - 1];
                    folderNametxt.Text = filesplit.Length > 1 ? filesplit[filesplit.Length - 2] : "";
                }

                //sets textblocks with data from the DrawFileInfo Object
                jobNumbertxt.Text = DrawFileInfo.JobNumber;
                customerNametxt.Text = DrawFileInfo.CustomerName;
                byTxt.Text = DrawFileInfo.RevAuthor;
                revTxt.Text = DrawFileInfo.BlockwareVer;
                drawntxt.Text = DrawFileInfo.OrigAuthor;
                   
            }
            if (dv.TargetController == ControllerType.FSC)
            {
                //Gets FileName from BelviLia Filename
                if (FileName != null)
                {
                    // FileName here and the unqualified names below come from
                    // BelviLia.GlobalVariables through the using static directive.
                    string[] filesplit = FileName.Split('\\');
                    fileNametxt.Text = filesplit[filesplit.Length - 1];
                    folderNametxt.Text = filesplit.Length > 1 ? filesplit[filesplit.Length - 2] : "";
                }

                //sets textblocks with data from the BelviLia Objects
                jobNumbertxt.Text = JobNumber;
                customerNametxt.Text = CustomerName;
                byTxt.Text = RevAuthor;
                revTxt.Text = BlockwareVer;
                drawntxt.Text = OrigAuthor;
            }
            
            //sets DateTime of drawing to today's date
            DateTime now = DateTime.Now;
            // Time of day is dropped, and the short date follows the current culture; this is
            // today's date, not the file's.
            now = now.Date;
            DrawnDate = now.ToShortDateString();
            dateTxt.Text = DrawnDate;
        }

        /// <summary>
        /// restores Canvas to that of a prior state
        /// </summary>
        /// populates Textboxes on Title Block with update info
        public void restoreNodePage()
        {
            // Expects this control to be hosted in a DesignerItem whose parent is a
            // DesignerCanvas; either cast fails otherwise.
            DesignerCanvas.DesignerCanvas our_Canvas = (DesignerCanvas.DesignerCanvas)((DesignerCanvas.DesignerItem)this.Parent).Parent;
            //sets the Title Block's Node and Page
            Nodenumber = our_Canvas.canVMod.Node;
            Pagenumber = our_Canvas.canVMod.Page;

            //sets the Description of the canvas
            descriptionlabel.Text = our_Canvas.canVMod.Description;

            //sets the node text if controller is PCC
            if (our_Canvas.canVMod.TargetController == ControllerType.PCC4)
            {
                //gets the shortened filename and full folder path
                if (DrawFileInfo.FileName != null)
                {
                    DrawFileInfo.ShortFileName = System.IO.Path.GetFileName(DrawFileInfo.FileName);
                    // Folder keeps the trailing separator: "C:\Jobs\A.drw" gives "C:\Jobs\".
                    DrawFileInfo.Folder = DrawFileInfo.FileName.Substring(0, DrawFileInfo.FileName.Length - DrawFileInfo.ShortFileName.Length);                    
                }
                // Node and Page must address an existing node and page, or these lookups fail.
                PCCIV_Node our_node = NMtoUse.Nodes[Nodenumber];
                DesignerCanvas.DesignerCanvas our_NodePage = our_node.NodePages[Pagenumber];  

                nodetxt.Text = "PCC4";

            }

            //sets the node text if controller is FSC
            if (our_Canvas.canVMod.TargetController == ControllerType.FSC)
            {
                FSCNode our_node = fscNMtoUse.Nodes[Nodenumber]; ;
                DesignerCanvas.DesignerCanvas our_NodePage = our_node.NodePages[Pagenumber];
                nodetxt.Text = "FSC : Node " + Nodenumber.ToString();
            }
}
        /// <summary>
        /// restores Canvas to that of a prior state after a Node or Page has been deleted
        /// </summary>
        /// populates Textboxes on Title Block with update info
        public void restoreNodePage(ViewModel.DesignerCanvasVM.DesignerCanvasVM canVMod)
        {            
            // Takes the view model directly, so no parent chain is needed after a node or page is
            // deleted.
            Nodenumber = canVMod.Node;
            Pagenumber = canVMod.Page;
            descriptionlabel.Text = canVMod.Description;
            if (canVMod.TargetController == ControllerType.PCC4)
            {
                //gets short folder path and shortened filename
                if (DrawFileInfo.FileName != null)
                {
                    DrawFileInfo.ShortFileName = System.IO.Path.GetFileName(DrawFileInfo.FileName);
                    DrawFileInfo.Folder = DrawFileInfo.FileName.Substring(0, DrawFileInfo.FileName.Length - DrawFileInfo.ShortFileName.Length);
                }
                PCCIV_Node our_node = NMtoUse.Nodes[Nodenumber];
                DesignerCanvas.DesignerCanvas our_NodePage = our_node.NodePages[Pagenumber];

                nodetxt.Text = "PCC4";

            }
            if (canVMod.TargetController == ControllerType.FSC)
            {
                FSCNode our_node = fscNMtoUse.Nodes[Nodenumber]; ;
                DesignerCanvas.DesignerCanvas our_NodePage = our_node.NodePages[Pagenumber];
                nodetxt.Text = "FSC : Node " + Nodenumber.ToString();
            }
        }
    }
}
