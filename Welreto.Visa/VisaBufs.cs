using System;

namespace Welreto.Visa
{
    /// <summary>
    /// Buffers named by viSetBuf and viFlush.
    /// </summary>
    [Flags()]
    public enum VisaBufs : ushort
    {
        /// <summary>
        /// Formatted I/O read buffer.
        /// </summary>
        Read = 0x0001,

        /// <summary>
        /// Formatted I/O write buffer.
        /// </summary>
        Write = 0x0002,

        /// <summary>
        /// Low-level I/O receive buffer.
        /// </summary>
        IoInBuffer = 0x0010,

        /// <summary>
        /// Low-level I/O transmit buffer.
        /// </summary>
        IoOutBuffer = 0x0020,
    }
}
