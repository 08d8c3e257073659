/*
 * Holds one page's node number, page number, title and description, plus two pairs of collections:
 * all connections and items, and a separate pair for the current view.
 */
using VelvaVio.View.DesignerCanvas;
using System.Collections.ObjectModel;
using System.Windows;

namespace VelvaVio
{
    class DesignerCanvasModel
    {
        public int Node;
        public int Page;
        public string title;
        public string Description
        {
            get
            {
                // A null description, whether never set or assigned null, is read back as "" and
                // stored that way.
                if (description == null)
                    description = "";
                return description;
            }
            set
            {
                description = value;
            }
        }
        string description;

        public ObservableCollection<Connection> Connections = new ObservableCollection<Connection>();
        public ObservableCollection<DesignerItem> DItems = new ObservableCollection<DesignerItem>();

        public ObservableCollection<Connection> CurrViewConnections = new ObservableCollection<Connection>();
        public ObservableCollection<DesignerItem> CurrViewDItems = new ObservableCollection<DesignerItem>();

    }
}
