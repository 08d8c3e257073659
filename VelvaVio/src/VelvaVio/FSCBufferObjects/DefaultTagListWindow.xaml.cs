using BelviLia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace VelvaVio.FSCBufferObjects
{
    /// <summary>
    /// Interaction logic for DefaultTagListWindow.xaml
    /// </summary>
    public partial class DefaultTagListWindow : Window
    {
        private List<Tag> OurTags = new List<Tag>();

        private App bas = App.Instance;


        /// <summary>
        /// OurTags and the grid's ItemsSource both refer to the caller's list, not a copy.
        /// </summary>
        public DefaultTagListWindow(List<Tag> ourTags)
        {
            InitializeComponent();
            OurTags = ourTags;
            DefaultTagList.ItemsSource = ourTags;
        }

        //double click a row to add it to the watch window
        private void DefaultTagList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridRow row = new DataGridRow();

            //get the row that they double clicked on so that we can select it.
            var dep = VisualTreeHelper.GetParent(e.OriginalSource as UIElement) as UIElement; while (dep != null && !(dep is DataGridRow))
                dep = VisualTreeHelper.GetParent(dep) as UIElement;
            // A double click on the header or on empty space finds no row, and nothing is added.
            row = dep as DataGridRow;

            if (row != null)
            {
                row.IsSelected = true;
                row.Focus();
            }
            else
            {
                return;
            }

            //add to watchlist window.
            List<Object> theObjects = new List<Object>();
            // Wrapped in a list because addToWatchWindow takes a batch of objects.
            theObjects.Add(row.Item);
            bas.FSCNodeManager.addToWatchWindow(theObjects);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }
    }
}
