/*
 * Flags for the Ddrive+ communication status, three bits per controller: found, 500000 baud, 57600
 * baud.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProComStatusBits
    /// </summary>
    [ComVisible(true)]
    [Flags]
    public enum DdriveProComStatusBits
    {
        none                = 0x00000000,
        NCNT_found          = 0x00000001,
        NCNT_Baud_500000    = 0x00000002,
        NCNT_Baud_57600     = 0x00000004,
        /// <summary>
        /// Each group is the NCNT group shifted by three bits per step: NCNT_found 0x1 &lt;&lt; 3 =
        /// FCNT_found 0x8, and &lt;&lt; 6 = DCNT_found 0x40.
        /// </summary>
        FCNT_found          = 0x00000008,
        FCNT_Baud_500000    = 0x00000010,
        FCNT_Baud_57600     = 0x00000020,
        DCNT_found          = 0x00000040,
        DCNT_Baud_500000    = 0x00000080,
        DCNT_Baud_57600     = 0x00000100,
    }
}
