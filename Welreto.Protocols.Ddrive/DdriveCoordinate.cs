/*
 * Numbers five coordinate axes 0 to 4 in a contiguous, non-flag range, so a value can index a
 * five-element array directly.
 */
#region Using Directives

using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveCoordinate</para>
    /// </summary>
    [ComVisible(true)]
    public enum DdriveCoordinate
    {
        X           = 0,
        Y           = 1,
        Z           = 2,
        Theta       = 3,
        Phi         = 4,
    }
}
