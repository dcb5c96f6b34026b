namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Defines possible modes of opening devices by the FTD2XX library.
    /// </summary>
    /// <remarks>
    /// Values from FT_OpenEx dwFlags.
    /// </remarks>
    public enum Ftd2xxOpenByKind : uint
    {
        /// <summary>
        /// Open by a serial number.
        /// </summary>
        SerialNumber = 1,

        /// <summary>
        /// Open by a device description.
        /// </summary>
        Description = 2,

        /// <summary>
        /// Open by the location ID.
        /// </summary>
        LocationId = 4,
    }
}
