/*
 * Kinds of sensor string. Their values are GenericStringVM's string types, so Addressable (0)
 * takes the standard register map, not the LC-4 one.
 */
namespace ElectronicAssyApps.AddrDropSetup.Model
{
    public static class DropsSeparatedConst
    {
        public enum StringTypeEnum
        {
            Addressable = 0
        }
    }
}
