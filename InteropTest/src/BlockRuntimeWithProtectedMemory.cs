/*
 * Lays out the same 64-byte block header as BlockRuntime and appends a managed byte array of items
 * after it. The comment markers enclose the fields from CRC to Alignment5, which the code treats
 * as protected memory. Declares no methods.
 */
using System;
using System.Runtime.InteropServices;

namespace InteropTest
{
    [StructLayout(LayoutKind.Sequential)]
    public struct BlockRuntimeWithProtectedMemory
    {
        public byte FirstRun;
        public byte Updating;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.I1)]
        public byte[] Message;
        public byte NullTerminator1;
        public byte Alignment1;

        //start ProtectedMemory
        public UInt16 CRC;
        /// <summary>
        /// In the sequential layout, the protected range starts with CRC at offset 20 and runs to
        /// Alignment5 at offset 63, which is 44 bytes.
        /// </summary>
        public byte UniqueID1;
        public byte UniqueID2;
        public byte UniqueID3;
        public byte UniqueID4;
        public byte UniqueID5;
        public byte UniqueID6;
        public byte UniqueID7;
        public byte UniqueID8;
        public byte UniqueID9;
        public byte UniqueID10;
        public byte UniqueID11;
        public byte UniqueID12;
        public byte UniqueID13;
        public byte UniqueID14;
        public byte UniqueID15;
        public byte UniqueID16;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.I1)]
        public byte[] Name;
        public byte NullTerminator2;
        public byte Alignment2;
        public UInt16 BlockFuncNum;
        public UInt16 NumItems;
        public byte BlockVersion;
        public byte Alignment3;
        public byte Alignment4;
        /// <summary>
        /// Alignment5 pads the header to 64 bytes, so Items begins after the protected range and
        /// its length is not fixed by this struct.
        /// </summary>
        public byte Alignment5;
        //end ProtectedMemory


        public byte[] Items;
    }
}
