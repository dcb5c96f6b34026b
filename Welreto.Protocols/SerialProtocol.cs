/*
 * Base class for request/response protocols built on a SerialConnection, which it owns and
 * disposes. ReceiveUntil reads byte by byte until a terminator, with a deadline made of the
 * response timeout plus the connection's read timeout. Receive polls the receive queue and returns
 * whatever is waiting. The Build helpers give subclasses consistent exceptions for malformed
 * responses, unknown responses and timeout overflow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Welreto.Protocols
{
    [ComVisible(true)]
    public class SerialProtocol : IDisposable
    {
        private SerialConnection _connection;

        public void Dispose()
        {
            Dispose(true);
        }

        protected SerialConnection Connection
        {
            // Throws InvalidOperationException once Dispose has cleared the connection, so every
            // helper fails the same way after disposal.
            get {
                if (_connection == null) {
                    throw new InvalidOperationException();
                }
                
                return _connection;
            }
        }

        protected SerialProtocol(SerialConnection connection)
        {
            _connection = connection;
        }

        protected IOException BuildFormatException(string response,
            FormatException ex)
        {
            return new IOException(String.Format("response: {0}", response), ex);
        }

        protected InvalidOperationException BuildTimeoutOverflowException(
            OverflowException ex)
        {
            return new InvalidOperationException("timeout out of range", ex);
        }

        protected IOException BuildUnknownResponseException(string response)
        {
            return new IOException(String.Format("unknown response: {0}",
                response));
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) {
                if (_connection != null) {
                    _connection.Dispose();
                    _connection = null;
                }
            }
        }

        /// <summary>
        /// Hook for subclasses. A byte for which this returns true is dropped from ReceiveUntil's
        /// result, but it still ends the loop if it equals the terminator.
        /// </summary>
        protected virtual bool IsTransparentByte(byte byteToTest)
        {
            return false;
        }

        protected byte[] ReceiveUntil(byte pattern, TimeSpan responseTimeout)
        {
            // Deadline example: a ReadTimeout of 1000 ms and a responseTimeout of 2 s give 3 s
            // overall. With a negative read timeout there is no deadline and the stopwatch never
            // starts.
            int ReadTimeout = Connection.ReadTimeoutInMilliseconds;
            bool WithReadTimeout = !SerialConfiguration.IsInfiniteTimeout(
                ReadTimeout);
            TimeSpan Timeout = responseTimeout;
            Stopwatch StopWatch = new Stopwatch();

            if (WithReadTimeout) {
                try {
                    Timeout += TimeSpan.FromMilliseconds(ReadTimeout);
                } catch (OverflowException ex) {
                    // An addition past TimeSpan.MaxValue overflows, and this is reported as
                    // InvalidOperationException rather than as an I/O error.
                    throw BuildTimeoutOverflowException(ex);
                }

                StopWatch.Start();
            }

            List<byte> Response = new List<byte>();
            bool ToBeContinued = true;
            
            while (ToBeContinued) {
                try {
                    // Each single-byte read can itself time out after the connection's read
                    // timeout.
                    byte Byte = Connection.Read();
                    
                    if (!IsTransparentByte(Byte)) {
                        Response.Add(Byte);
                    }
                    
                    if (Byte == pattern) {
                        ToBeContinued = false;
                    }
                } catch (TimeoutException) {
                    // With a finite read timeout, a quiet line just loops until the overall
                    // deadline. With an infinite one, any TimeoutException is passed straight up.
                    if (!WithReadTimeout) {
                        throw;
                    }
                }

                // The deadline is checked only while the terminator is still missing, so a
                // terminator read after the deadline is still returned.
                if (ToBeContinued) {
                    if (WithReadTimeout && (StopWatch.Elapsed > Timeout)) {
                        throw new TimeoutException();
                    }
                }
            }

            // The result includes the terminator unless it is a transparent byte.
            return Response.ToArray();
        }

        /// <summary>
        /// Returns the bytes that arrive within timeout, possibly none. It does not throw when
        /// nothing arrives.
        /// </summary>
        protected byte[] Receive(TimeSpan timeout)
        {
            // Polls about once per millisecond until CountBytesToRead reports data or the timeout
            // passes. Because CountBytesToRead returns 0 on errors, a failing connection just
            // waits out the timeout.
            Stopwatch StopWatch = Stopwatch.StartNew();
            int Count = Connection.CountBytesToRead();

            while ((Count == 0) && (StopWatch.Elapsed < timeout)) {
                System.Threading.Thread.Sleep(1);
                Count = Connection.CountBytesToRead();
            }

            // Reads exactly the count seen at that moment; bytes arriving after the poll are left
            // for the next call.
            byte[] Data = new byte[Count];

            Connection.Read(Data);

            return Data;
        }

        ~SerialProtocol()
        {
            Dispose(false);
        }
    }
}
