/*
 * Numbers the Ddrive+ generator waveforms as plain values.
 */
#region Using Directives

using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveProGenerator</para>
    /// </summary>
    [ComVisible(true)]
    public enum DdriveProGenerator
    {
        None        = 0,
        Sine        = 1,
        Triangle    = 2,
        Rectangle   = 3,
        Noise       = 4,
        Sweep       = 5,
        /// <summary>
        /// Values 0 to 5 match DdriveGenerator; casting Arbitrary or Vector to DdriveGenerator
        /// gives a value Enum.IsDefined rejects.
        /// </summary>
        Arbitrary   = 6,
        Vector      = 7,
    }
}
