/*
 * Any reply, kept whole: AsBytes() returns the frame as received, so the data of a read starts
 * at byte 3.
 */
using Modbus;

namespace TransportReadWrite
{
    public class CommonDataResponse : ModbusRtuResponse
    {
        public CommonDataResponse()
        {
        }

        /// <summary>
        /// For a read's reply. The frame tells its own length, so nothing more is needed.
        /// </summary>
        public CommonDataResponse(bool withData)
        {
        }

        /// <summary>
        /// For the reply of the sensor at address, which the transport checks against the query.
        /// </summary>
        public CommonDataResponse(int address)
        {
        }
    }
}
