/*
 * Flags for the Ddrive status word, with several multi-bit groups.
 */
#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveStatusBits</para>
    /// </summary>
    [ComVisible(true)]
    [Flags]
    public enum DdriveStatusBits
    {
        None                    = 0x00000000,
        ActuatorPluggedIn       = 0x00000001,
        /// <summary>
        /// Read together, (status &amp; 0x6) &gt;&gt; 1 gives 0 to 3, the range of
        /// DdriveMeasurementSystem.
        /// </summary>
        MeasurementSystem0      = 0x00000002,
        MeasurementSystem1      = 0x00000004,
        SystemType0             = 0x00000008,
        SystemType1             = 0x00000010,
        SystemType2             = 0x00000020,
        HighVoltageOn           = 0x00000040,
        ClosedLoopControlled    = 0x00000080,
        Reserved                = 0x00000100,
        /// <summary>
        /// GeneratorOrScanSource0 to 2 span bits 9 to 11, so (status &amp; 0xE00) &gt;&gt; 9 gives
        /// 0 to 7.
        /// </summary>
        GeneratorOrScanSource0  = 0x00000200,
        GeneratorOrScanSource1  = 0x00000400,
        GeneratorOrScanSource2  = 0x00000800,
        /// <summary>
        /// (status &amp; 0x3000) &gt;&gt; 12 gives 0 to 3, the range of DdriveFilters.
        /// </summary>
        Filters0                = 0x00001000,
        Filters1                = 0x00002000,
        Scanning                = 0x00004000,
        FanActive               = 0x00008000,
        SlotEquipped            = 0x00010000,
    }
}
