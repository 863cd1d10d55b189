/*
 * A temperature sensor's reading: the temperature alone.
 */
namespace TransportReadWrite.Models
{
    public class TempReading : Reading
    {
        public TempReading(int drop)
            : base(drop, 1)
        {
        }
    }
}
