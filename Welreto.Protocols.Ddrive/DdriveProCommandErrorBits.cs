/*
 * Flags for the Ddrive+ command error report, one bit each in the low 16 bits, from 0x1 to 0x8000.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProCommandErrorBits
    /// </summary>
    [ComVisible(true)]
    [Flags]
    public enum DdriveProCommandErrorBits
    {
        none                = 0x00000000,
        /// <summary>
        /// Several errors can be set together; cmd_long | not_found = 0x9, and ToString on that
        /// value lists both names.
        /// </summary>
        cmd_long            = 0x00000001,
        para_long           = 0x00000002,
        to_many_para        = 0x00000004,
        not_found           = 0x00000008,
        wrong_Para          = 0x00000010,
        illegal_Para        = 0x00000020,
        cmd_line_long       = 0x00000040,
        illegal_forward     = 0x00000080,
        illegal_target      = 0x00000100,
        empty_command       = 0x00000200,
        channel             = 0x00000400,
        file_not_found      = 0x00000800,
        intern_not_found    = 0x00001000,
        wrong_device        = 0x00002000,
        wrong_date_format   = 0x00004000,
        /// <summary>
        /// wrong_time_format is bit 15, the highest defined, so every combination fits in an
        /// unsigned 16-bit number.
        /// </summary>
        wrong_time_format   = 0x00008000,
    }
}
