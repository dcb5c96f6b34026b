/*
 * Selects the monitor output source with the contiguous values 0 to 6, so a value is defined
 * exactly when it lies in that range.
 */
#region Using Directives

using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveMonitorSource</para>
    /// </summary>
    [ComVisible(true)]
    public enum DdriveMonitorSource
    {
        /// <summary>
        /// Zero is PositionInClosedLoop, the value a default-initialized field takes.
        /// </summary>
        PositionInClosedLoop            = 0,
        ReferenceInput                  = 1,
        PidCommandVoltage               = 2,
        SignedClosedLoopDeviation       = 3,
        AbsoluteClosedLoopDeviation     = 4,
        ActuatorVoltage                 = 5,
        PositionInOpenLoop              = 6,
    }
}
