/*
 * Four distinct shared instances serve as named values; since the constructor is private, no other
 * instances exist and callers compare them by reference identity.
 */
namespace Welreto.Protocols.Ddrive
{
    public class DdriveChannelQuery
    {
        private DdriveChannelQuery()
        {
        }

        public static readonly DdriveChannelQuery XOffValueXOnOrXOffChannelNotPresentXOn =
            new DdriveChannelQuery();
        public static readonly DdriveChannelQuery XOffValueXOnOrXOffUnitNotAvailableXOn =
            new DdriveChannelQuery();
        public static readonly DdriveChannelQuery XOffXOnValueOrXOffActuatorNotPresentXOn =
            new DdriveChannelQuery();
        public static readonly DdriveChannelQuery XOffXOnValueOrXOffXOn =
            new DdriveChannelQuery();
    }
}
