/*
 * Assigns numbers to new or pasted blocks on a node and builds number-keyed lookups of its blocks.
 * addBlock takes the next number and increment from the start window text boxes, falling back to
 * the node's stored values, and writes the advanced number back to both. For a paste it first
 * calls makenumberedBlockLists to learn which numbers are taken. makenumberedBlockLists fills
 * numberedVisualBlockList, numberedDesignerItemList and OccupiedBlocks, either from a node's
 * canvas pages or from the block list given to the constructor. findBlockNumber then reads the
 * first dictionary, and each rebuild replaces all three collections.
 */
using DraveZa.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraveZa
{
    public class BlockNumberList
    {
        public List<ViewModel.BlockVM> backblocklist = new List<ViewModel.BlockVM>();
        /// <summary>
        /// Counts addBlock calls on this instance; the new count becomes the block's addNum, so the
        /// first block added gets 1.
        /// </summary>
        public int totalBlocks { get; set; }
        /// <summary>
        /// Step from one block number to the next; addBlock overwrites it on every call, from the
        /// start window text or from the node's stored increment.
        /// </summary>
        public int Incrementer { get; set; }
        /// <summary>
        /// Number of the block returned by the last findHighest call that found one; an empty list
        /// leaves it unchanged.
        /// </summary>
        public int Highest { get; set; }
        /// <summary>
        /// True when the instance was built from a list of blocks rather than a NodeManager, so
        /// that makenumberedBlockLists reads that list instead of canvas pages.
        /// </summary>
        public bool ReadFromController { get; set; }
        /// <summary>
        /// Block number to block. After a canvas rebuild the keys run from 0 to the highest number,
        /// with filler blocks in the gaps; it is null after a rebuild finds a repeated number.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, ViewModel.BlockVM> numberedVisualBlockList = new System.Collections.Generic.Dictionary<int, ViewModel.BlockVM>();
        /// <summary>
        /// Block number to designer item, with the same keys as numberedVisualBlockList; each gap
        /// entry wraps a filler block in a DesignerItem built with "null".
        /// </summary>
        public System.Collections.Generic.Dictionary<int, View.DesignerCanvas.DesignerItem> numberedDesignerItemList = new System.Collections.Generic.Dictionary<int, DesignerCanvas.DesignerItem>();
        private List<ViewModel.BlockVM> readBlockList;
        /// <summary>
        /// Numbers held by real blocks on the canvas, not by fillers; only a canvas rebuild that
        /// finds no repeats fills it.
        /// </summary>
        public List<int> OccupiedBlocks = new List<int>();
        /// <summary>
        /// Set only by the NodeManager constructor; addBlock reads the node and its definition set
        /// through it.
        /// </summary>
        private NodeManager NMtoUse;

        public BlockNumberList(NodeManager nmtouse)
        {
            this.NMtoUse = nmtouse;
            ReadFromController = false;
            totalBlocks = 0;
            Incrementer = 1;
        }

        /// <summary>
        /// Leaves NMtoUse null, which addBlock dereferences, and leaves totalBlocks and Incrementer
        /// at 0.
        /// </summary>
        public BlockNumberList(List<ViewModel.BlockVM> readBlockList)
        {
            this.ReadFromController = true;
            this.readBlockList = readBlockList;
        }

        /// <summary>
        /// Replaces the three collections with new empty ones rather than clearing them, so a
        /// caller still holding an old dictionary keeps its old contents.
        /// </summary>
        public void deletenumberedBlockLists()
        {
            OccupiedBlocks = new List<int>();
            numberedVisualBlockList = new System.Collections.Generic.Dictionary<int, ViewModel.BlockVM>();
            numberedDesignerItemList = new System.Collections.Generic.Dictionary<int, DesignerCanvas.DesignerItem>();
        }

        /// <summary>
        /// Gives nI its number. Example: next-number text "10" and increment "5" give the block 10,
        /// and both the text box and node.nextBlocknum become 15. A pasted block keeps the number
        /// it brought unless that number is taken; only then is it renumbered the same way. The
        /// return value is true on every path.
        /// </summary>
        public bool addBlock(ViewModel.BlockVM nI, DesignerCanvas.DesignerCanvas dc, bool paste)
        {
            bool error = true;
            App app = App.Instance;
            Node node = NMtoUse.Nodes[dc.canVMod.Node];

            // Text that is not a number from -32768 to 32767 is refused with a message, and the
            // node's own next number and increment are used instead.
            short parsedIncrement, parsedNext;
            int startBlockNumber = node.nextBlocknum;
            Incrementer = node.nextBlockincrement;
            if (short.TryParse(app.StartWindow.blockIncrement.Text, out parsedIncrement) && short.TryParse(App.Instance.StartWindow.nextBlockNumber.Text, out parsedNext))
            {
                Incrementer = parsedIncrement;
                startBlockNumber = parsedNext;
            }
            else
            {
                System.Windows.MessageBox.Show("Block increment and next block number must be whole numbers from -32768 to 32767. The block is numbered " + startBlockNumber + ".", "Value is not Valid", System.Windows.MessageBoxButton.OK);
            }

            // totalBlocks grows on every call, pasted or not, before any numbering choice is made.
            int newBlocknum = totalBlocks;
            totalBlocks = newBlocknum + 1;
            nI.addNum = totalBlocks;
            if (paste)
            {
                // Rebuilds the lookups from the node's pages so OccupiedBlocks holds the current
                // numbers. With no error checker a repeat is reported in a message box. A repeat
                // also leaves OccupiedBlocks empty, so the pasted number is then kept.
                makenumberedBlockLists(node, NMtoUse.LoadedDef, null);
                // Only a clash advances the next number; a pasted block that keeps its own number
                // leaves the text box and the node untouched.
                if (OccupiedBlocks.Contains(nI.blockNumber))
                {
                    nI.blockNumber = startBlockNumber;

                    app.StartWindow.nextBlockNumber.Text = (startBlockNumber + Incrementer).ToString();


                    node.nextBlocknum = (startBlockNumber + Incrementer);
                    return error;
                }
            }
            else
            {
                nI.blockNumber = startBlockNumber;

                app.StartWindow.nextBlockNumber.Text = (startBlockNumber + Incrementer).ToString();

                node.nextBlocknum = (startBlockNumber + Incrementer);
            }

            return error;
        }

        /// <summary>
        /// Returns the block with the greatest blockNumber, or null for an empty list. On a tie it
        /// returns the earliest one in the list, because only a strictly greater number replaces
        /// it. Example: numbers 4, 9, 9 return the first 9 and set Highest to 9.
        /// </summary>
        public ViewModel.BlockVM findHighest(List<ViewModel.BlockVM> blocks)
        {
            ViewModel.BlockVM highest = null;
            for (int i = 0; i < blocks.Count; i++) //this is a dumb way to do it, but I made a simple mistake and had to much going on to change it
            {
                foreach (ViewModel.BlockVM bl in blocks)
                {
                    if (highest == null)
                    {
                        highest = bl;
                    }
                    else if (bl.blockNumber > highest.blockNumber)
                    {
                        highest = bl;
                    }
                }
            }
            if (highest != null)
            { Highest = highest.blockNumber; }

            return highest;
        }

        /// <summary>
        /// Page key 0 is skipped, and keys run from 0 to the highest number; a missing number gets
        /// a new block from the "blckNOP" item. Example: blocks 0, 2 and 3 give keys 0 to 3, with
        /// key 1 a filler, and OccupiedBlocks holds 0, 2, 3. Blocks with negative numbers fall
        /// outside the loop and are left out. On a repeated number both dictionaries become null,
        /// so callers must check the result before reading them.
        /// </summary>
        public bool makenumberedBlockLists(Node dcs, DraveZa_Library.DingoItemSet set, ErrorChecker eChecker) //returns an eror if there are two blocks with the same number
        {
            bool error = false;
            if (ReadFromController == false)
            {
                deletenumberedBlockLists();

                List<ViewModel.BlockVM> blocks = new List<ViewModel.BlockVM>();
                List<DesignerCanvas.DesignerItem> items = new List<DesignerCanvas.DesignerItem>();

                foreach (var pageNum in dcs.NodePages.Keys)
                {
                    if (pageNum != 0) //Check that it is not a dummyPage
                    {
                        foreach (DesignerCanvas.DesignerItem designerItem in dcs.NodePages[pageNum].Children.OfType<DesignerCanvas.DesignerItem>())
                        {
                            if (designerItem.itemType == "Block")
                            {
                                ViewModel.BlockVM block = (ViewModel.BlockVM)(designerItem).Content;
                                items.Add(designerItem);
                                blocks.Add(block);
                            }
                        }
                    }
                }

                // With no blocks on any page this is null, and both dictionaries stay empty with
                // no error.
                ViewModel.BlockVM highestbl = findHighest(blocks);

                if (highestbl != null)
                {
                    // Every page is scanned again for each number, so the first block seen for a
                    // number is kept and a second one raises the repeat error.
                    for (int i = 0; i <= highestbl.blockNumber; i++)
                    {
                        bool haspopulated = false;
                        if (error == false)
                        {
                            foreach (var pageNum in dcs.NodePages.Keys)
                            {
                                if (pageNum != 0) //Check that it is not a dummyPage
                                {
                                    foreach (DesignerCanvas.DesignerItem designerItem in dcs.NodePages[pageNum].Children.OfType<DesignerCanvas.DesignerItem>())
                                    {
                                        if (designerItem.itemType == "Block")
                                        {
                                            ViewModel.BlockVM block = (ViewModel.BlockVM)designerItem.Content;
                                            if (block.blockNumber == i)
                                            {
                                                if (!numberedVisualBlockList.ContainsKey(i))
                                                {
                                                    numberedVisualBlockList.Add(i, block);
                                                    haspopulated = true;
                                                }
                                                else
                                                {
                                                    if (eChecker != null)
                                                    {
                                                        eChecker.addError("Repeat Block Number", "You have more than one block with block number " + i + ".  Reassign any repeat block numbers.");
                                                    }
                                                    else
                                                    {
                                                        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "You have more than one block with block number " + i + ".  Reassign any repeat block numbers.", "Repeat Block Number", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.None, System.Windows.MessageBoxResult.OK);

                                                    }
                                                    // Returning here, with both dictionaries null, means
                                                    // the designer-item pass and OccupiedBlocks are
                                                    // never built for a numbering that has a repeat.
                                                    numberedVisualBlockList = null;
                                                    numberedDesignerItemList = null;
                                                    error = true;

                                                    return error;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (!haspopulated && error == false)
                        {
                            // Filler for a gap, so every key from 0 to the highest has a block.
                            ViewModel.BlockVM blk = new ViewModel.BlockVM(set.GetBlockItem("blckNOP"));
                            blk.blockNumber = i;
                            numberedVisualBlockList.Add(i, blk);
                        }
                    }
                }

                // This second pass keys the designer items themselves by number; the first pass
                // has already refused repeats, so each Add below gets a new key.
                if (error == false)
                {
                    DesignerCanvas.DesignerItem highestdi = null;
                    for (int i = 0; i < items.Count; i++) //this is a dumb way to do it, but I made a simple mistake and had to much going on to change it
                    {
                        foreach (DesignerCanvas.DesignerItem itm in items)
                        {
                            ViewModel.BlockVM blocktest = (ViewModel.BlockVM)itm.Content;
                            if (highestdi == null)
                            {
                                highestdi = itm;
                            }
                            else if (blocktest.blockNumber > ((ViewModel.BlockVM)highestdi.Content).blockNumber)
                            {
                                highestdi = itm;
                            }
                        }
                    }

                    if (highestdi != null)
                    {
                        for (int i = 0; i <= ((ViewModel.BlockVM)highestdi.Content).blockNumber; i++)
                        {
                            bool haspopulated = false;

                            foreach (var pageNum in dcs.NodePages.Keys)
                            {
                                if (pageNum != 0) //Check that it is not a dummyPage
                                {
                                    foreach (DesignerCanvas.DesignerItem designerItem in dcs.NodePages[pageNum].Children.OfType<DesignerCanvas.DesignerItem>())
                                    {
                                        if (designerItem.itemType == "Block" && ((ViewModel.BlockVM)designerItem.Content).blockNumber == i)
                                        {
                                            numberedDesignerItemList.Add(i, designerItem);
                                            // OccupiedBlocks receives real blocks only, never the
                                            // fillers added below.
                                            OccupiedBlocks.Add(i);
                                            haspopulated = true;
                                        }
                                    }
                                }
                            }
                            if (!haspopulated)
                            {
                                ViewModel.BlockVM blk = new ViewModel.BlockVM(set.GetBlockItem("blckNOP"));
                                blk.blockNumber = i;
                                // The filler item exists only to carry the filler block and is not
                                // added to any page.
                                DesignerCanvas.DesignerItem dsi = new DesignerCanvas.DesignerItem("null");
                                dsi.Content = blk;
                                numberedDesignerItemList.Add(i, dsi);

                            }
                        }
                    }
                }
            }
            else
            {
                // Controller mode keys each block by its own number with no gap filling and leaves
                // OccupiedBlocks empty. A repeated number makes Dictionary.Add throw an
                // ArgumentException instead of returning true.
                deletenumberedBlockLists();
                foreach (ViewModel.BlockVM block in readBlockList)
                {
                    numberedVisualBlockList.Add(block.blockNumber, block);
                    DesignerCanvas.DesignerItem blockItem = new DesignerCanvas.DesignerItem("null");
                    blockItem.Content = block;
                    numberedDesignerItemList.Add(block.blockNumber, blockItem);
                }
            }
            return error;
        }

        /// <summary>
        /// Returns the block stored for blocknum, or null if there is none; after a canvas rebuild
        /// any number from 0 to Highest finds a block, real or filler.
        /// </summary>
        public ViewModel.BlockVM findBlockNumber(int blocknum)
        {
            ViewModel.BlockVM blk = null;
            if (numberedVisualBlockList.ContainsKey(blocknum))
            {
                blk = numberedVisualBlockList[blocknum];
            }
            return blk;
        }
    }
}
