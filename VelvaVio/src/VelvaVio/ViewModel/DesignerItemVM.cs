/*
 * Declares two stateless view-model classes, DesignerItemVM and TagVM, which derives from it;
 * neither has members beyond a parameterless constructor.
 */
using VelvaVio.View.DesignerCanvas;
using System.Windows;
using System.Windows.Controls;
using VelvaVio.ViewModel.Base;
using VelvaVio;

namespace VelvaVio.ViewModel
{
    class DesignerItemVM
    {

        public DesignerItemVM()
        {
        }

        

    }



    class TagVM : DesignerItemVM
    {
       

        public TagVM()
        {
         }

         



    }

}
