/*
 * Flags for the Ddrive+ status word: date and time ready bits, eight bits per actuator for three
 * actuators, and device state in the top bits.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProStatusBits
    /// </summary>
    [Flags]
    [ComVisible(true)]
    public enum DdriveProStatusBits
    {
        none                = 0x00000000,
        date_ready          = 0x00000001,
        time_ready          = 0x00000002,
        /// <summary>
        /// Each actuator group is the Act0 group shifted by 8 bits per actuator: Act1_control =
        /// Act0_control &lt;&lt; 8 = 0x2000, and Act2_control = 0x200000.
        /// </summary>
        Act0_availabile     = 0x00000004,
        Act0_measure        = 0x00000008,
        Act0_nanoX          = 0x00000010,
        Act0_control        = 0x00000020,
        Act0_arbitary       = 0x00000040,
        Act0_generator      = 0x00000080,
        Act0_recorder       = 0x00000100,
        Act0_softstart      = 0x00000200,
        Act1_availabile     = 0x00000400,
        Act1_measure        = 0x00000800,
        Act1_nanoX          = 0x00001000,
        Act1_control        = 0x00002000,
        Act1_arbitary       = 0x00004000,
        Act1_generator      = 0x00008000,
        Act1_recorder       = 0x00010000,
        Act1_softstart      = 0x00020000,
        Act2_availabile     = 0x00040000,
        Act2_measure        = 0x00080000,
        Act2_nanoX          = 0x00100000,
        Act2_control        = 0x00200000,
        Act2_arbitary       = 0x00400000,
        Act2_generator      = 0x00800000,
        Act2_recorder       = 0x01000000,
        Act2_softstart      = 0x02000000,
        /// <summary>
        /// Bit_26 to Bit_28 are named only by position.
        /// </summary>
        Bit_26              = 0x04000000,
        Bit_27              = 0x08000000,
        Bit_28              = 0x10000000,
        Device_ready        = 0x20000000,
        Device_on           = 0x40000000,
        /// <summary>
        /// Bit 31 needs unchecked and makes the int negative, so a status with Device_standby set
        /// compares below zero; test flags with &amp; instead.
        /// </summary>
        Device_standby      = unchecked((int)0x80000000),
    }
}
