/*
 * Numbers the scan sources as plain values.
 */
#region Using Directives

using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveScanSource</para>
    /// </summary>
    [ComVisible(true)]
    public enum DdriveScanSource
    {
        None                =   0,
        /// <summary>
        /// Sine and triangle have the same numbers, 1 and 2, as in DdriveGenerator.
        /// </summary>
        SineGenerator       =   1,
        TriangleGenerator   =   2,
    }
}
