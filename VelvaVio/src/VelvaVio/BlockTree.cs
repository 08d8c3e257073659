/*
 * BlockTreeNode wraps one DesignerItem with lists of previous and next nodes, allowing several
 * links in each direction. BlockTree holds nodes grouped in a list of lists, and both start empty.
 */
using DraveZa_Library;
using VelvaVio.View.DesignerCanvas;
using System.Collections.Generic;

namespace VelvaVio
{
    public class BlockTreeNode
    {
        private DesignerItem thisItem;
        public List<BlockTreeNode> previous;
        public List<BlockTreeNode> next;

        public BlockTreeNode(DesignerItem item)
        {
            thisItem = item;
            previous = new List<BlockTreeNode>();
            next = new List<BlockTreeNode>();
        }
    }

    public class BlockTree
    {
        public List<List<BlockTreeNode>> tree;
        public BlockTree()
        {
            tree = new List<List<BlockTreeNode>>();
        }
    }
}
