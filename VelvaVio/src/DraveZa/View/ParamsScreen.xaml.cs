/*
 * Edits a designer block's parameters on a cloned list of inputs and writes them back only when
 * the user confirms. The constructor clones the inputs, binds the grid and wires the edit and key
 * handlers. InEditMode is set when a cell edit begins and cleared when it ends, so dgrid_KeyDown
 * knows whether a key drives the open editor or starts a new edit. dgrid_CellEditEnding turns the
 * typed text into internal units through undoScaling and checks the result against Min and Max.
 * confChangesAndClose installs the clones in the block and repoints this block's incoming
 * connections to them by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using DraveZa.View.DesignerCanvas;
using DraveZa.ViewModel;
using DraveZa_Library;

namespace DraveZa.View
{
    public partial class ParamsScreen : Window
    {
        App bas = App.Instance;
        /// <summary>
        /// Maps each key accepted by IsKeyADigit to the character it types, and seeds a new edit
        /// with that character.
        /// </summary>
        Dictionary<Key, char> numbers = new Dictionary<Key, char>();
        DesignerItem thisItem;
        BlockVM thisBlock;
        int newNum;
        /// <summary>
        /// Working copies: the block keeps its original inputs until confChangesAndClose assigns
        /// this list to it.
        /// </summary>
        List<BlockItem> editedInputs;
        bool InEditMode;
        public ParamsScreen(DesignerItem item)
        {
            this.Owner = bas.StartWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();

            thisItem = item;
            thisBlock = (BlockVM)item.Content;
            this.editedInputs = thisBlock.CloneInputs();

            dgrid.BeginningEdit += dgrid_BeginningEdit;
            dgrid.CellEditEnding += dgrid_CellEditEnding;
            // PreviewKeyDown tunnels, so Return and digit keys reach dgrid_KeyDown before the
            // grid's own key handling.
            dgrid.PreviewKeyDown += dgrid_KeyDown;

            #region Preview key down dictionary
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
            #endregion
            // Hidden items are shown only in debug mode; otherwise the grid gets a filtered list
            // that still holds the same BlockItem objects as editedInputs, so edits made there still land
            // in editedInputs.
            if (App.Instance.DebugMode)
            {
                dgrid.ItemsSource = editedInputs;
            }
            else
            {
                var tmpList = new List<BlockItem>();
                foreach (BlockItem bi in editedInputs)
                {
                    if (!bi.Hidden)
                        tmpList.Add(bi);
                }
                dgrid.ItemsSource = tmpList;
            }
            blockNumtxtBox.Text = thisBlock.blockNumber.ToString();
            commenttxtBox.Text = item.Comments;
        }

        private void dgrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            InEditMode = true;
        }
        /// <summary>
        /// Depth-first search that tests each child before descending into it and returns the first
        /// descendant of type T, or null when there is none.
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

        /// <summary>
        /// Accepts exactly the keys present in numbers, so the lookup on the digit path cannot
        /// miss.
        /// </summary>
        public static bool IsKeyADigit(Key key)
        {
            if ((key >= Key.D0 & key <= Key.D9) | (key >= Key.NumPad0 & key <= Key.NumPad9) 
                | key == Key.OemPeriod | key == Key.Decimal)
                return true;
            return false;
        }
        /// <summary>
        /// Ctrl+Return commits and confirms. In edit mode, Escape cancels and Up or Down commits.
        /// Otherwise, Return or a digit opens the Value cell of the selected row.
        /// </summary>
        private void dgrid_KeyDown(object sender, KeyEventArgs e)
        {
            // The modifiers must equal Control alone, so Ctrl+Shift+Return does not match.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.Return)
                {
                    dgrid.CommitEdit();
                    confChangesAndClose();
                }
            }
            else if (InEditMode)
            {
                if (e.Key == Key.Escape)//Cancels editing when escape is pressed
                {
                    dgrid.CancelEdit();
                }
                if (e.Key == Key.Up || e.Key == Key.Down)//Commits edit when Arrow keys are pressed
                {
                    dgrid.CommitEdit();
                }
            }
            else
            {
                if (e.Key == Key.Return)
                {
                    // ContainerFromIndex gives null when the row has not been generated, and then
                    // only the key is swallowed.
                    DataGridRow row = dgrid.SelectedIndex < 0
                                        ? null
                                        : (DataGridRow)dgrid.ItemContainerGenerator.ContainerFromIndex
                                                                                               (dgrid.SelectedIndex);
                    if (row != null)
                    {
                        DataGridCellsPresenter presenter = null;
                        DataGridCell cell = null;
                        for (int column = 0; column < dgrid.Columns.Count; column++)
                        {
                            // The target column is found by its header text, so renaming the Value
                            // header disables this path.
                            if (dgrid.Columns[column].Header.ToString() == "Value")
                            {
                                presenter = GetVisualChild<DataGridCellsPresenter>(row);
                                if (presenter == null)
                                {
                                    // The cells presenter is missing when the row's cells are not
                                    // realised; scrolling the cell into view creates it before the
                                    // second lookup.
                                    dgrid.ScrollIntoView(row, dgrid.Columns[column]);
                                    presenter = GetVisualChild<DataGridCellsPresenter>(row);
                                }
                                cell = (DataGridCell)presenter?.ItemContainerGenerator.ContainerFromIndex(column);
                                row.IsSelected = true;

                                if (cell == null) { break; }

                                // Focusing the cell makes it the current cell, so BeginEdit opens
                                // the Value cell rather than whichever cell was current.
                                cell.Focus();
                                break;
                            }
                        }
                        e.Handled = true;
                        dgrid.BeginEdit();
                        TextBox tb = cell == null ? null : GetVisualChild<TextBox>(cell);
                    }
                    // Return is marked handled even when no row is selected.
                    e.Handled = true;
                }
                if (IsKeyADigit(e.Key))
                {
                    DataGridRow row = dgrid.SelectedIndex < 0
                                        ? null
                                        : (DataGridRow)dgrid.ItemContainerGenerator.ContainerFromIndex
                                                                                               (dgrid.SelectedIndex);
                    if (row != null)
                    {
                        DataGridCellsPresenter presenter = null;
                        DataGridCell cell = null;
                        for (int column = 0; column < dgrid.Columns.Count; column++)
                        {
                            if (dgrid.Columns[column].Header.ToString() == "Value")
                            {
                                presenter = GetVisualChild<DataGridCellsPresenter>(row);
                                if (presenter == null)
                                {
                                    dgrid.ScrollIntoView(row, dgrid.Columns[column]);
                                    presenter = GetVisualChild<DataGridCellsPresenter>(row);
                                }
                                cell = (DataGridCell)presenter?.ItemContainerGenerator.ContainerFromIndex(column);
                                row.IsSelected = true;

                                if (cell == null) { break; }

                                cell.Focus();
                                break; 
                            }
                        }
                        e.Handled = true;
                        dgrid.BeginEdit();
                        TextBox tb = cell == null ? null : GetVisualChild<TextBox>(cell);
                        if (tb != null)
                        {
                            // The editor text is replaced by the pressed digit, so typing starts a
                            // new value; for example, pressing 7 over "12.5" gives "7" with the
                            // caret after it.
                            tb.Text = numbers[e.Key].ToString();
                            tb.CaretIndex = tb.Text.Length;
                        }
                    }
                    e.Handled = true;
                }
            }
        }
        //This is whats going to handle Validating the newly entered value and reverting back to the old one
        private void dgrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // A cancelled edit (Escape) keeps the old value and only leaves edit mode.
            if (e.EditAction == DataGridEditAction.Cancel)
            {
                InEditMode = false;
                return;
            }
            DataGridRow tempR = (DataGridRow)e.Row;
            DataGridColumn tempC = e.Column;
            BlockItem editedItem = (BlockItem)tempR.Item;
            // Read before Value can change, so the text can be restored if the new entry fails.
            double oldVal = Convert.ToDouble(editedItem.Value);
            double max = Convert.ToDouble(editedItem.Max);
            double min = Convert.ToDouble(editedItem.Min);

            ContentPresenter parent_cell = (ContentPresenter)e.EditingElement;
            // The editing element is a template's ContentPresenter, so the text box is looked up
            // by its template name valBox.
            TextBox textInput = (TextBox)parent_cell.ContentTemplate.FindName("valBox", parent_cell);
            try
            {
                // undoScaling returns internal units, so Min and Max are compared in those units;
                // text that does not parse throws and is caught below.
                double newVal = undoScaling(editedItem, textInput.Text); ;
                if (newVal > max | newVal < min)//throw error if the value isnt valid
                {
                    // Setting Cancel keeps the cell in edit mode so the user can correct the
                    // value.
                    e.Cancel = true;
                    MessageBox.Show(this, "Value is not within the Min-Max range", "Value not Commited", MessageBoxButton.OK);
                }
                else
                {
                    if (editedItem.DisplayDecPt == 0)
                    {
                        // Convert.ToInt32 rounds to the nearest even integer on a tie, so 12.5
                        // becomes "12" and 13.5 becomes "14".
                        int i = Convert.ToInt32(newVal);
                        editedItem.Value = i.ToString();
                    }
                    else
                        editedItem.Value = newVal.ToString();
                }
            }
            catch (Exception ex)
            {
                // A TimeoutException raised while storing the value gets its own message. Every
                // other failure, including parse and overflow errors, is reported as an invalid
                // value.
                if (ex is TimeoutException)
                {
                    MessageBox.Show(this, "PCC4 has not responded.  Value may not have been written.  Examine Block I/O may need to be restarted as well.", "No Response", MessageBoxButton.OK);
                    e.Cancel = true;
                }
                else
                {
                    MessageBox.Show(this, "Value is not valid", "Value is not Valid", MessageBoxButton.OK);
                    e.Cancel = true;
                }
                // The old value is in internal units, so for scaled items it is converted back
                // to display units before it is restored.
                textInput.Text = (editedItem.InternalType != "BIT" && editedItem.InternalDecPt != 0
                                    ? oldVal / Math.Pow(10, editedItem.InternalDecPt)
                                    : oldVal).ToString();
            }
            // A rejected value keeps the cell open, so the grid is still editing.
            InEditMode = e.Cancel;

        }
        /// <summary>
        /// Turns typed display text into the internal value. BIT items and plain numbers are parsed
        /// as typed. With InternalDecPt 2, "1.5" is padded to "1.500" and gives 150, and "3" gives
        /// "3.00" and 300.
        /// </summary>
        private double undoScaling(BlockItem item, string newVal)
        {
            if (item.InternalType != "BIT")
            {
                if (item.InternalDecPt != 0)
                {

                    // The padding zeros only lengthen the fraction, and the value stays the same.
                    if (newVal.Contains('.'))
                    {
                        for (int i = 0; i < item.DisplayDecPt; i++)
                        {
                            newVal += '0';
                        }
                    }
                    else
                    {
                        newVal += '.';
                        for (int i = 0; i < item.DisplayDecPt; i++)
                        {
                            newVal += '0';
                        }

                    }

                    return Convert.ToDouble(newVal) * Math.Pow(10, item.InternalDecPt);
                }
                else
                {
                    // Text with no period is parsed as typed.
                    if (newVal.Contains('.') && (newVal.Length - newVal.IndexOf('.') - 1) < item.DisplayDecPt)
                    {
                        // With DisplayDecPt 2, "1.5" has one fraction digit, so "15" becomes ".15"
                        // and parses as 0.15.
                        newVal = newVal.Remove(newVal.IndexOf('.'), 1);
                        newVal = newVal.Insert(newVal.Length - item.DisplayDecPt, ".");
                    }
                    return Convert.ToDouble(newVal);
                }
            }
            else
                return Convert.ToDouble(newVal);
        }
        private void confChangesAndClose()
        {
            // Text that is not a number or lies outside the short range is rejected before any
            // change is applied.
            short parsedNum;
            // Runs before anything is assigned, so an invalid block number leaves the block
            // untouched and the window open.
            if (!short.TryParse(blockNumtxtBox.Text, out parsedNum))
            {
                MessageBox.Show(this, "Block number is not valid", "Value is not Valid", MessageBoxButton.OK);
                return;
            }
            newNum = parsedNum;
            // From here on the block holds the edited clones.
            thisBlock.Inputs = this.editedInputs;
            thisBlock.blockNumber = newNum;
            thisItem.Comments = commenttxtBox.Text;

            // GetConnectors fills Cons with this item's connectors; the cast requires the item's
            // parent to be a DesignerCanvas.
            List<DraveZa.View.DesignerCanvas.Connector> Cons = new List<DraveZa.View.DesignerCanvas.Connector>();
            ((DraveZa.View.DesignerCanvas.DesignerCanvas)thisItem.Parent).GetConnectors(thisItem, Cons);
           var dc = Cons;

            foreach (DraveZa.View.DesignerCanvas.Connector con in dc)
            {
                foreach (DraveZa.View.DesignerCanvas.Connection c in con.conVMod.ConnectionsLt)
                {
                    // Only connections that end at this block are updated. They still reference
                    // the BlockItem objects replaced above, so each one is matched by Name to its
                    // clone.
                    if (c.connVMod.SinkCt == con)
                    {
                        foreach (BlockItem newBi in thisBlock.Inputs)// sets correct BlockItem
                        {
                            if (newBi.Name == c.connVMod.InputBi.Name)
                            {
                                c.connVMod.InputBi = newBi;
                            }
                        }
                    }
                }
            }
            thisBlock.changeTextBlock(); //Changes the text block so data formatting is correct

            thisItem.Content = thisBlock;
            this.Close();
        }

        /// <summary>
        /// The same confirm path as Ctrl+Return in the grid.
        /// </summary>
        private void confChanges_Click(object sender, RoutedEventArgs e)
        {
            confChangesAndClose();
        }
    }
}
