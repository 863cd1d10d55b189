/*
 * Function 3: read count holding registers from reg on.
 */
namespace Modbus
{
    public class ReadHoldingRegistersQuery : ModbusRtuQuery
    {
        public ReadHoldingRegistersQuery(byte address, ushort reg, ushort count)
            : base(address, 3, Words(reg, count))
        {
        }
    }
}
