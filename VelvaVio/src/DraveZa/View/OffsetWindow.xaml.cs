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
            // Non-numeric or empty text makes Convert.ToInt32 throw; the stored offset is
            // unchanged then.
            nodemanagerToUse.defaultOffset = Convert.ToInt32(offsetTB.Text);
            this.DialogResult = true;
            this.Close();
        }
    }
}
