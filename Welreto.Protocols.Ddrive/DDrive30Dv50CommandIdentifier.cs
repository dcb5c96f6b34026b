#region Using Directives

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>This class manages additional command identifiers of the 30DV50 Ddrive variant.</para>
    /// </summary>
    internal static class DDrive30Dv50CommandIdentifier
    {
        /// <summary>
        /// These extend DDriveCommandIdentifier for the 30DV50 variant only.
        /// </summary>
        public const string Fan                             = "fan";
        /// <summary>
        /// The token "setg" is also used by DDriveProCommandIdentifier.ScientificFormat.
        /// </summary>
        public const string GlobalFormat                    = "setg";
    }
}
