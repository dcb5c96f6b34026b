/*
 * Flags for the Ddrive+ configuration word, bits 0 to 15.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProConfigBits
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum DdriveProConfigBits
    {
        none            = 0x00000000,
        /// <summary>
        /// send_time, get_time, timeformat and display have the same values as SendTime,
        /// RequestTime, Time_Format and Display in DdriveProMainConfigBits.
        /// </summary>
        send_time       = 0x00000001,
        get_time        = 0x00000002,
        timeformat      = 0x00000004,
        numberformat    = 0x00000008,
        autopower       = 0x00000010,
        hexformat       = 0x00000020,
        softstart       = 0x00000040,
        autopos         = 0x00000080,
        /// <summary>
        /// bit8 to bit13 are named only by position.
        /// </summary>
        bit8            = 0x00000100,
        bit9            = 0x00000200,
        bit10           = 0x00000400,
        bit11           = 0x00000800,
        bit12           = 0x00001000,
        bit13           = 0x00002000,
        automeasure     = 0x00004000,
        display         = 0x00008000,
    }
}
