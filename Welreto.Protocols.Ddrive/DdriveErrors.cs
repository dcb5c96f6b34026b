/*
 * Defines the bit flags of a Ddrive error report, combined with | and tested with &, plus the
 * HRESULT for an absent unit.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveErrors</para>
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum DdriveErrors
    {
        None                    = 0x00000000,
        IicError                = 0x00000001,
        TemperatureOutOfRange   = 0x00000004,
        Overload                = 0x00000008,
        Underload               = 0x00000010,
        DspCommunicationError   = 0x00000020,
        /// <summary>
        /// EvdNotReady is bit 15; 0x2 and 0x40 to 0x4000 have no name, so ToString on a value
        /// carrying them prints the raw number.
        /// </summary>
        EvdNotReady             = 0x00008000,
    }

    /// <summary>
    /// <para>Enumeration type DdriveHResult</para>
    /// </summary>
    [ComVisible(true)]
    public enum DdriveHResult
    {
        /// <summary>
        /// The literal exceeds int.MaxValue, so unchecked is required; the stored value is
        /// -2147221503, negative as failure HRESULTs are.
        /// </summary>
        Itf_E_UnitNotPresent        = unchecked((int)0x80040001),
    }
}
