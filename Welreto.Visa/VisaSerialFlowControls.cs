using System;

namespace Welreto.Visa
{
    /// <summary>
    /// Flow control of the serial interface.
    /// </summary>
    [Flags()]
    public enum VisaSerialFlowControls : ushort
    {
        /// <summary>
        /// No flow control.
        /// </summary>
        None = 0,

        /// <summary>
        /// XON/XOFF characters.
        /// </summary>
        XOnXOff = 1,

        /// <summary>
        /// RTS/CTS lines.
        /// </summary>
        RtsCts = 2,

        /// <summary>
        /// DTR/DSR lines.
        /// </summary>
        DtrDsr = 4,
    }
}
