/*
 * Test helper: socat puts a pseudo-terminal in front of the sensor-string stand-in (or of a
 * second pty that a test answers itself), and Connect builds a GenericStringVM as BaseWindow
 * does and searches the string the way choosing a port does.
 */
using ElectronicAssyApps.AddrDropSetup.Model;
using ElectronicAssyApps.AddrDropSetup.ViewModel;
using ElectronicAssyApps.NodeAddressModifier.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace NodeAddressModifier.Tests
{
    sealed class SensorLine : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly Process _socat;
        readonly List<GenericStringVM> _vms = new List<GenericStringVM>();

        SensorLine(string peer)
        {
            Directory.CreateDirectory(Dir);
            _socat = Start("socat", $"pty,raw,echo=0,link={Port} \"{string.Format(peer, Dir)}\"");
            WaitFor(() => File.Exists(Port) && (!peer.StartsWith("pty") || File.Exists(Device)));
        }

        public string Port => Path.Combine(Dir, "tty");
        public string Device => Path.Combine(Dir, "device");

        /// <summary>
        /// The stand-in simulating these sensors (address/model/serial/hardware/values).
        /// </summary>
        public static SensorLine Of(params string[] sensors)
        {
            return new SensorLine($"EXEC:mono {Path.Combine(Bin, "SensorString.exe")} {string.Join(" ", sensors)}");
        }

        /// <summary>
        /// A second pty at Device, where the test plays the sensor.
        /// </summary>
        public static SensorLine Pair()
        {
            return new SensorLine("pty,raw,echo=0,link={0}/device");
        }

        public static Process Start(string file, string args)
        {
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 400 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        public static GenericStringVM NewVM()
        {
            Dictionary<string, string> modelHash = new Dictionary<string, string>();
            foreach (var family in new[] { ("6150E", Settings.Default.VALID_6150E_MNS), ("8020-30", Settings.Default.VALID_8020_30_MNS),
                                           ("3810A", Settings.Default.VALID_3810A_MNS), ("3810B", Settings.Default.VALID_3810B_MNS) })
                foreach (string model in family.Item2.Split(','))
                    modelHash[model] = family.Item1;
            return new GenericStringVM(modelHash) { StringDropType = (byte)DropsSeparatedConst.StringTypeEnum.Addressable };
        }

        /// <summary>
        /// A view model on this port that has searched range at 9600 baud.
        /// </summary>
        public GenericStringVM Connect(string range)
        {
            GenericStringVM vm = NewVM();
            _vms.Add(vm);
            vm.PortName = Port;
            vm.BaudRateIdx = 0;
            Assert.True(vm.CheckAddresses(range));
            WaitFor(() => vm.InitDone);
            return vm;
        }

        public void Dispose()
        {
            _vms.ForEach(vm => vm.Disconnect());
            _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(Dir, true);
        }
    }
}
