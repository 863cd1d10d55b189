/*
 * Reads count holding registers from reg on.
 */
using Modbus;

namespace TransportReadWrite
{
    public class CommonDataQuery : ReadHoldingRegistersQuery
    {
        public CommonDataQuery(byte address, ushort reg, int count)
            : base(address, reg, (ushort)count)
        {
        }
    }
}
