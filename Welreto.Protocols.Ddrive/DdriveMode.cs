/*
 * Lists three modes as plain values 0, 1 and 2; without [Flags], parallel is its own value, not
 * PSH combined with NanoX.
 */
#region Using Directives

using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveMode</para>
    /// </summary>
    [ComVisible(true)]
    public enum DdriveMode
    {
        PSH         = 0,
        NanoX       = 1,
        parallel    = 2,
    }
}
