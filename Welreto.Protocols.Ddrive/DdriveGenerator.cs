/*
 * Numbers the Ddrive generator waveforms 0 to 5 as plain values, not flags.
 */
#region Using Directives

using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveGenerator</para>
    /// </summary>
    [ComVisible(true)]
    public enum DdriveGenerator
    {
        /// <summary>
        /// DdriveProGenerator repeats these six values and adds 6 and 7.
        /// </summary>
        None        = 0,
        Sine        = 1,
        Triangle    = 2,
        Rectangle   = 3,
        Noise       = 4,
        Sweep       = 5,
    }
}
