/*
 * Shows and edits the drawing-wide details held in the static DrawFileInfo, plus the descriptions
 * of the page and node currently viewed through the given PCCIV_NodeManager. The constructor
 * copies the stored values into the controls, and confChangesAndClose copies them back and checks
 * the lengths of the three blockware fields. It then redraws every block and title block on every
 * page of every node so they show the new values. Escape closes without saving, while Ctrl+Enter
 * or the button commits.
 */
using VelvaVio.View.DesignerCanvas;
using VelvaVio.View.Resources;
using VelvaVio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for AboutPage.xaml
    /// </summary>
    public partial class AboutPage : Window
    {
        /// <summary>
        /// Supplies the page and node in view for the two descriptions, and the full set of nodes
        /// and pages walked when redrawing after a commit.
        /// </summary>
        PCCIV_NodeManager NMtoUse;
        public AboutPage(PCCIV_NodeManager nmtoUse)
        {
            NMtoUse = nmtoUse;
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            this.InitializeComponent();
            // The version the drawing was made with, as read by the open (DrawVersion).
            var made = DrawFileInfo.DrawVersion;
            verlab.Content = made.Major + "." + made.Minor + "." + made.Build + "." + made.Revision;
            blockwareID.Text = DrawFileInfo.BlockwareID;
            blockwareVersion.Text = DrawFileInfo.BlockwareVer;
            blockwareDesc.Text = DrawFileInfo.BlockwareDes;
            jobNametxt.Text = DrawFileInfo.JobName;
            jobNumtxt.Text = DrawFileInfo.JobNumber;
            customerNametxt.Text = DrawFileInfo.CustomerName;
            origauthortxt.Text = DrawFileInfo.OrigAuthor;
            revauthortxt.Text = DrawFileInfo.RevAuthor;
            OrigDate.Content = DrawFileInfo.MadeOnDate;
            RevDate.Content = DrawFileInfo.RevisedOnDate;
            VersionHistory.Text = DrawFileInfo.DrawingNotes;
            // For option boards 1 and 2 the stored value is used directly as the combo box index,
            // and the index is saved back unchanged.
            opBoard1.SelectedIndex = DrawFileInfo.OptionBoard1;
            opBoard2.SelectedIndex = DrawFileInfo.OptionBoard2;
            // Hooked on PreviewKeyDown, which tunnels down from the window, so Escape and
            // Ctrl+Enter are seen before a focused text box handles the key.
            PreviewKeyDown += new System.Windows.Input.KeyEventHandler(dgrid_KeyDown);
            // Option board 3 offers two choices: a stored 0 shows index 0 and a stored 5 shows
            // index 1. Any other stored value also shows index 0, so a commit saves it back as 0.
            switch (DrawFileInfo.OptionBoard3)
            {
                case 0:
                    opBoard3.SelectedIndex = 0;
                    break;
                case 5:
                    opBoard3.SelectedIndex = 1;
                    break;
                default:
                    opBoard3.SelectedIndex = 0;
                    break;
            }
            DesignerCanvas.DesignerCanvas dc = NMtoUse.CurrentlyViewedPage;
            // With no page in view, the two description boxes keep their XAML contents, and
            // confChangesAndClose saves nothing at all.
            if (dc != null)
            {
                pageDescTxt.Text = dc.canVMod.Description;
                nodeDescTxt.Text = NMtoUse.CurrentlyviewedNode.Description;
            }
        }
        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
            // Modifiers must equal Control exactly, so Ctrl+Shift+Enter does not commit.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
            {
                confChangesAndClose();
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            confChangesAndClose();
        }
        private void confChangesAndClose()
        {
            DesignerCanvas.DesignerCanvas dc = NMtoUse.CurrentlyViewedPage;
            // Every write below, including the DrawFileInfo fields, happens only when a page is in
            // view. Otherwise the window stays open and nothing changes.
            if (dc != null)
            {
                bool showReq = false;
                DrawFileInfo.JobNumber = jobNumtxt.Text;
                DrawFileInfo.JobName = jobNametxt.Text;
                DrawFileInfo.CustomerName = customerNametxt.Text;
                DrawFileInfo.OrigAuthor = origauthortxt.Text;
                DrawFileInfo.RevAuthor = revauthortxt.Text;
                DrawFileInfo.DrawingNotes = VersionHistory.Text;
                dc.canVMod.Description = pageDescTxt.Text;
                NMtoUse.CurrentlyviewedNode.Description = nodeDescTxt.Text;
                DrawFileInfo.OptionBoard1 = opBoard1.SelectedIndex;
                DrawFileInfo.OptionBoard2 = opBoard2.SelectedIndex;
                int tmpOP3 = opBoard3.SelectedIndex;
                // This is the inverse of the constructor's mapping: index 1 is stored as 5, and
                // index 0 or anything else is stored as 0.
                switch (tmpOP3)
                {
                    case 0:
                        DrawFileInfo.OptionBoard3 = 0;
                        break;
                    case 1:
                        DrawFileInfo.OptionBoard3 = 5;
                        break;
                    default:
                        DrawFileInfo.OptionBoard3 = 0;
                        break;
                }
                // A blockware field that is too long keeps its previous value and sets showReq,
                // but the fields above are already saved. For example, a 20-character ID leaves
                // the old ID in place while a new job name still stands.
                if (blockwareID.Text.Length <= 16)
                {
                    DrawFileInfo.BlockwareID = blockwareID.Text;
                }
                else
                {
                    MessageBox.Show("Blockware ID can not be longer than 16 characters.",
                                    "Blockware ID too long",
                                    MessageBoxButton.OK);
                    showReq = true;
                }
                if (blockwareVersion.Text.Length <= 16)
                {
                    DrawFileInfo.BlockwareVer = blockwareVersion.Text;
                }
                else
                {
                    MessageBox.Show("Blockware Version can not be longer than 16 characters.",
                                    "Blockware Version too long",
                                    MessageBoxButton.OK);
                    showReq = true;
                }
                if (blockwareDesc.Text.Length <= 32)
                {
                    DrawFileInfo.BlockwareDes = blockwareDesc.Text;
                }
                else
                {
                    MessageBox.Show("Blockware Description can not be longer than 32 character.",
                                    "Blockware Description too long",
                                    MessageBoxButton.OK);
                    showReq = true;
                }
                // The window stays open when any length check failed, so the user can shorten the
                // text. The redraw below runs either way.
                if (!showReq) this.Close();

                // Each block's text is rebuilt for ControllerType.PCC4 and reassigned to its
                // item's Content, and each title block is redrawn from its own page's canVMod.
                // This way the saved details appear on all pages, not only the one in view.
                foreach(int ids in NMtoUse.Nodes.Keys)
                {
                    PCCIV_Node n = NMtoUse.Nodes[ids];
                    foreach(int idc in n.NodePages.Keys)
                    {
                        List<DesignerItem> dil = n.NodePages[idc].Children.OfType<DesignerItem>().ToList();
                        foreach(DesignerItem di in dil)
                        {
                            if(di.itemType== "Block")
                            {
                                BlockVM bvm = di.Content as BlockVM;
                                bvm.changeTextBlock(ControllerType.PCC4);
                                di.Content = bvm;
                            }
                            if(di.itemType== "TitleBlock")
                            {
                                TitleBlock tm = di.Content as TitleBlock;
                                tm.redrawTitleBlock(n.NodePages[idc].canVMod);
                            }
                        }
                    }
                }
            }
        }
    }
}
