/*
 * A value that is packed into, and unpacked from, the data bytes of a Modbus frame.
 */
namespace ProtocolHelper.DataFieldTypes
{
    public abstract class DataFieldBase<T>
    {
        public T Value { get; set; }

        /// <summary>
        /// The value as it travels.
        /// </summary>
        public abstract byte[] AsBytes();

        /// <summary>
        /// Reads the value from buf at idx and moves idx past its bytes.
        /// </summary>
        public abstract void UnPack(byte[] buf, ref uint idx);
    }
}
