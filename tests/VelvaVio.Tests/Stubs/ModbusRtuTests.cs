using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Modbus;
using Modbus.Device;
using Modbus.Util;

namespace VelvaVio.Tests.Stubs
{
    /// <summary>
    /// The RTU master against a slave the test plays: each request frame is kept, and the reply is
    /// handed back in the pieces given.
    /// </summary>
    public class ModbusRtuTests
    {
        private readonly List<byte[]> sent = new List<byte[]>();
        private readonly Queue<byte[]> replies = new Queue<byte[]>();

        private ModbusSerialMaster Master()
        {
            return new ModbusSerialMaster(frame => sent.Add(frame), () => replies.Dequeue());
        }

        private static byte[] WithCrc(params byte[] frame)
        {
            ushort crc = ModbusCrc.Calculate(frame, frame.Length);
            return frame.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        [Fact]
        public void ReadHoldingRegistersFramesTheRequestAndJoinsAReplyInPieces()
        {
            // The Modbus spec's example request to slave 17, CRC included.
            byte[] reply = WithCrc(0x11, 0x03, 0x06, 0x02, 0x2B, 0x00, 0x00, 0x00, 0x64);
            replies.Enqueue(reply.Take(4).ToArray());
            replies.Enqueue(reply.Skip(4).ToArray());

            ushort[] values = Master().ReadHoldingRegisters(17, 0x6B, 3);

            Assert.Equal(new byte[] { 0x11, 0x03, 0x00, 0x6B, 0x00, 0x03, 0x76, 0x87 }, sent.Single());
            Assert.Equal(new ushort[] { 0x022B, 0, 100 }, values);
        }

        [Fact]
        public void ReadCoilsUnpacksBitsFirstCoilLowest()
        {
            replies.Enqueue(WithCrc(0x11, 0x01, 0x02, 0x05, 0x01));

            bool[] coils = Master().ReadCoils(17, 19, 10);

            Assert.Equal(WithCrc(0x11, 0x01, 0x00, 0x13, 0x00, 0x0A), sent.Single());
            Assert.Equal(new[] { true, false, true, false, false, false, false, false, true, false }, coils);
        }

        [Fact]
        public void WriteMultipleRegistersSendsCountsAndWordsHighByteFirst()
        {
            replies.Enqueue(WithCrc(0x11, 0x10, 0x00, 0x27, 0x00, 0x02));

            Master().WriteMultipleRegisters(17, 39, new ushort[] { 18, 54919 });

            Assert.Equal(WithCrc(0x11, 0x10, 0x00, 0x27, 0x00, 0x02, 0x04, 0x00, 0x12, 0xD6, 0x87), sent.Single());
        }

        [Fact]
        public void ConfigDataReadTakesATwoByteCountPastModbusLimit()
        {
            byte[] block = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
            replies.Enqueue(WithCrc(new byte[] { 0x11, 60, 0x03, 0xE8 }.Concat(block).ToArray()));

            ushort[] words = Master().ConfigDataRead(17, 2, 1000);

            Assert.Equal(WithCrc(0x11, 60, 0x00, 0x02, 0x03, 0xE8), sent.Single());
            Assert.Equal(500, words.Length);
            Assert.Equal((ushort)0x0001, words[0]);
            Assert.Equal((ushort)0xE6E7, words[499]);
        }

        [Fact]
        public void ConfigWriteIsConfirmedByTheEchoAndRefusedByAnExceptionReply()
        {
            byte[] packet = { 0, 0, 0, 0, 0xAA, 0xBB };
            replies.Enqueue(WithCrc(0x11, 48));
            replies.Enqueue(WithCrc(0x11, 48 | 0x80, 17));
            ModbusSerialMaster master = Master();

            master.ConfigDataPacket(17, 3, packet);
            SlaveException refused = Assert.Throws<SlaveException>(() => master.ConfigDataPacket(17, 4, packet));

            Assert.Equal(WithCrc(0x11, 48, 0x00, 0x03, 0, 0, 0, 0, 0xAA, 0xBB), sent[0]);
            Assert.Equal(17, refused.SlaveExceptionCode);
        }

        [Fact]
        public void AReplyWithABadCrcThrowsIOException()
        {
            byte[] reply = WithCrc(0x11, 0x03, 0x02, 0x00, 0x07);
            reply[reply.Length - 1] ^= 0xFF;
            replies.Enqueue(reply);

            Assert.Throws<IOException>(() => Master().ReadHoldingRegisters(17, 0, 1));
        }
    }
}
