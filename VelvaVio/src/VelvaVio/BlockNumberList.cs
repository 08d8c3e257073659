/*
 * Keeps block numbering for one node's designer pages. addBlock gives a new block the next number,
 * taken from the start window's text boxes or else from the node, and advances the node's next
 * number. makenumberedBlockLists rebuilds maps from every number between 0 and the highest in use
 * to its BlockVM and DesignerItem, filling gaps with NOP placeholders and recording which numbers
 * are taken. findBlockNumber reads that map. An instance built from blocks read from a controller
 * fills the maps straight from that list instead of scanning pages.
 */
using DraveZa_Library;
using VelvaVio.View.DesignerCanvas;
using VelvaVio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VelvaVio
{
    public class BlockNumberList
    {
        public List<BlockVM> backblocklist = new List<BlockVM>();
        /// <summary>
        /// Counts addBlock calls; each new block gets the running count as its addNum.
        /// </summary>
        public int totalBlocks { get; set; }
        public int Incrementer { get; set; }
        /// <summary>
        /// Block number to BlockVM, rebuilt by makenumberedBlockLists; numbers without a block hold
        /// a NOP placeholder.
        /// </summary>
        public Dictionary<int, BlockVM> numberedVisualBlockList = new Dictionary<int, BlockVM>();
        /// <summary>
        /// Block number to DesignerItem. Gap numbers hold a detached DesignerItem wrapping a NOP
        /// placeholder.
        /// </summary>
        public Dictionary<int, DesignerItem> numberedDesignerItemList = new Dictionary<int, DesignerItem>();
        /// <summary>
        /// Numbers owned by real blocks on the pages. Only the page-scan branch fills it, and
        /// placeholders are never added.
        /// </summary>
        public List<int> OccupiedBlocks = new List<int>();
        /// <summary>
        /// Set by findHighest only when it finds a block, so an empty list leaves the previous
        /// value.
        /// </summary>
        public int Highest { get; set; }
        public bool ReadFromController { get; set; }

        private List<BlockVM> readBlockList;
        /// <summary>
        /// Node manager used to look up the node, the loaded item set and the error checker.
        /// </summary>
        private PCCIV_NodeManager NMtoUse;


        //normal constructor to use
        public BlockNumberList(PCCIV_NodeManager nmtouse)
        {
            NMtoUse = nmtouse;
            ReadFromController = false;
            totalBlocks = 0;
            Incrementer = 1;
        }

        //special constructor to use on reading controller and adding block vm's read in.
        public BlockNumberList(List<BlockVM> readBlockList)
        {
            // totalBlocks and Incrementer keep their defaults of 0 here, and the node manager
            // stays unset.
            ReadFromController = true;
            this.readBlockList = readBlockList;
        }

        /// <summary>
        /// Replaces the collections with new ones rather than clearing them, so references obtained
        /// earlier keep their old contents.
        /// </summary>
        public void deletenumberedBlockLists()
        {
            OccupiedBlocks = new List<int>();
            numberedVisualBlockList = new Dictionary<int, BlockVM>();
            numberedDesignerItemList = new Dictionary<int, DesignerItem>();
        }

        /// <summary>
        /// Always returns true. For a new block with next number 10 and increment 5, the block gets
        /// 10, and the text box and node's next number both become 15. On paste, the maps are
        /// rebuilt first. If the pasted number is already taken, it is renumbered the same way;
        /// otherwise it keeps its number and the next number is left unchanged.
        /// </summary>
        public bool addBlock(BlockVM nI, DesignerCanvas dc, bool paste)
        {
            bool rt_bool = true;

            var WindowInstance = App.Instance;
            // The canvas's view model names the node whose pages and counters are used.
            PCCIV_Node dcs = NMtoUse.Nodes[dc.canVMod.Node];

            // Both fields must hold a number from -32768 to 32767. Empty, non-numeric or
            // out-of-range text is refused with a message, and the node's own next number and
            // increment are used instead.
            short parsedIncrement, parsedNext;
            int bnInController = dcs.nextBlocknum;
            Incrementer = dcs.nextBlockincrement;
            // Both boxes must parse; if only one does, neither value is used and both node
            // defaults apply.
            if (short.TryParse(WindowInstance.StartWindow.blockIncrement.Text, out parsedIncrement) && short.TryParse(WindowInstance.StartWindow.nextBlockNumber.Text, out parsedNext))
            {
                Incrementer = parsedIncrement;
                bnInController = parsedNext;
            }
            else
            {
                MessageBox.Show("Block increment and next block number must be whole numbers from -32768 to 32767. The block is numbered " + bnInController + ".", "Value is not Valid", MessageBoxButton.OK);
            }

            // Incremented for every call, including pastes that keep their own number.
            totalBlocks++;
            nI.addNum = totalBlocks;

            if (paste == true)
            {
                makenumberedBlockLists(dcs, NMtoUse.LoadedDef, NMtoUse.MasterCheck);
                if (OccupiedBlocks.Contains(nI.blockNumber))
                {
                    nI.blockNumber = bnInController; WindowInstance.StartWindow.nextBlockNumber.Text = (bnInController + Incrementer).ToString(); dcs.nextBlocknum = bnInController + Incrementer;
                    return rt_bool;
                }
            }
            else { nI.blockNumber = bnInController; WindowInstance.StartWindow.nextBlockNumber.Text = (bnInController + Incrementer).ToString(); dcs.nextBlocknum = bnInController + Incrementer; }

            return rt_bool;
        }

        /// <summary>
        /// Returns the block with the largest blockNumber, keeping the earliest on ties, or null
        /// for an empty list.
        /// </summary>
        public BlockVM findHighest(List<BlockVM> blocks)
        {
            BlockVM highest = null ;
            for (var i = 0; i < blocks.Count; i++)
            {
                foreach (BlockVM block in blocks)
                {
                    if (highest == null) { highest = block; }
                    else if (block.blockNumber > highest.blockNumber) { highest = block; }
                }
            }
            if (highest != null) { Highest = highest.blockNumber; }

            return highest;
        }

        /// <summary>
        /// Returns the repeat flag, which is only ever assigned false, so the result is false. Page
        /// 0 is skipped in every scan, and only DesignerItems with itemType "Block" count.
        /// </summary>
        public bool makenumberedBlockLists(PCCIV_Node dcs, DingoItemSet set, PCC4ErrorChecker eChecker)
        {
            bool repeat = false;


            if (!ReadFromController)
            {
                deletenumberedBlockLists();
                List<BlockVM> allblocks = new List<BlockVM>();
                List<DesignerItem> allDiitems = new List<DesignerItem>();
                foreach (int pageno in dcs.NodePages.Keys)
                {
                    if(pageno != 0)
                    {
                        foreach (DesignerItem di in dcs.NodePages[pageno].Children.OfType<DesignerItem>())
                        {
                            string type = di.itemType;
                            if (type == "Block")
                            {
                                BlockVM b = (BlockVM)di.Content;
                                allDiitems.Add(di);
                                allblocks.Add(b);
                            }
                        }
                    }
                }

                BlockVM hi = findHighest(allblocks);

                if (hi != null)
                {
                    // Covers every number from 0 to the highest inclusive. With blocks 0, 2 and 5,
                    // keys 0 to 5 are created and 1, 3 and 4 get NOP placeholders. Negative
                    // numbers never get an entry.
                    for (int i = 0; i <= hi.blockNumber; i++)
                    {
                        bool found = false;
                        if (!repeat)
                        {
                            foreach (int pageno in dcs.NodePages.Keys)
                            {
                                if (pageno != 0)
                                {
                                    foreach (DesignerItem di in dcs.NodePages[pageno].Children.OfType<DesignerItem>())
                                    {
                                        if (di.itemType == "Block")
                                        {
                                            BlockVM b = (BlockVM)di.Content;

                                            if (b.blockNumber == i)
                                            {
                                                // The first block found keeps the number. Each
                                                // further block with the same number is reported
                                                // once, to the error checker if given, otherwise in
                                                // a message box.
                                                if (numberedVisualBlockList.ContainsKey(i) == false)
                                                {
                                                    numberedVisualBlockList.Add(i, b);
                                                    found = true;
                                                }
                                                else { if (eChecker != null) { eChecker.AddError("Repeat Block Number", "You have more than one block with block number " + i + ".  Reassign any repeat block numbers.", di); } else { MessageBox.Show(Application.Current.MainWindow, "You have more than one block with block number " + i + ".  Reassign any repeat block numbers.", "Repeat Block Number", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK); } }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (!found && !repeat)
                        {
                            // Placeholder built from the set's "blckNOP" item, so every number in
                            // range resolves to something.
                            BlockVM b = new BlockVM(set.GetBlockItem("blckNOP"));
                            b.blockNumber = i;
                            numberedVisualBlockList.Add(i, b);
                        }
                    }
                }


                if (!repeat)
                {

                    // Picks the same highest number again, this time holding the DesignerItem so
                    // it can be mapped.
                    DesignerItem highestDi = null;
                    for (int i = 0; i < allblocks.Count; i++)
                    {
                        foreach (DesignerItem d in allDiitems)
                        {
                            var block = (BlockVM)d.Content;
                            if (highestDi == null) { highestDi = d; }
                            else if (block.blockNumber > ((BlockVM)highestDi.Content).blockNumber) { highestDi = d; }
                        }
                    }
                    if (highestDi != null)
                    {
                        for (int i = 0; i <= ((BlockVM)highestDi.Content).blockNumber; i++)
                        {
                            bool found = false;
                            foreach (int pageno in dcs.NodePages.Keys)
                            {
                                if (pageno != 0)
                                {
                                    foreach (DesignerItem di in dcs.NodePages[pageno].Children.OfType<DesignerItem>())
                                    {
                                        if (di.itemType == "Block")
                                        {
                                            BlockVM b = (BlockVM)di.Content;
                                            // Duplicates are skipped silently in this pass, having
                                            // already been reported above, so OccupiedBlocks gets
                                            // each number once.
                                            if (b.blockNumber == i && !numberedDesignerItemList.ContainsKey(i)) { numberedDesignerItemList.Add(i, di); OccupiedBlocks.Add(i); found = true; }
                                        }
                                    }
                                }
                            }
                            if (!found)
                            {
                                BlockVM b = new BlockVM(set.GetBlockItem("blckNOP"));
                                b.blockNumber = i;
                                // The placeholder DesignerItem is not placed on any page.
                                DesignerItem dtobeadded = new DesignerItem("null"); dtobeadded.Content = b;
                                numberedDesignerItemList.Add(i, dtobeadded);
                            }
                        }
                    }
                }
            }
            else
            {
                // No gap filling here. A repeated blockNumber in the read list makes
                // Dictionary.Add throw ArgumentException.
                deletenumberedBlockLists();

                foreach (BlockVM b in readBlockList)
                {
                    numberedVisualBlockList.Add(b.blockNumber, b);
                    DesignerItem dtobeadded = new DesignerItem("null"); dtobeadded.Content = b;
                    numberedDesignerItemList.Add(b.blockNumber, dtobeadded);
                }
            }

            return repeat;
        }

        /// <summary>
        /// Returns null for a number with no entry. After a page rebuild, gap numbers return the
        /// NOP placeholder instead.
        /// </summary>
        public BlockVM findBlockNumber(int blocknum)
        {
            BlockVM rt_b = null;

            if (numberedVisualBlockList.ContainsKey(blocknum) == true)
            {
                rt_b = numberedVisualBlockList[blocknum];
            }

            return rt_b;
        }
    }
}
