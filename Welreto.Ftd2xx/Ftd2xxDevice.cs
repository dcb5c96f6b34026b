using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Represents an instance of an FTDI proprietary driver device with RS232 support.
    /// </summary>
    public class Ftd2xxDevice : IDisposable
    {
        /// <summary>
        /// Encodes serial numbers and descriptions passed to the driver and decodes those it
        /// returns, so both directions use the same encoding.
        /// </summary>
        private Encoding _textEncoding;

        /// <summary>
        /// Returns a value indicating whether the device is open.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                // Open state is derived only from the handle value; every open path stores a
                // driver handle and Dispose puts back the sentinel, so no separate flag can drift.
                return _handle.Handle != Ftd2xxDll.InvalidHandleValue;
            }
        }

        /// <summary>
        /// Starts at the sentinel so a new instance reports closed and the open methods accept it.
        /// </summary>
        private HandleRef _handle = new HandleRef(null, Ftd2xxDll.InvalidHandleValue);

        /// <summary>
        /// Initializes an instance of <see cref="Ftd2xxDevice"/>.
        /// </summary>
        /// <param name="textEncoding">Defines how to encode between string and byte representations.</param>
        public Ftd2xxDevice(Encoding textEncoding)
        {
            if (textEncoding == null)
            {
                throw new ArgumentNullException(nameof(textEncoding));
            }

            _textEncoding = textEncoding;
        }

        /// <summary>
        /// Releases the device instance.
        /// </summary>
        public void Close()
        {
            Dispose(true);
        }

        /// <summary>
        /// Cycles the port with which the device is associated.
        /// Causes the port device enumeration to start again.
        /// Note that this enumeration may not result in the same com port number as previously assigned.
        /// </summary>
        public void CyclePort()
        {
            // If cycling fails, CheckStatus throws before Close, so the instance stays open with
            // its handle.
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_CyclePort(_handle));
            // Enumeration restarts after a cycle, so the instance releases its handle and goes
            // back to the closed state, ready for one of the open methods.
            this.Close();
        }

        /// <summary>
        /// Releases the device instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Gets information about the device and the instance.
        /// </summary>
        /// <returns>Info about the device.</returns>
        public Ftd2xxDeviceInfo GetDeviceInfo()
        {
            Ftd2xxDeviceType deviceType = Ftd2xxDeviceType.Unknown;
            uint id = 0;
            // These lengths also size the fixed arrays in Ftd2xxDeviceListInfoNode and limit
            // OpenByDescription and OpenBySerialNumber.
            byte[] description = new byte[Ftd2xxDll.DescriptionLength];
            byte[] serialNumber = new byte[Ftd2xxDll.SerialNumberLength];

            IntPtr serialNumberPtr = Marshal.AllocHGlobal(serialNumber.Length);
            // Nested try blocks free each allocation even when the second allocation or the driver
            // call throws.
            try
            {
                IntPtr descriptionPtr = Marshal.AllocHGlobal(description.Length);
                try
                {
                    Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_GetDeviceInfo(_handle, ref deviceType, ref id, serialNumberPtr, descriptionPtr, IntPtr.Zero));

                    // The whole buffer is copied; decoding later stops at the first null and
                    // throws ArgumentException if the driver wrote none.
                    Marshal.Copy(descriptionPtr, description, 0, description.Length);
                    Marshal.Copy(serialNumberPtr, serialNumber, 0, serialNumber.Length);
                }
                finally
                {
                    Marshal.FreeHGlobal(descriptionPtr);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(serialNumberPtr);
            }

            // The info state is fixed as PortIsOpen rather than read from the driver, because this
            // call needs a handle and the driver call above throws otherwise.
            return new Ftd2xxDeviceInfo(Ftd2xxInfoStates.PortIsOpen, deviceType, new Ftd2xxDeviceId(id), Ftd2xxDll.DefaultLocationId, Ftd2xxHelpers.DecodeNullTerminatedString(serialNumber, _textEncoding), Ftd2xxHelpers.DecodeNullTerminatedString(description, _textEncoding));
        }

        /// <summary>
        /// Gets the driver version.
        /// </summary>
        /// <returns>Driver version.</returns>
        public Version GetDriverVersion()
        {
            uint version = 0;
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_GetDriverVersion(_handle, ref version));
            return Ftd2xxHelpers.UInt32ToVersion(version);
        }

        /// <summary>
        /// Gets the current latency timer for the device instance.
        /// </summary>
        /// <returns>The latency timer in milliseconds.</returns>
        public byte GetLatencyTimer()
        {
            byte val = 0;
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_GetLatencyTimer(_handle, ref val));
            return val;
        }

        /// <summary>
        /// Gets the current state of the modem status register.
        /// </summary>
        /// <returns>Modem status register state.</returns>
        public Ftd2xxModemStates GetModemStatus()
        {
            Ftd2xxModemStates states = Ftd2xxModemStates.None;
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_GetModemStatus(_handle, ref states));
            return states;
        }

        /// <summary>
        /// Gets queue and event status in one call.
        /// </summary>
        /// <param name="receiveQueueStatus">Number of characters in the device instance receive queue.</param>
        /// <param name="transmitQueueStatus">Number of characters in the device instance transmit queue.</param>
        /// <param name="eventStatus">Device instance event status.</param>
        public void GetQueueAndEventStatus(out int receiveQueueStatus, out int transmitQueueStatus, out Ftd2xxEvents eventStatus)
        {
            uint rx = 0, tx = 0;
            eventStatus = Ftd2xxEvents.None;
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_GetStatus(_handle, ref rx, ref tx, ref eventStatus));
            // The driver reports unsigned counts; anything at or above int.MaxValue is clamped
            // rather than cast, since 0x80000000 cast directly would come out as -2147483648.
            if (rx < int.MaxValue)
            {
                receiveQueueStatus = (int)rx;
            }
            else
            {
                receiveQueueStatus = int.MaxValue;
            }
            if (tx < int.MaxValue)
            {
                transmitQueueStatus = (int)tx;
            }
            else
            {
                transmitQueueStatus = int.MaxValue;
            }
        }

        /// <summary>
        /// Gets the status of the receive queue, i.e. the count of unread bytes that have arrived.
        /// </summary>
        /// <returns>The number of characters in the device instance receive queue.</returns>
        public int GetReceiveQueueStatus()
        {
            uint rx = 0;
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_GetQueueStatus(_handle, ref rx));
            // Preset to the clamp value so only counts that fit in an int replace it.
            int count = int.MaxValue;
            if (rx < int.MaxValue)
            {
                count = (int)rx;
            }
            return count;
        }

        /// <summary>
        /// Gets the port number the COM port driver allocated to this instance.
        /// </summary>
        /// <returns>The assigned COM port number.</returns>
        /// <remarks>
        /// If the device has been opened with the D2XX driver, the port number will apply to both the D2XX and serial drivers.
        /// If no port number has been assigned, -1 will be returned.
        /// </remarks>
        public int GetSerialPortNumber()
        {
            // Preset to -1, the value the remarks give for a device with no port number assigned.
            int val = Ftd2xxDll.NoComPortAssociatedNumber;
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_GetComPortNumber(_handle, ref val));
            return val;
        }

        /// <summary>
        /// Initializes this instance by searching for an available device by its description.
        /// </summary>
        /// <param name="description">The description of the device.</param>
        public void OpenByDescription(string description)
        {
            // Opening while a handle is held would overwrite it without closing it, so this throws
            // InvalidOperationException instead.
            CheckIsClosed();

            // The limit of 64 includes the terminator, so the encoded description can be at most
            // 63 bytes.
            byte[] desc = Ftd2xxHelpers.EncodeStringNullTerminated(description, _textEncoding, Ftd2xxDll.DescriptionLength);

            // The unmanaged copy only has to live for the FT_OpenEx call and is freed whether or
            // not the open succeeds.
            IntPtr pointer = Marshal.AllocHGlobal(desc.Length);
            try
            {
                Marshal.Copy(desc, 0, pointer, desc.Length);

                IntPtr handle = Ftd2xxDll.InvalidHandleValue;
                Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_OpenEx(pointer, Ftd2xxOpenByKind.Description, ref handle));

                // Stored only after CheckStatus passes, so a failed open leaves the instance
                // closed; wrapping with this keeps the instance reachable while the handle is in
                // use.
                _handle = new HandleRef(this, handle);
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
        }

        /// <summary>
        /// Initializes this instance by searching for an available device by its index.
        /// </summary>
        /// <param name="idx">The device index.</param>
        public void OpenByIndex(int idx)
        {
            CheckIsClosed();

            IntPtr handle = Ftd2xxDll.InvalidHandleValue;
            // The index is passed through unchecked; range errors come back as a driver status.
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_Open(idx, ref handle));
            _handle = new HandleRef(this, handle);
        }

        /// <summary>
        /// Initializes this instance by searching for an available device by its location ID.
        /// </summary>
        /// <param name="id">The location ID of the device.</param>
        public void OpenByLocationId(uint id)
        {
            CheckIsClosed();

            // The location ID travels in the pointer argument itself, not as an address. Going
            // through bytes reinterprets the bits without an overflow check, so 0xFFFFFFFF becomes
            // -1 instead of throwing.
            IntPtr pointer = new IntPtr(BitConverter.ToInt32(BitConverter.GetBytes(id), 0));

            IntPtr handle = Ftd2xxDll.InvalidHandleValue;
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_OpenEx(pointer, Ftd2xxOpenByKind.LocationId, ref handle));
            _handle = new HandleRef(this, handle);
        }

        /// <summary>
        /// Initializes this instance by searching for an available device by its serial number.
        /// </summary>
        /// <param name="serialNumber">The serial number of the device.</param>
        public void OpenBySerialNumber(string serialNumber)
        {
            CheckIsClosed();

            // The limit of 16 includes the terminator, so the encoded serial number can be at most
            // 15 bytes.
            byte[] sn = Ftd2xxHelpers.EncodeStringNullTerminated(serialNumber, _textEncoding, Ftd2xxDll.SerialNumberLength);

            IntPtr pointer = Marshal.AllocHGlobal(sn.Length);
            try
            {
                Marshal.Copy(sn, 0, pointer, sn.Length);

                IntPtr handle = Ftd2xxDll.InvalidHandleValue;
                Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_OpenEx(pointer, Ftd2xxOpenByKind.SerialNumber, ref handle));

                _handle = new HandleRef(this, handle);
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
        }

        /// <summary>
        /// Clears the device purge buffers.
        /// </summary>
        /// <param name="targets">Device buffers to purge.</param>
        public void Purge(Ftd2xxPurgeTargets targets)
        {
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_Purge(_handle, targets));
        }

        /// <summary>
        /// Reads data from the device.
        /// </summary>
        /// <param name="buffer">A buffer to store the read data.</param>
        /// <param name="offset">An offset into the buffer.</param>
        /// <param name="count">The count how many bytes to read.</param>
        /// <returns>The number of bytes actually read.</returns>
        /// <remarks>
        /// This method will return immediately with the number of bytes currently in the RX queue.
        /// </remarks>
        public int Read(byte[] buffer, int offset, int count)
        {
            int bytesRead = 0;
            if (buffer == null)
	        {
                throw new ArgumentNullException(nameof(buffer));
	        }
            // An offset equal to the buffer length is allowed, which only passes together with a
            // count of zero.
            if (offset < 0 || buffer.Length < offset)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }
            if (count < 0 || buffer.Length - offset < count)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            // The driver reads into unmanaged memory sized to the request, and the data is copied
            // into the managed buffer afterwards.
            IntPtr pointer = Marshal.AllocHGlobal(count);
            try
            {
                uint bytesRet = 0;
                Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_Read(_handle, pointer, (uint)count, ref bytesRet));
                bytesRead = (int)bytesRet;
                // Only the bytes the driver reported are copied, so the rest of the requested
                // range in the buffer keeps its previous contents.
                Marshal.Copy(pointer, buffer, offset, bytesRead);
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
            return bytesRead;
        }

        /// <summary>
        /// Resets the device.
        /// </summary>
        public void ResetDevice()
        {
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_ResetDevice(_handle));
        }

        /// <summary>
        /// Resets the port.
        /// </summary>
        /// <remarks>
        /// Causes the port to be reset by simulating a physical detach and subsequent physical attach.
        /// Placing the device back into RS232 mode and the driver will try to re-enumerate the device.
        /// </remarks>
        public void ResetPort()
        {
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_ResetPort(_handle));
        }

        /// <summary>
        /// Sets the baud rate.
        /// </summary>
        /// <param name="baudRate">The baud rate to set.</param>
        /// <remarks>
        /// A 3 MHz or 12 MHz reference clock for the internal 16x baud rate clock is used depending on the baud rate requested.
        /// For baud rates less than 183 baud a baud rate of 183 will be used instead.
        /// For baud rates greater than 3000000 a baud rate of 3000000 will be used instead.
        /// </remarks>
        public void SetBaudRate(int baudRate)
        {
            // Negative values are rejected because the uint cast would turn -1 into 4294967295.
            if (baudRate < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(baudRate));
            }

            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_SetBaudRate(_handle, (uint)baudRate));
        }

        /// <summary>
        /// Sets or clears the break condition.
        /// </summary>
        /// <param name="on">True to set a break condition. False to clear it.</param>
        public void SetBreakCondition(bool on)
        {
            Ftd2xxStatusKind status;
            if (on)
            {
                status = Ftd2xxDll.FT_SetBreakOn(_handle);
            }
            else
            {
                status = Ftd2xxDll.FT_SetBreakOff(_handle);
            }
            Ftd2xxHelpers.CheckStatus(status);
        }

        /// <summary>
        /// Sets data configuration parameters.
        /// </summary>
        /// <param name="dataBits">The number of data bits in a character.</param>
        /// <param name="stopBits">The number of stop bits.</param>
        /// <param name="parity">The parity configuration.</param>
        public void SetDataCharacteristics(Ftd2xxDataBitsKind dataBits, Ftd2xxStopBitsKind stopBits, Ftd2xxParityKind parity)
        {
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_SetDataCharacteristics(_handle, dataBits, stopBits, parity));
        }

        /// <summary>
        /// Sets or clears the line signal DTR.
        /// </summary>
        /// <param name="on">True to set, false to clear the signal.</param>
        public void SetDataTerminalReady(bool on)
        {
            Ftd2xxStatusKind status;
            if (on)
            {
                status = Ftd2xxDll.FT_SetDtr(_handle);
            }
            else
            {
                status = Ftd2xxDll.FT_ClrDtr(_handle);
            }
            Ftd2xxHelpers.CheckStatus(status);
        }

        /// <summary>
        /// Sets a wait handle that is raised when certain events occur.
        /// </summary>
        /// <param name="eventMask">The events to listen to.</param>
        /// <param name="eventHandle">A wait handle that is raised when one of the specified events occurs.</param>
        public void SetEventNotification(Ftd2xxEvents eventMask, EventWaitHandle eventHandle)
        {
            if (eventHandle == null)
            {
                throw new ArgumentNullException(nameof(eventHandle));
            }

            // The native wait handle of the event is given to the driver; the mask bits can be
            // combined to signal on several event kinds.
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_SetEventNotification(_handle, eventMask, eventHandle.SafeWaitHandle));
        }

        /// <summary>
        /// Sets the flow control strategy and bytes.
        /// </summary>
        /// <param name="flow">Flow control strategy to use.</param>
        /// <param name="xOn">Xon character code.</param>
        /// <param name="xOff">Xoff character code.</param>
        public void SetFlowControl(Ftd2xxFlowControls flow, byte xOn, byte xOff)
        {
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_SetFlowControl(_handle, flow, xOn, xOff));
        }

        /// <summary>
        /// Sets whether to continuously or not continuously check pipes for in tasks.
        /// </summary>
        /// <param name="active">True to continuously check pipes for in tasks.</param>
        public void SetInTaskRunning(bool active)
        {
            Ftd2xxStatusKind status;
            if (active)
            {
                status = Ftd2xxDll.FT_RestartInTask(_handle);
            }
            else
            {
                status = Ftd2xxDll.FT_StopInTask(_handle);
            }
            Ftd2xxHelpers.CheckStatus(status);
        }

        /// <summary>
        /// Sets the latency timer on the device instance.
        /// </summary>
        /// <param name="timeout_ms">Latency timeout in milliseconds.</param>
        /// <remarks>
        /// The effect is that if no data has been received for timeout_ms milliseconds, the device will deliver all the data currently received.
        /// If the timer is set for a high value and a small amount of data has been received, the device will buffer the data until timeout_ms has elapsed.
        /// </remarks>
        public void SetLatencyTimer(byte timeout_ms)
        {
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_SetLatencyTimer(_handle, timeout_ms));
        }

        /// <summary>
        /// Sets or clears the line signal RTS.
        /// </summary>
        /// <param name="on">True to set, false to clear the signal.</param>
        public void SetRequestToSend(bool on)
        {
            Ftd2xxStatusKind status;
            if (on)
            {
                status = Ftd2xxDll.FT_SetRts(_handle);
            }
            else
            {
                status = Ftd2xxDll.FT_ClrRts(_handle);
            }
            Ftd2xxHelpers.CheckStatus(status);
        }

        /// <summary>
        /// Sets the reset pipe retry count.
        /// </summary>
        /// <param name="count">Reset pipe retry count.</param>
        /// <remarks>
        /// Any in or out transfers that do not receive a response within this time will be abandoned.
        /// Can be used to set a wait value to make non-blocking writes wait for available bandwidth.
        /// </remarks>
        public void SetResetPipeRetryCount(int count)
        {
            // Negative counts are rejected before the unsigned cast.
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_SetResetPipeRetryCount(_handle, (uint)count));
        }

        /// <summary>
        /// Enables or disables special character events.
        /// </summary>
        /// <param name="eventChar">The byte that triggers an event when it appears in the received stream.</param>
        /// <param name="errorChar">The byte that replaces a corrupted character in the received stream.</param>
        /// <remarks>
        /// Set to null to disable a character code.
        /// </remarks>
        public void SetSpecialCharacters(byte? eventChar, byte? errorChar)
        {
            // A null argument sends code 0 with enable 0; for example, (0x0D, null) passes 0x0D,
            // 1, 0, 0.
            byte eventCharCode = 0x00;
            byte eventCharEnable = 0x00;
            if (eventChar.HasValue)
            {
                eventCharCode = eventChar.Value;
                eventCharEnable = 0x01;
            }
            byte errorCharCode = 0x00;
            byte errorCharEnable = 0x00;
            if (errorChar.HasValue)
            {
                errorCharCode = errorChar.Value;
                errorCharEnable = 0x01;
            }
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_SetChars(_handle, eventCharCode, eventCharEnable, errorCharCode, errorCharEnable));
        }
        
        /// <summary>
        /// Sets message wait timeouts
        /// </summary>
        /// <param name="readTimeout_ms">Message wait timeout for read messages in ms.</param>
        /// <param name="writeTimeout_ms">Message wait timeout for write messages in ms.</param>
        /// <remarks>
        /// Sets the messages and semaphore timeouts for the Read and Write functions of the device.
        /// Used for establishing a maximum waiting time for Host PC I/O transport hardware and
        /// should not be confused with the <see cref="SetLatencyTimer(byte)"/> function.
        /// The default for both timeout values is 0 which corresponds to an infinite timeout.
        /// One possible use of this function is to force a value of time so a non blocking write
        /// can wait for a given value for available bandwidth.
        /// </remarks>
        public void SetTimeouts(int readTimeout_ms, int writeTimeout_ms)
        {
            // Zero is allowed and per the remarks means an infinite timeout; only negative values
            // are rejected before the unsigned casts.
            if (readTimeout_ms < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(readTimeout_ms));
            }
            if (writeTimeout_ms < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(writeTimeout_ms));
            }
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_SetTimeouts(_handle, (uint)readTimeout_ms, (uint)writeTimeout_ms));
        }

        /// <summary>
        /// Sets USB configuration parameters.
        /// </summary>
        /// <param name="receiveTransferSize">Receive USB transfer buffer size.</param>
        /// <remarks>
        /// Size of buffer used for USB receive requests.
        /// Larger values may give improved performance in bulk transfer mode.
        /// </remarks>
        public void SetUsbParameters(int receiveTransferSize)
        {
            if (receiveTransferSize < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(receiveTransferSize));
            }
            // Only the receive transfer size is configurable here; the second size argument is
            // always 0.
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_SetUSBParameters(_handle, (uint)receiveTransferSize, 0));
        }

        /// <summary>
        /// Writes data to the device.
        /// </summary>
        /// <param name="buffer">A buffer to read data to write from.</param>
        /// <param name="offset">An offset into the buffer.</param>
        /// <param name="count">The number of bytes to write.</param>
        /// <returns>The number of bytes actually written.</returns>
        public int Write(byte[] buffer, int offset, int count)
        {
            int bytesWritten = 0;
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }
            if (offset < 0 || buffer.Length < offset)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }
            if (count < 0 || buffer.Length - offset < count)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }

            // The bytes are copied into unmanaged memory first so the driver gets a fixed address
            // for the whole call.
            IntPtr pointer = Marshal.AllocHGlobal(count);
            try
            {
                Marshal.Copy(buffer, offset, pointer, count);
                uint bytesRet = 0;
                Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_Write(_handle, pointer, (uint)count, ref bytesRet));
                // This is the count the driver reports, which callers must check against count
                // rather than assume a full write.
                bytesWritten = (int)bytesRet;
            }
            finally
            {
                Marshal.FreeHGlobal(pointer);
            }
            return bytesWritten;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="Ftd2xxDevice"/> class.
        /// </summary>   
        ~Ftd2xxDevice()
        {
            // Reaches the same cleanup as Dispose, so the native handle is closed even if the
            // caller never disposes.
            Dispose(false);
        }

        private void CheckIsClosed()
        {
            if (this.IsOpen)
            {
                throw new InvalidOperationException();
            }
        }

        private void Dispose(bool disposing)
        {
            if (this.IsOpen)
            {
                try
                {
                    // The close status is ignored, and a missing library or entry point is
                    // swallowed, so cleanup does not throw from Dispose or the finalizer.
                    Ftd2xxDll.FT_Close(_handle);
                }
                catch (DllNotFoundException) { }
                catch (EntryPointNotFoundException) { }
                // Reset whether or not the close succeeded, so the instance always reports closed
                // afterwards and a repeated Dispose does nothing.
                _handle = new HandleRef(null, Ftd2xxDll.InvalidHandleValue);
            }
        }
    }
}
