/*
 * Binds the VISA entry points in visa32.dll for 32-bit processes; VisaLib.Pick selects these when
 * IntPtr.Size is 4. Each signature must stay identical to the matching VisaLib delegate, so the
 * delegate can wrap it, and to the Visa64Lib import. Strings and buffers cross as IntPtr that
 * callers allocate and free, handles cross as HandleRef or IntPtr, and every function returns a
 * VisaStatus. No calling convention is set, so DllImport's default Winapi convention applies.
 */
using System;
using System.Runtime.InteropServices;

namespace Welreto.Visa
{
    using HandleRef = System.Runtime.InteropServices.HandleRef;
    using IntPtr = System.IntPtr;

    /// <summary>
    /// Internal, so outside code reaches these only through VisaLib's pointer-size switch.
    /// </summary>
    internal static class Visa32Lib
    {
        /// <summary>
        /// One constant used by every DllImport below, so the library name is set in one place.
        /// </summary>
        public const string Name = "visa32.dll";

        /// <summary>
        /// Closes any VISA handle; HandleRef keeps the handle's owner reachable during the call.
        /// </summary>
        [DllImport(Visa32Lib.Name, EntryPoint = "viClose")]
        public static extern VisaStatus viClose(HandleRef session);

        [DllImport(Visa32Lib.Name, EntryPoint = "viDisableEvent")]
        public static extern VisaStatus viDisableEvent(HandleRef vi,
            VisaEventTypes eventType,
            VisaEventMechanisms mechanism);

        [DllImport(Visa32Lib.Name, EntryPoint = "viDiscardEvents")]
        public static extern VisaStatus viDiscardEvents(HandleRef vi,
            VisaEventTypes eventType,
            VisaEventMechanisms mechanism);

        [DllImport(Visa32Lib.Name, EntryPoint = "viEnableEvent")]
        public static extern VisaStatus viEnableEvent(HandleRef vi,
            VisaEventTypes eventType,
            VisaEventMechanisms mechanism,
            uint context);

        /// <summary>
        /// findList is the raw value that viFindRsrc wrote; instrDesc must point to at least 256
        /// writable bytes.
        /// </summary>
        [DllImport(Visa32Lib.Name, EntryPoint = "viFindNext")]
        public static extern VisaStatus viFindNext(IntPtr findList, IntPtr instrDesc);

        /// <summary>
        /// The driver writes findList and retcnt through ref; expr points to a NUL-terminated ANSI
        /// string.
        /// </summary>
        [DllImport(Visa32Lib.Name, EntryPoint = "viFindRsrc")]
        public static extern VisaStatus viFindRsrc (
			HandleRef session,
			IntPtr expr,
			ref IntPtr findList,
			ref uint retcnt,
			IntPtr instrDesc
		);

		[DllImport(Visa32Lib.Name, EntryPoint = "viFlush")]
		public static extern VisaStatus viFlush(HandleRef vi, VisaBufs mask);

        /// <summary>
        /// attrState is a destination address that the driver writes into.
        /// </summary>
        [DllImport(Visa32Lib.Name, EntryPoint = "viGetAttribute")]
        public static extern VisaStatus viGetAttribute(HandleRef vi,
            VisaAttribute attribute,
            IntPtr attrState);

        [DllImport(Visa32Lib.Name, EntryPoint = "viInstallHandler")]
        public static extern VisaStatus viInstallHandler(HandleRef vi,
			VisaEventTypes eventType,
			IntPtr handler,
			IntPtr userHandle);

        /// <summary>
        /// rsrcName points to an ANSI string, and the new session handle is written through ref vi.
        /// </summary>
        [DllImport(Visa32Lib.Name, EntryPoint = "viOpen")]
        public static extern VisaStatus viOpen(HandleRef session,
                        IntPtr rsrcName,
						VisaAccessModes accessMode,
                        uint openTimeout,
                        ref IntPtr vi);

        /// <summary>
        /// The only import here with no input handle; the manager handle is written through ref.
        /// </summary>
        [DllImport(Visa32Lib.Name, EntryPoint = "viOpenDefaultRM")]
        public static extern VisaStatus viOpenDefaultRM(ref IntPtr session);

		/// <summary>
		/// count is the capacity of buf; retCount receives how many bytes were stored there.
		/// </summary>
		[DllImport(Visa32Lib.Name, EntryPoint = "viRead")]
		public static extern VisaStatus viRead(HandleRef vi,
			IntPtr buf,
            uint count,
            ref uint retCount);

        /// <summary>
        /// attrState holds the value itself, 32 bits wide in this process.
        /// </summary>
        [DllImport(Visa32Lib.Name, EntryPoint = "viSetAttribute")]
        public static extern VisaStatus viSetAttribute(HandleRef vi, VisaAttribute attribute, IntPtr attrState);

		/// <summary>
		/// size is an unsigned 32-bit byte count.
		/// </summary>
		[DllImport(Visa32Lib.Name, EntryPoint = "viSetBuf")]
		public static extern VisaStatus viSetBuf(HandleRef vi, VisaBufs mask, uint size);
        
        /// <summary>
        /// outEventType and outContext are written through ref once an event arrives or the wait
        /// ends.
        /// </summary>
        [DllImport(Visa32Lib.Name, EntryPoint = "viWaitOnEvent")]
        public static extern VisaStatus viWaitOnEvent(HandleRef vi,
            VisaEventTypes inEventType,
            uint timeout,
            ref VisaEventTypes outEventType,
            ref IntPtr outContext);

        /// <summary>
        /// buf must already hold count bytes before the call.
        /// </summary>
        [DllImport(Visa32Lib.Name, EntryPoint = "viWrite")]
        public static extern VisaStatus viWrite(HandleRef vi,
			IntPtr buf,
            uint count,
            ref uint retCount);
        
        /// <summary>
        /// handler and userHandle must match the pair given to viInstallHandler.
        /// </summary>
        [DllImport(Visa32Lib.Name, EntryPoint="viUninstallHandler")]
        public static extern VisaStatus viUninstallHandler(HandleRef vi,
            VisaEventTypes eventType,
			IntPtr handler,
            IntPtr userHandle);
    }
}
