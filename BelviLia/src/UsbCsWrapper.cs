using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Threading;

namespace BelviLia
{
    /// <summary>
    /// This is a C# wrapper around the FTDI D2XX driver.  This is known to work when running in an x86 or x64 environment
    /// The above Rule applies for the FTDI Driver.
    /// If you encounter DLL loading issues, it may be because you are missing a dependancy.  See http://msdn.microsoft.com/en-us/library/ms235636.aspx for
    /// a good background on dependency walker and how to use it with a .NET DLL.
    /// You can also enable assembly binding logging to find out when a DLL has failed to load.  The following registry key will log to C:\FusionLog\
    /// HKEY_LOCAL_MACHINE\Software\Microsoft\Fusion!EnableLog (REG_DWORD) = 1
    /// </summary>
    public class UsbCsWrapper : FSCSerial
    {
        #region UsbFTDIInterface


        //Recreation of _FT_STATUS
        protected static UInt32 FT_OK = 0;
        protected static UInt32 FT_INVALID_HANDLE = 1;
        protected static UInt32 FT_DEVICE_NOT_FOUND = 2;
        protected static UInt32 FT_DEVICE_NOT_OPENED = 3;
        protected static UInt32 FT_IO_ERROR = 4;
        protected static UInt32 FT_INSUFFICIENT_RESOURCES = 5;
        protected static UInt32 FT_INVALID_PARAMETER = 6;
        protected static UInt32 FT_INVALID_BAUD_RATE = 7;
        protected static UInt32 FT_DEVICE_NOT_OPENED_FOR_ERASE = 8;
        protected static UInt32 FT_DEVICE_NOT_OPENED_FOR_WRITE = 9;
        protected static UInt32 FT_FAILED_TO_WRITE_DEVICE = 10;
        protected static UInt32 FT_EEPROM_READ_FAILED = 11;
        protected static UInt32 FT_EEPROM_WRITE_FAILED = 12;
        protected static UInt32 FT_EEPROM_ERASE_FAILED = 13;
        protected static UInt32 FT_EEPROM_NOT_PRESENT = 14;
        protected static UInt32 FT_EEPROM_NOT_PROGRAMMED = 15;
        protected static UInt32 FT_INVALID_ARGS = 16;
        protected static UInt32 FT_NOT_SUPPORTED = 17;
        protected static UInt32 FT_OTHER_ERROR = 18;

        //Recreation of #INTEGERCONSTANTS
        protected static Byte FT_BITS_8 = 8;
        protected static Byte FT_BITS_7 = 7;

        protected static Byte FT_STOP_BITS_1 = 0;
        protected static Byte FT_STOP_BITS_2 = 2;

        protected static Byte FT_PARITY_NONE = 0;
        protected static Byte FT_PARITY_ODD = 1;
        protected static Byte FT_PARITY_EVEN = 2;
        protected static Byte FT_PARITY_MARK = 3;
        protected static Byte FT_PARITY_SPACE = 4;

        protected static UInt16 FT_FLOW_NONE = 0x0000;
        protected static UInt16 FT_FLOW_RTS_CTS = 0x0100;
        protected static UInt16 FT_FLOW_DTR_DSR = 0x0200;
        protected static UInt16 FT_FLOW_XON_XOFF = 0x0400;

        protected static UInt32 FT_PURGE_RX = 1;
        protected static UInt32 FT_PURGE_TX = 2;

        protected static UInt32 FT_LIST_NUMBER_ONLY = 0x80000000;
        protected static UInt32 FT_LIST_BY_INDEX = 0x40000000;
        protected static UInt32 FT_LIST_ALL = 0x20000000;

        protected static UInt32 FT_OPEN_BY_SERIAL_NUMBER = 1;
        protected static UInt32 FT_OPEN_BY_DESCRIPTION = 2;

        /// <summary>
        /// Compared with the ID reported by FT_GetDeviceInfoDetail to pick out FSC devices from the
        /// other FTDI devices.
        /// </summary>
        protected static UInt32 FSC_ID = 67350801;

        /// <summary>
        /// Opens a USB device on the specified port.  The port typically corresponds to the plug.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_Open(short uiPort, out IntPtr ftHandle);

        [DllImport("FTD2XX.dll", CharSet = CharSet.Ansi)]
        private static extern UInt32 FT_OpenEx([MarshalAs(UnmanagedType.LPStr)] string pvArg1, UInt32 dwFlags, out IntPtr ftHandle);

        /// <summary>
        ///  The FT_Close function closes an open USB device.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_Close(IntPtr ftHandle);

        /// <summary>
        /// The FT_Read function reads data from the receive queue of an FTD2XX driver. Only a single byte buffer will be returned.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_Read(IntPtr ftHandle, out byte lpBuffer, UInt32 dwBytesToRead, out UInt32 lpdwBytesReturned);

        /// <summary>
        /// This overload reads into a caller-supplied buffer whose size is given by dwBytesToRead
        /// (SizeParamIndex = 2).
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_Read(IntPtr ftHandle, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] lpBuffer, UInt32 dwBytesToRead, ref UInt32 lpdwBytesReturned);

        /// <summary>
        /// Write is the corresponding method for writing data to the send queue of an FTD2XX driver.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_Write(IntPtr ftHandle, byte[] lpBuffer, UInt32 dwBytesToRead, out UInt32 lpdwBytesWritten);

        /// <summary>
        /// The FT_SetBaudRate function sets the baud rate for the device.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_SetBaudRate(IntPtr ftHandle, UInt32 dwBaudRate);

        /// <summary>
        /// The FT_SetDataCharacteristics function sets the data characteristics for the device.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_SetDataCharacteristics(IntPtr ftHandle, byte uWordLength, byte uStopBits, byte uParity);

        /// <summary>
        /// FT_SetFlowControl function sets the flow control for the device
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_SetFlowControl(IntPtr ftHandle, ushort usFlowControl, byte uXon, byte uXoff);

        /// <summary>
        /// The FT_Purge function purges receive and transmit buffers in the device.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_Purge(IntPtr ftHandle, UInt32 dwMask);

        /// <summary>
        /// The FT_SetTimeouts function sets the read and write timeouts for the device.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_SetTimeouts(IntPtr ftHandle, UInt32 dwReadTimeout, UInt32 dwWriteTimeout);

        /// <summary>
        /// Read the number of bytes currently in the buffer
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_GetQueueStatus(IntPtr ftHandle, ref UInt32 lpdwAmountInRxQueue);

        /// <summary>
        /// Read Status parameters, including read and write queue
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_GetStatus(IntPtr ftHandle, ref UInt32 lpdwAmountInRxQueue, ref UInt32 lpdwAmountInTxQueue, ref UInt32 lpdwEventStatus);

        /// <summary>
        /// Set wait for events that are defined dwEventMask.  Must define a handle to signal when an event is detected.  Returns an unsafe pointer.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern unsafe UInt32 FT_SetEventNotification(IntPtr ftHandle, UInt32 dwEventMask, void* pvArg);

        /// <summary>
        /// Send reset to the port.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_ResetDevice(IntPtr ftHandle);

        /// <summary>
        /// We need to iterate through found devices.
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        public static extern UInt32 FT_CreateDeviceInfoList(out UInt32 lpdwNumDevs);

        /// <summary>
        /// We need to check the VID/PID, Serial number, etc
        /// </summary>
        [DllImport("FTD2XX.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 FT_GetDeviceInfoDetail(
            UInt32 dwIndex,
            out UInt32 lpdwFlags,
            out UInt32 lpdwType,
            out UInt32 lpdwID,
            out UInt32 lpdwLocId,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder pcSerialNumber,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder pcDescription,
            out IntPtr ftHandle
        );

        /// <summary>
        /// The StringBuilder capacities set the native buffer sizes for the serial number and
        /// description strings.
        /// </summary>
        private class FtDeviceListInfoNode
        {
            public UInt32 Flags;
            public UInt32 Type;
            public UInt32 ID;
            public UInt32 LocId;
            public StringBuilder SerialNumber = new StringBuilder(16);
            public StringBuilder Description = new StringBuilder(64);
            public IntPtr ftHandle;
        }
        #endregion
        /// <summary>
        /// A device whose detail query fails is skipped. If the list cannot be created, the result
        /// is an empty array, not an exception.
        /// </summary>
        private static FtDeviceListInfoNode[] GetDeviceInfoList()
        {
            //We need to view all the device that we detect
            UInt32 DeviceCount;
            List<FtDeviceListInfoNode> DeviceInfo = new List<FtDeviceListInfoNode>();


            //Get the number of FTDI based USB devices
            if (FT_CreateDeviceInfoList(out DeviceCount) == UsbCsWrapper.FT_OK)
            {
                for (UInt32 i = 0; i < DeviceCount; i++)
                {
                    FtDeviceListInfoNode node = new FtDeviceListInfoNode();
                    if (FT_GetDeviceInfoDetail(i, out node.Flags, out node.Type, out node.ID, out node.LocId, node.SerialNumber, node.Description, out node.ftHandle) == FT_OK)
                    {
                        DeviceInfo.Add(node);
                    }
                }
            }

            return DeviceInfo.ToArray();
        }

        /// <summary>
        /// This checks whether FSC is plugged in by scanning the system for the device ID that we expect the FSC to have
        /// </summary>
        public static bool IsUsbDeviceAttached()
        {
            if (ListAttachedFSCsByUSBSN().Length > 0)
                return true;
            else
                return false;
        }


        /// <summary>
        /// This is a single iteration of the list of all USB devices currently attached to the system.  If you want to do anything useful, you
        /// should put this either in a loop or a dynamic queue to repoll this information.
        /// </summary>
        /// <returns>array of stings of serial numbers</returns>
        public static string[] ListAttachedFSCsByUSBSN()
        {
            FtDeviceListInfoNode[] devInfo;
            List<string> usbsn = new List<string>();
            devInfo = GetDeviceInfoList();
            foreach (FtDeviceListInfoNode devNode in devInfo)
            {
                // Only devices whose ID equals FSC_ID are listed, by serial number.
                if (devNode.ID == FSC_ID)
                    usbsn.Add(devNode.SerialNumber.ToString());
            }
            return usbsn.ToArray();
        }

        private IntPtr ftHandle;
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Read and write timeout in milliseconds set on each device as OpenPort opens it.
        /// </summary>
        public static int Timeout = 30000;

        public UsbCsWrapper(string serial)
        {
            SerialNumber = serial;
        }

        public void OpenPort()
        {
            // Opens the device by serial number, so the serial must match the one returned by
            // ListAttachedFSCsByUSBSN.
            UInt32 ftstatus = FT_OpenEx(SerialNumber, UsbCsWrapper.FT_OPEN_BY_SERIAL_NUMBER, out ftHandle);
            if (ftstatus == FT_OK)
            {
                // Previously had these functions in a separate VI.
                ftstatus = FT_SetTimeouts(ftHandle, (UInt32)Timeout, (UInt32)Timeout);//First value is read, second is write.
                ftstatus = FT_SetBaudRate(ftHandle, 38400); //38400 is the correct baud, but wrapper notes that it will run on anything.

                // Configures 8 data bits, one stop bit, no parity, and RTS/CTS flow control with
                // no Xon/Xoff characters.
                ftstatus = FT_SetDataCharacteristics(ftHandle, FT_BITS_8, FT_STOP_BITS_1, FT_PARITY_NONE);//Note that this is different than what is shown in the device menu, but necessary.  
                ftstatus = FT_SetFlowControl(ftHandle, FT_FLOW_RTS_CTS, 0, 0); //Note that this is different than what is shown in the device menu, but necessary.  
            }
            else
            {
                throw new System.IO.IOException("Could not open USB device with serial number " + SerialNumber + ".  " +
                    "This device may be connected to another communication function (WatchWindow, View Live Block I/O, View Hard I/O), "
                    + "or another instance of FSCDraw. D2XX Error Code :" + ftstatus.ToString());
            }
        }

        public void ClosePort()
        {
            UInt32 ftstatus = FT_Close(ftHandle);
            if (ftstatus != FT_OK)
            {
                throw new System.IO.IOException("Could not close USB device with serial number " + SerialNumber);
            }
        }

        /// <summary>
        /// Only writes a string to the port.  This function will fail if the port hasn't been opened previously.
        /// </summary>
        /// <param name="yOut">Array of bytes that is written to the FSC</param>
        /// <returns>Number of written bytes on success</returns>
        public uint WriteToPort(byte[] yOut)
        {
            UInt32 BytesWritten = 0;
            // BytesWritten may be less than yOut.Length even when the status is FT_OK; the caller
            // receives the actual count.
            UInt32 ftstatus = FT_Write(ftHandle, yOut, (UInt32)yOut.Length, out BytesWritten);

            if (ftstatus != FT_OK)
            {
                throw new System.IO.IOException("Could not write to FSC device D2xx Error Code : " + ftstatus.ToString());
            }

            return BytesWritten;
        }

        /// <summary>
        /// Reads a string from the port one byte at a time.  This function will timeout after Timeout milliseconds. This function will fail if the port hasn't been opened previously.
        /// </summary>
        /// <returns>Entire string read</returns>
        public byte[] ReadFromPort()
        {
            //We cannot assume that we will get anything in a single byte packet as the world is an asynchronous mess .
            // Thus to read everything off the line, we must keep trying a bit until we recieve an entire string.
            List<byte> yIn = new List<byte>();
            byte c = 0;
            UInt32 BytesRead = 0;
            // Reads one byte per call until a line feed (10), which is kept in the result. A call
            // that returns no bytes within the read timeout (Timeout) throws TimeoutException.
            while (c != 10)
            {
                FT_Read(ftHandle, out c, 1, out BytesRead);
                if (BytesRead > 0)
                    yIn.Add(c);
                else
                    throw new System.TimeoutException("Timeout reading from FSC device");
            }

            return yIn.ToArray();
        }


        public byte[] ReadAllFromPort()
        {
            //We cannot assume that we will get anything in a single byte packet as the world is an asynchronous mess .
            // Thus to read everything off the line, we must keep trying a bit until we recieve an entire string.
            List<byte> yIn = new List<byte>();
            UInt32 DataInQueue = 1;
            UInt32 TxBytes = 1;
            UInt32 EventStatus = 1;


            //Peek at the queue to see how many bytes are available
            FT_GetStatus(ftHandle, ref DataInQueue, ref TxBytes, ref EventStatus);

            UInt32 BytesRead = 0;
            UInt32 i;
            // If the receive queue is empty, this buffer has zero length.
            byte[] c = new byte[(int)DataInQueue];
            FT_Read(ftHandle, c, DataInQueue, ref BytesRead);
            i = 0;
            // Copies buffered bytes up to and including the first line feed. Any bytes after it in
            // this read are discarded. If the read runs out before a line feed, TimeoutException
            // is thrown instead of waiting for more data.
            while (i == 0 || c[i - 1] != 10)
            {

                if (BytesRead > 0)
                {
                    yIn.Add(c[i]);
                    i++;
                    BytesRead--;
                }
                else
                    throw new System.TimeoutException("Timeout reading from FSC device");
            }

            return yIn.ToArray();
        }
    }
}
