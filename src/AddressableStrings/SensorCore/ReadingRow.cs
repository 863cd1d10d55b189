/*
 * One row of a saved report: a subclass writes its header with GetHeader() and each row with
 * ToString(), both separated by _delim.
 */
using System;

namespace AddressableStrings.SensorCore
{
    public abstract class ReadingRow
    {
        protected string _delim = ",";

        /// <summary>
        /// When the row was made.
        /// </summary>
        public DateTime TimeStamp { get; set; } = DateTime.Now;

        public abstract string GetHeader();
    }
}
