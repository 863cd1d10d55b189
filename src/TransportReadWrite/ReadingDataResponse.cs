/*
 * The reply to a reading's CommonDataQuery, unpacked into that reading.
 */
using Modbus;
using TransportReadWrite.Models;

namespace TransportReadWrite
{
    public class ReadingDataResponse : ModbusRtuResponse
    {
        public ReadingDataResponse(Reading reading)
        {
            SensorReadings = reading;
        }

        public Reading SensorReadings { get; private set; }

        public override void Decode(byte[] frame)
        {
            base.Decode(frame);
            SensorReadings.UnPack(frame, 3);
        }
    }
}
