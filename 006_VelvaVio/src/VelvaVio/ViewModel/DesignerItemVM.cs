using VelvaVio.Click_Commands_and_Functions;
using VelvaVio.View.DesignerCanvas;
using System.Windows;
using System.Windows.Controls;
using VelvaVio.ViewModel.Base;
using VelvaVio;
using FSC_Common;

namespace VelvaVio.ViewModel
{
    /// <summary>
    /// Base type for shape view models; holds no state or behaviour.
    /// </summary>
    class DesignerItemVM
    {

        public DesignerItemVM()
        {
        }

        

    }



    /// <summary>
    /// Adds nothing beyond DesignerItemVM.
    /// </summary>
    class TagVM : DesignerItemVM
    {
       

        public TagVM()
        {
         }

         



    }

}
