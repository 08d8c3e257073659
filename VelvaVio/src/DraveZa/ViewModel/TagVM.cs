/*
 * Empty view model for tags that adds nothing to DesignerItemVM.
 */
using DraveZa.View.DesignerCanvas;
using DraveZa.ViewModel.Base;
using DraveZa.ViewModel.Commands;
using System.Windows;

namespace DraveZa.ViewModel
{
    internal class TagVM : DesignerItemVM
    {
        public TagVM()
            : base()
        {
        }
    }
}
