using System;

namespace Welreto.Visa
{
	/// <summary>
	/// Mode in which to open the resource.
	/// </summary>
	[Flags()]
    public enum VisaAccessModes : uint
    {
        /// <summary>
        /// No lock asked of VISA
        /// </summary>
        NoLock = 0x00000000,

        /// <summary>
        /// No sharing
        /// </summary>
        /// <remarks>
        /// To get full exclusive access to a device, acquire an exclusive lock by using the <see cref="VisaLib.ViOpen"/> procedure
        /// with the exclusive access mode.
        /// </remarks>
        ExclusiveLock = 0x00000001,

		/// <summary>
		/// Shared lock
		/// </summary>
		SharedLock = 0x00000002,

		/// <summary>
		/// Load configuration
		/// </summary>
		LoadConfig = 0x00000004,
    }
}
