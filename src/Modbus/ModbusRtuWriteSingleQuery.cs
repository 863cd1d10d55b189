/*
 * Function 6: write one register.
 */
namespace Modbus
{
    public class ModbusRtuWriteSingleQuery : ModbusRtuQuery
    {
        /// <summary>
        /// A negative value goes out as its two's-complement bits, so -1 is sent as FF FF.
        /// </summary>
        public ModbusRtuWriteSingleQuery(byte address, ushort reg, short value)
            : base(address, 6, Words(reg, (ushort)value))
        {
        }
    }
}
