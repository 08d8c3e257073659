/*
 * Holds the state of one node: its channel list, block-number list, node number, integer-keyed
 * pages and block numbering counters. The constructor creates every collection, so none of them
 * starts out null.
 */
using VelvaVio.Resources;
using VelvaVio.View.DesignerCanvas;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using System.Runtime.ExceptionServices;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;

namespace VelvaVio
{
    public class PCCIV_Node
    {
        public ChannelList chanList;
        public string Description { get; set; }
        public string DeviceName { get; set; }
        public BlockNumberList blockNum;
        public int NodeNumber;
        public int nextBlocknum;
        public int nextBlockincrement = 1;
        public Dictionary<int, DesignerCanvas> NodePages;
        public byte PLINK_IA_Enabled { get; set; }

        /// <summary>
        /// The manager passed in goes only to the block-number list. NodeNumber is set to 0 and
        /// Description to "", while nextBlocknum keeps its default of 0.
        /// </summary>
        public PCCIV_Node(PCCIV_NodeManager nmtouse)
        {
            blockNum = new BlockNumberList(nmtouse);
            chanList = new ChannelList();
            NodePages = new Dictionary<int, DesignerCanvas>();
            NodeNumber = 0;

            Description = "";
        }
    }
}
