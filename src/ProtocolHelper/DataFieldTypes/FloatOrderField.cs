/*
 * An IEEE-754 single in two registers, in the given word order.
 */
using System;

namespace ProtocolHelper.DataFieldTypes
{
    public class FloatOrderField : DataFieldBase<float>
    {
        readonly Int32ByteOrder _order;

        public FloatOrderField(Int32ByteOrder order)
        {
            _order = order;
        }

        public override byte[] AsBytes()
        {
            // Reinterprets the float's bits as a uint before packing, so 1.0f (0x3F800000) travels
            // as 3F 80 00 00 in MSW_LSW order, or 00 00 3F 80 when word swapped.
            return LongDataField.Pack(BitConverter.ToUInt32(BitConverter.GetBytes(Value), 0), _order);
        }

        public override void UnPack(byte[] buf, ref uint idx)
        {
            // Undoes AsBytes: the four bytes become a uint whose bits are read back as the float,
            // and idx moves past them.
            Value = BitConverter.ToSingle(BitConverter.GetBytes(LongDataField.UnPack(buf, ref idx, _order)), 0);
        }
    }
}
