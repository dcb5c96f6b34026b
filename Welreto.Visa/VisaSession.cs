/*
 * Wraps one exclusively locked VISA device session for serial I/O. The constructor opens a default
 * resource manager and then the named resource through it, keeping both handles. Each setter
 * writes one attribute with ViSetAttribute, while Read, Write and CountAvailableBytes move bytes
 * through temporary unmanaged buffers freed in finally blocks. Every driver status goes through
 * VisaHelpers.CheckStatus, so any negative status becomes a VisaStatusException. Dispose and the
 * finalizer share one cleanup path that zeroes both handles.
 */
using System;
using System.Runtime.InteropServices;

namespace Welreto.Visa
{
    /// <summary>
    /// Provides an API to talk to serial ports.
    /// </summary>
    public class VisaSession : IDisposable
    {
        /// <summary>
        /// Default resource manager opened by the constructor; it is reset to an empty HandleRef
        /// once cleanup has closed it.
        /// </summary>
        private HandleRef resourceManager = new HandleRef();
        /// <summary>
        /// Device session opened through resourceManager; every I/O and attribute call in this
        /// class uses it.
        /// </summary>
        private HandleRef session = new HandleRef();
        /// <summary>
        /// The value indicating no timeout.
        /// </summary>
        public static readonly int InfiniteTimeout = BitConverter.ToInt32(BitConverter.GetBytes(VisaLib.InfiniteTimeout), 0);

        /// <summary>
        /// Initializes a new instance of the VisaSession class.
        /// </summary>
        /// <param name="resourceName">
        /// The unique symbolic name of a resource.
        /// </param>
		/// <remarks>
		/// The naming convention for resources has five parts as shown below:
		/// <code>[INTERFACE] [BOARD] :: [PRIMARY ADDRESS [:: SECONDARY ADDRESS]] [:: OTHER]</code>
		/// <para/>
		/// When using ASRL for serial port, the optional <c>OTHER</c> is <c>INSTR</c>.
		/// </remarks>
        public VisaSession(string resourceName)
        {
            var ptr = IntPtr.Zero;
            // The manager must exist before ViOpen can run; if opening it fails, the constructor
            // throws before any handle is stored.
            VisaHelpers.CheckStatus(VisaLib.ViOpenDefaultRM(ref ptr));
            this.resourceManager = new HandleRef(this, ptr);
            // ANSI copy of the name in unmanaged memory, because ViOpen takes a raw pointer; the
            // finally frees it whether or not the open succeeds.
            var name = Marshal.StringToHGlobalAnsi(resourceName);

            try
            {
                var sessionPtr = IntPtr.Zero;
				// ExclusiveLock asks for sole access, and the open timeout of 0 milliseconds means
				// no waiting for a lock held elsewhere. If this throws, resourceManager is already
				// set and is closed only when the finalizer runs.
				VisaHelpers.CheckStatus(VisaLib.ViOpen(this.resourceManager, name, VisaAccessModes.ExclusiveLock, 0, ref sessionPtr));
                this.session = new HandleRef(this, sessionPtr);
            }
            finally
            {
                Marshal.FreeHGlobal(name);
            }
        }

        /// <summary>
        /// Gets the number of bytes in the input buffer.
        /// </summary>
        /// <returns>
        /// The number of bytes of data in the input buffer.
        /// </returns>
		/// <remarks>
		/// This method calls <see cref="VisaLib.ViGetAttribute"/> to retrieve information about the input buffer.
		/// </remarks>
        public int CountAvailableBytes()
        {
            // Four bytes receive the attribute value; BitConverter reads them back in machine byte
            // order, the same order in which native code writes them.
            var data = new byte[4];
			var ptr = Marshal.AllocHGlobal(data.Length);

			try
			{
				// ASRL_AVAIL_NUM is fetched by pointer, so the driver writes into ptr instead of
				// returning the value.
				VisaHelpers.CheckStatus(VisaLib.ViGetAttribute(this.session, VisaAttribute.ASRL_AVAIL_NUM, ptr));
				Marshal.Copy(ptr, data, 0, data.Length);
			}
			finally
			{
				Marshal.FreeHGlobal(ptr);
			}

			// Clamps to the int range: a count of 100 returns 100, while 2147483647 or more, for
			// example 4294967295, returns int.MaxValue instead of wrapping negative on the cast.
			uint count = BitConverter.ToUInt32(data, 0);
			int result = int.MaxValue;
			if (count < int.MaxValue)
			{
				result = (int)count;
			}

			return result;
        }
        
        /// <summary>
        /// Releases all resources used by the current instance of the VisaSession class.
        /// </summary>
        public void Dispose()
        {
			// Runs the shared cleanup; the finalizer reaches the same method with false.
			this.Dispose(true);
        }

		/// <summary>
		/// Flushes the read and/or write buffers.
		/// </summary>
		/// <param name="buf">Specifies the behaviour of this method.</param>
		public void Flush(VisaBufs buf)
		{
            // The caller's mask goes to the driver unchanged, and a negative status throws.
            VisaHelpers.CheckStatus(VisaLib.ViFlush(this.session, buf));
		}

        /// <summary>
        /// Reads a number of bytes from the input buffer and writes those bytes into a byte array at the
        /// specified offset.
        /// </summary>
        /// <param name="buffer">The byte array to write the input to.</param>
        /// <param name="offset">The offset in <paramref name="buffer"/> at which to begin writing.</param>
        /// <param name="count">The maximum number of bytes to read.</param>
        /// <returns>The number of bytes read.</returns>
        public int Read(byte[] buffer,
            int offset,
            int count)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentOutOfRangeException("offset");

            // Same rules as Stream.Read: the range must fit the array. For example, with length 10
            // and offset 4, counts up to 6 pass and 7 throws; offset may equal the length only
            // with count 0.
            if (count < 0 || (buffer.Length - offset) < count)
                throw new ArgumentOutOfRangeException("count");

            uint retCount = 0;
            // Unmanaged staging buffer sized to count; the driver writes here, never directly into
            // the managed array.
            var ptr = Marshal.AllocHGlobal(count);

            try
            {
                // If the driver reports an error, CheckStatus throws before the copy, so nothing
                // reaches buffer.
                VisaHelpers.CheckStatus(VisaLib.ViRead(this.session, ptr, (uint)count, ref retCount));
                // Copies only the bytes actually read, which may be fewer than count, into buffer
                // starting at offset.
                Marshal.Copy(ptr, buffer, offset, (int)retCount);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            // Tells the caller how much of buffer, starting at offset, now holds new data.
            return (int)retCount;
        }

        /// <summary>
        /// Sets the baud rate.
        /// </summary>
        /// <param name="baudRate">The baud rate.</param>
        public void SetBaudRate(int baudRate)
        {
            // The int is passed as the attribute value itself, widened to pointer size, not as a
            // pointer to it.
            VisaHelpers.CheckStatus(VisaLib.ViSetAttribute(this.session, VisaAttribute.ASRL_BAUD, (IntPtr)baudRate));
        }
        
        /// <summary>
        /// Sets the size of the read and/or write buffers.
        /// </summary>
        /// <param name="buf">Describes which buffer is to be modified.</param>
        /// <param name="size">The size of the buffer.</param>
        public void SetBufferSize(VisaBufs buf, int size)
        {
            // Rejected before the uint cast, where -1 would otherwise arrive as 4294967295.
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException("size");
            }

            VisaHelpers.CheckStatus(VisaLib.ViSetBuf(this.session, buf, (uint)size));
        }

        /// <summary>
        /// Sets the standard data bits per byte.
        /// </summary>
        /// <param name="dataBits">The data bits.</param>
        public void SetDataBits(int dataBits)
		{
			VisaHelpers.CheckStatus(VisaLib.ViSetAttribute(this.session, VisaAttribute.ASRL_DATA_BITS, (IntPtr)dataBits));
		}

		/// <summary>
		/// Sets the end-of-string character to be used when entering data.
		/// </summary>
		/// <param name="endIn">The end of character.</param>
		public void SetEndIn(VisaSerialEnd endIn)
		{
			// The enum is narrowed to ushort before being widened to IntPtr, so only its low 16
			// bits reach the driver.
			VisaHelpers.CheckStatus(VisaLib.ViSetAttribute(this.session, VisaAttribute.ASRL_END_IN, (IntPtr)(ushort)endIn));
		}

		/// <summary>
		/// Sets the end-of-string character to be used when sending data.
		/// </summary>
		/// <param name="endOut">The end of string.</param>
		public void SetEndOut(VisaSerialEnd endOut)
		{
			// Same ushort narrowing as SetEndIn, applied to the output-side attribute.
			VisaHelpers.CheckStatus(VisaLib.ViSetAttribute(this.session, VisaAttribute.ASRL_END_OUT, (IntPtr)(ushort)endOut));
		}

		/// <summary>
		/// Sets the flow control used for the port. 
		/// </summary>
		/// <param name="flowControl">The flow control.</param>
		public void SetFlowControl(VisaSerialFlowControls flowControl)
		{
			// Passed through ushort the same way, so a combined value must fit in 16 bits.
			VisaHelpers.CheckStatus(VisaLib.ViSetAttribute(this.session, VisaAttribute.ASRL_FLOW_CNTRL, (IntPtr)(ushort)flowControl));
		}

        /// <summary>
        /// Sets the parity-checking protocol.
        /// </summary>
        /// <param name="parity">The parity.</param>
        public void SetParity(VisaSerialParity parity)
		{
			VisaHelpers.CheckStatus(VisaLib.ViSetAttribute(this.session, VisaAttribute.ASRL_PARITY, (IntPtr)(ushort)parity));
		}

		/// <summary>
		/// Sets the replace character to be used on a parity error.
		/// </summary>
		/// <param name="replaceByte">The replace byte.</param>
		public void SetParityReplaceByte(byte replaceByte)
		{
			// The byte is zero-extended into the IntPtr, so values from 0 to 255 arrive unchanged.
			VisaHelpers.CheckStatus(VisaLib.ViSetAttribute(this.session, VisaAttribute.ASRL_REPLACE_CHAR, (IntPtr)replaceByte));
		}

		/// <summary>
		/// Sets the standard number of stop bits per byte.
		/// </summary>
		/// <param name="stopBits">The stop bits.</param>
		public void SetStopBits(VisaSerialStopBitsKind stopBits)
		{
			// Narrowed through ushort like the other enum setters.
			VisaHelpers.CheckStatus(VisaLib.ViSetAttribute(this.session, VisaAttribute.ASRL_STOP_BITS, (IntPtr)(ushort)stopBits));
		}

        /// <summary>
        /// Sets the time before a time-out occurs.
        /// </summary>
        /// <param name="timeout">The timeout value.</param>
        /// <remarks>
        /// Any non-negative value indicates the number of milliseconds allowed before a time-out error occurs.
        /// Use <see cref="VisaSession.InfiniteTimeout"/> to set the value corresponding
        /// to <code>VI_TMO_INFINITE</code>, which is present in the VISA Specification.
        /// </remarks>
        public void SetTimeout(int timeout)
        {
            // Accepts zero, positive milliseconds and exactly one negative value, InfiniteTimeout,
            // which is -1 because 0xffffffff read as a signed int gives -1; -2 or any other
            // negative value throws.
            if (timeout < 0 && timeout != InfiniteTimeout)
            {
                throw new ArgumentOutOfRangeException("timeout");
            }

            // TMO_VALUE sets how long I/O waits before the driver returns an error status, which
            // CheckStatus then turns into an exception.
            VisaHelpers.CheckStatus(VisaLib.ViSetAttribute(this.session, VisaAttribute.TMO_VALUE, (IntPtr)timeout));
        }

        /// <summary>
        /// Sets a value of the byte that is transmitted to halt transmission when in XOn/XOff
        /// (software) flow control mode.
        /// </summary>
        /// <param name="xOff">The XOff byte.</param>
        public void SetXOffByte(byte xOff)
        {
            // Zero-extended into the IntPtr like SetParityReplaceByte.
            VisaHelpers.CheckStatus(VisaLib.ViSetAttribute(this.session, VisaAttribute.ASRL_XOFF_CHAR, (IntPtr)xOff));
        }

        /// <summary>
        /// Sets a value of the byte that is transmitted to enable transmission when in XOn/XOff
        /// (software) flow control mode.
        /// </summary>
        /// <param name="xOn">The XOn byte.</param>
        public void SetXOnByte(byte xOn)
        {
            // Same byte-to-IntPtr packing as SetXOffByte, for the resume byte.
            VisaHelpers.CheckStatus(VisaLib.ViSetAttribute(this.session, VisaAttribute.ASRL_XON_CHAR, (IntPtr)xOn));
        }

        /// <summary>
        /// Writes a specified number of bytes to the serial port using data from a buffer.
        /// </summary>
        /// <param name="buffer">The byte array that contains the data to write to the port.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the port.</param>
        /// <param name="count">The number of bytes to write.</param>
        public void Write(byte[] buffer,
            int offset,
            int count)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            
            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentOutOfRangeException("offset");
            
            // Same range rules as Read, checked before any unmanaged memory is allocated.
            if (count < 0 || (buffer.Length - offset) < count)
                throw new ArgumentOutOfRangeException("count");

            uint retCount = 0;
            // Staging buffer for the outgoing bytes, filled before the driver call.
            var ptr = Marshal.AllocHGlobal(count);

            try
            {
                Marshal.Copy(buffer, offset, ptr, count);
                // retCount receives the transferred count but is not passed back; only a negative
                // status reaches the caller, as an exception.
                VisaHelpers.CheckStatus(VisaLib.ViWrite(this.session, ptr, (uint)count, ref retCount));
            }
            finally
            {
                // Freed whether or not the write throws.
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// current instance is reclaimed by garbage collection.
        /// </summary>
        ~VisaSession()
        {
            // Finalizer path; passes false, although the cleanup below does the same work for
            // either value.
            this.Dispose(false);
        }

        /// <summary>
        /// Each handle is acted on only while it is nonzero and is then reset to an empty
        /// HandleRef, so repeated Dispose calls or a later finalizer run do nothing further.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.session.Handle != IntPtr.Zero)
            {
                // The device session gets no ViClose of its own; its handle is only cleared.
                // Closing the resource manager below ends it, since in VISA closing a resource
                // manager also closes the sessions opened through it.
                this.session = new HandleRef();
            }

            // release unmanaged resources only
            if (this.resourceManager.Handle != IntPtr.Zero)
            {
                try
                {
                    // The close status is ignored, so cleanup never raises a VisaStatusException.
                    VisaLib.ViClose(this.resourceManager);
                }
                catch (DllNotFoundException)
                {
                    // The finalizer may run after the library has been unloaded during application shutdown.
                }
                catch (EntryPointNotFoundException)
                {
                }

                // Marks the manager as closed so later cleanup calls skip it.
                this.resourceManager = new HandleRef();
            }
        }
    }
}
