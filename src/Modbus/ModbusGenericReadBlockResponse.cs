/*
 * The reply to a ReadHoldingRegistersQuery of count registers.
 */
using System;

namespace Modbus
{
    public class ModbusGenericReadBlockResponse : ModbusRtuResponse
    {
        public ModbusGenericReadBlockResponse(ushort count)
        {
            Bytes = new byte[count * 2];
        }

        /// <summary>
        /// The registers' data bytes, high byte first; zero until a reply came.
        /// </summary>
        public byte[] Bytes { get; private set; }

        public override void Decode(byte[] frame)
        {
            base.Decode(frame);
            Array.Copy(frame, 3, Bytes, 0, Math.Min(frame[2], Bytes.Length));
        }
    }
}
