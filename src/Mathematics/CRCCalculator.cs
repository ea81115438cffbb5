namespace Alrinor.Scanning.Mathematics
{
    /// <summary>
    /// Checksums of the P20 line protection header.
    /// Crc8: polynomial 0x07 (x^8+x^2+x+1), initial value 0, not reflected, no final XOR (CRC-8/SMBUS).
    /// Crc32: polynomial 0x04C11DB7 reflected (0xEDB88320), initial value and final XOR 0xFFFFFFFF (CRC-32 of IEEE 802.3 / zlib).
    /// </summary>
    internal static class CRCCalculator
    {
        private static readonly uint[] crc32Table = BuildCrc32Table();

        private static uint[] BuildCrc32Table()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (0 != (c & 1)) ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        public static byte Crc8(byte[] buf, int offset, int count)
        {
            byte crc = 0;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= buf[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (byte)((0 != (crc & 0x80)) ? (crc << 1) ^ 0x07 : crc << 1);
                }
            }
            return crc;
        }

        public static uint Crc32(byte[] buf, int offset, int count)
        {
            uint crc = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++)
            {
                crc = crc32Table[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
