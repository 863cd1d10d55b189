/*
 * Drives a GenericStringVM view model from shared window logic. The constructor builds the
 * model-number map from settings, fills the port list, software revision and title, and restores
 * the saved COM port. After that, control runs mostly through VM_PropertyChanged, which reacts to
 * the view model's own changes: a port or baud change starts an address search, InitDone turning
 * true picks a sensor (trying other baud rates when none answered), and a selection reads that
 * sensor's metadata, revisions, orientation and calibration. Port, baud index, search range and
 * selected address go to user settings as they change, so the next run starts where this one
 * ended.
 */
using ElectronicAssyApps.AddrDropSetup.ViewModel;
using ElectronicAssyApps.NodeAddressModifier.Properties;
using ElectronicAssyApps.HelpLibrary.Help;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using AddressableStrings.SensorCore;

namespace ElectronicAssyApps.AddrDropSetup.View
{
    /// <summary>
    /// Binding validation rule that accepts a value only if its text fits the type named by
    /// ValidationType; "String" means hex digits and "Decimal" means plain decimal digits, not
    /// those .NET types' own formats.
    /// </summary>
    public class NumericValidationRule : ValidationRule
    {
        /// <summary>
        /// Must name one of the types handled in Validate; any other type makes Validate throw
        /// InvalidCastException instead of returning a failed result.
        /// </summary>
        public Type ValidationType { get; set; }
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // Convert.ToString turns null into an empty string, so null and empty input both fail
            // here with the same message.
            string valueStr = Convert.ToString(value);
            if (String.IsNullOrEmpty(valueStr))
            {
                return new ValidationResult(false, "Value cannot be null or empty.");
            }

            // Only the short type name is matched, so System.Int32 is chosen by "Int32" whatever
            // its namespace.
            switch (ValidationType.Name)
            {
                case "Boolean":
                    bool boolTest = false;
                    if (!bool.TryParse(valueStr, out boolTest))
                    {
                        return new ValidationResult(false, "Input should be type of boolean");
                    }
                    break;
                // TryParse rejects values outside the type's range, e.g. "65536" or "-1" fail
                // here.
                case "UInt16":
                    UInt16 uint16Test = 0;
                    if (!UInt16.TryParse(valueStr, out uint16Test))
                    {
                        return new ValidationResult(false, "Input should be an unsigned integer");
                    }
                    break;
                case "Int32":
                    Int32 int32Test = 0;
                    if (!Int32.TryParse(valueStr, out int32Test))
                    {
                        return new ValidationResult(false, "Input should be type of Int32");
                    }
                    break;
                case "UInt32":
                    UInt32 uint32Test = 0;
                    if (!UInt32.TryParse(valueStr, out uint32Test))
                    {
                        return new ValidationResult(false, "Input should be type of UInt32");
                    }
                    break;
                // Default Double parsing uses the current culture and accepts exponents, so "1e3"
                // passes.
                case "Double":
                    double doubleTest = 0;
                    if (!Double.TryParse(valueStr, out doubleTest))
                    {
                        return new ValidationResult(false, "Input should be type of Double");
                    }
                    break;
                case "Int64":
                    Int64 int64Test = 0;
                    if (!Int64.TryParse(valueStr, out int64Test))
                    {
                        return new ValidationResult(false, "Input should be type of Int64");
                    }
                    break;
                case "Byte":
                    Byte byteTest = 0;
                    if (!Byte.TryParse(valueStr, out byteTest))
                    {
                        return new ValidationResult(false, "Input should be type of Byte");
                    }
                    break;
                // Hex entry: "1A" passes, while "0x1A" fails because 'x' is not a hex letter.
                case "String":
                    if (!BaseWindow.IsIntHex(valueStr))
                    {
                        return new ValidationResult(false, "Input should be in Hex");
                    }
                    break;
                // Only digits pass, so "12.5" fails even though System.Decimal could parse it.
                case "Decimal":
                    if (!BaseWindow.IsIntDecimal(valueStr))
                    {
                        return new ValidationResult(false, "Input should be an unsigned integer");
                    }
                    break;
                default:
                    throw new InvalidCastException(ValidationType.Name + " is not supported");
            }

            return new ValidationResult(true, null);
        }
    }

    public class BaseWindow : Window
    {
        /// <summary>
        /// Shared view model, also the window's DataContext; every handler below reads and writes
        /// it.
        /// </summary>
        protected GenericStringVM _stringVM;
        protected Address _addr;
        /// <summary>
        /// Counts extra baud-rate attempts after a search finds no sensors; it is only ever
        /// incremented, so over the window's life at most BaudRates.Length retries happen.
        /// </summary>
        protected int _comFailRetry = 0;
        protected DispatcherTimer _timer;

        private string _betaStr = "";

        /// <summary>
        /// The DataContext and PropertyChanged subscription are set first, so any change
        /// notifications raised by the assignments below, such as for PortName, already reach
        /// VM_PropertyChanged.
        /// </summary>
        public BaseWindow()
        {
            this.DataContext = _stringVM = new GenericStringVM(BuildModelHash());
            _stringVM.PropertyChanged += VM_PropertyChanged;
            // Lists the ports present at this moment; the list is refreshed each time the port
            // drop-down opens.
            _stringVM.ComNames = SerialPort.GetPortNames();
            _stringVM.StringDropType = (byte)AddrDropSetup.Model.DropsSeparatedConst.StringTypeEnum.Addressable;
            _stringVM.SoftwareRev = Assembly.GetExecutingAssembly().GetName().Version.ToString() + _betaStr;

            // The saved port is restored only if it still exists: with COM14 saved and only COM3
            // present, this code leaves PortName unset.
            string savedComPort = (string)RetrieveSetting("MEMS_COM");
            foreach (string com in _stringVM.ComNames)
            {
                if (com == savedComPort)
                {
                    _stringVM.PortName = savedComPort;
                }
            }

            // Title falls back to the assembly name and is replaced by the AssemblyProduct
            // attribute when one is present.
            string assyName = Assembly.GetExecutingAssembly().GetName().Name ?? "";
            object[] attArray = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (attArray.Length > 0)
            {
                assyName = ((AssemblyProductAttribute)attArray[0]).Product;
            }

            _stringVM.AppTitle = assyName;
        }

        /// <summary>
        /// True only for a non-empty string of digits; signs, spaces and points fail. There is no
        /// length limit, so a passing value may not fit any integer type.
        /// </summary>
        public static bool IsIntDecimal(string num)
        {
            if (string.IsNullOrEmpty(num))
            {
                return false;
            }

            foreach (char c in num)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True only for a non-empty string of digits and a-f or A-F, e.g. "Ff09" passes while "G1"
        /// and "0x10" fail.
        /// </summary>
        public static bool IsIntHex(string num)
        {
            if (string.IsNullOrEmpty(num))
            {
                return false;
            }

            foreach (char c in num)
            {
                if (!char.IsDigit(c))
                {
                    if (!char.IsLetter(c) || ((c < 'a' || c > 'f') && (c < 'A' || c > 'F')))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Maps each model number in the four application-scoped lists to its family name, e.g.
        /// "8020-30,8960" maps both "8020-30" and "8960" to "8020-30". Lists are applied in the
        /// order 6150E, 8020-30, 3810A, 3810B, so a model listed twice keeps the last family.
        /// Entries are not trimmed, so a space after a comma becomes part of the key.
        /// </summary>
        protected Dictionary<string, string> BuildModelHash()
        {
            Dictionary<string, string> modelHash = new Dictionary<string, string>();

            string[] validSplit = Settings.Default.VALID_6150E_MNS.Split(',');
            foreach (string valid in validSplit)
            {
                modelHash[valid] = "6150E";
            }

            validSplit = Settings.Default.VALID_8020_30_MNS.Split(',');
            foreach (string valid in validSplit)
            {
                modelHash[valid] = "8020-30";
            }

            validSplit = Settings.Default.VALID_3810A_MNS.Split(',');
            foreach (string valid in validSplit)
            {
                modelHash[valid] = "3810A";
            }

            validSplit = Settings.Default.VALID_3810B_MNS.Split(',');
            foreach (string valid in validSplit)
            {
                modelHash[valid] = "3810B";
            }

            return modelHash;
        }

        /// <summary>
        /// Callers cast the result to the setting's declared type, string or int, so the name and
        /// the cast must match a Settings property.
        /// </summary>
        protected object RetrieveSetting(string settingName)
        {
            return Settings.Default[settingName];
        }

        /// <summary>
        /// Each change is written, saved to the user configuration and reloaded at once, so later
        /// reads see the stored value.
        /// </summary>
        protected void SaveSetting(string settingName, object val)
        {
            Settings.Default[settingName] = val;
            Settings.Default.Save();
            Settings.Default.Reload();
        }

        /// <summary>
        /// Ignored while connected. Otherwise every key release passes the typed text to
        /// CheckAddresses, and the text is stored as ADDR_SEARCH only when that returns true.
        /// </summary>
        protected void AddressComboBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (_stringVM.InitDone)
                return;

            if (_stringVM.CheckAddresses(((ComboBox)sender).Text))
            {
                SaveSetting("ADDR_SEARCH", ((ComboBox)sender).Text);
            }
        }

        protected void ComPortComboBoxOpened(object sender, EventArgs e)
        {
            _stringVM.ComNames = SerialPort.GetPortNames();
        }

        /// <summary>
        /// The help window is modeless; as an owned window it stays in front of this one and closes
        /// with it.
        /// </summary>
        protected void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            Window helpWindow = new HelpDialog(Assembly.GetExecutingAssembly());
            helpWindow.Owner = this;
            helpWindow.Show();
        }

        /// <summary>
        /// Moves the selected sensor from CurrentSensorAddress to NewSensorAddress when they
        /// differ, then reports success. Nothing is awaited, so the whole method runs on the UI
        /// thread.
        /// </summary>
        protected async void SetParams_Click(object sender, RoutedEventArgs e)
        {
            byte currentAddress = _stringVM.CurrentSensorAddress;

            if (currentAddress != _stringVM.NewSensorAddress)
            {
                Thread.Sleep(10);
                // The found list holds decimal strings, so the target is compared as text; a clash
                // puts NewSensorAddress back to the current address and stops.
                if (_stringVM.ViewSensorList.Contains(_stringVM.NewSensorAddress.ToString()))
                {
                    MessageBox.Show(string.Format("Address {0} already exists! Please select another.", _stringVM.NewSensorAddress), "Problem setting address", MessageBoxButton.OK, MessageBoxImage.Error);
                    _stringVM.NewSensorAddress = currentAddress;
                    _stringVM.Status = "";
                    return;
                }

                // SetDeviceAddress reports failure through ErrorMessage, so that is checked right
                // after, before the list is changed.
                _stringVM.SetDeviceAddress(new Address(currentAddress, 0), _stringVM.NewSensorAddress);
                if (!String.IsNullOrEmpty(_stringVM.ErrorMessage))
                {
                    MessageBox.Show(_stringVM.ErrorMessage, "Problem setting address", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // A new list replaces the old one, with the old address swapped for the new one.
                // Sort uses string order, not numeric, so "10" comes before "2".
                List<string> newSensorList = new List<string>();
                newSensorList.AddRange(_stringVM.ViewSensorList);
                newSensorList.Remove(currentAddress.ToString());
                newSensorList.Add(_stringVM.NewSensorAddress.ToString());
                newSensorList.Sort();
                _stringVM.ViewSensorList = newSensorList;
                currentAddress = _stringVM.NewSensorAddress;
            }

            _stringVM.Status = "Parameters set!";
            // If the view model raises a change for SelectedAddress, the SelectedAddress branch
            // below rereads the sensor at its new address.
            _stringVM.SelectedAddress = _stringVM.NewSensorAddress.ToString();
        }

        /// <summary>
        /// Each branch is chosen by the property name as a string, so renaming a view model
        /// property cuts off its branch without any compile error.
        /// </summary>
        protected void VM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BaudRateIdx")
            {
                // The new baud index is stored, then the search runs again with the saved address
                // range.
                SaveSetting("LAST_BAUD_IDX", _stringVM.BaudRateIdx);
                _stringVM.CheckAddresses((string)RetrieveSetting("ADDR_SEARCH"));
            }
            else if (e.PropertyName == "InitDone")
            {
                // Dispatcher.Invoke runs the requery on the window's UI thread whatever thread
                // raised the change, and blocks until it is done.
                Dispatcher.Invoke(() =>
                {
                    _stringVM.InvalidateRequery();
                });

                if (_stringVM.InitDone == false)
                {
                    _stringVM.ToolTipStr = "App will display the first Modbus address that responds to its query";
                    _stringVM.FindOrDiscon = "Find Sensors";
                }
                else
                {
                    _stringVM.ToolTipStr = "Click to disconnect from current addressable string";
                    _stringVM.FindOrDiscon = "Disconnect";

                    // An empty result with a non-empty address range means no sensor answered, so
                    // the next baud rate is tried. With 4 baud rates, the fifth empty result
                    // returns without selecting anything.
                    if (_stringVM.ViewSensorList == null || _stringVM.ViewSensorList.Count == 0)
                    {
                        if (_stringVM.AddressRange != null && _stringVM.AddressRange.Count > 0)
                        {
                            if (++_comFailRetry > _stringVM.BaudRates.Length)
                            {
                                return;
                            }
                            _stringVM.TryNextBaud();
                            _stringVM.Status = $"Try again @ {_stringVM.CurrentBaud}";
                            return;
                        }
                    }

                    // Removing "ALL" keeps it from being picked below as the default selection.
                    if (_stringVM.ViewSensorList != null && _stringVM.ViewSensorList.Contains("ALL"))
                    {
                        _stringVM.ViewSensorList.Remove("ALL");
                    }
                    // Nothing found: nothing to select
                    if (_stringVM.ViewSensorList == null || _stringVM.ViewSensorList.Count == 0)
                    {
                        return;
                    }

                    // The saved ADDR_SELECTED is restored if it is still in the list; otherwise
                    // the first entry is chosen.
                    string lastAddr = (string)RetrieveSetting("ADDR_SELECTED");
                    bool contains = false;
                    foreach (string str in _stringVM.ViewSensorList)
                    {
                        if (lastAddr == str)
                        {
                            contains = true;
                            break;
                        }
                    }

                    // Set to null first so the VM_PropertyChanged fires
                    _stringVM.SelectedAddress = null;

                    if (contains)
                    {
                        _stringVM.SelectedAddress = lastAddr;
                    }
                    else
                    {
                        _stringVM.SelectedAddress = _stringVM.ViewSensorList[0];
                    }
                }
            }
            else if (e.PropertyName == "Initializing")
            {
            }
            else if (e.PropertyName == "NewBaudIdx")
            {
                // A NewBaudIdx of -1 starts the search again with the saved range.
                if (_stringVM.NewBaudIdx == -1)
                {
                    _stringVM.CheckAddresses((string)RetrieveSetting("ADDR_SEARCH"));
                }
            }
            else if (e.PropertyName == "PortName")
            {
                // While not connected, loading LAST_BAUD_IDX into BaudRateIdx can reach the
                // BaudRateIdx branch, which starts a search. While connected, the view model is
                // reset with the saved range instead.
                SaveSetting("MEMS_COM", _stringVM.PortName);

                if (!_stringVM.InitDone)
                {
                    _stringVM.BaudRateIdx = (int)RetrieveSetting("LAST_BAUD_IDX");
                }
                else
                {
                    _stringVM.ResetVM((string)RetrieveSetting("ADDR_SEARCH"));
                }
            }
            else if (e.PropertyName == "SelectedAddress")
            {
                // Selections made before sensors have been found are ignored.
                if (!_stringVM.InitDone)
                {
                    return;
                }

                if (_stringVM.SelectedAddress != null && _stringVM.ViewSensorList != null && _stringVM.ViewSensorList.Count > 0)
                {
                    try
                    {
                        // A non-numeric entry such as "ALL" throws FormatException, which ends the
                        // handler without reading anything.
                        _stringVM.NewSensorAddress = byte.Parse(_stringVM.SelectedAddress);
                        _addr = new Address(_stringVM.NewSensorAddress, 0);
                        _stringVM.ReadingAddrLab = $"Reading address: {_stringVM.NewSensorAddress}";
                    }
                    catch (FormatException)
                    {
                        return;
                    }

                    // The two metadata reads come first, then FWversion and HWversion are shown,
                    // then orientation and calibration are read; the selection is saved only after
                    // all reads return.
                    _stringVM.ReadMetaData(_stringVM.NewSensorAddress);
                    _stringVM.UpdateDropMetaData(_stringVM.NewSensorAddress);
                    _stringVM.FirmwareRev = _stringVM.FWversion.ToString();
                    _stringVM.HardwareRev = _stringVM.HWversion.ToString();

                    _stringVM.UpdateOrientation(_stringVM.NewSensorAddress);
                    _stringVM.GetCalibrationValues(_stringVM.NewSensorAddress);

                    SaveSetting("ADDR_SELECTED", _stringVM.SelectedAddress);
                    _stringVM.Status = "";
                    // Model-dependent properties are refreshed last, after every read for this
                    // sensor has finished.
                    _stringVM.UpdateModelDependentProps();
                }
            }
        }
    }
}
