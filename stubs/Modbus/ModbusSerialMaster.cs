// Stand-in for the Modbus library's serial master (an NModbus variant with this controller's config and
// temp-tag functions; not served by NuGet): Modbus RTU over a SerialAlt port.
//
// A frame is [slave][PDU][CRC-16, low byte first]; the reply's length is worked out from its head, so a
// reply that arrives in pieces is read until it is whole. Standard functions: 1 read coils, 3 read holding
// registers, 16 write multiple registers.
// The controller's own functions send [function][number, high byte first][payload]. The callers build
// every number and payload themselves: the config calls in PCCIV_NodeManager.SerialTransfer (readConfigSerial,
// loadConfigSerial), the temp tags in Examiner (44-byte tag descriptors). No caller names a function code,
// so the config calls take the FSC controller's custom codes for the same jobs (BelviLia/src/
// ModbusAscii.cs): ConfigWriteInit 47 (FSC: enter config mode), ConfigDataPacket 48 (FSC: send config
// info), ConfigWriteFinished 46 (FSC: leave config mode), ConfigReadInit 58 (FSC: receive config info),
// ConfigDataRead 60 (FSC: receive a numbered block). The FSC has no temp tags: AddNewTempTag 100 and
// FinishTempTag 101 come from Modbus's user-defined range (100-110).
// As on the FSC, the controller confirms a write by echoing the function code. A read's reply is
// [function][byte count, two bytes, high first][data]: readConfigSerial's blocks of 1000 bytes outgrow
// Modbus's one-byte count.
using System;
using System.Collections.Generic;
using System.IO;
using Modbus.Util;

namespace Modbus.Device
{
    public class ModbusSerialMaster : IModbusSerialMaster
    {
        private const byte FuncReadCoils = 1;
        private const byte FuncReadHoldingRegisters = 3;
        private const byte FuncWriteMultipleRegisters = 16;
        private const byte FuncConfigWriteFinished = 46;
        private const byte FuncConfigWriteInit = 47;
        private const byte FuncConfigDataPacket = 48;
        private const byte FuncConfigReadInit = 58;
        private const byte FuncConfigDataRead = 60;
        private const byte FuncAddNewTempTag = 100;
        private const byte FuncFinishTempTag = 101;

        private SerialAlt.SerialPort port;

        private ModbusSerialMaster(SerialAlt.SerialPort port)
        {
            this.port = port;
        }

        /// <summary>
        /// The port comes open from getSerialPort; the master neither opens nor closes it. No reply in
        /// the port's receive time throws TimeoutException, a failed send IOException.
        /// </summary>
        public static ModbusSerialMaster CreateRtu(SerialAlt.SerialPort port)
        {
            return new ModbusSerialMaster(port);
        }

        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] data = Transact(slaveAddress, Pdu(FuncReadCoils, startAddress, Word(numberOfPoints)), 1);
            bool[] coils = new bool[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                coils[i] = (data[i / 8] & (1 << (i % 8))) != 0;
            }
            return coils;
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return Words(Transact(slaveAddress, Pdu(FuncReadHoldingRegisters, startAddress, Word(numberOfPoints)), 1));
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            byte[] payload = new byte[3 + data.Length * 2];
            payload[0] = (byte)(data.Length >> 8);
            payload[1] = (byte)data.Length;
            payload[2] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                payload[3 + i * 2] = (byte)(data[i] >> 8);
                payload[4 + i * 2] = (byte)data[i];
            }
            // The reply repeats the start address and the register count.
            Transact(slaveAddress, Pdu(FuncWriteMultipleRegisters, startAddress, payload), 0, 4);
        }

        public void ConfigWriteInit(byte slaveAddress, ushort number, byte[] data)
        {
            Transact(slaveAddress, Pdu(FuncConfigWriteInit, number, data), 0);
        }

        public void ConfigDataPacket(byte slaveAddress, ushort number, byte[] data)
        {
            Transact(slaveAddress, Pdu(FuncConfigDataPacket, number, data), 0);
        }

        public void ConfigWriteFinished(byte slaveAddress, ushort number, byte[] data)
        {
            Transact(slaveAddress, Pdu(FuncConfigWriteFinished, number, data), 0);
        }

        public ushort[] ConfigReadInit(byte slaveAddress, ushort number, byte[] data)
        {
            return Words(Transact(slaveAddress, Pdu(FuncConfigReadInit, number, data), 2));
        }

        /// <summary>
        /// Asks for byteCount bytes of block number; they come back two to a register, high byte first.
        /// </summary>
        public ushort[] ConfigDataRead(byte slaveAddress, ushort number, ushort byteCount)
        {
            return Words(Transact(slaveAddress, Pdu(FuncConfigDataRead, number, Word(byteCount)), 2));
        }

        public void AddNewTempTag(byte slaveAddress, ushort address, byte[] tag)
        {
            Transact(slaveAddress, Pdu(FuncAddNewTempTag, address, tag), 0);
        }

        public void FinishTempTag(byte slaveAddress, ushort number, bool flag)
        {
            Transact(slaveAddress, Pdu(FuncFinishTempTag, number, new byte[] { (byte)(flag ? 1 : 0) }), 0);
        }

        public void Dispose()
        {
            port = null;
        }

        /// <summary>
        /// Sends one request and returns the data of its reply: what follows the byte count (countSize
        /// 1 or 2 bytes), or with countSize 0 the replyLength bytes after the function code. An
        /// exception reply throws SlaveException; a broken reply (CRC, slave, function) IOException.
        /// </summary>
        private byte[] Transact(byte slaveAddress, byte[] pdu, int countSize, int replyLength = 0)
        {
            if (port == null)
            {
                throw new ObjectDisposedException(nameof(ModbusSerialMaster));
            }
            byte[] frame = new byte[pdu.Length + 3];
            frame[0] = slaveAddress;
            Array.Copy(pdu, 0, frame, 1, pdu.Length);
            ushort crc = ModbusCrc.Calculate(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            port.Send(frame);
            if (port.Fault != "")
            {
                throw new IOException(port.Fault);
            }

            List<byte> reply = new List<byte>();
            int length = -1;
            while (length < 0 || reply.Count < length)
            {
                byte[] data;
                port.Recv(out data);
                if (data.Length == 0)
                {
                    throw new TimeoutException(port.Fault);
                }
                reply.AddRange(data);
                length = ReplyLength(reply, countSize, replyLength);
            }
            byte[] whole = reply.GetRange(0, length).ToArray();
            if (ModbusCrc.Calculate(whole, length - 2) != (whole[length - 2] | whole[length - 1] << 8))
            {
                throw new IOException("CRC error in the reply from slave " + slaveAddress);
            }
            if (whole[0] != slaveAddress)
            {
                throw new IOException("Reply from slave " + whole[0] + " to a request for slave " + slaveAddress);
            }
            if (whole[1] == (pdu[0] | 0x80))
            {
                throw new SlaveException(whole[2]);
            }
            if (whole[1] != pdu[0])
            {
                throw new IOException("Reply with function " + whole[1] + " to function " + pdu[0]);
            }
            int start = 2 + countSize;
            return reply.GetRange(start, length - 2 - start).ToArray();
        }

        /// <summary>
        /// The whole reply's length once its head is in, else -1.
        /// </summary>
        private static int ReplyLength(List<byte> reply, int countSize, int replyLength)
        {
            if (reply.Count < 2)
            {
                return -1;
            }
            if ((reply[1] & 0x80) != 0)
            {
                return 5;
            }
            if (countSize == 0)
            {
                return 4 + replyLength;
            }
            if (reply.Count < 2 + countSize)
            {
                return -1;
            }
            int count = countSize == 1 ? reply[2] : reply[2] << 8 | reply[3];
            return 4 + countSize + count;
        }

        private static byte[] Pdu(byte function, ushort number, byte[] payload)
        {
            byte[] pdu = new byte[3 + payload.Length];
            pdu[0] = function;
            pdu[1] = (byte)(number >> 8);
            pdu[2] = (byte)number;
            Array.Copy(payload, 0, pdu, 3, payload.Length);
            return pdu;
        }

        private static byte[] Word(ushort value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        /// <summary>
        /// Two bytes to a register, high byte first; an odd last byte fills the high half.
        /// </summary>
        private static ushort[] Words(byte[] data)
        {
            ushort[] words = new ushort[(data.Length + 1) / 2];
            for (int i = 0; i < data.Length; i++)
            {
                words[i / 2] |= (ushort)(i % 2 == 0 ? data[i] << 8 : data[i]);
            }
            return words;
        }
    }
}
