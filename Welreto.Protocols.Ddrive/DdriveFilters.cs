/*
 * Flags selecting the Ddrive filters.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveFilters</para>
    /// </summary>
    [ComVisible(true)]
    [Flags]
    public enum DdriveFilters
    {
        None        = 0,
        Notch       = 1,
        LowPass     = 2,
        /// <summary>
        /// All is Notch | LowPass, 1 | 2 = 3, so HasFlag(Notch) is true for All.
        /// </summary>
        All         = 3,
    }
}
