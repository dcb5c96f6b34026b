namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Defines known device types supported by the FTD2XX driver.
    /// </summary>
    /// <seealso cref="Ftd2xxDeviceListInfoNode.DeviceType"/>
    public enum Ftd2xxDeviceType : uint
    {
        #pragma warning disable SA1602

        /// <summary>
        /// The device is of type FT232BM or FT245BM.
        /// </summary>
        Ft232BM = 0,

        /// <summary>
        /// The device is of type FT232AM or FT245AM.
        /// </summary>
        Ft232AM = 1,

        /// <summary>
        /// The device is of type FT100AX.
        /// </summary>
        Ft100AX = 2,

        /// <summary>
        /// The device is of unknown type.
        /// </summary>
        Unknown = 3,

        /// <summary>
        /// The device is of type FT2232C.
        /// </summary>
        Ft2232C = 4,

        /// <summary>
        /// The device is of type FT232R.
        /// </summary>
        Ft232R = 5,

        /// <summary>
        /// The device is of type FT2232H.
        /// </summary>
        Ft2232H = 6,

        /// <summary>
        /// The device is of type FT4232H.
        /// </summary>
        Ft4232H = 7,

        /// <summary>
        /// The device is of type FT232H.
        /// </summary>
        Ft232H = 8,

        /// <summary>
        /// The device is of type FT-X.
        /// </summary>
        XSeries = 9,

        #pragma warning restore SA1602
    }
}
