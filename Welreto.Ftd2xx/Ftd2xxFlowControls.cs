using System;

namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Defined bitwise-combined, possible flow control strategies for Rx throttling.
    /// </summary>
    [Flags]
    public enum Ftd2xxFlowControls : ushort
    {
        /// <summary>
        /// Disable flow control strategies.
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// Enable Rx/Tx hardware flow control using RTS and CTS.
        /// </summary>
        RtsCts = 0x0100,

        /// <summary>
        /// Enable Rx/Tx hardware flow control using DTR and DSR.
        /// </summary>
        DtrDsr = 0x0200,

        /// <summary>
        /// Enable Rx/Tx software flow control.
        /// </summary>
        XonXoff = 0x0400,
    }
}
