/*
 * Flags for the main controller's errors per subcontroller.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProMainErrorBits
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum DdriveProMainErrorBits
    {
        None        = 0x00000000,
        /// <summary>
        /// Bit 0 has no name; these positions differ from DdriveProComErrorBits, so the two are not
        /// interchangeable by cast.
        /// </summary>
        NCNT        = 0x00000002,
        DCNT        = 0x00000004,
        FCNT        = 0x00000008,
        CCNT        = 0x00000010,
    }
}
