/*
 * Three distinct shared instances act as named values; the constructor is private, so no others
 * can exist and callers compare them by reference.
 */
namespace Welreto.Protocols.Ddrive
{
    public class DdriveChannelChange
    {
        private DdriveChannelChange()
        {
        }

        public static readonly DdriveChannelChange XOffXOn =
            new DdriveChannelChange();
        public static readonly DdriveChannelChange XOffXOn_XOffActuatorNotPresentXOn =
            new DdriveChannelChange();
        public static readonly DdriveChannelChange XOffXOn_XOffUnitNotAvailableXOn =
            new DdriveChannelChange();
    }
}
