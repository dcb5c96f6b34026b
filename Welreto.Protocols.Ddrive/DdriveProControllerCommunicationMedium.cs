#region Using Directives

using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>Enumeration type DdriveProControllerCommunicationMedium</para>
    /// </summary>
    [ComVisible(true)]
    public enum DdriveProControllerCommunicationMedium : short
    {
        /// <summary>
        /// Medium over which a d-Drive Pro is connected; the value indexes its per-medium settings.
        /// </summary>
        Serial      = 0,
        USB         = 1,
        TCP         = 2
    }
}
