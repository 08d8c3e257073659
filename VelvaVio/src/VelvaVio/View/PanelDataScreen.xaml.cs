/*
 * Edits a controller's panel data in six data grids backed by a `PanelDataScreenViewModel`, which
 * is either built from a node manager or passed in ready-made. Both constructors wire the window
 * in the same way. The tag combo boxes draw on the view model's analog, discrete or full tag
 * lists. Two loop text boxes bind to `LSST`, and every grid passes its typed text through a
 * character filter. Escape or Ctrl+Enter closes the window, and closing first discards any grid
 * edit still open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DraveZa_Library;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;
using InteropTest;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for PanelDataScreen.xaml
    /// </summary>
    public partial class PanelDataScreen : Window
    {
        ViewModel.PanelDataScreenViewModel newVM;

        /// <summary>
        /// Builds a fresh view model around the given node manager.
        /// </summary>
        public PanelDataScreen(PCCIV_NodeManager toUse) 
        {
           
            InitializeComponent();
            // Handled at window level in the preview phase, so the close keys work wherever focus
            // is, including inside a grid cell.
            PreviewKeyDown += dgrid_KeyDown;
            newVM = new ViewModel.PanelDataScreenViewModel(toUse);
            DataContext = newVM;
            // `disListCB` lists analog tags. `almListCB`, `pbTagCB` and `ledTagCB` list discrete
            // tags, and the loop and qp combos list every tag.
            disListCB.ItemsSource = newVM.ListOfAnalogTags;

            almListCB.ItemsSource = newVM.ListOfDiscreteTags;


            //need discrete tags
            pbTagCB.ItemsSource = newVM.ListOfDiscreteTags;


            //need discrete tags
            ledTagCB.ItemsSource = newVM.ListOfDiscreteTags;

            loopTagCB.ItemsSource = newVM.ListOfTags;

            qpTagCB.ItemsSource = newVM.ListOfTags;

            // These two text boxes bind to `LSST` instead of inheriting the window's view model.
            loop1TB.DataContext = newVM.LSST;
            loop2TB.DataContext = newVM.LSST;

            // `PreviewTextInput` tunnels, so hooking the grid filters typing in every cell editor
            // inside it.
            disGrid.PreviewTextInput += doPreviewTextInput;
            almGrid.PreviewTextInput += doPreviewTextInput;
            pbGrid.PreviewTextInput += doPreviewTextInput;
            ledGrid.PreviewTextInput += doPreviewTextInput;
            loopGrid.PreviewTextInput += doPreviewTextInput;
            qpGrid.PreviewTextInput += doPreviewTextInput;

        }
        /// <summary>
        /// Reuses an existing view model, so the screen opens on its current state; the wiring
        /// matches the other constructor.
        /// </summary>
        public PanelDataScreen(ViewModel.PanelDataScreenViewModel passVM)
        {

            InitializeComponent();
            PreviewKeyDown += dgrid_KeyDown;
            newVM = passVM;
            DataContext = newVM;
            disListCB.ItemsSource = newVM.ListOfAnalogTags;

            almListCB.ItemsSource = newVM.ListOfDiscreteTags;


            //need discrete tags
            pbTagCB.ItemsSource = newVM.ListOfDiscreteTags;


            //need discrete tags
            ledTagCB.ItemsSource = newVM.ListOfDiscreteTags;

            loopTagCB.ItemsSource = newVM.ListOfTags;

            qpTagCB.ItemsSource = newVM.ListOfTags;

            loop1TB.DataContext = newVM.LSST;
            loop2TB.DataContext = newVM.LSST;

            disGrid.PreviewTextInput += doPreviewTextInput;
            almGrid.PreviewTextInput += doPreviewTextInput;
            pbGrid.PreviewTextInput += doPreviewTextInput;
            ledGrid.PreviewTextInput += doPreviewTextInput;
            loopGrid.PreviewTextInput += doPreviewTextInput;
            qpGrid.PreviewTextInput += doPreviewTextInput;

        }
        void doPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops a disallowed character before it reaches the cell.
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// The pattern lists the allowed characters: letters, digits, underscore, period, space,
        /// percent, hash, dollar, asterisk, slash, equals and hyphen. Any other character makes it
        /// match, so "TAG_1.PV" passes and "A;B" fails. An empty string has nothing to match and is
        /// allowed.
        /// </summary>
        private static bool IsTextAllowed(string text)

        {

            Regex regex = new Regex("[^a-zA-Z0-9_. %#$*/=-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);

        }
        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Data that is not text is never pasted. Text is rejected as a whole if any character
            // fails `IsTextAllowed`.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
        private void tagCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {   

            // Selection handling lives in the view model, which receives the original sender and
            // arguments.
            newVM.tagCB_SelectionChanged(sender, e);

            
        }

        /// <summary>
        /// Any edit still open in a grid is cancelled, so closing discards uncommitted cell text.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {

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

            //Call the Base class
            base.OnClosing(e);
        }
        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
            // Modifiers must be exactly Control, so for example Ctrl+Shift+Enter does not close.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.Return)
                {
                    this.Close();
                }
            }
        }
    }
}
