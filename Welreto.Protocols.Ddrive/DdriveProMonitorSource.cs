/*
 * Numbers ten Ddrive+ monitor sources 0 to 9 as plain values.
 */
#region Using Directives

using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveProMonitorSource</para>
    /// </summary>
    [ComVisible(true)]
    public enum DdriveProMonitorSource
    {
        mess        = 0,
        soll        = 1,
        stell       = 2,
        err         = 3,
        errabs      = 4,
        mess_ol     = 5,
        /// <summary>
        /// Actuators 1 and 2 follow in pairs: upa n = 6 + 2(n − 1), and ipa n = upa n + 1.
        /// </summary>
        upa1        = 6,
        ipa1        = 7,
        upa2        = 8,
        ipa2        = 9,
    }
}
