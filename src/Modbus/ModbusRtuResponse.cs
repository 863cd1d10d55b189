/*
 * A reply frame, as the transport received it once its address and CRC were checked.
 */
namespace Modbus
{
    public class ModbusRtuResponse
    {
        protected byte[] _frame = new byte[0];

        public virtual void Decode(byte[] frame)
        {
            _frame = frame;
        }

        /// <summary>
        /// The whole reply frame: address, function, data and CRC.
        /// </summary>
        public byte[] AsBytes()
        {
            return _frame;
        }
    }
}
