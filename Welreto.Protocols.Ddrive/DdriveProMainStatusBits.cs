/*
 * Flags for the Ddrive+ main status word, bits 0 to 15.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProMainStatusBits
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum DdriveProMainStatusBits
    {
        none            = 0x00000000,
        SECURE          = 0x00000001,
        /// <summary>
        /// The DEL and LD flags run per actuator: A n DEL = 0x2 &lt;&lt; n and A n LD = 0x10
        /// &lt;&lt; n, so A2LD = 0x40.
        /// </summary>
        A0DEL           = 0x00000002,
        A1DEL           = 0x00000004,
        A2DEL           = 0x00000008,
        A0LD            = 0x00000010,
        A1LD            = 0x00000020,
        A2LD            = 0x00000040,
        BIT7            = 0x00000080,
        BIT8            = 0x00000100,
        BIT9            = 0x00000200,
        BIT10           = 0x00000400,
        /// <summary>
        /// Bits 11 to 15 are the connection flags; a value with all five set is 0xF800.
        /// </summary>
        DSP_connect     = 0x00000800,
        CCNT_connect    = 0x00001000,
        NCNT_connect    = 0x00002000,
        FCNT_connect    = 0x00004000,
        DCNT_connect    = 0x00008000,
    }
}
