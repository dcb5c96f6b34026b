/*
 * Flags for the Ddrive+ power controller configuration.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProPowerConfigBits
    /// </summary>
    [ComVisible(true)]
    [Flags]
    public enum DdriveProPowerConfigBits
    {
        none              = 0x00000000,
        AutopowerON       = 0x00000001,
        /// <summary>
        /// AutopowerON is 0x1 here but autopower is 0x10 in DdriveProConfigBits, so values do not
        /// map by cast.
        /// </summary>
        BAUTRATE500000    = 0x00000080,
    }
}
