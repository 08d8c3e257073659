// The CRC that ends every Modbus RTU frame, as the serial master (ModbusSerialMaster) sends and checks it.
namespace Modbus.Util
{
    internal static class ModbusCrc
    {
        /// <summary>
        /// CRC-16/MODBUS of the first count bytes (polynomial 0xA001 reflected, start 0xFFFF). A
        /// frame carries it low byte first.
        /// </summary>
        public static ushort Calculate(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
