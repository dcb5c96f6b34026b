/*
 * Fixed slot limits, giving a SlotCount of 3 for slots 0 to 2, plus a filter value range from 0 to
 * 20000.
 */
namespace Welreto.Protocols.Ddrive
{
    public static class DdriveProCodec
    {
        // [ const

        public const byte SlotMaximum =
            2;

        public const byte ExtendedSlotMaximum =
            8;

        public const byte SlotMinimum =
            0;

        public const float FilterMin = 
            0;

        public const float FilterMax = 
            20000;

        // ] const


        public static int SlotCount
        {
            get { return SlotMaximum + 1; }
        }
    }
}
