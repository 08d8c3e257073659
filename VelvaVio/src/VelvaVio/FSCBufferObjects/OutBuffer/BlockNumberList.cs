using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelviLia;
using VelvaVio.View.DesignerCanvas;

namespace VelvaVio.FSCBufferObjects.OutBuffer
{
    /// <summary>
    /// Gives out block numbers and builds number-keyed maps of a node's blocks. Numbers 0 to 3
    /// belong to four generic blocks, and gaps up to the highest number are filled with NOP blocks.
    /// </summary>
    public class BlockNumberList
    {
        private int _incrementer;
        private int _totalBlocks;
        private readonly bool _readFromController;
        private readonly List<VisualBlock> _readBlockList;

        public List<int> OccupiedBlocks { get; }= new List<int>();
        public Dictionary<int, VisualBlock> NumberedVisualBlockList { get; } =  new Dictionary<int, VisualBlock>();
        public Dictionary<int, DesignerItem> NumberedDesignerItemList { get; } = new Dictionary<int, DesignerItem>();

        /// <summary>
        /// Default constructor
        /// calls the constructor without any parameters.
        /// </summary>
        public BlockNumberList()
        {
            _readFromController = false;
            _totalBlocks = 0;
            _incrementer = 1;
        }

        /// <summary>
        /// Constructor with blocklist item.
        /// </summary>
        public BlockNumberList(List<VisualBlock> readBlockList)
        {
            _readFromController = true;
            _readBlockList = readBlockList;
        }


        /// <summary>
        /// This is used to add a block and assign it the next block number.
        /// </summary>
        /// <param name="nI">The new block to add</param>
        /// <param name="dc">The destination canvas</param>
        /// <returns>the block number assigned to the block</returns>
        public int AddBlock(VisualBlock nI, DesignerCanvas dc)
        {
            App currApp = App.Instance;
            FSCNode canvasNode = currApp.FSCNodeManager.Nodes[dc.canVMod.Node];

            // Both boxes are read again on every call. Text that is not a number from -32768 to
            // 32767 is refused with a message, and the node's own next number and increment are
            // used instead.
            short parsedIncrement, parsedNext;
            int nnum = canvasNode.NextBlockNumber;
            _incrementer = canvasNode.NextBlockincrement;
            if (short.TryParse(currApp.StartWindow.blockIncrement.Text, out parsedIncrement) && short.TryParse(currApp.StartWindow.nextBlockNumber.Text, out parsedNext))
            {
                _incrementer = parsedIncrement;
                nnum = parsedNext;
            }
            else
            {
                MessageBox.Show("Block increment and next block number must be whole numbers from -32768 to 32767. The block is numbered " + nnum + ".", "Value is not Valid", MessageBoxButton.OK);
            }
            // _totalBlocks counts additions from 5 up: a fresh counter (0) or 4 jumps to 5, so the
            // first call gives addNum 5, the next 6, then 7.
            if (_totalBlocks == 0 || _totalBlocks == 4)
            {
                //Because I reserved the first 5 numbers.
                _totalBlocks = 5;
                nI.addNum = 5;
                // The block number comes from the next-number box, not from _totalBlocks. With
                // next 10 and increment 2, the block gets 10 and the box and node move on to 12.
                nI.blockNumber = nnum;


                string nextnum = (nnum + _incrementer).ToString();
                currApp.StartWindow.nextBlockNumber.Text = nextnum;
                canvasNode.NextBlockNumber = nnum + _incrementer;
            }
            else
            {
                _totalBlocks += 1;
                nI.addNum = _totalBlocks;
                nI.blockNumber = nnum;


                currApp.StartWindow.nextBlockNumber.Text = (nnum + _incrementer).ToString();
                canvasNode.NextBlockNumber = nnum + _incrementer;
            }

            return nI.blockNumber;
        }



        /// <summary>
        /// this function will create two different dictionaries that can be used
        /// as the source for the printing or the comparison mechanism panels.
        /// </summary>
        /// <param name="node">The associated node with the block numbering</param>
        /// <param name="set">The item set the blocks are taken from</param>
        public bool MakeNumberedBlockLists(FSCNode node, FSCItemSet set)
        {
            bool errorOccured = false;
            //decide if we are running this function
            //from the Controller Comparison Tools or from a normal DesignerCanvas
            //instance.
            if (!_readFromController)
            {
                DeleteNumberedBlockLists();


                //This is a bit brute forceish but there is only 4 blocks so not that bad.
                Block generic0 = set.GetBlockItem("blckA0");
                Block generic100 = set.GetBlockItem("blckA100");
                Block genericFalse = set.GetBlockItem("blckD0");
                Block genericOn = set.GetBlockItem("blckD1");


                VisualBlock bG0 = new VisualBlock(generic0);
                VisualBlock bG100 = new VisualBlock(generic100);
                VisualBlock bGFalse = new VisualBlock(genericFalse);
                VisualBlock bGOn = new VisualBlock(genericOn);



                bG0.blockNumber = 0;
                bG100.blockNumber = 1;
                bGFalse.blockNumber = 2;
                bGOn.blockNumber = 3;

                NumberedVisualBlockList.Add(0, bG0);
                NumberedVisualBlockList.Add(1, bG100);
                NumberedVisualBlockList.Add(2, bGFalse);
                NumberedVisualBlockList.Add(3, bGOn);

                DesignerItem gen0 = new DesignerItem("INT16");
                gen0.Content = bG0;

                DesignerItem gen100 = new DesignerItem("INT16");
                gen100.Content = bG100;

                DesignerItem genF = new DesignerItem("BIT");
                genF.Content = bGFalse;

                DesignerItem gen1 = new DesignerItem("BIT");
                gen1.Content = bGOn;

                NumberedDesignerItemList.Add(0, gen0);
                NumberedDesignerItemList.Add(1, gen100);
                NumberedDesignerItemList.Add(2, genF);
                NumberedDesignerItemList.Add(3, gen1);

                OccupiedBlocks.Add(0);
                OccupiedBlocks.Add(1);
                OccupiedBlocks.Add(2);
                OccupiedBlocks.Add(3);

                List<VisualBlock> blocksOnCanvas = new List<VisualBlock>();
                List<DesignerItem> designerItemsOnCanvas = new List<DesignerItem>();
                // Blocks from every page of the node are collected, so numbering covers the node,
                // not one page. The two lists stay index-aligned: the i-th item converts to the
                // i-th block.
                foreach (var pageKey in node.NodePages.Keys)
                {
                    foreach (DesignerItem ii in node.NodePages[pageKey].Children.OfType<DesignerItem>())
                    {
                        if (ii.itemType == "Block")
                        {
                            VisualBlock vb = node.NodePages[pageKey].canVMod.BlockVMtoVisualBlockConverter(ii, set);
                            designerItemsOnCanvas.Add(ii);

                            blocksOnCanvas.Add(vb);
                        }
                    }
                }

                VisualBlock vBlock = FindHighest(blocksOnCanvas);
                if (vBlock != null)
                {
                    // Each number from 4 to the highest maps to the block carrying it, or to a NOP
                    // block if none does, e.g. blocks 4 and 6 give 4, NOP 5, 6. A repeated number
                    // empties both dictionaries.
                    for (int i = 4; i <= vBlock.blockNumber; i++)
                    {
                        bool gotCha = false;
                        if (!errorOccured)
                        {
                            foreach (VisualBlock vb in blocksOnCanvas)
                            {
                                if (vb.blockNumber == i)
                                {
                                    if (!NumberedVisualBlockList.ContainsKey(i))
                                    {
                                        NumberedVisualBlockList.Add(i, vb); //the i key is because I am Indexing the Dictionary with
                                                                       //Block Numbers.
                                        gotCha = true;
                                    }
                                    else
                                    {
                                        MessageBox.Show("You have more than one block with block number " + i +
                                                        ".  Reassign any repeat block numbers.", "Repeat Block Number",
                                            MessageBoxButton.OK);
                                        NumberedVisualBlockList.Clear();
                                        NumberedDesignerItemList.Clear();
                                        errorOccured = true;
                                        // This leaves only the inner loop. errorOccured then skips
                                        // the remaining numbers.
                                        break;
                                    }

                                }
                            }
                        }

                        if (!gotCha && !errorOccured)
                        {
                            //if the block index isn't found, add a NOP block to the i index.
                            VisualBlock nopTemp = new VisualBlock(set.GetBlockItem("blckNOP"));
                            nopTemp.blockNumber = i;
                            NumberedVisualBlockList.Add(i, nopTemp);

                        }
                    }
                }
                else //Page is Empty of blocks, so we don't need to num them.
                {
                    // An empty node returns true, the same result as a repeated number.
                    errorOccured = true;


                }
                if (!errorOccured)
                {
                    DesignerItem highestItem = null;
                    // This picks the designer item whose block has the highest number.
                    for (int j = 0; j < designerItemsOnCanvas.Count; j++)
                    {
                        foreach (DesignerItem iii in designerItemsOnCanvas)
                        {
                            VisualBlock candidateBlock = blocksOnCanvas[designerItemsOnCanvas.IndexOf(iii)];
                            if (highestItem == null)
                            {
                                highestItem = iii;
                            }
                            else
                            {
                                if (candidateBlock.blockNumber > blocksOnCanvas[designerItemsOnCanvas.IndexOf(highestItem)].blockNumber)
                                {
                                    highestItem = iii;
                                }
                            }
                        }
                    }

                    // Reaching here means at least one block exists, since the empty case set
                    // errorOccured, so highestItem is set.
                    int number = blocksOnCanvas[designerItemsOnCanvas.IndexOf(highestItem)].blockNumber;
                    if (highestItem != null)
                    {

                        for (int i = 4; i <= number; i++)
                        {

                            bool gotCha = false;
                            foreach (VisualBlock vb in blocksOnCanvas)
                            {
                                if (vb.blockNumber == i)
                                {
                                    // Repeated numbers were already rejected in the first pass, so
                                    // each key i is added only once here.
                                    foreach (DesignerItem iii in designerItemsOnCanvas)
                                    {
                                        if (blocksOnCanvas[designerItemsOnCanvas.IndexOf(iii)].blockNumber == vb.blockNumber)
                                        {
                                            NumberedDesignerItemList.Add(i, iii); //the i key is because I am Indexing the Dictionary with
                                            OccupiedBlocks.Add(i); //the i key is because I am using this to count blocks in a page.
                                                                   //Block Numbers.
                                            gotCha = true;
                                        }
                                    }
                                }
                            }
                            if (!gotCha)
                            {
                                //if the block index isn't found, add a NOP block to the i index.
                                VisualBlock nopTemp = new VisualBlock(set.GetBlockItem("blckNOP"));
                                nopTemp.blockNumber = i;
                                DesignerItem dIItemNOP = new DesignerItem("BIT") //just assigning the BIT so we don't mistake this for a Bare Bones Info.
                                {
                                    Content = nopTemp
                                };
                                NumberedDesignerItemList.Add(i, dIItemNOP);

                            }
                        }
                    }
                }
            }
            else //if we are doing this from the initial read from file and after a sync.
            {

                // In controller mode blocks are keyed by their own numbers, with no generic blocks
                // and no NOP gap filling. A repeated number makes Dictionary.Add throw
                // ArgumentException.
                DeleteNumberedBlockLists();
                foreach (VisualBlock vb in _readBlockList)
                {
                    NumberedVisualBlockList.Add(vb.blockNumber, vb);
                    DesignerItem dI = new DesignerItem("null")
                    {
                        Content = vb
                    };
                    NumberedDesignerItemList.Add(vb.blockNumber, dI);
                }
            }

            return errorOccured;
        }


        /// <summary>
        /// This will find a block based on the number provided.
        /// </summary>
        /// <param name="blockNumber"></param>
        /// <returns>a Visual Block</returns>
        public VisualBlock FindBlockNumber(int blockNumber)
        {
            // Returns null for any number not in the map, including after an error has emptied it.
            VisualBlock vBlock = null;
            if (NumberedVisualBlockList.ContainsKey(blockNumber))
            {
                vBlock = NumberedVisualBlockList[blockNumber];
            }

            return vBlock;
        }

        /// <summary>
        /// Empties the block list
        /// </summary>
        private void DeleteNumberedBlockLists()
        {
            NumberedVisualBlockList.Clear();
            NumberedDesignerItemList.Clear();
            OccupiedBlocks.Clear();
        }
        /// <summary>
        /// finds the block that has the highest number in the list of page item blocks.
        /// </summary>
        /// <param name="blocks"></param>
        /// <returns></returns>
        private VisualBlock FindHighest(List<VisualBlock> blocks)
        {
            // Returns null for an empty list. Because the comparison is strict, the first block
            // with the highest number is kept on a tie.
            VisualBlock tempBlock = null;
            for (int j = 0; j < blocks.Count; j++)
            {
                foreach (VisualBlock vb in blocks)
                {
                    if (tempBlock == null)
                    {
                        tempBlock = vb;
                    }
                    else
                    {
                        if (vb.blockNumber > tempBlock.blockNumber)
                        {
                            tempBlock = vb;
                        }

                    }
                }
            }

            return tempBlock;
        }
    }
}
