/*
 * Flags for overload and underload, two bits per actuator.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProErrorBits
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum DdriveProErrorBits
    {
        none        = 0x00000000,
        /// <summary>
        /// Actuator n overload is 1 &lt;&lt; 2n and underload 2 &lt;&lt; 2n; Act2_udl = 2 &lt;&lt;
        /// 4 = 0x20.
        /// </summary>
        Act0_ovl    = 0x00000001,
        Act0_udl    = 0x00000002,
        Act1_ovl    = 0x00000004,
        Act1_udl    = 0x00000008,
        Act2_ovl    = 0x00000010,
        Act2_udl    = 0x00000020,
    }
}
