namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Medium over which a d-Drive Pro is connected; the value indexes its per-medium settings.
    /// </summary>
    public enum DdriveProControllerCommunicationMedium : short
    {
        /// <summary>
        /// RS-232 serial port.
        /// </summary>
        Serial = 0,

        /// <summary>
        /// USB virtual serial port.
        /// </summary>
        USB = 1,

        /// <summary>
        /// TCP/IP network.
        /// </summary>
        TCP = 2
    }
}
