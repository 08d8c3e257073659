/*
 * An empty Grid subclass; its constructor adds nothing to Grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace DraveZa.View.Pane
{
    class TreeAdorner : Grid
    {
        public TreeAdorner()
        {
           
        }
    }
}
