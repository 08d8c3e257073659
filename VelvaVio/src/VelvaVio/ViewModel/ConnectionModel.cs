/*
 * Stores the state of one drawn link between two blocks. It holds the output and input BlockItem
 * with cached names, the source and sink connectors plus a second connector pair, the path
 * geometry and its detour points, anchor positions and angles, arrow symbols, label positions, and
 * the visibility of the path and its end texts. Every property setter assigns only when the value
 * differs, and none raises change notification. Setting Output or Input also copies that block's
 * Name and shortName into the name properties, so those stay in step only through a block
 * assignment.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel.Base;
using System.Windows.Media.Effects;
using System.Xml.Serialization;
using DraveZa_Library;


namespace VelvaVio
{
    class ConnectionModel
    {
        /// <summary>
        /// These are written only through Input and Output, which also refresh the cached name
        /// strings.
        /// </summary>
        private BlockItem input;
        private BlockItem output;
        private string _liveValue;
        private Connector source;
        private Connector connectionsource1;
        private Connector sink;
        private Connector connectionsink1;
        private PathGeometry pathGeometry;
        private Point anchorPositionSource;
        private Point connectorLocation;
        private Point midpointConnectorLocation;
        private double anchorAngleSource;
        private Point anchorPositionSink;
        private double anchorAngleSink;
        private ArrowSymbol sourceArrowSymbol;
        private Point labelPosition1;
        private Point labelPosition2;
        private int _sourceAngle;
        private int _sinkAngle;
        private Visibility _dottedPathVisibility;
        private Visibility _pathVisibility;
        private Visibility _SinkTxtVisibility;
        private Visibility _SourceTxtVisibility;
        private DoubleCollection strokeDashArray;

        /// <summary>
        /// A null assignment is ignored, so the name can be replaced but never cleared.
        /// </summary>
        public string OutputName
        {
            get
            {
                return outputName;
            }
            set
            {
                if (outputName != value && value != null)
                {
                    outputName = value;

                }

            }
        }

        /// <summary>
        /// The name caches start as empty strings rather than null, so readers get "" until a block
        /// is assigned.
        /// </summary>
        private string inputName = "";
        private string outputName = "";
        private string outputshortName = "";
        private string inputshortName = "";
        /// <summary>
        /// Starts as an empty list, but the DetourPoints setter accepts null and replaces it.
        /// </summary>
        private List<Point> detourPoints = new List<Point>();

        /// <summary>
        /// Like OutputName, a null assignment leaves the previous short name in place.
        /// </summary>
        public string OutputShortName
        {

            get
            {
                return outputshortName;
            }
            set
            {
                if (outputshortName != value && value != null)
                {
                    outputshortName = value;

                }
            }
        }

        /// <summary>
        /// Unlike the name properties, LiveValue accepts null and starts out null.
        /// </summary>
        public string LiveValue
        {
            get { return _liveValue; }
            set
            {
                if (value != _liveValue)
                {
                    _liveValue = value;
                }
            }
        }

        public string InputName
        {
            get
            {
                return inputName;
            }
            set
            {
                if (inputName != value && value != null )
                {
                    inputName = value;

                }
            }
        }

        public string InputShortName
        {

            get
            {
                return inputshortName;
            }
            set
            {
                if (inputshortName != value && value != null)
                {
                    inputshortName = value;

                }
            }
        }

        /// <summary>
        /// A null block is ignored, so the link keeps its previous output. A new block's Name and
        /// shortName are copied through setters that ignore null, so a block with a null Name
        /// leaves the old name in place. For example, after Output = A (Name "A1") and then Output
        /// = B (Name null), Output is B but OutputName is still "A1".
        /// </summary>
        public BlockItem Output
        {
            get
            {
                return output;
            }
            set
            {
                if (output != value && value != null)
                {

                    output = value ;
                    OutputName = output.Name;
                    OutputShortName = output.shortName;
                }
            }
        }

        /// <summary>
        /// Mirrors Output for the input end: a null block is ignored, and a new block refreshes
        /// InputName and InputShortName under the same null rule.
        /// </summary>
        public BlockItem Input
        {
            get
            {
                return input;
            }
            set
            {

                if (input != value && value != null)
                {
                    input = value ;
                    InputName = input.Name;
                    InputShortName = input.shortName;
                }
            }
        }

        /// <summary>
        /// Unlike Input and Output, the connector properties accept null, so any connector can be
        /// cleared by assigning null.
        /// </summary>
        public Connector Source
        {
            get { return source; }
            set
            {
                if (source != value)
                {
                    source = value;
                }
            }
        }

        /// <summary>
        /// ConnectionSource1 and ConnectionSink1 are independent of Source and Sink; setting one
        /// pair never changes the other.
        /// </summary>
        public Connector ConnectionSource1
        {
            get { return connectionsource1; }
            set
            {
                if (connectionsource1 != value)
                {
                    connectionsource1 = value;
                }
            }
        }

        public Connector Sink
        {
            get { return sink; }
            set
            {
                if (sink != value)
                {
                    sink = value;
                }
            }
        }

        public Connector ConnectionSink1
        {
            get { return connectionsink1; }
            set
            {
                if (connectionsink1 != value)
                {
                    connectionsink1 = value;
                }
            }
        }

        public List<Point> DetourPoints
        {
            get { return detourPoints; }
            set
            {
                if (detourPoints != value)
                {
                    detourPoints = value;
                }
            }
        }

        /// <summary>
        /// The geometry is stored as given; nothing here derives it, or pathGeomLength, from the
        /// connectors or detour points.
        /// </summary>
        public PathGeometry PathGeometry
        {
            get
            {
                return pathGeometry;
            }
            set
            {
                if (pathGeometry != value)
                {
                    pathGeometry = value;
                }
            }
        }


        /// <summary>
        /// Point is a struct, so the inequality test compares X and Y values, and assigning stores
        /// a copy.
        /// </summary>
        public Point AnchorPositionSource
        {
            get
            {
                return anchorPositionSource;
            }
            set
            {
                if (anchorPositionSource != value)
                {
                    anchorPositionSource = value;
                }
            }
        }

        /// <summary>
        /// A public field with no accessor; it stays 0 unless assigned directly.
        /// </summary>
        public double pathGeomLength;
        public Point ConnectorLocation
        {
            get
            {
                return connectorLocation;
            }
            set
            {
                if (connectorLocation != value)
                {
                    connectorLocation = value;
                }
            }
        }

        public Point MidpointConnectorLocation
        {
            get
            {
                return midpointConnectorLocation;
            }
            set
            {
                if (midpointConnectorLocation != value)
                {
                    midpointConnectorLocation = value;
                }
            }
        }

        /// <summary>
        /// These angles are doubles, while SourceAngle and SinkAngle below are ints; the two sets
        /// are stored separately and never converted into each other.
        /// </summary>
        public double AnchorAngleSource
        {
            get
            {
                return anchorAngleSource;
            }
            set
            {
                if (anchorAngleSource != value)
                {
                    anchorAngleSource = value;
                }
            }
        }

        public Point AnchorPositionSink
        {
            get
            {
                return anchorPositionSink;
            }
            set
            {
                if (anchorPositionSink != value)
                {
                    anchorPositionSink = value;
                }
            }
        }

        public double AnchorAngleSink
        {
            get
            {
                return anchorAngleSink;
            }
            set
            {
                if (anchorAngleSink != value)
                {
                    anchorAngleSink = value;
                }
            }
        }

        public ArrowSymbol SourceArrowSymbol
        {
            get
            {
                return sourceArrowSymbol;
            }
            set
            {
                if (sourceArrowSymbol != value)
                {
                    sourceArrowSymbol = value;
                }
            }
        }

        /// <summary>
        /// The backing field is public, so code can set it directly and bypass the SinkArrowSymbol
        /// setter; both paths end up with the same stored value.
        /// </summary>
        public ArrowSymbol sinkArrowSymbol;
        public ArrowSymbol SinkArrowSymbol
        {
            get
            {
                return sinkArrowSymbol;
            }
            set
            {
                if (sinkArrowSymbol != value)
                {
                    sinkArrowSymbol = value;
                }
            }
        }


        /// <summary>
        /// Label positions are plain stored points that start at (0,0) until assigned.
        /// </summary>
        public Point LabelPosition1
        {
            get
            {
                return labelPosition1;
            }
            set
            {
                if (labelPosition1 != value)
                {
                    labelPosition1 = value;
                }
            }
        }

        public Point LabelPosition2
        {
            get
            {
                return labelPosition2;
            }
            set
            {
                if (labelPosition2 != value)
                {
                    labelPosition2 = value;
                }
            }
        }

        /// <summary>
        /// Starts at 0 and holds any int; no range is enforced.
        /// </summary>
        public int SourceAngle
        {
            get
            {
                return _sourceAngle;
            }
            set
            {
                if (_sourceAngle != value)
                {
                    _sourceAngle = value;
                }
            }
        }

        public int SinkAngle
        {
            get
            {
                return _sinkAngle;
            }
            set
            {
                if (_sinkAngle != value)
                {
                    _sinkAngle = value;
                }
            }
        }

        /// <summary>
        /// The four Visibility fields start as Visibility.Visible, the enum's zero value, until
        /// assigned.
        /// </summary>
        public Visibility DottedPathVisibility
        {
            get
            {
                return _dottedPathVisibility;
            }
            set
            {
                if (_dottedPathVisibility != value)
                {
                    _dottedPathVisibility = value;
                }
            }
        }
        public Visibility PathVisibility
        {
            get
            {
                return _pathVisibility;
            }
            set
            {
                if (_pathVisibility != value)
                {
                    _pathVisibility = value;
                }
            }
        }

        public Visibility SinkTxtVisibility
        {
            get
            {
                return _SinkTxtVisibility;
            }
            set
            {
                if (_SinkTxtVisibility != value)
                {
                    _SinkTxtVisibility = value;

                }
            }
        }

        public Visibility SourceTxtVisibility
        {
            get
            {
                return _SourceTxtVisibility;
            }
            set
            {
                if (_SourceTxtVisibility != value)
                {
                    _SourceTxtVisibility = value;

                }
            }
        }

        /// <summary>
        /// Starts null. The setter stores the collection reference itself, so later edits to that
        /// DoubleCollection show through this property.
        /// </summary>
        public DoubleCollection StrokeDashArray
        {
            get { return strokeDashArray; }
            set
            {
                if (strokeDashArray != value)
                {
                    strokeDashArray = value;
                }
            }
        }
    }
}
