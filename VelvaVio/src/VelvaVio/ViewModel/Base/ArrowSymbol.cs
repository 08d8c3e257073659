/*
 * Arrow symbol choices. None is 0 and therefore the default.
 */
namespace VelvaVio.ViewModel.Base
{
    public enum ArrowSymbol
    {
        None, Arrow, Diamond, CircleIndicator
    }

}
