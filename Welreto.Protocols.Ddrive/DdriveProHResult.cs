/*
 * Holds the failure HRESULTs of the Ddrive+ as negative ints.
 */
#region Using Directives

using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveProHResult</para>
    /// </summary>
    [ComVisible(true)]
    public enum DdriveProHResult
    {
        Itf_E_UnitNotPresent        = unchecked((int)0x80040001),
        /// <summary>
        /// Itf_E_UnitNotPresent matches DdriveHResult; Itf_E_Standby is the next code, 0x80040002.
        /// </summary>
        Itf_E_Standby               = unchecked((int)0x80040002),
    }
}
