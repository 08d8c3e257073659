/*
 * Lets the user link an off-page block on the designer canvas to an off-page connector, either by
 * picking an existing connector from a filterable grid or by typing a name. The dialog reaches the
 * node manager's connector collection through the block's parent canvas. It moves the block from
 * its old connector to the chosen one, then rewrites the block's content so its label shows the
 * connector name. The label is changed by saving the content to XAML text, replacing its Text
 * attribute and loading it back. The block is then resized to fit the text and the off-page blocks
 * are recolored.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Security;
using System.Xml;
using DraveZa.View.DesignerCanvas;
using DraveZa_Library;

namespace DraveZa.View
{
    /// <summary>
    /// Interaction logic for OffPageScreen.xaml
    /// </summary>
    public partial class OffPageScreen : Window
    {
        App bas;
        /// <summary>
        /// The off-page block being edited; its parent must be a DesignerCanvas, which the
        /// constructor and both handlers cast it to.
        /// </summary>
        DesignerItem thisblock;
        Connection nC;
        /// <summary>
        /// Name of the connector the block was linked to when the dialog opened, or null; it is
        /// used to find the label text to replace.
        /// </summary>
        string previousName;

        public OffPageScreen(DesignerItem thisoffpage)
        {
            bas = App.Instance;
            Owner = bas.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();

            // The cast throws InvalidCastException if the block's parent is not a DesignerCanvas.
            DesignerCanvas.DesignerCanvas designer = (DesignerCanvas.DesignerCanvas)thisoffpage.Parent;
            offGrid.ItemsSource = designer.canVMod.NMtoUse.offpageconnectors.offpageconnectors;
            thisblock = thisoffpage;
            if (thisblock.offscreenBlock != null)
            {
                previousName = thisblock.offscreenBlock.Name;
                offGrid.SelectedItem = previousName;
            }

            offGrid.MouseDoubleClick += offGrid_MouseDoubleClick;
            textbox1.TextChanged += textbox1_TextChanged;
            // The default view is shared by every control bound to the same collection, so a
            // filter left by an earlier search would otherwise still hide rows.
            ICollectionView view = CollectionViewSource.GetDefaultView(offGrid.ItemsSource);
            view.Filter = null;
        }

        private void textbox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txtBox = (TextBox)sender;
            string filter = txtBox.Text;
            ICollectionView cv = CollectionViewSource.GetDefaultView(offGrid.ItemsSource);
            // An empty box clears the filter; otherwise only rows whose name starts with the typed
            // text are kept, ignoring case, so "ta" keeps "TANK1" but not "OUTTANK".
            if (filter == "")
            {
                cv.Filter = null;
            }
            else{
            cv.Filter = o =>
                {
                    return (o as OffPageConnector).Name.ToUpper().StartsWith(filter.ToUpper());
                };}

        }

        private void offGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Does nothing unless a row is selected.
            if (offGrid.SelectedIndex != -1)
            {
                // Detaching from the old connector first keeps the block from being listed under
                // two connectors.
                if (thisblock.offscreenBlock != null)
                {
                    thisblock.offscreenBlock.removeItem(thisblock);
                }
            OffPageConnector newOffpage = offGrid.SelectedItem as OffPageConnector;
            thisblock.offscreenBlock = newOffpage;
            thisblock.OffPageName = newOffpage.Name;
            newOffpage.addItem(thisblock);
            // If the block had a different connector name before, that name's Text attribute is
            // replaced, otherwise the placeholder text Offpage is; the new name is XML-escaped so
            // characters such as & or < keep the XAML loadable.
            string toconvert = XamlWriter.Save(thisblock.Content);
            string fix;
                if (previousName != null && previousName != thisblock.OffPageName)
                {
                    fix = toconvert.Replace("Text=\"" + previousName + "\"", "Text=\"" + SecurityElement.Escape(thisblock.OffPageName) + "\"");
                }
                else
                {
                    fix = toconvert.Replace("Text=\"Offpage\"", "Text=\"" + SecurityElement.Escape(thisblock.OffPageName) + "\"");
                }
            // Loading builds a new object tree, and the casts below require it to be a Border
            // whose child is a TextBlock.
            object newcontent = XamlReader.Load(XmlReader.Create(new StringReader(fix)));
            thisblock.Content = newcontent;
                Border fromloading = (Border)thisblock.Content;
                TextBlock textblock = (TextBlock)fromloading.Child;
                textblock.VerticalAlignment = VerticalAlignment.Center;
                // Measures the label as it would render in its own font.
                FormattedText strSize = new FormattedText(textblock.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(textblock.FontFamily, textblock.FontStyle, textblock.FontWeight, textblock.FontStretch), textblock.FontSize, Brushes.Black);
                Size labeltextSize = new Size(strSize.Width, strSize.Height);
                // Width is counted in 20-unit steps plus two: a label 47 wide gives 47/20 = 2,
                // then 4, so the border is 20*4+5 = 85 wide; height is fixed at 25 and the block
                // takes the border's size.
                int zacksCalc = Convert.ToInt32(labeltextSize.Width) / 20;
                zacksCalc += 1;
                zacksCalc += 1;
                textblock.Width = labeltextSize.Width;
                textblock.Height = labeltextSize.Height;
                fromloading.Width = 20 * zacksCalc + 5;
                fromloading.Height = 25;
                thisblock.Width = fromloading.Width;
                thisblock.Height = fromloading.Height;
                DesignerCanvas.DesignerCanvas designer = (DesignerCanvas.DesignerCanvas)thisblock.Parent;
                // Recolors the off-page blocks through the node manager once the link has changed.
                designer.canVMod.NMtoUse.colorOffpages();
                // DialogResult may only be set on a window shown with ShowDialog, since setting it
                // otherwise throws, so a non-modal window just closes.
                if(ComponentDispatcher.IsThreadModal)
                {
                    DialogResult = true;
                }
                
                Close();
            }

        }



        private void confirm_button_Click(object sender, RoutedEventArgs e)
        {
            // Handles three cases: a grid selection, a typed name, or neither, in which case the
            // dialog is cancelled and closed.
            DesignerCanvas.DesignerCanvas designer = (DesignerCanvas.DesignerCanvas)thisblock.Parent;
            if (offGrid.SelectedIndex != -1)//user selects a previously made offpage connector from grid
            {
                if (thisblock.offscreenBlock != null)
                {
                    thisblock.offscreenBlock.removeItem(thisblock);
                }
                OffPageConnector newOffpage = offGrid.SelectedItem as OffPageConnector;
                thisblock.offscreenBlock = newOffpage;
                thisblock.OffPageName = newOffpage.Name;
                newOffpage.addItem(thisblock);
                string toconvert = XamlWriter.Save(thisblock.Content);
                string fix;
                if (previousName != null && previousName != thisblock.OffPageName)
                {
                    fix = toconvert.Replace("Text=\"" + previousName + "\"", "Text=\"" + SecurityElement.Escape(thisblock.OffPageName) + "\"");
                }
                else
                {
                    fix = toconvert.Replace("Text=\"Offpage\"", "Text=\"" + SecurityElement.Escape(thisblock.OffPageName) + "\"");
                }
                object newcontent = XamlReader.Load(XmlReader.Create(new StringReader(fix)));
                thisblock.Content = newcontent;
                DialogResult = true;
            }
            else if (textbox1.Text != "")//user enters new offpage connector name in textbox
            {
                if (thisblock.offscreenBlock != null)
                {
                    thisblock.offscreenBlock.removeItem(thisblock);
                }
                // A typed name that matches an existing connector joins that connector; otherwise
                // a new connector is built from the block, the name and the collection.
                if (designer.canVMod.NMtoUse.offpageconnectors.offpageconnectorNames.Contains(textbox1.Text))
                {
                    designer.canVMod.NMtoUse.offpageconnectors.getOFFpageConnector(textbox1.Text).addItem(thisblock);
                }
                else
                {
                    OffPageConnector newOffpage = new OffPageConnector(thisblock, textbox1.Text, designer.canVMod.NMtoUse.offpageconnectors);
                }
                thisblock.OffPageName = textbox1.Text;
                string toconvert = XamlWriter.Save(thisblock.Content);
                string fix;
                if (previousName != null && previousName != thisblock.OffPageName)
                {
                    fix = toconvert.Replace("Text=\"" + previousName + "\"", "Text=\"" + SecurityElement.Escape(thisblock.OffPageName) + "\"");
                }
                else
                {
                    fix = toconvert.Replace("Text=\"Offpage\"", "Text=\"" + SecurityElement.Escape(thisblock.OffPageName) + "\"");
                }
            object newcontent = XamlReader.Load(XmlReader.Create(new StringReader(fix)));
            thisblock.Content = newcontent;
                DialogResult = true;
                
            }                

            else
            {
                DialogResult = false;
                Close();
            }


            // The label is measured with its own font and the block widened in 20-unit steps plus
            // two to fit it, as in the double-click handler.
            Border fromloading = (Border)thisblock.Content;
            TextBlock textblock = (TextBlock)fromloading.Child;
            textblock.VerticalAlignment = VerticalAlignment.Center;
            FormattedText strSize = new FormattedText(textblock.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(textblock.FontFamily, textblock.FontStyle, textblock.FontWeight, textblock.FontStretch), textblock.FontSize, Brushes.Black);
            Size labeltextSize = new Size(strSize.Width, strSize.Height);
            int zacksCalc = Convert.ToInt32(labeltextSize.Width) / 20;
            zacksCalc += 1;
            zacksCalc += 1;
            textblock.Width = labeltextSize.Width;
            textblock.Height = labeltextSize.Height;
            fromloading.Width = 20 * zacksCalc + 5;
            fromloading.Height = 25;
            thisblock.Width = fromloading.Width;
            thisblock.Height = fromloading.Height;
            designer.canVMod.NMtoUse.colorOffpages();
        }
    }
}
