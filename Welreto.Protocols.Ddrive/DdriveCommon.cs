/*
 * Base protocol for the drive: it sends commands and collects the device's replies in one of two
 * framings, chosen by the connection's flow control. Without XOn/XOff flow control, each command
 * is followed by unsolicited reports up to an XOff byte, which are parsed at once, and then by the
 * response up to an XOn byte. With XOn/XOff, the response is read as carriage-return terminated
 * lines through ReceiveLine, whose builder field carries received text past the last line on to
 * the next call. Parsed reports reach the attached observers through the OnUpdate methods. Derived
 * classes supply the report parser, the purge and the expected identity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Diagnostics;

namespace Welreto.Protocols.Ddrive
{
    public abstract class DdriveCommon :
        SerialProtocol
    {
        // [ const

        protected static readonly TimeSpan CommandRecieveTimeout =
                TimeSpan.FromMilliseconds( 200 );
        /// <summary>
        /// Default wait for a command's response, used by the overloads that take no timeout
        /// argument.
        /// </summary>
        protected static readonly TimeSpan CommandResponseTimeout =
            TimeSpan.FromMilliseconds(200);

        /// <summary>
        /// Default wait used by SendReceiveReport(command, end).
        /// </summary>
        protected static TimeSpan ResponseTimeout =
            TimeSpan.FromMilliseconds(200);

        protected static TimeSpan ProResponseTimeout =
            TimeSpan.FromMilliseconds(200);

        protected static long ProComanndRecieveTimeout = 
            500;

        /// <summary>
        /// How long SendReceiveReportsXOffResponseXOn waits for the XOff that ends pending reports
        /// before it reads the response.
        /// </summary>
        protected static readonly TimeSpan CommandStartTimeout =
            TimeSpan.FromMilliseconds(100);

        // ] const


        // [ properties

        public abstract string ExpectedIdentification
        {
            get;
        }

        // ] properties


        protected IDdriveReportsObserver _reportsObserver;
        /// <summary>
        /// Stays null until AttachProReportsObserver is called, so percent, position and overall
        /// status updates are dropped until then.
        /// </summary>
        protected IDriveProReportsObserver _reportsProObserver;
        protected IDdriveUnknownReportsObserver _unknownReportsObserver;

        /// <summary>
        /// One tracing observer serves both standard and unknown reports by default, writing them
        /// to Trace until other observers are attached.
        /// </summary>
        protected DdriveCommon(SerialConnection connection) :
            base(connection)
        {
            DdriveTracingReportsObserver tracingObserver =
                new DdriveTracingReportsObserver();
            _reportsObserver = tracingObserver;
            _unknownReportsObserver = tracingObserver;
        }

        /// <summary>
        /// Passing null silences these reports, because the OnUpdate methods skip a null observer.
        /// </summary>
        public void AttachReportsObserver(IDdriveReportsObserver observer)
        {
            _reportsObserver = observer;
        }

        public void AttachUnknownReportsObserver(IDdriveUnknownReportsObserver observer)
        {
            _unknownReportsObserver = observer;
        }

        public void AttachProReportsObserver(IDriveProReportsObserver observer)
        {
            _reportsProObserver = observer;
        }

        /// <summary>
        /// Drains reports that arrived outside a command exchange. It reads whatever is buffered
        /// and drops transparent control bytes. If the last byte read was not a line feed, it also
        /// reads up to the next line feed with a zero timeout, so a report cut off by the read can
        /// be completed before parsing.
        /// </summary>
        public void ConsumeReports()
        {
            int byteCount =
                Connection.CountBytesToRead();
            // Nothing is read when no bytes are waiting; this check also keeps the last-byte index
            // below valid.
            if (byteCount > 0)
            {
                byte[] fallBuffer =
                    new byte[byteCount];
                Connection.Read(fallBuffer);

                // Checked on the raw bytes, because filtering removes the line feed itself.
                bool appendLB =
                    fallBuffer[byteCount - 1] != DdriveCodec.LineFeedByte;

                List<byte> reportsBuffer =
                    new List<byte>();
                foreach (byte fallByte in fallBuffer)
                {
                    if (!DdriveCodec.IsTransparentByte(fallByte))
                    {
                        reportsBuffer.Add(fallByte);
                    }
                }

                if (appendLB)
                {
                    TimeSpan timeout = TimeSpan.FromSeconds(0);
                    reportsBuffer.AddRange(
                        ReceiveUntil(
                            DdriveCodec.LineFeedByte,
                            timeout));
                }

                // Only text ended by a carriage return is parsed; see ParseReportChunk.
                ParseReportChunk(DdriveCodec.TextEncoding.GetString(reportsBuffer.ToArray()));
            }
        }

        /// <summary>
        /// Sends the "s" command and splits the reply on carriage returns and spaces, dropping
        /// empty pieces, so "a b\rc\r" gives a, b and c.
        /// </summary>
        public virtual void GetCommandList(out string[] commandList)
        {
            string response;
            if (!this.IsXonXoff())
            {
                response = SendReceiveReportsXOffResponseXOn(
                        "s",
                        new string[] { }
                    );

            }

            else
            {
                response = SendReceiveResponse(
                    "s",
                    new string[] { }
                    );
            }
            
            commandList =
                response.Split(
                    new string[]
                    {
                        DdriveCodec.CarriageReturnText,
                        DdriveCodec.SpaceText
                    },
                    StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Identification and version both come from the same prompt exchange; the part not asked
        /// for is discarded.
        /// </summary>
        public virtual void GetIdentification(out string identification)
        {
            int major;
            int minor;
            GetPrompt(
                out identification,
                out major,
                out minor);
        }

        public virtual void GetVersion(out int major, out int minor)
        {
            string identification;
            GetPrompt(
                out identification,
                out major,
                out minor);
        }

        /// <summary>
        /// Purge runs before the prompt is requested. A reply whose identity differs from
        /// ExpectedIdentification raises IOException, and a reply that does not parse raises
        /// GetPrompt's exceptions.
        /// </summary>
        public void Initialize()
        {
            Purge();
            string identification;
            int major;
            int minor;
            GetPrompt(
                out identification,
                out major,
                out minor);
            if (identification != ExpectedIdentification)
            {
                throw new IOException(string.Format(
                    "identifier mismatch ({0})",
                    identification));
            }
        }

        public abstract void Purge();

        /// <summary>
        /// Always sends two commands, status bits first and measurements second, each switched on
        /// or off by its flag, so any flag left out turns that report type off.
        /// </summary>
        public void SetReports(DdriveReports reports)
        {
            string[] commandList = new string[2];
            if ((reports & DdriveReports.StatusBits) != 0)
            {
                commandList[0] = "dprson";
            }
            else
            {
                commandList[0] = "dprsof";
            }
            if ((reports & DdriveReports.Measurement) != 0)
            {
                commandList[1] = "dprpon";
            }
            else
            {
                commandList[1] = "dprpof";
            }
            foreach (string command in commandList)
            {
                Change(command);
            }
        }

        public void SetScientificMeasurementFormat(bool active)
        {
            ChangeBoolean("setf", active);
        }

        protected void Change(string id)
        {
            Change(id, CommandResponseTimeout);
        }

        /// <summary>
        /// Without XOn/XOff, any response text is unexpected and raises an exception. With
        /// XOn/XOff, the response line is read and discarded.
        /// </summary>
        protected virtual void Change(string id, TimeSpan commandResponseTimeout)
        {
            string response = "";
            if (!this.IsXonXoff())
            {
                response = SendReceiveReportsXOffResponseXOn(
                        id,
                        commandResponseTimeout,
                        new string[] { }
                    );
                
                if (response != string.Empty)
                {
                    throw BuildUnknownResponseException(response);
                }
            }

            else
            {
                response = this.SendReceiveResponse(id, commandResponseTimeout, new string[] { });
            }

        }

        protected void ChangeBoolean(string id, bool value)
        {
            ChangeString(id, DdriveCodec.BuildBoolean(value));
        }
        /// <summary>
        /// In XOn/XOff mode, a nonempty reply line, including its carriage return, is handed to
        /// ParseReport instead of raising an error.
        /// </summary>
        protected virtual void ChangeString(string id, string value)
        {
            string report = "";
            if (!this.IsXonXoff())
            {
                report = 
                    SendReceiveReportsXOffResponseXOn(
                        id,
                        new string[] { value }
                    );
                if (report != string.Empty)
                {
                    throw BuildUnknownResponseException(report);
                }
            }

            else
            {
                report =
                    SendReceiveResponse(id, new string[] { value });

                if (report != string.Empty)
                {
                    ParseReport(report);
                }
            }
        }

        /// <summary>
        /// Supplies the codec's transparency rule to the base class.
        /// </summary>
        protected override bool IsTransparentByte(byte byteToTest)
        {
            return DdriveCodec.IsTransparentByte(byteToTest);
        }

        protected bool IsXonXoff()
        {
            if (this.Connection.Configuration.FlowControl == SerialFlowControls.XOnXOff)
            {
                return true;
            }
            
            return false;
        }

        protected virtual void OnUpdateCyclicMeasurement(byte slot, float value)
        {
            if (_reportsObserver != null)
            {
                _reportsObserver.UpdateCyclicMeasurement(
                    this,
                    slot,
                    value);
            }
        }
        protected virtual void OnUpdateError(byte slot, DdriveErrors errors)
        {
            if (_reportsObserver != null)
            {
                _reportsObserver.UpdateError(
                    this,
                    slot,
                    errors);
            }
        }
        protected virtual void OnUpdatePercent(ushort percent)
        {
            if (_reportsProObserver != null)
            {
                _reportsProObserver.UpdatePercent(
                    this,
                    percent);
            }
        }
        protected virtual void OnUpdatePosition(byte slot, float pos)
        {
            if (_reportsProObserver != null)
            {
                _reportsProObserver.UpdatePosition(
                    this,
                    slot,
                    pos);
            }
        }

        protected virtual void OnUpdateStatus(uint statusBits)
        {
            if (_reportsProObserver != null)
            {
                _reportsProObserver.UpdateStatus(
                    this,
                    statusBits);
            }
        }


        protected virtual void OnUpdateStatus(byte slot, DdriveStatusBits statusBits)
        {
            if (_reportsObserver != null)
            {
                _reportsObserver.UpdateStatus(
                    this,
                    slot,
                    statusBits);
            }
        }
        protected virtual void OnUpdateUnknownReport(string report)
        {
            if (_unknownReportsObserver != null)
            {
                _unknownReportsObserver.UpdateUnknownReport(
                    this,
                    report);
            }
        }

        protected abstract void ParseReport(string report);

        /// <summary>
        /// Splits on carriage returns and parses every piece but the last, because the last piece
        /// is whatever followed the final carriage return. So "a\rb\r" parses a and b, while "a\rb"
        /// parses only a and drops b. Null input is ignored.
        /// </summary>
        protected void ParseReportChunk(string reportChunk)
        {
            if (reportChunk != null)
            {
                string[] reports =
                    reportChunk.Split(
                        new string[]
                        {
                            DdriveCodec.CarriageReturnText
                        },
                        StringSplitOptions.None);

                for (int i = 0; i < reports.Length; ++i)
                {
                    if (i != (reports.Length - 1))
                    {
                        ParseReport(reports[i]);
                    }
                }
            }
        }

        protected string SendReceiveReportsXOffResponseXOn(string id, params string[] paramList)
        {
            return SendReceiveReportsXOffResponseXOn(
                id,
                CommandResponseTimeout,
                paramList);
        }

        /// <summary>
        /// Reports that the device sends before it answers are collected up to XOff within
        /// CommandStartTimeout and parsed first, so they are not taken as part of the response. The
        /// response is then read up to XOn within the given timeout and returned as text.
        /// </summary>
        protected string SendReceiveReportsXOffResponseXOn(string id, TimeSpan commandResponseTimeout, params string[] paramList)
        {
            Connection.Write(
                DdriveCodec.BuildCommand(
                    id,
                    paramList));

            TimeSpan charTimeout =
                CommandStartTimeout;
            byte[] reportBuffer =
                ReceiveUntil(
                    DdriveCodec.XOffByte,
                    charTimeout);
            ParseReportChunk(DdriveCodec.TextEncoding.GetString(reportBuffer));

            byte[] responseBuffer = ReceiveUntil(
                    DdriveCodec.XOnByte,
                    commandResponseTimeout);
            return DdriveCodec.TextEncoding.GetString(responseBuffer);
        }

        protected string SendReceiveResponse(string id, params string[] paramList)
        {
            return SendReceiveResponse(
                id,
                CommandResponseTimeout,
                paramList);
        }
        /// <summary>
        /// Encodes the command and decodes it back to text for SendReceiveReport; the reply is then
        /// read as carriage-return terminated lines.
        /// </summary>
        protected string SendReceiveResponse(string id, TimeSpan commandResponseTimeout, params string[] paramList)
        {
            return SendReceiveReport(
                DdriveCodec.TextEncoding.GetString(
                    DdriveCodec.BuildCommand(
                        id,
                        paramList)),
                DdriveCodec.CarriageReturnText,
                commandResponseTimeout);
        }

        /// <summary>
        /// Sends the command once, then keeps reading lines while leftover buffered text remains
        /// and a line arrives in time, and returns them joined together.
        /// </summary>
        protected string SendReceiveReport(string command, string end)
        {
            return SendReceiveReport(
                command,
                end,
                ResponseTimeout);
        }
        /// <summary>
        /// Each line keeps its carriage return. For a reply "A\rB\r" that arrives in one read, the
        /// first call yields "A\r" and leaves "B\r" in builder; the loop then reads "B\r", builder
        /// is empty, and the loop ends, returning "A\rB\r". If no line arrives in time, the result
        /// is empty.
        /// </summary>
        protected string SendReceiveReport(string command, string end, TimeSpan commandResponseTimeout)
        {
            
            Connection.Write(DdriveCodec.TextEncoding.GetBytes(command));
            StringBuilder output = new StringBuilder(ReceiveLine(end, commandResponseTimeout));
            
            // Further lines are read only while text is left in builder. An empty line means the
            // timeout passed, and it ends the reply.
            while (builder.Length != 0)
            {
                string line = ReceiveLine(end, commandResponseTimeout);
                if (line.Length == 0)
                {
                    break;
                }

                output.Append(line);
            }

            return output.ToString();
        }

        protected void SendLine(string command)
        {
            Connection.Write(DdriveCodec.TextEncoding.GetBytes(command));
        }

        /// <summary>
        /// Received text not yet returned as a line. It persists across ReceiveLine calls, so text
        /// after one terminator starts the next line, and on timeout the partial text stays here.
        /// </summary>
        StringBuilder builder = new StringBuilder();

        protected string ReceiveLine(string end, TimeSpan commandResponseTimeout)
        {
            byte[] data;
            string dataString;
            string lineString;

            
            Stopwatch watch = new Stopwatch();

            // Drops terminator remains from the front: a leading "\r\n" first, then one more "\r"
            // or "\n", so "\r\nX\r" becomes "X\r".
            if (builder.ToString().StartsWith(DdriveCodec.CRLFText))
            {
                builder = builder.Remove(0, 2);
            }

            if ((builder.ToString().StartsWith(DdriveCodec.LineFeedText)) || (builder.ToString().StartsWith(DdriveCodec.CarriageReturnText)))
            {
                builder = builder.Remove(0, 1);
            }
            
            watch.Start();
            // Each pass reads from the port with CommandRecieveTimeout before checking the buffer,
            // so a line already buffered is returned only after that read. A zero timeout skips
            // the loop and returns an empty string.
            while (watch.Elapsed < commandResponseTimeout)
            {
                data = Receive(CommandRecieveTimeout);
                if (data.Length != 0)
                {
                    dataString = DdriveCodec.TextEncoding.GetString(data);
                    builder.Append(dataString);
                }

                if (builder.ToString().Contains(end))
                {
                    // The line runs up to and including the terminator, and the rest becomes the
                    // new builder; for example, "A\rB" returns "A\r" and keeps "B".
                    int endIndex = builder.ToString().IndexOf(end);
                    int newIndex = endIndex + end.Length;
                    int length = builder.ToString().Length;
                    lineString = builder.ToString().Substring(0, newIndex);
                    dataString = builder.ToString().Substring(newIndex, length - newIndex);
                    builder = new StringBuilder(dataString);
                    return lineString;
                }
            }

            return "";
        }

        /// <summary>
        /// Sends an empty command, which is a lone carriage return, and expects a prompt shaped
        /// "name Vmajor.minor&gt;\r". For example, "ABC V1.23&gt;\r" gives ABC, 1 and 23.
        /// </summary>
        protected virtual void GetPrompt(out string identification, out int major, out int minor)
        {
            string prompt = "";
            if (!this.IsXonXoff())
            {
                prompt = SendReceiveReportsXOffResponseXOn(
                    "", new string[] { });
                    
            }

            else
            {
                prompt = SendReceiveResponse(
                    "", new string[] { }
                    );
            }
            

            bool success =
                        false;

            identification =
                string.Empty;
            major =
                0;
            minor =
                0;


            string[] tuple =
                prompt.Split(
                    new string[] { " V" },
                    StringSplitOptions.None);
            // Each split must give exactly two pieces, so an identity containing " V" twice, or a
            // version with a second period, fails.
            if (tuple.Length == 2)
            {
                identification =
                    tuple[0];

                tuple =
                    tuple[1].Split(
                        new string[] { DdriveCodec.PeriodText },
                        StringSplitOptions.None);
                if (tuple.Length == 2)
                {
                    try
                    {
                        major =
                            DdriveCodec.ParseUInt16(
                                tuple[0]);
                        tuple =
                            tuple[1].Split(
                                new string[] { ">" },
                                StringSplitOptions.None);
                        if (tuple.Length == 2)
                        {
                            minor =
                                DdriveCodec.ParseUInt16(
                                    tuple[0]);
                            // Only a lone carriage return may follow the '>'. Otherwise success
                            // stays false and the unknown-response exception is raised.
                            success =
                                tuple[1] == DdriveCodec.CarriageReturnText;
                        }
                    }
                    catch (FormatException exception)
                    {
                        // A version number that does not parse is reported together with the whole
                        // prompt text.
                        throw BuildFormatException(prompt, exception);
                    }
                }
            }
            if (!success)
            {
                throw BuildUnknownResponseException(prompt);
            }
        }
    }
}
