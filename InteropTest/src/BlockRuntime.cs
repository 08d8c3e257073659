/*
 * Mirrors a native block runtime record as a sequential struct and binds the native AIN function
 * of blockshared.dll twice: once taking the struct by value with [In, Out], and once privately by
 * reference. runexternelAIN uses the by-reference binding to pass the current instance.
 */
using System;
using System.Runtime.InteropServices;

namespace InteropTest
{
    [StructLayout(LayoutKind.Sequential)]
    public struct BlockRuntime
    {
        public byte FirstRun;
        public byte Updating;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.I1)]
        public byte[] Message;
        public byte NullTerminator1;
        public byte Alignment1;

        /// <summary>
        /// With sequential layout, Message fills offsets 2 to 17, so CRC falls on the even offset
        /// 20 and the whole record is 64 bytes.
        /// </summary>
        public UInt16 CRC;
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
        public byte Alignment5;

        [DllImport("blockshared.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AIN([In, Out] BlockRuntime s);

        [DllImport("blockshared.dll", EntryPoint = "AIN", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AINByRef(ref BlockRuntime s);

        public void runexternelAIN()
        {
            // Inside a struct method, this refers to the instance itself, so AIN's writes land in
            // it; calling this on a copy updates only that copy.
            AINByRef(ref this);
        }

    }
}
