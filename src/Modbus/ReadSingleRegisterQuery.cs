/*
 * Function 3 for one holding register.
 */
namespace Modbus
{
    public class ReadSingleRegisterQuery : ReadHoldingRegistersQuery
    {
        public ReadSingleRegisterQuery(byte address, ushort reg)
            : base(address, reg, 1)
        {
        }
    }
}
