/*
 * Nests the item-level interop layouts inside one class. BlockItemRuntime is built from two
 * t32Union values and a BlockItemSource. t32Union overlays one 4-byte cell as bytes, 16-bit and
 * 32-bit integers, or a float, so the same stored bits can be read as any of those types.
 */
using System;
using System.Runtime.InteropServices;

namespace InteropTest
{
    public class Structs
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct BlockItemSource
        {
            public byte RemoteLocal;
            public byte Alignment;
            public UInt16 SourceBlockNum;
            public UInt16 SourceBlockItem;
            public UInt16 Alignment2;
        }

        /// <summary>
        /// Sequential offsets are Value 0, InverseValue 4, WatchBufferPosition 8, CRC 12, Source 14
        /// to 21 and ItemID 22, and the padding bytes bring each item to 32 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BlockItemRuntime
        {

            public t32Union Value;
            public t32Union InverseValue;
            public UInt16 WatchBufferPosition;
            public byte ExportForWatch;
            public byte Force;
            public UInt16 CRC;
            public BlockItemSource Source;
            public UInt16 ItemID;
            public UInt16 TagBufferPosition;
            public byte ReadOnly;
            public byte Retentive;
            public byte IsTagged;
            public byte Alignment1;
            public byte Alignment2;
            public byte Alignment3;
        }

        /// <summary>
        /// Every field starts at offset 0 to 3 of one 4-byte cell, so writing F32 = 1.0f makes U32
        /// read 0x3F800000.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct t32Union
        {
            [FieldOffset(0)]
            public byte B1;
            [FieldOffset(1)]
            public byte B2;
            [FieldOffset(2)]
            public byte B3;
            [FieldOffset(3)]
            public byte B4;

            [FieldOffset(0)]
            public byte U8_1;
            [FieldOffset(1)]
            public byte U8_2;
            [FieldOffset(2)]
            public byte U8_3;
            [FieldOffset(3)]
            public byte U8_4;

            [FieldOffset(0)]
            public sbyte S8_1;
            [FieldOffset(1)]
            public sbyte S8_2;
            [FieldOffset(2)]
            public sbyte S8_3;
            [FieldOffset(3)]
            public sbyte S8_4;

            /// <summary>
            /// On a little-endian machine, U16_1 is the low half of U32, so U32 = 0x12345678 gives
            /// U16_1 = 0x5678 and B1 = 0x78.
            /// </summary>
            [FieldOffset(0)]
            public UInt16 U16_1;
            [FieldOffset(2)]
            public UInt16 U16_2;

            [FieldOffset(0)]
            public Int16 S16_1;
            [FieldOffset(2)]
            public Int16 S16_2;

            [FieldOffset(0)]
            public int S32;

            [FieldOffset(0)]
            public UInt32 U32;

            [FieldOffset(0)]
            public float F32;

        }
    }
}
