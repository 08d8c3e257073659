using System.Windows;

namespace VelvaVio.ViewModel.Base
{
    /// <summary>
    /// Where a connector sits, for routing: the bounds of its item on the canvas, the side it
    /// faces, its own position and the symbol drawn at its end.
    /// </summary>
    public class ConnectorInfo
    {
        public double DesignerItemLeft { get; set; }
        public double DesignerItemTop { get; set; }
        public Size DesignerItemSize { get; set; }
        public Point Position { get; set; }
        public ConnectorOrientation Orientation { get; set; }
        public ArrowSymbol Symbol { get; set; }
    }
}
