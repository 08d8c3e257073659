/*
 * Finds an attached device over USB, opens a Modbus ASCII channel on it and reads its identity
 * registers into properties. CreateAsync is the only way to get an instance. It calls RequeryPorts
 * to choose Port, builds the static Protocol on that port, closes the port again and then reads
 * the registers through Serial.RunIO. Protocol is static, so all instances share the channel built
 * by the latest CreateAsync call. IsValid tells callers whether every register read succeeded, and
 * the other identity properties only mean something when it is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BelviLia;
using USBSerial;

namespace VelvaVio.NewFileStructure.Connections
{
    public class FSC1Connection
    {
        /// <summary>
        /// Custom Modbus function codes 46 to 79. Each Send member has a Receive member for the
        /// same data area, and the last two write single parameters.
        /// </summary>
        public enum ModbusCustomFunction
        {
            ExitConfigMode = 46,
            EnterConfigMode = 47,

            SendConfigInfo = 48,
            SendBlockwareName = 49,
            SendBlockInfo = 50,
            SendModbusRegisters = 51,
            SendModbusCoils = 52,
            SendAnalogRetentive = 53,
            SendDiscreteRetentive = 54,
            SendInputConnections = 55,
            SendAnalogRetentiveVolatile = 56,
            SendDiscreteRetentiveVolatile = 57,

            ReceiveConfigInfo = 58,
            ReceiveBlockwareName = 59,
            ReceiveBlockInfo = 60,
            ReceiveModbusRegisters = 61,
            ReceiveModbusCoils = 62,
            ReceiveAnalogRetentive = 63,
            ReceiveDiscreteRetentive = 64,
            ReceiveInputConnections = 65,
            ReceiveAnalogRetentiveVolatile = 66,
            ReceiveDiscreteRetentiveVolatile = 67,
            ReceiveAnalogBroadcastList = 68,
            ReceiveDiscreteBroadcastList = 69,
            ReceiveRemoteAnalogNodeStartOffsets = 70,
            ReceiveRemoteDiscreteNodeStartOffsets = 71,
            ReceiveSystemParameters = 72,

            SendAnalogBroadcastList = 73,
            SendDiscreteBroadcastList = 74,
            SendRemoteAnalogNodeStartOffsets = 75,
            SendRemoteDiscreteNodeStartOffsets = 76,
            SendSystemParameters = 77,

            WriteParamReg = 78,
            WriteParamCoil = 79,
        }

        /// <summary>
        /// Register addresses that GetConnectionInfoAsync reads one at a time. Most lie in 49501 to
        /// 49509, but NodeNumber, SDCardPresent and BlockListCRC lie elsewhere.
        /// </summary>
        public enum ModbusAddress
        {
            FirmwareMajorVersion = 49501,
            FirmwareMinorVersion = 49502,
            BlockwareMajorVersion = 49503,
            BlockwareMinorVersion = 49504,
            ProductID = 49505,
            PCProtocolVersion = 49507,
            MemoryMapVersion = 49508,
            NodeNetVersion = 49509,
            NodeNumber = 49078,
            SDCardPresent = 49711,
            BlockListCRC = 49610,
        }

        private const int _BAUDRate = 9600;

        /// <summary>
        /// Identifier that PhysicalConnectionExists passes to Serial.PortExists.
        /// </summary>
        public static string PID => "B111";

        /// <summary>
        /// RequeryPorts copies this into the static UsbCsWrapper.Timeout before it constructs the
        /// port object.
        /// </summary>
        public int PacketTimeout => 2000;

        /// <summary>
        /// Set only in CreateAsync, where it wraps the Port of the instance being created;
        /// GetConnectionInfoAsync uses it for every register read.
        /// </summary>
        public static ModbusAscii Protocol { get; private set; }

        public int NodeNumber { get; private set; }

        public int NodeNetVersion { get; private set; }

        public int ProtocolVersion { get; private set; }

        public int ProductID { get; private set; }

        public int MemoryMapVersion { get; private set; }

        public bool IsSDCardPresent { get; private set; }

        public ushort BlockListCRC { get; private set; }

        public (int Major, int Minor) FirmwareVersion { get; private set; }
        public (int Major, int Minor) BlockwareVersion { get; private set; }
        public bool IsValid { get; private set; }
        public List<string> SerialPortUSBNs { get; private set; }
        public FSCSerial Port { get; private set; }

        private FSC1Connection()
        {
        }

        /// <summary>
        /// Any exception is caught and the connection is returned as it stands. IsValid is assigned
        /// last, so it stays false on any failure, and Port is null if no device was listed.
        /// Callers must check IsValid rather than expect an exception.
        /// </summary>
        public static async Task<FSC1Connection> CreateAsync()
        {
            var connection = new FSC1Connection();

            try
            {
                await connection.RequeryPorts();
                Protocol = new ModbusAscii(connection.Port);
                // The constructor opens the port; it is closed again because every transfer opens
                // it through Serial.RunIO, and the device can't be opened twice.
                connection.Port.ClosePort();
                connection.IsValid = await connection.GetConnectionInfoAsync();
                return connection;
            }
            catch
            {
                return connection;
            }
        }

        /// <summary>
        /// Only checks that a port for PID is present; it opens nothing and sets no state.
        /// </summary>
        public static bool PhysicalConnectionExists() => Serial.PortExists(PID);

        /// <summary>
        /// All reads run as one unit inside Serial.RunIO on Port, with isBlocking passed along. The
        /// first failing read returns false, keeping the properties already read and leaving the
        /// rest unchanged.
        /// </summary>
        private async Task<bool> GetConnectionInfoAsync(bool isBlocking = false) => await Serial.RunIO(async () =>
        {
            try
            {
                // Takes index 1 of the register's bytes in host order. On a little-endian host
                // that is the high byte, so a register value of 0x0305 gives node number 3.
                NodeNumber = BitConverter.GetBytes(Protocol.ReadRegister((int) ModbusAddress.NodeNumber))[1];
                NodeNetVersion = Protocol.ReadRegister((int) ModbusAddress.NodeNetVersion);
                ProtocolVersion = Protocol.ReadRegister((int) ModbusAddress.PCProtocolVersion);
                ProductID = Protocol.ReadRegister((int) ModbusAddress.ProductID);
                MemoryMapVersion = Protocol.ReadRegister((int) ModbusAddress.MemoryMapVersion);
                // Any value other than exactly 1 counts as no card.
                IsSDCardPresent = Protocol.ReadRegister((int) ModbusAddress.SDCardPresent) == 1;
                BlockListCRC = Protocol.ReadRegister((int) ModbusAddress.BlockListCRC);
                FirmwareVersion =
                (
                    Major: (int) Protocol.ReadRegister((int)ModbusAddress.FirmwareMajorVersion),
                    Minor: (int) Protocol.ReadRegister((int)ModbusAddress.FirmwareMinorVersion)
                );
                BlockwareVersion =
                (
                    Major: (int)Protocol.ReadRegister((int)ModbusAddress.BlockwareMajorVersion),
                    Minor: (int)Protocol.ReadRegister((int)ModbusAddress.BlockwareMinorVersion)
                );
                return await Task.FromResult(true);
            }
            catch (System.Exception)
            {
                return await Task.FromResult(false);
            }
        }, Port, isBlocking);

        /// <summary>
        /// Runs on a worker thread and resets Port to null first, so a failed or empty listing
        /// leaves no device chosen; exceptions are swallowed.
        /// </summary>
        private async Task RequeryPorts(bool isBlocking = false) => await Task.Run(() =>
        {
            try
            {
                SerialPortUSBNs?.Clear();
                Port = null;

                SerialPortUSBNs = UsbCsWrapper.ListAttachedFSCsByUSBSN().ToList();
                // FirstOrDefault gives null when no device is attached, which skips port creation
                // below.
                var pickedPortUSBN = SerialPortUSBNs.FirstOrDefault();

                UsbCsWrapper.Timeout = PacketTimeout;
                if (pickedPortUSBN != null)
                {
                    Port = new UsbCsWrapper(pickedPortUSBN);
                }
            }
            catch (System.Exception) { }
        });
    }
}
