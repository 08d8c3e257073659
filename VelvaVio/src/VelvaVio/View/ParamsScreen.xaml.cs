/*
 * Edits one designer block's inputs, block number and comment in a dialog. It works on a clone of
 * the inputs, so nothing reaches the block until confirmation. The grid shows only the non-hidden
 * clones, and grid edits change those same objects. A keyboard handler lets Enter or a numeric key
 * open the selected row's "Value" cell, while Ctrl+Enter commits and confirms. Each committed
 * value is converted to stored units, checked against the item's Min and Max, and applied as a
 * `Command.Action` on the canvas. On confirmation the clones replace the block's inputs, and
 * incoming connections are rebound to them by input name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DraveZa_Library;
using System.Windows.Controls.Primitives;

namespace VelvaVio.View
{
    /// <summary>
    /// Interaction logic for ParamsScreen.xaml
    /// </summary>
    public partial class ParamsScreen : Window
    {
        /// <summary>
        /// The designer item being edited. Its `Content` is the `BlockVM` and its `Parent` is the
        /// `DesignerCanvas`.
        /// </summary>
        private View.DesignerCanvas.DesignerItem thisItem;

        private ViewModel.BlockVM thisBlock;
        private int newNum;

        /// <summary>
        /// Cloned inputs, including hidden ones. They become `thisBlock.Inputs` on confirmation.
        /// </summary>
        private List<BlockItem> editedInputs;
        /// <summary>
        /// Maps each key accepted by `IsKeyADigit` to the character it types. The two cover the
        /// same 24 keys, so the lookup in `dgrid_KeyDown` always finds its key.
        /// </summary>
        readonly Dictionary<Key, char> numbers = new Dictionary<Key, char>();

        /// <summary>
        /// Set by `BeginningEdit` and cleared when an edit ends and is not kept open. It decides
        /// whether keys start an edit or act on the open one.
        /// </summary>
        private bool InEditMode;

        /// <summary>
        /// Passed by reference to each applied action, which may move it.
        /// </summary>
        public int UndoRedoIndex = 0;
        private App bas = App.Instance;
        public Dictionary<int, Command.Action> UndoRedoStack = new Dictionary<int, Command.Action>();

        public ParamsScreen(View.DesignerCanvas.DesignerItem item)
        {
            // The `as` cast yields null if `StartWindow` is not a `Window`, and the dialog then
            // has no owner.
            Owner =bas.StartWindow as Window;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            thisItem = item;
            thisBlock = (ViewModel.BlockVM)item.Content;
            // Working on a clone means closing without confirming leaves the block's inputs
            // unchanged.
            editedInputs = thisBlock.CloneInputs();

            List<BlockItem> visibleInputs = new List<BlockItem>();

            // Hidden inputs stay in editedInputs and are written back on confirm. They are only left out
            // of the grid.
            foreach (BlockItem i in editedInputs){
                if (i.Hidden == false)
                {
                    visibleInputs.Add(i);
                }
            }


            // The grid's rows are the same `BlockItem` objects held in `editedInputs`, so cell
            // edits land in the clone list.
            dgrid.ItemsSource = visibleInputs;
            blockNumtxtBox.Text = thisBlock.blockNumber.ToString();
            commenttxtBox.Text = item.Comments;
            dgrid.BeginningEdit += dgrid_BeginningEdit;
            dgrid.CellEditEnding += dgrid_CellEditEnding;
            dgrid.PreviewKeyDown += dgrid_KeyDown;

            numbers.Add(Key.D1, '1');
            numbers.Add(Key.D2, '2');
            numbers.Add(Key.D3, '3');
            numbers.Add(Key.D4, '4');
            numbers.Add(Key.D5, '5');
            numbers.Add(Key.D6, '6');
            numbers.Add(Key.D7, '7');
            numbers.Add(Key.D8, '8');
            numbers.Add(Key.D9, '9');
            numbers.Add(Key.D0, '0');
            numbers.Add(Key.Decimal, '.');
            numbers.Add(Key.OemPeriod, '.');
            numbers.Add(Key.OemMinus, '-');
            numbers.Add(Key.Subtract, '-');
            numbers.Add(Key.NumPad0, '0');
            numbers.Add(Key.NumPad1, '1');
            numbers.Add(Key.NumPad2, '2');
            numbers.Add(Key.NumPad3, '3');
            numbers.Add(Key.NumPad4, '4');
            numbers.Add(Key.NumPad5, '5');
            numbers.Add(Key.NumPad6, '6');
            numbers.Add(Key.NumPad7, '7');
            numbers.Add(Key.NumPad8, '8');
            numbers.Add(Key.NumPad9, '9');


        }
        /// <summary>
        /// Raised for every way an edit starts, including the `BeginEdit` calls in `dgrid_KeyDown`.
        /// </summary>
        private void dgrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            InEditMode = true;

        }

        /// <summary>
        /// Searches depth-first and returns the first descendant of type T, testing each child
        /// before its subtree. It returns null when there is none, because `default(T)` is null for
        /// a `Visual`.
        /// </summary>
        private static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < numVisuals; i++)
            {

                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);

                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }

            }

            return child;
        }

        public static bool IsKeyADigit(Key key)
        {
            // Uses ranges because `Key.D0`–`D9` and `NumPad0`–`NumPad9` are contiguous enum
            // values.
            if ((key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9) || key == Key.Decimal || key == Key.OemPeriod || key == Key.OemMinus || key == Key.Subtract)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Three cases. Ctrl+Enter confirms in any mode. Outside an edit, Enter or a numeric key
        /// opens the Value cell of the selected row. Inside an edit, Escape cancels and Up or Down
        /// commits.
        /// </summary>
        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {


            //Edit
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.Return)
                {
                    // Committing first sends the open cell through `dgrid_CellEditEnding`, so its
                    // value is in `editedInputs` before they are written back.
                    dgrid.CommitEdit();
                    confChangesAndClose();
                }
            }
            else if (!InEditMode)
            {
                //Retrieve Row
                if (e.Key == Key.Return)
                {
                    // Null when nothing is selected or the row has no generated container, such as
                    // a virtualized row; then nothing opens, but the key is still handled.
                    DataGridRow targetRow = (dgrid.SelectedIndex < 0) ? null : (DataGridRow)dgrid.ItemContainerGenerator.ContainerFromIndex(dgrid.SelectedIndex);

                    if (targetRow != null)
                    {
                        DataGridCellsPresenter presenter = null;
                        DataGridCell gridCell = null;
                        for (int i = 0; i < dgrid.Columns.Count; i++)
                        {
                            // The column is found by header text, so renaming the "Value" header
                            // in XAML stops these shortcuts from finding it.
                            if (dgrid.Columns[i].Header.ToString() == "Value")
                            {
                                // The cells presenter may not exist until the row is laid out, so
                                // the row is scrolled into view and searched again.
                                presenter = GetVisualChild<DataGridCellsPresenter>(targetRow);
                                if (presenter == null)
                                {
                                    // now try to bring into view and retrieve the cell
                                    dgrid.ScrollIntoView(targetRow, dgrid.Columns[i]);
                                    presenter = GetVisualChild<DataGridCellsPresenter>(targetRow);
                                }
                                // The column index is used as the cell index, since the presenter
                                // generates cells in column order.
                                gridCell = (DataGridCell)presenter?.ItemContainerGenerator.ContainerFromIndex(i);
                                targetRow.IsSelected = true;
                                if (gridCell == null)
                                {
                                    break;
                                }
                                else
                                {
                                    // Focusing the cell makes it current, so the following
                                    // `BeginEdit` opens this cell.
                                    gridCell.Focus();
                                }

                                break;
                            }
                        }

                        // Handling Enter stops the grid's default move to the next row.
                        e.Handled = true;

                        dgrid.BeginEdit();
                        TextBox target2 = gridCell == null ? null : GetVisualChild<TextBox>(gridCell);

                    }
                    e.Handled = true;
                }
                else if (IsKeyADigit(e.Key))
                {
                    //Retrieve Row
                    DataGridRow targetRow = (dgrid.SelectedIndex < 0) ? null : (DataGridRow)dgrid.ItemContainerGenerator.ContainerFromIndex(dgrid.SelectedIndex);

                    if (targetRow != null)
                    {
                        DataGridCellsPresenter presenter = null;
                        DataGridCell gridCell = null;
                        for (int i = 0; i < dgrid.Columns.Count; i++)
                        {
                            if (dgrid.Columns[i].Header.ToString() == "Value")
                            {
                                presenter = GetVisualChild<DataGridCellsPresenter>(targetRow);
                                if (presenter == null)
                                {
                                    // now try to bring into view and retrieve the cell
                                    dgrid.ScrollIntoView(targetRow, dgrid.Columns[i]);
                                    presenter = GetVisualChild<DataGridCellsPresenter>(targetRow);
                                }
                                gridCell = (DataGridCell)presenter?.ItemContainerGenerator.ContainerFromIndex(i);
                                targetRow.IsSelected = true;
                                if (gridCell == null)
                                {
                                    break;
                                }
                                else
                                {
                                    gridCell.Focus();
                                }

                                break;
                            }
                        }

                        // Marked handled so the grid does no further processing of the key.
                        e.Handled = true;

                        dgrid.BeginEdit();
                        TextBox target2 = gridCell == null ? null : GetVisualChild<TextBox>(gridCell);
                        if (target2 != null)
                        {
                            // The pressed key replaces the old text rather than adding to it. For
                            // example, NumPad5 on a cell showing 120 leaves "5", with the caret at
                            // the end so further typing appends.
                            target2.Text = numbers[e.Key].ToString();
                            target2.CaretIndex = target2.Text.Length;
                        }
                    }
                    e.Handled = true;
                }
            }
            else
            {
                if (e.Key == Key.Escape)
                {
                    // Over-ride Default RollBack behavior
                    dgrid.CancelEdit();
                }
                else if (e.Key == Key.Up || e.Key == Key.Down)
                {

                    // Committing before the move makes each value pass the range check before
                    // another row is edited.
                    dgrid.CommitEdit();
                }
            }

        }

        private void dgrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // A cancel needs no validation; it only leaves edit mode.
            if (e.EditAction == DataGridEditAction.Cancel)
            {
                InEditMode = false;
                return;
            }
            DataGridRow row = e.Row;
            BlockItem thisItem = (BlockItem)row.Item;
            // `Value`, `Max` and `Min` are stored as strings in scaled units and parsed with the
            // invariant culture, so '.' is the separator.
            double oldVal = Convert.ToDouble(thisItem.Value, System.Globalization.CultureInfo.InvariantCulture); //Need value from block to revert
            double UpperLimit = Convert.ToDouble(thisItem.Max, System.Globalization.CultureInfo.InvariantCulture);
            double LowerLimit = Convert.ToDouble(thisItem.Min, System.Globalization.CultureInfo.InvariantCulture);
            ContentPresenter co = (ContentPresenter)e.EditingElement;
            // Relies on a TextBox named "valBox" in the Value column's editing template.
            TextBox n = (TextBox)co.ContentTemplate.FindName("valBox", co);




            //Protection in the case of a bag value.
            try
            {
                //Priorly Checking Value

                double newVal = undoScaling(thisItem, n.Text);

                // The check is in stored units. With `InternalDecPt` 2, Min 0 and Max 1000, typing
                // 12.5 gives 1250 and is rejected, while 9.99 gives 999 and is accepted.
                if (newVal > UpperLimit || newVal < LowerLimit)
                {

                    // Cancelling keeps the cell in edit mode with the typed text, so the user can
                    // correct it.
                    e.Cancel = true;

                    MessageBox.Show(this, "Value is not within the Min-Max range", "Value not Commited", MessageBoxButton.OK);
                    //If Values are not corrected then results maybe be undesirable
                }
                else
                {

                    // The change is recorded with both new and old values, and applied as a
                    // `Command.Action` rather than by assigning `thisItem.Value` directly.
                    Command.Action a = new Command.Action() { thisaction = Command.ActionTypes.eEditConfirm };
                    Command.PropertyInvoker<string> valueInvoker = new Command.PropertyInvoker<string>("Value", thisItem);

                    // "0" writes the value with no decimals. Non-bit values are already whole
                    // after truncation, while a bit value typed as 0.6 is stored as "1".
                    Command.PropertyToChange<string> changedProp = new Command.PropertyToChange<string>(Command.PropertyType.eString, valueInvoker, newVal.ToString("0"), thisItem.Value);
                    a.AffectedProperties.Add(changedProp);
                    // The action targets the canvas that holds the designer item.
                    a.targetCanvas = (View.DesignerCanvas.DesignerCanvas)this.thisItem.Parent;
                    a.applyAction(ref UndoRedoIndex);

                }
            }
            catch (Exception eX)
            {
                //Reject Edit if beyond the bands
                if (eX is System.TimeoutException)
                {
                    // A timeout is reported as the controller not responding, separately from bad
                    // input.
                    MessageBox.Show(this, "PCC4 has not responded.  Value may not have been written.  Examine Block I/O may need to be restarted as well.", "No Response", MessageBoxButton.OK);
                    e.Cancel = true;
                }
                else
                {
                    MessageBox.Show(this, "Value is not valid", "Value is not Valid", MessageBoxButton.OK);
                    e.Cancel = true;
                }
                //If Values are not corrected then results maybe be undesirable
                // Put back in the typed form undoScaling reads: scaled down for non-bit types,
                // with '.' as the separator.
                n.Text = (thisItem.InternalType.ToLower() == "bit" ? oldVal : oldVal / Math.Pow(10.0, thisItem.InternalDecPt)).ToString(System.Globalization.CultureInfo.InvariantCulture);

            }

            // A rejected value keeps the cell open, so the grid is still editing.
            InEditMode = e.Cancel;


        }
        /// <summary>
        /// Converts typed display text to stored units. Bit types are parsed as-is. Other types are
        /// multiplied by 10 to the power `InternalDecPt` and truncated toward zero: with 2 places,
        /// "1.5" becomes 150 and "-1.239" becomes -123. A parse error goes to the caller's catch.
        /// </summary>
        private double undoScaling(BlockItem item, string newVal)
        {
            double toReturn;
            if (item.InternalType.ToLower() == "bit")
            {
                toReturn = Convert.ToDouble(newVal, System.Globalization.CultureInfo.InvariantCulture);

            }
            else
            {


                double temp = Convert.ToDouble(newVal, System.Globalization.CultureInfo.InvariantCulture);
                toReturn = Math.Truncate(temp * Math.Pow(10.0, item.InternalDecPt));
            }

            return toReturn;

        }
        /// <summary>
        /// Writes nothing unless the block number parses as a `short` (-32768 to 32767); otherwise
        /// it shows a message and keeps the window open. Then it stores all inputs, hidden ones
        /// included, plus the number and comment. Because the inputs are clones, each connection
        /// ending at one of this item's connectors is pointed at the new `BlockItem` with the same
        /// name. Finally it refreshes the block text for the canvas's target controller.
        /// </summary>
        private void confChangesAndClose()
        {

            //Change Number;


            short parsedNum;
            if (!short.TryParse(blockNumtxtBox.Text, out parsedNum))
            {
                MessageBox.Show(this, "Block number is not valid", "Value is not Valid", MessageBoxButton.OK);
                return;
            }
            newNum = parsedNum;



            thisBlock.Inputs = editedInputs;
            thisBlock.blockNumber = newNum;
            thisItem.Comments = commenttxtBox.Text;

            List<View.DesignerCanvas.Connector> connectorList = new List<View.DesignerCanvas.Connector>();

            View.DesignerCanvas.DesignerCanvas cnv = (View.DesignerCanvas.DesignerCanvas)thisItem.Parent;

            cnv.GetConnectors(thisItem, connectorList);

            foreach (View.DesignerCanvas.Connector C in connectorList)
            {

                foreach (View.DesignerCanvas.Connection con in C.conVMod.ConnectionsLt)
                {
                    // Only connections whose sink is this connector are rebound. A connection
                    // whose input name has no match in the new list keeps its old item.
                    if (con.connVMod.SinkCt == C)
                    {

                        foreach (BlockItem tag in thisBlock.Inputs)
                        {
                            if (tag.Name == con.connVMod.InputBi.Name)
                            {
                                con.connVMod.InputBi = tag;
                            }
                        }
                    }
                }
            }


            // The block's displayed text is rebuilt for the controller the canvas targets.
            thisBlock.changeTextBlock(cnv.canVMod.TargetController);
            thisItem.Content = thisBlock;
            Close();

        }

        private void confChanges_Click(object sender, RoutedEventArgs e)
        {
            confChangesAndClose();
        }
    }
}
