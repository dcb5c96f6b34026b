/*
 * Declares delegate types that match the VISA C procedures, and exposes one static property per
 * procedure. Each property returns a delegate bound to either the 32-bit or the 64-bit import,
 * chosen by the process pointer size. VisaServices and VisaSession call through these properties
 * instead of the import classes, so one code path serves either process bitness. Every procedure
 * returns a VisaStatus whose sign separates success from error, and callers hand that status to
 * VisaHelpers.CheckStatus. Session handles travel as HandleRef, which keeps the owning managed
 * object reachable for the length of a native call. The two constants fix the description buffer
 * size for resource searches and the all-bits-set timeout value.
 */
using System;
using System.Runtime.InteropServices;

namespace Welreto.Visa
{
    /// <summary>
    /// Contains the appropriate instance of the VISA library.
    /// </summary>
    /// <remarks>You should always use this class to call VISA methods.</remarks>
    public static class VisaLib
    {
        #region Procedures

        /// <summary>
        /// Closes the VISA session specified and any objects associated with it.
        /// </summary>
        /// <param name="session">Unique logical identifier to the session or object to close.</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        /// <remarks>
        /// This method is used to close the specified VISA session and any objects associated with it.
        /// Specifically, this functionality is provided for the following types of objects:
        /// - Resource Manager sessions
        /// - Device sessions
        /// - Find lists
        /// - Event objects
        /// </remarks>
        public delegate VisaStatus ViCloseProcedure(HandleRef session);

        /// <summary>
        /// Disables notification of events of the specified type via the specified mechanism.
        /// </summary>
        /// <param name="vi">Unique logical identifier to a session.</param>
        /// <param name="eventType">Logical event identifier.</param>
        /// <param name="mechanism">Specifies event handling mechanisms to be disabled.</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        /// <remarks>
        /// This method disables the invocation of a handler via the specified mechanisms for the specified event type.
        /// Use <see cref="ViEnableEventProcedure"/> to enable notification of the event type.
        /// </remarks>
        public delegate VisaStatus ViDisableEventProcedure(HandleRef vi, VisaEventTypes eventType, VisaEventMechanisms mechanism);

        /// <summary>
        /// Discards event occurrences for specified event types and mechanisms in a session.
        /// </summary>
        /// <param name="vi">Unique logical identifier to a session.</param>
        /// <param name="eventType">Logical event identifier.</param>
        /// <param name="mechanism">Specifies event handling mechanisms to be discarded.</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        /// <remarks>
        /// This procedure discards all the pending events of the specified type that are stored in the active event
        /// queue of the specified session.
        /// </remarks>
        public delegate VisaStatus ViDiscardEventsProcedure(HandleRef vi, VisaEventTypes eventType, VisaEventMechanisms mechanism);

        /// <summary>
        /// Enables notification of events of the specified type via the specified mechanism.
        /// </summary>
        /// <param name="vi">Unique logical identifier to a session.</param>
        /// <param name="eventType">Logical event identifier.</param>
        /// <param name="mechanism">Specifies event handling mechanisms to be enabled.</param>
        /// <param name="context">The context value.</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        /// <remarks>
        /// This procedure enables notification of the session to call the event handler with the specified procedure once an event
        /// of the given event type occurs.
        /// </remarks>
        public delegate VisaStatus ViEnableEventProcedure(HandleRef vi, VisaEventTypes eventType, VisaEventMechanisms mechanism, uint context);

        /// <summary>
        /// Handles the event.
        /// </summary>
        /// <param name="vi">Unique logical identifier to a session.</param>
        /// <param name="eventType">Logical event identifier.</param>
        /// <param name="context">
        /// A handle specifying the unique occurrence of an event.
        /// </param>
        /// <param name="userHandle">The user value specified in viInstallHandler.</param>
        /// <returns>
        /// A positive value corresponds to success. A negative value corresponds to an error.
        /// </returns>
        public delegate VisaStatus ViEventHandlerCallback(HandleRef vi, VisaEventTypes eventType, IntPtr context, IntPtr userHandle);

        /// <summary>
        /// Returns a description of the next resource found by a previous call to viFindRsrc.
        /// </summary>
        /// <param name="findList">Describes a find list.</param>
        /// <param name="instrDesc">Returns a string identifying the location of a device.</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        /// <remarks>
        /// This procedure returns the next device found by a previous call to viFindRsrc. The procedure associated with
        /// <paramref name="findList"/> identifies the search context. The second parameter <paramref name="instrDesc"/> must be an
        /// array at least 256 bytes long.
        /// </remarks>
        public delegate VisaStatus ViFindNextProcedure(IntPtr findList, IntPtr instrDesc);

		/// <summary>
		/// Queries a VISA system to locate the resources associated with a specified interface.
		/// </summary>
		/// <param name="session">
		/// Unique logical identifier to a Default Resource Manager session.
		/// </param>
		/// <param name="expr">Regular expression followed by an optional logical expression. Use '?*' for all.</param>
		/// <param name="findList">Reference to an HNDL_FIND_LIST.</param>
		/// <param name="retcnt">Return count</param>
		/// <param name="instrDesc">Returns a string length instrument description.</param>
		/// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
		/// <remarks>
		/// This method matches the value specified in <paramref name="expr"/> with the resources available on a particular interface.
		/// The value given in <paramref name="expr"/> is a string mostly consisting of ASCII characters and characters resembling
		/// regular expressions, with the '?' character being interpreted as "match any one character," and the '*' character being
		/// interpreted as "match zero or more occurrences of the previous character."
		/// </remarks>
		public delegate VisaStatus ViFindRsrcProcedure (
			HandleRef session,
			IntPtr expr,
			ref IntPtr findList,
			ref uint retcnt,
			IntPtr instrDesc
		);

        /// <summary>
        /// Flushes the device buffers.
        /// </summary>
        /// <param name="vi">Unique logical identifier to a session.</param>
        /// <param name="mask">Specifies the action to be taken with flushing the buffer.</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        /// <remarks>
        /// This procedure manually flushes the specified communication buffers associated with formatted I/O.
        /// </remarks>
        public delegate VisaStatus ViFlushProcedure(HandleRef vi, VisaBufs mask);

        /// <summary>
        /// Retrieves the state of an attribute.
        /// </summary>
        /// <param name="vi">Unique logical identifier to a session.</param>
        /// <param name="attribute">Resource attribute for which the state query is made.</param>
        /// <param name="attrState">The state of the attribute to be retrieved.</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        /// <remarks>
        /// This procedure is used to retrieve the state of an attribute for the specified session.
        /// </remarks>
        public delegate VisaStatus ViGetAttributeProcedure(HandleRef vi, VisaAttribute attribute, IntPtr attrState);

        /// <summary>
        /// Specifies a user handler to be invoked when the specified event occurs.
        /// </summary>
        /// <param name="vi">Unique logical identifier to a session.</param>
        /// <param name="eventType">Logical event identifier.</param>
        /// <param name="handler">Pointer to the handler to be called when the event occurs.</param>
        /// <param name="userHandle">A value specified by an application that can be used for identifying handlers uniquely.</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        /// <remarks>
        /// This procedure allows your application to specify the <paramref name="handler"/> that gets called when the specified
        /// event type occurs. The handler that you use must correspond in syntax to the <see cref="ViEventHandlerCallback"/>.
        /// <para/>
        /// Notice that calling <c>viInstallHandler</c> does not cause <paramref name="eventType"/> to be enabled. You must still call
        /// <see cref="ViEnableEventProcedure"/> to enable the event so that the installed handler is actually called.
        /// </remarks>
        public delegate VisaStatus ViInstallHandlerProcedure(HandleRef vi, VisaEventTypes eventType, IntPtr handler, IntPtr userHandle);

        /// <summary>
        /// Opens a session to the specified resource with optional access mode and time out value.
        /// </summary>
        /// <param name="session">Unique logical identifier to a Resource Manager session.</param>
        /// <param name="rsrcName">Unique symbolic name of a resource.</param>
        /// <param name="accessMode">Specifies the mode by which the resource is to be accessed.</param>
        /// <param name="openTimeout">
        /// Specifies the maximum time period (in milliseconds) that this operation waits before returning an error.
        /// </param>
        /// <param name="vi">
        /// Returns a unique logical identifier reference to a session.
        /// </param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        /// <remarks>
        /// Returns a session ID that you can use to call any other operations of that resource. Each session represents a
        /// connection between your application and the named resource. You can use the viClose() operation to close each session.
        /// </remarks>
        public delegate VisaStatus ViOpenProcedure(HandleRef session, IntPtr rsrcName, VisaAccessModes accessMode, uint openTimeout, ref IntPtr vi);

        /// <summary>
        /// Opens a session to the Default Resource Manager resource and returns the session identifier of this Default
        /// Resource Manager resource.
        /// </summary>
        /// <param name="session">
        /// Returns a unique logical identifier to a Default Resource Manager session.
        /// </param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        public delegate VisaStatus ViOpenDefaultRMProcedure(ref IntPtr session);

        /// <summary>
        /// Reads data synchronous from device or interface.
        /// </summary>
        /// <param name="vi">Unique logical identifier to a session.</param>
        /// <param name="buf">Represents location of data to be read</param>
        /// <param name="count">Specifies total number of bytes to be read</param>
        /// <param name="retCount">Number of bytes actually read</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        /// <remarks>
        /// This procedure reads data synchronously from the specified device or interface into the data buffer of your
        /// application.
        /// </remarks>
        public delegate VisaStatus ViReadProcedure(HandleRef vi, IntPtr buf, uint count, ref uint retCount);

        /// <summary>
        /// Sets the state of an attribute.
        /// </summary>
        /// <param name="vi">Unique logical identifier to a session.</param>
        /// <param name="attribute">Resource attribute for which the state is to be modified.</param>
        /// <param name="attrState">The state of the attribute to be set for the specified object.</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        /// <remarks>
        /// This procedure is used to set a new value for the specified attribute for a given session.
        /// </remarks>
        public delegate VisaStatus ViSetAttributeProcedure(HandleRef vi, VisaAttribute attribute, IntPtr attrState);

        /// <summary>
        /// Sets the size for the formatted I/O and/or low-level I/O communication buffer(s).
        /// </summary>
        /// <param name="vi">Unique logical identifier to a session.</param>
        /// <param name="mask">Specifies the type of buffer.</param>
        /// <param name="size">Size to be set for the specified buffer.</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        /// <remarks>This procedure sets the size of the formatted I/O and/or low-level I/O communication buffer(s) for the specified
        /// session.</remarks>
        public delegate VisaStatus ViSetBufProcedure(HandleRef vi, VisaBufs mask, uint size);

        /// <summary>
        /// Uninstalls handlers for events.
        /// </summary>
        /// <param name="vi">Unique logical identifier to a session.</param>
        /// <param name="eventType">Logical event identifier.</param>
        /// <param name="handler">Interpreted as a valid reference to a handler to be uninstalled by a client application.</param>
        /// <param name="userHandle">A value specified by an application that can be used for identifying handlers uniquely for an event type.</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        public delegate VisaStatus ViUninstallHandlerProcedure(HandleRef vi, VisaEventTypes eventType, IntPtr handler, IntPtr userHandle);

        /// <summary>
        /// Waits for an occurrence of the specified event for a given session.
        /// </summary>
        /// <param name="vi">Unique Logical identifier to a session.</param>
        /// <param name="inEventType">Logical event identifier.</param>
        /// <param name="timeout">Absolute time period (in milliseconds) that the resource waits for an event to occur before
        /// returning an error. The special value VI_TMO_INFINITE disables the timeout.</param>
        /// <param name="outEventType">Logical event identifier that was received.</param>
        /// <param name="outContext">A handle specifying the unique occurrence of an event.</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        public delegate VisaStatus ViWaitOnEventProcedure(HandleRef vi, VisaEventTypes inEventType, uint timeout, ref VisaEventTypes outEventType, ref IntPtr outContext);

        /// <summary>
        /// Writes data synchronously to a device or interface.
        /// </summary>
        /// <param name="vi">Unique logical identifier to a session.</param>
        /// <param name="buf">Represents location of data to be written.</param>
        /// <param name="count">Number of bytes to be written.</param>
        /// <param name="retCount">Number of bytes actually transferred</param>
        /// <returns>A positive value corresponds to success. A negative value corresponds to an error.</returns>
        /// <remarks>This procedure copies data from a buffer synchronously to the specified device or interface.</remarks>
        public delegate VisaStatus ViWriteProcedure(HandleRef vi, IntPtr buf, uint count, ref uint retCount);

        #endregion

        #region Declarations

        /// <summary>
        /// Picks one of two values by IntPtr.Size: 4 bytes means a 32-bit process and selects
        /// entry32, while 8 bytes means a 64-bit process and selects entry64. Both arguments are
        /// evaluated before this method runs, so every property getter builds both delegates and
        /// discards one. Being generic lets one switch serve every procedure's delegate type.
        /// </summary>
        private static T Pick<T>(T entry32, T entry64)
        {
            // IntPtr.Size is fixed for the life of the process, so every call takes the same
            // branch; a 32-bit process cannot load a 64-bit DLL, or the reverse.
            switch (IntPtr.Size)
            {
                // For example, a process running as x86 gets the Visa32Lib delegate, whose import
                // resolves against visa32.dll.
                case 4: return entry32;
                // A process running as x64 gets the Visa64Lib delegate, whose import resolves
                // against visa64.dll.
                case 8: return entry64;
                // Any other pointer size has no import class. It is reported with the same
                // exception type that P/Invoke raises when a native DLL cannot be found.
                default: throw new DllNotFoundException();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViCloseProcedure ViClose
        {
            // Closes any kind of VISA handle passed to it. VisaServices and VisaSession both
            // ignore the returned status, so a negative close result does not become an exception.
            // Each read of this property allocates two new delegates.
            get { return Pick(new ViCloseProcedure(Visa32Lib.viClose), new ViCloseProcedure(Visa64Lib.viClose)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViDisableEventProcedure ViDisableEvent
        {
            // Counterpart of ViEnableEvent, taking the same session, event type and mechanism;
            // both enums reach the native call as their underlying integer values.
            get { return Pick(new ViDisableEventProcedure(Visa32Lib.viDisableEvent), new ViDisableEventProcedure(Visa64Lib.viDisableEvent)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViDiscardEventsProcedure ViDiscardEvents
        {
            // Takes the same three arguments as ViDisableEvent, but acts on occurrences already
            // queued for the session instead of on future notification.
            get { return Pick(new ViDiscardEventsProcedure(Visa32Lib.viDiscardEvents), new ViDiscardEventsProcedure(Visa64Lib.viDiscardEvents)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViEnableEventProcedure ViEnableEvent
        {
            // Unlike the other event procedures, this one takes an extra context as a plain uint
            // passed by value, unlike the IntPtr context that ViEventHandlerCallback receives for
            // each occurrence.
            get { return Pick(new ViEnableEventProcedure(Visa32Lib.viEnableEvent), new ViEnableEventProcedure(Visa64Lib.viEnableEvent)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViFindNextProcedure ViFindNext
        {
            // The find list here is a raw IntPtr, not a HandleRef, matching the ref IntPtr that
            // ViFindRsrc fills in. VisaServices passes the same InstrumentDescriptionSize buffer
            // on every call, so each result overwrites the previous one and must be copied out
            // before the next call.
            get { return Pick(new ViFindNextProcedure(Visa32Lib.viFindNext), new ViFindNextProcedure(Visa64Lib.viFindNext)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViFindRsrcProcedure ViFindRsrc
        {
            // Needs a resource manager session from ViOpenDefaultRM and an unmanaged ANSI copy of
            // the expression, because expr is an IntPtr rather than a string. On success it fills
            // findList, retcnt and the first description, which callers read before calling
            // ViFindNext.
            get { return Pick(new ViFindRsrcProcedure(Visa32Lib.viFindRsrc), new ViFindRsrcProcedure(Visa64Lib.viFindRsrc)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViFlushProcedure ViFlush
        {
            // The VisaBufs mask chooses which buffers are acted on; VisaSession.Flush passes the
            // caller's mask through unchanged.
            get { return Pick(new ViFlushProcedure(Visa32Lib.viFlush), new ViFlushProcedure(Visa64Lib.viFlush)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViGetAttributeProcedure ViGetAttribute
        {
            // Here attrState is a pointer to memory the driver writes into. This differs from
            // ViSetAttribute, where VisaSession packs the value itself into the IntPtr.
            // VisaSession.CountAvailableBytes allocates 4 bytes for the result and copies them
            // back.
            get { return Pick(new ViGetAttributeProcedure(Visa32Lib.viGetAttribute), new ViGetAttributeProcedure(Visa64Lib.viGetAttribute)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViInstallHandlerProcedure ViInstallHandler
        {
            // The handler argument is an IntPtr, so a managed ViEventHandlerCallback must first be
            // turned into a function pointer. The delegate behind that pointer must stay reachable
            // while it is installed, or the garbage collector can reclaim it.
            get { return Pick(new ViInstallHandlerProcedure(Visa32Lib.viInstallHandler), new ViInstallHandlerProcedure(Visa64Lib.viInstallHandler)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViOpenProcedure ViOpen
        {
            // rsrcName is an IntPtr, so callers marshal the name into unmanaged ANSI memory and
            // free it after the call, as the VisaSession constructor does. The new session handle
            // comes back through the ref vi argument.
            get { return Pick(new ViOpenProcedure(Visa32Lib.viOpen), new ViOpenProcedure(Visa64Lib.viOpen)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViOpenDefaultRMProcedure ViOpenDefaultRM
        {
            // Takes no input. The manager handle is written into the ref argument, which callers
            // start at IntPtr.Zero and wrap in a HandleRef only after the status has been checked.
            get { return Pick(new ViOpenDefaultRMProcedure(Visa32Lib.viOpenDefaultRM), new ViOpenDefaultRMProcedure(Visa64Lib.viOpenDefaultRM)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViReadProcedure ViRead
        {
            // count is the capacity of buf, and retCount receives the number of bytes actually
            // read, which can be fewer. VisaSession.Read copies only retCount bytes out of its
            // unmanaged buffer.
            get { return Pick(new ViReadProcedure(Visa32Lib.viRead), new ViReadProcedure(Visa64Lib.viRead)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViSetAttributeProcedure ViSetAttribute
        {
            // attrState carries the attribute value itself, not a pointer to it. VisaSession casts
            // baud rates, bytes and enum values straight to IntPtr, so the value's width is the
            // pointer width of the chosen library.
            get { return Pick(new ViSetAttributeProcedure(Visa32Lib.viSetAttribute), new ViSetAttributeProcedure(Visa64Lib.viSetAttribute)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViSetBufProcedure ViSetBuf
        {
            // Takes the same VisaBufs type as ViFlush to select buffers; size is an unsigned byte
            // count, which VisaSession.SetBufferSize range-checks before casting.
            get { return Pick(new ViSetBufProcedure(Visa32Lib.viSetBuf), new ViSetBufProcedure(Visa64Lib.viSetBuf)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViUninstallHandlerProcedure ViUninstallHandler
        {
            // Needs the same handler pointer and userHandle that were given to ViInstallHandler,
            // so the driver can identify which installation to remove.
            get { return Pick(new ViUninstallHandlerProcedure(Visa32Lib.viUninstallHandler), new ViUninstallHandlerProcedure(Visa64Lib.viUninstallHandler)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViWaitOnEventProcedure ViWaitOnEvent
        {
            // timeout is an unsigned millisecond count, where InfiniteTimeout (all bits set) waits
            // without limit. The received event type and the occurrence handle come back through
            // the two ref arguments.
            get { return Pick(new ViWaitOnEventProcedure(Visa32Lib.viWaitOnEvent), new ViWaitOnEventProcedure(Visa64Lib.viWaitOnEvent)); }
        }

        /// <summary>
        /// Gets the specified library instance.
        /// </summary>
        public static ViWriteProcedure ViWrite
        {
            // Mirrors ViRead: buf must already hold count bytes, and retCount reports how many the
            // driver transferred. VisaSession.Write copies the managed bytes into unmanaged memory
            // before this call.
            get { return Pick(new ViWriteProcedure(Visa32Lib.viWrite), new ViWriteProcedure(Visa64Lib.viWrite)); }
        }

        #endregion

        /// <summary>
        /// The size of a buffer that must be specified to store a Description.
        /// </summary>
        public const int InstrumentDescriptionSize = 256;

        /// <summary>
        /// Infinite timeout setting for VISA.
        /// </summary>
        public const uint InfiniteTimeout = 0xffffffff;
    }
}
