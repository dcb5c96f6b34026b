/*
 * Flags selecting which reports the Ddrive sends.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveReports</para>
    /// </summary>
    [ComVisible(true)]
    [Flags]
    public enum DdriveReports
    {
        /// <summary>
        /// ErrorsOnly is 0, so HasFlag(ErrorsOnly) is true for every value; All = 1 + 2 = 3.
        /// </summary>
        ErrorsOnly =    0,
        StatusBits =    1 << 0,
        Measurement =   2,
        All        =    StatusBits + Measurement,
    }
}
