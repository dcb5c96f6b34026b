/*
 * Declares the same VISA imports as Visa32Lib, bound to visa64.dll, which VisaLib.Pick selects
 * when IntPtr.Size is 8. In a 64-bit process IntPtr and HandleRef are 8 bytes wide, so handles,
 * buffer addresses and attribute values carry 64-bit values, while the count, timeout and context
 * parameters stay 32-bit uint. A signature change must be made here, in Visa32Lib and in the
 * VisaLib delegate together.
 */
using System;
using System.Runtime.InteropServices;

namespace Welreto.Visa
{
    using HandleRef = System.Runtime.InteropServices.HandleRef;
    using IntPtr = System.IntPtr;

    /// <summary>
    /// Internal; VisaLib wraps each method in a delegate of identical signature.
    /// </summary>
    internal static class Visa64Lib
    {
        /// <summary>
        /// Referenced by every DllImport in this class.
        /// </summary>
        public const string Name = "visa64.dll";

        /// <summary>
        /// Takes the 8-byte handle wrapped in a HandleRef.
        /// </summary>
        [DllImport(Visa64Lib.Name, EntryPoint = "viClose")]
        public static extern VisaStatus viClose(HandleRef session);

        [DllImport(Visa64Lib.Name, EntryPoint="viDisableEvent")]
        public static extern VisaStatus viDisableEvent(HandleRef vi,
            VisaEventTypes eventType,
            VisaEventMechanisms mechanism);

        [DllImport(Visa64Lib.Name, EntryPoint="viDiscardEvents")]
        public static extern VisaStatus viDiscardEvents(HandleRef vi,
            VisaEventTypes eventType,
            VisaEventMechanisms mechanism);

        [DllImport(Visa64Lib.Name, EntryPoint="viEnableEvent")]
        public static extern VisaStatus viEnableEvent(HandleRef vi,
            VisaEventTypes eventType,
            VisaEventMechanisms mechanism,
            uint context);

        /// <summary>
        /// The find list is an 8-byte raw value taken from viFindRsrc.
        /// </summary>
        [DllImport(Visa64Lib.Name, EntryPoint = "viFindNext")]
        public static extern VisaStatus viFindNext(IntPtr findList, IntPtr instrDesc);

        /// <summary>
        /// Writes an 8-byte find list handle and a 32-bit match count through ref.
        /// </summary>
        [DllImport(Visa64Lib.Name, EntryPoint = "viFindRsrc")]
        public static extern VisaStatus viFindRsrc (
			HandleRef session,
			IntPtr expr,
			ref IntPtr findList,
			ref uint retcnt,
			IntPtr instrDesc
		);

		[DllImport(Visa64Lib.Name, EntryPoint = "viFlush")]
		public static extern VisaStatus viFlush(HandleRef vi, VisaBufs mask);

        /// <summary>
        /// attrState is an 8-byte address of memory for the driver to fill.
        /// </summary>
        [DllImport(Visa64Lib.Name, EntryPoint="viGetAttribute")]
        public static extern VisaStatus viGetAttribute(HandleRef vi,
            VisaAttribute attribute,
            IntPtr attrState);

        [DllImport(Visa64Lib.Name, EntryPoint = "viInstallHandler")]
        public static extern VisaStatus viInstallHandler(HandleRef vi,
			VisaEventTypes eventType,
			IntPtr handler,
			IntPtr userHandle);

        /// <summary>
        /// Writes an 8-byte session handle through ref vi; openTimeout stays a 32-bit value.
        /// </summary>
        [DllImport(Visa64Lib.Name, EntryPoint = "viOpen")]
        public static extern VisaStatus viOpen(HandleRef session,
										IntPtr rsrcName,
										VisaAccessModes accessMode,
										uint openTimeout,
                                        ref IntPtr vi);

        /// <summary>
        /// Writes the 8-byte manager handle through ref.
        /// </summary>
        [DllImport(Visa64Lib.Name, EntryPoint = "viOpenDefaultRM")]
        public static extern VisaStatus viOpenDefaultRM(ref IntPtr session);

		/// <summary>
		/// buf is an 8-byte address, while count and retCount stay 32-bit.
		/// </summary>
		[DllImport(Visa64Lib.Name, EntryPoint = "viRead")]
		public static extern VisaStatus viRead(HandleRef vi,
			IntPtr buf,
			uint count,
			ref uint retCount);

		/// <summary>
		/// attrState is pointer-sized here, so a value that VisaSession casts to IntPtr arrives as
		/// 64 bits.
		/// </summary>
		[DllImport(Visa64Lib.Name, EntryPoint = "viSetAttribute")]
        public static extern VisaStatus viSetAttribute(HandleRef vi, VisaAttribute attribute, IntPtr attrState);

		[DllImport(Visa64Lib.Name, EntryPoint = "viSetBuf")]
		public static extern VisaStatus viSetBuf(HandleRef vi, VisaBufs mask, uint size);

        /// <summary>
        /// outContext receives an 8-byte occurrence handle.
        /// </summary>
        [DllImport(Visa64Lib.Name, EntryPoint = "viWaitOnEvent")]
        public static extern VisaStatus viWaitOnEvent(HandleRef vi,
            VisaEventTypes inEventType,
            uint timeout,
            ref VisaEventTypes outEventType,
            ref IntPtr outContext);

        /// <summary>
        /// Same layout as viRead, but the data flows out of buf.
        /// </summary>
        [DllImport(Visa64Lib.Name, EntryPoint = "viWrite")]
        public static extern VisaStatus viWrite(HandleRef vi,
			IntPtr buf,
            uint count,
            ref uint retCount);
        
        /// <summary>
        /// handler is an 8-byte function pointer that must equal the one installed.
        /// </summary>
        [DllImport(Visa64Lib.Name, EntryPoint="viUninstallHandler")]
        public static extern VisaStatus viUninstallHandler(HandleRef vi,
            VisaEventTypes eventType,
			IntPtr handler,
            IntPtr userHandle);
    }
}
