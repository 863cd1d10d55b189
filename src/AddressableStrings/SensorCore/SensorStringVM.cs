/*
 * Base of the view models that drive a string of Modbus sensors: the serial port and its baud
 * rate, the search for sensors over a range of addresses, and the chosen sensor's properties. A
 * subclass says how a sensor's address is read (GetAddress), and how the model is reset and its
 * readings saved. Every setter raises PropertyChanged, SelectedAddress only when it changes.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TransportReadWrite;

namespace AddressableStrings.SensorCore
{
    public abstract class SensorStringVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected SerialTransport _transport;
        protected string _errorMsg = "";
        protected ICommand _findCmd;
        /// <summary>
        /// The addresses that answered the last search.
        /// </summary>
        protected HashSet<ushort> _sensorHash = new HashSet<ushort>();
        /// <summary>
        /// Highest address that CheckAddresses accepts.
        /// </summary>
        protected int _lastIdx = 247;
        /// <summary>
        /// Addresses in a row without a reply after which a search gives up.
        /// </summary>
        protected int _missingAddresses = 25;
        protected int _baudRateIdx = -1,
                      _currentBaud = 9600,
                      _newBaudIdx = -1;
        /// <summary>
        /// The register-543 value of each of BaudRates.
        /// </summary>
        protected ushort[] _baudPrescalers = { 47, 23, 11, 7 };
        protected byte _currentSensorAddr = 0;
        protected string _firmwareRev = "",
                         _hardwareRev = "";

        int _stopBits = 2,
            _sensors = 0;
        uint _serialNumber = 0,
             _newSerialNum = 0;
        bool _initDone = false,
             _initializing = false,
             _sensorSelected = false;
        byte _newSensorAddress = 0;
        string[] _comNames = null;
        string _portName = null,
               _selectedAddress = null,
               _modelNum = "",
               _newSensorTypeOrMN = "Unknown",
               _status = "",
               _findOrDiscon = "";
        Version _fwVersion = new Version(0, 0),
                _hwVersion = new Version(0, 0);
        List<string> _viewSensorList = new List<string>();
        Logger _logger = LogManager.GetLogger("*");

        protected SensorStringVM() : this(new Dictionary<string, string>())
        {
        }

        protected SensorStringVM(Dictionary<string, string> modelHash)
        {
            ModelHash = modelHash;
        }

        protected SensorStringVM(string portName, int baudRate, int stopBits) : this()
        {
            _portName = portName;
            _baudRateIdx = Array.IndexOf(BaudRates, baudRate);
            _currentBaud = baudRate;
            _stopBits = stopBits;
        }

        #region Properties
        public List<ushort> AddressRange { get; private set; } = new List<ushort>();
        public int[] BaudRates { get; } = { 9600, 19200, 38400, 57600 };
        /// <summary>
        /// Index into BaudRates, -1 while none is chosen; a valid one sets CurrentBaud.
        /// </summary>
        public int BaudRateIdx
        {
            get { return _baudRateIdx; }
            set
            {
                _baudRateIdx = value;
                if (value >= 0 && value < BaudRates.Length)
                {
                    _currentBaud = BaudRates[value];
                }
                OnPropertyChanged(nameof(BaudRateIdx));
            }
        }
        public string[] ComNames
        {
            get { return _comNames; }
            set { _comNames = value; OnPropertyChanged(nameof(ComNames)); }
        }
        public bool ComSelected
        {
            get { return !string.IsNullOrEmpty(_portName); }
        }
        public int CurrentBaud
        {
            get { return _currentBaud; }
        }
        public byte CurrentSensorAddress
        {
            get { return _currentSensorAddr; }
        }
        public virtual bool EditOrient
        {
            get { return false; }
        }
        public virtual ICommand FindMySensors
        {
            get { return _findCmd; }
        }
        public string FindOrDiscon
        {
            get { return _findOrDiscon; }
            set { _findOrDiscon = value; OnPropertyChanged(nameof(FindOrDiscon)); }
        }
        public Version FWversion
        {
            get { return _fwVersion; }
            set { _fwVersion = value; OnPropertyChanged(nameof(FWversion)); }
        }
        public Version HWversion
        {
            get { return _hwVersion; }
            set { _hwVersion = value; OnPropertyChanged(nameof(HWversion)); }
        }
        public bool InitDone
        {
            get { return _initDone; }
            set { _initDone = value; OnPropertyChanged(nameof(InitDone)); }
        }
        public bool Initializing
        {
            get { return _initializing; }
            set { _initializing = value; OnPropertyChanged(nameof(Initializing)); }
        }
        public virtual bool IsMEMS
        {
            get { return false; }
            set { }
        }
        public virtual bool IsVW
        {
            get { return false; }
            set { }
        }
        /// <summary>
        /// Maps each model number to its family.
        /// </summary>
        public Dictionary<string, string> ModelHash { get; private set; }
        public string ModelNum
        {
            get { return _modelNum; }
            set { _modelNum = value; OnPropertyChanged(nameof(ModelNum)); }
        }
        public int NewBaudIdx
        {
            get { return _newBaudIdx; }
            set { _newBaudIdx = value; OnPropertyChanged(nameof(NewBaudIdx)); }
        }
        public byte NewSensorAddress
        {
            get { return _newSensorAddress; }
            set { _newSensorAddress = value; OnPropertyChanged(nameof(NewSensorAddress)); }
        }
        public string NewSensorTypeOrMN
        {
            get { return _newSensorTypeOrMN; }
            set { _newSensorTypeOrMN = value; OnPropertyChanged(nameof(NewSensorTypeOrMN)); }
        }
        public uint NewSerialNum
        {
            get { return _newSerialNum; }
            set { _newSerialNum = value; OnPropertyChanged(nameof(NewSerialNum)); }
        }
        public string PortName
        {
            get { return _portName; }
            set { _portName = value; OnPropertyChanged(nameof(PortName)); }
        }
        public ObservableCollection<ReadingRow> ReadingRows { get; } = new ObservableCollection<ReadingRow>();
        public string SelectedAddress
        {
            get { return _selectedAddress; }
            set
            {
                if (_selectedAddress != value)
                {
                    _selectedAddress = value;
                    OnPropertyChanged(nameof(SelectedAddress));
                }
            }
        }
        public int Sensors
        {
            get { return _sensors; }
            set { _sensors = value; OnPropertyChanged(nameof(Sensors)); }
        }
        public bool SensorSelected
        {
            get { return _sensorSelected; }
            set { _sensorSelected = value; OnPropertyChanged(nameof(SensorSelected)); }
        }
        public uint SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; OnPropertyChanged(nameof(SerialNumber)); }
        }
        public string Status
        {
            get { return _status; }
            set { _status = value; OnPropertyChanged(nameof(Status)); }
        }
        /// <summary>
        /// The found addresses, as decimal strings.
        /// </summary>
        public List<string> ViewSensorList
        {
            get { return _viewSensorList; }
            set { _viewSensorList = value; OnPropertyChanged(nameof(ViewSensorList)); }
        }
        #endregion

        public abstract void ResetVM(string setting);
        public abstract void SaveData(string path, bool overwrite);
        /// <summary>
        /// The address that the sensor at address reports; throws TimeoutException when none
        /// answers.
        /// </summary>
        protected abstract ushort GetAddress(ushort address);

        /// <summary>
        /// Clears the found sensors and takes "N" or "N-M" (1 &lt;= N &lt;= M &lt;= _lastIdx) as
        /// the AddressRange, which is left empty when the text is not valid. A valid range starts
        /// a search when a port is named and no search is running or done.
        /// </summary>
        public bool CheckAddresses(string range)
        {
            ViewSensorList = new List<string>();
            AddressRange = new List<ushort>();

            string[] ends = (range ?? "").Split('-');
            ushort first, last;
            if (ends.Length > 2 || !ushort.TryParse(ends[0], out first) || !ushort.TryParse(ends[ends.Length - 1], out last)
                || first < 1 || first > last || last > _lastIdx)
            {
                return false;
            }

            for (int a = first; a <= last; a++)
            {
                AddressRange.Add((ushort)a);
            }
            if (ComSelected && !Initializing && !InitDone)
            {
                FindSensors();
            }
            return true;
        }

        public void Disconnect()
        {
            _transport?.Close();
        }

        /// <summary>
        /// Opens the port at CurrentBaud and asks each address of AddressRange for its address on a
        /// background task, giving up after _missingAddresses silent ones in a row; then shows
        /// what answered and sets InitDone.
        /// </summary>
        public virtual void FindSensors()
        {
            Initializing = true;
            Status = $"Searching @ {CurrentBaud}...";
            Task.Run(() =>
            {
                _sensorHash.Clear();
                int missing = 0;
                try
                {
                    _transport = new SerialTransport(PortName, CurrentBaud, _stopBits);
                    foreach (ushort address in AddressRange)
                    {
                        try
                        {
                            if (GetAddress(address) == address)
                            {
                                _sensorHash.Add(address);
                            }
                            missing = 0;
                        }
                        catch (TimeoutException)
                        {
                            if (++missing >= _missingAddresses)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    _errorMsg = x.Message;
                    WriteToLog($"Search @ {CurrentBaud} failed: {x.Message}");
                }

                ViewSensorList = _sensorHash.Select(a => a.ToString()).ToList();
                Sensors = _sensorHash.Count;
                Status = $"{Sensors} sensor(s) found @ {CurrentBaud}";
                Initializing = false;
                InitDone = true;
            });
        }

        public void InvalidateRequery()
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Ends a search that found nothing and moves to the next baud rate, after the last back
        /// to the first.
        /// </summary>
        public void TryNextBaud()
        {
            Disconnect();
            InitDone = false;
            BaudRateIdx = (_baudRateIdx + 1) % BaudRates.Length;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void WriteToLog(string message)
        {
            _logger.Info(message);
        }
    }
}
