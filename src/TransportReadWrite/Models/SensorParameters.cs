/*
 * A thermistor's Steinhart-Hart coefficients; the defaults are those of a common 3 kΩ thermistor.
 */
namespace TransportReadWrite.Models
{
    public class SensorParameters
    {
        public double A { get; set; } = 1.4051e-3;
        public double B { get; set; } = 2.369e-4;
        public double C { get; set; } = 1.019e-7;
    }
}
