namespace VelvaVio.ViewModel.DesignerCanvasVM
{
    public class DesignerCanvasVM : Base.ViewModelBase
    {
    }
}
