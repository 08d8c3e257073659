/*
 * Lets the user link an off-page designer block to an off-page connector, either by picking one
 * from a sorted, prefix-filtered grid of the canvas's connectors or by typing a name. The grid's
 * source comes from the node manager of the parent canvas's target controller (FSC or PC4).
 * Confirming by double-click or button detaches the block from its current connector and attaches
 * it to the chosen one. It then rewrites the block's label by round-tripping its content through
 * XAML and resizes the block to fit the new text. When the node manager already holds nodes, it
 * finally runs that manager's quick check.
 */
using VelvaVio.View.DesignerCanvas;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;

namespace VelvaVio.View
{
    /// <summary>
    /// Window for selecting which off page connector to assign to the block
    /// </summary>
    public partial class OffPageScreen : Window
    {
        /// <summary>
        /// Application instance, used to make the main window this dialog's owner so it opens
        /// centred over it.
        /// </summary>
        private App bas;
        DesignerItem thisblock;
        Connection nC;
        /// <summary>
        /// Name of the connector the block was linked to when the window opened, or null; the
        /// confirm handlers search the serialized label for Text="previousName" to replace the old
        /// caption.
        /// </summary>
        string previousName;
        public OffPageScreen(DesignerItem thisoffpage)
        {
            bas = App.Instance;
            Owner = bas.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();


            // The block's parent must be a DesignerCanvas; its view model decides which node
            // manager's connector list feeds the grid, and for a controller type other than FSC or
            // PC4 ItemsSource stays unset.
            DesignerCanvas.DesignerCanvas parentCanvas = (DesignerCanvas.DesignerCanvas)thisoffpage.Parent;
            if (parentCanvas.canVMod.TargetController == ControllerType.FSC)
            {
                offGrid.ItemsSource = parentCanvas.canVMod.fscNMtoUse.OffpageConnectors.offPageConnectors;
            }
            if(parentCanvas.canVMod.TargetController == ControllerType.PC4)
            {
                offGrid.ItemsSource = parentCanvas.canVMod.pcc4NMtoUse.offpageconnectors.offPageConnectors;
            }
            thisblock = thisoffpage;
            if(thisblock.offscreenBlock != null)
            {
                previousName = thisblock.offscreenBlock.Name;
                offGrid.SelectedItem = previousName;
            }
            offGrid.MouseDoubleClick += offGrid_MouseDoubleClick;
            textbox1.PreviewTextInput += Addr_PreviewTextInput;
            textbox1.TextChanged += textbox1_TextChanged;
            textbox1.Focus();
            // Sorting the default view by Name orders the grid alphabetically, and a null filter
            // shows every connector at first; the text box later filters this same view, so typing
            // narrows the grid in place.
            ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(offGrid.ItemsSource);
            view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            view.Filter = null;
        }


        private void Addr_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled stops disallowed characters from reaching the text box.
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// Rejects any input containing a character other than ASCII letters, digits, underscore or
        /// dot, e.g. "AB_1.x" passes but "A-B" does not.
        /// </summary>
        private static bool IsTextAllowed(string text)
        {
            var regex = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9_.]+");

            return !regex.IsMatch(text);
        }

        private void textbox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            var txt = (TextBox)sender;
            string filter = txt.Text;
            // get the default view of the ListBox ItemsSource collection
            ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(offGrid.ItemsSource);
            view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            // An empty box clears the filter; otherwise the test is a case-insensitive prefix
            // match on the name, so "ab" keeps "ABC1" and "ab_x" but drops "XAB".
            if (filter == "")
            {
                view.Filter = null;
            }
            else
            {
                // Each item is cast to OffPageConnector, and ToUpper on both sides makes the
                // prefix test ignore case.
                view.Filter = o => (o as OffPageConnector).Name.ToUpper().StartsWith(filter.ToUpper());
            }
        }

        /// <summary>
        /// Double-clicking a row confirms it at once; with no row selected nothing happens.
        /// </summary>
        private void offGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (offGrid.SelectedIndex != -1)
            {
                // The block is first removed from its old connector so it is not listed under two
                // connectors.
                if (thisblock.offscreenBlock != null)
                {
                    thisblock.offscreenBlock.removeItem(thisblock);
                }
                OffPageConnector thisOffpage = offGrid.SelectedItem as OffPageConnector;
                thisblock.offscreenBlock = thisOffpage;
                thisblock.OffPageName = thisOffpage.Name;
                thisOffpage.addItem(thisblock);
                // The label is changed by serializing the block's content to XAML and replacing
                // the Text attribute; the new name is XML-escaped so characters such as & or <
                // keep the markup loadable.
                string blockXml = XamlWriter.Save(thisblock.Content);
                string newXml;
                // If the block was linked to a different connector before, its old name is the
                // text to replace; otherwise the placeholder caption "Offpage" is, and re-choosing
                // the same connector also falls to this second branch.
                if (previousName != null && previousName != thisblock.OffPageName)
                {
                    newXml = blockXml.Replace("Text=\"" + previousName + "\"", "Text=\"" + SecurityElement.Escape(thisblock.OffPageName) + "\"");
                }
                else
                {
                    newXml = blockXml.Replace("Text=\"Offpage\"", "Text=\"" + SecurityElement.Escape(thisblock.OffPageName) + "\"");
                }
                
                // Loading the edited XAML builds a new visual tree that replaces the old content;
                // the next lines assume it is a Border whose Child is a TextBlock.
                Object newContent = XamlReader.Load(XmlReader.Create(new StringReader(newXml)));
                thisblock.Content = newContent;
                Border BD = (Border)thisblock.Content;
                TextBlock TB = (TextBlock)BD.Child;
                TB.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                // Measures the new caption in the TextBlock's own font to size the block.
                System.Windows.Media.FormattedText ft = new System.Windows.Media.FormattedText(TB.Text,
                                                                                                System.Globalization.CultureInfo.CurrentCulture, 
                                                                                                System.Windows.FlowDirection.LeftToRight, 
                                                                                                new Typeface(TB.FontFamily,
                                                                                                            TB.FontStyle, 
                                                                                                            TB.FontWeight, 
                                                                                                            TB.FontStretch), 
                                                                                                TB.FontSize, 
                                                                                                Brushes.Black);
                Size nSize = new Size(ft.Width, ft.Height);
                // Widths below 20 are raised to 40, giving a minimum block width.
                if(ft.Width < 20)
                {
                    nSize.Width = 40;
                }
                // The width is rounded to whole pixels, divided into 20-pixel units, and two units
                // are added: a 57.3-wide caption gives 57 / 20 = 2, then 4 units, so the border is
                // 20 * 4 + 5 = 85 wide; a short caption lifted to 40 gives the same 85.
                int newWidth = System.Convert.ToInt32(nSize.Width) / 20;
                newWidth++;
                newWidth++;
                TB.Width = nSize.Width;
                TB.Height = nSize.Height;
                BD.Width = (20* newWidth + 5);
                // Height is fixed at 25 whatever the text height.
                BD.Height = 25;


                // The designer item takes the border's size so its frame matches the label.
                thisblock.Width = BD.Width;
                thisblock.Height = BD.Height;
                DesignerCanvas.DesignerCanvas canvas = (DesignerCanvas.DesignerCanvas)thisblock.Parent;
                // The controller's node manager re-runs its check only when it already holds
                // nodes.
                if (canvas.canVMod.TargetController == ControllerType.PC4 && canvas.canVMod.pcc4NMtoUse.Nodes.Count > 0)
                {
                    canvas.canVMod.pcc4NMtoUse.quickCheck();
                }
                if (canvas.canVMod.TargetController == ControllerType.FSC && canvas.canVMod.fscNMtoUse.Nodes.Count > 0)
                {
                    canvas.canVMod.fscNMtoUse.QuickCheck();
                }
                // WPF throws if DialogResult is set on a window not shown with ShowDialog, so it
                // is set only when the thread is modal.
                if (System.Windows.Interop.ComponentDispatcher.IsThreadModal)
                {
                    DialogResult = true;
                }
                Close();
            }
        }
        /// <summary>
        /// Confirms in one of three ways: a selected grid row wins; failing that, a typed name
        /// joins the connector of that name or creates a new one; with neither, the result is
        /// false.
        /// </summary>
        private void confirm_button_Click(object sender, RoutedEventArgs e)
        {

            DesignerCanvas.DesignerCanvas parentCanvas = (DesignerCanvas.DesignerCanvas)thisblock.Parent;
            
            if (offGrid.SelectedIndex != -1)
            {
                if (thisblock.offscreenBlock != null)
                {
                    thisblock.offscreenBlock.removeItem(thisblock);
                }
                OffPageConnector thisOffpage = offGrid.SelectedItem as OffPageConnector;
                thisblock.offscreenBlock = thisOffpage;
                thisblock.OffPageName = thisOffpage.Name;
                thisOffpage.addItem(thisblock);
                string blockXml = XamlWriter.Save(thisblock.Content);
                string newXml;
                if (previousName != null && previousName != thisblock.OffPageName)
                {
                    newXml = blockXml.Replace("Text=\"" + previousName + "\"", "Text=\"" + SecurityElement.Escape(thisblock.OffPageName) + "\"");
                }
                else
                {
                    newXml = blockXml.Replace("Text=\"Offpage\"", "Text=\"" + SecurityElement.Escape(thisblock.OffPageName) + "\"");
                }
                
                Object newContent = XamlReader.Load(XmlReader.Create(new StringReader(newXml)));
                thisblock.Content = newContent;

                // Setting DialogResult on a modal window closes it, but the resize and check after
                // the branches still run in this handler.
                DialogResult = true;
            }
            else if (textbox1.Text != "")
            {
                
                if (thisblock.offscreenBlock != null)
                {
                    thisblock.offscreenBlock.removeItem(thisblock);
                }
                // A typed name matching an existing connector of the target node manager adds the
                // block to it; an unknown name makes a new OffPageConnector from the block, the
                // name and the manager's connector collection.
                if (parentCanvas.canVMod.TargetController == ControllerType.PC4)
                {
                    if (parentCanvas.canVMod.pcc4NMtoUse.offpageconnectors.offpageconnectorNames.Contains(textbox1.Text))
                    {
                        OffPageConnector thisOffpage = parentCanvas.canVMod.pcc4NMtoUse.offpageconnectors.getOFFpageConnector(textbox1.Text);
                        thisOffpage.addItem(thisblock);
                    }
                    else
                    {
                        OffPageConnector newOffpage = new OffPageConnector(thisblock, textbox1.Text, parentCanvas.canVMod.pcc4NMtoUse.offpageconnectors);
                    }
                }
                if (parentCanvas.canVMod.TargetController == ControllerType.FSC)
                {
                    if (parentCanvas.canVMod.fscNMtoUse.OffpageConnectors.offpageconnectorNames.Contains(textbox1.Text))
                    {
                        OffPageConnector thisOffpage = parentCanvas.canVMod.fscNMtoUse.OffpageConnectors.getOFFpageConnector(textbox1.Text);
                        thisOffpage.addItem(thisblock);
                    }
                    else
                    {
                        OffPageConnector newOffpage = new OffPageConnector(thisblock, textbox1.Text, parentCanvas.canVMod.fscNMtoUse.OffpageConnectors);
                    }
                }
                // The caption comes from the text box, whose typed characters pass through
                // IsTextAllowed.
                thisblock.OffPageName = textbox1.Text;
                string blockXml = XamlWriter.Save(thisblock.Content);
                string newXml;
                if (previousName != null && previousName != thisblock.OffPageName)
                {
                    newXml = blockXml.Replace("Text=\"" + previousName + "\"", "Text=\"" + SecurityElement.Escape(thisblock.OffPageName) + "\"");
                }
                else
                {
                    newXml = blockXml.Replace("Text=\"Offpage\"", "Text=\"" + SecurityElement.Escape(thisblock.OffPageName) + "\"");
                }

                Object newContent = XamlReader.Load(XmlReader.Create(new StringReader(newXml)));
                thisblock.Content = newContent;
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
                Close();
            }

            // This resize mirrors the double-click handler: same 20-pixel units, two extra units
            // and fixed height of 25.
            Border BD = (Border)thisblock.Content;
            TextBlock TB = (TextBlock)BD.Child;
            TB.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            System.Windows.Media.FormattedText ft = new System.Windows.Media.FormattedText(TB.Text,
                                                                                            System.Globalization.CultureInfo.CurrentCulture,
                                                                                            System.Windows.FlowDirection.LeftToRight,
                                                                                            new Typeface(TB.FontFamily,
                                                                                                        TB.FontStyle,
                                                                                                        TB.FontWeight,
                                                                                                        TB.FontStretch),
                                                                                            TB.FontSize,
                                                                                            Brushes.Black);
            Size nSize = new Size(ft.Width, ft.Height);
            if (ft.Width < 20)
            {
                nSize.Width = 40;
            }
            int newWidth = System.Convert.ToInt32(nSize.Width) / 20;
            newWidth++;
            newWidth++;
            TB.Width = nSize.Width;
            TB.Height = nSize.Height;
            BD.Width = (20 * newWidth + 5);
            BD.Height = 25;


            thisblock.Width = BD.Width;
            thisblock.Height = BD.Height;
            // As in the double-click path, the node manager's check runs only when it has nodes.
            if (parentCanvas.canVMod.TargetController == ControllerType.PC4 && parentCanvas.canVMod.pcc4NMtoUse.Nodes.Count > 0)
            {
                parentCanvas.canVMod.pcc4NMtoUse.quickCheck();
            }
            if (parentCanvas.canVMod.TargetController == ControllerType.FSC && parentCanvas.canVMod.fscNMtoUse.Nodes.Count > 0)
            {
                parentCanvas.canVMod.fscNMtoUse.QuickCheck();
            }
        }
    }
}
