/*
 * Numbers the measurement system kinds 0 to 3, a range that fits in two bits.
 */
#region Using Directives

using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveMeasurementSystem</para>
    /// </summary>
    [ComVisible(true)]
    public enum DdriveMeasurementSystem
    {
        /// <summary>
        /// None is 0, so a default-initialized field reads as None.
        /// </summary>
        None            = 0,
        StrainGauge     = 1,
        Capacitive      = 2,
        Inductive       = 3,
    }
}
