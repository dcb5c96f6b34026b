/*
 * Adapts a System.IO.Ports.SerialPort to the SerialConnection base, turning the library's own
 * configuration enums into SerialPort settings. Each operation calls CheckPort first, so once
 * Dispose has released the port every call fails with InvalidOperationException. Most operations
 * then pass that exception to BuildIOException, while CountBytesToRead returns 0 instead.
 * Configure can run from the constructor or later on an open port; buffer sizes are applied only
 * while the port is closed. Setting combinations the port cannot express are reported as
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Welreto.Protocols
{
    public class SerialPortConnection : SerialConnection
    {
        /// <summary>
        /// Owned by this connection: Dispose disposes it and sets the field to null.
        /// </summary>
        private SerialPort _port;

        /// <summary>
        /// Leaves the port's current settings untouched until Configure is called.
        /// </summary>
        public SerialPortConnection(SerialPort port)
        {
            _port = port;
        }

        public SerialPortConnection(SerialPort port, SerialConfiguration configuration)
        {
            _port = port;

            Configure(configuration);
        }

        public override void Configure(SerialConfiguration configuration)
        {
            // Runs before any port property is touched, so the base sees the configuration even if
            // a later step throws.
            base.Configure(configuration);

            try
            {
                CheckPort();

                // Open state is read once so the closed-only settings below stay consistent for
                // the whole call.
                bool isOpen = _port.IsOpen;

                _port.BaudRate = configuration.BaudRate;
                _port.DataBits = configuration.DataBits;          

                _port.DiscardNull = configuration.DiscardNull;

                // SerialPort has no setting for the software flow-control characters, so XOnXOff
                // is accepted only with the standard XON 0x11 and XOFF 0x13.
                if ((configuration.FlowControl & SerialFlowControls.XOnXOff) != 0 && (configuration.XOffByte != 0x13 || configuration.XOnByte != 0x11))
                {
                    throw new NotSupportedException("SerialFlowControls.XOnXOff in FlowControl and (XOffByte <> 0x13 or XOnByte <> 0x11)");
                }

                // DtrDsr has no entry, alone or combined, so any FlowControl containing it misses
                // the lookup. For example, RtsCts|XOnXOff (6) maps to RequestToSendXOnXOff, while
                // DtrDsr|RtsCts (3) throws.
                var flowControls = new Dictionary<SerialFlowControls, Handshake>();
                flowControls.Add(SerialFlowControls.None, Handshake.None);
                flowControls.Add(SerialFlowControls.RtsCts, Handshake.RequestToSend);
                flowControls.Add(SerialFlowControls.RtsCts | SerialFlowControls.XOnXOff, Handshake.RequestToSendXOnXOff);
                flowControls.Add(SerialFlowControls.XOnXOff, Handshake.XOnXOff);

                Handshake handshake;
                if (!flowControls.TryGetValue(configuration.FlowControl, out handshake))
                {
                    throw new NotSupportedException(configuration.FlowControl.ToString());
                }

                _port.Handshake = handshake;

                // SerialPort treats a ParityReplace of 0x00 as turning replacement off, so asking
                // to replace errors with 0x00 cannot be honoured.
                if (configuration.Parity != SerialParity.None && configuration.ParityReplaceByte == 0 && configuration.ReplaceParityError)
                {
                    throw new NotSupportedException("Parity <> SerialParity.None and ParityReplaceByte = 0x00 and ReplaceParityError");
                }

                var parityTypes = new Dictionary<SerialParity, Parity>();
                parityTypes.Add(SerialParity.Even, Parity.Even);
                parityTypes.Add(SerialParity.Mark, Parity.Mark);
                parityTypes.Add(SerialParity.None, Parity.None);
                parityTypes.Add(SerialParity.Odd, Parity.Odd);
                parityTypes.Add(SerialParity.Space, Parity.Space);

                Parity parity;
                if (!parityTypes.TryGetValue(configuration.Parity, out parity))
                {
                    throw new NotSupportedException(configuration.Parity.ToString());
                }

                _port.Parity = parity;

                // When replacement is not wanted, 0x00 is written, which turns replacement off on
                // the port.
                byte parityReplace = 0x00;
                if (configuration.ReplaceParityError)
                {
                    parityReplace = configuration.ParityReplaceByte;
                }

                _port.ParityReplace = parityReplace;

                // The port rejects buffer-size changes while open, so reconfiguring an open port
                // keeps its old read buffer size.
                if (!isOpen)
                {
                    _port.ReadBufferSize = configuration.ReadBufferSize;
                }

                int readTimeout = configuration.ReadTimeout;
                // The configuration's own notion of an infinite timeout is translated to
                // SerialPort.InfiniteTimeout (-1).
                if (SerialConfiguration.IsInfiniteTimeout(readTimeout))
                {
                    readTimeout = SerialPort.InfiniteTimeout;
                }

                _port.ReadTimeout = readTimeout;

                var stopBitsKinds = new Dictionary<SerialStopBitsKind, StopBits>();
                stopBitsKinds.Add(SerialStopBitsKind.One, StopBits.One);
                stopBitsKinds.Add(SerialStopBitsKind.OnePointFive, StopBits.OnePointFive);
                stopBitsKinds.Add(SerialStopBitsKind.Two, StopBits.Two);

                StopBits stopBits;
                if (!stopBitsKinds.TryGetValue(configuration.StopBits, out stopBits))
                {
                    throw new NotSupportedException(configuration.StopBits.ToString());
                }

                _port.StopBits = stopBits;

                if (!isOpen)
                {
                    _port.WriteBufferSize = configuration.WriteBufferSize;
                }

                int writeTimeout = configuration.WriteTimeout;
                if (SerialConfiguration.IsInfiniteTimeout(writeTimeout))
                {
                    writeTimeout = SerialPort.InfiniteTimeout;
                }

                _port.WriteTimeout = writeTimeout;
            }
            catch (ArgumentOutOfRangeException e)
            {
                // Out-of-range values rejected by the port's setters, such as DataBits outside 5
                // to 8, become NotSupportedException with the original as inner exception.
                throw new NotSupportedException(string.Empty, e);
            }
            catch (System.IO.IOException e)
            {
                throw BuildIOException(e);
            }
            catch (InvalidOperationException e)
            {
                throw BuildIOException(e);
            }
        }

        /// <summary>
        /// Never throws for a closed or disposed port: those errors are swallowed and 0 is
        /// returned.
        /// </summary>
        public override int CountBytesToRead()
        {
            int bytesToRead = 0;

            try
            {
                CheckPort();

                bytesToRead = _port.BytesToRead;
            }
            catch (System.IO.IOException)
            {
            }
            catch (InvalidOperationException)
            {
            }

            return bytesToRead;
        }

        public override void DiscardInputBuffer()
        {
            try
            {
                CheckPort();

                _port.DiscardInBuffer();
            }
            catch (InvalidOperationException e)
            {
                throw BuildIOException(e);
            }
        }

        public override void DiscardOutputBuffer()
        {
            try
            {
                CheckPort();

                _port.DiscardOutBuffer();
            }
            catch (InvalidOperationException e)
            {
                throw BuildIOException(e);
            }
        }

        public override void Read(byte[] buffer, int offset, int count)
        {
            try
            {
                CheckPort();

                // The port returns the bytes at hand, so reading goes on until count bytes have
                // come; the port throws TimeoutException when none come within its read timeout,
                // so callers either get exactly count bytes or an exception.
                int bytesRead = 0;
                while (bytesRead < count)
                {
                    // For example, with count 10 and a first read returning 4, the next call
                    // writes at offset+4 and asks for 6; a count of 0 skips the loop.
                    bytesRead += _port.Read(buffer, offset + bytesRead, count - bytesRead);
                }
            }
            catch (InvalidOperationException e)
            {
                throw BuildIOException(e);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                CheckPort();

                _port.Write(buffer, offset, count);
            }
            catch (InvalidOperationException e)
            {
                throw BuildIOException(e);
            }
            catch (System.TimeoutException e)
            {
                // The port's timeout is rethrown as the TimeoutException named here, keeping the
                // original as inner exception.
                throw new TimeoutException(string.Empty, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The null check makes a second Dispose skip the port; after this, CheckPort fails
            // every further operation.
            if (disposing && _port != null)
            {
                _port.Dispose();
                _port = null;
            }

            base.Dispose(disposing);
        }

        private void CheckPort()
        {
            // Null after Dispose, or when a constructor was given a null port.
            if (_port == null)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
