/*
 * Builds an FCP request the way the FSCB code does and decodes a hand-laid system-info reply. Both
 * tests check the packet layout: type, protocol version, data, then a CRC over the first 62 bytes.
 */
using System;
using System.Linq;
using BelviLia;
using LinqExtensions;
using VelvaVio.NewFileStructure.Communication.Protocols.FCP;
using static VelvaVio.NewFileStructure.Communication.Protocols.FCP.FCPVersion1;

namespace VelvaVio.Tests.FSC
{
    /// <summary>
    /// FSCB read/write and live values: the FCP packets FSCBConnection and FSCBController put on the
    /// COM port and read back, built the way they build them.
    /// </summary>
    public class FCPPacketTests
    {
        [Fact]
        public void RequestIsTypeVersionDataAndCrcOverTheFirst62Bytes()
        {
            Packet request = Packet.Create();
            request.PacketType = PacketTypes.FSCBWriteBlockware;
            request.ProtocolVersion = 3;
            Commands.WriteFSCBlockware write = Commands.WriteFSCBlockware.Create();
            write.Area = (byte)FSCBBlockwareArea.ModbusRegisters;
            write.NumItems = 28;
            write.Offset = 84;
            write.Bytes[0] = 0xAB;
            byte[] command = write.ToBytes();
            Buffer.BlockCopy(command, 0, request.Data, 0, command.Length);
            // The CRC covers bytes 0 to 61 of the serialised packet, because the last two bytes
            // hold the CRC itself.
            request.CRC = CRC16.CRCrev16(request.ToBytes().Take(62).ToArray());

            byte[] wire = request.ToBytes();

            Assert.Equal(PacketLength, wire.Length);
            Assert.Equal(request.Data.Length, command.Length);
            // After one byte for the area and one for the item count, offset 84 takes two
            // little-endian bytes, 84 then 0, and the data starts at byte 6.
            Assert.Equal(new byte[] { (byte)PacketTypes.FSCBWriteBlockware, 3, (byte)FSCBBlockwareArea.ModbusRegisters, 28, 84, 0, 0xAB },
                wire.Take(7));
            Assert.Equal(BitConverter.GetBytes(CRC16.CRCrev16(wire.Take(62).ToArray())), wire.Skip(62));
        }

        [Fact]
        public void SystemInfoReplyGivesTheNodeAndItsBlockListCrc()
        {
            byte[] wire = new byte[PacketLength];
            wire[0] = (byte)PacketTypes.FSCBReadSystemInfoResponsePacket;
            wire[1] = 3;
            // The data starts at byte 2, and the fields are little-endian, so 0x34 followed by
            // 0x12 reads as BlockListCRC 0x1234.
            new byte[] { 4, 1, 1, 0, 0x34, 0x12, 5, 0, 1, 0 }.CopyTo(wire, 2);

            // The frame is read into a Packet first, and then only its Data is read into the reply
            // struct.
            Responses.FSCBReadSystemInfoResponse info = wire.ToStrucure<Packet>().Data.ToStrucure<Responses.FSCBReadSystemInfoResponse>();

            Assert.Equal(new[] { 4, 1, 0x1234, 5, 1 }, new int[] { info.NodeNumber, info.BlockwareMemoryMapVersion, info.BlockListCRC, info.FSC1FirmwareMajorVersion, info.BlockwareMajorVersion });
        }
    }
}
