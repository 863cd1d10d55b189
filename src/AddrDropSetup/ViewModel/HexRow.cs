/*
 * Represents one row of a hex dump: up to sixteen bytes read starting at a register address, held
 * in the nullable properties B0 to B15, plus their printable-ASCII rendering. The constructor
 * fills these properties by reflection, looking each one up by its name, and ToString reads them
 * back the same way. ToString writes one delimited report line, and GetHeader writes the matching
 * column header, both through members of ReadingRow.
 */
using AddressableStrings.SensorCore;
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ElectronicAssyApps.AddrDropSetup.ViewModel
{
    public class HexRow : ReadingRow
    {
        private int _address = 0;

        public String AsciiSfx { get; set; }

        public int Address
        {
            get
            {
                return _address;
            }
        }
        public byte? B0 { get; set; } = null;
        public byte? B1 { get; set; } = null;
        public byte? B2 { get; set; } = null;
        public byte? B3 { get; set; } = null;
        public byte? B4 { get; set; } = null;
        public byte? B5 { get; set; } = null;
        public byte? B6 { get; set; } = null;
        public byte? B7 { get; set; } = null;
        public byte? B8 { get; set; } = null;
        public byte? B9 { get; set; } = null;
        public byte? B10 { get; set; } = null;
        public byte? B11 { get; set; } = null;
        public byte? B12 { get; set; } = null;
        public byte? B13 { get; set; } = null;
        public byte? B14 { get; set; } = null;
        public byte? B15 { get; set; } = null;

        public HexRow()
        {
        }

        /// <summary>
        /// response may hold at most sixteen bytes; a seventeenth would look up a property B16,
        /// which does not exist, and throw. A null response also throws.
        /// </summary>
        public HexRow(int reg_addr, byte[] response) : this()
        {
            _address = reg_addr;
            StringBuilder sb = new StringBuilder();
            Type t = this.GetType();
            int ix = 0;
            foreach (byte b in response)
            {
                // The byte is boxed and stored into the byte? property, so B0 receives
                // response[0], B1 receives response[1], and so on.
                t.GetProperty(string.Format("B{0}", ix++)).SetValue(this, b);
                sb.Append(GetPrintableChar(b));
            }
            AsciiSfx = sb.ToString();

            // blank out any elements not returned
            ix = response.Length;
            // For a 10-byte response this leaves B10 to B15 null, and ToString writes them as
            // empty fields.
            while (ix < 16)
            {
                t.GetProperty(string.Format("B{0}", ix)).SetValue(this, null);
                ix++;
            }
        }

        private string GetPrintableChar(byte b)
        {
            string sresult = ".";
            // Only printable ASCII (space through tilde) is shown as itself: 0x41 becomes "A",
            // while 0x0A or 0xC8 becomes ".".
            if (b >= 32 && b <= 126)
            {
                sresult = ((char)b).ToString();
            }
            return sresult;
        }

        #region ReadingRow

        /// <summary>
        /// Returns string containing header row for this classes ToDelimString
        /// </summary>
        /// <returns></returns>
        public override string GetHeader()
        {
            // The header has 18 columns, Date/Time, Address and B0 to B15, matching the field
            // order written by ToString.
            StringBuilder sb = new StringBuilder(string.Format("Date/Time{0}Address", _delim));
            for (int ix = 0; ix < 16; ix++)
            {
                sb.Append(string.Format("{0}B{1}", _delim, ix));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns formatted version of this object for report files
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // X4 pads the address to at least four uppercase hex digits, so 255 becomes 00FF.
            StringBuilder sb = new StringBuilder(string.Format("{0}{1}{2:X4}", TimeStamp, _delim, Address));
            Type t = this.GetType();
            for (int ix = 0; ix < 16; ix++)
            {
                PropertyInfo pi = t.GetProperty(string.Format("B{0}", ix));
                try
                {
                    // A null property comes back from GetValue as null, and unboxing it to byte
                    // throws. The catch below then writes just the delimiter, so every row keeps
                    // all 18 columns.
                    sb.Append(string.Format("{0}{1:X2}", _delim, (byte)pi.GetValue(this, null)));
                }
                catch (NullReferenceException)
                {
                    // for some reason nullable didn't work so do it this way instead
                    sb.Append(string.Format("{0}", _delim));
                }
            }
            return sb.ToString();
        }
        #endregion ReadingRow
    }
}
