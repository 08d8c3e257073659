// Stand-in for the outside ModbusTCP library (its Master class; not served by NuGet): a Modbus TCP client
// over a socket, with the reads, events, exception codes and this controller's config and temp-tag calls
// as Examiner, WatchWindow, WatchWindowPane and PCCIV_NodeManager.Upload call them.
//
// A request is [transaction id][protocol 0][length][unit][PDU]. The controller's own functions use the same
// PDUs as the serial stand-in (stubs/Modbus/ModbusSerialMaster.cs, which says where each code comes from):
// [function][number, high byte first][payload]. Where the serial caller (PCCIV_NodeManager.SerialTransfer) builds a
// payload itself, the network caller (PCCIV_NodeManager.Upload) hands its parts, laid out here in the same order.
// Failures come through OnException, never as a throw: a slave's exception reply with its code, and the
// codes 253-255 below for the link (the callers' message tables in PCCIV_NodeManager.ModbusErrorsAndTools and WatchWindow).
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace ModbusTCP
{
    public class Master
    {
        public const byte excIllegalFunction = 1;
        public const byte excIllegalDataAdr = 2;
        public const byte excIllegalDataVal = 3;
        public const byte excSlaveDeviceFailure = 4;
        public const byte excAck = 5;
        public const byte excGatePathUnavailable = 10;
        public const byte excExceptionNotConnected = 253;
        public const byte excExceptionConnectionLost = 254;
        public const byte excExceptionTimeout = 255;

        private const byte FuncReadCoils = 1;
        private const byte FuncReadHoldingRegister = 3;
        private const byte FuncConfigWriteFinished = 46;
        private const byte FuncConfigWriteInit = 47;
        private const byte FuncConfigDataPacket = 48;
        private const byte FuncAddNewTempTag = 100;
        private const byte FuncFinishTempTag = 101;

        /// <summary>
        /// Milliseconds to wait for a connection or a reply.
        /// </summary>
        private const int Timeout = 3000;

        public delegate void ResponseData(ushort id, byte unit, byte function, byte[] values);
        public delegate void ExceptionData(ushort id, byte unit, byte function, byte exception);

        /// <summary>
        /// The data of a reply to ReadCoils/ReadHoldingRegister without a buffer.
        /// </summary>
        public event ResponseData OnResponseData;
        public event ExceptionData OnException;

        private TcpClient client;
        private NetworkStream stream;

        public Master()
        {
        }

        public Master(string ip, ushort port)
        {
            connect(ip, port);
        }

        public bool connected { get; private set; }

        /// <summary>
        /// A host that can't be reached leaves the master unconnected; its requests then report
        /// excExceptionNotConnected.
        /// </summary>
        public void connect(string ip, ushort port)
        {
            disconnect();
            client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(ip, port).Wait(Timeout))
                {
                    disconnect();
                    return;
                }
            }
            catch (AggregateException)
            {
                disconnect();
                return;
            }
            stream = client.GetStream();
            stream.ReadTimeout = Timeout;
            connected = true;
        }

        public void disconnect()
        {
            connected = false;
            if (client != null)
            {
                client.Close();
                client = null;
                stream = null;
            }
        }

        /// <summary>
        /// The coils' states come through OnResponseData, packed eight to a byte, first coil in bit 0.
        /// </summary>
        public void ReadCoils(ushort id, byte unit, ushort startAddress, ushort numInputs)
        {
            byte[] values = ReadData(id, unit, FuncReadCoils, startAddress, numInputs);
            if (values != null && OnResponseData != null)
            {
                OnResponseData(id, unit, FuncReadCoils, values);
            }
        }

        public void ReadCoils(ushort id, byte unit, ushort startAddress, ushort numInputs, ref byte[] values)
        {
            values = ReadData(id, unit, FuncReadCoils, startAddress, numInputs);
        }

        /// <summary>
        /// The registers come through OnResponseData, two bytes each, high byte first.
        /// </summary>
        public void ReadHoldingRegister(ushort id, byte unit, ushort startAddress, ushort numInputs)
        {
            byte[] values = ReadData(id, unit, FuncReadHoldingRegister, startAddress, numInputs);
            if (values != null && OnResponseData != null)
            {
                OnResponseData(id, unit, FuncReadHoldingRegister, values);
            }
        }

        public void ReadHoldingRegister(ushort id, byte unit, ushort startAddress, ushort numInputs, ref byte[] values)
        {
            values = ReadData(id, unit, FuncReadHoldingRegister, startAddress, numInputs);
        }

        /// <summary>
        /// Opens a config write: "NewConfigWrite", the CRC of the whole config, the number of config
        /// blocks and the length of the Modbus part, as loadConfigSerial's header begins. result is the
        /// whole reply frame, or null after OnException.
        /// </summary>
        public void ConfigWriteInit(ushort id, byte unit, ref byte[] result, byte[] crc, ushort blocks, uint modbusLength)
        {
            byte[] start = Encoding.ASCII.GetBytes("NewConfigWrite");
            byte[] payload = new byte[start.Length + crc.Length + 6];
            start.CopyTo(payload, 0);
            crc.CopyTo(payload, start.Length);
            int at = start.Length + crc.Length;
            payload[at] = (byte)(blocks >> 8);
            payload[at + 1] = (byte)blocks;
            payload[at + 2] = (byte)(modbusLength >> 24);
            payload[at + 3] = (byte)(modbusLength >> 16);
            payload[at + 4] = (byte)(modbusLength >> 8);
            payload[at + 5] = (byte)modbusLength;
            result = Request(id, unit, Pdu(FuncConfigWriteInit, 0, payload));
        }

        /// <summary>
        /// Sends block number blockNum: the byte offset of data in its part (four bytes, high first),
        /// then data, as loadConfigSerial's packets.
        /// </summary>
        public void ConfigDataPacket(ushort id, byte unit, ref byte[] result, uint offset, byte[] data, ushort blockNum)
        {
            byte[] payload = new byte[4 + data.Length];
            payload[0] = (byte)(offset >> 24);
            payload[1] = (byte)(offset >> 16);
            payload[2] = (byte)(offset >> 8);
            payload[3] = (byte)offset;
            data.CopyTo(payload, 4);
            result = Request(id, unit, Pdu(FuncConfigDataPacket, blockNum, payload));
        }

        public void ConfigWriteFinished(ushort id, byte unit, ref byte[] result)
        {
            result = Request(id, unit, Pdu(FuncConfigWriteFinished, 0, Encoding.ASCII.GetBytes("ConfigFinished")));
        }

        public void AddNewTempTag(ushort id, byte unit, ushort address, byte[] tag)
        {
            Request(id, unit, Pdu(FuncAddNewTempTag, address, tag));
        }

        /// <summary>
        /// The same request as the serial FinishTempTag(unit, 0, false) that Examiner sends.
        /// </summary>
        public void FinishTempTagList(ushort id, byte unit)
        {
            Request(id, unit, Pdu(FuncFinishTempTag, 0, new byte[] { 0 }));
        }

        /// <summary>
        /// A standard read: the reply's data after its byte count, or null after OnException.
        /// </summary>
        private byte[] ReadData(ushort id, byte unit, byte function, ushort startAddress, ushort count)
        {
            byte[] reply = Request(id, unit, Pdu(function, startAddress, new byte[] { (byte)(count >> 8), (byte)count }));
            if (reply == null)
            {
                return null;
            }
            byte[] values = new byte[reply[8]];
            Array.Copy(reply, 9, values, 0, values.Length);
            return values;
        }

        /// <summary>
        /// Sends one request and returns the whole reply frame with the same transaction id, or null
        /// after raising OnException.
        /// </summary>
        private byte[] Request(ushort id, byte unit, byte[] pdu)
        {
            lock (this)
            {
                if (!connected)
                {
                    return Fail(id, unit, pdu[0], excExceptionNotConnected);
                }
                byte[] frame = new byte[7 + pdu.Length];
                frame[0] = (byte)(id >> 8);
                frame[1] = (byte)id;
                frame[4] = (byte)((pdu.Length + 1) >> 8);
                frame[5] = (byte)(pdu.Length + 1);
                frame[6] = unit;
                pdu.CopyTo(frame, 7);
                byte[] reply;
                try
                {
                    stream.Write(frame, 0, frame.Length);
                    do
                    {
                        byte[] head = ReadExactly(7);
                        reply = new byte[6 + (head[4] << 8 | head[5])];
                        head.CopyTo(reply, 0);
                        ReadExactly(reply.Length - 7).CopyTo(reply, 7);
                    }
                    while ((reply[0] << 8 | reply[1]) != id);
                }
                catch (IOException ex)
                {
                    SocketException socketError = ex.InnerException as SocketException;
                    if (socketError != null && socketError.SocketErrorCode == SocketError.TimedOut)
                    {
                        return Fail(id, unit, pdu[0], excExceptionTimeout);
                    }
                    disconnect();
                    return Fail(id, unit, pdu[0], excExceptionConnectionLost);
                }
                if ((reply[7] & 0x80) != 0)
                {
                    return Fail(id, unit, pdu[0], reply[8]);
                }
                return reply;
            }
        }

        private byte[] ReadExactly(int count)
        {
            byte[] data = new byte[count];
            for (int got = 0; got < count; )
            {
                int read = stream.Read(data, got, count - got);
                if (read == 0)
                {
                    throw new IOException("Connection closed by the slave");
                }
                got += read;
            }
            return data;
        }

        private byte[] Fail(ushort id, byte unit, byte function, byte exception)
        {
            if (OnException != null)
            {
                OnException(id, unit, function, exception);
            }
            return null;
        }

        private static byte[] Pdu(byte function, ushort number, byte[] payload)
        {
            byte[] pdu = new byte[3 + payload.Length];
            pdu[0] = function;
            pdu[1] = (byte)(number >> 8);
            pdu[2] = (byte)number;
            payload.CopyTo(pdu, 3);
            return pdu;
        }
    }
}
