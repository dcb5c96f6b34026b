#region Using Directives

using System;
using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>This interface must be implemented by DDriveProReports observers.</para>
    /// </summary>
    [ComVisible(true)]
    public interface IDriveProReportsObserver
    {
        /// <summary>
        /// <para>This method is called by the observed DdriveProController for each
        /// position measurement.</para>
        /// </summary>
        /// <param name="sender"> (object) the observed DDriveProController</param>
        /// <param name="slot"> (byte) the slot of the actuator to which the report is related</param>
        /// <param name="value"> (float) the measured position reported by the observed object</param>
        void UpdatePosition(Object sender, byte slot, float value);

        /// <summary>
        /// <para>This method is called by the observed DdriveProController for each
        /// measurement percentage (mesVoltage/actVoltage) report.</para>
        /// </summary>
        /// <param name="sender"> (object) the observed DDriveProController</param>
        /// <param name="percent"> (ushort) the measured percent of actuator voltage</param>
        void UpdatePercent(Object sender, ushort percent);

        /// <summary>
        /// <para>This method is called by the observed DdriveProController for each main device status report.</para>
        /// </summary>
        /// <param name="sender"> (object) the observed DDriveProController</param>
        /// <param name="status"> (uint) the status bits indicating the operational status of the device </param>
        void UpdateStatus(Object sender, uint status);
    }
}
