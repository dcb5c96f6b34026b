/*
 * Flags for the Ddrive+ front status, mostly in groups of three bits indexed 0 to 2.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProFrontStatusBits
    /// </summary>
    [ComVisible(true)]
    [Flags]
    public enum DdriveProFrontStatusBits
    {
        None                       = 0x00000000,
        /// <summary>
        /// Within a group, index n is the group's 0 entry shifted left by n: SNX2 = SNX0 &lt;&lt; 2
        /// = 0x40 &lt;&lt; 2 = 0x100.
        /// </summary>
        STA0                       = 0x00000001,
        STA1                       = 0x00000002,
        STA2                       = 0x00000004,
        SDT0                       = 0x00000008,
        SDT1                       = 0x00000010,
        SDT2                       = 0x00000020,
        SNX0                       = 0x00000040,
        SNX1                       = 0x00000080,
        SNX2                       = 0x00000100,
        SHS0                       = 0x00000200,
        SHS1                       = 0x00000400,
        SHS2                       = 0x00000800,
        /// <summary>
        /// STBI is the only single bit, at bit 12, between the SHS and ACUSE groups; ACUSE2 at
        /// 0x8000 is the highest bit.
        /// </summary>
        STBI                       = 0x00001000,
        ACUSE0                     = 0x00002000,
        ACUSE1                     = 0x00004000,
        ACUSE2                     = 0x00008000,
    }
}
