/*
 * An unsigned 16-bit value in one register.
 */
namespace ProtocolHelper.DataFieldTypes
{
    public class UInt16DataField : DataFieldBase<ushort>
    {
        /// <summary>
        /// True means the register's high byte comes first, the order each Modbus word travels in;
        /// false means the low byte comes first.
        /// </summary>
        readonly bool _highByteFirst;

        public UInt16DataField(bool highByteFirst)
        {
            _highByteFirst = highByteFirst;
        }

        public override byte[] AsBytes()
        {
            // For 0x1234, high byte first gives 12 34, otherwise 34 12.
            return _highByteFirst ? new byte[] { (byte)(Value >> 8), (byte)Value }
                                  : new byte[] { (byte)Value, (byte)(Value >> 8) };
        }

        public override void UnPack(byte[] buf, ref uint idx)
        {
            Value = _highByteFirst ? (ushort)((buf[idx] << 8) | buf[idx + 1])
                                   : (ushort)((buf[idx + 1] << 8) | buf[idx]);
            // Moves idx past the two consumed bytes, so the next field in the same buffer starts
            // where this one ends.
            idx += 2;
        }
    }
}
