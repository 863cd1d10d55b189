/*
 * The jobs of GenericStringVM, each run against the sensor-string stand-in as the window runs it.
 */
using AddressableStrings.SensorCore;
using ElectronicAssyApps.AddrDropSetup.Models;
using ElectronicAssyApps.AddrDropSetup.ViewModel;
using ElectronicAssyApps.NodeAddressModifier.Properties;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using TransportReadWrite.Models;
using Xunit;

namespace NodeAddressModifier.Tests
{
    public class StringJobsTests
    {
        /// <summary>
        /// Specs read as address/model/serial number/hardware version/reading values. Mems5_0
        /// carries only three values (A, B and temperature), so its C axis is left unset. VibWire
        /// gives frequency 2500 and temperature 18.5, Therm gives 3000 Ω, and Temp gives 22.75.
        /// </summary>
        const string Mems = "2/6150E/1234567/4.1/1.5/-2.25/0.5/21.5",
                     Mems5_0 = "3/6150E/7654321/5.0/0.25/-0.75/19",
                     VibWire = "4/8020-30/2222222/1.0/2500/18.5",
                     Therm = "5/3810A/3333333/1.0/3000",
                     Temp = "6/3810B/4444444/1.0/22.75";

        [Fact]
        public void ChoosingPortAndBaudSearchesTheRangeForExactlyItsSensors()
        {
            // The line holds sensors at addresses 2, 3 and 4. Searching 3-6 must therefore find 3
            // and 4, and must skip 2 even though it answers on the same line.
            using (SensorLine line = SensorLine.Of(Mems, Mems5_0, VibWire))
            {
                GenericStringVM vm = line.Connect("3-6");

                // BaudRateIdx 0, set in Connect, is the 9600 entry.
                Assert.Equal(9600, vm.CurrentBaud);
                Assert.Equal(new[] { "3", "4" }, vm.ViewSensorList);
                Assert.Equal(2, vm.Sensors);
                Assert.False(vm.Initializing);
            }
        }

        [Fact]
        public void OnlyAValidAddressRangeIsTaken()
        {
            GenericStringVM vm = SensorLine.NewVM();

            // A single number gives a one-address range, and "99-101" is expanded inclusively into
            // three addresses.
            Assert.True(vm.CheckAddresses("4"));
            Assert.Equal(new ushort[] { 4 }, vm.AddressRange);
            Assert.True(vm.CheckAddresses("99-101"));
            Assert.Equal(new ushort[] { 99, 100, 101 }, vm.AddressRange);
            // These inputs are rejected: empty text, a range starting at 0, a reversed range, an
            // upper bound past 101 (101 itself is accepted above), a non-number, and a third part.
            // Each failure also leaves AddressRange empty rather than keeping the previous range.
            foreach (string bad in new[] { "", "0-3", "5-2", "1-102", "a-4", "1-2-3" })
            {
                Assert.False(vm.CheckAddresses(bad), bad);
                Assert.Empty(vm.AddressRange);
            }
            // No port named: nothing searched
            Assert.False(vm.Initializing || vm.InitDone);
        }

        [Fact]
        public void FindMySensorsSearchesThenDisconnects()
        {
            using (SensorLine line = SensorLine.Of(Mems, VibWire))
            {
                // The steps are done by hand rather than through Connect, so that FindMySensors is
                // what starts the search.
                GenericStringVM vm = SensorLine.NewVM();
                vm.BaudRateIdx = 0;
                vm.CheckAddresses("2-4");
                vm.PortName = line.Port;
                Assert.True(vm.FindMySensors.CanExecute(null));

                vm.FindMySensors.Execute(null);
                SensorLine.WaitFor(() => vm.InitDone);
                Assert.Equal(new[] { "2", "4" }, vm.ViewSensorList);

                // The same command toggles: a second Execute while connected stops reading and
                // clears the list.
                vm.FindMySensors.Execute(null);
                Assert.False(vm.InitDone);
                Assert.Empty(vm.ViewSensorList);
                Assert.Equal("Reading stopped!", vm.Status);
            }
        }

        [Fact]
        public void AnEmptySearchMovesToTheNextBaudRateAndWrapsRound()
        {
            // The only sensor is at 2 while the search covers 3, so the search comes back empty.
            using (SensorLine line = SensorLine.Of(Mems))
            {
                GenericStringVM vm = line.Connect("3");
                Assert.Empty(vm.ViewSensorList);

                // From index 3, the next baud rate wraps to index 0 (9600), and the step after
                // that lands on 19200.
                vm.BaudRateIdx = 3;
                vm.TryNextBaud();
                Assert.False(vm.InitDone);
                Assert.Equal(0, vm.BaudRateIdx);
                Assert.Equal(9600, vm.CurrentBaud);
                vm.TryNextBaud();
                Assert.Equal(19200, vm.CurrentBaud);
            }
        }

        [Fact]
        public void SelectingASensorReadsItsMetadataOrientationAndCalibration()
        {
            using (SensorLine line = SensorLine.Of(Mems, Mems5_0))
            {
                GenericStringVM vm = line.Connect("2-3");

                // Address 2 is read with serial 1234567 and hardware 4.1. Firmware 2.1 comes from
                // register 523 (0x0201), and NewBaudIdx 0 comes from prescaler 47. Orientation
                // register 537 and calibration registers 525-536 are all zero, hence the zero
                // indices and the zero coefficient.
                Select(vm, 2);
                Assert.Equal(2, vm.CurrentSensorAddress);
                Assert.Equal("6150E", vm.ModelNum);
                Assert.Equal(1234567u, vm.SerialNumber);
                Assert.Equal(new Version(2, 1), vm.FWversion);
                Assert.Equal(new Version(4, 1), vm.HWversion);
                Assert.Equal(0, vm.NewBaudIdx);
                Assert.True(vm.SensorSelected);
                Assert.Equal(0, vm.InvertIdx);
                Assert.Equal(0, vm.TransposeIdx);
                Assert.Equal(9, vm.Inversions.Length);
                Assert.Equal(0.0, vm.MemsCal.AaxisRegressionZero);

                // Address 3 has hardware 5.0, which switches the inversion list to five entries,
                // the last of them empty.
                Select(vm, 3);
                Assert.Equal(7654321u, vm.NewSerialNum);
                Assert.True(vm.IsHardware5_0);
                Assert.Equal(new[] { "None", "A", "B", "A, B", "" }, vm.Inversions);
                Assert.Equal(string.Empty, vm.ErrorMessage);
            }
        }

        [Fact]
        public void SetDeviceAddressMovesTheSensorButNeverToZero()
        {
            using (SensorLine line = SensorLine.Of(Mems, VibWire))
            {
                GenericStringVM vm = line.Connect("2-4");
                Select(vm, 2);

                // Address 0 is refused before anything is written.
                vm.SetDeviceAddress(new Address(2, 0), 0);
                Assert.Equal("Address not set! New address must be greater than 0.", vm.ErrorMessage);

                vm.SetDeviceAddress(new Address(2, 0), 9);
                Assert.Equal("", vm.ErrorMessage);
                Select(vm, 9);
                Assert.Equal(1234567u, vm.SerialNumber);
                // Address 2 is now silent, so the transport gives up with its "No valid reply"
                // timeout.
                vm.ReadMetaData(2);
                Assert.Contains("No valid reply", vm.ErrorMessage);
            }
        }

        [Fact]
        public void GetSensorReadingTakesEachKindOfReading()
        {
            using (SensorLine line = SensorLine.Of(Mems, Mems5_0, VibWire, Therm, Temp))
            {
                GenericStringVM vm = line.Connect("2-6");

                // ReadMetaData inside Read tells the view model the model at that address. This is
                // what decides which Reading subclass gets built.
                MemsReading mems = (MemsReading)Read(vm, 2);
                Assert.Equal(new[] { 1.5f, -2.25f, 0.5f }, new[] { mems.A, mems.B, mems.C });
                Assert.Equal(21.5, mems.Temperature);

                mems = (MemsReading)Read(vm, 3);
                Assert.Equal(new[] { 0.25f, -0.75f }, new[] { mems.A, mems.B });
                // With only three values given, the C axis comes back as NaN.
                Assert.True(float.IsNaN(mems.C));
                Assert.Equal(19, mems.Temperature);

                // The view model reads vibrating wires in digits: 2500 Hz is 6250 digits
                VibWireReading vw = (VibWireReading)Read(vm, 4);
                // 2500 Hz read in digits is 2500 × 2500 / 1000 = 6250.
                Assert.Equal(6250, vw.Frequency, 3);
                Assert.Equal(18.5, vw.Temperature);

                // A 3 kΩ thermistor reads 3000 Ω at 25 °C
                Assert.Equal(25.0, Read(vm, 5).Temperature, 1);
                // LastRead must hold the very object that GetSensorReading returned.
                Reading temp = Read(vm, 6);
                Assert.Equal(22.75, temp.Temperature);
                Assert.Same(temp, vm.LastRead);

                // A sensor that does not answer gives no reading, not an empty one
                foreach (byte kind in new byte[] { 4, 5, 6 })
                {
                    // Reading metadata from addresses 4, 5 and 6 sets each non-MEMS kind in turn.
                    // Address 7 is not simulated, so it stays silent, and the result and LastRead
                    // must both be null.
                    vm.ReadMetaData(kind);
                    Assert.Null(vm.GetSensorReading(new Address(7, 0)));
                    Assert.Null(vm.LastRead);
                }
            }
        }

        [Fact]
        public void WriteOrientationIsReadBackAndNeedsBothValues()
        {
            using (SensorLine line = SensorLine.Of(Mems))
            {
                GenericStringVM vm = line.Connect("2");
                Select(vm, 2);

                // Transpose 2 and invert 5 are written, then the indices are zeroed. Reading them
                // back proves the values came from the sensor and not from the view model.
                vm.TransposeIdx = 2;
                vm.InvertIdx = 5;
                Assert.True(vm.WriteOrientation(2));
                vm.TransposeIdx = vm.InvertIdx = 0;
                vm.UpdateOrientation(2);
                Assert.Equal(2, vm.TransposeIdx);
                Assert.Equal(5, vm.InvertIdx);

                // Transpose 6 and invert 8 are both out of range. The invert list has nine entries
                // (0-8), yet 8 is still refused.
                vm.TransposeIdx = 6;
                Assert.False(vm.WriteOrientation(2));
                Assert.Equal("Please Select Transpose Value!", vm.ErrorMessage);
                vm.TransposeIdx = 1;
                vm.InvertIdx = 8;
                Assert.False(vm.WriteOrientation(2));
                Assert.Equal("Please Select Invert Value!", vm.ErrorMessage);
                // After a reset neither is selected
                vm.InvertIdx = -1;
                Assert.False(vm.WriteOrientation(2));
                Assert.Equal("Please Select Invert Value!", vm.ErrorMessage);
                vm.TransposeIdx = -1;
                Assert.False(vm.WriteOrientation(2));
                Assert.Equal("Please Select Transpose Value!", vm.ErrorMessage);
            }
        }

        [Fact]
        public void WriteSerialNumberIsReadBackUpToSevenDigits()
        {
            using (SensorLine line = SensorLine.Of(Mems))
            {
                GenericStringVM vm = line.Connect("2");
                Select(vm, 2);

                // 10000000 has eight digits and is refused, while 9999999, the largest seven-digit
                // number, is written and read back.
                Assert.False(vm.WriteSerialNumber(2, 10000000));
                Assert.Equal("Too many digits in Serial Number!", vm.ErrorMessage);
                Assert.True(vm.WriteSerialNumber(2, 9999999));
                vm.ReadMetaData(2);
                Assert.Equal(9999999u, vm.SerialNumber);
            }
        }

        [Fact]
        public void WriteStringTypeIsReadBackAndTakesOneToSixteenCharacters()
        {
            using (SensorLine line = SensorLine.Of(Mems))
            {
                GenericStringVM vm = line.Connect("2");
                Select(vm, 2);

                // Length limits for the type string: empty and 17 characters are refused, and the
                // 8-character type is written.
                vm.NewSensorTypeOrMN = "";
                Assert.False(vm.WriteStringType(2));
                Assert.Equal("Type must not be a null or empty string!", vm.ErrorMessage);
                vm.NewSensorTypeOrMN = new string('M', 17);
                Assert.False(vm.WriteStringType(2));
                Assert.Equal("Type length must be less than or equal to 16!", vm.ErrorMessage);

                vm.NewSensorTypeOrMN = "8XXX-TLT";
                Assert.True(vm.WriteStringType(2));
                vm.ReadMetaData(2);
                // The new type comes back from registers 513-520, and the sensor is still classed
                // as MEMS afterwards.
                Assert.Equal("8XXX-TLT", vm.ModelNum);
                Assert.True(vm.IsMEMS);
            }
        }

        [Fact]
        public void SetBaudRateWritesTheChosenPrescaler()
        {
            using (SensorLine line = SensorLine.Of(Mems))
            {
                GenericStringVM vm = line.Connect("2");
                Select(vm, 2);

                // Prescaler index 3 is written, NewBaudIdx is zeroed, and it is then read back
                // from register 543.
                vm.NewBaudIdx = 3;
                Assert.True(vm.SetBaudRate(2));
                vm.NewBaudIdx = 0;
                vm.UpdateDropMetaData(2);
                Assert.Equal(3, vm.NewBaudIdx);
            }
        }

        [Fact]
        public async Task WriteCalValuesWritesWhatTheServerHasForTheSerial()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var server = SensorLine.Start("mono", $"{Path.Combine(SensorLine.Bin, "CalServer.exe")} {port}"))
            using (SensorLine line = SensorLine.Of(Mems))
            {
                try
                {
                    // The server prints "Listening" only after its listener has started, so
                    // reading that line waits until requests can be served.
                    Assert.Equal("Listening", server.StandardOutput.ReadLine());
                    // The URL setting is overridden in memory, so the view model asks the local
                    // server.
                    Settings.Default["CAL_SERVER_URL"] = $"http://127.0.0.1:{port}/apiv1/mems/";
                    GenericStringVM vm = line.Connect("2");
                    Select(vm, 2);

                    // The coefficients served for serial 1234567 include a C gage factor of 1.25.
                    // Reading them back from the sensor and comparing them with AreCoefsEqual
                    // proves they were written.
                    Assert.True(await vm.WriteCalValues(2));
                    MEMS_CalValues served = vm.MemsCal;
                    Assert.Equal(1.25, served.CaxisLinearGageFactor);
                    Assert.True(vm.GetCalibrationValues(2).AreCoefsEqual(served));

                    // The server has no serial 1 and answers 404, which surfaces as an exception
                    // with the message "HttpNotFoundException".
                    vm.NewSerialNum = 1;
                    Exception x = await Assert.ThrowsAnyAsync<Exception>(() => vm.WriteCalValues(2));
                    Assert.Equal("HttpNotFoundException", x.Message);
                }
                finally
                {
                    // The server loops forever, and disposing the Process does not stop it, so it
                    // is killed here.
                    server.Kill();
                }
            }
        }

        [Fact]
        public void SaveDataWritesTheHeaderOnceThenAppendsOrOverwrites()
        {
            // The temp file is deleted straight away so that the first save finds no file and
            // writes the header.
            string path = Path.GetTempFileName();
            File.Delete(path);
            GenericStringVM vm = SensorLine.NewVM();
            // One row at address 0x0200 holding three bytes.
            vm.ReadingRows.Add(new HexRow(0x0200, new byte[] { 0x41, 0x00, 0xFF }));

            vm.SaveData(path, false);
            vm.SaveData(path, false);
            string[] lines = File.ReadAllLines(path);
            // Two appending saves give the header plus two rows, which is three lines.
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("Date/Time,Address,B0,B1", lines[0]);
            // The address prints as four hex digits and each byte as two. The 13 trailing commas
            // are the empty fields after FF, so there are 16 byte columns in all.
            Assert.EndsWith(",0200,41,00,FF" + new string(',', 13), lines[2]);

            // Overwriting leaves only the header and one row.
            vm.SaveData(path, true);
            Assert.Equal(2, File.ReadAllLines(path).Length);
            File.Delete(path);
        }

        [Fact]
        public void AreCoefsEqualAllowsOnlyRoundingDifferences()
        {
            MEMS_CalValues cal = new MEMS_CalValues { AaxisRegressionZero = 0.1, CaxisLinearGageFactor = 1.2 };

            // A difference of 1e-7 counts as rounding, 1e-5 does not, and NaN never matches.
            Assert.True(cal.AreCoefsEqual(new MEMS_CalValues { AaxisRegressionZero = 0.1000001, CaxisLinearGageFactor = 1.2 }));
            Assert.False(cal.AreCoefsEqual(new MEMS_CalValues { AaxisRegressionZero = 0.1, CaxisLinearGageFactor = 1.20001 }));
            Assert.False(cal.AreCoefsEqual(new MEMS_CalValues { AaxisRegressionZero = double.NaN, CaxisLinearGageFactor = 1.2 }));
        }

        /// <summary>
        /// What the window does when a sensor is selected.
        /// </summary>
        static void Select(GenericStringVM vm, byte address)
        {
            // Metadata is read first, since the other reads depend on the model and hardware it
            // sets.
            vm.ReadMetaData(address);
            vm.UpdateDropMetaData(address);
            vm.UpdateOrientation(address);
            vm.GetCalibrationValues(address);
        }

        static Reading Read(GenericStringVM vm, byte address)
        {
            vm.ReadMetaData(address);
            return vm.GetSensorReading(new Address(address, 0));
        }
    }
}
