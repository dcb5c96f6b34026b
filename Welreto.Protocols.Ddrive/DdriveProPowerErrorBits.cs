/*
 * Flags for power controller errors: a power-good bit and a min/max pair per supply rail.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProPowerErrorBits
    /// </summary>
    [ComVisible(true)]
    [Flags]
    public enum DdriveProPowerErrorBits
    {
        None            = 0x00000000,
        /// <summary>
        /// Powergood is 0x1 here but 0x2 in DdriveProPowerStatusBits; bits 1 to 7 have no name.
        /// </summary>
        Powergood       = 0x00000001,
        /// <summary>
        /// Each rail's max bit is its min bit shifted left by one, starting at bit 8: V5_0_max =
        /// V5_0_min &lt;&lt; 1 = 0x20000.
        /// </summary>
        V1_2_min        = 0x00000100,
        V1_2_max        = 0x00000200,
        V1_3_min        = 0x00000400,
        V1_3_max        = 0x00000800,
        V2_5_min        = 0x00001000,
        V2_5_max        = 0x00002000,
        V3_3_min        = 0x00004000,
        V3_3_max        = 0x00008000,
        V5_0_min        = 0x00010000,
        V5_0_max        = 0x00020000,
        VP15_min        = 0x00040000,
        VP15_max        = 0x00080000,
        VM15_min        = 0x00100000,
        VM15_max        = 0x00200000,
        VP15HV_min      = 0x00400000,
        VP15HV_max      = 0x00800000,
        VM15HV_min      = 0x01000000,
        VM15HV_max      = 0x02000000,
        V24_min         = 0x04000000,
        V24_max         = 0x08000000,
        V30_min         = 0x10000000,
        V30_max         = 0x20000000,
        V140_min        = 0x40000000,
        /// <summary>
        /// 0x80000000 does not fit int, so unchecked gives int.MinValue; a value with this bit set
        /// is negative, so test it with &amp; rather than a sign or size comparison.
        /// </summary>
        V140_max        = unchecked((int)0x80000000),
    }
}
