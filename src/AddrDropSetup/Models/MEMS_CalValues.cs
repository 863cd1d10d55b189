/*
 * Holds one device's calibration record: a gage factor and a regression zero for each of three
 * axes, plus serial number, model, date, range and units. Every property setter raises
 * PropertyChanged with its own name, so bound views refresh on each assignment. AreCoefsEqual
 * compares only the six axis coefficients against another record, within a small absolute
 * tolerance, so values read back from EEPROM can be checked against the ones written.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace ElectronicAssyApps.AddrDropSetup.Models
{
    /// <summary>
    /// Escarpment Linear Calibration Values Class
    /// </summary>
    public class MEMS_CalValues : INotifyPropertyChanged 
    {
        /// <summary>
        /// Raised when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ESCARPMENT CLASS VARIABLES
        /// </summary>
        private string _inputUnits = "digits";
        private string _model = "6150d";
        private string _outputUnits = "digits";
        /// <summary>
        /// A serial number of -1 marks a record that has not yet been assigned one.
        /// </summary>
        private long _serialNumber = -1;
        /// <summary>
        /// Gage factors start at 1.0 and the regression zeros below start at 0.0, so an
        /// uncalibrated record starts with unit factors and no zero offset.
        /// </summary>
        private double _aAxisLinGageFactor = 1.0D;
        private double _bAxisLinGageFactor = 1.0D;
        private double _cAxisLinGageFactor = 1.0D;
        private double _aAxisRegressionZero = 0.0D;
        private double _bAxisRegressionZero = 0.0D;
        private double _cAxisRegressionZero = 0.0D;
        /// <summary>
        /// The default range spans the entire finite double range, so no range limit is set until
        /// RangeMin and RangeMax are assigned.
        /// </summary>
        private double _rangeMin = Double.MinValue;
        private double _rangeMax = Double.MaxValue;
        /// <summary>
        /// DateTime.MinValue marks a record with no calibration date yet.
        /// </summary>
        private DateTime _calibrationDate = DateTime.MinValue;

        /// <summary>
        /// Each setter passes its property name as a literal string, so renaming a property means
        /// changing that string too, or bound views stop updating.
        /// </summary>
        public long SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; OnPropertyChanged("SerialNumber"); }
        }
        public string Model
        {
            get { return _model; }
            set { _model = value; OnPropertyChanged("Model"); }
        }
        public DateTime CalibrationDate
        {
            get { return _calibrationDate; }
            set { _calibrationDate = value;OnPropertyChanged("CalibrationDate"); }
        }
        public double AaxisLinearGageFactor
        {
            get { return _aAxisLinGageFactor; }
            set { _aAxisLinGageFactor = value; OnPropertyChanged("AaxisLinearGageFactor"); }
        }
        public double BaxisLinearGageFactor
        {
            get { return _bAxisLinGageFactor; }
            set { _bAxisLinGageFactor = value; OnPropertyChanged("BaxisLinearGageFactor"); }
        }
        public double CaxisLinearGageFactor
        {
            get { return _cAxisLinGageFactor; }
            set { _cAxisLinGageFactor = value;OnPropertyChanged("CaxisLinearGageFactor"); }
        }
        public double AaxisRegressionZero
        {
            get { return _aAxisRegressionZero; }
            set { _aAxisRegressionZero = value; OnPropertyChanged("AaxisRegressionZero"); }
        }
        public double BaxisRegressionZero
        {
            get { return _bAxisRegressionZero; }
            set { _bAxisRegressionZero = value; OnPropertyChanged("BaxisRegressionZero"); }
        }
        public double CaxisRegressionZero
        {
            get { return _cAxisRegressionZero; }
            set { _cAxisRegressionZero = value; OnPropertyChanged("CaxisRegressionZero"); }
        }
        public double RangeMin
        {
            get { return _rangeMin; }
            set { _rangeMin = value; OnPropertyChanged("RangeMin"); }
        }
        public double RangeMax
        {
            get { return _rangeMax; }
            set { _rangeMax = value; OnPropertyChanged("RangeMax"); }
        }
        public string InputUnits
        {
            get { return _inputUnits; }
            set { _inputUnits = value; OnPropertyChanged("InputUnits"); }
        }
        public string OutputUnits
        {
            get { return _outputUnits; }
            set { _outputUnits = value; OnPropertyChanged("OutputUnits"); }
        }

        /// <summary>
        /// ESCARPMENT Class Default Constructor
        /// </summary>
        public MEMS_CalValues() 
        {

        }

        /// <summary>
        /// Close enough for double comparison. 
        /// For checking against doubles read back from the EEPROM
        /// </summary>
        /// <param name="d1"></param>
        /// <param name="d2"></param>
        /// <returns></returns>
        private bool CloseEnuf(double d1, double d2)
        {
            // Equals handles exact matches, including equal infinities and NaN paired with NaN,
            // which the subtraction below would not accept.
            if(d1.Equals(d2))
            {
                return true;
            }
            // NaN against any number fails here; the subtraction would also give NaN and fail, but
            // this makes that case explicit.
            if(Double.IsNaN(d1)||Double.IsNaN(d2))
            {
                return false;
            }
            // The tolerance is absolute, not relative: 1.0000005 against 1.0 differs by 5e-7 and
            // matches, while 1.000002 differs by 2e-6 and does not, whatever the size of the
            // values.
            return Math.Abs(d1-d2) < 0.000001;
        }
        /// <summary>
        /// === CLASS METHOD OnPropertyChanged ==========================================
        //  ===
        //  === PURPOSE:    To call event handler each time a property is changed
        //  ===
        //  === INPUT:      Property Name changed
        //  ===
        //  === RETURNS:    None
        //  ===
        //  === CALLED BY:  Any property setter method
        //  ===
        //  === CALLS:      None
        //  =============================================================================*/

        /*=====OnPropertyChanged()=====*/
        protected virtual void OnPropertyChanged(string inPropertyName)
        {
            // PropertyChanged is null while nothing has subscribed, so the event is raised only
            // when at least one handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(inPropertyName));
            }
        }

        /*=====AreCoefsEqual()=====*/
        public bool AreCoefsEqual(MEMS_CalValues calVals)
        {
            // Serial number, model, date, range and units are not compared, so two records for
            // different devices can still count as equal. calVals must not be null. The && chain
            // stops at the first coefficient that differs.
            return CloseEnuf(AaxisRegressionZero, calVals.AaxisRegressionZero)
                && CloseEnuf(BaxisRegressionZero, calVals.BaxisRegressionZero)
                && CloseEnuf(CaxisRegressionZero, calVals.CaxisRegressionZero)
                && CloseEnuf(AaxisLinearGageFactor, calVals.AaxisLinearGageFactor)
                && CloseEnuf(BaxisLinearGageFactor, calVals.BaxisLinearGageFactor)
                && CloseEnuf(CaxisLinearGageFactor, calVals.CaxisLinearGageFactor);
        }
    }   // end MEMS_CalValues class
}   // end ElectronicAssyApps.AddrDropSetup.Models Namespace
