/*
 * A Grid subclass whose constructor adds nothing to Grid's defaults.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelvaVio.View.Pane
{
    class TreeAdorner : Grid
    {
        public TreeAdorner()
        {
            
        }
    }
}
