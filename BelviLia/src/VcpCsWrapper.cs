using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;

namespace BelviLia
{
    public class VcpCsWrapper : FSCSerial
    {
        //For a virtual COM-port
        private SerialPort m_serialPort;
        private string PortName;
        /// <summary>
        /// The port is only stored here; nothing is opened until OpenPort.
        /// </summary>
        public VcpCsWrapper(string Port)
        {
            PortName = Port;
        }
        public void OpenPort()
        {
            // Every call creates a new SerialPort without closing the previous one.
            m_serialPort = new SerialPort(PortName);

            //The default settings for this VI.
            m_serialPort.BaudRate = 38400;
            m_serialPort.Parity = Parity.None;
            //Note that this is different than what is shown in the device menu, but necessary.  
            m_serialPort.DataBits = 7;
            m_serialPort.StopBits = StopBits.One;
            m_serialPort.Handshake = Handshake.RequestToSend;

            // Set a read timeout of 30 seconds
            m_serialPort.ReadTimeout = 30000;
            // Writes time out after half a second, far sooner than reads.
            m_serialPort.WriteTimeout = 500;
            m_serialPort.Open();
        }
        public void ClosePort()
        {
            m_serialPort.Close();
        }
        public uint WriteToPort(byte[] yOut)
        {
            m_serialPort.Write(yOut, 0, yOut.Length);

            return (uint)yOut.Length;
        }
        public byte[] ReadFromPort()
        {
            List<byte> yIn = new List<byte>();
            byte c = 0;
            // Reads until a line feed (10), which is included in the result. A TimeoutException
            // ends the read and the bytes gathered so far are lost.
            while (c != 10)
            {
                // the port will timeout after 30 seconds
                c = (byte)m_serialPort.ReadByte();
                yIn.Add(c);
            }
            return yIn.ToArray();
        }

        /// <summary>
        /// This method is identical to ReadFromPort.
        /// </summary>
        public byte[] ReadAllFromPort()
        {
            //Reads from port until line feed. This makes the VI not wait or the 30 second timeout specified above.
            List<byte> yIn = new List<byte>();
            byte c = 0;
            while (c != 10)
            {
                // the port will timeout after 30 seconds
                c = (byte)m_serialPort.ReadByte();
                yIn.Add(c);
            }

            return yIn.ToArray();
        }
    }
}
