/*
 * Adapts a VISA session to the SerialConnection contract. Configure pushes each setting to the
 * session in turn: baud rate, data bits, flow control with its XOn/XOff bytes, parity and
 * replacement byte, read buffer size, one shared timeout and stop bits. It rejects combinations
 * the session cannot express with NotSupportedException. The I/O and discard methods forward to
 * the session after checking it is not disposed. A VISA timeout status becomes TimeoutException,
 * and other failures become IOException wrapping the original.
 */
using System;
using System.Collections.Generic;

namespace Welreto.Protocols
{
    public class VisaSessionConnection : SerialConnection
    {
        /// <summary>
        /// The owned session. Dispose sets it to null, and CheckSession then blocks every
        /// operation.
        /// </summary>
        private Visa.VisaSession _session;

        public VisaSessionConnection(Visa.VisaSession session)
        {
            _session = session;
        }

        /// <summary>
        /// Configures during construction, so a rejected configuration makes the constructor throw;
        /// the session is not disposed here.
        /// </summary>
        public VisaSessionConnection(Visa.VisaSession session,
            SerialConfiguration configuration)
        {
            _session = session;

            Configure(configuration);
        }

        public override void Configure(SerialConfiguration configuration)
        {
            try {
                // Null-checks and records the configuration before any session call.
                // ArgumentNullException is not among the caught types, so it escapes unwrapped.
                base.Configure(configuration);

                CheckSession();
                // Baud rate and data bits are sent before any validation, so a configuration
                // rejected later still leaves them applied. Data bits get no range check in this
                // method.
                _session.SetBaudRate(configuration.BaudRate);
                _session.SetDataBits(configuration.DataBits);

                if (configuration.DiscardNull) {
                    throw new NotSupportedException("DiscardNull");
                }

                // Uses the same collect-and-compare scheme as the FTDI connection. RtsCts | DtrDsr
                // maps both bits and passes, while any unmapped bit makes CollectedFlowControl
                // differ and throws.
                Visa.VisaSerialFlowControls FlowControl = 0;
                SerialFlowControls CollectedFlowControl = SerialFlowControls.None;

                Dictionary<SerialFlowControls, Visa.VisaSerialFlowControls> FlowControlMap =
                    new Dictionary<SerialFlowControls, Visa.VisaSerialFlowControls>();

                FlowControlMap.Add(SerialFlowControls.XOnXOff, Visa.VisaSerialFlowControls.XOnXOff);
                FlowControlMap.Add(SerialFlowControls.RtsCts, Visa.VisaSerialFlowControls.RtsCts);
                FlowControlMap.Add(SerialFlowControls.DtrDsr, Visa.VisaSerialFlowControls.DtrDsr);

                foreach (KeyValuePair<SerialFlowControls, Visa.VisaSerialFlowControls> Item in
                    FlowControlMap) {
                    if ((configuration.FlowControl & Item.Key) != 0) {
                        FlowControl |= Item.Value;
                        CollectedFlowControl |= Item.Key;
                    }
                }
                
                if (CollectedFlowControl != configuration.FlowControl) {
                    throw new NotSupportedException(
                        configuration.FlowControl.ToString());
                }

                _session.SetFlowControl(FlowControl);
                // The XOff and XOn bytes are set whether or not XOnXOff was requested.
                _session.SetXOffByte(configuration.XOffByte);
                _session.SetXOnByte(configuration.XOnByte);

                Dictionary<SerialParity, Visa.VisaSerialParity> ParityMap
                    = new Dictionary<SerialParity, Visa.VisaSerialParity>();

                ParityMap.Add(SerialParity.Even, Visa.VisaSerialParity.Even);
                ParityMap.Add(SerialParity.Mark, Visa.VisaSerialParity.Mark);
                ParityMap.Add(SerialParity.None, Visa.VisaSerialParity.None);
                ParityMap.Add(SerialParity.Odd, Visa.VisaSerialParity.Odd);
                ParityMap.Add(SerialParity.Space, Visa.VisaSerialParity.Space);

                Visa.VisaSerialParity Parity;
                
                if (!ParityMap.TryGetValue(configuration.Parity, out Parity)) {
                    throw new NotSupportedException(
                        configuration.Parity.ToString());
                }

                // A parity other than None is accepted only with ReplaceParityError set. For
                // example, Odd parity with ReplaceParityError false throws.
                if ((configuration.Parity != SerialParity.None) &&
                    !configuration.ReplaceParityError) {
                    throw new NotSupportedException(
                        "Parity <> SerialParity.None and not ReplaceParity");
                }
                
                _session.SetParity(Parity);
                // The replacement byte is written unconditionally, even when ReplaceParityError is
                // false.
                _session.SetParityReplaceByte(configuration.ParityReplaceByte);
                _session.SetBufferSize(Visa.VisaBufs.Read, configuration.ReadBufferSize);

                // Negative timeouts of either kind become InfiniteTimeout before the comparison.
                // So a ReadTimeout of -1 and a WriteTimeout of -5 count as equal.
                int ReadTimeout = configuration.ReadTimeout;

                if (SerialConfiguration.IsInfiniteTimeout(ReadTimeout)) {
                    ReadTimeout = Visa.VisaSession.InfiniteTimeout;
                }

                int WriteTimeout = configuration.WriteTimeout;
                
                if (SerialConfiguration.IsInfiniteTimeout(WriteTimeout)) {
                    WriteTimeout = Visa.VisaSession.InfiniteTimeout;
                }

                // The session takes a single timeout for both directions, so differing values,
                // such as 1000 and 2000, are rejected.
                if (ReadTimeout != WriteTimeout) {
                    throw new NotSupportedException(
                        "ReadTimeout <> WriteTimeout");
                }

                _session.SetTimeout(ReadTimeout);

                // Unlike the FTDI connection, this accepts OnePointFive. Values outside the three
                // entries throw NotSupportedException.
                Dictionary<SerialStopBitsKind, Visa.VisaSerialStopBitsKind> StopBitsMap = new Dictionary<SerialStopBitsKind, Visa.VisaSerialStopBitsKind>();

                StopBitsMap.Add(SerialStopBitsKind.One,
                    Visa.VisaSerialStopBitsKind.One);
                StopBitsMap.Add(SerialStopBitsKind.OnePointFive,
                    Visa.VisaSerialStopBitsKind.OnePointFive);
                StopBitsMap.Add(SerialStopBitsKind.Two,
                    Visa.VisaSerialStopBitsKind.Two);

                Visa.VisaSerialStopBitsKind StopBits;
                
                if (!StopBitsMap.TryGetValue(configuration.StopBits,
                    out StopBits)) {
                    throw new NotSupportedException(
                        configuration.StopBits.ToString());
                }

                _session.SetStopBits(StopBits);

            } catch (Visa.VisaStatusException ex) {
                // VISA status, library and disposed-session errors become IOException. A
                // NotSupportedException thrown above is not caught and passes through.
                throw BuildIOException(ex);
            } catch (DllNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (EntryPointNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (InvalidOperationException ex) {
                throw BuildIOException(ex);
            }
        }
        
        public override int CountBytesToRead()
        {
            // Any VISA or library error, including use after Dispose, yields 0 rather than an
            // exception.
            int CountBytes = 0;
            
            try {
                CheckSession();
                CountBytes = _session.CountAvailableBytes();
            } catch (DllNotFoundException) {
            } catch (EntryPointNotFoundException) {
            } catch (InvalidOperationException) {
            } catch (Visa.VisaStatusException) {
            }

            return CountBytes;
        }
        
        public override void DiscardInputBuffer()
        {
            // Both input-side buffers are flushed in one Flush call. Failures, and use after
            // Dispose, become IOException.
            try {
                CheckSession();
                _session.Flush(Visa.VisaBufs.Read | Visa.VisaBufs.IoInBuffer);
            } catch (Visa.VisaStatusException ex) {
                throw BuildIOException(ex);
            } catch (DllNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (EntryPointNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (InvalidOperationException ex) {
                throw BuildIOException(ex);
            }
        }
        
        public override void DiscardOutputBuffer()
        {
            // Output counterpart of DiscardInputBuffer; both write-side buffers are flushed
            // together.
            try {
                CheckSession();
                _session.Flush(Visa.VisaBufs.Write | Visa.VisaBufs.IoOutBuffer);
            } catch (Visa.VisaStatusException ex) {
                throw BuildIOException(ex);
            } catch (DllNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (EntryPointNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (InvalidOperationException ex) {
                throw BuildIOException(ex);
            }
        }
        
        public override void Read(byte[] buffer, int offset, int count)
        {
            try {
                CheckSession();
                int CountRead = _session.Read(buffer, offset, count);
                
                // Fewer bytes than requested also count as a timeout, matching the ErrorTimeout
                // status handled below.
                if (CountRead != count) {
                    throw new TimeoutException();
                }
            } catch (DllNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (EntryPointNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (InvalidOperationException ex) {
                throw BuildIOException(ex);
            } catch (Visa.VisaStatusException ex) {
                // Only ErrorTimeout becomes TimeoutException, with the VISA exception inside it.
                // Any other status becomes IOException.
                if (ex.Status == Visa.VisaStatus.ErrorTimeout) {
                    throw new TimeoutException(String.Empty, ex);
                } else {
                    throw BuildIOException(ex);
                }
            }
        }
        
        public override void Write(byte[] buffer, int offset, int count)
        {
            try {
                CheckSession();
                // A timed-out write shows up as the session's ErrorTimeout status, which the catch
                // below turns into TimeoutException.
                _session.Write(buffer, offset, count);
            } catch (DllNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (EntryPointNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (InvalidOperationException ex) {
                throw BuildIOException(ex);
            } catch (Visa.VisaStatusException ex) {
                if (ex.Status == Visa.VisaStatus.ErrorTimeout) {
                    throw new TimeoutException(String.Empty, ex);
                } else {
                    throw BuildIOException(ex);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the session only on an explicit Dispose. Finalization (disposing false)
            // leaves it untouched.
            if (disposing) {
                if (_session != null) {
                    _session.Dispose();
                    _session = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Turns use after Dispose into InvalidOperationException. The public methods wrap it as
        /// IOException, except CountBytesToRead, which swallows it.
        /// </summary>
        private void CheckSession()
        {
            if (_session == null) {
                throw new InvalidOperationException();
            }
        }
    }
}
