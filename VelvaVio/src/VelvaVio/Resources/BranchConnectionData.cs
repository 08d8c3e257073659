/*
 * Holds the data for one branch connection: source and sink IDs with their connector names,
 * orientation and address numbers, plus z-order, arrow symbol, position, a location fraction and a
 * list of connectors.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using DraveZa_Library;
using VelvaVio;
using VelvaVio.ViewModel.Base;

namespace VelvaVio.Resources
{
    public class BranchConnectionData
    {
        public Guid ID;
        public Guid branchSourceID;
        public ConnectorOrientation sourceOrientation;
        public String sourceConnectorName;
        public Guid SinkId;
        public String SinkConnectorName;
        public String inputname;
        public String outputname;
        public int sourceaddnum;
        public int sinkaddnum;
        public int zIndex;
        public string arrowsymbol;
        public Guid newSourceID;
        public Guid newSinkID;
        public Point branchPosition;
        public double ConnectorLocationFractionDB;
        public int NumOfBranchCon;
        public List<View.DesignerCanvas.Connector> bconns;

        /// <summary>
        /// Only the connector list is created here. The Guid fields start as Guid.Empty, the
        /// strings as null, and the numbers as zero.
        /// </summary>
        public BranchConnectionData() {
            this.bconns = new List<View.DesignerCanvas.Connector>();
        }
    }
}
