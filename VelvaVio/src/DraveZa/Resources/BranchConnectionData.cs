/*
 * A plain holder of public fields, such as IDs, a position, names, an orientation and a connector
 * list, describing one branch connection; nothing in it checks or links these fields.
 */
using System;
using System.Collections.Generic;
using DraveZa.View.DesignerCanvas;
using DraveZa.ViewModel.Base;
using DraveZa_Library;

namespace DraveZa.Resources
{
    class BranchConnectionData
    {
        public Guid ID;
        public Guid branchSourceID;
        public System.Windows.Point branchPosition;
        public String inputname;
        public ConnectorOrientation sourceOrientation;
        public String sourceConnectorName;
        public Guid SinkId;
        public string SinkConnectorName;
        public String outputname;
        public Int32 sourceaddnum;
        public Int32 sinkaddnum;
        public int zIndex;
        public Guid newSourceID;
        public Guid newSinkID;
        public String arrowsymbol;
        public double ConnectorLocationFractionDB;
        public int NumOfBranchCon;
        public List<Connector> bconns;

        public BranchConnectionData()
        {
            // The list starts empty, so callers can add connectors without a null check. Every
            // other field keeps its default value: Guid.Empty, null or zero.
            this.bconns = new List<Connector>();
        }
    }
}
