/*
 * A MEMS tilt sensor's reading: A, B, C and temperature; hardware 5.0 has no C axis.
 */
namespace TransportReadWrite.Models
{
    public class MemsReading : Reading
    {
        public MemsReading(int drop, bool hw5_0)
            : base(drop, hw5_0 ? 3 : 4)
        {
        }

        public float A
        {
            get { return _values[0]; }
        }
        public float B
        {
            get { return _values[1]; }
        }
        /// <summary>
        /// NaN on hardware 5.0.
        /// </summary>
        public float C
        {
            get { return _values.Length == 4 ? _values[2] : float.NaN; }
        }
    }
}
