using System;

namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Defines bitwise-combined, possible device event types.
    /// </summary>
    [Flags]
    public enum Ftd2xxEvents : uint
    {
        /// <summary>
        /// No event.
        /// </summary>
        None = 0,

        /// <summary>
        /// Character received.
        /// </summary>
        RxChar = 1,

        /// <summary>
        /// Modem status changed.
        /// </summary>
        ModemStatus = 2,

        /// <summary>
        /// Line status changed.
        /// </summary>
        LineStatus = 4,
    }
}
