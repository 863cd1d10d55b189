/*
 * Function 16: write the registers from reg on with data, two bytes a register.
 */
using System.Linq;

namespace Modbus
{
    public class ModbusRtuWriteBlockQuery : ModbusRtuQuery
    {
        public ModbusRtuWriteBlockQuery(byte address, ushort reg, byte[] data)
            : base(address, 16, Words(reg, (ushort)(data.Length / 2)).Concat(new[] { (byte)data.Length }).Concat(data).ToArray())
        {
        }
    }
}
