/*
 * Fills a title block for printed pages with the drawing's node and page numbers, file and folder
 * name, version text, dates, job, customer and author fields. The canvas constructor reads node
 * and page from the canvas view model and everything else from GlobalVariables. It keeps node and
 * page in fields so that redrawTitleBlock can refill every label after properties are edited. The
 * redraw takes the version from the running assembly and shows today's date where the constructor
 * shows the stored revision date.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelviLia;
using VelvaVio.View.DesignerCanvas;
using System.Reflection;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Interaction logic for FSCTitleBlock.xaml
    /// This Class provides a visual title block for printing PDFs.  This will show the job data from the drawing.
    /// </summary>
    public partial class FSCTitleBlock : UserControl
    {
        /// <summary>
        /// Set only by the canvas constructor, so redrawTitleBlock can show them again without the
        /// canvas; they stay 0 after the parameterless constructor.
        /// </summary>
        private int Nodenumber;
        private int Pagenumber;

        public FSCTitleBlock()
        {
            InitializeComponent();
            // The block is display only, so it never takes mouse input away from the items under
            // it.
            IsHitTestVisible = false;
        }

        public FSCTitleBlock(DesignerCanvas dc)
        {
            
            InitializeComponent();
            IsHitTestVisible = false;
            Nodenumber = dc.canVMod.Node;
            Pagenumber = dc.canVMod.Page;

            nodetxt.Content = dc.canVMod.Node.ToString();
            pagetxt.Content = dc.canVMod.Page.ToString();

            App currApp = App.Instance;
            FSCNode curNode = currApp.FSCNodeManager.Nodes[dc.canVMod.Node];


            int Majorver = GlobalVariables.FIRMWARE_MAJOR_VERSION;
            int Minorver = GlobalVariables.FIRMWARE_MINOR_VERSION;
            string fscdver = GlobalVariables.MadeWithFscDrawVersion;

            descriptionlabel.Content = dc.canVMod.Description;

            if (GlobalVariables.FileName != null)
            {
                // The last backslash part is the file name and the rest joined back is the folder:
                // "C:\Jobs\a.fsc" gives "a.fsc" and "C:\Jobs", while a name with no backslash
                // leaves folderParts empty and the folder blank.
                String[] pathParts = GlobalVariables.FileName.Split('\\');
                fileNametxt.Content = pathParts[pathParts.Length - 1];
                string[] folderParts = new string[pathParts.Length - 1];
                for (int ii = 0; ii < folderParts.Length; ii++)
                {
                    folderParts[ii] = pathParts[ii];
                }
                folderNametxt.Content = String.Join("\\", folderParts);
            }
            //This line the Revision/Software Version Tags.
            versionInfo.Content = "Made with FSC Draw Ver: " + fscdver + " for FSC Firmware Ver : " + Majorver.ToString() + "." + Minorver.ToString();

            // These show the stored revision and creation dates; redrawTitleBlock replaces the
            // revision date with today's date.
            dateTxt.Content = GlobalVariables.RevisedOnDate;
            drawndatetxt.Content = GlobalVariables.MadeOnDate;
            jobNametxt.Content = GlobalVariables.JobName;
            jobNumbertxt.Content = GlobalVariables.JobNumber;
            customerNametxt.Content = GlobalVariables.CustomerName;
            byTxt.Content = GlobalVariables.RevAuthor; ;
            revTxt.Content = GlobalVariables.BlockwareVer;
            drawntxt.Content = GlobalVariables.OrigAuthor;
        }

        /// <summary>
        /// Used for when properties are edited to update the forms.
        /// </summary>
        public void redrawTitleBlock()
        {
            nodetxt.Content = Nodenumber.ToString();
            pagetxt.Content = Pagenumber.ToString();

            int Majorver = GlobalVariables.FIRMWARE_MAJOR_VERSION;
            int Minorver = GlobalVariables.FIRMWARE_MINOR_VERSION;

            string fscdver = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            
            if (GlobalVariables.FileName != null)
            {
                String[] pathParts = GlobalVariables.FileName.Split('\\');
                fileNametxt.Content = pathParts[pathParts.Length - 1];
                // The rest joined back is the folder, as in the constructor; a name with no
                // backslash gives an empty folder.
                folderNametxt.Content = String.Join("\\", pathParts, 0, pathParts.Length - 1);
            }

            versionInfo.Content = "Made with FSC Draw Ver: " + fscdver + " for FSC Firmware Ver : " + Majorver.ToString() + "." + Minorver.ToString();

            // Only the date part is kept, written in the current culture's short date format.
            DateTime todayDate = DateTime.Now.Date;
            string datestring = todayDate.ToShortDateString();
            dateTxt.Content = datestring;
            jobNametxt.Content = GlobalVariables.JobName;
            jobNumbertxt.Content = GlobalVariables.JobNumber;
            customerNametxt.Content = GlobalVariables.CustomerName;
            byTxt.Content = GlobalVariables.RevAuthor; ;
            revTxt.Content = GlobalVariables.BlockwareVer;
            drawntxt.Content = GlobalVariables.OrigAuthor;
        }
    }
}
