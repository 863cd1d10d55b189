/*
 * Values shared by the addressable-string view models.
 */
namespace AddressableStrings.Utils
{
    public static class Constants
    {
        /// <summary>
        /// Unlocks the next write to a register of 512 and up; least significant byte first.
        /// </summary>
        public static readonly byte[] MEMS_PASSWORD = { 0x5A, 0xC3, 0x0F, 0x81 };
        public static readonly byte[] LC4_PASSWORD = { 0x34, 0x12, 0xCD, 0xAB };

        /// <summary>
        /// The axes that an invert code 0x00-0x07 turns over: bit 0 is A, bit 1 B, bit 2 C.
        /// </summary>
        public static readonly string[] INVERSIONS = { "None", "A", "B", "A, B", "C", "A, C", "B, C", "A, B, C" };

        /// <summary>
        /// The axis order that a transpose code 0x0000-0x0500 sets; the first two need no C axis.
        /// </summary>
        public static readonly string[] TRANSPOSITIONS = { "A B C", "B A C", "A C B", "C B A", "B C A", "C A B" };
    }
}
