/*
 * Lets the user choose which retentive input of a target block a connection feeds into. The
 * constructor lists only the block's retentive inputs in the grid. OK writes the chosen input and
 * the block's addNum onto the connection's connVMod, and sets DialogResult to true only when an
 * input could be taken.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DraveZa.View.DesignerCanvas;
using DraveZa.ViewModel;
using DraveZa_Library;

namespace DraveZa.View
{
    public partial class JustParamsWindow : Window
    {
        private Connection thisconnection;
        private BlockItem SelectedInput;
        private BlockVM Outblock;
        private BlockVM Inblock;

        public JustParamsWindow(DesignerItem inputBlock, Connection newThis)
        {
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            InitializeComponent();

            thisconnection = newThis;
            // The designer item's Content must be a BlockVM, or this cast throws.
            Inblock = (BlockVM)inputBlock.Content;

            // filter the inputs and only include the retentive inputs
            var retentiveInputs = new List<BlockItem>();
            foreach (var input in Inblock.Inputs)
            {
                if (input.Retentive)
                {
                    retentiveInputs.Add(input);
                }
            }

            inputdgrid.ItemsSource = retentiveInputs;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (inputdgrid.SelectedItem != null)
            {
                SelectedInput = (BlockItem)inputdgrid.SelectedItem;
                thisconnection.connVMod.InputBi = SelectedInput;
                // sinkaddNum is copied from the block being connected to, so the connection
                // records both the input and the block that owns it.
                thisconnection.connVMod.sinkaddNum = Inblock.addNum;
                this.DialogResult = true;
            }
            else
            {
                // With no row chosen, the first listed retentive input, if there is one, is taken
                // so OK still completes the dialog.
                inputdgrid.SelectedIndex = 0;

                SelectedInput = (BlockItem)inputdgrid.SelectedItem;
                if (SelectedInput != null)
                {
                    thisconnection.connVMod.InputBi = SelectedInput;
                    thisconnection.connVMod.sinkaddNum = Inblock.addNum;
                    this.DialogResult = true;
                }
            }
            // Close runs in both branches, so an empty grid closes the dialog without DialogResult
            // having been set to true.
            this.Close();
        }


    }
}
