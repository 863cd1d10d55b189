/*
 * A Modbus RTU request frame: the sensor's address, the function code, the data and the CRC-16,
 * low byte first.
 */
using System.Collections.Generic;

namespace Modbus
{
    public abstract class ModbusRtuQuery
    {
        readonly byte[] _frame;

        protected ModbusRtuQuery(byte address, byte function, params byte[] data)
        {
            List<byte> frame = new List<byte> { address, function };
            frame.AddRange(data);
            ushort crc = Crc16(frame.ToArray(), frame.Count);
            frame.Add((byte)crc);
            frame.Add((byte)(crc >> 8));
            _frame = frame.ToArray();
        }

        public byte Address
        {
            get { return _frame[0]; }
        }

        public byte[] AsBytes()
        {
            return (byte[])_frame.Clone();
        }

        /// <summary>
        /// The Modbus CRC-16 (polynomial 0xA001 reflected, starting at 0xFFFF) of the first count
        /// bytes of buf.
        /// </summary>
        public static ushort Crc16(byte[] buf, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= buf[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }

        protected static byte[] Words(params ushort[] words)
        {
            List<byte> bytes = new List<byte>();
            foreach (ushort w in words)
            {
                bytes.Add((byte)(w >> 8));
                bytes.Add((byte)w);
            }
            return bytes.ToArray();
        }
    }
}
