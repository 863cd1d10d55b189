/*
 * Modbus RTU over a serial port: writes a query's frame and reads the one reply that answers it.
 * A reply's length follows from its function code: 5 bytes for an exception, 5 plus the byte
 * count for a read, 8 for a write.
 */
using Modbus;
using System;
using System.IO.Ports;

namespace TransportReadWrite
{
    public class SerialTransport
    {
        readonly SerialPort _port;

        public SerialTransport(string portName, int baudRate, int stopBits)
        {
            _port = new SerialPort(portName, baudRate, Parity.None, 8, (StopBits)stopBits);
            _port.Open();
        }

        public void Close()
        {
            _port.Close();
        }

        /// <summary>
        /// Sends the query and decodes its reply into response. A try fails when no whole reply
        /// comes within timeoutMs, or when the reply is from another address or fails its CRC;
        /// when all tries failed, TimeoutException. A Modbus exception reply throws
        /// InvalidOperationException at once.
        /// </summary>
        public void SendAndReceive(ModbusRtuQuery query, ModbusRtuResponse response, int tries, int timeoutMs)
        {
            byte[] request = query.AsBytes();
            _port.ReadTimeout = timeoutMs;
            for (int i = 0; i < tries; i++)
            {
                _port.DiscardInBuffer();
                _port.Write(request, 0, request.Length);

                byte[] frame;
                try
                {
                    frame = ReadFrame();
                }
                catch (TimeoutException)
                {
                    continue;
                }

                int crc = frame[frame.Length - 2] | (frame[frame.Length - 1] << 8);
                if (frame[0] != query.Address || crc != ModbusRtuQuery.Crc16(frame, frame.Length - 2))
                {
                    continue;
                }
                if ((frame[1] & 0x80) != 0)
                {
                    throw new InvalidOperationException($"Modbus exception {frame[2]} from address {frame[0]}");
                }
                response.Decode(frame);
                return;
            }
            throw new TimeoutException($"No valid reply from address {query.Address} after {tries} tries");
        }

        byte[] ReadFrame()
        {
            byte[] head = new byte[3];
            Fill(head, 0, 3);
            int length = (head[1] & 0x80) != 0 ? 5 : head[1] == 3 ? 5 + head[2] : 8;
            byte[] frame = new byte[length];
            head.CopyTo(frame, 0);
            Fill(frame, 3, length - 3);
            return frame;
        }

        void Fill(byte[] buf, int offset, int count)
        {
            while (count > 0)
            {
                int n = _port.Read(buf, offset, count);
                offset += n;
                count -= n;
            }
        }
    }
}
