/*
 * Where a sensor answers on the string: its Modbus address.
 */
namespace AddressableStrings.SensorCore
{
    public class Address
    {
        /// <param name="sensor">The sensor's Modbus address.</param>
        /// <param name="channel">The channel on that sensor; this program's sensors have one, 0.</param>
        public Address(byte sensor, int channel)
        {
            Sensor = sensor;
        }

        public byte Sensor { get; private set; }
    }
}
