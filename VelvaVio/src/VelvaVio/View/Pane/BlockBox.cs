/*
 * An ItemsControl that holds an ItemSize, 120 by 50 by default, and shows each item inside a
 * BlockBoxItem container.
 */
using VelvaVio.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace VelvaVio.View.Pane
{
    internal class BlockBox : ItemsControl
    {
        #region ItemSize

        public Size ItemSize { get { return itemSize; } set { itemSize = value; } }

        protected override DependencyObject GetContainerForItemOverride() { return new BlockBoxItem(); }
        /// <summary>
        /// A BlockBoxItem item is used as its own container; any other item gets a new one from
        /// GetContainerForItemOverride.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is BlockBoxItem; }
        #endregion
        private Size itemSize = new Size(120, 50);
    }

}
