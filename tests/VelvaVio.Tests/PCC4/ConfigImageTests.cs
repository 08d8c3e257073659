/*
 * Builds a controller config image by hand and checks that ConfigClass.fromBytes reads the values
 * back, with getItemListFromBytes reading each block's items. The image is a marshalled Config
 * header, then block function 1 with two items, block function 6 with one item, and a zero tail.
 * Bytes, Block, Item and Combine are the helpers that build this layout.
 */
using System;
using System.Runtime.InteropServices;
using InteropTest;
using VelvaVio.ComObjects;
using static InteropTest.Structs;

namespace VelvaVio.Tests.PCC4
{
    // Reading the controller: the config image comes back as the Config header, then each block's
    // BlockRuntime followed by its items, as ConfigClass.getBytes lays it out.
    public class ConfigImageTests
    {
        /// <summary>
        /// Marshals a struct to its unmanaged bytes. The byte arrays inside it must have their
        /// declared lengths, as Block and Item set them, or the marshalling throws.
        /// </summary>
        static byte[] Bytes<T>(T value) where T : struct
        {
            byte[] arr = new byte[Marshal.SizeOf<T>()];
            IntPtr p = Marshal.AllocHGlobal(arr.Length);
            Marshal.StructureToPtr(value, p, false);
            Marshal.Copy(p, arr, 0, arr.Length);
            Marshal.FreeHGlobal(p);
            return arr;
        }

        static BlockRuntime Block(ushort funcNum, ushort numItems)
        {
            // The CRC is 0x100 plus the function number, so each block's CRC can be told apart
            // when read back: function 6 gives 0x106.
            return new BlockRuntime { Message = new byte[16], Name = new byte[16], BlockFuncNum = funcNum, NumItems = numItems, CRC = (ushort)(0x100 + funcNum) };
        }

        static BlockItemRuntime Item(ushort id, int value)
        {
            return new BlockItemRuntime { ItemID = id, Value = new t32Union { S32 = value }, Retentive = 1 };
        }

        [Fact]
        public void ReadBackImageGivesTheHeaderBlocksAndItemValues()
        {
            var header = new ConfigStruct.Config { Name = new byte[64], LastBlock = 1, TagsLayoutID = 7, BlockDataCRC = 0xBEEF, Blockware_Maj_Ver = 1 };
            // Each BlockRuntime must be followed directly by its NumItems items: 2 after block
            // function 1 and 1 after block function 6.
            byte[] image = Combine(Bytes(header),
                Bytes(Block(1, 2)), Bytes(Item(0, 4)), Bytes(Item(1, -20)),
                Bytes(Block(6, 1)), Bytes(Item(2, 99)),
                new byte[4000]);

            ConfigStruct.ConfigWithProtectedMemory read = new ConfigClass().fromBytes(image);

            Assert.Equal((1, 7, 0xBEEF, 1), ((int)read.LastBlock, (int)read.TagsLayoutID, (int)read.BlockDataCRC, (int)read.Blockware_Maj_Ver));
            Assert.Equal(2, read.Blocks.Length);
            Assert.Equal((6, 0x106), ((int)read.Blocks[1].BlockFuncNum, (int)read.Blocks[1].CRC));
            // getItemListFromBytes splits a block's raw Items bytes into NumItems entries, here
            // the two with IDs 0 and 1 and values 4 and -20.
            var items = ConfigClass.getItemListFromBytes(read.Blocks[0].Items, read.Blocks[0].NumItems);
            Assert.Equal((1, -20, 1), ((int)items[1].ItemID, items[1].Value.S32, (int)items[1].Retentive));
            // The second block's only item, ID 2, holds 99.
            Assert.Equal(99, ConfigClass.getItemListFromBytes(read.Blocks[1].Items, 1)[0].Value.S32);
        }

        static byte[] Combine(params byte[][] parts)
        {
            // Sums the part lengths first, then copies each part in order at a running offset.
            int length = 0;
            foreach (byte[] part in parts)
                length += part.Length;
            byte[] all = new byte[length];
            int offset = 0;
            foreach (byte[] part in parts)
            {
                part.CopyTo(all, offset);
                offset += part.Length;
            }
            return all;
        }
    }
}
