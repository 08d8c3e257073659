/*
 * Shows and edits the drawing's metadata held in GlobalVariables, lets the user browse each node's
 * pages and edit their descriptions, and displays a tag CRC. The constructor copies global values
 * into the controls, builds a map from node number to page number to page title from
 * FSCNodeManager, and preselects the currently viewed page. Metadata edits are written back only
 * when OK passes its length checks, while page description edits go straight into each page's view
 * model as they are typed. Toggling the alarm-style checkbox updates the shared flag and
 * recomputes the CRC.
 */
using BelviLia;
using VelvaVio.NewFileStructure.Common;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel.DesignerCanvasVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Interaction logic for fscAbout.xaml
    /// </summary>
    public partial class FSCDrawingInformationPage : Window
	{
		public FSCDrawingInformationPage()
		{
			InitializeComponent();
			lblFSCDrawVersion.Content = GlobalVariables.MadeWithFscDrawVersion;
			lblFirmwareMajorVersion.Content = string.Format("{0}.{1}", GlobalVariables.FIRMWARE_MAJOR_VERSION, GlobalVariables.FIRMWARE_MINOR_VERSION);
			txtBlockwareID.Text = GlobalVariables.BlockwareID;
			txtBlockwareVersion.Text = GlobalVariables.BlockwareVer;
			txtBlockwareDescription.Text = GlobalVariables.BlockwareDes;
			txtJobName.Text = GlobalVariables.JobName;
			txtJobNumber.Text = GlobalVariables.JobNumber;
			txtCustomerName.Text = GlobalVariables.CustomerName;
			txtOriginalAuthor.Text= GlobalVariables.OrigAuthor;
			txtRevisionAuthor.Text = GlobalVariables.RevAuthor;
			lblCreationDate.Content= GlobalVariables.MadeOnDate;
			lblRevisionDate.Content= GlobalVariables.RevisedOnDate;
			txtDrawingNotes.Text = GlobalVariables.DrawingNotes;
			// Each node number maps to a dictionary of its pages' numbers and titles; ToDictionary
			// throws if two nodes or two pages of one node share a number.
			Dictionary<int, Dictionary<int, string>> nodesWithPages = App.Instance.FSCNodeManager.Nodes.Values.Select(node => new KeyValuePair<int, Dictionary<int, string>>(node.NodeNumber, node.NodePages
				.Values
				.Select(canvas => new KeyValuePair<int, string>(canvas.canVMod.Page, canvas.canVMod.Title))
				.ToDictionary(kv => kv.Key, kv => kv.Value)))
				.ToDictionary(kv => kv.Key, kv => kv.Value);
			cbxNodes.ItemsSource = nodesWithPages.Keys.ToList();
			// Single throws unless the currently viewed page's node appears exactly once in the
			// list.
			cbxNodes.SelectedItem = (cbxNodes.ItemsSource as List<int>).Single(nodeNumber => nodeNumber == App.Instance.FSCNodeManager.CurrentlyViewedPage.canVMod.Node);
			cbxPages.ItemsSource = nodesWithPages.Single(kv => kv.Key == (int)cbxNodes.SelectedValue).Value;
			cbxPages.SelectionChanged += cbxPages_SelectionChanged;
			// The selected item is the key/value pair for the currently viewed page. Single throws
			// if that page number is missing.
			cbxPages.SelectedItem = (cbxPages.ItemsSource as Dictionary<int, string>).Single(kv => kv.Key == App.Instance.FSCNodeManager.CurrentlyViewedPage.canVMod.Page);
			cbxNodes.SelectionChanged += cbxNodes_SelectionChanged;

			// The flag has three states: 2 means unknown, so the user is asked once and the answer
			// is stored as 1 (new style) or 0 (old style).
			if (GlobalVariables.IsNewStyleAlarmTags == 2)
			{
				if(MessageBox.Show("Are you using the new style Alarm Tags (Alarm scripts)?", "More Info Needed", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
                    GlobalVariables.IsNewStyleAlarmTags = 1;
                    chkIsNewAlarmStyle.IsChecked = true;
                }
				else
				{
                    GlobalVariables.IsNewStyleAlarmTags = 0;
                    chkIsNewAlarmStyle.IsChecked = false;
                }
			}
			else if (GlobalVariables.IsNewStyleAlarmTags == 1)
			{
                chkIsNewAlarmStyle.IsChecked = true;
            }
			else
			{
                chkIsNewAlarmStyle.IsChecked = false;
            }

			CalculateTagCRC();
        }

		private void CalculateTagCRC()
		{
            // The last argument is true only for old-style tags (flag 0). Item2 of the result is
            // shown in uppercase hex, so 48879 displays as "0xBEEF".
            lblCalculatedTagCrc.Content = string.Format("0x{0:X}", FileHandler.BuildOITTagList(App.Instance.FSCNodeManager, FileHandler.FSCSystemTags, GlobalVariables.IsNewStyleAlarmTags == 0).Item2);
        }

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
            // All three length checks run, so every over-long field shows its own message. The
            // window stays open if any check fails, but the free-text fields above are saved
            // regardless.
            bool fieldTooLong = false;

            GlobalVariables.JobNumber = txtJobNumber.Text;
            GlobalVariables.JobName = txtJobName.Text;
            GlobalVariables.CustomerName = txtCustomerName.Text;
            GlobalVariables.OrigAuthor = txtOriginalAuthor.Text;
            GlobalVariables.RevAuthor = txtRevisionAuthor.Text;
            GlobalVariables.DrawingNotes = txtDrawingNotes.Text;

            // Length counts UTF-16 characters; exactly 16 is accepted.
            if (txtBlockwareID.Text.Length <= 16)
			{
                GlobalVariables.BlockwareID = txtBlockwareID.Text;
			}
			else
			{
                MessageBox.Show("Blockware ID can not be longer than 16 characters.", "Blockware ID too long", MessageBoxButton.OK);
                fieldTooLong = true;
            }
            if (txtBlockwareVersion.Text.Length <= 16)
            {
                GlobalVariables.BlockwareVer = txtBlockwareVersion.Text;
            }
            else
            {
                MessageBox.Show("Blockware Version can not be longer than 16 characters.", "Blockware Version too long", MessageBoxButton.OK);
                fieldTooLong = true;
            }
            if (txtBlockwareDescription.Text.Length <= 32)
            {
                GlobalVariables.BlockwareDes = txtBlockwareDescription.Text;
            }
            else
            {
                MessageBox.Show("Blockware Description can not be longer than 32 character.", "Blockware Description too long", MessageBoxButton.OK);
                fieldTooLong = true;
            }

            if (!fieldTooLong)
            {
				this.Close();
			}
        }

        private void chkIsNewAlarmStyle_Checked(object sender, RoutedEventArgs e)
        {
            // Checking or unchecking the box changes the shared flag at once, before OK, and the
            // CRC is recomputed to match.
            GlobalVariables.IsNewStyleAlarmTags = 1;
			CalculateTagCRC();
        }

        private void chkIsNewAlarmStyle_Unchecked(object sender, RoutedEventArgs e)
        {
            GlobalVariables.IsNewStyleAlarmTags = 0;
            CalculateTagCRC();
        }

        private void cbxNodes_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            int selectedNodeNumber = (int)(sender as System.Windows.Controls.ComboBox).SelectedItem;
            KeyValuePair<int, string> selectedPage = (KeyValuePair<int, string>)cbxPages.SelectedItem;
            // Replacing ItemsSource clears the selection. With the handler detached, that change
            // cannot reach the unboxing cast in cbxPages_SelectionChanged with a null item.
            cbxPages.SelectionChanged -= cbxPages_SelectionChanged;
            cbxPages.ItemsSource = App.Instance.FSCNodeManager.Nodes.Values.Single(node => node.NodeNumber == selectedNodeNumber).NodePages.Values.Select(canvas => new KeyValuePair<int, string>(canvas.canVMod.Page, canvas.canVMod.Title)).ToDictionary(kv => kv.Key, kv => kv.Value);
            cbxPages.SelectionChanged += cbxPages_SelectionChanged;
            // Selects the first page in the dictionary's enumeration order, which fires the
            // reattached handler to load its description. First throws if the node has no pages.
            cbxPages.SelectedItem = (cbxPages.ItemsSource as Dictionary<int, string>).First();
        }

        private void cbxPages_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            KeyValuePair<int, string> pageTitleByPageNumber = (KeyValuePair<int, string>)(sender as System.Windows.Controls.ComboBox).SelectedItem;
            int selectedNodeNumber = (int)cbxNodes.SelectedItem;

            // Finds the page view model by node number and then by page number; either Single
            // throws if there is no match or more than one.
            txtPageDescription.Text = App.Instance.FSCNodeManager.Nodes.Values.Single(node => node.NodeNumber == selectedNodeNumber).NodePages.Values.Select(designerCanvas => designerCanvas.canVMod).Single(designerCanvasVM => designerCanvasVM.Page == pageTitleByPageNumber.Key).Description;
        }

        private void txtPageDescription_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            KeyValuePair<int, string> pageTitleByPageNumber = (KeyValuePair<int, string>)cbxPages.SelectedItem;
            int selectedNodeNumber = (int)cbxNodes.SelectedItem;

            DesignerCanvasVM vm = App.Instance.FSCNodeManager.Nodes.Values.Single(node => node.NodeNumber == selectedNodeNumber).NodePages.Values.Select(designerCanvas => designerCanvas.canVMod).Single(designerCanvasVM => designerCanvasVM.Page == pageTitleByPageNumber.Key);
            // Each text change is written straight into the page's view model, so description
            // edits persist even if OK is never clicked.
            vm.Description = txtPageDescription.Text;
        }
    }
}
