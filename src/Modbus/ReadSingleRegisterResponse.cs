/*
 * The reply to a ReadSingleRegisterQuery.
 */
namespace Modbus
{
    public class ReadSingleRegisterResponse : ModbusRtuResponse
    {
        public short ValueInt16
        {
            get { return (short)((_frame[3] << 8) | _frame[4]); }
        }
    }
}
