/*
 * Formatting helpers for logging the bytes that go over the wire.
 */
using System.Linq;

namespace ProtocolHelper
{
    public static class DebugHelper
    {
        /// <summary>
        /// The prefix followed by each byte as two hex digits, separated by spaces, e.g.
        /// "Command: 01 06 01 18".
        /// </summary>
        public static string ByteArrayToHexString(string prefix, byte[] bytes)
        {
            return prefix + string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }
    }
}
