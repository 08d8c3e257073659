/*
 * Serialises SyreDor protocol-3 packets to frames and reads them back. The first test traces one
 * blockware write field by field. The second finds every PacketBase class by reflection and checks
 * that ToByteArray, FromByteArray and the static CreateFromByteArray agree. The last checks that a
 * short frame is refused.
 */
using System;
using System.Linq;
using SolreNia;
using V3 = SolreNia.SyreDorStructuresV3;

namespace VelvaVio.Tests.SolreNia
{
    public class SyreDorPacketTests
    {
        [Fact]
        public void BlockwareWriteTravelsInA64ByteFrameAndReadsBack()
        {
            var write = new V3.tsSyreDorWriteFSC2Blockware { Area = (byte)teFSCBBlockwareArea.eAreaModbusRegisters, NumItems = 4, Offset = 0x0102 };
            write.Bytes[0] = 0xAA;
            var packet = new V3.tsSyreDorPacket
            {
                PacketType = teSyreDorPacketTypes.eSyreDorFSC2WriteBlockware,
                ProtocolVersion = V3.SYREDOR_PROTOCOL_VERSION,
                Data = write.ToByteArray(),
                CRC = 0xBEEF,
            };

            byte[] frame = packet.ToByteArray();

            Assert.Equal(64, frame.Length);
            // Byte 0 is the packet type (31) and byte 1 the protocol version (3). The data
            // follows: area 3, 4 items, offset 0x0102 low byte first, then the first data byte
            // 0xAA.
            Assert.Equal(new byte[] { 31, 3, 3, 4, 0x02, 0x01, 0xAA }, frame.Take(7));
            // The last two bytes hold 0xBEEF low byte first, so ToByteArray writes the CRC field
            // as given and does not compute one.
            Assert.Equal(new byte[] { 0xEF, 0xBE }, frame.Skip(62));
            var back = V3.tsSyreDorPacket.CreateFromByteArray(frame);
            var read = V3.tsSyreDorWriteFSC2Blockware.CreateFromByteArray(back.Data);
            Assert.Equal(teSyreDorPacketTypes.eSyreDorFSC2WriteBlockware, back.PacketType);
            Assert.Equal(0xBEEF, back.CRC);
            Assert.Equal((0x0102, 4, 0xAA), (read.Offset, read.NumItems, read.Bytes[0]));
        }

        // Every packet's writer and its two readers (FromByteArray, CreateFromByteArray) must agree
        // field for field: read a patterned buffer, write it out again, get the same bytes.
        [Fact]
        public void EveryPacketWritesBackTheBytesItRead()
        {
            // Each byte is (i*7+3) mod 251, and since 7 and 251 share no factor, no value repeats
            // within 251 bytes. A field read from a shifted offset therefore shows up as a
            // mismatch.
            byte[] pattern = Enumerable.Range(0, 8192).Select(i => (byte)((i * 7 + 3) % 251)).ToArray();
            var types = typeof(PacketBase).Assembly.GetTypes()
                .Where(t => typeof(PacketBase).IsAssignableFrom(t) && t.IsClass).ToList();
            Assert.NotEmpty(types);
            foreach (var type in types)
            {
                // Each packet class needs a parameterless constructor and a static
                // CreateFromByteArray(byte[]); without either one this loop throws and the test
                // fails.
                var packet = (PacketBase)Activator.CreateInstance(type);
                packet.FromByteArray(pattern);
                byte[] written = packet.ToByteArray();
                var created = (PacketBase)type.GetMethod("CreateFromByteArray", new[] { typeof(byte[]) }).Invoke(null, new object[] { pattern });

                // Only as many pattern bytes as the packet writes are compared.
                Assert.True(written.SequenceEqual(pattern.Take(written.Length)), type.FullName + " FromByteArray");
                Assert.True(created.ToByteArray().SequenceEqual(written), type.FullName + " CreateFromByteArray");
            }
        }

        [Fact]
        public void ShortFrameIsRefused()
        {
            // Ten bytes is shorter than the 64-byte frame. ThrowsAny accepts ArgumentException or
            // any subclass of it.
            Assert.ThrowsAny<ArgumentException>(() => V3.tsSyreDorPacket.CreateFromByteArray(new byte[10]));
        }
    }
}
