/*
 * Order in which the two 16-bit words of a 32-bit value travel; each word is sent high byte first.
 */
namespace ProtocolHelper
{
    public enum Int32ByteOrder
    {
        /// <summary>
        /// Most significant word first.
        /// </summary>
        MSW_LSW,
        /// <summary>
        /// Least significant word first.
        /// </summary>
        WORD_SWAPPED
    }
}
