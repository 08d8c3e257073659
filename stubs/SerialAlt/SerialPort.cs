// Stand-in for the outside SerialAlt library (not in the tree, not served by NuGet): a serial port
// with Send/Recv/Fault as SolreNia, VelvaVio and the Modbus stand-in call them, over
// System.IO.Ports.SerialPort (115200 baud, 8 data bits, no parity, one stop bit).
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace SerialAlt
{
    public class SerialPort : SerialComm
    {
        /// <summary>
        /// Once a reply has begun, this long a silence ends it.
        /// </summary>
        private const int ReplyGapMs = 50;

        private readonly SerialCnfg cnfg;
        private System.IO.Ports.SerialPort port;

        public SerialPort(SerialCnfg cnfg)
        {
            this.cnfg = cnfg;
        }

        public override bool IsOpen
        {
            get { return port != null && port.IsOpen; }
        }

        /// <summary>
        /// Throws when the port can't be opened (missing or in use).
        /// </summary>
        public void Open()
        {
            if (IsOpen)
            {
                return;
            }
            port = new System.IO.Ports.SerialPort(cnfg.PortName, 115200, Parity.None, 8, StopBits.One);
            port.Open();
            Fault = "";
        }

        public void Close()
        {
            if (port != null)
            {
                port.Close();
                port = null;
            }
        }

        /// <summary>
        /// Drops whatever waits to be read or written; does nothing on a closed port.
        /// </summary>
        public void Flush()
        {
            if (IsOpen)
            {
                port.DiscardInBuffer();
                port.DiscardOutBuffer();
            }
        }

        public void Send(byte[] data)
        {
            Fault = "";
            try
            {
                if (!IsOpen)
                {
                    throw new InvalidOperationException("Port " + cnfg.PortName + " is not open");
                }
                port.WriteTimeout = Timeout(cnfg.TxTmoConst, cnfg.TxTmoMulti, data.Length);
                port.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                Fault = ex.Message;
            }
        }

        /// <summary>
        /// Reads one reply: waits for its first byte, then takes bytes until the line stays quiet for
        /// ReplyGapMs or the receive time runs out. With RxTmoMulti UInt32.MaxValue it returns the
        /// first bytes that arrive and waits RxTmoConst for them. No byte in time gives an empty
        /// array and a Fault.
        /// </summary>
        public void Recv(out byte[] data)
        {
            Fault = "";
            var reply = new List<byte>();
            try
            {
                if (!IsOpen)
                {
                    throw new InvalidOperationException("Port " + cnfg.PortName + " is not open");
                }
                DateTime start = DateTime.UtcNow;
                byte[] buffer = new byte[256];
                while (true)
                {
                    int limit = Timeout(cnfg.RxTmoConst, cnfg.RxTmoMulti == uint.MaxValue ? 0 : cnfg.RxTmoMulti, reply.Count + 1);
                    int left = limit == System.IO.Ports.SerialPort.InfiniteTimeout
                        ? int.MaxValue : limit - (int)(DateTime.UtcNow - start).TotalMilliseconds;
                    if (reply.Count > 0)
                    {
                        left = cnfg.RxTmoMulti == uint.MaxValue ? 0 : Math.Min(left, ReplyGapMs);
                    }
                    if (left <= 0)
                    {
                        break;
                    }
                    port.ReadTimeout = left == int.MaxValue ? System.IO.Ports.SerialPort.InfiniteTimeout : left;
                    int count;
                    try
                    {
                        count = port.Read(buffer, 0, buffer.Length);
                    }
                    catch (TimeoutException)
                    {
                        break;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        reply.Add(buffer[i]);
                    }
                }
                if (reply.Count == 0)
                {
                    Fault = "No reply on " + cnfg.PortName;
                }
            }
            catch (Exception ex)
            {
                Fault = ex.Message;
            }
            data = reply.ToArray();
        }

        /// <summary>
        /// Const + Multi * bytes in milliseconds; past int.MaxValue, no limit.
        /// </summary>
        private static int Timeout(uint constant, uint multi, int bytes)
        {
            long ms = constant + (long)multi * bytes;
            return ms >= int.MaxValue ? System.IO.Ports.SerialPort.InfiniteTimeout : (int)ms;
        }
    }
}
