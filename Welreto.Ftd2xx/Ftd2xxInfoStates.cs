using System;

namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Defines bitwise-combined, possible device information states.
    /// </summary>
    [Flags]
    public enum Ftd2xxInfoStates : uint
    {
        /// <summary>
        /// No flags.
        /// </summary>
        None = 0,

        /// <summary>
        /// Some handle has been assigned to the device.
        /// </summary>
        PortIsOpen = 1,

        /// <summary>
        /// Device could be high speed.
        /// </summary>
        HighSpeedUsbDevice = 2,
    }
}
