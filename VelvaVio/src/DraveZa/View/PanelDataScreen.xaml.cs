/*
 * Window that edits panel data through a PanelDataScreenViewModel, either built from a NodeManager
 * or passed in. Both constructors bind the view model's tag lists to the tag combo boxes and its
 * LSST object to the two loop text boxes. Combo-box selection changes are forwarded to the view
 * model, and pending grid edits are cancelled when the window closes.
 */
using DraveZa.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for PanelDataScreen.xaml
    /// </summary>
    public partial class PanelDataScreen : Window
    {
        PanelDataScreenViewModel newVM;

        public PanelDataScreen(NodeManager toUse)
        {
            InitializeComponent();
            // PreviewKeyDown on the window sees keys before the grids handle them, so Escape or
            // Ctrl+Enter closes the window even while a cell is being edited.
            this.PreviewKeyDown += new KeyEventHandler(dgrid_KeyDown);
            newVM = new PanelDataScreenViewModel(toUse);
            this.DataContext = newVM;
            disListCB.ItemsSource = newVM.ListOfAnalogTags;
            almListCB.ItemsSource = newVM.ListOfDiscreteTags;
            pbTagCB.ItemsSource = newVM.ListOfTags;
            ledTagCB.ItemsSource = newVM.ListOfTags;
            loopTagCB.ItemsSource = newVM.ListOfTags;
            qpTagCB.ItemsSource = newVM.ListOfTags;
            loop1TB.DataContext = newVM.LSST;
            loop2TB.DataContext = newVM.LSST;
        }


        public PanelDataScreen(PanelDataScreenViewModel passVM)
        {
            InitializeComponent();
            this.PreviewKeyDown += new KeyEventHandler(dgrid_KeyDown);
            newVM = passVM;
            this.DataContext = newVM;
            disListCB.ItemsSource = newVM.ListOfAnalogTags;
            almListCB.ItemsSource = newVM.ListOfDiscreteTags;
            pbTagCB.ItemsSource = newVM.ListOfTags;
            ledTagCB.ItemsSource = newVM.ListOfTags;
            loopTagCB.ItemsSource = newVM.ListOfTags;
            qpTagCB.ItemsSource = newVM.ListOfTags;
            loop1TB.DataContext = newVM.LSST;
            loop2TB.DataContext = newVM.LSST;
        }

        private void tagCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            newVM.tagCB_SelectionChanged(sender, e);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Any uncommitted cell edit in the grids is discarded, not committed, when the window
            // closes.
            disGrid.CancelEdit();
            almGrid.CancelEdit();
            pbGrid.CancelEdit();
            ledGrid.CancelEdit();
            loopGrid.CancelEdit();
            qpGrid.CancelEdit();
            disGrid.CancelEdit();
            almGrid.CancelEdit();
            pbGrid.CancelEdit();
            ledGrid.CancelEdit();
            loopGrid.CancelEdit();
            qpGrid.CancelEdit();
            base.OnClosing(e);
        }

        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close(); 
            // Modifiers must equal Control alone, so Ctrl+Shift+Enter does not close the window.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                if (e.Key == Key.Return)
                    Close();

        }

    }
}
