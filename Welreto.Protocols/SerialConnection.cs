/*
 * An abstract transport that protocols read from and write to. Subclasses supply the five
 * byte-level operations. This base adds single-byte and whole-array overloads on top of them,
 * remembers the last configuration, and provides the Dispose pattern. Both overriding Configure
 * methods call base.Configure first, so the null check and the stored values apply to them.
 */
using System;
using System.IO;

namespace Welreto.Protocols
{
    public abstract class SerialConnection : IDisposable
    {
        private int _readTimeoutInMilliseconds;
        private SerialConfiguration _configuration;

        public abstract int CountBytesToRead();
        public abstract void DiscardInputBuffer();
        public abstract void DiscardOutputBuffer();
        public abstract void Read(byte[] buffer, int offset, int count);
        public abstract void Write(byte[] buffer, int offset, int count);

        public int ReadTimeoutInMilliseconds
        {
            get { return _readTimeoutInMilliseconds; }
        }

        /// <summary>
        /// The configuration last passed to Configure, or null until Configure runs.
        /// </summary>
        public SerialConfiguration Configuration
        {
            get { return _configuration; }
        }

        /// <summary>
        /// Stores the caller's object itself, while the read timeout is copied. Changing the object
        /// afterwards therefore alters Configuration but not ReadTimeoutInMilliseconds.
        /// </summary>
        public virtual void Configure(SerialConfiguration configuration)
        {
            if (configuration == null) {
                throw new ArgumentNullException("configuration");
            }

            _readTimeoutInMilliseconds = configuration.ReadTimeout;
            _configuration = configuration;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Reads exactly one byte through the abstract Read, so the subclass timeout rules apply to
        /// it.
        /// </summary>
        public byte Read()
        {
            byte[] BytesToRead = new byte[1];
            
            Read(BytesToRead);
            
            return BytesToRead[0];
        }

        public void Read(byte[] buffer)
        {
            if (buffer == null) {
                throw new ArgumentNullException("buffer");
            }

            // The whole array is requested at once. With the subclass rules, a partly filled array
            // ends in TimeoutException.
            Read(buffer, 0, buffer.Length);
        }

        public void Write(byte b)
        {
            byte[] BytesToWrite = new byte[1];

            BytesToWrite[0] = b;

            Write(BytesToWrite);
        }

        public void Write(byte[] buffer)
        {
            if (buffer == null) {
                throw new ArgumentNullException("buffer");
            }

            Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Uses an empty message; the detail is carried by the inner exception.
        /// </summary>
        protected IOException BuildIOException(Exception ex)
        {
            return new IOException(String.Empty, ex);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Calls Dispose(false), so the overrides leave their managed resources alone during
        /// finalization.
        /// </summary>
        ~SerialConnection()
        {
            Dispose(false);
        }
    }
}
