/*
 * The rules of the wire libraries that every job rests on.
 */
using Modbus;
using ProtocolHelper;
using ProtocolHelper.DataFieldTypes;
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using TransportReadWrite;
using Xunit;

namespace NodeAddressModifier.Tests
{
    public class WireTests
    {
        [Fact]
        public void QueriesAreRtuFramesWithTheCrcLowByteFirst()
        {
            // A read of one register at 0 from address 1 gives CRC 0x0A84, which is sent as 84 0A.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A },
                         new ReadSingleRegisterQuery(1, 0).AsBytes());
            // Function 16 writes two registers from 1, with byte count 4, followed by the four
            // data bytes and the CRC.
            Assert.Equal(new byte[] { 0x01, 0x10, 0x00, 0x01, 0x00, 0x02, 0x04, 0x00, 0x0A, 0x01, 0x02, 0x92, 0x30 },
                         new ModbusRtuWriteBlockQuery(1, 1, new byte[] { 0x00, 0x0A, 0x01, 0x02 }).AsBytes());
        }

        [Fact]
        public void ThirtyTwoBitValuesTravelHighWordFirstUnlessWordSwapped()
        {
            // MSW_LSW is plain big-endian. WORD_SWAPPED sends the low word 3344 first, with each
            // word still high byte first.
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, new LongDataField(Int32ByteOrder.MSW_LSW) { Value = 0x11223344 }.AsBytes());
            Assert.Equal(new byte[] { 0x33, 0x44, 0x11, 0x22 }, new LongDataField(Int32ByteOrder.WORD_SWAPPED) { Value = 0x11223344 }.AsBytes());
            // 1.5f is 0x3FC00000.
            Assert.Equal(new byte[] { 0x3F, 0xC0, 0x00, 0x00 }, new FloatOrderField(Int32ByteOrder.MSW_LSW) { Value = 1.5f }.AsBytes());

            uint idx = 1;
            LongDataField swapped = new LongDataField(Int32ByteOrder.WORD_SWAPPED);
            // Unpacking starts at index 1, skipping the leading 0xEE, and advances the index by
            // four to 5.
            swapped.UnPack(new byte[] { 0xEE, 0x33, 0x44, 0x11, 0x22 }, ref idx);
            Assert.Equal(0x11223344u, swapped.Value);
            Assert.Equal(5u, idx);
            FloatOrderField single = new FloatOrderField(Int32ByteOrder.WORD_SWAPPED);
            idx = 0;
            single.UnPack(new byte[] { 0x00, 0x00, 0x3F, 0xC0 }, ref idx);
            Assert.Equal(1.5f, single.Value);
        }

        [Fact]
        public async Task AReplyWithABadCrcOrFromAnotherAddressIsNotTaken()
        {
            using (SensorLine line = SensorLine.Pair())
            {
                byte[] good = Frame(5, 3, 2, 0x12, 0x34),
                       badCrc = Frame(5, 3, 2, 0x12, 0x34);
                // In the 7-byte frame, index 5 is the CRC's low byte, so flipping it breaks only
                // the CRC.
                badCrc[5] ^= 0xFF;
                // The replies go out in order: a bad CRC, then the wrong address 6, then a good
                // reply. Each rejected try resends the query, so all three queries must be read
                // and the third reply decoded.
                Task<int> sensor = Answer(line, badCrc, Frame(6, 3, 2, 0x12, 0x34), good);
                SerialTransport transport = new SerialTransport(line.Port, 9600, 2);
                ReadSingleRegisterResponse response = new ReadSingleRegisterResponse();

                transport.SendAndReceive(new ReadSingleRegisterQuery(5, 512), response, 3, 1000);
                transport.Close();
                Assert.Equal(3, await sensor);
                Assert.Equal(0x1234, response.ValueInt16);
            }
        }

        [Fact]
        public async Task ASilentSensorEndsInTimeoutAfterItsTries()
        {
            using (SensorLine line = SensorLine.Pair())
            {
                // Three nulls stay silent, but only two tries are made. The third read waits a
                // second, times out, and the count stays at 2.
                Task<int> sensor = Answer(line, null, null, null);
                SerialTransport transport = new SerialTransport(line.Port, 9600, 2);

                // Two tries of 300 ms each both time out, which ends in a TimeoutException.
                Assert.Throws<TimeoutException>(() => transport.SendAndReceive(new ReadSingleRegisterQuery(5, 512), new ReadSingleRegisterResponse(), 2, 300));
                transport.Close();
                Assert.Equal(2, await sensor);
            }
        }

        [Fact]
        public void AModbusExceptionReplyFailsTheWrite()
        {
            using (SensorLine line = SensorLine.Of("2/6150E/1234567/4.1/0/0/0/20"))
            {
                SerialTransport transport = new SerialTransport(line.Port, 9600, 2);
                try
                {
                    // The orientation register is locked without the password
                    Assert.Throws<InvalidOperationException>(() => transport.SendAndReceive(new ModbusRtuWriteSingleQuery(2, 537, 1), new CommonDataResponse(), 3, 500));
                }
                finally
                {
                    transport.Close();
                }
            }
        }

        static byte[] Frame(params byte[] bytes)
        {
            // The CRC is appended low byte first, as in a real reply.
            ushort crc = ModbusRtuQuery.Crc16(bytes, bytes.Length);
            return bytes.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        /// <summary>
        /// Plays the sensor on the line's second pty: reads a query for each reply and sends the
        /// reply, or nothing for null; counts the queries read until none comes for a second.
        /// </summary>
        static Task<int> Answer(SensorLine line, params byte[][] replies)
        {
            // The port is opened before the task starts, so it is already listening when the
            // transport writes.
            SerialPort port = new SerialPort(line.Device) { ReadTimeout = 1000 };
            port.Open();
            return Task.Run(() =>
            {
                int queries = 0;
                try
                {
                    foreach (byte[] reply in replies)
                    {
                        // Each query read here is 8 bytes long, the length of a
                        // read-single-register or write-single query.
                        for (int got = 0; got < 8;)
                            got += port.Read(new byte[8], 0, 8 - got);
                        queries++;
                        if (reply != null)
                            port.Write(reply, 0, reply.Length);
                    }
                }
                catch (TimeoutException)
                {
                }
                port.Close();
                return queries;
            });
        }
    }
}
