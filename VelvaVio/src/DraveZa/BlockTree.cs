/*
 * Defines graph nodes that wrap a designer item with lists of preceding and following nodes, and a
 * tree that holds such nodes as a list of lists; each constructor starts its lists empty.
 */
using DraveZa.View;
using System.Collections.Generic;

namespace DraveZa
{
    public class BlockTreeNode
    {
        public List<BlockTreeNode> previous;
        public List<BlockTreeNode> next;
        private DesignerCanvas.DesignerItem thisItem;

        public BlockTreeNode(DesignerCanvas.DesignerItem item)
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
