/*
 * Stand-in for a string of Modbus RTU sensors (a device), for tests and tries on a machine with
 * no sensor: serves functions 3, 6 and 16 on its standard input and output, which socat puts
 * behind a pseudo-terminal:
 *   socat pty,raw,echo=0,link=/tmp/nam/tty EXEC:"mono SensorString.exe 2/6150E/1234567/4.1/1.5/-2.25/0.5/21.5"
 * Each argument is one sensor: address/model/serial number/hardware version/reading values.
 * Registers, as the sensors have them: 256-263 reading, 280 trigger (1 puts the reading values
 * at 256, or 258 for a 3810A thermistor, 260 for a 3810B temperature sensor), 281-282 password,
 * 512 address, 513-520 model, 521-522 serial number, 523 firmware 2.1, 524 hardware, 525-536
 * calibration, 537 orientation, 543 baud prescaler (47: 9600). The right password unlocks one
 * write to a register of 512 and up; a write to 512 moves the sensor, which answers from its new
 * address. A register it lacks or a locked write gets an exception reply; a bad CRC or an address
 * it does not simulate gets silence. It computes its own CRC, apart from the program's Modbus code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace SensorString
{
    class Sensor
    {
        // Constants.MEMS_PASSWORD as the two registers hold it
        const uint Password = 0x810FC35A;

        public ushort[] Regs = new ushort[544];
        public bool Unlocked;
        ushort[] _readingWords;
        int _readingReg = 256;

        public Sensor(string spec)
        {
            string[] f = spec.Split('/');
            Regs[512] = ushort.Parse(f[0]);
            byte[] model = new byte[16];
            System.Text.Encoding.ASCII.GetBytes(f[1]).CopyTo(model, 0);
            for (int i = 0; i < 8; i++)
                Regs[513 + i] = (ushort)(model[2 * i] << 8 | model[2 * i + 1]);
            uint serial = uint.Parse(f[2]);
            Regs[521] = (ushort)(serial >> 16);
            Regs[522] = (ushort)serial;
            Regs[523] = 0x0201;
            Version hw = Version.Parse(f[3]);
            Regs[524] = (ushort)(hw.Major << 8 | hw.Minor);
            Regs[543] = 47;
            _readingWords = f.Skip(4).SelectMany(v =>
            {
                uint bits = BitConverter.ToUInt32(BitConverter.GetBytes(float.Parse(v, CultureInfo.InvariantCulture)), 0);
                return new[] { (ushort)(bits >> 16), (ushort)bits };
            }).ToArray();
            if (f[1] == "3810A")
                _readingReg = 258;
            else if (f[1] == "3810B")
                _readingReg = 260;
        }

        public static bool Holds(int reg, int count)
        {
            return count > 0 && ((reg >= 256 && reg + count <= 283) || (reg >= 512 && reg + count <= 544));
        }

        /// <summary>
        /// Writes words from reg on; returns the exception code, or 0.
        /// </summary>
        public byte Write(int reg, ushort[] words)
        {
            if (!Holds(reg, words.Length))
                return 2;
            if (reg >= 512)
            {
                if (!Unlocked)
                    return 3;
                Unlocked = false;
            }
            words.CopyTo(Regs, reg);
            if (reg == 281 && words.Length == 2)
                Unlocked = ((uint)words[0] << 16 | words[1]) == Password;
            if (reg == 280 && words[0] == 1)
                _readingWords.CopyTo(Regs, _readingReg);
            return 0;
        }
    }

    class Program
    {
        static Stream _in = Console.OpenStandardInput(), _out = Console.OpenStandardOutput();

        static void Main(string[] args)
        {
            List<Sensor> sensors = args.Select(a => new Sensor(a)).ToList();
            while (true)
            {
                List<byte> frame = Read(2);
                if (frame[1] == 3 || frame[1] == 6)
                    frame.AddRange(Read(6));
                else if (frame[1] == 16)
                {
                    frame.AddRange(Read(5));
                    frame.AddRange(Read(frame[6] + 2));
                }
                else
                    continue;

                int n = frame.Count;
                if (Crc(frame, n - 2) != (frame[n - 2] | frame[n - 1] << 8))
                    continue;
                Sensor sensor = sensors.FirstOrDefault(s => s.Regs[512] == frame[0]);
                if (sensor != null)
                    Reply(sensor, frame);
            }
        }

        static void Reply(Sensor sensor, List<byte> frame)
        {
            int reg = frame[2] << 8 | frame[3],
                value = frame[4] << 8 | frame[5];
            List<byte> reply = new List<byte> { frame[0], frame[1] };
            byte error = 0;
            if (frame[1] == 3)
            {
                if (!Sensor.Holds(reg, value))
                    error = 2;
                reply.Add((byte)(2 * value));
                for (int r = reg; error == 0 && r < reg + value; r++)
                    reply.AddRange(new[] { (byte)(sensor.Regs[r] >> 8), (byte)sensor.Regs[r] });
            }
            else
            {
                ushort[] words = frame[1] == 6 ? new[] { (ushort)value }
                    : Enumerable.Range(0, value).Select(i => (ushort)(frame[7 + 2 * i] << 8 | frame[8 + 2 * i])).ToArray();
                error = sensor.Write(reg, words);
                reply[0] = (byte)sensor.Regs[512];
                reply.AddRange(frame.GetRange(2, 4));
            }
            if (error != 0)
                reply = new List<byte> { frame[0], (byte)(frame[1] | 0x80), error };
            ushort crc = Crc(reply, reply.Count);
            reply.Add((byte)crc);
            reply.Add((byte)(crc >> 8));
            _out.Write(reply.ToArray(), 0, reply.Count);
            _out.Flush();
        }

        static List<byte> Read(int count)
        {
            byte[] buf = new byte[count];
            for (int got = 0; got < count;)
            {
                int n = _in.Read(buf, got, count - got);
                if (n <= 0)
                    Environment.Exit(0);
                got += n;
            }
            return buf.ToList();
        }

        static ushort Crc(List<byte> bytes, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1);
            }
            return crc;
        }
    }
}
