/*
 * Holds a connector's position, its owning DesignerItem, the connections attached to it, and a
 * location fraction that starts at 0.5. branchConnection and isConnectionConnector are bare public
 * fields.
 */
using VelvaVio.View.DesignerCanvas;
using System.Collections.Generic;
using System.Windows;

namespace VelvaVio
{
    class ConnectorModel
    {
        private Point position;
        private DesignerItem parentDesignerItem;
        private List<Connection> connections;

        public double ConnectorLocationFraction
        {
            get { return connectorLocationFraction; }
            set
            {
                // The values 0 and 1 are rejected, so neither can ever be stored. Setting 1 after
                // 0.5 keeps 0.5, while values outside 0 to 1, such as 1.5, are accepted.
                if (connectorLocationFraction != value && value != 0.0 && value != 1)
                {
                    connectorLocationFraction = value;
                }
            }
        }

        public Point Position
        {
            get { return position; }
            set
            {
                if (position != value)
                {
                    position = value;
                }
            }
        }

        public Connection branchConnection;

        public bool isConnectionConnector;

        public DesignerItem ParentDesignerItem
        {
            get { return parentDesignerItem; }
            set
            {
                if (value != parentDesignerItem)
                {
                    parentDesignerItem = value;
                }
            }
        }

        /// <summary>
        /// The list is created on first read, so callers never get null; there is no setter.
        /// </summary>
        public List<Connection> Connections
        {
            get
            {
                if (connections == null)
                    connections = new List<Connection>();
                return connections;
            }
        }

        private double connectorLocationFraction = .5;
    }
}
