/*
 * Stores definition items, blocks and block items in maps keyed by Name, and looks them up by
 * name, function number or item ID. Put methods overwrite any entry with the same name. The
 * name-keyed getters turn a missing key into ItemNotFoundException, while scans of a block's items
 * or of all blocks return null when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace DraveZa_Library
{
    /// <summary>
    /// Derives from KeyNotFoundException, so handlers for that type also catch it; the message
    /// reads Item not found: followed by the name.
    /// </summary>
    public class ItemNotFoundException : KeyNotFoundException
    {
        public ItemNotFoundException(string name, Exception InnerException)
            : base($"Item not found: {name}", InnerException)
        {
        }
    }

    public abstract class DingoItemSet
    {
        // VALIDATION
        public int PRODUCT_CODE { get; set; }
        /// <summary>
        /// Holds the product code text exactly as read, while PRODUCT_CODE holds its parsed number.
        /// </summary>
        public string PRODUCT_CODE_HEX { get; set; }

        /// <summary>
        /// Each map is keyed by the item's Name; a null Name makes the Dictionary calls throw
        /// ArgumentNullException.
        /// </summary>
        Dictionary<string, DingoItem> ItemMap = new Dictionary<string, DingoItem>();
        Dictionary<string, Block> BlockSketches = new Dictionary<string,Block>();
        Dictionary<string, BlockItem> BlockInputSketches = new Dictionary<string, BlockItem>();
        Dictionary<string, BlockItem> BlockOutputSketches = new Dictionary<string, BlockItem>();
        protected DingoItemSet()
        {
        }

        // for package internal use only
        public virtual void PutItem(DingoItem item)
        {
            // Indexer assignment replaces an existing entry of the same name instead of throwing,
            // as Add would.
            ItemMap[item.Name] = item;
        }

        public virtual void PutBlockItem(Block item)
        {
            BlockSketches[item.Name] = item;
        }

        public virtual void PutInputItem(BlockItem item)
        {
            BlockInputSketches[item.Name] = item;
        }

        public virtual void PutOutputItem(BlockItem item)
        {
            BlockOutputSketches[item.Name] = item;
        }

        public virtual void PutItems(IEnumerable<DingoItem> items, ProgressReportCallback callback)
        {
            foreach (DingoItem item in items)
            {
                PutItem(item);
            }
        }


        public DingoItem GetItem(string name)
        {
            try
            {
                return ItemMap[name];
            }
            catch (KeyNotFoundException ex)
            {
                throw new ItemNotFoundException(name, ex);
            }
        }

        /// <summary>
        /// Scans owner's InputList in order and returns the first item whose Name matches. Names
        /// made by DingoItemDef have the form itemID:ShortName, such as 5:SP.
        /// </summary>
        public BlockItem GetInputItem(string name, Block owner)
        {
            try
            {
                foreach (BlockItem item in owner.InputList)
                {
                    if(item.Name == name)
                    {
                        return item;
                    }
                }
                return null;
            }
            catch (KeyNotFoundException ex)
            {
                throw new ItemNotFoundException(name, ex);
            }
        }

        /// <summary>
        /// Matches on itemID rather than Name; the first match in list order wins, and the result
        /// is null when none matches.
        /// </summary>
        public BlockItem GetInputItem(Int32 itemID, Block owner)
        {
            try
            {
                foreach (BlockItem item in owner.InputList)
                {
                    if (item.itemID == itemID)
                    {
                        return item;
                    }
                }
                return null;
            }
            catch (KeyNotFoundException ex)
            {
                throw new ItemNotFoundException(itemID.ToString(), ex);
            }
        }

        public BlockItem GetOutputItem(string name, Block owner)
        {
            try
            {
                foreach (BlockItem item in owner.OutputList)
                {
                    if (item.Name == name)
                    {
                        return item;
                    }
                }
                return null;
            }
            catch (KeyNotFoundException ex)
            {
                throw new ItemNotFoundException(name, ex);
            }
        }

        public BlockItem GetOutputItem(Int32 ItemId, Block owner)
        {
            try
            {
                foreach (BlockItem item in owner.OutputList)
                {
                    if (item.itemID == ItemId)
                    {
                        return item;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                if (ex.GetType() == typeof(KeyNotFoundException))
                {
                    throw new ItemNotFoundException(ItemId.ToString(), ex);
                }
                throw ex;
            }
        }

        public Block GetBlockItem(string name)
        {
            try
            {
                return BlockSketches[name];
            }
            catch (KeyNotFoundException ex)
            {
                throw new ItemNotFoundException(name, ex);
            }
        }

        /// <summary>
        /// Linear scan over all blocks. If several blocks share a function number, which one is
        /// returned depends on dictionary enumeration order. Returns null rather than throwing when
        /// none match.
        /// </summary>
        public Block GetBlockItem(UInt16 funcNum)
        {                                               
            foreach (string name in BlockSketches.Keys)
            {
                if (BlockSketches[name].FunctionNumber == funcNum)
                {
                    return BlockSketches[name];
                }
            }


            return null;
        }


        public bool HasItem(string name)
        {
            return ItemMap.ContainsKey(name);

        }

        /// <summary>
        /// Returns a sorted snapshot, so later PutItem calls don't change it. Sort uses the default
        /// string comparer, which is culture-sensitive.
        /// </summary>
        public IEnumerable<string> GetItemNames()
        {
            List<string> nameList = new List<string>();
            foreach (string name in ItemMap.Keys)
            {
                nameList.Add(name);
            }
            nameList.Sort();

            return nameList;
        }
        public IEnumerable<string> GetBlockNames()
        {
            List<string> nameList = new List<string>();
            foreach (string name in BlockSketches.Keys)
            {
                nameList.Add(name);
            }
            nameList.Sort();

            return nameList;
        }

        /// <summary>
        /// Yields lazily from the live map, so adding items while a caller is still enumerating
        /// throws InvalidOperationException.
        /// </summary>
        public IEnumerable<DingoItem> GetAllItems()
        {
            foreach (DingoItem item in ItemMap.Values)
            {
                yield return item;
            }
        }

        public IEnumerable<DingoItem> GetAllBlocks()
        {
            foreach (DingoItem item in BlockSketches.Values)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Lookups run only as the result is enumerated, so an unknown name throws
        /// ItemNotFoundException at that element, not when GetItems is called.
        /// </summary>
        public IEnumerable<DingoItem> GetItems(IEnumerable<string> names, ProgressReportCallback callback)
        {
            foreach (string name in names)
            {
                yield return GetItem(name);
            }
        }

    }
}
