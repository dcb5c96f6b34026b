/*
 * Writes each report to System.Diagnostics.Trace as one line naming the sender, the slot and the
 * value, such as "...: mess[2] = 1.5". DdriveCommon uses it as the default observer for standard
 * and unknown reports until others are attached.
 */
namespace Welreto.Protocols.Ddrive
{
    internal class DdriveTracingReportsObserver :
        IDdriveReportsObserver,
        IDdriveUnknownReportsObserver
    {
        public void UpdateCyclicMeasurement(object sender, byte slot, float value)
        {
            System.Diagnostics.Trace.WriteLine(sender + ": mess[" + slot + "] = " + value);
        }

        public void UpdateError(object sender, byte slot, DdriveErrors errors)
        {
            System.Diagnostics.Trace.WriteLine(sender + ": errors[" + slot + "] = " + errors);
        }

        public void UpdateStatus(object sender, byte slot, DdriveStatusBits statusBits)
        {
            System.Diagnostics.Trace.WriteLine(sender + ": statusBits[" + slot + "] = " + statusBits);
        }

        /// <summary>
        /// The report text is quoted, so empty or space-padded reports stay visible in the trace.
        /// </summary>
        public void UpdateUnknownReport(object sender, string report)
        {
            System.Diagnostics.Trace.WriteLine(sender + ": unknown-report = \"" + report + "\"");
        }
    }
}
