// Stand-in for the outside gong-wpf-dragdrop library (not served by NuGet): the helpers MainViewModel's drop
// handler calls to find the list behind a collection, the common type of dragged items, and to select
// the item it dropped.
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls.Primitives;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class TypeUtilities
    {
        /// <summary>
        /// The collection itself when it is a list, the list under it when it is a view, else null.
        /// </summary>
        public static IList TryGetList(IEnumerable enumerable)
        {
            ICollectionView view = enumerable as ICollectionView;
            if (view != null)
            {
                return view.SourceCollection as IList;
            }
            return enumerable as IList;
        }

        /// <summary>
        /// The most derived class that every item is (object when there is none, or no items).
        /// </summary>
        public static Type GetCommonBaseClass(IEnumerable items)
        {
            Type common = null;
            foreach (object item in items.Cast<object>().Where(i => i != null))
            {
                Type type = item.GetType();
                if (common == null)
                {
                    common = type;
                }
                while (!common.IsAssignableFrom(type))
                {
                    common = common.BaseType;
                }
            }
            return common ?? typeof(object);
        }
    }

    public static class SelectorExtensions
    {
        public static void SetSelectedItem(this Selector selector, object item)
        {
            selector.SelectedItem = item;
        }
    }
}
