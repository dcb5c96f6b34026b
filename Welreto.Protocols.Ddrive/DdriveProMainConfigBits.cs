/*
 * Flags for the Ddrive+ main controller configuration.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProMainConfigBits
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum DdriveProMainConfigBits
    {
        None            = 0x00000000,
        SendTime        = 0x00000001,
        RequestTime     = 0x00000002,
        Time_Format     = 0x00000004,
        /// <summary>
        /// Bits 3 to 14 have no name here; Display is bit 15, the same value as
        /// DdriveProConfigBits.display.
        /// </summary>
        Display         = 0x00008000,
    }
}
