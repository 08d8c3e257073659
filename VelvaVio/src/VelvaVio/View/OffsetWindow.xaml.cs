using System;
using System.Windows;
using System.Windows.Controls;

namespace VelvaVio.View
{
    /// <summary>
    /// Window for selecting the default address offset to be used when assigning a FSC point
    /// </summary>
    public partial class OffsetWindow : Window
    {
        /// <summary>
        /// Only one of these is set, depending on which constructor ran. The click handler writes
        /// to whichever is non-null.
        /// </summary>
        private PCCIV_NodeManager nodemanagerToUse;
        private FSCNodeManager fscnodemanagerToUse;
        public OffsetWindow(PCCIV_NodeManager thisNodeManager)
        {
            InitializeComponent();
            nodemanagerToUse = thisNodeManager;
            offsetTB.Text = thisNodeManager.defaultOffset.ToString();
        }

        public OffsetWindow(FSCNodeManager thisNodeManager)
        {
            InitializeComponent();
            fscnodemanagerToUse = thisNodeManager;
            offsetTB.Text = thisNodeManager.DefaultOffset.ToString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Text that is not an integer, or is out of Int32 range, leaves the window open
            // and sets no DialogResult.
            int offset;
            if (!int.TryParse(offsetTB.Text, out offset))
            {
                return;
            }
            if (nodemanagerToUse != null)
            {
                nodemanagerToUse.defaultOffset = offset;
            }
            if (fscnodemanagerToUse != null)
            {
                fscnodemanagerToUse.DefaultOffset = offset;
            }
            DialogResult = true;
            Close();
        }
    }
}
