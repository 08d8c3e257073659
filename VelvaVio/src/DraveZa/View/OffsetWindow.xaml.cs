using System;
using System.Windows;
using System.Windows.Controls;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for OffsetWindow.xaml
    /// </summary>
    public partial class OffsetWindow : Window
    {
        NodeManager nodemanagerToUse;
        public OffsetWindow(NodeManager thisNodeManager)
        {
            InitializeComponent();
            nodemanagerToUse = thisNodeManager;
            offsetTB.Text = thisNodeManager.defaultOffset.ToString();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Non-numeric or empty text leaves the window open and the stored offset unchanged.
            int offset;
            if (!int.TryParse(offsetTB.Text, out offset))
            {
                return;
            }
            nodemanagerToUse.defaultOffset = offset;
            this.DialogResult = true;
            this.Close();
        }
    }
}
