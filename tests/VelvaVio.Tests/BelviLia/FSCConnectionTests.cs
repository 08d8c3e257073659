/*
 * Builds an FSCConnection over a simulated Modbus ASCII controller and checks three things: the
 * identity it reads during construction, that a failed read closes the port and rethrows, and that
 * an environment read through the connection shares its definition.
 */
using System.Collections.Generic;
using BelviLia;

namespace VelvaVio.Tests.BelviLiaTests
{
    [Collection("BelviLia ItemDefs")]
    public class FSCConnectionTests
    {
        /// <summary>
        /// Ensure does nothing itself, but calling it runs ItemDefFiles' static constructor, which
        /// writes the fixture files once.
        /// </summary>
        public FSCConnectionTests() { ItemDefFiles.Ensure(); }

        /// <summary>
        /// Holding registers keyed by 4xxxx address. The value 0x0A03 gives node 10, its high byte
        /// 0x0A. Register 49503 names blockware 91, so the fixture definition is loaded. Register
        /// 40005 answers ReadReg(5).
        /// </summary>
        static ModbusPeer Controller()
        {
            return ModbusPeer.Registers(new Dictionary<int, ushort>
            {
                { 49078, 0x0A03 }, { 49610, 0xBEEF }, { 49503, ItemDefFiles.Blockware }, { 49507, 1 },
                { 49505, 31 }, { 49508, 1 }, { 49501, 3 }, { 49502, 2 }, { 40005, 500 },
            });
        }

        [Fact]
        public void ConnectionReadsTheControllersIdentity()
        {
            FSCConnection conn = new FSCConnection(new ModbusAscii(Controller()));

            Assert.Equal(10, conn.NodeNumber);
            Assert.Equal(0xBEEF, conn.BlockListCRC);
            Assert.Equal(ItemDefFiles.Blockware, conn.ItemDef.Version);
            Assert.Equal(31, conn.productID);
            Assert.Equal(1, conn.MemMap);
            Assert.Equal((3, 2), (conn.FirmVer, conn.FirmVerMin));
            Assert.False(conn.isClosed);
            Assert.Equal(500, conn.ReadReg(5));
        }

        [Fact]
        public void FailedIdentityReadClosesThePortAndRethrows()
        {
            // 0x83 is function 3 with the Modbus exception bit set, so every request fails.
            ModbusPeer peer = new ModbusPeer { Reply = pdu => new byte[] { 0x83, 4 } };

            Assert.Throws<ModBusException>(() => new FSCConnection(new ModbusAscii(peer)));
            Assert.Equal(1, peer.Closes);
        }

        [Fact]
        public void EnvironmentReadFromTheControllerUsesItsDefinition()
        {
            FSCConnection conn = new FSCConnection(new ModbusAscii(Controller()));

            FSCItemEnvironment env = FSCOp.ReadEnvironmentFromFSC(new string[0], conn, FSCOp.NullProgressCallback);

            Assert.Same(conn.ItemDef, env.ItemDef);
        }
    }
}
