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
    public interface IDdriveUnknownReportsObserver
    {
        /// <summary>
        /// <para>This method is called by the observed DdriveController for each
        /// report of unknown type.</para>
        /// </summary>
        /// <param name="sender"> (object) the observed DdriveController</param>
        /// <param name="report"> (string) the report received</param>
        void UpdateUnknownReport(Object sender, String report);
    }
}
