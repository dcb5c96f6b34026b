/*
 * Adapts an FTDI device object to the SerialConnection contract. Configure translates the generic
 * SerialConfiguration into device calls for baud rate, data characteristics, special characters,
 * flow control and timeouts. The I/O methods forward to the device. Every operation first checks
 * that Dispose has not released the device. Device-status and native-library failures are rethrown
 * as IOException with the original as the inner exception, and settings the device cannot express
 * are rejected with NotSupportedException. Reads and writes are all-or-nothing: a transfer shorter
 * than requested surfaces as TimeoutException.
 */
using System;
using System.Collections.Generic;
using Welreto.Ftd2xx;

namespace Welreto.Protocols
{
    public class Ftd2xxDeviceConnection : SerialConnection
    {
        /// <summary>
        /// The owned device handle. Dispose sets it to null, after which CheckDevice makes every
        /// operation fail.
        /// </summary>
        private Ftd2xxDevice _device;

        /// <summary>
        /// Leaves the device unconfigured, and Configuration stays null until Configure is called.
        /// </summary>
        public Ftd2xxDeviceConnection(Ftd2xxDevice device)
        {
            _device = device;
        }

        /// <summary>
        /// Applies the configuration at once, so a rejected configuration makes the constructor
        /// throw; the device is not disposed here.
        /// </summary>
        public Ftd2xxDeviceConnection(Ftd2xxDevice device,
            SerialConfiguration configuration)
        {
            _device = device;

            Configure(configuration);
        }

        public override void Configure(SerialConfiguration configuration)
        {
            try {
                // Runs first, so a null configuration raises ArgumentNullException. That type is
                // not caught below and reaches the caller unwrapped. It also records the
                // configuration and read timeout, even if a later step rejects them.
                base.Configure(configuration);

                CheckDevice();
                // The baud rate is applied before the remaining checks, so a configuration
                // rejected below can still leave the device at the new rate.
                _device.SetBaudRate(configuration.BaudRate);

                if (configuration.DiscardNull) {
                    throw new NotSupportedException("DiscardNull");
                }

                // Only 7 and 8 data bits map to the device. For example, DataBits = 5 fails the
                // lookup and throws NotSupportedException with the message "5".
                Dictionary<int, Ftd2xxDataBitsKind> DataBitsMap =
                    new Dictionary<int, Ftd2xxDataBitsKind>();

                DataBitsMap.Add(8, Ftd2xxDataBitsKind.Eight);
                DataBitsMap.Add(7, Ftd2xxDataBitsKind.Seven);

                Ftd2xxDataBitsKind DataBits;

                if (!DataBitsMap.TryGetValue(configuration.DataBits,
                    out DataBits)) {
                    throw new NotSupportedException(
                        configuration.DataBits.ToString());
                }

                // OnePointFive has no entry, so it is rejected here, although
                // VisaSessionConnection accepts it.
                Dictionary<SerialStopBitsKind, Ftd2xxStopBitsKind> StopBitsMap =
                    new Dictionary<SerialStopBitsKind, Ftd2xxStopBitsKind>();

                StopBitsMap.Add(SerialStopBitsKind.One, Ftd2xxStopBitsKind.One);
                StopBitsMap.Add(SerialStopBitsKind.Two, Ftd2xxStopBitsKind.Two);

                Ftd2xxStopBitsKind StopBits;

                if (!StopBitsMap.TryGetValue(configuration.StopBits,
                    out StopBits)) {
                    throw new NotSupportedException(
                        configuration.StopBits.ToString());
                }

                Dictionary<SerialParity, Ftd2xxParityKind> ParityMap =
                    new Dictionary<SerialParity, Ftd2xxParityKind>();

                ParityMap.Add(SerialParity.Even, Ftd2xxParityKind.Even);
                ParityMap.Add(SerialParity.Mark, Ftd2xxParityKind.Mark);
                ParityMap.Add(SerialParity.None, Ftd2xxParityKind.None);
                ParityMap.Add(SerialParity.Odd, Ftd2xxParityKind.Odd);
                ParityMap.Add(SerialParity.Space, Ftd2xxParityKind.Space);

                Ftd2xxParityKind Parity;

                if (!ParityMap.TryGetValue(configuration.Parity, out Parity)) {
                    throw new NotSupportedException(
                        configuration.Parity.ToString());
                }

                _device.SetDataCharacteristics(DataBits, StopBits, Parity);

                // Stays null unless ReplaceParityError is set, so ParityReplaceByte reaches the
                // device only when replacement is requested.
                byte? ParityReplaceByte = null;

                if (configuration.ReplaceParityError) {
                    ParityReplaceByte = configuration.ParityReplaceByte;
                }
                
                _device.SetSpecialCharacters(null, ParityReplaceByte);

                // FlowControl accumulates the device flags, while CollectedFlowControl rebuilds
                // the requested value from the recognised bits. Both start empty.
                Ftd2xxFlowControls FlowControl = 0;
                SerialFlowControls CollectedFlowControl = SerialFlowControls.None;

                Dictionary<SerialFlowControls, Ftd2xxFlowControls> FlowControlMap =
                    new Dictionary<SerialFlowControls, Ftd2xxFlowControls>();

                FlowControlMap.Add(SerialFlowControls.DtrDsr,
                    Ftd2xxFlowControls.DtrDsr);
                FlowControlMap.Add(SerialFlowControls.RtsCts,
                    Ftd2xxFlowControls.RtsCts);
                FlowControlMap.Add(SerialFlowControls.XOnXOff,
                    Ftd2xxFlowControls.XonXoff);

                // Trace: FlowControl = RtsCts | XOnXOff sets both matching device flags, and
                // CollectedFlowControl equals the request. With None nothing matches and the
                // device gets 0. Dictionary order does not matter because the results are ORed.
                foreach (KeyValuePair<SerialFlowControls, Ftd2xxFlowControls> Item
                    in FlowControlMap) {
                    if ((configuration.FlowControl & Item.Key) != 0) {
                        CollectedFlowControl |= Item.Key;
                        FlowControl |= Item.Value;
                    }
                }

                // Any requested bit outside the three mapped ones is missing from
                // CollectedFlowControl, so the mismatch rejects the whole setting.
                if (CollectedFlowControl != configuration.FlowControl) {
                    throw new NotSupportedException(
                        configuration.FlowControl.ToString());
                }
                
                // The XOn and XOff bytes are sent even when XOnXOff is not among the requested
                // flags.
                _device.SetFlowControl(FlowControl, configuration.XOnByte,
                    configuration.XOffByte);
                // Timeouts are passed through unchanged, including negative values that
                // SerialConfiguration treats as infinite.
                _device.SetTimeouts(configuration.ReadTimeout,
                    configuration.WriteTimeout);
            } catch (ArgumentOutOfRangeException ex) {
                // Argument range errors from the device calls are reported as unsupported settings
                // rather than I/O failures. A NotSupportedException thrown inside the try is not
                // caught and passes through as is.
                throw new NotSupportedException(String.Empty, ex);
            } catch (Ftd2xxStatusException ex) {
                // Status, missing-DLL and missing-entry-point errors become IOException with the
                // original as the inner exception. So does the InvalidOperationException that
                // CheckDevice raises after Dispose.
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
            // Any device or library error yields 0 instead of an exception. A caller polling this
            // value, such as SerialProtocol.Receive, therefore sees an empty queue until its own
            // timeout runs out.
            int CountBytes = 0;

            try {
                CheckDevice();
                CountBytes = _device.GetReceiveQueueStatus();
            } catch (Ftd2xxStatusException) {
            } catch (DllNotFoundException) {
            } catch (EntryPointNotFoundException) {
            } catch (InvalidOperationException) {
            }

            return CountBytes;
        }

        /// <summary>
        /// Purges only the receive queue, and wraps errors the same way Configure does.
        /// </summary>
        public override void DiscardInputBuffer()
        {
            try {
                CheckDevice();
                _device.Purge(Ftd2xxPurgeTargets.ReceiveQueue);
            } catch (Ftd2xxStatusException ex) {
                throw BuildIOException(ex);
            } catch (DllNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (EntryPointNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (InvalidOperationException ex) {
                throw BuildIOException(ex);
            }
        }

        /// <summary>
        /// Purges only the transmit queue, and wraps errors the same way Configure does.
        /// </summary>
        public override void DiscardOutputBuffer()
        {
            try {
                CheckDevice();
                _device.Purge(Ftd2xxPurgeTargets.TransmitQueue);
            } catch (Ftd2xxStatusException ex) {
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
                CheckDevice();
                int CountRead = _device.Read(buffer, offset, count);
                
                // A short read, such as 3 of 5 requested bytes, becomes TimeoutException. That
                // type is not caught below, so it reaches the caller unwrapped.
                if (CountRead != count) {
                    throw new TimeoutException();
                }
            } catch (Ftd2xxStatusException ex) {
                throw BuildIOException(ex);
            } catch (DllNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (EntryPointNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (InvalidOperationException ex) {
                throw BuildIOException(ex);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            try {
                CheckDevice();
                int CountWritten = _device.Write(buffer, offset, count);
                
                // Same all-or-nothing rule as Read: any shortfall in bytes written is reported as
                // TimeoutException.
                if (CountWritten != count) {
                    throw new TimeoutException();
                }
            } catch (Ftd2xxStatusException ex) {
                throw BuildIOException(ex);
            } catch (DllNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (EntryPointNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (InvalidOperationException ex) {
                throw BuildIOException(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only an explicit Dispose releases the device. From the finalizer (disposing false)
            // the device object is left alone and only the base is notified.
            if (disposing) {
                if (_device != null) {
                    _device.Dispose();
                    // Nulling the field makes later calls fail in CheckDevice and makes a repeated
                    // Dispose do nothing.
                    _device = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Turns use after Dispose into InvalidOperationException. The public methods wrap it as
        /// IOException, except CountBytesToRead, which swallows it.
        /// </summary>
        private void CheckDevice()
        {
            if (_device == null) {
                throw new InvalidOperationException();
            }
        }
    }
}
