/*
 * Flags for trigger edges.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveTriggerEdges</para>
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum DdriveTriggerEdges
    {
        None        = 0,
        Rising      = 1,
        Falling     = 2,
        /// <summary>
        /// Both is Rising | Falling, 1 | 2 = 3.
        /// </summary>
        Both        = 3,
    }
}
