using System.Windows.Controls;
namespace VelvaVio.View.DesignerCanvas
{
    public class DesignerCanvas : Canvas
    {
        public DesignerCanvas(PCCIV_NodeManager nm) { }
        public DesignerCanvas(FSCNodeManager nm) { }
        public ViewModel.DesignerCanvasVM.DesignerCanvasVM canVMod;
    }
}
