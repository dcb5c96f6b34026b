namespace Welreto.Visa
{
    /// <summary>
    /// Attributes read and set with viGetAttribute and viSetAttribute.
    /// </summary>
    public enum VisaAttribute : uint
    {
        /// <summary>
        /// Timeout of the I/O operations, in milliseconds.
        /// </summary>
        TMO_VALUE = 0x3FFF001A,

        /// <summary>
        /// Baud rate of the serial interface.
        /// </summary>
        ASRL_BAUD = 0x3FFF0021,

        /// <summary>
        /// Number of data bits in each frame.
        /// </summary>
        ASRL_DATA_BITS = 0x3FFF0022,

        /// <summary>
        /// Parity used with every frame.
        /// </summary>
        ASRL_PARITY = 0x3FFF0023,

        /// <summary>
        /// Number of stop bits, in tenths.
        /// </summary>
        ASRL_STOP_BITS = 0x3FFF0024,

        /// <summary>
        /// Flow control of the serial interface.
        /// </summary>
        ASRL_FLOW_CNTRL = 0x3FFF0025,

        /// <summary>
        /// Number of bytes available in the low-level receive buffer.
        /// </summary>
        ASRL_AVAIL_NUM = 0x3FFF00AC,

        /// <summary>
        /// How reads end.
        /// </summary>
        ASRL_END_IN = 0x3FFF00B3,

        /// <summary>
        /// How writes end.
        /// </summary>
        ASRL_END_OUT = 0x3FFF00B4,

        /// <summary>
        /// Character that replaces a byte received with a parity error.
        /// </summary>
        ASRL_REPLACE_CHAR = 0x3FFF00BE,

        /// <summary>
        /// XON character of the XON/XOFF flow control.
        /// </summary>
        ASRL_XON_CHAR = 0x3FFF00C1,

        /// <summary>
        /// XOFF character of the XON/XOFF flow control.
        /// </summary>
        ASRL_XOFF_CHAR = 0x3FFF00C2,
    }
}
