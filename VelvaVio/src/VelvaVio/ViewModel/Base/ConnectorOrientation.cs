/*
 * Side values; Action passes two of them to insertItem. None is 0, the default.
 */
namespace VelvaVio.ViewModel.Base
{
    public enum ConnectorOrientation
    {
        None, Left, Top, Right, Bottom
    }

}
