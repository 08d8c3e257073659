/*
 * Walks up the WPF visual tree from the child's parent until it finds an element of type T, and
 * returns null when none exists. The child itself is never matched.
 */
using System.Windows;
using System.Windows.Media;

namespace VelvaVio.NewFileStructure.Common
{

    public static class UIHelperMethods
    {
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parentObject = VisualTreeHelper.GetParent(child);
            while (parentObject != null && !(parentObject is T))
            {
                parentObject = VisualTreeHelper.GetParent(parentObject);
            }

            return parentObject as T;
        }
    }

}
