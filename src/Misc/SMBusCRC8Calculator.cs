using System.Collections.Generic;

namespace EVTARIX.Misc
{
    /// <summary>
    /// SMBus PEC CRC-8: polynomial x^8+x^2+x+1 (0x07), initial value 0, no reflection and no
    /// final xor, so ASCII "123456789" gives 0xF4.
    /// </summary>
    public class SMBusCRC8Calculator
    {
        private byte _Value = 0;

        /// <summary>
        /// CRC of every byte passed to Crc so far.
        /// </summary>
        public byte Value
        {
            get { return _Value; }
        }

        /// <summary>
        /// Adds data[offset..offset+length-1] to the running CRC.
        /// </summary>
        public void Crc(IList<byte> data, int offset, int length)
        {
            for (int i = offset; i < offset + length; i++)
            {
                _Value ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    _Value = (byte)((_Value & 0x80) != 0 ? (_Value << 1) ^ 0x07 : _Value << 1);
            }
        }
    }
}
