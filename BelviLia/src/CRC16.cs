namespace BelviLia
{
    /// <summary>
    /// Reversed (reflected) CRC-16: polynomial 0x8005 reflected to 0xA001, register preset to
    /// 0xFFFF, bits taken low first, no final XOR (the CRC of Modbus RTU). A running CRC starts at
    /// 0xFFFF, as the config image's BlockDataCRC does, so CRCrev16 of no bytes is 0xFFFF.
    /// </summary>
    public static class CRC16
    {
        private const ushort Polynomial = 0xA001;
        private const ushort Preset = 0xFFFF;

        public static ushort CRCrev16(byte[] data)
        {
            ushort crc = Preset;
            foreach (byte b in data)
                crc = Accum(b, crc);
            return crc;
        }

        /// <summary>
        /// Folds a 16-bit value into a running CRC, low byte first, so that
        /// CRC16revAccum(v, CRCrev16(a)) equals CRCrev16 of a followed by v's two bytes.
        /// </summary>
        public static ushort CRC16revAccum(ushort value, ushort crc)
        {
            return Accum((byte)(value >> 8), Accum((byte)(value & 0xFF), crc));
        }

        private static ushort Accum(byte b, ushort crc)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
                crc = (ushort)(((crc & 1) != 0) ? ((crc >> 1) ^ Polynomial) : (crc >> 1));
            return crc;
        }
    }
}
