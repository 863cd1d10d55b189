/*
 * A sensor's reading: the floats of its reading registers, high word first, as the reply to a
 * query of RegisterCount registers holds them. Each kind names its values; the last one is the
 * temperature in degrees Celsius unless the kind says otherwise.
 */
using ProtocolHelper;
using ProtocolHelper.DataFieldTypes;

namespace TransportReadWrite.Models
{
    public abstract class Reading
    {
        protected readonly float[] _values;

        protected Reading(int drop, int valueCount)
        {
            Drop = drop;
            _values = new float[valueCount];
        }

        /// <summary>
        /// Temperatures in degrees Celsius when true, in Fahrenheit when false.
        /// </summary>
        public static bool CelsiusUnits { get; set; } = true;
        /// <summary>
        /// Vibrating-wire values in Hz when true, in digits (Hz²/1000) when false.
        /// </summary>
        public static bool FreqUnits { get; set; } = true;

        public int Drop { get; private set; }
        public int RegisterCount
        {
            get { return _values.Length * 2; }
        }
        public double Temperature
        {
            get { return CelsiusUnits ? Celsius : Celsius * 9 / 5 + 32; }
        }
        protected virtual double Celsius
        {
            get { return _values[_values.Length - 1]; }
        }

        /// <summary>
        /// Reads the values from buf at idx.
        /// </summary>
        public void UnPack(byte[] buf, uint idx)
        {
            FloatOrderField field = new FloatOrderField(Int32ByteOrder.MSW_LSW);
            for (int i = 0; i < _values.Length; i++)
            {
                field.UnPack(buf, ref idx);
                _values[i] = field.Value;
            }
        }
    }
}
