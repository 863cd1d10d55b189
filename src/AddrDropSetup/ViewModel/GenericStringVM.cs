using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using NLog;

using Modbus;

using TransportReadWrite;
using TransportReadWrite.Models;

using ProtocolHelper;
using ProtocolHelper.DataFieldTypes;

using AddressableStrings.Utils;
using AddressableStrings.SensorCore;

using ElectronicAssyApps.AddrDropSetup.Models;
using ElectronicAssyApps.NodeAddressModifier.Properties;

using Newtonsoft.Json;

namespace ElectronicAssyApps.AddrDropSetup.ViewModel
{
    /// <summary>
    /// Generic VM to handle Modbus sensors, especially in the case that they are
    /// not known yet when the software is written. When the sensor type is determined,
    /// it can be rewritten using an inherited VM, and its utilities may be optimized.
    /// </summary>
    public partial class GenericStringVM : SensorStringVM
    {
        bool _isEAG = false;
        bool _isKnown = false;
        bool _pageSet = false;
        string _appTitle = null;
        /// <summary>
        /// List of all known sensors program knows how to handle.
        /// </summary>
        string[] _stringTypes;
        short _invertIdx = 8,
              _transposeIdx = 6;
        int _stringDropType = -1,
            _unitsIndex = -1;
        string _softwareRev = "",
               _toolTipStr = "";
        string[] _inversions;
        string[] _transpositions;
        ushort[] _invertNums = new ushort[] { 0x00, 0x01, 0x02, 0x03, 0x04,
                                              0x05, 0x06, 0x07, 0xFFFF },
                 _transposeNums = new ushort[] { 0x0000, 0x0100, 0x0200, 0x0300,
                                                 0x0400, 0x0500, 0xFFFF };
        Reading _lastRead = null;
        MEMS_CalValues _memsCal = null;
        Logger _logger = LogManager.GetLogger("*");
        string _readAddrLab = "";

        /// <summary>
        /// Modbus string type that contains a Gage Factor, and is
        /// ratiometric.
        /// </summary>
        public const int MEMS = 0x00;
        /// <summary>
        /// Modbus string type that uses a frequency to determine what
        /// is being measured. Such as a Vibrating Wire sensor.
        /// </summary>
        public const int VW = 0x01;
        /// <summary>
        /// Modbus sensor type that can also be ratiometric, and uses
        /// excitations.
        /// </summary>
        public const int THERM = 0x02;
        /// <summary>
        /// Modbus sensor type that uses gage factors, and linear filters
        /// </summary>
        public const int LC_4 = 0x03;
        /// <summary>
        /// Modbus sensor type that is unknown, and will use defaults
        /// to determine what it can accomplish.
        /// </summary>
        public const int UNKNOWN = 0x04;
        public const ushort MODBUS_PAGE = 0x7D95;

        static readonly HttpClient _httpClient = new HttpClient();

        #region Properties
        public bool AllowNewBaud
        {
            get
            {
                return (IsMEMS || IsVW || IsTempSensor);
            }
            set
            {
                OnPropertyChanged(nameof(AllowNewBaud));
            }
        }
        /// <summary>
        /// The title of the main window.
        /// </summary>
        public string AppTitle
        {
            get
            {
                return _appTitle;
            }
            set
            {
                _appTitle = value;
                OnPropertyChanged(nameof(AppTitle));
            }
        }
        /// <summary>
        /// Can the Linear Gage Factors be edited?
        /// </summary>
        public override Boolean EditOrient
        {
            get
            {
                return (IsMEMS && IsEAG);
            }
        }
        /// <summary>
        /// Error message that was involved when the VM failed.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _errorMsg;
            }
        }
        /// <summary>
        /// Instantiate the Find Sensors command.
        /// </summary>
        public override ICommand FindMySensors
        {
            get
            {
                return _findCmd ?? (_findCmd = new DelegateCommand(() => { FindSensors(); },
                                                                  param => (_baudRateIdx >= 0 &&
                                                                            _baudRateIdx < _baudPrescalers.Length)));
            }
        }
        /// <summary>
        /// The firmware revision of the attached drop.
        /// </summary>
        public string FirmwareRev
        {
            get
            {
                return _firmwareRev;
            }
            set
            {
                _firmwareRev = value;
                OnPropertyChanged(nameof(FirmwareRev));
            }
        }
        /// <summary>
        /// The values for the Hardware revision. "Unknown, Major, Minor"
        /// </summary>
        public string HardwareRev
        {
            get
            {
                return _hardwareRev;
            }
            set
            {
                _hardwareRev = value;
                OnPropertyChanged(nameof(HardwareRev));
            }
        }
        /// <summary>
        /// An array of inversions.
        /// </summary>
        public string[] Inversions
        {
            get
            {
                return _inversions;
            }
            set
            {
                _inversions = value;
                OnPropertyChanged(nameof(Inversions));
            }
        }
        /// <summary>
        /// The selected index for the Inversions.
        /// </summary>
        public short InvertIdx
        {
            get
            {
                return _invertIdx;
            }
            set
            {
                _invertIdx = value;
                OnPropertyChanged(nameof(InvertIdx));
            }
        }
        /// <summary>
        /// Flag for EAG sensor types.
        /// </summary>
        public bool IsEAG
        {
            get
            {
                return _isEAG;
            }
            set
            {
                _isEAG = value;
                OnPropertyChanged(nameof(IsEAG));
                OnPropertyChanged(nameof(EditOrient));
            }
        }
        /// <summary>
        /// Flag for the Sensor Type ID
        /// </summary>
        public bool Is6180
        {
            get
            {
                return ModelNum == "6180";
            }
        }
        /// <summary>
        /// True if hardware version is 5.0
        /// </summary>
        public bool IsHardware5_0
        {
            get
            {
                return HWversion.Major == 5 && HWversion.Minor == 0;
            }
            set
            {
                OnPropertyChanged(nameof(IsHardware5_0));
            }
        }
        /// <summary>
        /// Was this device determined?
        /// </summary>
        public bool IsKnown
        {
            get
            {
                return _isKnown;
            }
            set
            {
                _isKnown = value;
                OnPropertyChanged(nameof(IsKnown));
            }
        }
        /// <summary>
        /// Flag for MEMS sensor types.
        /// </summary>
        public override bool IsMEMS
        {
            get
            {
                try
                {
                    return (ModelHash[NewSensorTypeOrMN] == "6150E" && !Initializing);
                }
                catch (KeyNotFoundException)
                {
                    return false;
                }
            }
            set
            {
                UpdateModelDependentProps();
            }
        }
        /// <summary>
        /// Flag for Temperature sensor types.
        /// </summary>
        public bool IsTempSensor
        {
            get
            {
                try
                {
                    return (ModelHash[NewSensorTypeOrMN] == "3810B" && !Initializing);
                }
                catch (KeyNotFoundException)
                {
                    return false;
                }
            }
            set
            {
                UpdateModelDependentProps();
            }
        }
        /// <summary>
        /// Flag for Vibrating Wire sensor types.
        /// </summary>
        public override bool IsVW
        {
            get
            {
                try
                {
                    return (ModelHash[NewSensorTypeOrMN] == "8020-30" && !Initializing);
                }
                catch (KeyNotFoundException)
                {
                    return false;
                }
            }
            set
            {
                UpdateModelDependentProps();
            }
        }
        /// <summary>
        /// The last reading that the read command was performed on.
        /// </summary>
        public Reading LastRead
        {
            get
            {
                return _lastRead;
            }
            set
            {
                _lastRead = value;
                OnPropertyChanged(nameof(LastRead));
            }
        }
        public MEMS_CalValues MemsCal
        {
            get
            {
                return _memsCal;
            }
        }
        public string ReadingAddrLab
        {
            get { return _readAddrLab; }
            set { _readAddrLab = value; OnPropertyChanged(nameof(ReadingAddrLab)); }
        }
        /// <summary>
        /// The software revision of the attached Modbus String.
        /// </summary>
        public string SoftwareRev
        {
            get
            {
                return _softwareRev;
            }
            set
            {
                _softwareRev = value;
                OnPropertyChanged(nameof(SoftwareRev));
            }
        }
        /// <summary>
        /// Index of the SensorStringTypes.
        /// </summary>
        public int StringDropType
        {
            get
            {
                return _stringDropType;
            }
            set
            {
                _stringDropType = value;
                IsKnown = (_stringDropType != UNKNOWN);
                OnPropertyChanged(nameof(StringDropType));
            }
        }
        /// <summary>
        /// Array of String Types that the program knows how to interface with.
        /// </summary>
        public string[] StringTypes
        {
            get
            {
                return _stringTypes;
            }
            set
            {
                _stringTypes = value;
                OnPropertyChanged(nameof(StringTypes));
            }
        }
        /// <summary>
        /// Explains button function. Such as Find Sensors or Disconnect.
        /// </summary>
        public string ToolTipStr
        {
            get
            {
                return _toolTipStr;
            }
            set
            {
                _toolTipStr = value;
                OnPropertyChanged(nameof(ToolTipStr));
            }
        }
        /// <summary>
        /// Transform the axes of the sensor.
        /// </summary>
        public short TransposeIdx
        {
            get
            {
                return _transposeIdx;
            }
            set
            {
                _transposeIdx = value;
                OnPropertyChanged(nameof(TransposeIdx));
            }
        }
        /// <summary>
        /// Array of strings for all possible transpositions.
        /// </summary>
        public string[] Transpositions
        {
            get
            {
                return _transpositions;
            }
            set
            {
                _transpositions = value;
                OnPropertyChanged(nameof(Transpositions));
            }
        }
        /// <summary>
        /// The selected index of the readings units.
        /// </summary>
        public int UnitsIndex
        {
            get
            {
                return _unitsIndex;
            }
            set
            {
                _unitsIndex = value;
                OnPropertyChanged(nameof(UnitsIndex));
            }
        }
        #endregion

        public GenericStringVM() //XAML
        {
            InitVars();
        }

        public GenericStringVM(Dictionary<string, string> hash) : base(hash) //XAML
        {
            InitVars();
            _stringTypes = ModelHash.Keys.ToArray();
        }

        public GenericStringVM(string portName, int stringType, int baudRate)
            : base(portName, baudRate, 2)
        {
            _currentBaud = baudRate;
            SensorSelected = false;
            StringDropType = stringType;
            _missingAddresses = 50;
        }

        public GenericStringVM(string portName, int stringType)
            : this(portName, stringType, 9600)
        {
            _currentBaud = 9600;
        }

        async Task<MEMS_CalValues> CreateCalModel()
        {
            var requestStr = $"{Settings.Default.CAL_SERVER_URL}?sn={NewSerialNum}";
            _httpClient.DefaultRequestHeaders.Accept.Clear();
            _httpClient.DefaultRequestHeaders.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            var response = await _httpClient.GetAsync(requestStr);
            if (response.StatusCode == HttpStatusCode.NotFound)
                throw new Exception("HttpNotFoundException");
            response.EnsureSuccessStatusCode();

            var responseBody = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<MEMS_CalValues>(responseBody);
        }

        ushort GetBaudrate(byte address)
        {
            // Forge a query
            ReadSingleRegisterQuery query = new ReadSingleRegisterQuery(address, 543);
            // And a response
            ReadSingleRegisterResponse response = new ReadSingleRegisterResponse();
            _transport.SendAndReceive(query,
                                      response,
                                      3,
                                      100);
            return (ushort)response.ValueInt16;
        }

        Int32ByteOrder GetByteOrder()
        {
            if (StringDropType == LC_4)
                return Int32ByteOrder.WORD_SWAPPED;
            return Int32ByteOrder.MSW_LSW;
        }

        ushort GetDropRegAddress(ushort addr)
        {
            if (StringDropType == LC_4)
            {
                SetPage(addr);
                return 32130;
            }
            return 512;
        }

        byte[] GetFloatBytes(float val)
        {
            DataFieldBase<float> floatField = new FloatOrderField(Int32ByteOrder.MSW_LSW);
            floatField.Value = val;

            return floatField.AsBytes();
        }

        float GetFloatFromBytes(byte[] buf, ref uint idx)
        {
            // Out of bounds protection
            if (idx + 4 > buf.Length)
                return Single.NaN;

            DataFieldBase<float> floatField = new FloatOrderField(Int32ByteOrder.MSW_LSW);
            floatField.UnPack(buf, ref idx);
            return floatField.Value;
        }

        uint GetPassword()
        {
            if (StringDropType == LC_4)
                return Get32bitValue(Constants.LC4_PASSWORD);
            return Get32bitValue(Constants.MEMS_PASSWORD);
        }

        uint Get32bitValue(byte[] array)
        {
            return (uint)((array[3] << 24) + (array[2] << 16) +
                          (array[1] << 8) + array[0]);
        }

        Reading GetMemsReading(byte drop)
        {
            MemsReading returnedData = null;
            try
            {
                MemsReading mems = new MemsReading(drop, IsHardware5_0);

                ReadingDataResponse response = new ReadingDataResponse(mems);
                _transport.SendAndReceive(new CommonDataQuery(drop, 256, mems.RegisterCount),
                                          response, 1, 200);

                returnedData = (MemsReading)response.SensorReadings;
            }
            catch (TimeoutException)
            {
                _logger.Error($"Timeout writing reading command for address {drop}");
            }
            catch (Exception x)
            {
                _logger.Error($"Exception reading MEMS at address {drop}: {x.Message}");
            }
            return returnedData;
        }

        ushort GetPasswordAddr()
        {
            if (StringDropType == LC_4)
                return 32137;
            return 281;
        }

        ushort GetSensorTypeIdOrModelNumAddr(ushort addr)
        {
            if (StringDropType == LC_4)
            {
                SetPage(addr);
                return 32170;
            }
            return 513;
        }

        ushort GetSerialNumAddress(ushort addr)
        {
            if (StringDropType == LC_4)
            {
                SetPage(addr);
                return 32133;
            }
            return 521;
        }

        Reading GetTemperatureReading(byte drop)
        {
            TempReading returnedData = null;
            ushort sensorAddr = 260;

            try
            {
                TempReading temp = new TempReading(drop);

                ReadingDataResponse response = new ReadingDataResponse(temp);
                _transport.SendAndReceive(new CommonDataQuery(drop, sensorAddr, temp.RegisterCount),
                                          response,
                                          2,
                                          300);

                returnedData = (TempReading)response.SensorReadings;
            }
            catch (TimeoutException)
            {
                _logger.Error($"Timeout writing reading command for address {drop}");
            }
            catch (Exception x)
            {
                _logger.Error($"Exception reading Temp Sensor at address {drop}: {x.Message}");
            }
            return returnedData;
        }

        Reading GetThermReading(byte drop)
        {
            ThermReading returnedData = null;
            ushort sensorAddr = 258;

            try
            {
                ThermReading therm = new ThermReading(drop, new SensorParameters());

                ReadingDataResponse response = new ReadingDataResponse(therm);
                _transport.SendAndReceive(new CommonDataQuery(drop, sensorAddr, therm.RegisterCount),
                                          response,
                                          2,
                                          300);

                returnedData = (ThermReading)response.SensorReadings;
            }
            catch (TimeoutException)
            {
                _logger.Error($"Timeout writing reading command for address {drop}");
            }
            catch (Exception x)
            {
                _logger.Error($"Exception reading Thermistor at address {drop}: {x.Message}");
            }
            return returnedData;
        }

        Reading GetVwReading(byte drop)
        {
            VibWireReading returnedData = null;
            try
            {
                VibWireReading vw = new VibWireReading(drop);

                ReadingDataResponse response = new ReadingDataResponse(vw);
                _transport.SendAndReceive(new CommonDataQuery(drop,
                                                              256,
                                                              vw.RegisterCount),
                                          response,
                                          3,
                                          300);
                returnedData = (VibWireReading)response.SensorReadings;
            }
            catch (TimeoutException)
            {
                _logger.Error($"Timeout writing reading command for address {drop}");
            }
            catch (Exception x)
            {
                _logger.Error($"Exception reading MEMS at address {drop}: {x.Message}");
            }
            return returnedData;
        }

        void InitVars()
        {
            Debug.AutoFlush = true;
            SensorSelected = false;

            ToolTipStr = "App will display the first Modbus address that responds to its query";
            FindOrDiscon = "Find Sensors";

            _lastIdx = 101;
            // This default the number of missing addresses before performing the first read
            _missingAddresses = 25;

            // Set readings to use T or F, and Hertz or Freq
            Reading.CelsiusUnits = true;
            Reading.FreqUnits = false;
        }

        void LoadInvertAndTransposeStrings()
        {
            int i = 0,
                invertNum = IsHardware5_0 ? 5 : 9;
            int transposeNum = IsHardware5_0 ? 3 : 7;
            string[] invertStrings = new string[invertNum];
            string[] transposeStrings = new string[transposeNum];

            for (; i < invertNum - 1; i++)
                invertStrings[i] = Constants.INVERSIONS[i];
            invertStrings[i] = "";
            for (i = 0; i < transposeNum - 1; i++)
                transposeStrings[i] = Constants.TRANSPOSITIONS[i];
            transposeStrings[i] = "";
            Inversions = invertStrings;
            Transpositions = transposeStrings;
        }

        private bool WriteBlockQuery(byte sensorAddr, ushort regAddr, byte[] blockData)
        {
            CommonDataResponse response = new CommonDataResponse();
            ModbusRtuWriteBlockQuery query = new ModbusRtuWriteBlockQuery(sensorAddr, regAddr, blockData);

            try
            {
                _transport.SendAndReceive(query, response, 3, 1000);
            }
            catch (Exception x)
            {
                _logger.Debug($"Exception while writing to address, {regAddr}: {x.Message}");
                return false;
            }

            return true;
        }

        private bool WriteProtectedFloat(byte address, ushort regAddr, float value)
        {
            if (!WriteUInt32(address, GetPasswordAddr(), GetPassword()))
            {
                _logger.Debug("Unable to write password: " + _errorMsg);
                return false;
            }

            FloatOrderField floatForm = new FloatOrderField(Int32ByteOrder.MSW_LSW);
            floatForm.Value = value;

            return WriteBlockQuery(address,
                                   regAddr,
                                   floatForm.AsBytes());
        }

        /// <summary>
        /// Launch a query to write an unsigned 16-bit value to the specified
        /// register address.
        /// </summary>
        /// <param name="address">Modbus address of the sensor to address.</param>
        /// <param name="regAddr">Register address to write integer value to.</param>
        /// <param name="value">Value to write to register.</param>
        /// <returns>False if response was not received.</returns>
        private bool WriteUInt16(byte address, ushort regAddr, ushort value)
        {
            UInt16DataField dataField = new UInt16DataField(true) { Value = value };
            CommonDataResponse response = new CommonDataResponse();
            ModbusRtuWriteBlockQuery query = new ModbusRtuWriteBlockQuery(address,
                                                                          regAddr,
                                                                          dataField.AsBytes());

            _errorMsg = "";
            try
            {
                _transport.SendAndReceive(query, response, 3, 300);
            }
            catch (Exception x)
            {
                _errorMsg = x.Message;
                Console.WriteLine(x);
                _logger.Debug($"GenericStringVM: {_errorMsg}");
                return false;
            }

            return true;
        }

        private bool WriteNewAddress(byte address, ushort regAddr, ushort value)
        {
            UInt16DataField dataField = new UInt16DataField(true) { Value = value };
            CommonDataResponse response = new CommonDataResponse();
            ModbusRtuWriteBlockQuery query = new ModbusRtuWriteBlockQuery(address,
                                                                          regAddr,
                                                                          dataField.AsBytes());

            _errorMsg = "";
            try
            {
                _transport.SendAndReceive(query, response, 3, 400);
            }
            catch (TimeoutException)
            {
                if (GetAddress(value) != value)
                {
                    _errorMsg = $"Address did not get set to desired value: {value}";
                    _logger.Debug($"GenericStringVM: {_errorMsg}");
                    return false;
                }
                _currentSensorAddr = (byte)value;
            }
            catch (Exception x)
            {
                _errorMsg = x.Message;
                Console.WriteLine(x);
                _logger.Debug($"GenericStringVM: {_errorMsg}");
                return false;
            }

            return true;
        }

        private bool WriteUInt32(byte address, ushort regAddr, uint value)
        {
            CommonDataResponse response = new CommonDataResponse();

            var dataField = new LongDataField(GetByteOrder());
            dataField.Value = value;
            var blockData = dataField.AsBytes();

            ModbusRtuWriteBlockQuery writeQuery = new ModbusRtuWriteBlockQuery(address, regAddr, blockData);

            try
            {
                _transport.SendAndReceive(writeQuery, response, 3, 500);
            }
            catch (Exception x)
            {
                _logger.Debug($"GenericStringVM: {x.Message}");
                return false;
            }

            return true;
        }

        #region Methods
        protected override ushort GetAddress(ushort address)
        {
            ushort sensorAddr = GetDropRegAddress(address);

            // Forge a query
            CommonDataQuery query = new CommonDataQuery((byte)address, sensorAddr, 1);

            CommonDataResponse response = new CommonDataResponse(true);
            _transport.SendAndReceive(query,
                                      response,
                                      3,
                                      400);

            // Get raw bytes from response
            byte[] tempBytes = response.AsBytes();
            // Parse raw bytes into a 16-bit integer, high byte first
            return (ushort)(tempBytes[3] * 256 + tempBytes[4]);
        }

        /// <summary>
        /// Forge a query that tells the sensor to start pulling a reading.
        /// </summary>
        /// <param name="address">Register of the sensor address to write to.</param>
        /// <param name="value">Value to write to register.</param>
        /// <param name="sleepTime">Amount of time to wait before sensor yields a reading.</param>
        /// <param name="trigAddr">Specific address to write.</param>
        protected virtual void TriggerReading(ushort address,
                                              ushort value,
                                              ushort sleepTime = 500,
                                              ushort trigAddr = 280)
        {
            ModbusRtuWriteSingleQuery query = new ModbusRtuWriteSingleQuery((byte)address, trigAddr, (short)value);
            var dbgStr = DebugHelper.ByteArrayToHexString("Command: ", query.AsBytes());
            CommonDataResponse response = new CommonDataResponse(address);
            try
            {
                _transport.SendAndReceive(query, response, 3, 300);
            }
            catch (Exception x)
            {
                WriteToLog($"Exception while triggering a reading at address {address}: {x.Message}");
                WriteToLog(dbgStr);
                return;
            }
            // Give the sensor some time to gather the reading
            Thread.Sleep(sleepTime);
        }

        /// <summary>
        /// Launch a query to find any attached sensors on any addresses.
        /// </summary>
        public override void FindSensors()
        {
            if (!ComSelected)
                return;
            else if (!InitDone)
            {
                base.FindSensors();
                return;
            }
            ResetVM("");
        }

        public Reading GetSensorReading(Address address)
        {
            // Reading creation will happen in each method
            byte addr = address.Sensor;
            Reading reading = null;
            string strType = "";

            try
            {
                strType = ModelHash[NewSensorTypeOrMN];
            }
            catch (KeyNotFoundException)
            {
                return reading;
            }
            // Trigger the reading to allow the sensor time to process command
            TriggerReading(addr, 1, 325, 280);

            switch (strType)
            {
                case "6150E":
                    reading = GetMemsReading(addr);
                    break;
                case "8020-30":
                    reading = GetVwReading(addr);
                    break;
                case "3810A":
                    reading = GetThermReading(addr);
                    break;
                case "3810B":
                    reading = GetTemperatureReading(addr);
                    break;
                default:
                    return null;
            }
            LastRead = reading;
            return reading;
        }

        /// <summary>
        /// Launch query to retrieve calibration values from strings address.
        /// </summary>
        /// <param name="address">Register address of sensor to query.</param>
        public MEMS_CalValues GetCalibrationValues(byte address)
        {
            // Try to not get stuck waiting for values when sensor
            // isn't connected
            Thread.Sleep(10);

            uint regIdx = 0;

            ReadHoldingRegistersQuery query = new ReadHoldingRegistersQuery(address,
                                                                            525,
                                                                            12);
            ModbusGenericReadBlockResponse response = new ModbusGenericReadBlockResponse(12);

            try
            {
                _transport.SendAndReceive(query,
                                          response,
                                          3,
                                          100);

                return _memsCal = new MEMS_CalValues()
                {
                    AaxisRegressionZero = GetFloatFromBytes(response.Bytes, ref regIdx),
                    BaxisRegressionZero = GetFloatFromBytes(response.Bytes, ref regIdx),
                    CaxisRegressionZero = GetFloatFromBytes(response.Bytes, ref regIdx),
                    AaxisLinearGageFactor = GetFloatFromBytes(response.Bytes, ref regIdx),
                    BaxisLinearGageFactor = GetFloatFromBytes(response.Bytes, ref regIdx),
                    CaxisLinearGageFactor = GetFloatFromBytes(response.Bytes, ref regIdx)
                };
            }
            catch (Exception x)
            {
                WriteToLog($"Exception reading calibration values from drop: {address}: {x.Message}");
                return _memsCal = null;
            }
        }

        /// <summary>
        /// Clear the readings and the sensor addresses that were found.
        /// </summary>
        public override void ResetVM(string setting)
        {
            Disconnect();
            Status = "Reading stopped!";
            Sensors = 0;

            // Clear out any previously found sensors
            CheckAddresses(setting);
            InitDone = false;
            LastRead = null;

            // New values when re-inited
            _sensorHash.Clear();
            NewSensorTypeOrMN = "Unknown";
            FirmwareRev = "";
            HardwareRev = "";
            NewSerialNum = 0;
            NewSensorAddress = 0;
            ReadingAddrLab = "";
            TransposeIdx = -1;
            InvertIdx = -1;
            NewBaudIdx = -1;
            SensorSelected = false;
        }

        public override void SaveData(string path, bool overwrite)
        {
            bool add = true;
            FileStream file_stream = null;
            StreamWriter stream_writ = null;

            Status = "Saving data...";
            try
            {
                if (File.Exists(path) && !overwrite)
                {
                    file_stream = new FileStream(path,
                                                 FileMode.Append,
                                                 FileAccess.Write);
                    add = false;
                }
                else
                    file_stream = new FileStream(path,
                                                 FileMode.Create,
                                                 FileAccess.Write);
            }
            catch (Exception x)
            {
                _logger.Debug($"GenericStringVM: In 'SaveData', FileStream exception - {x.Message}");
                Status = "Unable to save data!";
                return;
            }

            try
            {
                stream_writ = new StreamWriter(file_stream, Encoding.UTF8);
                if (add)
                    stream_writ.WriteLine(ReadingRows[0].GetHeader());
            }
            catch (Exception x)
            {
                _logger.Debug($"GenericStringVM: In 'SaveData', StreamWriter exception - {x.Message}");
                file_stream.Close();
                Status = "Unable to save data!";
                return;
            }

            try
            {
                foreach (ReadingRow r in ReadingRows)
                    stream_writ.WriteLine(r.ToString());
            }
            catch (Exception x)
            {
                _logger.Debug($"GenericStringVM: In 'SaveData', exception while writing ReadingRows - {x.Message}");
            }

            stream_writ.Flush();
            stream_writ.Close();
            Status = "";
        }

        /// <summary>
        /// Set the baudrate of the specified sensor address.
        /// </summary>
        /// <param name="addr">10-bit address of sensor to set baudrate.</param>
        /// <returns>False if there is no response.</returns>
        public bool SetBaudRate(byte addr)
        {
            if (!WriteUInt32(addr, GetPasswordAddr(), GetPassword()))
            {
                _errorMsg = "Unable to write password when changing baud rate!";
                return false;
            }

            // Necessary wait after writing password
            Thread.Sleep(5);

            if (!WriteUInt16(addr,
                             543,
                             _baudPrescalers[_newBaudIdx]))
            {
                _errorMsg = "Unable to write new baudrate";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites the device address value at sensor address.
        /// Note that the UI and other settings should be prepared
        /// for the new address immediately after returning.
        /// </summary>
        /// <param name="addr">Address object containing address indices.</param>
        /// <param name="newAddr">New address to write to node.</param>
        public void SetDeviceAddress(Address addr, ushort newAddr)
        {
            _errorMsg = "";
            Status = "Writing new address...";

            if (newAddr.Equals(0))
            {
                _errorMsg = "Address not set! New address must be greater than 0.";
                return;
            }

            // Get the drop register address
            ushort sensorAddr = GetDropRegAddress(addr.Sensor);

            // Write the password
            if (!WriteUInt32(addr.Sensor,
                             GetPasswordAddr(),
                             GetPassword()))
            {
                _errorMsg = $"Unable to write password: {_errorMsg}";
                return;
            }

            // We need to wait a bit without querying the sensor.
            Thread.Sleep(10);

            // Attempt to write the address
            if (!WriteNewAddress(addr.Sensor, sensorAddr, newAddr))
            {
                _errorMsg = $"Unable to write new address: {_errorMsg}";
                return;
            }

            // Check if the address was set.
            if (GetAddress(newAddr) != newAddr)
            {
                _errorMsg = "Address not set! Unknown error.";
                return;
            }
        }

        /// <summary>
        /// Notify model dependent properties that they have state has changed.
        /// </summary>
        public void UpdateModelDependentProps()
        {
            OnPropertyChanged(nameof(AllowNewBaud));
            OnPropertyChanged(nameof(EditOrient));
            OnPropertyChanged(nameof(IsMEMS));
            OnPropertyChanged(nameof(IsTempSensor));
            OnPropertyChanged(nameof(IsVW));
            OnPropertyChanged(nameof(MemsCal));
            OnPropertyChanged(nameof(Is6180));
        }

        /// <summary>
        /// Launch a query to get the current orientation settings.
        /// </summary>
        /// <param name="addr">10-bit address of sensor to query.</param>
        public void UpdateOrientation(byte addr)
        {
            if (!IsMEMS)
                return;

            // The transpose and invert value are in the same register
            CommonDataQuery query = new CommonDataQuery(addr, 0x0219, 1);
            CommonDataResponse response = new CommonDataResponse(true);
            ushort idx = 0x0000,
                   invertVal = 0x0000,
                   transposeVal = 0x0000;

            LoadInvertAndTransposeStrings();
            _transport.SendAndReceive(query, response, 2, 500);

            byte[] result = response.AsBytes();

            // Parse the transpose value
            transposeVal = (ushort)(result[3] * 256);
            invertVal = result[4];

            foreach (var n in _invertNums)
            {
                if (n == invertVal)
                {
                    InvertIdx = (short)idx;
                    break;
                }
                idx++;
            }
            idx = 0x0000;
            foreach (var n in _transposeNums)
            {
                if (n == transposeVal)
                {
                    TransposeIdx = (short)idx;
                    break;
                }
                idx++;
            }
        }

        public async Task<bool> WriteCalValues(byte address)
        {
            _memsCal = await CreateCalModel();
            if (_memsCal == null)
                return false;

            // Write the password
            if (!WriteUInt32(address,
                             GetPasswordAddr(),
                             GetPassword()))
            {
                _logger.Debug($"Unable to write password: { _errorMsg}");
                return false;
            }
            // necesarry wait before more reads
            Thread.Sleep(10);

            // Pipe all values to an array
            List<byte> byteList = new List<byte>();
            byteList.AddRange(GetFloatBytes((float)_memsCal.AaxisRegressionZero));
            byteList.AddRange(GetFloatBytes((float)_memsCal.BaxisRegressionZero));
            byteList.AddRange(GetFloatBytes((float)_memsCal.CaxisRegressionZero));
            byteList.AddRange(GetFloatBytes((float)_memsCal.AaxisLinearGageFactor));
            byteList.AddRange(GetFloatBytes((float)_memsCal.BaxisLinearGageFactor));
            byteList.AddRange(GetFloatBytes((float)_memsCal.CaxisLinearGageFactor));
            // Write to sensor
            return WriteBlockQuery(address, 525, byteList.ToArray());
        }

        /// <summary>
        /// Launch a query to write orientation settings.
        /// </summary>
        /// <param name="address">Address of sensor.</param>
        public bool WriteOrientation(byte address)
        {
            ushort valToWrite = _transposeIdx < 0 ? (ushort)0xFFFF : _transposeNums[_transposeIdx];

            Status = "Writing Transpose value...";
            if (valToWrite.Equals(0xFFFF))
            {
                _errorMsg = "Please Select Transpose Value!";
                return false;
            }

            Status = "Writing Invert value...";
            valToWrite |= _invertIdx < 0 ? (ushort)0xFFFF : _invertNums[_invertIdx];
            if (valToWrite.Equals(0xFFFF))
            {
                _errorMsg = "Please Select Invert Value!";
                return false;
            }

            if (!WriteUInt32(address, GetPasswordAddr(), GetPassword()))
            {
                _errorMsg = "Unable to set password.";
                return false;
            }

            // Necesarry wait before more writes
            Thread.Sleep(10);

            // Write the transpose/invert value as a 16 bit value
            return WriteUInt16(address, 537, valToWrite);
        }

        /// <summary>
        /// Launch a query to set the serial number.
        /// Note that this method doesn't set UI properties.
        /// The UI should be prepared to disconnect and re-find
        /// the newly programmed sensor after a successful return.
        /// </summary>
        /// <param name="address">Address of sensor to write new fields.</param>
        /// <param name="sn">New serial number to write.</param>
        public bool WriteSerialNumber(byte address, uint sn)
        {
            if (sn == SerialNumber)
                return true;
            else if (sn > 9999999)
            {
                _errorMsg = "Too many digits in Serial Number!";
                return false;
            }
            Status = "Writing Serial Number...";

            if (!WriteUInt32(address, GetPasswordAddr(), GetPassword()))
            {
                _errorMsg = "Unable to set password.";
                return false;
            }
            // Wait after writing the password.
            Thread.Sleep(10);

            return WriteUInt32(address, GetSerialNumAddress(address), sn);
        }

        /// <summary>
        /// Launch a query to write the Drop Type from the text
        /// available in the DropType field.
        /// </summary>
        /// <param name="address">Address of sensor to write drop type to.</param>
        public bool WriteStringType(byte address)
        {
            Status = "Writing Drop Type...";
            // Catch null or empty strings
            if (String.IsNullOrEmpty(NewSensorTypeOrMN))
            {
                _errorMsg = "Type must not be a null or empty string!";
                return false;
            }
            // Catch strings that exceed size of array
            else if (NewSensorTypeOrMN.Length > 16)
            {
                _errorMsg = "Type length must be less than or equal to 16!";
                return false;
            }

            try
            {
                if (!WriteUInt32(address, GetPasswordAddr(), GetPassword()))
                {
                    _errorMsg = "Unable to set password.";
                    return false;
                }

                // Wait after writing the password.
                Thread.Sleep(10);

                // Get an array from the string
                byte[] strBytes = new byte[16];
                byte[] inBytes = Encoding.ASCII.GetBytes(NewSensorTypeOrMN);
                // Copy the string bytes into the zero-filled array
                Array.Copy(inBytes, strBytes, inBytes.Length);

                return WriteBlockQuery(address, 513, strBytes);
            }
            catch (Exception x)
            {
                _errorMsg = x.Message;
                return false;
            }
        }
        #endregion
    }
}
