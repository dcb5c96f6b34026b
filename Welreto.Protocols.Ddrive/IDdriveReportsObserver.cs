#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>This interface must be implemented by DdriveReports observers.</para>
    /// </summary>
    [ComVisible(true)]
    public interface IDdriveReportsObserver
    {
        /// <summary>
        /// <para>This method is called by the observed DdriveController for each
        /// cyclic measurement.</para>
        /// </summary>
        /// <param name="sender"> (object) the observed DdriveController</param>
        /// <param name="slot"> (byte) the slot of the actuator to which the report is related</param>
        /// <param name="value"> (float) the measured value reported by the observed object</param>
        void UpdateCyclicMeasurement(Object sender, byte slot, float value);

        /// <summary>
        /// <para>This method is called by the observed DdriveController for each error report.</para>
        /// </summary>
        /// <param name="sender"> (object) the observed DdriveController</param>
        /// <param name="slot"> (byte) the slot of the actuator to which the report is related</param>
        /// <param name="errors"> (DdriveErrors) the reported errors</param>
        void UpdateError(Object sender, byte slot, DdriveErrors errors);

        /// <summary>
        /// <para>This method is called by the observed DdriveController for each status report.</para>
        /// </summary>
        /// <param name="sender"> (object) the observed DdriveController</param>
        /// <param name="slot"> (byte) the slot of the actuator to which the report is related</param>
        /// <param name="statusBits"> (DdriveStatusBits) the reported status</param>
        void UpdateStatus(Object sender, byte slot, DdriveStatusBits statusBits);
    }
}
