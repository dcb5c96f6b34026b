using System;

namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Defines bitwise-combined, possible modem status register states.
    /// </summary>
    /// <remarks>
    /// Modem status register has the following format:
    /// (MSB) CD RI DSR CTS Ddelta TEdelta DDelta CTSDelta
    ///       OE PE FE BI THRE TSRE RXFIFOdata RXTXempty Error
    /// </remarks>
    [Flags]
    public enum Ftd2xxModemStates : uint
    {
        /// <summary>
        /// No states.
        /// </summary>
        None = 0,

        /// <summary>
        /// Clear to send (CTS).
        /// </summary>
        ClearToSend = 0x00000010,

        /// <summary>
        /// Data set ready (DSR).
        /// </summary>
        DataSetReady = 0x00000020,

        /// <summary>
        /// Ring indicator (RI).
        /// </summary>
        RingIndicator = 0x00000040,

        /// <summary>
        /// Data carrier detect (DCD).
        /// </summary>
        DataCarrierDetect = 0x00000080,

        /// <summary>
        /// Overrun error.
        /// </summary>
        OverrunError = 0x00000200,

        /// <summary>
        /// Parity error.
        /// </summary>
        ParityError = 0x00000400,

        /// <summary>
        /// Frame error.
        /// </summary>
        FramingError = 0x00000800,

        /// <summary>
        /// Break error.
        /// </summary>
        BreakInterrupt = 0x00001000,
    }
}
