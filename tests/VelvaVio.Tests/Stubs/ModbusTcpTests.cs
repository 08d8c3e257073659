using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ModbusTCP;

namespace VelvaVio.Tests.Stubs
{
    /// <summary>
    /// The TCP master against a slave the test plays on a loopback listener: it answers each request
    /// frame with what reply gives.
    /// </summary>
    public class ModbusTcpTests
    {
        private static (Master master, Task slave) Connect(Func<byte[], byte[]> reply, int requests = 1)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task slave = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    for (int i = 0; i < requests; i++)
                    {
                        byte[] head = Read(stream, 7);
                        byte[] request = head.Concat(Read(stream, (head[4] << 8 | head[5]) - 1)).ToArray();
                        byte[] answer = reply(request);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                listener.Stop();
            });
            Master master = new Master("127.0.0.1", (ushort)((IPEndPoint)listener.LocalEndpoint).Port);
            return (master, slave);
        }

        private static byte[] Read(NetworkStream stream, int count)
        {
            byte[] data = new byte[count];
            for (int got = 0; got < count; )
            {
                got += stream.Read(data, got, count - got);
            }
            return data;
        }

        /// <summary>
        /// A reply frame to request: its transaction id and unit, then pdu.
        /// </summary>
        private static byte[] Answer(byte[] request, params byte[] pdu)
        {
            return new byte[] { request[0], request[1], 0, 0, 0, (byte)(pdu.Length + 1), request[6] }.Concat(pdu).ToArray();
        }

        [Fact]
        public async Task ReadHoldingRegisterSendsAnMbapFrameAndReturnsTheRegisterBytes()
        {
            byte[] request = null;
            var (master, slave) = Connect(r => { request = r; return Answer(r, 3, 2, 0x01, 0x2C); });
            byte[] values = null;

            master.ReadHoldingRegister(1, 17, 0x0102, 1, ref values);
            await slave;

            Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 6, 17, 3, 0x01, 0x02, 0, 1 }, request);
            Assert.Equal(new byte[] { 0x01, 0x2C }, values);
        }

        [Fact]
        public async Task ReadCoilsWithoutABufferAnswersThroughOnResponseData()
        {
            var (master, slave) = Connect(r => Answer(r, 1, 1, 1));
            ushort gotId = 0;
            byte[] gotValues = null;
            master.OnResponseData += (id, unit, function, values) => { gotId = id; gotValues = values; };

            master.ReadCoils(7, 17, 5, 1);
            await slave;

            Assert.Equal(7, gotId);
            Assert.Equal(new byte[] { 1 }, gotValues);
        }

        [Fact]
        public async Task ConfigDataPacketSendsBlockOffsetAndDataAndKeepsTheWholeReply()
        {
            byte[] request = null;
            var (master, slave) = Connect(r => { request = r; return Answer(r, 48); });
            byte[] result = null;

            master.ConfigDataPacket(0, 0x11, ref result, 4000, new byte[] { 9, 8 }, 1);
            await slave;

            Assert.Equal(new byte[] { 48, 0, 1, 0, 0, 0x0F, 0xA0, 9, 8 }, request.Skip(7).ToArray());
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 2, 0x11, 48 }, result);
        }

        [Fact]
        public async Task AnExceptionReplyGoesToOnExceptionAndLeavesNoResult()
        {
            var (master, slave) = Connect(r => Answer(r, 48 | 0x80, 16));
            byte gotException = 0;
            master.OnException += (id, unit, function, exception) => gotException = exception;
            byte[] result = new byte[0];

            master.ConfigDataPacket(0, 0x11, ref result, 0, new byte[] { 1 }, 0);
            await slave;

            Assert.Equal(16, gotException);
            Assert.Null(result);
        }

        [Fact]
        public void WithoutASlaveTheMasterStaysUnconnectedAndReportsNotConnected()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Master master = new Master("127.0.0.1", port);
            byte gotException = 0;
            master.OnException += (id, unit, function, exception) => gotException = exception;
            byte[] values = null;

            master.ReadCoils(0, 17, 0, 1, ref values);

            Assert.False(master.connected);
            Assert.Equal(Master.excExceptionNotConnected, gotException);
            Assert.Null(values);
        }
    }
}
