/*
 * A thermistor's reading: its resistance in ohms, turned into a temperature by the Steinhart-Hart
 * equation 1/T = A + B ln R + C (ln R)³ with the sensor's coefficients.
 */
using System;

namespace TransportReadWrite.Models
{
    public class ThermReading : Reading
    {
        readonly SensorParameters _parameters;

        public ThermReading(int drop, SensorParameters parameters)
            : base(drop, 1)
        {
            _parameters = parameters;
        }

        public float Resistance
        {
            get { return _values[0]; }
        }

        protected override double Celsius
        {
            get
            {
                double lnR = Math.Log(Resistance);
                return 1 / (_parameters.A + _parameters.B * lnR + _parameters.C * lnR * lnR * lnR) - 273.15;
            }
        }
    }
}
