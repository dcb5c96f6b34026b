/*
 * Flags naming the Ddrive+ controllers, one bit each, so several can be selected at once; Main |
 * Power = 0x3.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProDeviceController
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum DdriveProDeviceController
    {
        None            = 0x00000000,
        Main            = 0x00000001,
        Power           = 0x00000002,
        Front           = 0x00000004,
        Display         = 0x00000008,
        Communication   = 0x00000010,
    }
}
