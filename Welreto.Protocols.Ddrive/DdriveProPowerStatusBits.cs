/*
 * Flags for power controller status: supply state and fan speed steps.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProPowerStatusBits
    /// </summary>
    [ComVisible(true)]
    [Flags]
    public enum DdriveProPowerStatusBits
    {
        None            = 0x00000000,
        Volt_On         = 0x00000001,
        Powergood       = 0x00000002,
        NTButton        = 0x00000004,
        FanNT_6V        = 0x00000008,
        FanNT_9V        = 0x00000010,
        FanNT_12V       = 0x00000020,
        /// <summary>
        /// The AMP fan bits are the NT fan bits shifted left by three: FanAMP_9V = FanNT_9V
        /// &lt;&lt; 3 = 0x80.
        /// </summary>
        FanAMP_6V       = 0x00000040,
        FanAMP_9V       = 0x00000080,
        FanAMP_12V      = 0x00000100,
    }
}
