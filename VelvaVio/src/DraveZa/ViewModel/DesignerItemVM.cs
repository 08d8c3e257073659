/*
 * Empty view model for designer items, used as the base of TagVM.
 */
using DraveZa.View.DesignerCanvas;
using DraveZa.ViewModel.Base;
using DraveZa.ViewModel.Commands;

namespace DraveZa.ViewModel
{
    internal class DesignerItemVM
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DesignerItemVM()
        {
        }
    }
}
