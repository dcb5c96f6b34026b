/*
 * Flags for the Ddrive+ front configuration.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProFrontConfigBits
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum DdriveProFrontConfigBits
    {
        none              = 0x00000000,
        BUTTON1_TOGGLE    = 0x00000001,
        BUTTON2_TOGGLE    = 0x00000002,
        BUTTON3_TOGGLE    = 0x00000004,
        /// <summary>
        /// Bits 3 to 6 have no name; BAUTRATE500000 at 0x80 has the same value as in
        /// DdriveProPowerConfigBits.
        /// </summary>
        BAUTRATE500000    = 0x00000080,
    }
}
