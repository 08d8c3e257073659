/*
 * Builds a controller configuration image for one node of the loaded drawing, and converts it to
 * and from a flat byte layout. The constructor walks the node's numbered blocks in ascending
 * number order and fills two parallel records per block: a protected one that carries packed item
 * bytes, and a plain one. It computes a CRC for every block and item, folds them into
 * BlockDataCRC, then seals the header with its own CRC. getSourceDetails resolves what feeds each
 * item by following canvas connections, adjoiner dots and off-page connectors, and setTypeandValue
 * packs each item's default value. getBytes marshals the plain header and plain blocks, together
 * with the protected item bytes, into one buffer checked against the firmware block-data limit;
 * fromBytes reads such a buffer back.
 */
using InteropTest;
using static InteropTest.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using VelvaVio.ViewModel;
using VelvaVio.View.DesignerCanvas;
using System.Windows;
using System.Text;
using DraveZa_Library;
using CRC16 = BelviLia.CRC16;

namespace VelvaVio.ComObjects
{
    /// <summary>
    /// Class that holds the config info along with the interop formatted one that holds the block and program definition protected memory
    /// </summary>
    public class ConfigClass
    {
        /// <summary>
        /// Config struct that holds the blocks and the program definitions
        /// </summary>
        public ConfigStruct.ConfigWithProtectedMemory newConStruct;      //config struct with blocks and programs
        /// <summary>
        /// Config struct with unprotected memory that matches the blocks in the Config struct
        /// </summary>
        public ConfigStruct.Config unprotectedStruct;                   //unprotected struct
        /// <summary>
        /// List of unprotected blocks corresponding to the BlockRuntimeWithProtectedMemory in the Config struct
        /// </summary>
        public List<BlockRuntime> UnprotectedBlocks;

        /// <summary>
        /// Empty constructor
        /// </summary>
        public ConfigClass()
        { }
        /// <summary>
        /// Default Constructor which when given a NodeManager, Node number, and Class grid modbus Crc makes a ConfigClass for that node
        /// </summary>
        /// <param name="thisNodeManager">NodeManager for the currently loaded canvas</param>
        /// <param name="targetNode">Node to make a ConfigClass for</param>
        /// <param name="ModPanelCRC">Class grid modbus crc</param>
        public ConfigClass(PCCIV_NodeManager thisNodeManager, int targetNode, UInt16 ModPanelCRC)
        {
            // Both header structs are filled side by side with identical values. The protected one
            // also gets the 1000-slot Blocks array, which is filled below only if block numbering
            // succeeds.
            this.newConStruct = new ConfigStruct.ConfigWithProtectedMemory();
            this.unprotectedStruct = new ConfigStruct.Config();
            this.newConStruct.Name = new Byte[64];
            this.newConStruct.Blocks = new BlockRuntimeWithProtectedMemory[1000];
          
            // Updating and Error start at 0 in both headers. Error changes only if block numbering
            // fails below, and neither flag is part of the header CRC input.
            this.newConStruct.Updating = 0;
            this.newConStruct.Error = 0;
            this.unprotectedStruct.Name = new Byte[64];
            this.unprotectedStruct.Updating = 0;
            this.unprotectedStruct.Error = 0;
            // The header name is the ASCII bytes of DrawFileInfo.BlockwareVer, BlockwareID and
            // BlockwareDes joined with no separator; ASCII encoding turns any non-ASCII character
            // into '?'.
            Byte[] tempName = Encoding.ASCII.GetBytes(DrawFileInfo.BlockwareVer + DrawFileInfo.BlockwareID + DrawFileInfo.BlockwareDes);
            // All 64 name bytes are zeroed first, so a short name leaves the tail as zero padding
            // in both headers.
            for (int i = 0; i < this.newConStruct.Name.Length; i++)
            {
                this.newConStruct.Name[i] = 0;
                this.unprotectedStruct.Name[i] = 0;
            }
            if (tempName != null && tempName.Length > 0)
            {
                // At most 64 bytes are copied, so a longer name is cut off with no terminating
                // zero inside Name. For example, a 20-byte name fills Name[0..19] and leaves
                // Name[20..63] at zero.
                for (int i = 0; i < Math.Min(this.newConStruct.Name.Length, tempName.Length); i++)
                {
                    this.newConStruct.Name[i] = tempName[i];
                    this.unprotectedStruct.Name[i] = tempName[i];
                }
            }
            

            // UserVersion and NullTerminator are fixed at 0, and both are part of the header CRC
            // input.
            this.newConStruct.UserVersion                                   = 0;
            this.newConStruct.PLINK_IA_Enabled                              = thisNodeManager.Nodes[targetNode].PLINK_IA_Enabled;
            this.newConStruct.NullTerminator                                = 0;
            // The major version is the text before the first '.' of the loaded definition's
            // VersionString, so "3.12" gives 3. A string without '.' makes IndexOf return -1 and
            // Substring throw, and a leading number above 255 makes Convert.ToByte throw; neither
            // is caught here.
            this.newConStruct.Blockware_Maj_Ver                             = Convert.ToByte(thisNodeManager.LoadedDef.VersionString.Substring(0, thisNodeManager.LoadedDef.VersionString.IndexOf('.')));
            // Only the low 16 bits of TagsLayoutID reach the header CRC, low byte first.
            this.newConStruct.TagsLayoutID                                  = thisNodeManager.TagsLayoutID;

            this.unprotectedStruct.UserVersion                              = 0;
            this.unprotectedStruct.PLINK_IA_Enabled                         = thisNodeManager.Nodes[targetNode].PLINK_IA_Enabled;
            this.unprotectedStruct.NullTerminator                           = 0;
            // The unprotected header gets the same major-version parse. Both headers must carry
            // identical values because the header CRC computed below from newConStruct is stored
            // in both.
            this.unprotectedStruct.Blockware_Maj_Ver                        = Convert.ToByte(thisNodeManager.LoadedDef.VersionString.Substring(0, thisNodeManager.LoadedDef.VersionString.IndexOf('.')));
            this.unprotectedStruct.TagsLayoutID                             = thisNodeManager.TagsLayoutID;


            // The numbered lists belong to the node and are read after makenumberedBlockLists
            // runs: numberedVisualBlockList and numberedDesignerItemList are indexed by block
            // number, and Highest supplies LastBlock.
            BlockNumberList numberedLists = thisNodeManager.Nodes[targetNode].blockNum;
            
            // Blocks are built only when makenumberedBlockLists returns false. A true result skips
            // everything below and just sets Error to 1 on the protected header, leaving
            // UnprotectedBlocks unassigned and the CRC fields unset.
            if (numberedLists.makenumberedBlockLists(thisNodeManager.Nodes[targetNode], thisNodeManager.LoadedDef, thisNodeManager.MasterCheck) == false)
            {
                
                //get node from nodeManager using targetNode
                this.newConStruct.LastBlock = (UInt16) numberedLists.Highest;
                // LastBlock is the highest block number, not a count: blocks numbered 0, 1 and 4
                // give LastBlock 4 while only three blocks are built.
                this.unprotectedStruct.LastBlock = (UInt16)numberedLists.Highest;


                // This running CRC covers every block CRC and item CRC, seeded with 0xFFFF. It is
                // fed in a fixed order: each block's own CRC, then its input item CRCs, then its
                // output item CRCs, block after block by ascending number. Any change to the
                // iteration order changes the sequence passed to CRC16revAccum.
                UInt16 BlockDataCRC = 0xFFFF;

                // Built blocks are collected in the order they are found, and that order becomes
                // their slot order in newConStruct.Blocks; block numbers are not used as slot
                // indexes.
                List<BlockRuntimeWithProtectedMemory> protBlockList = new List<BlockRuntimeWithProtectedMemory>();
                // UnprotectedBlocks grows in step with protBlockList, and the padding loop below
                // tops it up so getBytes can index it with the same index as newConStruct.Blocks.
                UnprotectedBlocks = new List<BlockRuntime>();
                // Scanning every possible block number up to the firmware MAX_NUM_BLOCKS in
                // ascending order produces the ascending slot order; numbered blocks at or above
                // that limit are never picked up.
                for (int blockIndex = 0; blockIndex < thisNodeManager.loadedSpecs.MAX_NUM_BLOCKS; blockIndex++)
                {
                    if (numberedLists.numberedVisualBlockList.ContainsKey(blockIndex) == true)
                    {
                        // Each visual block yields two records with the same header content.
                        // BlockToBeAdded goes to the protected list and later receives the packed
                        // item bytes; block goes to UnprotectedBlocks and never receives items
                        // here.
                        BlockVM currentBlock = numberedLists.numberedVisualBlockList[blockIndex];
                        BlockRuntimeWithProtectedMemory BlockToBeAdded = new BlockRuntimeWithProtectedMemory();
                        BlockRuntime block = new BlockRuntime();
                        BlockToBeAdded.FirstRun = 0;
                        BlockToBeAdded.Updating = 0;
                        // The runtime-only fields FirstRun, Updating, the 16-byte Message,
                        // NullTerminator1 and Alignment1 are zeroed and are not part of the block
                        // CRC below.
                        BlockToBeAdded.Message = new byte[16];
                        block.FirstRun = 0;
                        block.Updating = 0;
                        block.Message = new byte[16];
                        for (int i = 0; i < BlockToBeAdded.Message.Length; i++)
                        {
                            BlockToBeAdded.Message[i] = 0;
                            block.Message[i] = 0;
                        }
                        BlockToBeAdded.NullTerminator1 = 0;
                        block.NullTerminator1 = 0;
                        BlockToBeAdded.Alignment1 = 0;
                        block.Alignment1 = 0;

                        //copy over uniqueID
                        var array = currentBlock.UniqueID.ToByteArray();
                        // The 16 bytes of UniqueID.ToByteArray() go one per field in array order.
                        // The same bytes open both block CRC inputs, so their order here fixes the
                        // CRC.
                        BlockToBeAdded.UniqueID1 = array[0];
                        BlockToBeAdded.UniqueID2 = array[1];
                        BlockToBeAdded.UniqueID3 = array[2];
                        BlockToBeAdded.UniqueID4 = array[3];
                        BlockToBeAdded.UniqueID5 = array[4];
                        BlockToBeAdded.UniqueID6 = array[5];
                        BlockToBeAdded.UniqueID7 = array[6];
                        BlockToBeAdded.UniqueID8 = array[7];
                        BlockToBeAdded.UniqueID9 = array[8];
                        BlockToBeAdded.UniqueID10 = array[9];
                        BlockToBeAdded.UniqueID11 = array[10];
                        BlockToBeAdded.UniqueID12 = array[11];
                        BlockToBeAdded.UniqueID13 = array[12];
                        BlockToBeAdded.UniqueID14 = array[13];
                        BlockToBeAdded.UniqueID15 = array[14];
                        BlockToBeAdded.UniqueID16 = array[15];

                        // The unprotected block gets the identical ID bytes, so its CRC comes out
                        // equal to the protected block's.
                        block.UniqueID1 = array[0];
                        block.UniqueID2 = array[1];
                        block.UniqueID3 = array[2];
                        block.UniqueID4 = array[3];
                        block.UniqueID5 = array[4];
                        block.UniqueID6 = array[5];
                        block.UniqueID7 = array[6];
                        block.UniqueID8 = array[7];
                        block.UniqueID9 = array[8];
                        block.UniqueID10 = array[9];
                        block.UniqueID11 = array[10];
                        block.UniqueID12 = array[11];
                        block.UniqueID13 = array[12];
                        block.UniqueID14 = array[13];
                        block.UniqueID15 = array[14];
                        block.UniqueID16 = array[15];


                        //copy over display name
                        BlockToBeAdded.Name = new Byte[16];
                        // The on-device block name is DisplayName, a dot and the block number, cut
                        // to 16 ASCII bytes with zero padding. For example, "Timer.12" fills
                        // Name[0..7] and zeros Name[8..15]; a text of 16 or more characters leaves
                        // no terminating zero.
                        block.Name = new Byte[16];
                        String tempStr = currentBlock.DisplayName + "." + currentBlock.blockNumber;
                        Byte[] stringBytes = Encoding.ASCII.GetBytes(tempStr);
                        // The dot always makes the text non-empty, so this branch always runs and
                        // every Name byte of both records is written.
                        if (stringBytes != null && stringBytes.Length > 0)
                        {
                            for (int i = 0; i < BlockToBeAdded.Name.Length; i++)
                            {
                                if (i < stringBytes.Length)
                                {
                                    BlockToBeAdded.Name[i] = stringBytes[i];
                                    block.Name[i] = stringBytes[i];
                                }

                                else
                                {
                                    BlockToBeAdded.Name[i] = 0;
                                    block.Name[i] = 0;
                                }
                            }
                        }

                        
                        //copy over other block info
                        BlockToBeAdded.NullTerminator2 = 0;
                        // NumItems counts inputs plus outputs, which equals the number of packed
                        // item records appended to this block; fromBytes multiplies it by the item
                        // size to know how many item bytes follow a block header.
                        BlockToBeAdded.BlockFuncNum                                     = currentBlock.FunctionNum;
                        BlockToBeAdded.NumItems                                         = (UInt16)(currentBlock.Inputs.Count + currentBlock.Outputs.Count);
                        // BlockFuncNum and BlockVersion come straight from the visual block; the
                        // CRC takes the function number as two bytes and the version as one.
                        BlockToBeAdded.BlockVersion                                     = currentBlock.BlockVersion;
                        BlockToBeAdded.Alignment2 = 0;
                        BlockToBeAdded.Alignment3 = 0;
                        BlockToBeAdded.Alignment4 = 0;
                        BlockToBeAdded.Alignment5 = 0;


                        block.NullTerminator2 = 0;
                        block.BlockFuncNum = currentBlock.FunctionNum;
                        block.NumItems = (UInt16)(currentBlock.Inputs.Count + currentBlock.Outputs.Count);
                        block.BlockVersion = currentBlock.BlockVersion;
                        block.Alignment2 = 0;
                        block.Alignment3 = 0;
                        block.Alignment4 = 0;
                        block.Alignment5 = 0;

                        
                        //generate crc values for block
                        List<Byte> protTempCRCList = new List<byte>();
                        // The block CRC covers 42 bytes in this order: 16 ID bytes, 16 name bytes,
                        // NullTerminator2, Alignment2, BlockFuncNum and NumItems as two bytes
                        // each, BlockVersion, then Alignment3 to Alignment5. Message, FirstRun,
                        // Updating and the item bytes are not covered.
                        protTempCRCList.Add(BlockToBeAdded.UniqueID1);

                        protTempCRCList.Add(BlockToBeAdded.UniqueID2);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID3);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID4);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID5);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID6);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID7);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID8);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID9);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID10);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID11);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID12);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID13);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID14);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID15);
                        protTempCRCList.Add(BlockToBeAdded.UniqueID16);

                        foreach (Byte n in BlockToBeAdded.Name)
                        {
                            protTempCRCList.Add(n);
                        }
                       
                        protTempCRCList.Add(BlockToBeAdded.NullTerminator2);
                        protTempCRCList.Add(BlockToBeAdded.Alignment2);
                        // do the reverse
                        protTempCRCList.Add((Byte)(BlockToBeAdded.BlockFuncNum & 0x00FF));  // lower byte 
                        // The upper byte follows the lower byte, so BlockFuncNum 0x0123
                        // contributes 0x23 then 0x01; NumItems is split the same way.
                        protTempCRCList.Add((Byte)((BlockToBeAdded.BlockFuncNum & 0xFF00) >> 8));  // upper byte
                        protTempCRCList.Add((Byte)(BlockToBeAdded.NumItems & 0x00FF)); // lower byte
                        protTempCRCList.Add((Byte)((BlockToBeAdded.NumItems & 0xFF00) >> 8));  // upper byte
                        protTempCRCList.Add(BlockToBeAdded.BlockVersion);

                        protTempCRCList.Add(BlockToBeAdded.Alignment3);
                        protTempCRCList.Add(BlockToBeAdded.Alignment4);
                        protTempCRCList.Add(BlockToBeAdded.Alignment5);

                        Byte[] protTempCRC = protTempCRCList.ToArray();
                        // The block CRC is stored in the block record and then folded into
                        // BlockDataCRC below.
                        BlockToBeAdded.CRC = CRC16.CRCrev16(protTempCRC);


                        List<Byte> tempCRCList = new List<byte>();
                        // The unprotected block's CRC input is built from the same fields in the
                        // same order, so block.CRC equals BlockToBeAdded.CRC as long as both
                        // records carry the same values.
                        tempCRCList.Add(block.UniqueID1);

                        tempCRCList.Add(block.UniqueID2);
                        tempCRCList.Add(block.UniqueID3);
                        tempCRCList.Add(block.UniqueID4);
                        tempCRCList.Add(block.UniqueID5);
                        tempCRCList.Add(block.UniqueID6);
                        tempCRCList.Add(block.UniqueID7);
                        tempCRCList.Add(block.UniqueID8);
                        tempCRCList.Add(block.UniqueID9);
                        tempCRCList.Add(block.UniqueID10);
                        tempCRCList.Add(block.UniqueID11);
                        tempCRCList.Add(block.UniqueID12);
                        tempCRCList.Add(block.UniqueID13);
                        tempCRCList.Add(block.UniqueID14);
                        tempCRCList.Add(block.UniqueID15);
                        tempCRCList.Add(block.UniqueID16);



                        foreach (Byte n in block.Name)
                        {
                            tempCRCList.Add(n);
                        }
                        
                        tempCRCList.Add(block.NullTerminator2);
                        tempCRCList.Add(block.Alignment2);
                        // do the reverse
                        tempCRCList.Add((Byte)(block.BlockFuncNum & 0x00FF));  // lower byte 
                        tempCRCList.Add((Byte)((block.BlockFuncNum & 0xFF00) >> 8));  // upper byte
                        tempCRCList.Add((Byte)(block.NumItems & 0x00FF)); // lower byte
                        tempCRCList.Add((Byte)((block.NumItems & 0xFF00) >> 8));  // upper byte
                        tempCRCList.Add(block.BlockVersion);

                        tempCRCList.Add(block.Alignment3);
                        tempCRCList.Add(block.Alignment4);
                        tempCRCList.Add(block.Alignment5);

                        Byte[] tempCRC = tempCRCList.ToArray();
                        block.CRC = CRC16.CRCrev16(tempCRC);


                        // Only the protected block's CRC is accumulated, and it goes in before any
                        // of this block's item CRCs.
                        BlockDataCRC = CRC16.CRC16revAccum(BlockToBeAdded.CRC, BlockDataCRC);



                        // Items of this block are collected inputs first, then outputs. That order
                        // is the order of the packed item bytes and of their CRCs in BlockDataCRC.
                        List<BlockItemRuntime> tempItemList = new List<BlockItemRuntime>();


                        //add inputs as structs to blockitem list ie: inputs
                        foreach (BlockItem currentItem in currentBlock.Inputs)
                        {
                            BlockItemRuntime item = new BlockItemRuntime();
                            // The default value text is packed according to the item's
                            // InternalType. InverseValue holds the bitwise complement of the whole
                            // 32-bit value, so a Bit value of 1 (U32 0x00000001) stores
                            // 0xFFFFFFFE.
                            item.Value = setTypeandValue(currentItem.InternalType, currentItem.Value);
                            item.InverseValue.U32 = ~item.Value.U32;
                            // Watch and force settings start cleared; like Value and InverseValue,
                            // they are outside the item CRC.
                            item.WatchBufferPosition = 0;
                            item.ExportForWatch = 0;
                            item.Force = 0;
                            item.Alignment1 = 0;
                            item.Alignment2 = 0;
                            item.Alignment3 = 0;
                            item.ItemID = currentItem.itemID;

                            BlockItemSource source = new BlockItemSource();
                            source.Alignment = 0;
                            source.Alignment2 = 0;
                            UInt16[] tempsource;
                            // getSourceDetails always hands back a two-element array, [0, 0] when
                            // nothing feeds this item, so the indexing below cannot run past the
                            // array.
                            Boolean inputHasNoSource = getSourceDetails(numberedLists, blockIndex, currentItem, out tempsource);
                            source.Alignment = 0;
                            source.Alignment2 = 0;
                            // RemoteLocal is 0 when no connected source was found and 1 when one
                            // was. For example, an input wired to output item 3 of block 7 gets
                            // RemoteLocal 1, SourceBlockNum 7 and SourceBlockItem 3.
                            if (inputHasNoSource == true)
                            {
                                source.RemoteLocal = 0;
                            }

                            else
                            {
                                source.RemoteLocal = 1;
                            }

                            source.SourceBlockNum = tempsource[0];
                            source.SourceBlockItem = tempsource[1];
                            item.Source = source;

                            // The Boolean flags become 0 or 1 bytes because they are placed
                            // directly in the CRC byte array below.
                            if (!currentItem.ReadOnly)
                            {
                                item.ReadOnly = 0;
                            }

                            else
                            {
                                item.ReadOnly = 1;
                            }

                            if (!currentItem.Retentive)
                            {
                                item.Retentive = 0;
                            }

                            else
                            {
                                item.Retentive = 1;
                            }

                            // IsTagged and TagBufferPosition pass through unchanged and are both
                            // covered by the item CRC.
                            item.IsTagged = currentItem.IsTagged;
                            item.TagBufferPosition = currentItem.TagBufferPosition;


                            //item crc
                            Byte[] itemCRCArray = new Byte[]{
                                item.Source.RemoteLocal,
                                item.Source.Alignment,
                                (byte)(item.Source.SourceBlockNum & 0x00FF),    // lower byte 
                                (byte)((item.Source.SourceBlockNum & 0xFF00) >> 8),    // upper byte
                                (byte)(item.Source.SourceBlockItem & 0x00FF),    // lower byte 
                                (byte)((item.Source.SourceBlockItem & 0xFF00) >> 8),    // upper byte
                                (byte)(item.Source.Alignment2 & 0x00FF),    // lower byte 
                                (byte)((item.Source.Alignment2 & 0xFF00) >> 8),    // upper byte
                                (byte)(item.ItemID & 0x00FF),    // lower byte 
                                (byte)((item.ItemID & 0xFF00) >> 8),    // upper byte
                                (byte)(item.TagBufferPosition & 0x00FF),    // lower byte 
                                (byte)((item.TagBufferPosition & 0xFF00) >> 8),    // upper byte
                                item.ReadOnly,
                                item.Retentive,
                                item.IsTagged,
                                item.Alignment1,
                                item.Alignment2,
                                item.Alignment3
                            };
                            // The item CRC covers 18 bytes: RemoteLocal and Source.Alignment; then
                            // SourceBlockNum, SourceBlockItem, Source.Alignment2, ItemID and
                            // TagBufferPosition, each low byte then high byte; then ReadOnly,
                            // Retentive, IsTagged and Alignment1 to Alignment3. Value,
                            // InverseValue, WatchBufferPosition, ExportForWatch and Force are not
                            // covered, so default values can change without changing any CRC.
                            item.CRC = CRC16.CRCrev16(itemCRCArray);
                            // Each item CRC is folded in right after it is computed, which keeps
                            // inputs ahead of outputs in the accumulated sequence.
                            BlockDataCRC = CRC16.CRC16revAccum(item.CRC, BlockDataCRC);
                            tempItemList.Add(item);
                        }


                        //add outputs as structs to blockitem list ie: outputs
                        foreach (BlockItem currentItem in currentBlock.Outputs)
                        {
                            // Outputs are built exactly like inputs, including the source lookup.
                            // An output item that is not the input end of any connection gets
                            // RemoteLocal 0 and source [0, 0].
                            BlockItemRuntime item = new BlockItemRuntime();
                            item.Value = setTypeandValue(currentItem.InternalType, currentItem.Value);
                            item.InverseValue.U32 = ~item.Value.U32;
                            item.WatchBufferPosition = 0;
                            item.ExportForWatch = 0;
                            item.Force = 0;
                            item.Alignment1 = 0;
                            item.Alignment2 = 0;
                            item.Alignment3 = 0;
                            item.ItemID = currentItem.itemID;

                            BlockItemSource source = new BlockItemSource();
                            UInt16[] tempsource;
                            Boolean outputHasNoSource = getSourceDetails(numberedLists, blockIndex, currentItem, out tempsource);
                            if (outputHasNoSource == true)
                            {
                                source.RemoteLocal = 0;
                            }

                            else
                            {
                                source.RemoteLocal = 1;
                            }
                            // The source padding fields are zeroed before the item CRC reads them,
                            // the same as on the input side.
                            source.Alignment = 0;
                            source.Alignment2 = 0;
                            source.SourceBlockNum = tempsource[0];
                            source.SourceBlockItem = tempsource[1];
                            item.Source = source;

                            if(!currentItem.ReadOnly)
                            {
                                item.ReadOnly = 0;
                            }

                            else
                            {
                                item.ReadOnly = 1;
                            }

                            if (!currentItem.Retentive)
                            {
                                item.Retentive = 0;
                            }

                            else
                            {
                                item.Retentive = 1;
                            }
                            item.IsTagged = currentItem.IsTagged;
                            item.TagBufferPosition = currentItem.TagBufferPosition;


                            //item crc
                            Byte[] itemCRCArray = new Byte[]{
                                item.Source.RemoteLocal,
                                item.Source.Alignment,
                                (byte)(item.Source.SourceBlockNum & 0x00FF),    // lower byte 
                                (byte)((item.Source.SourceBlockNum & 0xFF00) >> 8),    // upper byte
                                (byte)(item.Source.SourceBlockItem & 0x00FF),    // lower byte 
                                (byte)((item.Source.SourceBlockItem & 0xFF00) >> 8),    // upper byte
                                (byte)(item.Source.Alignment2 & 0x00FF),    // lower byte 
                                (byte)((item.Source.Alignment2 & 0xFF00) >> 8),    // upper byte
                                (byte)(item.ItemID & 0x00FF),    // lower byte 
                                (byte)((item.ItemID & 0xFF00) >> 8),    // upper byte
                                (byte)(item.TagBufferPosition & 0x00FF),    // lower byte 
                                (byte)((item.TagBufferPosition & 0xFF00) >> 8),    // upper byte
                                item.ReadOnly,
                                item.Retentive,
                                item.IsTagged,
                                item.Alignment1,
                                item.Alignment2,
                                item.Alignment3
                            };
                            // Output CRCs follow the input CRCs of the same block in BlockDataCRC.
                            item.CRC = CRC16.CRCrev16(itemCRCArray);
                            BlockDataCRC = CRC16.CRC16revAccum(item.CRC, BlockDataCRC);
                            tempItemList.Add(item);
                        }


                        //copy over all the items to the block
                        BlockToBeAdded.Items = getBlockItemArray(tempItemList);

                        // Only the protected block carries the packed item bytes. A block with no
                        // items still gets an empty, non-null Items array, which getBytes treats
                        // as a real block.
                        protBlockList.Add(BlockToBeAdded);
                        UnprotectedBlocks.Add(block);
                    }

                }

                
                
                // The collected blocks go into the first slots of the 1000-slot Blocks array, and
                // every later slot gets a default entry. Each default slot also adds a default
                // BlockRuntime, so UnprotectedBlocks ends with 1000 entries when at most 1000
                // blocks were built.
                for (int newConIndex = 0; newConIndex < this.newConStruct.Blocks.Length; newConIndex++)
                {

                    // When the list holds fewer blocks than there are slots, the else branch runs
                    // for every remaining index; an empty protBlockList fills all 1000 slots with
                    // defaults.
                    if (protBlockList != null && protBlockList.Count > 0 && protBlockList.Count > newConIndex)
                    {
                        this.newConStruct.Blocks[newConIndex] = protBlockList[newConIndex];
                    }

                    else
                    {
                        // getBytes writes only slots whose Items is not null, and blocks built
                        // above always have a non-null Items.
                        this.newConStruct.Blocks[newConIndex] = new BlockRuntimeWithProtectedMemory();
                        UnprotectedBlocks.Add(new BlockRuntime());
                        
                    }
                    
                }

                	// The pointer space is 1000 zeroed Int32 values; getBytes appends it after the
                	// block data at 4 bytes per entry, 4000 bytes in all.
                	this.newConStruct.BlockPointerSpace = new Int32[1000];
                    for (int j = 0; j < this.newConStruct.BlockPointerSpace.Length; j++)
                    {
                        this.newConStruct.BlockPointerSpace[j] = 0;
                    }

                // BlockDataCRC and ModbusPanelCRC must be set before the header CRC below, since
                // both are part of its input.
                this.newConStruct.BlockDataCRC                                  = BlockDataCRC;
                this.unprotectedStruct.BlockDataCRC                             = BlockDataCRC;
                // ModbusPanelCRC is stored as passed in and is not recomputed here; its only other
                // use in this code is as header CRC input.
                this.newConStruct.ModbusPanelCRC                                = ModPanelCRC;
                this.unprotectedStruct.ModbusPanelCRC                           = ModPanelCRC;


                // The header CRC covers 76 bytes: the 64 name bytes, NullTerminator,
                // PLINK_IA_Enabled, UserVersion and Blockware_Maj_Ver, then LastBlock,
                // TagsLayoutID, BlockDataCRC and ModbusPanelCRC, each low byte first. Updating,
                // Error, Blocks and the pointer space are not covered, but BlockDataCRC ties every
                // block and item CRC into it.
                List<Byte> tempCRCList2 = new List<Byte>();        
                foreach (Byte n in this.newConStruct.Name)
                {
                    tempCRCList2.Add(n);
                }
                tempCRCList2.Add(this.newConStruct.NullTerminator);
                tempCRCList2.Add(this.newConStruct.PLINK_IA_Enabled);
                tempCRCList2.Add(this.newConStruct.UserVersion);
                tempCRCList2.Add(this.newConStruct.Blockware_Maj_Ver);
                tempCRCList2.Add((byte)(this.newConStruct.LastBlock & 0x00FF));
                tempCRCList2.Add((byte)((this.newConStruct.LastBlock & 0xFF00) >> 8));
                tempCRCList2.Add((byte)(this.newConStruct.TagsLayoutID & 0x00FF));
                tempCRCList2.Add((byte)((this.newConStruct.TagsLayoutID & 0xFF00) >> 8));
                tempCRCList2.Add((byte)(this.newConStruct.BlockDataCRC & 0x00FF));
                tempCRCList2.Add((byte)((this.newConStruct.BlockDataCRC & 0xFF00) >> 8));
                tempCRCList2.Add((byte)(this.newConStruct.ModbusPanelCRC & 0x00FF));
                tempCRCList2.Add((byte)((this.newConStruct.ModbusPanelCRC & 0xFF00) >> 8));
                UInt16 tempCRCUInt = CRC16.CRCrev16(tempCRCList2.ToArray());
                // The header CRC is computed once from newConStruct and stored in both headers.
                this.newConStruct.CRC                                           = tempCRCUInt;
                this.unprotectedStruct.CRC                                      = tempCRCUInt;
                


            }
            else
            {
                // On a numbering failure only the protected header is flagged; the unprotected
                // header keeps Error 0.
                newConStruct.Error = 1;
            }

        }

        /// <summary>
        /// Method that gets an array of bytes from a list of BlockItems
        /// </summary>
        /// <param name="list">List of block items</param>
        /// <returns>Byte array</returns>
        private static byte[] getBlockItemArray(List<BlockItemRuntime> list)
        {
            // A first pass sums the marshalled size of every item so the output array is allocated
            // once; an empty list gives an empty array.
            int arrLen = 0;
            foreach (BlockItemRuntime item in list)
            {
                // Marshal.SizeOf gives the unmanaged layout size of the struct, which is the size
                // each item occupies in the output.
                arrLen += System.Runtime.InteropServices.Marshal.SizeOf(item);
            }

            byte[] arr = new byte[arrLen];
            int arrCounter = 0;
            // A second pass marshals each item into a temporary unmanaged buffer, copies it to the
            // next position and frees the buffer, so items sit back to back with no gap. With a
            // marshalled size of 24 bytes, three items land at offsets 0, 24 and 48 of a 72-byte
            // array.
            foreach (BlockItemRuntime item in list)
            {
                int rawItemsize = System.Runtime.InteropServices.Marshal.SizeOf(item);
                IntPtr tempItemPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(rawItemsize);
                System.Runtime.InteropServices.Marshal.StructureToPtr(item, tempItemPtr, true);
                System.Runtime.InteropServices.Marshal.Copy(tempItemPtr, arr, arrCounter, rawItemsize);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(tempItemPtr);
                arrCounter += rawItemsize;
            }

            return arr;
        }


        /// <summary>
        /// Method that creates a list of block items given an array of Bytes
        /// </summary>
        /// <param name="arr">Bytes of blockitemRuntime struct</param>
        /// <param name="numOfItems">Number of items to be made into a blockitemruntime struct</param>
        /// <returns>List of block item runtimes</returns>
        public static List<BlockItemRuntime> getItemListFromBytes(byte[] arr, Int32 numOfItems)
        {
            // This method reverses getBlockItemArray. It reads numOfItems records of the
            // marshalled BlockItemRuntime size one after another from offset 0, each through its
            // own unmanaged buffer. arr must hold at least numOfItems times that size or
            // Marshal.Copy throws; a numOfItems of 0 or less returns an empty list.
            List<BlockItemRuntime> items = new List<BlockItemRuntime>();
            int tempOffset = 0;
            for(int i = 0; i < numOfItems; i++)
            {
                BlockItemRuntime tempItem = new BlockItemRuntime();
                // The record size is the unmanaged size of BlockItemRuntime, the same stride
                // getBlockItemArray uses when packing.
                Int32 rawItemsize = System.Runtime.InteropServices.Marshal.SizeOf(tempItem);
                IntPtr tempItemPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(rawItemsize);
                System.Runtime.InteropServices.Marshal.Copy(arr, tempOffset, tempItemPtr, rawItemsize);
                // The offset advances by one record, so the next record starts directly after this
                // one.
                tempOffset += rawItemsize;
                tempItem = (BlockItemRuntime)System.Runtime.InteropServices.Marshal.PtrToStructure(tempItemPtr, tempItem.GetType());
                System.Runtime.InteropServices.Marshal.FreeHGlobal(tempItemPtr);
                items.Add(tempItem);
            }
            return items;
        }



        /// <summary>
        /// Method that given the type of a block item and its value will return a pair of bytes that represent the block item value
        /// </summary>
        /// <param name="type">Interal type of block item</param>
        /// <param name="Value">Value in block item</param>
        /// <returns>Pair of bytes that can fit an int or a float</returns>
        private static t32Union setTypeandValue(String type, String Value)
        { 
            // The method starts from an all-zero 32-bit union and sets only the member matching
            // the type, so bytes beyond a narrow type stay zero and an unrecognised type returns
            // 0.
            t32Union rawValue = new t32Union();
            rawValue.U32 = 0x00000000;
            switch (type)
            {
                // Type names are matched case-sensitively: only "BIT" and "Bit" are treated as
                // bits, and any other spelling falls to the default case and yields 0.
                case "BIT":
                case "Bit":
                    // Only "1", "true" and "True" give 1; every other text, including null and
                    // "TRUE", gives 0.
                    if (Value == "1" || Value == "true" || Value == "True")
                    {
                        rawValue.B1 = 0b00000001;
                    }
                    else
                    {
                        rawValue.B1 = 0b00000000;
                    }
                    break;
                case "UINT8":
                    // Numeric text is parsed with Convert, which throws FormatException for
                    // non-numeric text and OverflowException when the value does not fit, such as
                    // "300" for UINT8. These are not caught here, so they end the constructor; a
                    // null Value gives 0.
                    rawValue.U8_1 = Convert.ToByte(Value);
                    break;
                case "SINT8":
                    rawValue.S8_1 = Convert.ToSByte(Value);
                    break;
                case "UINT16":
                    rawValue.U16_1 = Convert.ToUInt16(Value);
                    break;
                case "SINT16":
                    rawValue.S16_1 = Convert.ToInt16(Value);
                    break;
                case "UINT32":
                    rawValue.U32 = Convert.ToUInt32(Value);
                    break;
                case "SINT32":
                    rawValue.S32 = Convert.ToInt32(Value);
                    break;
                case "FLOAT":
                    // Convert.ToSingle parses with the current culture, so the decimal separator
                    // it expects follows the machine's settings.
                    rawValue.F32 = Convert.ToSingle(Value);
                    break;
                default:
                    break;
            }
            return rawValue;
        }


        /// <summary>
        /// Method to find out if the block item is connected remote or local, returns the boolean stating that and also uses out to give source block numbers
        /// </summary>
        /// <param name="bNum">BlockNumber that was derived from the givin blockIndex</param>
        /// <param name="blockIndex">Block that is connected to item</param>
        /// <param name="item">BlockItem with a source</param>
        /// <param name="source">Array of length 2 that holds blocknumber and item number of the source block item</param>
        /// <returns>True when no source was found</returns>
        private Boolean getSourceDetails(BlockNumberList bNum, int blockIndex, BlockItem item, out UInt16 [] source)
        {
            // The result stays true while no source has been found. Every match below sets it to
            // false and overwrites source, so when several connections match, the last one visited
            // wins.
            Boolean noSourceFound = true;

            // The out array always has two entries, block number then item ID, and starts as [0,
            // 0], which is what callers store when nothing is found.
            source = new UInt16[2];
            
            source[0] = 0;
            source[0] = 0;
            
            DesignerItem designerItem = bNum.numberedDesignerItemList[blockIndex];
            BlockVM currentBlock = (BlockVM)designerItem.Content;

            List<Connector> conList = new List<Connector>();
            // Connectors are gathered only when the designer item's parent is a DesignerCanvas;
            // with no parent the list stays empty and the method returns true with [0, 0].
            DesignerCanvas parentCanvas = (DesignerCanvas)designerItem.Parent;
            if(parentCanvas != null)
            {
                parentCanvas.GetConnectors(designerItem, conList);
            }
            // Every connection on every connector of this block is checked, but a connection
            // counts only when its input end (InputBi) is the item being resolved.
            foreach(Connector con in conList)
            {
                foreach(Connection connection in con.conVMod.ConnectionsLt)
                {
                    // A source connector with no parent designer item lies on a chain of
                    // adjoiners, so traceBackAdjoiner is used to reach the connection whose source
                    // is a real block or off-page connector.
                    if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI == null)
                    {
                        //the source has no parent so trace back through the adjoiners
                        Connection tracedConnection = connection.connVMod.traceBackAdjoiner();
                        // A traced source that is a block gives that block's number and the ID of
                        // the traced connection's output item. This case and the next differ only
                        // in whether that block is this block itself, so together they accept any
                        // block.
                        if (tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI != designerItem && connection.connVMod.InputBi == item && tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                        {
                            BlockVM outputBlock = (BlockVM)tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                            source[0] = (UInt16)outputBlock.blockNumber;
                            source[1] = tracedConnection.connVMod.OutputBi.itemID;
                            noSourceFound = false;
                        }
                        if (tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI == designerItem && connection.connVMod.InputBi == item && tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                        {
                            BlockVM outputBlock = (BlockVM)tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                            source[0] = (UInt16)outputBlock.blockNumber;
                            source[1] = tracedConnection.connVMod.OutputBi.itemID;
                            noSourceFound = false;
                        }
                        // When the trace ends at an off-page connector, the source comes from the
                        // block and output item recorded in its offscreenBlock, not from the
                        // connector itself.
                        if (tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector" && connection.connVMod.InputBi == item)
                        {
                            //get the source block of the off page connector
                            DesignerItem offPageItem = tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                            BlockVM outputBlock = (BlockVM)offPageItem.offscreenBlock.SourceBlock.Content;
                            source[0] = (UInt16)outputBlock.blockNumber;
                            source[1] = offPageItem.offscreenBlock.SourceOut.itemID;
                            noSourceFound = false;
                        }
                    }
                    else
                    {
                        //if the connection wasn't traced from itself and the other side of this output connection is this input then we found it
                        if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI != designerItem && connection.connVMod.InputBi == item)
                        {
                            //if the source is an adjoiner, trace back to the real source
                            if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "AdjoinerDot")
                            {
                                // An adjoiner dot as the direct source is traced back to its real
                                // source and then handled like the parentless case above.
                                Connection tracedConnection = connection.connVMod.traceBackAdjoiner();
                                if (tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI != designerItem && connection.connVMod.InputBi == item && tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                {
                                    BlockVM outputBlock = (BlockVM)tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                    source[0] = (UInt16)outputBlock.blockNumber;
                                    source[1] = tracedConnection.connVMod.OutputBi.itemID;
                                    noSourceFound = false;
                                }
                                if (tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI == designerItem && connection.connVMod.InputBi == item && tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                                {
                                    BlockVM outputBlock = (BlockVM)tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                    source[0] = (UInt16)outputBlock.blockNumber;
                                    source[1] = tracedConnection.connVMod.OutputBi.itemID;
                                    noSourceFound = false;
                                }
                                if (tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector" && connection.connVMod.InputBi == item)
                                {
                                    DesignerItem offPageItem = tracedConnection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                    BlockVM outputBlock = (BlockVM)offPageItem.offscreenBlock.SourceBlock.Content;
                                    source[0] = (UInt16)outputBlock.blockNumber;
                                    source[1] = offPageItem.offscreenBlock.SourceOut.itemID;
                                    noSourceFound = false;
                                }
                            }
                            //if the parent designeritem of the source connector is a block
                            if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                            {
                                //get the source blockNum and set it to the source variable
                                BlockVM outputBlock = (BlockVM)connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                // A block as the direct source gives its block number and the
                                // connection's output item ID; an input wired to output 2 of block
                                // 15 sets source to [15, 2].
                                source[0] = (UInt16)outputBlock.blockNumber;
                                source[1] = connection.connVMod.OutputBi.itemID;
                                noSourceFound = false;
                            }
                            //if the parent designeritem of the source connector is an off page connector
                            if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                            {
                                // The off-page connector stands in for a block elsewhere; its
                                // offscreenBlock supplies the real block number and output item
                                // ID.
                                DesignerItem offPageItem = connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                BlockVM outputBlock = (BlockVM)offPageItem.offscreenBlock.SourceBlock.Content;
                                source[0] = (UInt16)outputBlock.blockNumber;
                                source[1] = offPageItem.offscreenBlock.SourceOut.itemID;
                                noSourceFound = false;
                            }
                        }
                        //if the connecion was traced from itself, a special case
                        if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI == designerItem && connection.connVMod.InputBi == item)
                        {
                            //if the parent designeritem of the source connector is a block
                            if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "Block")
                            {
                                //get the source blockNum and set it to the source variable
                                BlockVM outputBlock = (BlockVM)connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.Content;
                                // A connection from this block's own output back to one of its own
                                // inputs is resolved the same way, pointing the source at this
                                // block's own number.
                                source[0] = (UInt16)outputBlock.blockNumber;
                                source[1] = connection.connVMod.OutputBi.itemID;
                                noSourceFound = false;
                            }
                            if (connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI.itemType == "OffPageConnector")
                            {
                                DesignerItem offPageItem = connection.connVMod.SourceCt.conVMod.ParentDesignerItemDI;
                                BlockVM outputBlock = (BlockVM)offPageItem.offscreenBlock.SourceBlock.Content;
                                source[0] = (UInt16)outputBlock.blockNumber;
                                source[1] = offPageItem.offscreenBlock.SourceOut.itemID;
                                noSourceFound = false;
                            }
                        }

                    }
                }
            }


            // A true result here means no connection ended at this item, and source is still [0,
            // 0].
            return noSourceFound;
        }
       

        /// <summary>
        /// Method that given the firmware specs will return the class as a byte array
        /// </summary>
        /// <param name="specs">Firmware specs for the class</param>
        /// <returns>Byte array that represents the class</returns>
        public Byte[] getBytes(FirmwareSpecs specs)
        {
            // hi counts completed steps. If anything throws, the catch shows its value and returns
            // null, so a caller only sees null and a message box, never the exception; an instance
            // made with the empty constructor ends there too.
            int hi = 0;
            try
            {
                // Both headers are only read from; nothing in this method changes the instance's
                // fields.
                ConfigStruct.ConfigWithProtectedMemory tempConStruct = newConStruct;
                ConfigStruct.Config tempUnprotectedStruct = unprotectedStruct;
                int dataTotalSize = 0;
                hi++;
                // A first pass sizes the block data: each slot with non-null Items contributes the
                // marshalled BlockRuntime size plus its item bytes. Taking BlockRuntime as 60
                // bytes and an item as 24 bytes, two built blocks with 3 and 0 items total (60 +
                // 72) + (60 + 0) = 192.
                for (int i = 0; i < tempConStruct.Blocks.Count(); i++)
                {
                    BlockRuntimeWithProtectedMemory tempBlock = tempConStruct.Blocks[i];
                    // UnprotectedBlocks is indexed with the same index as Blocks, so it must be at
                    // least as long as Blocks, as the constructor's padding loop makes it.
                    BlockRuntime tempBlockGrid = this.UnprotectedBlocks[i];
                    if (tempBlock.Items != null)
                    {
                        int blockSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(BlockRuntime)) + tempBlock.Items.Length;
                        hi++;
                        dataTotalSize += blockSize;

                    }
                }

                // The block data buffer holds exactly the sized total, and counter marks where the
                // next block is written into it.
                Byte[] protectedMemSpace = new Byte[dataTotalSize];
                hi++;
                int counter = 0;
                hi++;
                // The header written first is the marshalled ConfigStruct.Config, so block data
                // begins at this offset in the image.
                int protectedConfigSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(ConfigStruct.Config));
                hi++;

                // A second pass writes each included block as its UnprotectedBlocks header
                // followed directly by the protected block's item bytes, packing blocks back to
                // back in slot order.
                for (int i = 0; i < tempConStruct.Blocks.Count(); i++)
                {
                    BlockRuntimeWithProtectedMemory tempBlock = tempConStruct.Blocks[i];
                    BlockRuntime tempBlockGrid = this.UnprotectedBlocks[i];
                    if (tempBlock.Items != null)
                    {

                        int blockSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(BlockRuntime)) + tempBlock.Items.Length;
                       
                        IntPtr tempstruct = System.Runtime.InteropServices.Marshal.AllocHGlobal(blockSize);
                        // The BlockRuntime is marshalled to the start of a buffer sized for the
                        // header plus items, and the items are copied just past
                        // SizeOf(BlockRuntime), so both sit contiguously before the span is copied
                        // out.
                        System.Runtime.InteropServices.Marshal.StructureToPtr(tempBlockGrid, tempstruct, true);
                        int tempBlocksize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(BlockRuntime));
                        IntPtr tempitems = new IntPtr(tempstruct.ToInt64() + tempBlocksize);

                        System.Runtime.InteropServices.Marshal.Copy(tempBlock.Items, 0, tempitems, tempBlock.Items.Length);
                        // The whole header-plus-items span goes to the next free position in the
                        // block data, then the temporary buffer is freed.
                        System.Runtime.InteropServices.Marshal.Copy(tempstruct, protectedMemSpace, counter, blockSize);
                        counter += blockSize;
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(tempstruct);
                    }

                }
                hi++;

                // The image layout is the header (SizeOf(Config)), then the block data, then
                // BlockPointerSpace at 4 bytes per Int32, which is 4000 bytes for the
                // constructor's 1000 entries.
                int rawclasssize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(ConfigStruct.Config)) + protectedMemSpace.Length + (4 * tempConStruct.BlockPointerSpace.Length);
                //Makes the byte array for the class
                hi++;

                // arr receives a byte copy of the unmanaged image, which is then freed; only arr
                // is used afterwards.
                Byte[] arr = new Byte[rawclasssize];

                //C# to C++
                IntPtr intPtrclass = System.Runtime.InteropServices.Marshal.AllocHGlobal(rawclasssize);
                
                hi++;
                //Copy struct to pointer location
                System.Runtime.InteropServices.Marshal.StructureToPtr(tempUnprotectedStruct, intPtrclass, true);



                hi++;
                // Block data goes immediately after the header and the pointer space immediately
                // after the block data, so the pointer space offset moves with the amount of block
                // data.
                IntPtr tempPtr = new IntPtr(intPtrclass.ToInt64() + protectedConfigSize);
                System.Runtime.InteropServices.Marshal.Copy(protectedMemSpace, 0, tempPtr, protectedMemSpace.Length);
                hi++;
                IntPtr blockPtrSpacePtr = new IntPtr(tempPtr.ToInt64() + protectedMemSpace.Length);
                // Marshal.Copy of the Int32 array writes each value in the machine's native byte
                // order, 4 bytes apiece.
                System.Runtime.InteropServices.Marshal.Copy(tempConStruct.BlockPointerSpace, 0, blockPtrSpacePtr, tempConStruct.BlockPointerSpace.Length);

                //Copy pointer to arr
                System.Runtime.InteropServices.Marshal.Copy(intPtrclass, arr, 0, rawclasssize);

                System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtrclass);
                
                // The size limit is checked after the image is built: block data larger than the
                // firmware's BLOCK_DATA_SIZE shows a message over the main window and returns
                // null.
                if (protectedMemSpace.Length > specs.BLOCK_DATA_SIZE)
                {
                    MessageBox.Show(Application.Current.MainWindow, "Config exceeds Max Block Data", "", System.Windows.MessageBoxButton.OK);
                    return null;
                    
                }

                // Smaller block data is padded. The result has room for the full BLOCK_DATA_SIZE,
                // the image is copied to its start and the rest is zero, so the zeros follow the
                // pointer space instead of sitting between the block data and the pointers. With
                // BLOCK_DATA_SIZE 10000 and 7000 bytes of block data, 3000 zero bytes end the
                // array.
                if (protectedMemSpace.Length < specs.BLOCK_DATA_SIZE)
                {
                    //set the size of the byte array
                    Byte[] fullsizedByteArray = new Byte[specs.BLOCK_DATA_SIZE + System.Runtime.InteropServices.Marshal.SizeOf(typeof(ConfigStruct.Config)) + (4 * tempConStruct.BlockPointerSpace.Length)];

                    //loop through and copy over the config and the block data
                    //and then the rest is just zeroes
                    for (int i = 0; i < (specs.BLOCK_DATA_SIZE + System.Runtime.InteropServices.Marshal.SizeOf(typeof(ConfigStruct.Config)) + (4 * tempConStruct.BlockPointerSpace.Length)); i++)
                    {

                        //feed the modified byte array to the return variable


                        if (i < arr.Length)
                        {
                            fullsizedByteArray[i] = arr[i];
                        }

                        else
                        {
                            fullsizedByteArray[i] = 0;
                        }
                    }

                    return fullsizedByteArray;
                }

                else
                {
                    // Block data exactly BLOCK_DATA_SIZE long returns the image as built, which
                    // already has the full size.
                    return arr;
                }



            }
            catch (Exception)
            {
                // hi goes up once per step and also once per included block in the first sizing
                // pass, so the number shown mixes both counts.
                MessageBox.Show("Last correct variable assignment : " + hi);
                return null;
            }
        }

        /// <summary>
        /// Method that given an array of bytes will return the class with protected memory
        /// </summary>
        /// <param name="arr">Array of bytes that reprsent the class</param>
        /// <returns>The class in the ConfigStruct.ConfigWithProtectedMemory format</returns>
        public ConfigStruct.ConfigWithProtectedMemory fromBytes(byte[] arr)
        {
            // The method reads an image laid out as getBytes writes it: the Config header first,
            // then LastBlock + 1 blocks, each a BlockRuntime followed by NumItems item records. It
            // does not read the pointer space or any zero padding, and arr must be long enough for
            // every block read or Marshal.Copy and the indexing throw.
            ConfigStruct.ConfigWithProtectedMemory config = new ConfigStruct.ConfigWithProtectedMemory();
            ConfigStruct.Config temporaryStruct = new ConfigStruct.Config();
            // The header size is the unmanaged size of ConfigStruct.Config, matching the header
            // getBytes writes from unprotectedStruct.
            int classSize = System.Runtime.InteropServices.Marshal.SizeOf(temporaryStruct);
            IntPtr intPtrclass = System.Runtime.InteropServices.Marshal.AllocHGlobal(classSize);
            //Copy part of the array that represents the class to the pointer
            System.Runtime.InteropServices.Marshal.Copy(arr, 0, intPtrclass, classSize);
            // arrOffset tracks the read position and always points at the next unread byte after
            // the header.
            int arrOffset = classSize;

            //Copy pointer that represents the class to the struct
            temporaryStruct = (ConfigStruct.Config)System.Runtime.InteropServices.Marshal.PtrToStructure(intPtrclass, temporaryStruct.GetType());
            System.Runtime.InteropServices.Marshal.FreeHGlobal(intPtrclass);

            // Header fields are copied one by one from the plain Config into the protected form;
            // Name refers to the array produced by unmarshalling.
            config.BlockDataCRC = temporaryStruct.BlockDataCRC;
            config.Blockware_Maj_Ver = temporaryStruct.Blockware_Maj_Ver;
            config.CRC = temporaryStruct.CRC;
            config.Error = temporaryStruct.Error;
            config.LastBlock = temporaryStruct.LastBlock;
            config.ModbusPanelCRC = temporaryStruct.ModbusPanelCRC;
            config.Name = temporaryStruct.Name;
            config.NullTerminator = temporaryStruct.NullTerminator;
            config.PLINK_IA_Enabled = temporaryStruct.PLINK_IA_Enabled;
            config.TagsLayoutID = temporaryStruct.TagsLayoutID;
            config.Updating = temporaryStruct.Updating;
            config.UserVersion = temporaryStruct.UserVersion;
            // The block count comes from LastBlock, which is a highest block number, so LastBlock
            // 4 reads five blocks. This lines up with getBytes output only when that many blocks
            // were written back to back.
            config.Blocks = new BlockRuntimeWithProtectedMemory[config.LastBlock + 1];
            for (int i = 0; i < config.LastBlock + 1; i++)
            {
                BlockRuntime tempBlock = new BlockRuntime();
                // Each block header is read at the marshalled BlockRuntime size, the same size
                // getBytes used when laying out blocks.
                Int32 rawBlocksize = System.Runtime.InteropServices.Marshal.SizeOf(tempBlock);
                IntPtr tempBlockPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(rawBlocksize);
                System.Runtime.InteropServices.Marshal.Copy(arr, arrOffset, tempBlockPtr, rawBlocksize);
                arrOffset += rawBlocksize;
                tempBlock = (BlockRuntime)System.Runtime.InteropServices.Marshal.PtrToStructure(tempBlockPtr, tempBlock.GetType());
                System.Runtime.InteropServices.Marshal.FreeHGlobal(tempBlockPtr);
                // Each block header field is copied into the protected record, while Items is
                // filled separately from the bytes that follow the header.
                config.Blocks[i].Alignment1 = tempBlock.Alignment1;
                config.Blocks[i].Alignment2 = tempBlock.Alignment2;
                config.Blocks[i].Alignment3 = tempBlock.Alignment3;
                config.Blocks[i].Alignment4 = tempBlock.Alignment4;
                config.Blocks[i].Alignment5 = tempBlock.Alignment5;
                config.Blocks[i].BlockFuncNum = tempBlock.BlockFuncNum;
                config.Blocks[i].BlockVersion = tempBlock.BlockVersion;
                config.Blocks[i].CRC = tempBlock.CRC;
                config.Blocks[i].FirstRun = tempBlock.FirstRun;
                config.Blocks[i].Message = tempBlock.Message;
                config.Blocks[i].Name = tempBlock.Name;
                config.Blocks[i].NullTerminator1 = tempBlock.NullTerminator1;
                config.Blocks[i].NullTerminator2 = tempBlock.NullTerminator2;
                config.Blocks[i].NumItems = tempBlock.NumItems;
                config.Blocks[i].UniqueID1 = tempBlock.UniqueID1;
                config.Blocks[i].UniqueID10 = tempBlock.UniqueID10;
                config.Blocks[i].UniqueID11 = tempBlock.UniqueID11;
                config.Blocks[i].UniqueID12 = tempBlock.UniqueID12;
                config.Blocks[i].UniqueID13 = tempBlock.UniqueID13;
                config.Blocks[i].UniqueID14 = tempBlock.UniqueID14;
                config.Blocks[i].UniqueID15 = tempBlock.UniqueID15;
                config.Blocks[i].UniqueID16 = tempBlock.UniqueID16;
                config.Blocks[i].UniqueID2 = tempBlock.UniqueID2;
                config.Blocks[i].UniqueID3 = tempBlock.UniqueID3;
                config.Blocks[i].UniqueID4 = tempBlock.UniqueID4;
                config.Blocks[i].UniqueID5 = tempBlock.UniqueID5;
                config.Blocks[i].UniqueID6 = tempBlock.UniqueID6;
                config.Blocks[i].UniqueID7 = tempBlock.UniqueID7;
                config.Blocks[i].UniqueID8 = tempBlock.UniqueID8;
                config.Blocks[i].UniqueID9 = tempBlock.UniqueID9;
                config.Blocks[i].Updating = tempBlock.Updating;
                // The item byte count is NumItems times the marshalled BlockItemRuntime size, the
                // same size getBlockItemArray packs; 3 items of 24 bytes each take 72 bytes.
                config.Blocks[i].Items = new Byte[(config.Blocks[i].NumItems * System.Runtime.InteropServices.Marshal.SizeOf(new BlockItemRuntime()))];
                for (int j = 0; j < config.Blocks[i].Items.Length; j++)
                {
                    // Item bytes are copied raw into Items; getItemListFromBytes can turn them
                    // back into item records.
                    config.Blocks[i].Items[j] = arr[arrOffset + j];
                }
                // Skipping past the items puts arrOffset on the next block's header.
                arrOffset += config.Blocks[i].Items.Length;
            }

            return config;
        }
    }
}
