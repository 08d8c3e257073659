using GongSolutions.Wpf.DragDrop;
using GongSolutions.Wpf.DragDrop.Utilities;
using System.Windows;
using System.Windows.Controls;
using VelvaVio.Command;

namespace VelvaVio.ViewModel.DesignerCanvasVM
{
    /// <summary>
    /// The only contract is a readable and writable IsSelected flag.
    /// </summary>
    public interface ISelectable
    {

        #region Public Properties

        /// <summary>
        /// gets whether or not the item is currently selected in the application
        /// </summary>
        bool IsSelected { get; set; }

        #endregion

    }
}
