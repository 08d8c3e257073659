/*
 * Drives ModbusAscii against an in-memory ModbusPeer that records each raw frame and decoded
 * request PDU and answers through a settable Reply function, then checks the bytes sent and the
 * values decoded. The tests cover ASCII framing and LRC, the splitting of long reads and writes
 * into blocks, exception replies, coil bit order, and calls that take an explicit port instead of
 * the one given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelviLia;

namespace VelvaVio.Tests.BelviLiaTests
{
    public class ModbusAsciiTests
    {
        [Fact]
        public void RegisterReadIsFramedAndDecoded()
        {
            ModbusPeer peer = ModbusPeer.Registers(new Dictionary<int, ushort> { { 40006, 0x1234 }, { 40007, 7 } });
            ModbusAscii mb = new ModbusAscii(peer);

            ushort[] values = mb.ReadRegisters(40006, 2);

            // Address 01, function 03, start 0005 (40006 minus 40001), count 0002; the LRC F5 is
            // the two's complement of 01+03+00+05+00+02 = 0x0B.
            Assert.Equal(":010300050002F5\r\n", peer.Frames.Single());
            Assert.Equal(new ushort[] { 0x1234, 7 }, values);
            Assert.Equal(1, peer.Opens);
        }

        [Fact]
        public void LongRegisterReadIsSplitInto122RegisterRequests()
        {
            Dictionary<int, ushort> regs = Enumerable.Range(0, 130).ToDictionary(i => 40001 + i, i => (ushort)(i * 3));
            ModbusPeer peer = ModbusPeer.Registers(regs);

            ushort[] values = new ModbusAscii(peer).ReadRegisters(40001, 130);

            // Requests hold the PDU without address or LRC: 130 registers go as 122 from offset 0,
            // then the remaining 8 from offset 122.
            Assert.Equal(new byte[] { 3, 0, 0, 0, 122 }, peer.Requests[0]);
            Assert.Equal(new byte[] { 3, 0, 122, 0, 8 }, peer.Requests[1]);
            Assert.Equal(regs.Values, values);
        }

        [Fact]
        public void ExceptionRepliesAndBadFramesThrow()
        {
            // 0x83 is function 3 with the high bit set, the Modbus exception form, and 2 is the
            // exception code the thrown ModBusException must carry.
            ModbusPeer peer = new ModbusPeer { Reply = pdu => new byte[] { 0x83, 2 } };
            ModbusAscii mb = new ModbusAscii(peer);

            Assert.Equal(2, Assert.Throws<ModBusException>(() => mb.ReadRegister(40001)).ExceptionCode);

            peer.Reply = pdu => new byte[] { 3, 2, 0, 1 };
            // The reply itself is valid, so only the corrupted checksum can cause the
            // FormatException.
            peer.BadLrc = true;
            Assert.Throws<FormatException>(() => mb.ReadRegister(40001));
        }

        [Fact]
        public void CoilsAreReadLowBitFirstAndWrittenAsFF00()
        {
            // Function 1 gets two data bytes; other functions have their request echoed, which is
            // what a coil write expects back.
            ModbusPeer peer = new ModbusPeer { Reply = pdu => pdu[0] == 1 ? new byte[] { 1, 2, 0x05, 0x02 } : pdu };
            ModbusAscii mb = new ModbusAscii(peer);

            // 0x05 sets bits 0 and 2 of the first byte, giving coils 1 and 3; 0x02 sets bit 1 of
            // the second byte, which is the tenth coil.
            Assert.Equal(new ushort[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 1 }, mb.ReadCoils(1, 10));
            Assert.Equal(new byte[] { 1, 0, 0, 0, 10 }, peer.Requests[0]);

            Assert.Equal(1, mb.SetCoil(3, new ushort[] { 1 }));
            // Coil 3 goes out as address 2, and an on value as FF00.
            Assert.Equal(new byte[] { 5, 0, 2, 0xFF, 0x00 }, peer.Requests[1]);
        }

        [Fact]
        public void SetCoilsAcceptsAnEchoedCountOf256OrMore()
        {
            // Echoing the first five bytes returns the count 300 = 0x012C, whose high byte is
            // nonzero.
            ModbusPeer peer = new ModbusPeer { Reply = pdu => pdu.Take(5).ToArray() };

            Assert.Equal(300, new ModbusAscii(peer).SetCoils(1, new ushort[300]));
        }

        [Fact]
        public void ReadAllCoilsTakesCountsThatAreNotWholeBlocks()
        {
            // Every reply carries 16 bytes of 0x01, so only the first coil of each eight reads as
            // 1.
            ModbusPeer peer = new ModbusPeer { Reply = pdu => new byte[] { 1, 16 }.Concat(Enumerable.Repeat((byte)0x01, 16)).ToArray() };

            ushort[] coils = new ModbusAscii(peer).ReadAllCoils(1, 200);

            Assert.Equal(200, coils.Length);
            // The second block still asks for 128 coils from offset 128 though only 72 are needed,
            // and the result is cut to 200; coil 128 is bit 0 of that block's first byte.
            Assert.Equal(new byte[] { 1, 0, 128, 0, 128 }, peer.Requests[1]);
            Assert.Equal(1, coils[128]);
            Assert.Equal(0, coils[129]);
        }

        [Fact]
        public void CustomFunctionsGoToThePortTheCallerPasses()
        {
            ModbusPeer own = new ModbusPeer();
            ModbusPeer port = new ModbusPeer();
            ModbusAscii mb = new ModbusAscii(own);

            Assert.True(mb.WriteToCustomModbusFunction(port, 47));
            // With no data only the function code is sent; the nonstandard call puts its data
            // straight after the code, with no offset.
            Assert.True(mb.WriteToCustomModbusFunctionNonStandard(port, 48, new byte[] { 9, 8 }));

            Assert.Equal(new byte[] { 47 }, port.Requests[0]);
            Assert.Equal(new byte[] { 48, 9, 8 }, port.Requests[1]);
            Assert.Empty(own.Requests);
        }

        [Fact]
        public void CustomWriteSendsOffsetBlocksOf128Bytes()
        {
            ModbusPeer port = new ModbusPeer();
            byte[] data = Enumerable.Range(1, 130).Select(i => (byte)i).ToArray();

            Assert.True(new ModbusAscii(new ModbusPeer()).WriteToCustomModbusFunction(port, 49, data));

            Assert.Equal(2, port.Requests.Count);
            Assert.Equal(new byte[] { 49, 0, 0 }.Concat(data.Take(128)), port.Requests[0]);
            // Each block starts with its offset low byte first, so 128 becomes 128, 0; the last
            // block holds bytes 129 and 130 padded with zeros to 128.
            Assert.Equal(new byte[] { 49, 128, 0, 129, 130 }.Concat(new byte[126]), port.Requests[1]);
        }

        [Fact]
        public void CustomWriteFailsWhenABlockIsRefused()
        {
            // Only a request whose offset low byte is 0 is accepted; every other one, including a
            // data-less request of length 1, gets exception code 4.
            ModbusPeer port = new ModbusPeer { Reply = pdu => (pdu.Length > 1 && pdu[1] == 0) ? new byte[] { pdu[0] } : new byte[] { (byte)(pdu[0] | 0x80), 4 } };
            ModbusAscii mb = new ModbusAscii(new ModbusPeer());

            Assert.False(mb.WriteToCustomModbusFunction(port, 49, new byte[200]));
            // The 200 bytes make two blocks, and the refusal of the second turns the whole write
            // into false.
            Assert.Equal(2, port.Requests.Count);
            Assert.False(mb.WriteToCustomModbusFunction(port, 46));
        }

        [Fact]
        public void CustomReadGathersBlocksFromTheReceivedOffset()
        {
            byte[] table = Enumerable.Range(0, 200).Select(i => (byte)(i ^ 0x5A)).ToArray();
            // The peer reads the offset from bytes 1 and 2, low byte first, and returns up to 128
            // table bytes from there, so the second reply holds only 72.
            ModbusPeer port = new ModbusPeer
            {
                Reply = pdu => new byte[] { pdu[0] }.Concat(table.Skip(pdu[1] + pdu[2] * 256).Take(128)).ToArray()
            };

            byte[] read = new ModbusAscii(new ModbusPeer()).ReadFromCustomModbusFunction(port, 59, 200);

            Assert.Equal(table, read);
            Assert.Equal(new byte[] { 59, 128, 0 }, port.Requests[1]);
        }

        [Fact]
        public void CustomReadRefusedThrows()
        {
            ModbusPeer port = new ModbusPeer { Reply = pdu => new byte[] { (byte)(pdu[0] | 0x80), 1 } };

            // A refused read throws an IOException rather than returning a result.
            Assert.Throws<IOException>(() => new ModbusAscii(new ModbusPeer()).ReadFromCustomModbusFunction(port, 58, 50));
        }

        [Fact]
        public void RegisterReadOnAPassedPort()
        {
            ModbusPeer own = new ModbusPeer();
            ModbusPeer port = ModbusPeer.Registers(new Dictionary<int, ushort> { { 40100, 42 } });

            Assert.Equal(new ushort[] { 42 }, new ModbusAscii(own).ReadRegisters(port, 40100, 1));
            // The explicit port serves the read, so the constructor's peer sees no request.
            Assert.Empty(own.Requests);
        }
    }
}
