/*
 * A vibrating-wire sensor's reading: frequency and temperature.
 */
namespace TransportReadWrite.Models
{
    public class VibWireReading : Reading
    {
        public VibWireReading(int drop)
            : base(drop, 2)
        {
        }

        /// <summary>
        /// In Hz, or in digits (Hz²/1000) when FreqUnits is false.
        /// </summary>
        public double Frequency
        {
            get { return FreqUnits ? _values[0] : (double)_values[0] * _values[0] / 1000; }
        }
    }
}
