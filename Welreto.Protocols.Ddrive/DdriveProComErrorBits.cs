/*
 * Flags for the Ddrive+ communication error bits.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProComErrorBits
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum DdriveProComErrorBits
    {
        None                = 0x00000000,
        /// <summary>
        /// These positions differ from DdriveProMainErrorBits, where NCNT is 0x2 and FCNT 0x8, so
        /// values must not be cast between the two enums.
        /// </summary>
        NCNT_not_found      = 0x00000001,
        FCNT_not_found      = 0x00000002,
        DCNT                = 0x00000004,
    }
}
