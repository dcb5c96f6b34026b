/*
 * Holds every serial setting as public fields that connections read in Configure. The defaults are
 * 9600 baud, 8 data bits, no parity, one stop bit, no flow control, 4096-byte buffers and 1000 ms
 * timeouts.
 */
using System;

namespace Welreto.Protocols
{
    public class SerialConfiguration : ICloneable
    {
        public int BaudRate;
        public int DataBits;
        public bool DiscardNull;
        public SerialFlowControls FlowControl;
        public SerialParity Parity;
        public byte ParityReplaceByte;
        public int ReadBufferSize;
        public int ReadTimeout;
        public bool ReplaceParityError;
        public SerialStopBitsKind StopBits;
        public int WriteBufferSize;
        public int WriteTimeout;
        public byte XOffByte;
        public byte XOnByte;

        public SerialConfiguration()
        {
            BaudRate = 9600;
            DataBits = 8;
            DiscardNull = false;
            FlowControl = SerialFlowControls.None;
            Parity = SerialParity.None;
            ParityReplaceByte = 0;  // 0x00;
            ReadBufferSize = 4096;
            ReadTimeout = 1000;
            ReplaceParityError = false;
            StopBits = SerialStopBitsKind.One;
            WriteBufferSize = 4096;
            WriteTimeout = 1000;
            XOffByte = 19;  // 0x13
            XOnByte = 17;  // 0x11
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// MemberwiseClone gives a fully independent copy here, because every field is a value
        /// type.
        /// </summary>
        public SerialConfiguration Clone()
        {
            return (SerialConfiguration)this.MemberwiseClone();
        }

        /// <summary>
        /// Negative values mean infinite, while zero counts as finite. For example, -1 gives true
        /// and 0 gives false.
        /// </summary>
        public static bool IsInfiniteTimeout(int timeout)
        {
            return (timeout < 0);
        }
    }
}
