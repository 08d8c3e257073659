/*
 * Dialog for picking which retained input of a block a connection ends on. The constructor lists
 * only the Retentive inputs of the block held by the given designer item, and OK stores the chosen
 * input and that block's addNum on the connection's view model.
 */
using DraveZa_Library;
using VelvaVio.ViewModel;
using System.Collections.Generic;
using System.Windows;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for JustParamsWindow.xaml
    /// </summary>
    public partial class JustParamsWindow : Window
    {
        DesignerCanvas.Connection thisconnection;
        private BlockItem SelectedInput;
        private BlockVM Outblock;
        private BlockVM Inblock;
        public JustParamsWindow(DesignerCanvas.DesignerItem inputBlock, DesignerCanvas.Connection newThis)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            InitializeComponent();

            thisconnection = newThis;

            // The designer item's Content must be a BlockVM; any other content makes this cast
            // throw.
            Inblock = (BlockVM)inputBlock.Content;

            List<BlockItem> retentiveInputs = new List<BlockItem>();

            foreach (BlockItem vm in Inblock.Inputs)
            {
                if (vm.Retentive)
                {
                    retentiveInputs.Add(vm);
                }
            }


            inputdgrid.ItemsSource = retentiveInputs;

            

        }

        /// <summary>
        /// Writes into thisconnection.connVMod only when an input is chosen or defaulted; with an
        /// empty list nothing is written and DialogResult stays unset before the window closes.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {

            if (inputdgrid.SelectedItem != null)
            {
                this.SelectedInput = (BlockItem)inputdgrid.SelectedItem;

                thisconnection.connVMod.InputBi = this.SelectedInput;
                thisconnection.connVMod.sinkaddNum = this.Inblock.addNum;

                DialogResult = true;
            }
            else
            {
                // With no row chosen, the first retained input, if there is one, is taken as the
                // default, so OK still ends with DialogResult true.
                inputdgrid.SelectedIndex = 0;
                this.SelectedInput = (BlockItem)inputdgrid.SelectedItem;

                if (this.SelectedInput != null)
                {
                    thisconnection.connVMod.InputBi = this.SelectedInput;
                    thisconnection.connVMod.sinkaddNum = this.Inblock.addNum;

                    DialogResult = true;
                }
            }
            this.Close();
        }


    }
}
