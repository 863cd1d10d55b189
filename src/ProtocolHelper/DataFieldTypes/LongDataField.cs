/*
 * An unsigned 32-bit value in two registers, in the given word order.
 */
namespace ProtocolHelper.DataFieldTypes
{
    public class LongDataField : DataFieldBase<uint>
    {
        readonly Int32ByteOrder _order;

        public LongDataField(Int32ByteOrder order)
        {
            _order = order;
        }

        public override byte[] AsBytes()
        {
            return Pack(Value, _order);
        }

        public override void UnPack(byte[] buf, ref uint idx)
        {
            Value = UnPack(buf, ref idx, _order);
        }

        /// <summary>
        /// Splits value into a high and a low word, each written high byte first; WORD_SWAPPED
        /// changes only which word leads.
        /// </summary>
        internal static byte[] Pack(uint value, Int32ByteOrder order)
        {
            ushort high = (ushort)(value >> 16),
                   low = (ushort)value;
            if (order == Int32ByteOrder.WORD_SWAPPED)
            {
                ushort word = high;
                high = low;
                low = word;
            }
            // For 0x12345678, MSW_LSW gives 12 34 56 78 and WORD_SWAPPED gives 56 78 12 34.
            return new byte[] { (byte)(high >> 8), (byte)high, (byte)(low >> 8), (byte)low };
        }

        /// <summary>
        /// Reads four bytes from idx, so a buf shorter than idx + 4 throws
        /// IndexOutOfRangeException; idx advances by 4 so fields can be read one after another.
        /// </summary>
        internal static uint UnPack(byte[] buf, ref uint idx, Int32ByteOrder order)
        {
            uint first = (uint)((buf[idx] << 8) | buf[idx + 1]),
                 second = (uint)((buf[idx + 2] << 8) | buf[idx + 3]);
            idx += 4;
            // Undoes Pack: 56 78 12 34 read as WORD_SWAPPED gives 0x12345678 again.
            return order == Int32ByteOrder.WORD_SWAPPED ? (second << 16) | first : (first << 16) | second;
        }
    }
}
