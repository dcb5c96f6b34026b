namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Defines several possible modes of listing devices by the FTD2XX library.
    /// </summary>
    /// <remarks>
    /// These can be combined bitwise with a device index (starting at 0) to refine the listing process.
    /// </remarks>
    public enum Ftd2xxListingKind : uint
    {
        /// <summary>
        /// List all devices.
        /// </summary>
        All = 0x20000000,

        /// <summary>
        /// List specific device.
        /// </summary>
        ByIndex = 0x40000000,

        /// <summary>
        /// Only list count of devices.
        /// </summary>
        NumberOnly = 0x80000000,
    }
}
