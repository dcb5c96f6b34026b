/*
 * Declares the entry points of the native ftd2xx.dll driver library through P/Invoke, together
 * with constants for splitting packed values. Every function returns an Ftd2xxStatusKind, which
 * the shown wrappers pass to Ftd2xxHelpers.CheckStatus instead of testing it themselves. The open
 * calls hand back a raw IntPtr handle, and the later per-device calls take that handle wrapped in
 * a HandleRef. Text and data blocks cross the boundary as IntPtr to memory the caller allocates,
 * fills or decodes, and frees, so text encoding is decided on the managed side.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Welreto.Ftd2xx
{
	/// <summary>
	///   Contains the c-style signatures of the FTDI Driver (FTD2XX).
	/// </summary>
	/// <remarks>
	/// <para>
	/// There should be no need to call these methods directly. Instead uses should 
	/// call members on classes in this namespace that work with exceptions and guid ftd2xx's status type.
	/// </para>
	/// <para>
	/// After modification this source code must be put through FxCop to ensure that static analysis passes!
	/// </para>
	/// </remarks>
    [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass", Justification = "Avoid unneeded indirection")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This is \"only\" a wrapper class of a native method. Splitting this class into parts wouldn't improve the readability.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This is necessary as it is \"only\" a wrapper class of a native method.")]
    public static class Ftd2xxDll
    {
        #region Constant Fields

        public const uint DefaultLocationId = 0;
        /// <summary>
        /// Length limits for the text fields. None of these declarations reference them, so code
        /// that allocates buffers for the IntPtr string arguments has to apply them itself.
        /// </summary>
        public const int DescriptionLength = 64;
        /// <summary>
        /// Bit shifts into the packed 32-bit device id, with the product in the low 16 bits and the
        /// vendor from bit 16 up. For example, 0x12345678 gives vendor 0x1234 and product 0x5678,
        /// as Ftd2xxDeviceId computes with IdVendorWordPosition.
        /// </summary>
        public const int IdProductWordPosition = 0x00;
        public const int IdVendorWordPosition = 0x10;
        public const int ManufacturerIdLength = 16;
        public const int ManufacturerLength = 64;
        public const int ManufacturerPlusDescriptionLength = 40;
        /// <summary>
        /// Negative value for a device with no COM port, to be compared with the portNumber that
        /// FT_GetComPortNumber writes back.
        /// </summary>
        public const int NoComPortAssociatedNumber = -1;
        public const int SerialNumberLength = 16;
        /// <summary>
        /// Bit shifts for unpacking a 32-bit version into bytes: build at bit 0, minor at bit 8,
        /// major at bit 16. For example, 0x00020C0A shifted and masked with 0xFF gives build 10,
        /// minor 12 and major 2.
        /// </summary>
        public const int VersionBuildBytePosition = 0x00;
        public const int VersionMajorBytePosition = 0x10;
        public const int VersionMinorBytePosition = 0x08;

        #endregion

        #region Classwide Fields

        /// <summary>
        /// Stores an invalid handle value for FTD2XX.
        ///  </summary>
        public static readonly IntPtr InvalidHandleValue = IntPtr.Zero;

        #endregion

        #region Classwide Methods

        /// <summary>
        /// No CharSet or CallingConvention is given, so the platform defaults apply. HandleRef
        /// keeps the managed object that owns the handle alive until the native call returns.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_Close(
            HandleRef handle);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_ClrDtr(
            HandleRef handle);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_ClrRts(
            HandleRef handle);

        /// <summary>
        /// Builds the driver's device list and writes its size into deviceCount.
        /// FetchDeviceInfoList calls this first and uses the count to size the buffer for
        /// FT_GetDeviceInfoList, so the two must run in that order.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_CreateDeviceInfoList(
            ref uint deviceCount);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_CyclePort(
            HandleRef handle);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_EE_Program(
            HandleRef handle,
            IntPtr data);

        /// <summary>
        /// Unlike FT_EE_Program, the Ex variant also takes four caller-owned buffers for the
        /// manufacturer, manufacturer id, description and serial number texts.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_EE_ProgramEx(
            HandleRef handle,
            IntPtr data,
            IntPtr manufacturer,
            IntPtr manufacturerId,
            IntPtr description,
            IntPtr serialNumber);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_EE_Read(
            HandleRef handle,
            IntPtr data);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_EE_ReadEx(
            HandleRef handle,
            IntPtr data,
            IntPtr manufacturer,
            IntPtr manufacturerId,
            IntPtr description,
            IntPtr serialNumber);

        /// <summary>
        /// Reads at most dataLen bytes of the user area into data and reports the real count in
        /// bytesRead; FT_EE_UASize tells how large that area is.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_EE_UARead(
            HandleRef handle,
            IntPtr data,
            uint dataLen,
            ref uint bytesRead);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_EE_UASize(
            HandleRef handle,
            ref uint size);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_EE_UAWrite(
            HandleRef handle,
            IntPtr data,
            uint dataLen);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_EraseEE(
            HandleRef handle);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_GetBitMode(
            HandleRef handle,
            ref byte mode);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_GetComPortNumber(
            HandleRef handle,
            ref int portNumber);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_GetDeviceInfo(
            HandleRef handle,
            ref Ftd2xxDeviceType type,
            ref uint id,
            IntPtr serialNumber,
            IntPtr description,
            IntPtr dummy);

        /// <summary>
        /// Reads one entry of the list built by FT_CreateDeviceInfoList, by index and without an
        /// open handle. The handle comes back as a plain IntPtr by ref, not as a HandleRef.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_GetDeviceInfoDetail(
            uint index,
            ref uint flags,
            ref uint type,
            ref uint id,
            ref uint locId,
            IntPtr serialNumber,
            IntPtr description,
            ref IntPtr handle);

        /// <summary>
        /// Copies the list into dest as consecutive Ftd2xxDeviceListInfoNode structures. numDevs
        /// goes in as the count the buffer was sized for, and the shown caller loops over the value
        /// it holds after the call.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_GetDeviceInfoList(IntPtr dest, ref uint numDevs);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_GetDriverVersion(
            HandleRef handle,
            ref uint version);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_GetLatencyTimer(
            HandleRef handle,
            ref byte timer);

        /// <summary>
        /// Needs no handle, so it can run before any device is opened; GetLibraryVersion turns the
        /// packed result into a Version.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_GetLibraryVersion(ref uint version);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_GetModemStatus(
            HandleRef handle,
            ref Ftd2xxModemStates modemStatus);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_GetQueueStatus(
            HandleRef handle,
            ref uint amountInRxQueue);

        /// <summary>
        /// Fills the receive and transmit queue byte counts and the pending event flags in one
        /// call, whereas FT_GetQueueStatus gives only the receive count.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_GetStatus(
            HandleRef handle,
            ref uint amountInReceiveQueue,
            ref uint amountInTransmitQueue,
            ref Ftd2xxEvents eventStatus);

        /// <summary>
        /// Both pointer arguments are untyped because what they point to is chosen by the flags
        /// value.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_ListDevices(
            IntPtr arg1,
            IntPtr arg2,
            Ftd2xxListingKind flags);

        /// <summary>
        /// Opens by index and writes a raw handle. The caller must keep it, wrap it in a HandleRef
        /// for every later call and finally pass it to FT_Close.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_Open(int index, ref IntPtr handle);

        /// <summary>
        /// arg1 is untyped because the flags value decides what it points to.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_OpenEx(
            IntPtr arg1,
            Ftd2xxOpenByKind flags,
            ref IntPtr handle);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_Purge(
            HandleRef handle,
            Ftd2xxPurgeTargets mask);

        /// <summary>
        /// Reads up to bytesToRead bytes into a caller-owned buffer. bytesReturned may be smaller
        /// than requested, so callers must use it rather than the requested size.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_Read(
            HandleRef handle,
            IntPtr buffer,
            uint bytesToRead,
            ref uint bytesReturned);

        /// <summary>
        /// Works on one 16-bit EEPROM word at a time, and wordOffset counts words, not bytes.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_ReadEE(
            HandleRef handle,
            uint wordOffset,
            ref ushort value);

        /// <summary>
        /// Acts on the driver rather than on an open device, so it takes no handle and selects
        /// devices by vendor and product id.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_Reload(ushort vendorId, ushort productId);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_Rescan();

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_ResetDevice(
            HandleRef handle);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_ResetPort(
            HandleRef handle);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_RestartInTask(
            HandleRef handle);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetBaudRate(
            HandleRef handle,
            uint baudRate);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetBitMode(
            HandleRef handle,
            byte mask,
            byte mode);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetBreakOff(
            HandleRef handle);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetBreakOn(
            HandleRef handle);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetChars(
            HandleRef handle,
            byte eventCh,
            byte eventChEn,
            byte errorCh,
            byte errorChEn);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetDataCharacteristics(
            HandleRef handle,
            Ftd2xxDataBitsKind wordLength,
            Ftd2xxStopBitsKind stopBits,
            Ftd2xxParityKind parity);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetDeadmanTimeout(
            HandleRef handle,
            uint deadmanTimeout);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetDtr(
            HandleRef handle);

        /// <summary>
        /// The SafeWaitHandle is marshalled as the native event handle that the driver signals when
        /// one of the masked events occurs.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetEventNotification(
            HandleRef handle,
            Ftd2xxEvents eventMask,
            SafeWaitHandle arg);

        /// <summary>
        /// xOn and xOff are the software flow control characters, and the signature requires them
        /// whichever flow control mode is chosen.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetFlowControl(
            HandleRef handle,
            Ftd2xxFlowControls flowControl,
            byte xOn,
            byte xOff);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetLatencyTimer(
            HandleRef handle,
            byte timer);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetResetPipeRetryCount(
            HandleRef handle,
            uint count);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetRts(
            HandleRef handle);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetTimeouts(
            HandleRef handle,
            uint readTimeout,
            uint writeTimeout);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_SetUSBParameters(
            HandleRef handle,
            uint inTransferSize,
            uint outTransferSize);

        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_StopInTask(
            HandleRef handle);

        /// <summary>
        /// Counterpart of FT_Read: bytesWritten reports how many bytes of the buffer were actually
        /// sent.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_Write(
            HandleRef handle,
            IntPtr buffer,
            uint bytesToWrite,
            ref uint bytesWritten);

        /// <summary>
        /// Writes one 16-bit word at a word offset, the counterpart of FT_ReadEE.
        /// </summary>
        [DllImport("ftd2xx.dll")]
        public static extern Ftd2xxStatusKind FT_WriteEE(
            HandleRef handle,
            uint wordOffset,
            ushort value);

        #endregion
    }
}
