/*
 * The part of GenericStringVM that reads the chosen sensor's metadata and baud setting, and
 * selects the LC-4's register page. A failed read is logged and kept in ErrorMessage.
 */
using Modbus;
using ProtocolHelper.DataFieldTypes;
using System;
using System.Text;

namespace ElectronicAssyApps.AddrDropSetup.ViewModel
{
    public partial class GenericStringVM
    {
        /// <summary>
        /// Read the model number, serial number and firmware and hardware revisions of the
        /// sensor at address, which becomes the current sensor.
        /// </summary>
        /// <param name="address">Address of sensor to query.</param>
        public void ReadMetaData(byte address)
        {
            _currentSensorAddr = address;
            try
            {
                byte[] model = ReadRegisters(address, GetSensorTypeIdOrModelNumAddr(address), 8);
                ModelNum = NewSensorTypeOrMN = Encoding.ASCII.GetString(model).TrimEnd('\0');

                uint idx = 0;
                LongDataField serial = new LongDataField(GetByteOrder());
                serial.UnPack(ReadRegisters(address, GetSerialNumAddress(address), 2), ref idx);
                SerialNumber = NewSerialNum = serial.Value;

                // Each revision: high byte major, low byte minor
                byte[] revs = ReadRegisters(address, 523, 2);
                FWversion = new Version(revs[0], revs[1]);
                HWversion = new Version(revs[2], revs[3]);
            }
            catch (Exception x)
            {
                _errorMsg = x.Message;
                WriteToLog($"Exception reading metadata from drop: {address}: {x.Message}");
            }
        }

        /// <summary>
        /// Read the baud setting of the sensor at address into NewBaudIdx, and mark it selected.
        /// </summary>
        /// <param name="address">Address of sensor to query.</param>
        public void UpdateDropMetaData(byte address)
        {
            try
            {
                NewBaudIdx = Array.IndexOf(_baudPrescalers, GetBaudrate(address));
            }
            catch (Exception x)
            {
                _errorMsg = x.Message;
                WriteToLog($"Exception reading baud rate from drop: {address}: {x.Message}");
            }
            SensorSelected = true;
            OnPropertyChanged(nameof(IsHardware5_0));
        }

        /// <summary>
        /// Select page 1 of the LC-4's registers, once.
        /// </summary>
        void SetPage(ushort address)
        {
            if (!_pageSet)
                _pageSet = WriteUInt16((byte)address, MODBUS_PAGE, 1);
        }

        byte[] ReadRegisters(byte address, ushort reg, ushort count)
        {
            ModbusGenericReadBlockResponse response = new ModbusGenericReadBlockResponse(count);
            _transport.SendAndReceive(new ReadHoldingRegistersQuery(address, reg, count), response, 3, 300);
            return response.Bytes;
        }
    }
}
