/*
 * Turns one node's drawn blocks into a fixed-layout binary configuration image, and reads such an
 * image back. The three-argument constructor numbers the node's blocks and fills two copies of the
 * configuration header and of each block record side by side. It resolves each item's wired source
 * through the designer canvas and computes a CRC for each block, for each item, for all block data
 * together and for the header. getBytes then marshals the plain header, the packed block records
 * with their item bytes, and the pointer space into one array padded to the firmware's block data
 * size. fromBytes and getItemListFromBytes read that layout back, and getBytes needs the index
 * match between newConStruct.Blocks and UnprotectedBlocks that the constructor builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using DraveZa.Helper;
using DraveZa_Library;
using InteropTest;
using InteropTest.Structs;

namespace DraveZa.ComObjects
{
    /// <summary>
    /// Holds one node's configuration in two forms that the constructor fills together: the
    /// ConfigWithProtectedMemory form, which carries the block array and pointer space, and the
    /// plain Config form, whose struct is the header written by getBytes.
    /// </summary>
    public class ConfigClass
    {
        /// <summary>
        /// Protected form of the configuration: a 64-byte Name, up to 1000 block slots with their
        /// item bytes, the pointer space and all CRCs. getBytes reads its Blocks, item bytes and
        /// BlockPointerSpace.
        /// </summary>
        public ConfigStruct.ConfigWithProtectedMemory newConStruct;
        /// <summary>
        /// Plain configuration header holding the same name, version, LastBlock and CRC values as
        /// newConStruct. getBytes marshals this struct, not newConStruct, as the first bytes of the
        /// image.
        /// </summary>
        public ConfigStruct.Config unprotectedStruct;
        /// <summary>
        /// Plain block headers, index-matched with newConStruct.Blocks: entry i is written with the
        /// item bytes of newConStruct.Blocks[i]. It stays null when the constructor's numbering
        /// call fails.
        /// </summary>
        public List<BlockRuntime> UnprotectedBlocks;

        /// <summary>
        /// Leaves every field at its default, so UnprotectedBlocks is null and getBytes cannot run
        /// on an instance built this way.
        /// </summary>
        public ConfigClass()
        {

        }

        /// <summary>
        /// Builds the configuration for node targetNode. It fills the header fields, numbers the
        /// node's blocks and converts each numbered block and its items into runtime records with
        /// CRCs. It then pads the block array to 1000 slots and finishes with the header CRC.
        /// ModPanelCRC is stored as given and enters the header CRC. If numbering fails, only Error
        /// on the protected header is set to 1, and the block array, CRCs and UnprotectedBlocks are
        /// left unset.
        /// </summary>
        public ConfigClass(NodeManager thisNodeManager, int targetNode, UInt16 ModPanelCRC)
        {
            // One CRC16 instance serves every block, item and header checksum below.
            CRC16 thisCRC = new CRC16();
            this.newConStruct = new ConfigStruct.ConfigWithProtectedMemory();
            this.unprotectedStruct = new ConfigStruct.Config();

            // Name is fixed at 64 bytes and Blocks at 1000 slots. The header CRC below reads all
            // 64 name bytes, and the padding loop fills all 1000 slots.
            this.newConStruct.Name = new byte[64];
            this.newConStruct.Blocks = new BlockRuntimeWithProtectedMemory[1000];
            this.newConStruct.Updating = 0;
            this.newConStruct.Error = 0;
            this.unprotectedStruct.Name = new byte[64];
            this.unprotectedStruct.Updating = 0;
            this.unprotectedStruct.Error = 0;
            // The configuration name is the ASCII bytes of the three DrawFileInfo values joined
            // with no separator. Characters outside ASCII become '?' bytes.
            byte[] configNamebyte = Encoding.ASCII.GetBytes(DrawFileInfo.BlockwareVer+DrawFileInfo.BlockwareID+DrawFileInfo.BlockwareDes);
            for (int i = 0; i < this.newConStruct.Name.Length; i++)
            {
                this.newConStruct.Name[i] = 0;
                this.unprotectedStruct.Name[i] = 0;
            }
            if (configNamebyte != null)
            {
                if (configNamebyte.Length != 0)
                {
                    // Copies at most 64 bytes. For example, a 70-byte joined string keeps its
                    // first 64 bytes, while a 10-byte string fills bytes 0 to 9 and leaves bytes
                    // 10 to 63 zero.
                    for (int i = 0; i < Math.Min(this.newConStruct.Name.Length, configNamebyte.Length); ++i)
                    {
                        this.newConStruct.Name[i] = configNamebyte[i];
                        this.unprotectedStruct.Name[i] = configNamebyte[i];
                    }
                }
            }
            this.newConStruct.UserVersion = 0;
            // The PLINK_IA_Enabled flag comes from the target node itself, while the version and
            // TagsLayoutID come from the NodeManager.
            this.newConStruct.PLINK_IA_Enabled = thisNodeManager.Nodes[targetNode].PLINK_IA_Enabled;
            this.newConStruct.NullTerminator = 0x00;
            // The major version is the text before the first '.' of the loaded definition's
            // VersionString; "3.12" gives 3. With no '.', IndexOf returns -1 and Substring throws,
            // and a number above 255 makes Convert.ToByte throw.
            this.newConStruct.Blockware_Maj_Ver = Convert.ToByte(thisNodeManager.LoadedDef.VersionString.Substring(0, thisNodeManager.LoadedDef.VersionString.IndexOf('.')));
            this.newConStruct.TagsLayoutID = thisNodeManager.TagsLayoutID;
            this.unprotectedStruct.UserVersion = 0;
            this.unprotectedStruct.PLINK_IA_Enabled = thisNodeManager.Nodes[targetNode].PLINK_IA_Enabled;
            this.unprotectedStruct.NullTerminator = 0x00;
            this.unprotectedStruct.Blockware_Maj_Ver = Convert.ToByte(thisNodeManager.LoadedDef.VersionString.Substring(0, thisNodeManager.LoadedDef.VersionString.IndexOf('.')));
            this.unprotectedStruct.TagsLayoutID = thisNodeManager.TagsLayoutID;


            // The node's BlockNumberList is refilled by the next call. Its numbered dictionaries
            // are then used by the loop below and by getSourceDetails.
            BlockNumberList blockNum = thisNodeManager.Nodes[targetNode].blockNum;            
            // The block build runs only when makenumberedBlockLists returns false. A true result
            // falls through to setting Error to 1 on the protected header alone.
            if (!blockNum.makenumberedBlockLists(thisNodeManager.Nodes[targetNode], thisNodeManager.LoadedDef, null))
            {
                // LastBlock is the highest block number, cast to ushort. fromBytes later reads
                // LastBlock + 1 block records back.
                this.newConStruct.LastBlock = (ushort)(blockNum.Highest);
                this.unprotectedStruct.LastBlock = (ushort)(blockNum.Highest);
                // Running CRC over all block and item CRCs, seeded with 0xFFFF. It accumulates in
                // loop order: each block's CRC, then its input item CRCs, then its output item
                // CRCs.
                UInt16 blockPayloadcrc = 0xFFFF;
                List<BlockRuntimeWithProtectedMemory> Blocks = new List<BlockRuntimeWithProtectedMemory>();
                this.UnprotectedBlocks = new List<BlockRuntime>();
                // Walks every possible block index and skips those with no numbered block, so
                // Blocks and UnprotectedBlocks end up packed without gaps in ascending index
                // order.
                for (int BlockIndex = 0; BlockIndex < thisNodeManager.loadedSpecs.MAX_NUM_BLOCKS; BlockIndex++)
                {
                    if (blockNum.numberedVisualBlockList.ContainsKey(BlockIndex))
                    {
                        ViewModel.BlockVM visBlock = blockNum.numberedVisualBlockList[BlockIndex];
                        BlockRuntimeWithProtectedMemory block= new BlockRuntimeWithProtectedMemory();
                        BlockRuntime blockNoProj = new BlockRuntime();
                        // The runtime-only fields FirstRun, Updating and the 16-byte Message start
                        // at zero in both copies. None of them enters the block CRC.
                        block.FirstRun = 0;
                        block.Updating = 0;
                        block.Message = new byte[16];
                        blockNoProj.FirstRun = 0;
                        blockNoProj.Updating = 0;
                        blockNoProj.Message = new byte[16];
                        for (int i = 0; i < block.Message.Length; i++)
                        {
                            block.Message[i] = 0;
                            blockNoProj.Message[i] = 0;
                        }
                        block.NullTerminator1 = 0;
                        blockNoProj.NullTerminator1 = 0;
                        block.Alignment1 = 0;
                        blockNoProj.Alignment1 = 0;
                        // The GUID bytes are taken in Guid.ToByteArray order, in which the first
                        // three GUID fields are little-endian. They become UniqueID1 to UniqueID16
                        // in both copies and the first 16 bytes of the block CRC input.
                        byte[] temp = visBlock.UniqueID.ToByteArray();//temp = guid bytearray
                        block.UniqueID1 = temp[0];
                        block.UniqueID2 = temp[1];
                        block.UniqueID3 = temp[2];
                        block.UniqueID4 = temp[3];
                        block.UniqueID5 = temp[4];
                        block.UniqueID6 = temp[5];
                        block.UniqueID7 = temp[6];
                        block.UniqueID8 = temp[7];
                        block.UniqueID9 = temp[8];
                        block.UniqueID10 = temp[9];
                        block.UniqueID11 = temp[10];
                        block.UniqueID12 = temp[11];
                        block.UniqueID13 = temp[12];
                        block.UniqueID14 = temp[13];
                        block.UniqueID15 = temp[14];
                        block.UniqueID16 = temp[15];
                        blockNoProj.UniqueID1 = temp[0];
                        blockNoProj.UniqueID2 = temp[1];
                        blockNoProj.UniqueID3 = temp[2];
                        blockNoProj.UniqueID4 = temp[3];
                        blockNoProj.UniqueID5 = temp[4];
                        blockNoProj.UniqueID6 = temp[5];
                        blockNoProj.UniqueID7 = temp[6];
                        blockNoProj.UniqueID8 = temp[7];
                        blockNoProj.UniqueID9 = temp[8];
                        blockNoProj.UniqueID10 = temp[9];
                        blockNoProj.UniqueID11 = temp[10];
                        blockNoProj.UniqueID12 = temp[11];
                        blockNoProj.UniqueID13 = temp[12];
                        blockNoProj.UniqueID14 = temp[13];
                        blockNoProj.UniqueID15 = temp[14];
                        blockNoProj.UniqueID16 = temp[15];
                        block.Name = new byte[16];
                        blockNoProj.Name = new byte[16];
                        // The block name is DisplayName, a dot and the block number, in ASCII, cut
                        // or zero-padded to 16 bytes. For example, "Timer.12" fills 8 bytes and
                        // leaves the other 8 zero. A longer name loses its tail, number included.
                        string tempName = visBlock.DisplayName + "." + visBlock.blockNumber;
                        byte[] tempNamebyte = Encoding.ASCII.GetBytes(tempName);
                        if (tempNamebyte != null)
                        {
                            if (tempNamebyte.Length != 0)
                            {
                                for (int i = 0; i < block.Name.Length; i++)
                                {
                                    if (i < tempNamebyte.Length)
                                    {
                                        block.Name[i] = tempNamebyte[i];
                                        blockNoProj.Name[i] = tempNamebyte[i];
                                    }
                                    else
                                    {
                                        block.Name[i] = 0;
                                        blockNoProj.Name[i] = 0;
                                    }
                                }
                            }
                        }
                        block.NullTerminator2 = 0;
                        // FunctionNum is cast to UInt16. NumItems counts inputs plus outputs,
                        // which must match the number of item records appended to Items below,
                        // because fromBytes sizes the item bytes by NumItems.
                        block.BlockFuncNum = (UInt16)visBlock.FunctionNum;
                        block.NumItems = (UInt16)(visBlock.Inputs.Count + visBlock.Outputs.Count);
                        block.BlockVersion = visBlock.BlockVersion;
                        block.Alignment2 = 0;
                        block.Alignment3 = 0;
                        block.Alignment4 = 0;
                        block.Alignment5 = 0;
                        blockNoProj.NullTerminator2 = 0;
                        blockNoProj.BlockFuncNum = (UInt16)visBlock.FunctionNum;
                        blockNoProj.NumItems = (UInt16)(visBlock.Inputs.Count + visBlock.Outputs.Count);
                        blockNoProj.BlockVersion = visBlock.BlockVersion;
                        blockNoProj.Alignment2 = 0;
                        blockNoProj.Alignment3 = 0;
                        blockNoProj.Alignment4 = 0;
                        blockNoProj.Alignment5 = 0;

                        // The block CRC input is 42 bytes in a fixed order: 16 GUID bytes, 16 name
                        // bytes, NullTerminator2, Alignment2, BlockFuncNum and NumItems low byte
                        // first, BlockVersion, then Alignment3 to Alignment5. Changing this order
                        // changes every block CRC.
                        List<byte> blockCRCbytes = new List<byte>();
                        blockCRCbytes.Add(block.UniqueID1);
                        blockCRCbytes.Add(block.UniqueID2);
                        blockCRCbytes.Add(block.UniqueID3);
                        blockCRCbytes.Add(block.UniqueID4);
                        blockCRCbytes.Add(block.UniqueID5);
                        blockCRCbytes.Add(block.UniqueID6);
                        blockCRCbytes.Add(block.UniqueID7);
                        blockCRCbytes.Add(block.UniqueID8);
                        blockCRCbytes.Add(block.UniqueID9);
                        blockCRCbytes.Add(block.UniqueID10);
                        blockCRCbytes.Add(block.UniqueID11);
                        blockCRCbytes.Add(block.UniqueID12);
                        blockCRCbytes.Add(block.UniqueID13);
                        blockCRCbytes.Add(block.UniqueID14);
                        blockCRCbytes.Add(block.UniqueID15);
                        blockCRCbytes.Add(block.UniqueID16);
                        foreach (byte c in block.Name)
                            blockCRCbytes.Add(c);
                        blockCRCbytes.Add(block.NullTerminator2);
                        blockCRCbytes.Add(block.Alignment2);
                        blockCRCbytes.Add((byte)(block.BlockFuncNum & 0xFF));
                        blockCRCbytes.Add((byte)((block.BlockFuncNum & 0xFF00) >> 8));
                        blockCRCbytes.Add((byte)(block.NumItems & 0xFF));
                        blockCRCbytes.Add((byte)((block.NumItems & 0xFF00) >> 8));
                        blockCRCbytes.Add(block.BlockVersion);
                        blockCRCbytes.Add(block.Alignment3);
                        blockCRCbytes.Add(block.Alignment4);
                        blockCRCbytes.Add(block.Alignment5);
                        byte[] blockByteArray = blockCRCbytes.ToArray();
                        // Both copies get the same block CRC, computed once from the protected
                        // copy's bytes, which equal the plain copy's. That CRC is then folded into
                        // the running block data CRC.
                        block.CRC = thisCRC.CRCrev16(blockByteArray);
                        blockNoProj.CRC = thisCRC.CRCrev16(blockByteArray);
                        blockPayloadcrc = thisCRC.CRC16revAccum(block.CRC, blockPayloadcrc);


                        // Collects this block's item records, inputs first and then outputs. That
                        // order fixes each item's place in the Items bytes.
                        List<BlockItemRuntime> itemList = new List<BlockItemRuntime>();
                        foreach (BlockItem item in visBlock.Inputs)
                        {
                            BlockItemRuntime blockItem = new BlockItemRuntime();
                            // The stored value is parsed from the item's string by its
                            // InternalType. InverseValue holds the bitwise complement of all 32
                            // bits; a U32 of 5 gives 0xFFFFFFFA.
                            blockItem.Value = setTypeandValue(item.InternalType, item.Value);
                            blockItem.InverseValue.U32 = ~blockItem.Value.U32;
                            blockItem.WatchBufferPosition = 0;
                            blockItem.ExportForWatch = 0;
                            blockItem.Force = 0;
                            blockItem.Alignment1 = 0;
                            blockItem.Alignment2 = 0;
                            blockItem.Alignment3 = 0;
                            // Watch position, export and force flags start at zero. Like Value and
                            // InverseValue, they are not part of the item CRC.
                            blockItem.ItemID = item.itemID;
                            BlockItemSource source = new BlockItemSource();
                            source.Alignment = 0;
                            source.Alignment2 = 0;
                            UInt16[] confSource;
                            // getSourceDetails returns true when it finds no wired source. An
                            // unwired item therefore gets RemoteLocal 0 with source block and item
                            // 0, and a wired one gets RemoteLocal 1 with the source's block number
                            // and output item ID.
                            if(getSourceDetails(blockNum, BlockIndex, item, out confSource))
                                source.RemoteLocal=0;
                            else
                                source.RemoteLocal=1;
                            source.Alignment = 0;
                            source.Alignment2 = 0;
                            source.SourceBlockNum = confSource[0];
                            source.SourceBlockItem = confSource[1];
                            blockItem.Source = source;
                            // The bool flags are stored as one byte each, 0 or 1, because they
                            // enter the item CRC and the marshalled record as bytes.
                            if (!item.ReadOnly)
                                blockItem.ReadOnly = 0;
                            else
                                blockItem.ReadOnly = 1;
                            if (!item.Retentive)
                                blockItem.Retentive = 0;
                            else
                                blockItem.Retentive = 1;
                            blockItem.IsTagged = item.IsTagged;
                            blockItem.TagBufferPosition = item.TagBufferPosition;
                            // The item CRC input is 18 bytes: RemoteLocal, Alignment,
                            // SourceBlockNum, SourceBlockItem, Alignment2 and ItemID and
                            // TagBufferPosition as two bytes each low byte first, then the
                            // ReadOnly, Retentive and IsTagged flags and three alignment bytes.
                            // Value is not included, so editing a value leaves this CRC unchanged.
                            byte[] blockItemCRCbytes = new List<byte> { blockItem.Source.RemoteLocal,
                                                                          blockItem.Source.Alignment,
                                                                             (byte)(blockItem.Source.SourceBlockNum & 0xFF),
                                                                             (byte)((blockItem.Source.SourceBlockNum & 0xFF00)>>8),
                                                                             (byte)(blockItem.Source.SourceBlockItem & 0xFF),
                                                                             (byte)((blockItem.Source.SourceBlockItem & 0xFF00)>>8),
                                                                             (byte)(blockItem.Source.Alignment2 & 0xFF),
                                                                             (byte)((blockItem.Source.Alignment2 & 0xFF00)>>8),
                                                                             (byte)(blockItem.ItemID & 0xFF),
                                                                             (byte)((blockItem.ItemID & 0xFF00)>>8),
                                                                             (byte)(blockItem.TagBufferPosition & 0xFF),
                                                                             (byte)((blockItem.TagBufferPosition & 0xFF00)>>8),
                                                                             blockItem.ReadOnly,
                                                                             blockItem.Retentive,
                                                                             blockItem.IsTagged,
                                                                             blockItem.Alignment1,
                                                                             blockItem.Alignment2,
                                                                             blockItem.Alignment3,}.ToArray();
                            blockItem.CRC = thisCRC.CRCrev16(blockItemCRCbytes);
                            // Each item CRC is folded into the running block data CRC right after
                            // the CRC of its own block.
                            blockPayloadcrc = thisCRC.CRC16revAccum(blockItem.CRC, blockPayloadcrc);
                            itemList.Add(blockItem);
                        }
                        // Outputs go through the same steps as inputs, including the source
                        // lookup, and are appended after all inputs.
                        foreach (BlockItem item in visBlock.Outputs)
                        {
                            BlockItemRuntime blockItem = new BlockItemRuntime();
                            blockItem.Value = setTypeandValue(item.InternalType, item.Value);
                            blockItem.InverseValue.U32 = ~blockItem.Value.U32;
                            blockItem.WatchBufferPosition = 0;
                            blockItem.ExportForWatch = 0;
                            blockItem.Force = 0;
                            blockItem.Alignment1 = 0;
                            blockItem.Alignment2 = 0;
                            blockItem.Alignment3 = 0;
                            blockItem.ItemID = item.itemID;
                            BlockItemSource source = new BlockItemSource();
                            UInt16[] confSource;
                            if (getSourceDetails(blockNum, BlockIndex, item, out confSource))
                                source.RemoteLocal = 0;
                            else
                                source.RemoteLocal = 1;
                            source.Alignment = 0;
                            source.Alignment2 = 0;
                            source.SourceBlockNum = confSource[0];
                            source.SourceBlockItem = confSource[1];
                            blockItem.Source = source;
                            if (!item.ReadOnly)
                                blockItem.ReadOnly = 0;
                            else
                                blockItem.ReadOnly = 1;
                            if (!item.Retentive)
                                blockItem.Retentive = 0;
                            else
                                blockItem.Retentive = 1;
                            blockItem.IsTagged = item.IsTagged;
                            blockItem.TagBufferPosition = item.TagBufferPosition;
                            byte[] blockItemCRCbytes = new List<byte> { blockItem.Source.RemoteLocal,
                                                                          blockItem.Source.Alignment,
                                                                           (byte)(blockItem.Source.SourceBlockNum & 0xFF),
                                                                           (byte)((blockItem.Source.SourceBlockNum & 0xFF00)>>8),
                                                                           (byte)(blockItem.Source.SourceBlockItem & 0xFF),
                                                                           (byte)((blockItem.Source.SourceBlockItem & 0xFF00)>>8),
                                                                           (byte)(blockItem.Source.Alignment2 & 0xFF),
                                                                           (byte)((blockItem.Source.Alignment2 & 0xFF00)>>8),
                                                                           (byte)(blockItem.ItemID & 0xFF),
                                                                           (byte)((blockItem.ItemID & 0xFF00)>>8),
                                                                           (byte)(blockItem.TagBufferPosition & 0xFF),
                                                                           (byte)((blockItem.TagBufferPosition & 0xFF00)>>8),
                                                                           blockItem.ReadOnly,
                                                                           blockItem.Retentive,
                                                                           blockItem.IsTagged,
                                                                           blockItem.Alignment1,
                                                                           blockItem.Alignment2,
                                                                           blockItem.Alignment3,}.ToArray();
                            blockItem.CRC = thisCRC.CRCrev16(blockItemCRCbytes);
                            blockPayloadcrc = thisCRC.CRC16revAccum(blockItem.CRC, blockPayloadcrc);
                            itemList.Add(blockItem);
                        }
                        // Items holds the marshalled item records back to back. Only the protected
                        // copy keeps them; getBytes writes them after the matching plain block
                        // header.
                        block.Items = getBlockItemArray(itemList);
                        Blocks.Add(block);
                        UnprotectedBlocks.Add(blockNoProj);                        
                    }
                }
                // Fills all 1000 slots. Slots past the last built block get an empty protected
                // block, and for each such slot an empty plain block is appended.
                // UnprotectedBlocks then has one entry per slot when there are at most 1000
                // blocks. Blocks beyond 1000 are not copied into the slots.
                for (int i = 0; i < newConStruct.Blocks.Length; i++)
                {
                    if (Blocks != null && Blocks.Count > 0 && Blocks.Count > i)
                        newConStruct.Blocks[i] = Blocks[i];
                    else
                    {
                        newConStruct.Blocks[i] = new BlockRuntimeWithProtectedMemory();
                        UnprotectedBlocks.Add(new BlockRuntime());
                    }
                }
                // The pointer space is 1000 Int32 values, all zero. getBytes appends it as 4000
                // bytes after the block data.
                newConStruct.BlockPointerSpace = new Int32[1000];
                for (int i = 0; i < newConStruct.BlockPointerSpace.Length; i++)
                    newConStruct.BlockPointerSpace[i] = 0;
                // Both CRCs must be set before the header CRC below, because the header CRC reads
                // them.
                newConStruct.BlockDataCRC = blockPayloadcrc;
                unprotectedStruct.BlockDataCRC = blockPayloadcrc;
                newConStruct.ModbusPanelCRC = ModPanelCRC;
                unprotectedStruct.ModbusPanelCRC = ModPanelCRC;
                // The header CRC input is 76 bytes: the 64 name bytes, NullTerminator,
                // PLINK_IA_Enabled, UserVersion, Blockware_Maj_Ver, then LastBlock, TagsLayoutID,
                // BlockDataCRC and ModbusPanelCRC as two bytes each, low byte first. Updating and
                // Error are left out.
                List<byte> confCRCbytes = new List<byte>();
                foreach (byte t in newConStruct.Name)
                    confCRCbytes.Add(t);
                confCRCbytes.Add(newConStruct.NullTerminator);
                confCRCbytes.Add(newConStruct.PLINK_IA_Enabled);
                confCRCbytes.Add(newConStruct.UserVersion);
                confCRCbytes.Add(newConStruct.Blockware_Maj_Ver);
                confCRCbytes.Add((byte)(newConStruct.LastBlock & 0xFF));
                confCRCbytes.Add((byte)((newConStruct.LastBlock & 0xFF00) >> 8));
                confCRCbytes.Add((byte)(newConStruct.TagsLayoutID & 0xFF));
                confCRCbytes.Add((byte)((newConStruct.TagsLayoutID & 0xFF00) >> 8));
                confCRCbytes.Add((byte)(newConStruct.BlockDataCRC & 0xFF));
                confCRCbytes.Add((byte)((newConStruct.BlockDataCRC & 0xFF00) >> 8));
                confCRCbytes.Add((byte)(newConStruct.ModbusPanelCRC & 0xFF));
                confCRCbytes.Add((byte)((newConStruct.ModbusPanelCRC & 0xFF00) >> 8));
                byte[] confByteArray = confCRCbytes.ToArray();
                UInt16 newCRC = thisCRC.CRCrev16(confByteArray);
                newConStruct.CRC = newCRC;
                unprotectedStruct.CRC = newCRC;
            }
            else
                newConStruct.Error = 1;
        }
        /// <summary>
        /// Marshals the item records into one byte array, back to back in list order. A first pass
        /// sums their marshalled sizes and a second pass copies each through a temporary unmanaged
        /// buffer. An empty list gives a zero-length array.
        /// </summary>
        private static byte[] getBlockItemArray(List<BlockItemRuntime> list)
        {
            int sizeOfItemArray = 0;
            byte[] arr;

            foreach (BlockItemRuntime item in list)
            {
                sizeOfItemArray += Marshal.SizeOf(item);
            }
            arr = new byte[sizeOfItemArray];
            int position = 0;
            foreach (BlockItemRuntime item in list)
            {
                int size = Marshal.SizeOf(item);
                // Each record goes through its own unmanaged buffer, freed right after its bytes
                // are copied into arr at the running offset.
                IntPtr ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(item, ptr, true);
                Marshal.Copy(ptr, arr, position, size);
                Marshal.FreeHGlobal(ptr);
                position += size;
            }
            return arr;
        }
        /// <summary>
        /// Reverses getBlockItemArray. It reads numOfItems records of the marshalled
        /// BlockItemRuntime size from offset 0. For example, with 3 items it reads bytes [0, 3S) in
        /// steps of S.
        /// </summary>
        public static List<BlockItemRuntime> getItemListFromBytes(byte[] arr, int numOfItems)
        {
            List<BlockItemRuntime> list = new List<BlockItemRuntime>();

            int position = 0;
            for (int i = 0; i < numOfItems; i++)
            {
                BlockItemRuntime los = new BlockItemRuntime();
                int sos = Marshal.SizeOf(los);
                IntPtr ptr = Marshal.AllocHGlobal(sos);
                // If arr holds fewer than numOfItems full records, this copy throws before
                // anything is added for that record.
                Marshal.Copy(arr, position, ptr, sos);
                position += sos;
                los = (BlockItemRuntime)Marshal.PtrToStructure(ptr, los.GetType());
                Marshal.FreeHGlobal(ptr);
                list.Add(los);
            }

            return list;
        }
        /// <summary>
        /// Parses an item's value string into the 32-bit value by type name. A type name not listed
        /// below leaves the value 0. The numeric cases throw on text that does not parse or is out
        /// of range for the target type.
        /// </summary>
        private static t32Union setTypeandValue(String type, String Value)
        {
            t32Union value = new t32Union();
            // All 32 bits are cleared through U32 before any narrower member is written, so the
            // value starts from zero for every type.
            value.U32 = 0;
            switch (type)
            {
                case "BIT":
                    // Only "1", "true" and "True" set the bit; any other text, such as "TRUE" or
                    // "0", gives 0.
                    if (Value == "1" || Value == "true" || Value == "True")
                        value.B1 = 1;
                    else
                        value.B1 = 0;
                    break;
                // Each integer case writes only the member of its own width. For example, UINT8
                // "200" sets U8_1 to 200, and "300" throws OverflowException.
                case "UINT8":
                    value.U8_1 = Convert.ToByte(Value);
                    break;
                case "SINT8":
                    value.S8_1 = Convert.ToSByte(Value);
                    break;
                case "UINT16":
                    value.U16_1 = Convert.ToUInt16(Value);
                    break;
                case "SINT16":
                    value.S16_1 = Convert.ToInt16(Value);
                    break;
                case "UINT32":
                    value.U32 = Convert.ToUInt32(Value);
                    break;
                case "SINT32":
                    value.S32 = Convert.ToInt32(Value);
                    break;
                // Convert.ToSingle parses with the current culture, so the decimal separator the
                // value string needs depends on it.
                case "FLOAT":
                    value.F32 = Convert.ToSingle(Value);
                    break;
            }
            return value;
        }
        /// <summary>
        /// Finds the output that drives item on the block at blockIndex by walking the connections
        /// on that block's canvas connectors. On a match, source holds the source block number and
        /// the source output's item ID. Later matches overwrite earlier ones, so the last one wins.
        /// It returns true only when nothing matched, leaving both entries 0.
        /// </summary>
        private bool getSourceDetails(BlockNumberList bNum, int blockIndex, BlockItem item, out UInt16[] source)
        {
            bool noConnection = true;
            source = new UInt16[2];
            source[0] = 0;
            source[0] = 0;
            // The designer item comes from the numbered designer list at the same index used for
            // the view-model list, so both lists must be numbered alike.
            View.DesignerCanvas.DesignerItem visBlock = bNum.numberedDesignerItemList[blockIndex];
            DraveZa.ViewModel.BlockVM blockVM = (DraveZa.ViewModel.BlockVM)visBlock.Content;
            List<View.DesignerCanvas.Connector> connectors = new List<View.DesignerCanvas.Connector>();
            
            //get list of all con and off page that are in this block
            View.DesignerCanvas.DesignerCanvas PageWPFComponent = (View.DesignerCanvas.DesignerCanvas)visBlock.Parent;
            // A designer item with no parent canvas contributes no connectors, so the method
            // returns true with a zero source.
            if (PageWPFComponent != null)
            {
                PageWPFComponent.GetConnectors(visBlock, connectors);
            }

            //go through all, go to block this block is in and only find the ones with connections that match this item
            foreach (var connector in connectors)
            {
                // Every connection on every connector of this block is checked. Only those whose
                // InputBi is this very item object count.
                foreach (var connection in connector.conVMod.ConnectionsLt)
                {
                    //if source is connected to nothing skip it
                    if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                    {
                        //go through branches                            
                        View.DesignerCanvas.Connection branch = connection.connVMod.SourceCt.conVMod.branchConnection;
                        // When the connection's source connector has no parent item, the
                        // branchConnection chain is followed until a connection whose source has a
                        // parent designer item. The source found there is then treated as block or
                        // off-page connector.
                        if (branch.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                        {
                            do
                            {
                                branch = branch.connVMod.SourceCt.conVMod.branchConnection;
                            }
                            while (branch.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null);
                        }
                        // A Block source, on another block or on this block itself, gives that
                        // block's number and the output item ID of the branch connection reached.
                        if (branch.connVMod.SourceCt.conVMod.ParentDesignerItemDI != visBlock && connection.connVMod.InputBi == item && branch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                        {
                            DraveZa.ViewModel.BlockVM sourceBlockVM = (DraveZa.ViewModel.BlockVM)branch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                            source[0] = (UInt16)sourceBlockVM.blockNumber;
                            source[1] = branch.connVMod.OutputBi.itemID;
                            noConnection = false;
                        }
                        if (branch.connVMod.SourceCt.conVMod.ParentDesignerItemDI == visBlock && connection.connVMod.InputBi == item && branch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                        {
                            DraveZa.ViewModel.BlockVM sourceBlockVM = (DraveZa.ViewModel.BlockVM)branch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                            source[0] = (UInt16)sourceBlockVM.blockNumber;
                            source[1] = branch.connVMod.OutputBi.itemID;
                            noConnection = false;
                        }
                        // An off-page connector source is resolved to the block and output
                        // recorded in its offscreenBlock, not to the connector itself.
                        if (branch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector" && connection.connVMod.InputBi == item)
                        {
                            View.DesignerCanvas.DesignerItem offPage = (branch.connVMod.SourceCt.conVMod.ParentDesignerItemDI);
                            DraveZa.ViewModel.BlockVM sourceBlockVM = (DraveZa.ViewModel.BlockVM)offPage.offscreenBlock.SourceBlock.Content;
                            source[0] = (UInt16)sourceBlockVM.blockNumber;
                            source[1] = offPage.offscreenBlock.SourceOut.itemID;
                            noConnection = false;
                        }
                    }
                    else //source is connected to something
                    {
                        //if this source is to this block and to this item
                        if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI != visBlock && connection.connVMod.InputBi == item)
                        {
                            // An AdjoinerDot source is resolved by following its branchConnection
                            // chain the same way as above.
                            if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                            {
                                View.DesignerCanvas.Connection adjBranch = connection.connVMod.SourceCt.conVMod.branchConnection;
                                if (adjBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                                {
                                    do
                                    {
                                        adjBranch = adjBranch.connVMod.SourceCt.conVMod.branchConnection;
                                    }
                                    while (adjBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null);
                                }
                                if (adjBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI != visBlock && connection.connVMod.InputBi == item && adjBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                {
                                    DraveZa.ViewModel.BlockVM sourceBlockVM = (DraveZa.ViewModel.BlockVM)adjBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                    source[0] = (UInt16)sourceBlockVM.blockNumber;
                                    source[1] = adjBranch.connVMod.OutputBi.itemID;
                                    noConnection = false;
                                }
                                if (adjBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI == visBlock && connection.connVMod.InputBi == item && adjBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                {
                                    DraveZa.ViewModel.BlockVM sourceBlockVM = (DraveZa.ViewModel.BlockVM)adjBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                    source[0] = (UInt16)sourceBlockVM.blockNumber;
                                    source[1] = adjBranch.connVMod.OutputBi.itemID;
                                    noConnection = false;
                                }
                                if (adjBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector" && connection.connVMod.InputBi == item)
                                {
                                    View.DesignerCanvas.DesignerItem offPage = (adjBranch.connVMod.SourceCt.conVMod.ParentDesignerItemDI);
                                    DraveZa.ViewModel.BlockVM sourceBlockVM = (DraveZa.ViewModel.BlockVM)offPage.offscreenBlock.SourceBlock.Content;
                                    source[0] = (UInt16)sourceBlockVM.blockNumber;
                                    source[1] = offPage.offscreenBlock.SourceOut.itemID;
                                    noConnection = false;
                                }
                            }
                            // A source that is directly a Block or off-page connector is resolved
                            // the same way as the branch cases above.
                            if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                            {
                                DraveZa.ViewModel.BlockVM sourceBlockVM = (DraveZa.ViewModel.BlockVM)connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                source[0] = (UInt16)sourceBlockVM.blockNumber;
                                source[1] = connection.connVMod.OutputBi.itemID;
                                noConnection = false;
                            }
                            if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                            {
                                View.DesignerCanvas.DesignerItem offPage = (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI);
                                DraveZa.ViewModel.BlockVM sourceBlockVM = (DraveZa.ViewModel.BlockVM)offPage.offscreenBlock.SourceBlock.Content;
                                source[0] = (UInt16)sourceBlockVM.blockNumber;
                                source[1] = offPage.offscreenBlock.SourceOut.itemID;
                                noConnection = false;
                            }
                        }
                        //if this source is to this block and to this item                           
                        if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI == visBlock && connection.connVMod.InputBi == item)
                        {
                            // Connections from this block to its own item are resolved the same
                            // way as connections from other blocks.
                            if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                            {
                                DraveZa.ViewModel.BlockVM sourceBlockVM = (DraveZa.ViewModel.BlockVM)connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                source[0] = (UInt16)sourceBlockVM.blockNumber;
                                source[1] = connection.connVMod.OutputBi.itemID;
                                noConnection = false;
                            }
                            if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                            {
                                View.DesignerCanvas.DesignerItem offPage = (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI);
                                DraveZa.ViewModel.BlockVM sourceBlockVM = (DraveZa.ViewModel.BlockVM)offPage.offscreenBlock.SourceBlock.Content;
                                source[0] = (UInt16)sourceBlockVM.blockNumber;
                                source[1] = offPage.offscreenBlock.SourceOut.itemID;
                                noConnection = false;
                            }
                        }
                    }                        
                }
            }
            // True means no source was found.
            return noConnection;           
        }
        /// <summary>
        /// Builds the configuration image: the marshalled plain Config header, then every block
        /// slot whose Items is not null as its plain BlockRuntime header followed by its item
        /// bytes, then the pointer space as Int32 values. The block region is padded with zeros to
        /// specs.BLOCK_DATA_SIZE. Returns null after showing a message when the block data is
        /// larger than that. It needs UnprotectedBlocks to have an entry for every index of
        /// newConStruct.Blocks.
        /// </summary>
        public Byte[] getBytes(DraveZa_Library.FirmwareSpecs specs)
        {
            ConfigStruct.ConfigWithProtectedMemory protectedConf = newConStruct;
            ConfigStruct.Config unprotectedConf = unprotectedStruct;
            
            //get size of block array
            int blocksArraySize = 0;
            // First pass: sums the sizes of the blocks to write. Each takes the BlockRuntime
            // header size plus its item byte count. For example, with a header size H and two
            // blocks holding 3 and 0 items of size S, the total is 2H + 3S.
            for (int i = 0; i < protectedConf.Blocks.Count(); i++)
            {
                BlockRuntimeWithProtectedMemory block = protectedConf.Blocks[i];
                BlockRuntime unprotectedBlock = UnprotectedBlocks[i];
                if (block.Items != null)
                {
                    int tempSize = Marshal.SizeOf(typeof(BlockRuntime)) + block.Items.Length;
                    blocksArraySize += tempSize;
                }
            }
            //create array of blocks
            byte[] blocksList = new byte[blocksArraySize];
            int listPosition = 0;
            // Second pass: writes each block into blocksList in slot order, using the same
            // null-Items test as the first pass so that the offsets match the sum.
            for (int i = 0; i < protectedConf.Blocks.Count(); i++)
            {
                BlockRuntimeWithProtectedMemory block = protectedConf.Blocks[i];
                BlockRuntime unprotectedBlock = UnprotectedBlocks[i];                
                //copy blocks to the Array
                if (block.Items != null)
                {
                    // Each block goes into one unmanaged buffer: the plain header at its start,
                    // then the protected block's item bytes right after it, then the whole buffer
                    // is copied out.
                    int SizeOfBlock = Marshal.SizeOf(typeof(BlockRuntime)) + block.Items.Length;
                    IntPtr p = Marshal.AllocHGlobal(SizeOfBlock);
                    Marshal.StructureToPtr(unprotectedBlock, p, true);
                    int structSize = Marshal.SizeOf(typeof(BlockRuntime));
                    // The pointer arithmetic goes through ToInt64, which holds for any address
                    // width.
                    IntPtr p2 = new IntPtr(p.ToInt64() + structSize);
                    // The item bytes come from the protected block while the header comes from the
                    // plain block with the same index.
                    Marshal.Copy(block.Items, 0, p2, block.Items.Length);
                    Marshal.Copy(p, blocksList, listPosition, SizeOfBlock);
                    listPosition += SizeOfBlock;
                    Marshal.FreeHGlobal(p);
                }
            }
            //get ready for config
            int ConfSize = Marshal.SizeOf(typeof(ConfigStruct.Config)) + blocksArraySize + (4 * protectedConf.BlockPointerSpace.Length);
            // The image is assembled in unmanaged memory in the order header, block data, pointer
            // space, then copied to conf.
            byte[] conf = new byte[ConfSize];
            IntPtr ptr = Marshal.AllocHGlobal(ConfSize);
            //write the conf no blocks
            Marshal.StructureToPtr(unprotectedConf, ptr, true);
            // Block data starts right after the marshalled Config header. The pointer space starts
            // right after the block data, so its offset depends on how much block data there is.
            int structPos = Marshal.SizeOf(typeof(ConfigStruct.Config));
            IntPtr ptr2 = new IntPtr(ptr.ToInt64() + structPos);
            Marshal.Copy(blocksList, 0, ptr2, blocksArraySize);
            IntPtr ptr3 = new IntPtr(ptr2.ToInt64() + blocksArraySize);
            // This overload copies BlockPointerSpace.Length Int32 values, which is 4 bytes each
            // and matches the 4 * Length reserved in ConfSize.
            Marshal.Copy(protectedConf.BlockPointerSpace, 0, ptr3, protectedConf.BlockPointerSpace.Length);
            Marshal.Copy(ptr, conf, 0, ConfSize);
            Marshal.FreeHGlobal(ptr);            

            //if too big for universal config block
            if (blocksList.Length > specs.BLOCK_DATA_SIZE)
            {
                // The size check runs only after the full image is built. The caller gets null and
                // must handle it.
                MessageBox.Show(Application.Current.MainWindow, "Config exceeds Max Block Data", "", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                return null;
            }
            //if not too big pad it
            else if (blocksList.Length < specs.BLOCK_DATA_SIZE)
            {
                // The padded length is the header plus BLOCK_DATA_SIZE plus the pointer space.
                // conf is copied to the front and the rest is zero, so the padding lies after the
                // pointer space, not between the block data and it.
                byte[] confPadded = new byte[specs.BLOCK_DATA_SIZE + Marshal.SizeOf(typeof(ConfigStruct.Config)) + (4 * protectedConf.BlockPointerSpace.Length)];
                for (int i = 0; i < (specs.BLOCK_DATA_SIZE + Marshal.SizeOf(typeof(ConfigStruct.Config)) + (4 * protectedConf.BlockPointerSpace.Length)); i++)
                {
                    if (i < conf.Length)
                        confPadded[i] = conf[i];
                    else
                        confPadded[i] = 0;
                }
                return confPadded;
            }
            //if the size is just right
            else
            {
                // Block data that exactly equals BLOCK_DATA_SIZE needs no padding, so conf is
                // returned as built.
                return conf;
            }
        }
        /// <summary>
        /// Reads an image in getBytes layout into a new ConfigWithProtectedMemory and returns it,
        /// without changing this instance's fields. It reads the Config header, then LastBlock + 1
        /// consecutive block records, each a BlockRuntime header followed by NumItems item records.
        /// The pointer space is not read and no CRC is checked.
        /// </summary>
        public ConfigStruct.ConfigWithProtectedMemory fromBytes(byte[] arr)
        {
            ConfigStruct.ConfigWithProtectedMemory conf = new ConfigStruct.ConfigWithProtectedMemory(); ;
            ConfigStruct.Config unconf = new ConfigStruct.Config();
            // The header size is the marshalled size of the plain Config struct, the same size
            // getBytes writes first.
            int structSize = Marshal.SizeOf(unconf);
            IntPtr p = Marshal.AllocHGlobal(structSize);
            Marshal.Copy(arr, 0, p, structSize);
            int StructPosition = structSize;
            unconf = (ConfigStruct.Config)Marshal.PtrToStructure(p, unconf.GetType());
            Marshal.FreeHGlobal(p);
            // Each header field is copied from the plain struct into the protected one. Name is
            // copied as the same array reference.
            conf.BlockDataCRC = unconf.BlockDataCRC;            
            conf.Blockware_Maj_Ver = unconf.Blockware_Maj_Ver;
            conf.CRC = unconf.CRC;
            conf.Error = unconf.Error;
            conf.LastBlock = unconf.LastBlock;
            conf.ModbusPanelCRC = unconf.ModbusPanelCRC;
            conf.Name = unconf.Name;
            conf.NullTerminator = unconf.NullTerminator;
            conf.PLINK_IA_Enabled = unconf.PLINK_IA_Enabled;
            conf.TagsLayoutID = unconf.TagsLayoutID;
            conf.Updating = unconf.Updating;
            conf.UserVersion = unconf.UserVersion;
            // The block count comes from LastBlock in the image; a LastBlock of 2 reads three
            // block records.
            conf.Blocks = new BlockRuntimeWithProtectedMemory[conf.LastBlock + 1];
            for(int i = 0; i < conf.LastBlock+1;i++)
            {
                BlockRuntime unBlock = new BlockRuntime();
                int unStructSize = Marshal.SizeOf(unBlock);
                IntPtr unPtr = Marshal.AllocHGlobal(unStructSize);
                // Reads the next plain block header at the running offset and advances past it
                // before its item bytes are read.
                Marshal.Copy(arr, StructPosition, unPtr, unStructSize);
                StructPosition += unStructSize;
                unBlock = (BlockRuntime)Marshal.PtrToStructure(unPtr, unBlock.GetType());
                Marshal.FreeHGlobal(unPtr);
                conf.Blocks[i].Alignment1 = unBlock.Alignment1;
                conf.Blocks[i].Alignment2 = unBlock.Alignment2;
                conf.Blocks[i].Alignment3 = unBlock.Alignment3;
                conf.Blocks[i].Alignment4 = unBlock.Alignment4;
                conf.Blocks[i].Alignment5 = unBlock.Alignment5;
                conf.Blocks[i].BlockFuncNum = unBlock.BlockFuncNum;
                conf.Blocks[i].BlockVersion = unBlock.BlockVersion;
                conf.Blocks[i].CRC = unBlock.CRC;
                conf.Blocks[i].FirstRun = unBlock.FirstRun;
                conf.Blocks[i].Message = unBlock.Message;
                conf.Blocks[i].Name = unBlock.Name;
                conf.Blocks[i].NullTerminator1 = unBlock.NullTerminator1;
                conf.Blocks[i].NullTerminator2 = unBlock.NullTerminator2;
                conf.Blocks[i].NumItems = unBlock.NumItems;
                conf.Blocks[i].UniqueID1 = unBlock.UniqueID1;
                conf.Blocks[i].UniqueID10 = unBlock.UniqueID10;
                conf.Blocks[i].UniqueID11 = unBlock.UniqueID11;
                conf.Blocks[i].UniqueID12 = unBlock.UniqueID12;
                conf.Blocks[i].UniqueID13 = unBlock.UniqueID13;
                conf.Blocks[i].UniqueID14 = unBlock.UniqueID14;
                conf.Blocks[i].UniqueID15 = unBlock.UniqueID15;
                conf.Blocks[i].UniqueID16 = unBlock.UniqueID16;
                conf.Blocks[i].UniqueID2 = unBlock.UniqueID2;
                conf.Blocks[i].UniqueID3 = unBlock.UniqueID3;
                conf.Blocks[i].UniqueID4 = unBlock.UniqueID4;
                conf.Blocks[i].UniqueID5 = unBlock.UniqueID5;
                conf.Blocks[i].UniqueID6 = unBlock.UniqueID6;
                conf.Blocks[i].UniqueID7 = unBlock.UniqueID7;
                conf.Blocks[i].UniqueID8 = unBlock.UniqueID8;
                conf.Blocks[i].UniqueID9 = unBlock.UniqueID9;
                conf.Blocks[i].Updating = unBlock.Updating;
                // The item byte count is NumItems times the marshalled size of BlockItemRuntime. A
                // block with 4 items and an item size S takes 4S bytes.
                conf.Blocks[i].Items = new Byte[conf.Blocks[i].NumItems*Marshal.SizeOf(new BlockItemRuntime())];
                for (int j = 0; j < conf.Blocks[i].Items.Length; j++)
                {
                    conf.Blocks[i].Items[j] = arr[StructPosition + j];
                }
                // The offset moves past the item bytes, so the next block header is read right
                // after them, as getBytes packed them.
                StructPosition += conf.Blocks[i].Items.Length;
            }
            return conf;
        }
    }
}
