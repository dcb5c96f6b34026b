/*
 * Drives a dDrive pro controller over a line-based text protocol. Each request is a
 * comma-separated line whose first field is a key, and the reply echoes that key followed by
 * values. Getters build a request, send it through SendCommandRecieveResponse and split the
 * matching reply. Setters go through ChangeString or the same two-way branch, which either waits
 * for an OK line or sends and optionally reads one report. Unsolicited lines such as status words,
 * command errors and per-controller values go to ParseReport, which updates cached fields, raises
 * update events or throws. Most channel methods first test isDeviceReady, which only reads the
 * cached device status, so a status must have arrived through GetStatus or a status report before
 * they can run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Runtime.InteropServices;
using Welreto.Protocols;
using System.Diagnostics;
using System.Net;

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// dDrive pro device interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class DdrivePro : DdriveCommon
    {
        /// <summary>
        /// Communication type: SerialPortcom=0, USBcom=1, TCPcom=2
        /// </summary>
        private short _ConnType;

        /// <summary>
        /// Config, used to track occured changes.
        /// </summary>
        private ushort _Config;

        /// <summary>
        /// Device Status, used to track occured changes.
        /// </summary>
        private uint _Status;

        /// <summary>
        /// Command Error, used to track occured changes.
        /// </summary>
        private uint _CError;

        /// <summary>
        /// Cached configuration word of the main controller. It is written by GetConfig for the
        /// main controller and by three-field "config" reports in ParseReport, and read back
        /// through MainConfig.
        /// </summary>
        private ushort _ConfigMain;
        /// <summary>
        /// Cached status word of the main controller, written by GetStatus for the main controller
        /// and by three-field "status" reports. MainStatus exposes it, and its FCNT_connect and
        /// NCNT_connect bits decide whether the front and power controllers are queried at all by
        /// the chunk, serial number and version date methods.
        /// </summary>
        private ushort _StatusMain;

        /// <summary>
        /// Main controller error word, written only by GetErrors for the main controller and
        /// exposed through MainError. ParseReport has no branch for "error" lines, so reports do
        /// not change it.
        /// </summary>
        private uint _ErrorMain;

        /// <summary>
        /// Main controller command error word, written by GetCErrors and by "cerror" reports that
        /// carry a controller field. SendCommandRecieveResponse tests its channel bit right after
        /// parsing a "cerror" report to decide whether to raise DdriveUnitNotPresentException.
        /// </summary>
        private ushort _CErrorMain;

        /// <summary>
        /// Display controller values are written only by "config" and "status" reports in
        /// ParseReport; no query method here asks the display controller directly.
        /// </summary>
        private ushort _ConfigDisplay;
        private ushort _StatusDisplay;

        /// <summary>
        /// Front controller configuration and status caches, filled by the protected controller
        /// queries and by reports whose controller field names the front controller; FrontStatus
        /// exposes the status word.
        /// </summary>
        private ushort _ConfigFront;
        private ushort _StatusFront;

        /// <summary>
        /// Front controller error word, written only by GetErrors for the front controller;
        /// GetErrorChunk reports front as zero without querying it.
        /// </summary>
        private uint _ErrorFront;

        /// <summary>
        /// Front controller command error word, written by GetCErrors for the front controller and
        /// by "cerror" reports naming it.
        /// </summary>
        private ushort _CErrorFront;

        /// <summary>
        /// Power controller configuration and status caches; PowerStatus exposes the status word,
        /// which GetStatusChunk refreshes on each call.
        /// </summary>
        private ushort _ConfigPower;
        private ushort _StatusPower;

        /// <summary>
        /// Power controller error word, refreshed by GetErrorChunk through GetErrors.
        /// </summary>
        private uint _ErrorPower;

        /// <summary>
        /// Power controller command error word, refreshed by GetCErrorChunk and by "cerror" reports
        /// naming the power controller.
        /// </summary>
        private ushort _CErrorPower;

        /// <summary>
        /// Communication controller caches. GetStatusChunk refreshes the status, while
        /// GetConfigChunk returns zero for this controller without querying it.
        /// </summary>
        private ushort _ConfigCom;
        private ushort _StatusCom;

        /// <summary>
        /// Communication controller error word, written only when GetErrors is called for the
        /// communication controller; GetErrorChunk reports it as zero.
        /// </summary>
        private uint _ErrorCom;

        /// <summary>
        /// Communication controller command error word, written by GetCErrors for that controller
        /// and by "cerror" reports that name it.
        /// </summary>
        private ushort _CErrorCom;

        /// <summary>
        /// Command error reporting flags per port, indexed by _ConnType: entry 0 is RS-232, 1 is
        /// USB and 2 is TCP, matching the field order of the s_cmderr reply. All entries start
        /// false. When the current port's entry is set, setters that send without waiting read one
        /// line afterwards and hand it to ParseReport.
        /// </summary>
        private bool[] _S_CommandError = new bool[3];
        /// <summary>
        /// Status reporting flags per port in the same RS-232, USB, TCP order, kept in step with
        /// the device by GetPropStatus, SetPropStatus and four-field s_status reports.
        /// </summary>
        private bool[] _S_Status = new bool[3];
        /// <summary>
        /// Error reporting flags per port in the same order, updated by GetPropError, SetPropError,
        /// SetError and s_error reports.
        /// </summary>
        private bool[] _S_Error = new bool[3];
        /// <summary>
        /// OK message flags per port. For the current port this decides two things: setters wait
        /// through a full exchange instead of just sending, and a query keeps reading after its
        /// reply until an OK line arrives.
        /// </summary>
        private bool[] _S_OKCmd = new bool[3];
        /// <summary>
        /// Prompt flags per port, updated by GetPropPrompt, SetPropPrompt and s_prompt reports.
        /// </summary>
        private bool[] _S_Prompt = new bool[3];

        /// <summary>
        /// Is the device ready?
        /// </summary>
        public bool isDeviceReady
        {
            // Reads the cached _Status only; no request is sent. Until GetStatus or a status
            // report has set _Status it is zero, so the mask test yields false and every method
            // guarded by this property throws InvalidOperationException.
            get
            {
                if (((DdriveProStatusBits)_Status & DdriveProStatusBits.Device_ready) != 0)
                { return true; }
                else
                { return false; }
            }
        }

        /// <summary>
        /// Line terminator appended to most commands and used as the delimiter passed to
        /// ReceiveLine. Many methods strip exactly two characters after EndsWith(Endstring), so
        /// they depend on it being two characters long, as both constructors set it.
        /// </summary>
        public string Endstring;

        /// <summary>
        /// initialize a new instance of the <see cref="DdrivePro"/> class, using the specified connection.
        /// </summary>
        /// <param name="connection"><see cref="Welreto.Protocols.Ddrive.SerialConnection"/> to use with this instance</param>
        protected internal DdrivePro(SerialConnection connection)
            : base(connection)
        {
            // This constructor leaves _ConnType at its default of 0, so the RS-232 entries of the
            // flag arrays govern every exchange made through it.
            Endstring = "\r\n";
        }

        /// <summary>
        /// initialize a new instance of the <see cref="DdrivePro"/> class, using the specified connection and type.
        /// </summary>
        /// <param name="connection"><see cref="Welreto.Protocols.Ddrive.SerialConnection"/> to use with this instance </param>
        /// <param name="connTyp">communication SerialPortcom=0, USBcom=1, TCPcom=2</param>
        protected internal DdrivePro(SerialConnection connection, DdriveProControllerCommunicationMedium connTyp)
            : base(connection)
        {
            // The enum value becomes the index into the three-entry flag arrays. Every send path
            // reads those arrays with it, so only 0, 1 and 2 can be used without an
            // IndexOutOfRangeException.
            _ConnType = (short)connTyp;
            Endstring = "\r\n";
        }


        #region Basic properties

        /// <summary>
        /// Get the expected identification string
        /// </summary>
        public override string ExpectedIdentification
        {
            // Literal identification text this class reports as the expected device name.
            get { return "dDrive pro"; }
        }

        /// <summary>
        /// Change the value for specified channel
        /// </summary>
        /// <param name="id">prefix as for example 'umess'</param>
        /// <param name="slot">channel number</param>
        /// <param name="value">boolean value</param>
        protected void ChangeChannelBoolean(string id, byte slot, bool value)
        {
            // Only the boolean encoding happens here; checking the slot and sending are done by
            // ChangeChannelString.
            ChangeChannelString(id, slot, DdriveCodec.BuildBoolean(value));
        }

        /// <summary>
        /// Change the value for specified channel
        /// </summary>
        /// <param name="id">prefix as for example 'umess'</param>
        /// <param name="slot">channel number</param>
        /// <param name="value">string value</param>
        protected void ChangeChannelString(string id, byte slot, string value)
        {
            // The slot is checked before anything is sent, so an out-of-range channel raises
            // ArgumentOutOfRangeException without touching the connection.
            CheckSlot(slot);
            // The channel setters all send the id, the encoded slot and the value joined by
            // commas. For example id "kp" with value text v becomes "kp,<slot>,v" before
            // ChangeString adds its own comma and terminator.
            string appendix = DdriveCodec.BuildUInt8(slot) + "," + value;
            ChangeString(id, appendix);
        }

        /// <summary>
        /// Change the value 8 bit unsigned value for specified channel
        /// </summary>
        /// <param name="id">prefix as for example 'umess'</param>
        /// <param name="slot">channel number</param>
        /// <param name="value">8 bit unsigned value</param>
        protected void ChangeChannelUInt8(string id, byte slot, byte value)
        {
            // The byte is encoded by DdriveCodec.BuildUInt8 and then handled like any other
            // channel string.
            ChangeChannelString(id, slot, DdriveCodec.BuildUInt8(value));
        }

        /// <summary>
        /// Change the 16 bit unsigned value for specified channel
        /// </summary>
        /// <param name="id">prefix as for example 'umess'</param>
        /// <param name="slot">channel number</param>
        /// <param name="value">16 bit unsigned value</param>
        protected void ChangeChannelUInt16(string id, byte slot, UInt16 value)
        {
            // Same path as the other channel setters, with DdriveCodec.BuildUInt16 producing the
            // value text.
            ChangeChannelString(id, slot, DdriveCodec.BuildUInt16(value));
        }

        /// <summary>
        /// Change the 32 bit unsigned value for specified channel
        /// </summary>
        /// <param name="id">prefix as for example 'umess'</param>
        /// <param name="slot">channel number</param>
        /// <param name="value">32 bit unsigned value</param>
        protected void ChangeChannelUInt32(string id, byte slot, UInt32 value)
        {
            // Unlike the other widths, the value text comes from UInt32.ToString() rather than a
            // codec call, which gives plain decimal digits.
            ChangeChannelString(id, slot, value.ToString());
        }

         /// <summary>
        ///Change the float value for specified channel
        /// </summary>
        /// <param name="id">prefix as for example 'umess'</param>
        /// <param name="slot">channel number</param>
        /// <param name="value">float value</param>
        protected void ChangeChannelFloat32(string id, byte slot, float value)
        {
            // The float is encoded by DdriveCodec.BuildFloat32, then the slot is checked and the
            // line is sent by ChangeChannelString.
            ChangeChannelString(id, slot, DdriveCodec.BuildFloat32(value));
        }

        
         /// <summary>
        ///Change the value for specified parameter
        /// </summary>
        /// <param name="id">prefix as for example 'umess'</param>
        /// <param name="value">string value</param>
        protected override void ChangeString(string id, string value)
        {
            // Unlike the query paths, this command ends in a lone carriage return rather than
            // Endstring. For example ChangeString("recstr", "8") sends "recstr,8\r", and the echo
            // key used by SendCommandRecieveResponse is "recstr".
            string parameter = id + "," + value + "\r";
            // With OK messages on for the current port, the exchange runs in command mode: it
            // waits for the echoed key and then for an OK line, or until its budget runs out.
            if (_S_OKCmd[_ConnType])//response
            { SendCommandRecieveResponse(parameter, true); }// cmd
            else
            {   
                // Without OK messages nothing is awaited, so the device's acceptance of the value
                // is not confirmed here.
                SendLine(parameter);//cmd
                // With command error reporting on, one line is read and parsed. A known command
                // error code in it makes ParseReport throw DdriveProCommandErrorException; if no
                // line arrives the call simply returns.
                if (_S_CommandError[_ConnType])//if CMD ERROR response
                { TryAutomaticResponse(); }
            }
        }
        
        /// <summary>
        /// Checks wheter the channel number is within proper range.
        /// </summary>
        /// <param name="slot"></param>
        protected void CheckSlot(byte slot)
        {
            // Both bounds are inclusive and come from DdriveProCodec, so every channel method that
            // calls this shares one slot range.
            if (slot >= DdriveProCodec.SlotMinimum && slot <= DdriveProCodec.SlotMaximum)
            {
                //all ok
            }
            else
            {
                // The parameter name "slot" is reported to the caller; nothing has been sent at
                // this point.
                throw new ArgumentOutOfRangeException("slot");
            }
        }

        #endregion Basic properties

        #region Main controller properties

        /// <summary>
        /// Gets the description of specified actuator.
        /// </summary>
        /// <param name="slot">the actuator's number</param>
        /// <param name="ac_des">the returned actuator's description</param>
        public void GetActuatorDescription(byte slot, out string ac_des)
        {
            // ac_des stays empty when the reply does not split into exactly three comma-separated
            // fields, for instance when the description text itself contains a comma.
            ac_des = "";

            // The slot is checked before readiness, so a bad slot raises
            // ArgumentOutOfRangeException even when the device is not ready.
            CheckSlot(slot);

            if (isDeviceReady)
            {
                // The request is built here rather than through QueryChannelString, so the third
                // field is returned as received after SendCommandRecieveResponse has trimmed the
                // line ending.
                string checklocal = "ac_des," + DdriveCodec.BuildUInt8(slot) + "\r";
                // Query mode: the reply line is returned once its key matches "ac_des", after any
                // OK line has been drained when OK messages are on.
                string query = SendCommandRecieveResponse(checklocal, false);

                // Expected shape is "ac_des,<slot>,<text>"; the echoed slot is not compared with
                // the requested one.
                string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
                if (parts.Length == 3)
                {
                    ac_des = parts[2];
                    return;
                }
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the measurement units of closed and opened loop mode.
        /// </summary>
        /// <param name="slot">the actuator's number</param>
        /// <param name="ac_ucl">the returned closed loop measurement unit</param>
        /// <param name="ac_uol">the returned open loop measurement unit</param>
        public void GetActuatorMeasureUnit(byte slot, out string ac_ucl, out string ac_uol)
        {
            // Defaults are only kept if the method returns without a usable reply; the not-ready
            // branch throws before they matter.
            ac_ucl = "";
            ac_uol = "";

            // There is no separate CheckSlot call; QueryChannelString checks the slot before each
            // of its two requests.
            if (isDeviceReady)
            {
                string dummy;
                // The raw reply text goes into dummy and is ignored. Only the third field of each
                // reply is kept, so an unmatched reply gives an empty unit string.
                ac_ucl = QueryChannelString("ac_ucl", slot, out dummy);
                // A second, independent exchange; the two units are not read atomically.
                ac_uol = QueryChannelString("ac_uol", slot, out dummy);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the limits of closed and opened loop mode.
        /// </summary>
        /// <param name="slot">the actuators number</param>
        /// <param name="closeLoopMin">the returned minimum closed loop limit</param>
        /// <param name="closeLoopMax">the returned maximum closed loop limit></param>
        /// <param name="openLoopMin">the returned minimum opened loop limit</param>
        /// <param name="openLoopMax">the returned maximum opened loop limit</param>
        public void GetActuatorLimits(byte slot, out float closeLoopMin, out float closeLoopMax, out float openLoopMin, out float openLoopMax)
        {
            // Zero defaults satisfy definite assignment; the ready branch replaces all four and
            // the other branch throws.
            closeLoopMin = 0;
            closeLoopMax = 0;
            openLoopMin = 0;
            openLoopMax = 0;

            // The slot is checked here and again inside each QueryChannelFloat32 call, so an
            // invalid slot fails before any request.
            CheckSlot(slot);

            if (isDeviceReady)
            {
                // Four separate exchanges in this order. A missing or empty reply field reads as
                // 0, so an unanswered limit cannot be told apart from a real zero.
                closeLoopMin = QueryChannelFloat32("ac_dclmi", slot);
                closeLoopMax = QueryChannelFloat32("ac_dclma", slot);
                openLoopMin = QueryChannelFloat32("ac_dolmi", slot);
                openLoopMax = QueryChannelFloat32("ac_dolma", slot);
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets, whether formatting on start up of the specified actuator is to be executed.
        /// </summary>
        /// <param name="slot">the actuator's number</param>
        /// <param name="fenable">returns, whether formatting on start up is to be executed</param>
        public void GetActuatorFormattingOnStartUp(byte slot, out bool fenable)
        {
            // Stays false only if the query path returns without a value; not-ready throws
            // instead.
            fenable = false;

            if (isDeviceReady)
            {
                // An empty third field is passed to DdriveCodec.ParseBoolean as is, unlike the
                // numeric helpers, which turn an empty field into 0.
                fenable = QueryChannelBoolean("fenable", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the actuators operating time in hours and minutes.
        /// </summary>
        /// <param name="slot">the actuator's number</param>
        /// <param name="hour">returns the operating time in hours</param>
        /// <param name="min">returns the operating time in minutes</param>
        public void GetActuatorOperatingTime(byte slot, out int hour, out int min)
        {
            // Both stay 0 when the reply is not a three-field "rohm" line for the same slot.
            hour = 0;
            min = 0;

            // Slot validation happens before the request string is built or the device state is
            // checked.
            CheckSlot(slot);

            // The request is prepared before the readiness test but sent only on a ready device.
            string check = "rohm," + DdriveCodec.BuildUInt8(slot) + "\r";


            if (isDeviceReady)
            {
                // Query mode: returns the first line echoing "rohm", or an empty string when
                // nothing matched in time.
                string query = SendCommandRecieveResponse(check, false);

                string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
                // The reply must echo the same encoded slot, so a reply meant for another channel
                // leaves hour and min at 0.
                if (parts.Length == 3 && parts[1].Equals(DdriveCodec.BuildUInt8(slot)))
                {
                    // The third field carries hours and minutes separated by a colon: "123:45"
                    // gives hour 123 and min 45.
                    string[] parts2 = parts[2].Split(new string[] { ":" }, StringSplitOptions.None);

                    // Parsed as unsigned 32-bit and then cast to int, so totals above int.MaxValue
                    // would wrap to negative numbers.
                    hour = (int)DdriveCodec.ParseUInt32(parts2[0]);
                    min = (int)DdriveCodec.ParseUInt32(parts2[1]);
                    return;
                }
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }

        }

        /// <summary>
        /// Gets the actuators operating time in days.
        /// </summary>
        /// <param name="slot">the actuator's number</param>
        /// <param name="days">returns the operating time in days</param>
        public void GetActuatorOperatingTime(byte slot, out double days)
        {
            int hour = 0;
            int min = 0;

            // Delegates the slot check, readiness test and parsing to the hour and minute
            // overload, which throws when the device is not ready.
            GetActuatorOperatingTime(slot, out hour, out min);

            // Converts to fractional days as hours over 24 plus minutes over 1440, the number of
            // minutes in a day. For 30 hours and 720 minutes that gives 1.25 + 0.5 = 1.75 days.
            days = ((double)hour / 24) + ((double)min / 1440);
        }

        /// <summary>
        /// Gets the actuators serial number.
        /// </summary>
        /// <param name="slot">the actuators number</param>
        /// <param name="serno">returns the actuators serial number</param>
        public void GetActuatorSerialNumber(byte slot, out uint serno)
        {
            // Returned as 0 when the reply's third field is missing or empty.
            serno = 0;
            if (isDeviceReady)
            {
                // QueryChannelUInt32 checks the slot and wraps a FormatException from parsing with
                // the received reply text.
                serno = QueryChannelUInt32("ac_serno", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the type of specified actuator.
        /// </summary>
        /// <param name="slot">the actuator's number</param>
        /// <param name="ac_coor">returns the coordinate of the actuator</param>
        /// <param name="ac_meas">returns the type of measurement system used by the actuator</param>
        /// <param name="ac_mode">returns the actuators mode</param>
        public void GetActuatorType(byte slot, out DdriveCoordinate ac_coor, out DdriveMeasurementSystem ac_meas, out DdriveMode ac_mode)
        {
            // Defaults satisfy definite assignment; the ready branch overwrites all three values
            // and the other branch throws.
            ac_coor = DdriveCoordinate.X;
            ac_meas = DdriveMeasurementSystem.None;
            ac_mode = DdriveMode.PSH;

            if (isDeviceReady)
            {
                // Raw bytes are cast straight to the enums. A number with no named member still
                // casts and produces an unnamed enum value, and an empty reply becomes the member
                // for 0.
                ac_coor = (DdriveCoordinate)QueryChannelUInt8("ac_coor", slot);
                ac_meas = (DdriveMeasurementSystem)QueryChannelUInt8("ac_meas", slot);
                // Three separate exchanges, one per property, each checking the slot again.
                ac_mode = (DdriveMode)QueryChannelUInt8("ac_mode", slot);
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the actuator voltage.
        /// </summary>
        /// <param name="slot">the actuator's number</param>
        /// <param name="upa">returns the actuator voltage</param>
        public void GetActuatorVoltage(byte slot, out float upa)
        {
            // Returned as 0 when the reply has no third field.
            upa = 0;
            if (isDeviceReady)
            {
                // One exchange for one channel; GetActuatorVoltageChunk reads all three at once.
                upa = QueryChannelFloat32("upa", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the actuator voltage for all 3 channels.
        /// </summary>
        /// <param name="upa3">returns the actuator voltage for all 3 channels</param>
        public void GetActuatorVoltageChunk(out float[] upa3)
        {
            // A fresh three-element array; the out parameter is assigned even when the device is
            // not ready and the method throws.
            upa3 = new float[3];
            if (isDeviceReady)
            {
                // One "upa3" request returns all three channels. If the reply does not have four
                // fields, Query3ChannelString supplies "0" for each, so every entry parses to 0.
                Query3ChannelFloat32("upa3", out upa3[0], out upa3[1], out upa3[2]);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }

        }

        /// <summary>
        /// Gets the parameters of specified arbitrary generator function.
        /// </summary>
        /// <param name="slot">the channel's number</param>
        /// <param name="gsarb">returns the starting value of the desired motion</param>
        /// <param name="gearb">returns the final value of the desired motion</param>
        /// <param name="gcarb">returns the number of generator cycles</param>
        /// <param name="goarb">returns the final desired output position</param>
        /// <param name="gtarb">returns the duration of a vector entry in ms</param>
        public void GetArbitraryGeneratorParameters(byte slot, out UInt32 gsarb, out UInt32 gearb, out UInt32 gcarb, out UInt32 goarb, out UInt32 gtarb)
        {
            // The out values get no defaults because the not-ready branch throws; the ready branch
            // assigns all five.
            if (isDeviceReady)
            {
                // Five separate exchanges in this order, each returning 0 if its reply lacks a
                // third field.
                gsarb = QueryChannelUInt32("gsarb", slot);
                gearb = QueryChannelUInt32("gearb", slot);
                gcarb = QueryChannelUInt32("gcarb", slot);
                goarb = QueryChannelUInt32("goarb", slot);
                gtarb = QueryChannelUInt32("gtarb", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets flag for command error reporting each Portcom.
        /// </summary>
        /// <param name="rs232">returns flag for activating command error reporting on rs232 port</param>
        /// <param name="usb">returns flagt for activating command error reporting on usb port</param>
        /// <param name="tcp">returns flag for activating command error reporting on tcp port</param>
        public void GetPropCommandError(out bool rs232, out bool usb, out bool tcp)
        {
            // Query mode: after the echoed line it drains up to an OK line when OK messages are on
            // for the current port.
            string query = SendCommandRecieveResponse("s_cmderr" + Endstring, false);
            if (query.EndsWith(Endstring))
            {
                // Removes exactly the two terminator characters so the last flag field parses
                // cleanly.
                query = query.Substring(0, query.Length - 2);
            }


            string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
            // Expected reply is "s_cmderr,a,b,c" with one flag per port. Any other shape leaves
            // the cached array unchanged, and its previous values are returned.
            if (parts.Length == 4)
            {
                // The cache is updated before the out values are copied, so later setters see the
                // device's current command error setting.
                _S_CommandError[0] = DdriveCodec.ParseBoolean(parts[1]);
                _S_CommandError[1] = DdriveCodec.ParseBoolean(parts[2]);
                _S_CommandError[2] = DdriveCodec.ParseBoolean(parts[3]);
            }
            rs232 = _S_CommandError[0];
            usb = _S_CommandError[1];
            tcp = _S_CommandError[2];
        }

        /// <summary>
        /// Gets flag for error reporting each Portcom.
        /// </summary>
        /// <param name="rs232">returns flag for activating error reporting on rs232 port</param>
        /// <param name="usb">returns flagt for activating error reporting on usb port</param>
        /// <param name="tcp">returns flag for activating error reporting on tcp port</param>
        public void GetPropError(out bool rs232, out bool usb, out bool tcp)
        {
            // Same read-and-cache pattern as GetPropCommandError, applied to the s_error flags.
            string query = SendCommandRecieveResponse("s_error" + Endstring, false);
            if (query.EndsWith(Endstring))
            {
                query = query.Substring(0, query.Length - 2);
            }


            string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
            // A reply with other than four fields leaves _S_Error as it was, and the cached flags
            // are returned.
            if (parts.Length == 4)
            {
                _S_Error[0] = DdriveCodec.ParseBoolean(parts[1]);
                _S_Error[1] = DdriveCodec.ParseBoolean(parts[2]);
                _S_Error[2] = DdriveCodec.ParseBoolean(parts[3]);
            }
            rs232 = _S_Error[0];
            usb = _S_Error[1];
            tcp = _S_Error[2];

        }

         /// <summary>
        /// Gets the OK COMMAND Settings.
        /// </summary>
        /// <param name="rs232">returns flag for activating OK reporting on rs232 port</param>
        /// <param name="usb">returns flagt for activating OK reporting on usb port</param>
        /// <param name="tcp">returns flag for activating OK reporting on tcp port</param>
        public void GetPropOKCommand(out bool rs232, out bool usb, out bool tcp)
        {
            // Reads the s_okmsg flags. This exchange itself used the old flag to decide whether to
            // drain an OK line; the refreshed value applies from the next exchange on.
            string query = SendCommandRecieveResponse("s_okmsg" + Endstring, false);
            if (query.EndsWith(Endstring))
            {
                query = query.Substring(0, query.Length - 2);
            }


            string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
            // Only a four-field reply updates the flags that steer every later send.
            if (parts.Length == 4)
            {
                _S_OKCmd[0] = DdriveCodec.ParseBoolean(parts[1]);
                _S_OKCmd[1] = DdriveCodec.ParseBoolean(parts[2]);
                _S_OKCmd[2] = DdriveCodec.ParseBoolean(parts[3]);
            }
            rs232 = _S_OKCmd[0];
            usb = _S_OKCmd[1];
            tcp = _S_OKCmd[2];
        }

        /// <summary>
        /// Gets the prompt their current status in rs232, usb and tcp.
        /// </summary>
        /// <param name="rs232">returns the rs232 prompt</param>
        /// <param name="usb">returns the usb prompt</param>
        /// <param name="tcp">returns the tcp prompt</param>
        public void GetPropPrompt(out bool rs232, out bool usb, out bool tcp)
        {
            // Same read-and-cache pattern for the prompt flags of each port.
            string query = SendCommandRecieveResponse("s_prompt" + Endstring, false);
            if (query.EndsWith(Endstring))
            {
                query = query.Substring(0, query.Length - 2);
            }


            string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
            // Other reply shapes keep the prior cached prompt flags.
            if (parts.Length == 4)
            {
                _S_Prompt[0] = DdriveCodec.ParseBoolean(parts[1]);
                _S_Prompt[1] = DdriveCodec.ParseBoolean(parts[2]);
                _S_Prompt[2] = DdriveCodec.ParseBoolean(parts[3]);
            }

            rs232 = _S_Prompt[0];
            usb = _S_Prompt[1];
            tcp = _S_Prompt[2];

        }

        /// <summary>
        /// Gets flag for status reporting in rs232, usb and tcp.
        /// </summary>
        /// <param name="rs232">returns the rs232 status reporting flag</param>
        /// <param name="usb">returns the usb status reporting flag</param>
        /// <param name="tcp">returns the tcp status reporting flag</param>
        public void GetPropStatus(out bool rs232, out bool usb, out bool tcp)
        {
            // Same read-and-cache pattern for the status reporting flags.
            string query = SendCommandRecieveResponse("s_status" + Endstring, false);
            if (query.EndsWith(Endstring))
            {
                query = query.Substring(0, query.Length - 2);
            }

            string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
            // Other reply shapes keep the prior cached status flags.
            if (parts.Length == 4)
            {
                _S_Status[0] = DdriveCodec.ParseBoolean(parts[1]);
                _S_Status[1] = DdriveCodec.ParseBoolean(parts[2]);
                _S_Status[2] = DdriveCodec.ParseBoolean(parts[3]);
            }

            rs232 = _S_Status[0];
            usb = _S_Status[1];
            tcp = _S_Status[2];
        }

        /// <summary>
        /// Updates all channels in the DdrivePro instance with actual values.
        /// </summary>
        public void GetProperties()
        {
            bool rs232;
            bool usb;
            bool tcp;

            // The out values are discarded; only the refreshed caches matter. The order affects
            // behaviour: s_status and s_error are read while the cached OK flag may still be
            // stale, because s_okmsg is refreshed third.
            GetPropStatus(out rs232, out usb, out tcp);
            GetPropError(out rs232, out usb, out tcp);
            GetPropOKCommand(out rs232, out usb, out tcp);
            // Command error flags are refreshed after the OK flags, so this exchange already
            // drains OK lines according to the device's real setting.
            GetPropCommandError(out rs232, out usb, out tcp);
            GetPropPrompt(out rs232, out usb, out tcp);
        }

        /// <summary>
        /// Gets the serial number of specified controller.
        /// </summary>
        /// <param name="xcnt">the desired controller ID</param>
        /// <param name="serno">returns the serial number</param>
        protected void GetControllerSerialNumber(DriveProController xcnt, out UInt32 serno)
        {
            // QueryControllerUInt32 returns 0 when no line carrying this controller's ID arrives,
            // so a missing controller and a zero serial number look the same.
            serno = QueryControllerUInt32("serno", xcnt);
        }

        /// <summary>
        /// Gets the controller serial numbers main, front and  power.
        /// </summary>
        /// <param name="mainSerno">returns the serial number of the main controller</param>
        /// <param name="frontSerno">returns the serial number of the front controller</param>
        /// <param name="powerSerno">returns the serial number of the power controller</param>
        public void GetControllerSerialNumbers(out UInt32 mainSerno, out UInt32 frontSerno, out UInt32 powerSerno)
        {
            // The main controller is queried on every call. Front and power are queried only when
            // the cached main status has their connect bits; otherwise their numbers are 0.
            GetControllerSerialNumber(DriveProController.Main, out mainSerno);
            // MainStatus is a cached value, so without an earlier GetStatusChunk, or a main status
            // report, both peripheral numbers read as absent.
            if ((MainStatus & DdriveProMainStatusBits.FCNT_connect) != 0)
            {
                GetControllerSerialNumber(DriveProController.Front, out frontSerno);
            }
            else { frontSerno = 0; }
            if ((MainStatus & DdriveProMainStatusBits.NCNT_connect) != 0)
            {
                GetControllerSerialNumber(DriveProController.Power, out powerSerno);
            }
            else { powerSerno = 0; }
        }

        /// <summary>
        /// Gets the overall serial number.
        /// </summary>
        /// <param name="serno"> returns the overall serial number of the system</param>
        public void GetSerno(out string serno)
        {
            // Returns the raw second field, or an empty string when the reply does not have
            // exactly two fields.
            serno = QueryString("serno");
        }

        /// <summary>
        /// Gets the date and time.
        /// </summary>
        /// <param name="datetime">returns date and time</param>
        public void GetDatetime(out DateTime datetime)
        {
            // Stays at the local current time when the reply does not have three fields.
            datetime = DateTime.Now;

            DdriveProConfigBits config = DdriveProConfigBits.none;
            // Refreshes _Config first because its timeformat bit selects the culture used to parse
            // the device's date and time.
            GetConfig(out config);

            string query = SendCommandRecieveResponse("datetime" + Endstring, false);
            string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
            if (parts.Length == 3)
            {
                string datepart = parts[1];
                string timepart = parts[2];
                CultureInfo provider;
                // Tests the cached _Config rather than the out value. The two agree after a
                // successful GetConfig, but a malformed config reply leaves the older cached word
                // in effect.
                if (((DdriveProConfigBits)_Config & DdriveProConfigBits.timeformat) != 0)
                { provider = new CultureInfo("en-US"); }
                else
                { provider = new CultureInfo("de-DE"); }
                // Date and time fields are rejoined with a space for parsing. If parsing fails,
                // TryParse sets datetime to DateTime.MinValue, and that value is returned without
                // any error.
                DateTime.TryParse(datepart + " " + timepart, provider.DateTimeFormat, DateTimeStyles.None, out datetime);

            }
        }

        /// <summary>
        /// Gets the current date.
        /// </summary>
        /// <param name="date">returns the date</param>
        public void GetDate(out string date)
        {
            // Starts as the local current time, but date is only filled from the device reply.
            DateTime datetime = DateTime.Now;
            date = "";

            DdriveProConfigBits config = DdriveProConfigBits.none;
            // Same culture selection as GetDatetime: the timeformat bit picks US or German parsing
            // of the device's date text.
            GetConfig(out config);

            string query = SendCommandRecieveResponse("date" + Endstring, false);
            string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
            // Expects "date,<text>"; any other shape returns an empty string.
            if (parts.Length == 2)
            {
                string datepart = parts[1];
                CultureInfo provider;

                if (((DdriveProConfigBits)_Config & DdriveProConfigBits.timeformat) != 0)
                { provider = new CultureInfo("en-US"); }
                else
                { provider = new CultureInfo("de-DE"); }
                DateTime.TryParse(datepart, provider.DateTimeFormat, DateTimeStyles.None, out datetime);
                // The parsed date is formatted again with the local machine's short date pattern,
                // not the device's. A failed parse yields the short date of DateTime.MinValue.
                date = datetime.ToShortDateString();
            }
        }

        /// <summary>
        /// Gets the current time.
        /// </summary>
        /// <param name="time">returns the time</param>
        public void GetTime(out string time)
        {
            DateTime datetime = DateTime.Now;
            DdriveProConfigBits config = DdriveProConfigBits.none;
            // The config is refreshed only to pick the parsing culture for the time text.
            GetConfig(out config);
            time = "";

            string query = SendCommandRecieveResponse("time" + Endstring, false);
            string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
            // Expects "time,<text>"; other shapes leave time empty.
            if (parts.Length == 2)
            {
                string timepart = parts[1];
                CultureInfo provider;

                if (((DdriveProConfigBits)_Config & DdriveProConfigBits.timeformat) != 0)
                { provider = new CultureInfo("en-US"); }
                else
                { provider = new CultureInfo("de-DE"); }
                DateTime.TryParse(timepart, provider.DateTimeFormat, DateTimeStyles.None, out datetime);

                // Reformatted with the local long time pattern. A failed parse leaves
                // DateTime.MinValue, so midnight is returned.
                time = datetime.ToLongTimeString();
            }
        }

        /// <summary>
        /// Returns false unless the reply splits into exactly two fields.
        /// </summary>
        public void GetCalenderSendTime(out bool calsend)
        {
            calsend = false;
            // Query mode exchange with key "calsend"; an empty result splits into one field and
            // keeps the default.
            string answer = SendCommandRecieveResponse("calsend" + Endstring, false);
            string[] parts = answer.Split(new string[] { "," }, StringSplitOptions.None);

            if (parts.Length == 2)
            {
                calsend = DdriveCodec.ParseBoolean(parts[1]);

            }
        }

        /// <summary>
        /// The initial false is overwritten by the parse of QueryString's result, which is the
        /// second field or an empty string.
        /// </summary>
        public void GetCalenderRequestTime(out bool calreq)
        {
            calreq = false;
            calreq = DdriveCodec.ParseBoolean(QueryString("calreq"));
        }

        /// <summary>
        /// Same QueryString path as the other calendar flags: the second field of a two-field
        /// reply, or an empty string, is parsed.
        /// </summary>
        public void GetCalenderFormat(out bool calfor)
        {
            calfor = false;
            calfor = DdriveCodec.ParseBoolean(QueryString("calfor"));
        }

        /// <summary>
        /// Reads the "setg" flag through QueryString and DdriveCodec.ParseBoolean.
        /// </summary>
        public void GetScientificFormat(out bool setg)
        {
            setg = false;
            setg = DdriveCodec.ParseBoolean(QueryString("setg"));
        }

        /// <summary>
        /// Returns false unless a two-field "apon" reply arrives.
        /// </summary>
        public void GetAutopowerOn(out bool apon)
        {
            apon = false;
            string answer = SendCommandRecieveResponse("apon" + Endstring, false);
            string[] parts = answer.Split(new string[] { "," }, StringSplitOptions.None);

            if (parts.Length == 2)
            {
                apon = DdriveCodec.ParseBoolean(parts[1]);
            }

        }

        /// <summary>
        /// Returns false unless a two-field "ssedh" reply arrives.
        /// </summary>
        public void GetHexFormat(out bool ssedh)
        {
            ssedh = false;
            string answer = SendCommandRecieveResponse("ssedh" + Endstring, false);
            string[] parts = answer.Split(new string[] { "," }, StringSplitOptions.None);

            if (parts.Length == 2)
            {
                ssedh = DdriveCodec.ParseBoolean(parts[1]);
            }
        }

        /// <summary>
        /// Returns false unless a two-field "fready" reply arrives.
        /// </summary>
        public void GetSoftstart(out bool fready)
        {
            fready = false;
            string answer = SendCommandRecieveResponse("fready" + Endstring, false);
            string[] parts = answer.Split(new string[] { "," }, StringSplitOptions.None);

            if (parts.Length == 2)
            {
                fready = DdriveCodec.ParseBoolean(parts[1]);
            }

        }

        /// <summary>
        /// Expects "dprp,&lt;flag&gt;,&lt;channels&gt;": a boolean and a byte. Both keep their
        /// defaults when the reply has another shape.
        /// </summary>
        public void GetAutomeasure(out bool dprp, out byte chflag)
        {
            dprp = false;
            chflag = 0;
            string answer = SendCommandRecieveResponse("dprp" + Endstring, false);
            string[] parts = answer.Split(new string[] { "," }, StringSplitOptions.None);

            if (parts.Length == 3)
            {
                dprp = DdriveCodec.ParseBoolean(parts[1]);
                chflag = DdriveCodec.ParseUInt8(parts[2]);
            }
        }

        /// <summary>
        /// Returns 0 for a malformed reply; SetAutomeasureTime only accepts values of 50 and above,
        /// so 0 here means no usable answer.
        /// </summary>
        public void GetAutomeasureTime(out uint mtime)
        {
            mtime = 0;
            string answer = SendCommandRecieveResponse("mtime" + Endstring, false);
            string[] parts = answer.Split(new string[] { "," }, StringSplitOptions.None);

            if (parts.Length == 2)
            {
                mtime = DdriveCodec.ParseUInt32(parts[1]);
            }
        }

        /// <summary>
        /// Boolean per channel read with QueryChannelBoolean, which checks the slot first.
        /// </summary>
        public void GetAutoRunGenerator(byte slot, out bool garun)
        {
            garun = false;
            if (isDeviceReady)
            {
                garun = QueryChannelBoolean("garun", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// The query string stays empty if the exchange throws before returning, so the rebuilt
        /// FormatException then carries empty text.
        /// </summary>
        public void GetConfig(out DdriveProConfigBits config)
        {
            string query = "";
            string configParam = "config" + Endstring;
            try
            {
                query = SendCommandRecieveResponse(configParam, false);
                string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
                // Only a two-field "config,value" reply updates _Config. Any other shape returns
                // none and leaves the cache unchanged.
                if (parts.Length == 2)
                {
                    _Config = DdriveCodec.ParseUInt16(parts[1]);
                    config = (DdriveProConfigBits)_Config;
                }
                else
                {
                    config = DdriveProConfigBits.none;
                }
            }
            catch (FormatException ex)
            {
                // A FormatException from parsing is rethrown through BuildFormatException together
                // with the received text; other exceptions from the exchange pass through
                // unchanged.
                throw BuildFormatException(query, ex);
            }
        }

        /// <summary>
        /// Closed loop flag for one channel, read through QueryChannelBoolean.
        /// </summary>
        public void GetClosedLoopControlled(byte slot, out bool cl)
        {
            cl = false;
            if (isDeviceReady)
            {
                cl = QueryChannelBoolean("cl", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Used by GetConfigChunk; the value comes from the line whose second field equals the
        /// controller ID.
        /// </summary>
        protected void GetConfig(DriveProController xcnt, out UInt32 config)
        {
            // Stored narrowed to ushort, keeping the low 16 bits: a reply of 0x12345 is cached as
            // 0x2345 while the full value is returned.
            config = QueryControllerUInt32("config", xcnt);

            // Each controller ID updates its own cache; Display and DSP values are returned but
            // not stored.
            if (xcnt == DriveProController.Main)
            { this._ConfigMain = (ushort)config; }

            if (xcnt == DriveProController.Communication)
            { this._ConfigCom = (ushort)config; }

            if (xcnt == DriveProController.Front)
            { this._ConfigFront = (ushort)config; }

            if (xcnt == DriveProController.Power)
            { this._ConfigPower = (ushort)config; }

        }

        /// <summary>
        /// Communication is not queried and reports 0. Front and power are queried only when the
        /// cached main status shows them connected.
        /// </summary>
        public void GetConfigChunk(out UInt32 main, out UInt32 com, out UInt32 front, out UInt32 power)
        {
            // The main query also updates _ConfigMain, but the connect bits tested below come from
            // the separately cached main status, not from this config.
            GetConfig(DriveProController.Main, out main);
            com = 0;

            if ((MainStatus & DdriveProMainStatusBits.FCNT_connect) != 0)
            {
                GetConfig(DriveProController.Front, out front);
            }
            else { front = 0; }
            if ((MainStatus & DdriveProMainStatusBits.NCNT_connect) != 0)
            {
                GetConfig(DriveProController.Power, out power);
            }
            else { power = 0; }
        }

        /// <summary>
        /// Command errors per controller, narrowed to ushort for the cache in the same way as the
        /// config and status words.
        /// </summary>
        protected void GetCErrors(DriveProController xcnt, out UInt32 cerrors)
        {
            cerrors = QueryControllerUInt32("cerror", xcnt);

            if (xcnt == DriveProController.Main)
            { this._CErrorMain = (ushort)cerrors; }

            if (xcnt == DriveProController.Communication)
            { this._CErrorCom = (ushort)cerrors; }

            if (xcnt == DriveProController.Front)
            { this._CErrorFront = (ushort)cerrors; }

            if (xcnt == DriveProController.Power)
            { this._CErrorPower = (ushort)cerrors; }
        }

        /// <summary>
        /// Returns 0 for an empty reply. Otherwise uint.Parse reads the text as decimal and throws
        /// FormatException or OverflowException if it is not a valid unsigned 32-bit number.
        /// </summary>
        public void GetCError(out uint cerrors)
        {
            cerrors = 0;
            string errStr = QueryString("cerror");
            if (!errStr.Equals(string.Empty))
            {
                cerrors = uint.Parse(errStr);
            }
        }

        /// <summary>
        /// Only main and power are queried; communication and front are reported as 0.
        /// </summary>
        public void GetCErrorChunk(out UInt32 main, out UInt32 com, out UInt32 front, out UInt32 power)
        {
            GetCErrors(DriveProController.Main, out main);
            com = 0;
            front = 0;
            GetCErrors(DriveProController.Power, out power);
        }

        /// <summary>
        /// Recorder length per channel; 0 when the reply has no third field.
        /// </summary>
        public void GetDatarecorderLength(byte ch, out UInt32 reclen)
        {
            reclen = 0;

            if (isDeviceReady)
            {
                reclen = QueryChannelUInt32("reclen", ch);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// The out value is assigned on every path that returns; the not-ready branch throws
        /// instead.
        /// </summary>
        public void GetDatarecorderAutostart(out bool recast)
        {
            if (isDeviceReady)
            {
                string check = "recast" + Endstring;
                string query = SendCommandRecieveResponse(check, false);

                string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
                // The reply must echo "recast" as its first field as well as have two fields.
                if (parts.Length == 2 && parts[0].Equals("recast"))
                {
                    recast = DdriveCodec.ParseBoolean(parts[1]);
                    return;
                }
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }

            // Reached only on a ready device whose reply did not match.
            recast = false;
        }

        public void GetDatarecorderReadChannel(byte ch, out float[] recrd)
        {
            List<float> recrdlist = new List<float>();
            // Placeholder so the out parameter is assigned; on a ready device it is replaced by
            // the collected list, which may be empty.
            recrd = new float[3];
            Stopwatch stopWatch = new Stopwatch();
            // The one-second budget starts before the readiness test and covers the request and
            // all reads.
            stopWatch.Start();

            if (isDeviceReady)
            {
                // The slot is checked only after readiness, so a not-ready device raises
                // InvalidOperationException first.
                CheckSlot(ch);
                // Sent directly, not through an exchange, because the reply is a stream of value
                // lines rather than a single keyed line.
                SendLine("recrd" + "," + DdriveCodec.BuildUInt8(ch) + Endstring);

                string line;

                // Collects one float per line until OK arrives, no line arrives in time or one
                // second has passed, whichever comes first. Lines containing a comma are skipped
                // as reports.
                do
                {
                    // Each read may wait up to ProResponseTimeout, and the elapsed time is only
                    // checked between lines, so the loop can run past one second by up to one
                    // read.
                    line = ReceiveLine(Endstring, ProResponseTimeout);
                    if (line.EndsWith(Endstring))
                    {
                        line = line.Substring(0, line.Length - 2);
                    }
                    if (line.EndsWith("\r"))
                    {
                        line = line.Substring(0, line.Length - 1);
                    }
                   
                    if (line.Length == 0 || TryMatchCommandOK(line)) { break; }

                    string[] parts = line.Split(new string[] { "," }, StringSplitOptions.None);

                    if (parts.Length == 1)
                    {
                        // A single-field line that is not a valid float makes
                        // DdriveCodec.ParseFloat32 decide the outcome; nothing here catches it.
                        recrdlist.Add(DdriveCodec.ParseFloat32(line));
                    }

                } while (stopWatch.ElapsedMilliseconds < 1000);

                // Values are returned in arrival order.
                recrd = recrdlist.ToArray();
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetDatarecorderReadChannel(byte ch, out float[] recrd, UInt32 len)
        {
            List<float> recrdlist = new List<float>();
            // Placeholder for the out parameter, replaced on a ready device by whatever values
            // were collected.
            recrd = new float[3];
            // Time budget in milliseconds at 500 per requested value: a len of 4 gives 2000 ms,
            // and the largest accepted len of 500000 gives 250000000 ms, which still fits in
            // UInt32.
            UInt32 time = (500 * len);

            Stopwatch stopWatch = new Stopwatch();
            // Timing starts before the readiness test and spans the whole read loop.
            stopWatch.Start();

            if (isDeviceReady)
            {
                CheckSlot(ch);
                // A len above DatarecorderSize raises ArgumentOutOfRangeException after the slot
                // check and before anything is sent.
                if (len > DatarecorderSize)
                { throw new ArgumentOutOfRangeException("len"); }

                // Carries both the channel and the count, so the device is told how many values to
                // stream.
                SendLine("recrd," + DdriveCodec.BuildUInt8(ch) + "," + DdriveCodec.BuildUInt32(len) + Endstring);

                string line;

                do
                {
                    // Same stopping rules as the one-second overload, but bounded by the computed
                    // budget instead of a fixed second.
                    line = ReceiveLine(Endstring, ProResponseTimeout);
                    if (line.EndsWith(Endstring))
                    {
                        line = line.Substring(0, line.Length - 2);
                    }
                    if (line.EndsWith("\r"))
                    {
                        line = line.Substring(0, line.Length - 1);
                    }
                    if (line.Length == 0 || TryMatchCommandOK(line)) { break; }

                    string[] parts = line.Split(new string[] { "," }, StringSplitOptions.None);

                    if (parts.Length == 1)
                    {
                        // Single-field lines are taken as recorded samples; lines with commas are
                        // reports and are skipped without being parsed.
                        recrdlist.Add(DdriveCodec.ParseFloat32(line));
                    }

                } while (stopWatch.ElapsedMilliseconds < time);

                // May hold fewer than len values if the stream ended early or the budget ran out.
                recrd = recrdlist.ToArray();
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetDatarecorderReadIndex(out UInt32 ch1, out UInt32 ch2, out UInt32 ch3)
        {
            ch1 = 0;
            ch2 = 0;
            ch3 = 0;
            if (isDeviceReady)
            {
                // The key is compared against the reply's first field below, so the reply must
                // echo "recrdidx3".
                String check = "recrdidx3" + Endstring;
                String query = SendCommandRecieveResponse(check, false);

                string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
                // Expects "recrdidx3,a,b,c"; any other reply leaves all three indexes at 0.
                if (parts.Length == 4 && parts[0].Equals("recrdidx3"))
                {
                    ch1 = DdriveCodec.ParseUInt32(parts[1]);
                    ch2 = DdriveCodec.ParseUInt32(parts[2]);
                    ch3 = DdriveCodec.ParseUInt32(parts[3]);
                    return;
                }
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }

        }
        public void GetDatarecorderSource(out ushort ch1, out ushort ch2, out ushort ch3)
        {
            ch1 = 0;
            ch2 = 0;
            ch3 = 0;

            if (isDeviceReady)
            {
                // A reply without four fields makes Query3ChannelString supply "0" for each
                // channel, which parses to 0.
                Query3ChannelUInt16("recsrc3", out ch1, out ch2, out ch3);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Defaults satisfy definite assignment; a ready device always replaces them through the
        /// casts below, and the other branch throws.
        /// </summary>
        public void GetDatarecorderSource(out DdriveProDatasource ch1, out DdriveProDatasource ch2, out DdriveProDatasource ch3)
        {
            ch1 = DdriveProDatasource.mess1;
            ch2 = DdriveProDatasource.mess2;
            ch3 = DdriveProDatasource.mess3;

            if (isDeviceReady)
            {
                UInt16 ut1 = 0, ut2 = 0, ut3 = 0;
                // The ushort overload repeats the readiness test and returns 0 for each channel on
                // a malformed reply.
                GetDatarecorderSource(out ut1, out ut2, out ut3);

                // Numbers are cast to the enum unchecked, so 0 from a malformed reply becomes the
                // member with value 0, and unknown numbers become unnamed enum values.
                ch1 = (DdriveProDatasource)ut1;
                ch2 = (DdriveProDatasource)ut2;
                ch3 = (DdriveProDatasource)ut3;
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetDatarecorderStride(out uint recstr)
        {
            // Stays 1 when the device replies with no second field.
            recstr = 1; //Default value
            if (isDeviceReady)
            {
                string sub = QueryString("recstr");
                if (!sub.Equals(string.Empty))
                {
                    // The codec parser is used here, unlike uint.Parse in GetError and GetCError.
                    recstr = DdriveCodec.ParseUInt32(sub);
                    return;
                }
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetDatarecorderWriteIndex(out uint recwridx3)
        {
            recwridx3 = 0;
            if (isDeviceReady)
            {
                // A single write index is requested, and the key "recwridx" must be echoed back.
                String check = "recwridx" + Endstring;
                String query = SendCommandRecieveResponse(check, false);

                string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
                // Expects "recwridx,<n>"; any other reply returns 0.
                if (parts.Length == 2 && parts[0].Equals("recwridx"))
                {
                    recwridx3 = DdriveCodec.ParseUInt32(parts[1]);
                    return;
                }
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        protected void GetErrors(DriveProController xcnt, out uint errors)
        {
            // The full unsigned 32-bit value is cached without narrowing, unlike the config,
            // status and command error caches.
            errors = QueryControllerUInt32("error", xcnt);

            // Display and DSP values are returned but not cached.
            if (xcnt == DriveProController.Main)
            { this._ErrorMain = errors; }

            if (xcnt == DriveProController.Communication)
            { this._ErrorCom = errors; }

            if (xcnt == DriveProController.Front)
            { this._ErrorFront = errors; }

            if (xcnt == DriveProController.Power)
            { this._ErrorPower = errors; }
        }

        public void GetError(out uint errors)
        {
            errors = 0;
            // Returns 0 for an empty reply; otherwise uint.Parse throws on text that is not a
            // valid unsigned decimal number.
            string errStr = QueryString("error");
            if (!errStr.Equals(string.Empty))
            {
                errors = uint.Parse(errStr);
            }
        }

        public void GetErrorChunk(out uint main, out uint com, out uint front, out uint power)
        {
            // Only main and power are queried; communication and front are reported as 0.
            GetErrors(DriveProController.Main, out main);
            com = 0;
            front = 0;
            GetErrors(DriveProController.Power, out power);
        }

        /// <summary>
        /// Call this before any method guarded by isDeviceReady, because it is the explicit way to
        /// fill _Status, which that property reads.
        /// </summary>
        public void GetStatus(out DdriveProStatusBits status)
        {
            string query = "";
            string statusParam = "status" + Endstring;
            try
            {
                query = SendCommandRecieveResponse(statusParam, false);
                string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
                // Only a two-field "status,value" reply updates _Status. Any other shape returns
                // none and keeps the previous status, so readiness does not change.
                if (parts.Length == 2)
                {
                    _Status = DdriveCodec.ParseUInt32(parts[1]);
                    status = (DdriveProStatusBits)_Status;
                }
                else
                {
                    status = DdriveProStatusBits.none;
                }
            }
            catch (FormatException ex)
            {
                // Parse failures are rebuilt with the received text through BuildFormatException.
                throw BuildFormatException(query, ex);
            }
        }

        protected void GetStatus(DriveProController xcnt, out uint status)
        {
            // Stored narrowed to ushort for the per-controller caches.
            status = QueryControllerUInt32("status", xcnt);

            if (xcnt == DriveProController.Main)
            { this._StatusMain = (ushort)status; }

            if (xcnt == DriveProController.Communication)
            { this._StatusCom = (ushort)status; }

            if (xcnt == DriveProController.Front)
            { this._StatusFront = (ushort)status; }

            if (xcnt == DriveProController.Power)
            { this._StatusPower = (ushort)status; }
        }

        public void GetStatusChunk(out UInt32 main, out UInt32 com, out UInt32 front, out UInt32 power)
        {
            main = 0;
            com = 0;
            front = 0;
            power = 0;
            // Queried in this order: main, communication, power. Each query also refreshes the
            // matching cache that MainStatus and PowerStatus read.
            GetStatus(DriveProController.Main, out main);
            GetStatus(DriveProController.Communication, out com);
            GetStatus(DriveProController.Power, out power);
            // Front is queried only when isDeviceReady is true, which depends on the device-wide
            // _Status, not on the front connect bit of the main status.
            if (isDeviceReady)
            { GetStatus(DriveProController.Front, out front); }
        }

        /// <summary>
        /// Gets the device identification.
        /// </summary>
        /// <param name="ID">returns the identification</param>
        public override void GetIdentification(out string ID)
        {
            string idn = "ID" + Endstring;
            // Uses SendReceiveReport rather than the keyed exchange, with Endstring as the
            // terminator.
            string response = SendReceiveReport(idn, Endstring);
            // Splits on the first character of Endstring, a carriage return, and keeps what
            // precedes it, so the terminator and anything after it are dropped.
            string[] resp = response.Split(new string[] { Endstring[0].ToString() }, StringSplitOptions.None);
            ID = resp[0];
        }

        ///<summary>
        ///<para>Gets the IP address.</para>
        ///</summary>
        /// <param name="ipaddr">returns the IP address</param>
        public void GetIPAddress(out string ipaddr)
        {
            ipaddr = "";
            string check = "ipaddr" + Endstring;
            string query = SendCommandRecieveResponse(check, false);
            string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
            // Expects "ipaddr,<address>"; other shapes return an empty string, and the address
            // text is not validated.
            if (parts.Length == 2)
            {
                ipaddr = parts[1];
            }
        }

        public void GetFilterParameters(byte slot, out float notchf, out float notchb, out float lpf)
        {
            // No defaults are needed because the not-ready branch throws and the ready branch
            // assigns all three.
            if (isDeviceReady)
            {
                // Three separate exchanges; an empty reply field reads as 0.
                notchf = QueryChannelFloat32("notchf", slot);
                notchb = QueryChannelFloat32("notchb", slot);
                lpf = QueryChannelFloat32("lpf", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetFilters(byte slot, out DdriveFilters filters)
        {
            bool notch = false;
            bool lowpass = false;

            filters = DdriveFilters.None;
            if (isDeviceReady)
            {
                // Both flags are read before any combining, so a failed query leaves filters at
                // None by throwing before the flags are used.
                notch = QueryChannelBoolean("notchon", slot);
                lowpass = QueryChannelBoolean("lpon", slot);
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }

            // Flags are combined: both true gives Notch | LowPass, neither gives None.
            if (notch)
            {
                filters = filters | DdriveFilters.Notch;
            }
            if (lowpass)
            {
                filters = filters | DdriveFilters.LowPass;
            }
        }

        public void GetMeasurementVoltage(byte slot, out float umess)
        {
            umess = 0;

            if (isDeviceReady)
            {
                // Returned as 0 when the reply lacks a third field.
                umess = QueryChannelFloat32("umess", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the measured voltage for all 3 channels.
        /// </summary>
        /// <param name="umess3">returns the measured voltage for all 3 channels</param>
        public void GetMeasurementVoltageChunk(out float[] umess3)
        {
            umess3 = new float[3];
            if (isDeviceReady)
            {
                // One "umess3" request fills all three entries; a malformed reply yields zeros.
                Query3ChannelFloat32("umess3", out umess3[0], out umess3[1], out umess3[2]);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the measurement percent.
        /// </summary>
        /// <param name="slot">the channel's number</param>
        /// <param name="mess_percent">returns the measurement percent</param>
        public void GetMeasurementPercent(byte slot, out float mess_percent)
        {
            mess_percent = 0;

            if (isDeviceReady)
            {
                // The id contains a percent sign and is sent as written, joined with the slot.
                mess_percent = QueryChannelFloat32("mess%", slot);
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the modulation factor.
        /// </summary>
        /// <param name="slot">the modulations number</param>
        /// <param name="mod">returns the modulation factor</param>
        public void GetModulation(byte slot, out float mod)
        {
            mod = 0;

            if (isDeviceReady)
            {
                // Returned as 0 when the reply lacks a third field.
                mod = QueryChannelFloat32("mod", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the modulation factors for all 3 modulations.
        /// </summary>
        /// <param name="mod3">returns the modulation factors for all 3 modulations</param>
        public void GetModulationChunk(out float[] mod3)
        {
            mod3 = new float[3];

            if (isDeviceReady)
            {
                // One request for all three modulation factors; a malformed reply yields zeros.
                Query3ChannelFloat32("mod3", out mod3[0], out mod3[1], out mod3[2]);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the modulation status.
        /// </summary>
        /// <param name="slot">the modulation number</param>
        /// <param name="modon">returns whether modulation is activated</param>
        public void GetModulating(byte slot, out bool modon)
        {
            modon = false;


            if (isDeviceReady)
            {
                // Boolean read through QueryChannelBoolean, which passes an empty field to the
                // parser unchanged.
                modon = QueryChannelBoolean("modon", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetMonitorSource(byte slot, out DdriveProMonitorSource monsrc)
        {
            monsrc = DdriveProMonitorSource.mess;

            if (isDeviceReady)
            {
                // The byte is widened to UInt16 and then cast unchecked to the enum, so unknown
                // numbers produce unnamed values.
                UInt16 _monsrc = QueryChannelUInt8("monsrc", slot);
                monsrc = (DdriveProMonitorSource)_monsrc;
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets channel status.
        /// </summary>
        /// <param name="slot">the channel's number</param>
        /// <param name="mov">returns whether channel mov will move)</param>
        public void GetMove(byte slot, out float mov)
        {
            mov = 0;
            if (isDeviceReady)
            {
                // Read as a float per channel; 0 when the reply lacks a third field.
                mov = QueryChannelFloat32("mov", slot);
                return;
            }
            else
            { throw new InvalidOperationException("Device is in not ready or in standby."); }
        }

        public void GetGenerator(byte slot, out DdriveGenerator gfkt)
        {
            if (isDeviceReady)
            {

                // Read as a byte; 0 from an empty field becomes the generator member with value 0.
                byte agfkt = QueryChannelUInt8("gfkt", slot);

                // Cast unchecked, so an unlisted generator number still converts.
                gfkt = (DdriveGenerator)agfkt;
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }
        /// <summary>
        /// Gets the parameters of the specified noise generator function.
        /// </summary>
        /// <param name="slot">The channel's number.</param>
        /// <param name="ganoi"> Returns the gain of the input voltage for all channels.</param>
        /// <param name="gonoi"> Returns the offset voltage for all channels.</param>
        public void GetNoiseGeneratorParameters(byte slot, out float ganoi, out float gonoi)
        {
            if (isDeviceReady)
            {
                // Two separate exchanges for gain and offset.
                ganoi = QueryChannelFloat32("ganoi", slot);
                gonoi = QueryChannelFloat32("gonoi", slot);


                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets PID settings.
        /// </summary>
        /// <param name="slot">the channel's number</param>
        /// <param name="kp">returns proportional gain</param>
        /// <param name="ki">returns integral gain</param>
        /// <param name="kd">returns differential gain</param>
        public void GetPid(byte slot, out float kp, out float ki, out float kd)
        {
            if (isDeviceReady)
            {
                // Three separate exchanges, so the gains are not read atomically.
                kp = QueryChannelFloat32("kp", slot);
                ki = QueryChannelFloat32("ki", slot);
                kd = QueryChannelFloat32("kd", slot);

                return;
            }
            else
            {
                // The out values are assigned before throwing only to satisfy definite assignment;
                // callers never see them.
                kp = 0;
                ki = 0;
                kd = 0;
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the desired output.
        /// </summary>
        /// <param name="slot">the channel's number</param>
        /// <param name="mess">returns the desired output</param>
        public void GetDesiredOutput(byte slot, out float mess)
        {
            mess = 0;

            if (isDeviceReady)
            {
                // Reads the "mess" id; SetDesiredOutput writes the "set" id instead.
                mess = QueryChannelFloat32("mess", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the desired output of the all three channels.
        /// </summary>
        /// <param name="mess3">returns the desired output of the all three channels</param>
        public void GetDesiredOutputChunk(out float[] mess3)
        {
            mess3 = new float[3];

            if (isDeviceReady)
            {
                // One "mess3" request for all three channels; a malformed reply yields zeros.
                Query3ChannelFloat32("mess3", out mess3[0], out mess3[1], out mess3[2]);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetDspVersion(out int dspVersion, out string date)
        {
            dspVersion = 0;
            date = "";

            if (isDeviceReady)
            {
                string query = SendCommandRecieveResponse("rgver" + Endstring, false);
                // An empty result means no matching reply in time, and the version stays 0 with an
                // empty date.
                if (!query.Equals(string.Empty))
                {
                    string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
                    // Expects "rgver,<number>,<date text>". Int32.Parse below throws on a
                    // non-integer version field.
                    if (parts.Length == 3)
                    {
                        dspVersion = Int32.Parse(parts[1]);
                        date = parts[2];
                        return;
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetPosition(byte slot, out float pos)
        {

            if (isDeviceReady)
            {
                // Position per channel; 0 when the reply lacks a third field.
                pos = QueryChannelFloat32("pos", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetPositionChunk(out float[] pos3)
        {
            pos3 = new float[3];

            if (isDeviceReady)
            {
                // One "pos3" request for all three channels; a malformed reply yields zeros.
                Query3ChannelFloat32("pos3", out pos3[0], out pos3[1], out pos3[2]);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }
        /// <summary>
        /// Gets the device identification version and firmware.
        /// </summary>
        protected override void GetPrompt(out string identification, out int major, out int minor)
        {
            // Two independent exchanges: first identification, then the main controller version.
            GetIdentification(out identification);
            GetVersion(out major, out minor);
        }

        /// <summary>
        /// Gets parameters of the rectangle generator function.
        /// </summary>
        public void GetRectangleGeneratorParameters(byte slot, out float gfrec, out float garec, out float gorec, out float gsrec, out float grrec, out uint gcrec)
        {
            if (isDeviceReady)
            {
                // Six exchanges in this order, which differs from the parameter order; gcrec is
                // read as an unsigned integer.
                gfrec = QueryChannelFloat32("gfrec", slot);
                garec = QueryChannelFloat32("garec", slot);
                gorec = QueryChannelFloat32("gorec", slot);
                grrec = QueryChannelFloat32("grrec", slot);
                gcrec = QueryChannelUInt32("gcrec", slot);
                gsrec = QueryChannelFloat32("gsrec", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetRunGenerator(out bool ch1, out bool ch2, out bool ch3)
        {
            ch1 = false;
            ch2 = false;
            ch3 = false;
            if (isDeviceReady)
            {
                // One "grun" request for all three channels; a reply without four fields gives "0"
                // for each channel, which is then parsed as a boolean.
                Query3ChannelBoolean("grun", out ch1, out ch2, out ch3);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetSetInit(byte slot, out float sinit)
        {
            if (isDeviceReady)
            {
                // Read through QueryChannelFloat32; 0 when the reply lacks a third field.
                sinit = QueryChannelFloat32("sinit", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets parameters of the sine generator function.
        /// </summary>
        /// <param name="slot">the channel's number</param>
        /// <param name="gfsin">returns the frequency</param>
        /// <param name="gasin">returns the signal amplitude</param>
        /// <param name="gosin">returns the DC offset</param>
        /// <param name="grsin">returns the generator time unit</param>
        /// <param name="gcsin">returns the number of generator cycles</param>
        public void GetSineGeneratorParameters(byte slot, out float gfsin, out float gasin, out float gosin, out float grsin, out uint gcsin)
        {
            if (isDeviceReady)
            {
                // Five separate exchanges; the cycle count is read before the time unit.
                gfsin = QueryChannelFloat32("gfsin", slot);
                gasin = QueryChannelFloat32("gasin", slot);
                gosin = QueryChannelFloat32("gosin", slot);


                gcsin = QueryChannelUInt32("gcsin", slot);

                grsin = QueryChannelFloat32("grsin", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetSlewRate(byte slot, out float sr)
        {
            if (isDeviceReady)
            {
                // Slew rate per channel; 0 when the reply lacks a third field.
                sr = QueryChannelFloat32("sr", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetSweepGeneratorParameters(byte slot, out float gaswe, out float goswe, out float gtswe, out float gsswe, out float geswe, out float gmswe, out float gnswe, out uint gcswe)
        {
            // Zero defaults satisfy definite assignment; the ready branch overwrites all eight and
            // the other branch throws.
            gaswe = 0;
            goswe = 0;
            gtswe = 0;
            gsswe = 0;
            geswe = 0;
            gmswe = 0;
            gnswe = 0;
            gcswe = 0;


            if (isDeviceReady)
            {
                // Eight exchanges in order, with the cycle count read last as an unsigned integer.
                gaswe = QueryChannelFloat32("gaswe", slot);
                goswe = QueryChannelFloat32("goswe", slot);
                gtswe = QueryChannelFloat32("gtswe", slot);
                gsswe = QueryChannelFloat32("gsswe", slot);
                geswe = QueryChannelFloat32("geswe", slot);
                gmswe = QueryChannelFloat32("gmswe", slot);
                gnswe = QueryChannelFloat32("gnswe", slot);
                gcswe = QueryChannelUInt32("gcswe", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets ip addess, port and DHCP status
        /// </summary>
        /// <param name="ipaddr">returns the ip address</param>
        /// <param name="port">returns the port</param>
        /// <param name="subnet">returns the sub net mask</param>
        /// <param name="gw">returns the gate way address</param>
        /// <param name="hostname">returns the host name</param>
        /// <param name="mac">returns the MAC address</param>
        /// <param name="dhcp">returns the DHCP status</param>
        public void GetTCPConfig(out string ipaddr, out UInt32 port, out string subnet, out string gw, out string mac, out string hostname, out bool dhcp)
        {
            // Each setting is a separate QueryString exchange, so any field can be empty when its
            // reply did not have exactly two fields.
            ipaddr = QueryString("ipaddr");
            string _port = QueryString("port");
            try
            {
                // A port text that fails to parse with FormatException becomes 0; other exceptions
                // from the parser are not caught.
                port = DdriveCodec.ParseUInt32(_port);
            }
            catch (System.FormatException) { port = 0; }
            subnet = QueryString("submask");

            gw = QueryString("gwaddr");

            mac = QueryString("macaddr");

            hostname = QueryString("hostname");

            string _dhcp = QueryString("dhcp");
            // Only the exact text "0" means DHCP off; anything else, including an empty reply,
            // reports true.
            if (_dhcp.Equals("0"))
            {
                dhcp = false;
            }
            else
            {
                dhcp = true;
            }
        }

        /// <summary>
        /// Gets the TRIANGE generator parameters.
        /// </summary>
        /// <param name="slot">the channel's number</param>
        /// <param name="gftri">returns the frequency</param>
        /// <param name="gatri">returns the signal amplitude</param>
        /// <param name="gotri">returns the DC offset</param>
        /// <param name="grtri">returns the generator time unit</param>
        /// <param name="gctri">returns the number of generator cycles</param>
        public void GetTriangleGeneratorParameters(byte slot, out float gftri, out float gatri, out float gotri, out float gstri, out float grtri, out uint gctri)
        {
            if (isDeviceReady)
            {
                // Six exchanges; gstri is read last, after the cycle count.
                gftri = QueryChannelFloat32("gftri", slot);
                gatri = QueryChannelFloat32("gatri", slot);
                gotri = QueryChannelFloat32("gotri", slot);
                grtri = QueryChannelFloat32("grtri", slot);
                gctri = QueryChannelUInt32("gctri", slot);
                gstri = QueryChannelFloat32("gstri", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void GetTriggerEdges(byte slot, out DdriveTriggerEdges edges)
        {
            if (isDeviceReady)
            {

                // Read as a byte and cast unchecked to the edge flags.
                byte tg = QueryChannelUInt8("trgedge", slot);
                edges = (DdriveTriggerEdges)tg;
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets parameters of the TRIGGER generator function.
        /// </summary>
        /// <param name="slot">the channel's number</param>
        /// <param name="trgss">returns the starting point</param>
        /// <param name="trgse">returns the final point</param>
        /// <param name="trgsi">returns the step interval</param>
        /// <param name="trglen">returns the width of the rectangular pulse</param>
        public void GetTriggerParameters(byte slot, out float trgss, out float trgse, out float trgsi, out int trglen)
        {
            if (isDeviceReady)
            {
                // Three float exchanges followed by the pulse length.
                trgss = QueryChannelFloat32("trgss", slot);
                trgse = QueryChannelFloat32("trgse", slot);
                trgsi = QueryChannelFloat32("trgsi", slot);

                byte time = QueryChannelUInt8("trglen", slot);
                // The device stores the pulse length as a byte count of cycles;
                // DdriveCodec.CyclesToMicroseconds turns it into microseconds for the caller.
                trglen = DdriveCodec.CyclesToMicroseconds(time);

                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }
        /// <summary>
        /// Gets the VECTOR generator parameters.
        /// </summary>
        /// <param name="slot">the vector's number</param>
        /// <param name="ncycles">returns the number of gen. cycles of a vector buffer</param>
        public void GetVectorGeneratorParameters(byte slot, out uint ncycles)
        {
            if (isDeviceReady)
            {
                // The cycle count comes from the "gcvec" id per channel.
                ncycles = QueryChannelUInt32("gcvec", slot);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Gets the DDrive PRO version number.
        /// </summary>
        /// <param name="major">returns the major version number</param>
        /// <param name="minor">returns the minor version number</param>
        public override void GetVersion(out int major, out int minor)
        {
            int build;
            // Always asks the main controller; the build number is discarded.
            GetVersion(DriveProController.Main, out major, out minor, out build);
        }

        protected void GetVersion(DriveProController xcnt, out int major, out int minor, out int build)
        {
            major = 0;
            minor = 0;
            build = 0;

            // The controller ID is cast to UInt16 and concatenated as decimal text: Front (0x04)
            // gives "version,4\r\n" and Communication (0x10) gives "version,16\r\n".
            string version = "version," + ((UInt16)xcnt) + Endstring;
            // Uses SendReceiveReport rather than the keyed exchange, so the reply can contain
            // several lines.
            string answer = SendReceiveReport(version, Endstring);

            // Only the text before the first carriage return is examined.
            string[] array = answer.Split(new string[] { "\r" }, StringSplitOptions.None);
            string[] parts = array[0].Split(new string[] { "," }, StringSplitOptions.None);

            // Expects "version,<id>,<a.b.c>"; the echoed ID is not compared with the requested
            // one.
            if (parts.Length == 3 && parts[0].Equals("version"))
            {
                string vers = parts[2];
                string[] subparts = vers.Split(new string[] { "." }, StringSplitOptions.None);
                // Exactly three dot-separated parts are required, parsed as major, minor and
                // build; any other form leaves all three at 0.
                if (subparts.Length == 3)
                {
                    major = DdriveCodec.ParseUInt16(subparts[0]);
                    minor = DdriveCodec.ParseUInt16(subparts[1]);
                    build = DdriveCodec.ParseUInt16(subparts[2]);
                }
            }
        }

        protected void GetVersionDate(DriveProController xcnt, out DateTime datetime)
        {
            // Returned unchanged as the local current time when the reply does not match.
            datetime = DateTime.Now;

            string query = "vdate," + ((UInt16)xcnt) + Endstring;
            // Query mode: waits for a line echoing "vdate".
            string answer = SendCommandRecieveResponse(query, false);

            string[] parts = answer.Split(new string[] { "," }, StringSplitOptions.None);
            // Expects "vdate,<id>,<date>,<time>".
            if (parts.Length == 4 && parts[0].Equals("vdate"))
            {
                string date = parts[2];
                string time = parts[3];
                string[] subparts = date.Split(new string[] { "/" }, StringSplitOptions.None);

                // US formatting is used here regardless of the timeformat bit that GetDatetime
                // consults.
                CultureInfo provider = new CultureInfo("en-US");
                // A failed parse sets datetime to DateTime.MinValue, distinct from the unmatched
                // case, which returns the current time.
                DateTime.TryParse(date + " " + time, provider.DateTimeFormat, DateTimeStyles.None, out datetime);
            }
        }

        public void GetVDateMain(out DateTime datetime)
        {
            // Always asks the main controller; no connection check is made.
            GetVersionDate(DriveProController.Main, out datetime);
        }

        public void GetVDateCom(out DateTime datetime)
        {
            // The communication controller is queried without checking any connect bit.
            GetVersionDate(DriveProController.Communication, out datetime);
        }

        public void GetVDateFront(out DateTime datetime)
        {
            // Uses the cached main status; a front controller not marked connected yields
            // DateTime.MinValue without a request.
            if ((MainStatus & DdriveProMainStatusBits.FCNT_connect) != 0)
            {
                GetVersionDate(DriveProController.Front, out datetime);
            }
            else
            {
                datetime = DateTime.MinValue;
            }
        }

        public void GetVDatePower(out DateTime datetime)
        {
            // Same rule for the power controller, using the NCNT_connect bit of the cached main
            // status.
            if ((MainStatus & DdriveProMainStatusBits.NCNT_connect) != 0)
            {
                GetVersionDate(DriveProController.Power, out datetime);
            }
            else
            {
                datetime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Gets the Main controller version number.
        /// </summary>
        /// <param name="major">returns the major version number</param>
        /// <param name="minor">returns the minor version number</param>
        /// <param name="build">returns the build number</param>
        public void GetVersionMain(out int major, out int minor, out int build)
        {
            // Asks the main controller for major, minor and build.
            GetVersion(DriveProController.Main, out major, out minor, out build);
        }

        /// <summary>
        /// Gets the Communication controller version number.
        /// </summary>
        /// <param name="major">returns the major version number</param>
        /// <param name="minor">returns the minor version number</param>
        /// <param name="build">returns the build number</param>
        public void GetVersionCom(out int major, out int minor, out int build)
        {
            // Asks the communication controller; no connection check is made.
            GetVersion(DriveProController.Communication, out major, out minor, out build);
        }

        /// <summary>
        /// Gets the Front controller version number.
        /// </summary>
        /// <param name="major">returns the major version number</param>
        /// <param name="minor">returns the minor version number</param>
        /// <param name="build">returns the build number</param>
        public void GetVersionFront(out int major, out int minor, out int build)
        {
            // Asks the front controller even when the cached main status shows it unconnected; a
            // non-matching reply leaves zeros.
            GetVersion(DriveProController.Front, out major, out minor, out build);
        }

        /// <summary>
        /// Gets the Power controller version number.
        /// </summary>
        /// <param name="major">returns the major version number</param>
        /// <param name="minor">returns the minor version number</param>
        /// <param name="build">returns the build number</param>
        public void GetVersionPower(out int major, out int minor, out int build)
        {
            // Asks the power controller without a connection check; a non-matching reply leaves
            // zeros.
            GetVersion(DriveProController.Power, out major, out minor, out build);
        }

        #endregion Main controller properties

        /// <summary>
        /// Indicates, whether the specifed byte is a transparent byte we can ignore when reading.
        /// </summary>
        protected override bool IsTransparentByte(byte byteToTest)
        {
            switch (byteToTest)
            {
                // Line feed and carriage return are kept because they delimit lines for
                // ReceiveLine.
                case DdriveCodec.LineFeedByte:
                case DdriveCodec.CarriageReturnByte:
                    return false;
                default:
                    // Every other byte below DdriveCodec.SpaceByte counts as transparent and is
                    // ignored when reading; bytes at or above it are data.
                    return (byteToTest < DdriveCodec.SpaceByte);
            }
        }

        /// <summary>
        /// Discards all pending input and output data of the connection.
        /// </summary>
        public override void Purge()
        {
            // Drains pending bytes one read at a time before discarding the buffers, so a partly
            // received reply cannot be taken for the answer to the next command.
            while (Connection.CountBytesToRead() > 0)
            {
                Connection.Read();
            }
            // Output is discarded as well, dropping any command not yet sent.
            Connection.DiscardOutputBuffer();
            Connection.DiscardInputBuffer();
        }

        protected override void ParseReport(string report)
        {
            // Only a full CRLF is stripped here; a lone carriage return stays on the last field.
            if (report.EndsWith("\r\n"))
            {
                report = report.Substring(0, report.Length - 2);
            }

            string[] parts = report.Split(new string[] { "," }, StringSplitOptions.None);
            byte slot;
            float pos;

            // Dispatches first on the number of comma-separated fields and then on the key, so the
            // same key such as "cerror" means different things with two, three or four fields.
            switch (parts.Length)
            {
                case 1:
                    switch (parts[0])
                    {
                        // A bare OK carries no data and is ignored.
                        case "OK":
                            break;
                        case "!settime":
                            // The device asks for the host's clock. SetDatetime runs a config
                            // query and a datetime exchange from inside this parse, nested in
                            // whatever exchange delivered the line.
                            SetDatetime();
                            break;
                        default:
                            break;
                    }
                    break;
                case 2:
                    switch (parts[0])
                    {
                        case "status":
                            // Device-wide status updates the field that isDeviceReady reads, then
                            // OnUpdateStatus is raised with the new value.
                            _Status = DdriveCodec.ParseUInt32(parts[1]);
                            OnUpdateStatus(_Status);
                            break;
                        case "cerror":
                            _CError = DdriveCodec.ParseUInt32(parts[1]);
                            // Only an exact match with one of the listed codes throws. Any other
                            // value, including a combination of codes, is kept in _CError without
                            // an exception.
                            switch ((DdriveProCommandErrorBits)_CError)
                            {
                                case DdriveProCommandErrorBits.not_found:
                                    throw new DdriveProCommandErrorException(parts[1], "Command not found");
                                case DdriveProCommandErrorBits.wrong_Para:
                                    throw new DdriveProCommandErrorException(parts[1], "Wrong number of parameters");
                                case DdriveProCommandErrorBits.para_long:
                                    throw new DdriveProCommandErrorException(parts[1], "Parameter to long");
                                case DdriveProCommandErrorBits.illegal_Para:
                                    throw new DdriveProCommandErrorException(parts[1], "Parameter illegal");
                                case DdriveProCommandErrorBits.channel:
                                    throw new DdriveProCommandErrorException(parts[1], "Wrong Channel or Actuator not present");
                                case DdriveProCommandErrorBits.cmd_line_long:
                                    throw new DdriveProCommandErrorException(parts[1], "Commandline to long");
                                case DdriveProCommandErrorBits.wrong_time_format:
                                    throw new DdriveProCommandErrorException(parts[1], "Wrong time format");
                                case DdriveProCommandErrorBits.wrong_date_format:
                                    throw new DdriveProCommandErrorException(parts[1], "Wrong date format");
                                // cmd_long is stored but does not throw.
                                case DdriveProCommandErrorBits.cmd_long:
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case "percent":
                            // The percentage is parsed as UInt16 and passed to OnUpdatePercent.
                            OnUpdatePercent(DdriveCodec.ParseUInt16(parts[1]));
                            break;
                        default:
                            break;
                    }
                    break;
                case 3:
                    switch (parts[0])
                    {
                        case "cerror":
                            // The controller field is compared as encoded text against each
                            // controller ID, so the four checks below are independent and at most
                            // one can match.
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Main)))
                            {
                                _CErrorMain = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Power)))
                            {
                                _CErrorPower = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Front)))
                            {
                                _CErrorFront = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Communication)))
                            {
                                _CErrorCom = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            break;
                        case "status":
                            // Three-field status reports can also update the display controller,
                            // which no query method here reads.
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Main)))
                            {
                                _StatusMain = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Front)))
                            {
                                _StatusFront = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Communication)))
                            {
                                _StatusCom = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Power)))
                            {
                                _StatusPower = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Display)))
                            {
                                _StatusDisplay = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            break;
                        // Three-field config reports update the same per-controller caches as
                        // GetConfig, plus the display cache.
                        case "config":
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Main)))
                            {
                                _ConfigMain = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Front)))
                            {
                                _ConfigFront = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Communication)))
                            {
                                _ConfigCom = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Power)))
                            {
                                _ConfigPower = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Display)))
                            {
                                _ConfigDisplay = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            break;
                        case "pos":
                            // A position report carries the channel and value; OnUpdatePosition
                            // receives both.
                            slot = DdriveCodec.ParseUInt8(parts[1]);
                            pos = DdriveCodec.ParseFloat32(parts[2]);
                            OnUpdatePosition(slot, pos);
                            break;
                        default:
                            break;
                    }
                    break;
                case 4:
                    switch (parts[0])
                    {

                        // In the four-field form the command error value is taken from the third
                        // field; the fourth field is not read.
                        case "cerror":
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Main)))
                            {
                                _CErrorMain = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Front)))
                            {
                                _CErrorFront = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Communication)))
                            {
                                _CErrorCom = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            if (parts[1].Equals(DdriveCodec.BuildUInt16((ushort)DriveProController.Power)))
                            {
                                _CErrorPower = DdriveCodec.ParseUInt16(parts[2]);
                            }
                            break;

                        // Four-field flag reports update the cached per-port arrays in RS-232,
                        // USB, TCP order, the same way the GetProp methods do.
                        case "s_cmderr":
                            _S_CommandError[0] = DdriveCodec.ParseBoolean(parts[1]);
                            _S_CommandError[1] = DdriveCodec.ParseBoolean(parts[2]);
                            _S_CommandError[2] = DdriveCodec.ParseBoolean(parts[3]);
                            break;

                        case "s_error":
                            _S_Error[0] = DdriveCodec.ParseBoolean(parts[1]);
                            _S_Error[1] = DdriveCodec.ParseBoolean(parts[2]);
                            _S_Error[2] = DdriveCodec.ParseBoolean(parts[3]);
                            break;

                        case "s_okmsg":
                            // Updating the OK flags here changes, from the next exchange on,
                            // whether setters wait for an OK line.
                            _S_OKCmd[0] = DdriveCodec.ParseBoolean(parts[1]);
                            _S_OKCmd[1] = DdriveCodec.ParseBoolean(parts[2]);
                            _S_OKCmd[2] = DdriveCodec.ParseBoolean(parts[3]);
                            break;

                        case "s_prompt":
                            _S_Prompt[0] = DdriveCodec.ParseBoolean(parts[1]);
                            _S_Prompt[1] = DdriveCodec.ParseBoolean(parts[2]);
                            _S_Prompt[2] = DdriveCodec.ParseBoolean(parts[3]);
                            break;

                        case "s_status":
                            _S_Status[0] = DdriveCodec.ParseBoolean(parts[1]);
                            _S_Status[1] = DdriveCodec.ParseBoolean(parts[2]);
                            _S_Status[2] = DdriveCodec.ParseBoolean(parts[3]);
                            break;

                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Query the boolean state of a channel parameter.
        /// </summary>
        /// <param name="id">the parameter's prefix such as umess</param>
        /// <param name="slot">the channel to query</param>
        /// <returns>a boolean value that is returned by the instrument</returns>
        protected bool QueryChannelBoolean(string id, byte slot)
        {
            string query;
            // The verbose reply is kept only so a parse failure can report it.
            string temp = QueryChannelString(id, slot, out query);
            try
            {
                // An empty field is passed to the parser unchanged, unlike the numeric helpers
                // below, which return 0 for it.
                return DdriveCodec.ParseBoolean(temp);
            }
            catch (FormatException ex)
            {
                throw BuildFormatException(query, ex);
            }
        }

        protected void Query3ChannelBoolean(string id, out bool ch1, out bool ch2, out bool ch3)
        {
            // Defaults are overwritten by the parses below; a malformed reply still yields "0"
            // strings from Query3ChannelString.
            ch1 = false;
            ch2 = false;
            ch3 = false;

            string atemp1, atemp2, atemp3;
            // The id is sent without a channel, and one reply carries all three values.
            Query3ChannelString(id, out atemp1, out atemp2, out atemp3);
            try
            {
                ch1 = DdriveCodec.ParseBoolean(atemp1);
                ch2 = DdriveCodec.ParseBoolean(atemp2);
                ch3 = DdriveCodec.ParseBoolean(atemp3);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected void Query3ChannelFloat32(string id, out float ch1, out float ch2, out float ch3)
        {
            // Zero defaults, replaced by the parsed values; a malformed reply yields "0" strings
            // and thus zeros.
            ch1 = 0.0f;
            ch2 = 0.0f;
            ch3 = 0.0f;

            string atemp1, atemp2, atemp3;
            Query3ChannelString(id, out atemp1, out atemp2, out atemp3);
            try
            {
                // Parsing order is channel 1, 2, 3, so a bad second value leaves ch1 already
                // parsed when the exception propagates.
                ch1 = DdriveCodec.ParseFloat32(atemp1);
                ch2 = DdriveCodec.ParseFloat32(atemp2);
                ch3 = DdriveCodec.ParseFloat32(atemp3);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Query the floating point state of a channel parameter.
        /// </summary>
        /// <param name="id">the parameter's prefix such as umess</param>
        /// <param name="slot">the channel to query</param>
        /// <returns>the value for umess that is returned by the instrument</returns>
        protected float QueryChannelFloat32(string id, byte slot)
        {
            // Stays 0 when the reply field is empty, which also covers an unmatched reply.
            float value = 0;
            CheckSlot(slot);
            string query;
            // QueryChannelString checks the slot again before sending.
            string temp = QueryChannelString(id, slot, out query);
            try
            {
                if (!temp.Equals(string.Empty))
                {
                    value = DdriveCodec.ParseFloat32(temp);
                }
            }
            catch (FormatException ex)
            {
                // The FormatException is rebuilt with the whole received line for context.
                throw BuildFormatException(query, ex);
            }
            return value;
        }

        protected string Query3ChannelString(string id, out string ch1, out string ch2, out string ch3)
        {
            string response;
            string resp = "";
            // "0" defaults keep the numeric and boolean wrappers from parsing empty text when the
            // reply has a different shape.
            ch1 = "0";
            ch2 = "0";
            ch3 = "0";

            // The literal CRLF equals Endstring's value, so this request ends the same way as the
            // others.
            String parameters = id + "\r\n";
            response = SendCommandRecieveResponse(parameters, false);

            String[] parts = response.Split(new string[] { "," }, StringSplitOptions.None);
            // Expects "id,a,b,c"; only then are the three value fields copied out.
            if (parts.Length == 4)
            {
                resp = parts[3];
                if (resp.EndsWith(Endstring))
                {
                    resp = resp.Substring(0, resp.Length - 2);
                }
                if (resp.EndsWith("\r"))
                {
                    resp = resp.Substring(0, resp.Length - 1);
                }
                // Fields one to three are returned as received after the exchange's own trimming
                // of the line ending.
                ch1 = parts[1];
                ch2 = parts[2];
                ch3 = parts[3];
            }
            // Returns the whole reply line, or an empty string when nothing matched in time.
            return response;
        }

        /// <summary>
        /// Query the string state of a channel parameter.
        /// </summary>
        /// <param name="id">the parameter's prefix such as umess</param>
        /// <param name="slot">the channel to query</param>
        /// <param name="response">The verbose response received from the instrument</param>
        /// <returns>the value for umess that is returned by the instrument</returns>
        protected string QueryChannelString(string id, byte slot, out string response)
        {
            string resp = "";
            CheckSlot(slot);
            // For example id "umess" with slot s sends "umess,<s>\r\n", and the exchange waits for
            // a line whose first field is "umess".
            string ending = "," + DdriveCodec.BuildUInt8(slot) + Endstring;
            string parameters = id + ending;
            response = SendCommandRecieveResponse(parameters, false);

            String[] parts = response.Split(new string[] { "," }, StringSplitOptions.None);
            // Expects "id,slot,value"; any other shape leaves the result empty, which the numeric
            // callers turn into 0.
            if (parts.Length == 3)
            {
                resp = parts[2];
            }

            // Trims any remaining terminator so the value can be parsed.
            if (resp.EndsWith(Endstring))
            {
                resp = resp.Substring(0, resp.Length - 2);
            }

            if (resp.EndsWith("\r"))
            {
                resp = resp.Substring(0, resp.Length - 1);
            }
            return resp;
        }

        /// <summary>
        /// Query the 8 bit unsiged state of a channel parameter.
        /// </summary>
        /// <param name="id">the parameter's prefix such as umess</param>
        /// <param name="slot">the channel to query</param>
        /// <returns>the value for umess that is returned by the instrument</returns>
        protected byte QueryChannelUInt8(string id, byte slot)
        {
            byte value = 0;
            string query;
            string temp = QueryChannelString(id, slot, out query);
            try
            {
                // An empty field, including an unmatched reply, returns 0 without parsing.
                if (!temp.Equals(string.Empty))
                {
                    value = DdriveCodec.ParseUInt8(temp);
                }
            }
            catch (FormatException ex)
            {
                // Parse failures are reported with the full received line.
                throw BuildFormatException(query, ex);
            }

            return value;
        }

        protected UInt16 QueryChannelUInt16(string id, byte slot)
        {
            UInt16 value = 0;
            string query;
            string temp = QueryChannelString(id, slot, out query);
            try
            {
                if (!temp.Equals(string.Empty))
                {
                    // Parsed as unsigned 16-bit when non-empty; otherwise 0 is returned.
                    value = DdriveCodec.ParseUInt16(temp);
                }
            }
            catch (FormatException ex)
            {
                throw BuildFormatException(query, ex);
            }

            return value;
        }

        protected void Query3ChannelUInt16(string id, out UInt16 ch1, out UInt16 ch2, out UInt16 ch3)
        {
            ch1 = 0;
            ch2 = 0;
            ch3 = 0;

            string atemp1, atemp2, atemp3;
            Query3ChannelString(id, out atemp1, out atemp2, out atemp3);
            try
            {
                // Each "0" default from a malformed reply parses to 0.
                ch1 = DdriveCodec.ParseUInt16(atemp1);
                ch2 = DdriveCodec.ParseUInt16(atemp2);
                ch3 = DdriveCodec.ParseUInt16(atemp3);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        protected UInt32 QueryChannelUInt32(string id, byte slot)
        {
            UInt32 value = 0;
            string query;
            string temp = QueryChannelString(id, slot, out query);
            try
            {
                if (!temp.Equals(string.Empty))
                {
                    // Parsed as unsigned 32-bit when non-empty; otherwise 0 is returned.
                    value = DdriveCodec.ParseUInt32(temp);
                }
            }
            catch (FormatException ex)
            {
                throw BuildFormatException(query, ex);
            }

            return value;
        }

        /// <summary>
        /// Sends "id,controller" and waits for a line whose second field equals the controller ID.
        /// Replies from other controllers are skipped by reading further lines. An empty first
        /// reply, or no matching line before a read times out, returns 0.
        /// </summary>
        protected UInt32 QueryControllerUInt32(string id, DriveProController xcnt)
        {
            UInt32 value = 0;
            bool flagEnd = false;
            string query = "";
            string resp = "";

            // The controller ID is encoded with BuildUInt8 for the request, while ParseReport
            // compares report fields against BuildUInt16 of the same ID.
            string ending = "," + DdriveCodec.BuildUInt8((byte)xcnt) + Endstring;
            string parameters = id + ending;
            try
            {
                // The first matching-key line is returned by the exchange; the loop below may read
                // further lines directly.
                query = SendCommandRecieveResponse(parameters, false);
                {

                    if (query == String.Empty)
                    {
                        return 0;
                    }

                    string[] parts = query.Split(new string[] { "," }, StringSplitOptions.None);
                    // A non-numeric second field makes the ID parse fail, and the FormatException
                    // is rebuilt below with that line.
                    if ((parts.Length == 3) && (DdriveCodec.ParseUInt32(parts[1]) == (UInt32)xcnt))
                    {
                        flagEnd = true;
                        resp = parts[2];
                    }

                    while (!flagEnd)
                    {
                        // Follow-up reads use ResponseTimeout, not the longer exchange budget.
                        query = ReceiveLine(Endstring, ResponseTimeout);
                        if (query.Length == 0) { break; }
                        parts = query.Split(new string[] { "," }, StringSplitOptions.None);
                        // Lines not carrying this controller's ID are consumed and dropped, not
                        // handed to ParseReport.
                        if (parts.Length == 3 && DdriveCodec.ParseUInt32(parts[1]) == (UInt32)xcnt)
                        {
                            flagEnd = true;
                            resp = parts[2];
                        }

                    }
                    if (!resp.Equals(string.Empty))
                    {
                        if (resp.EndsWith(Endstring))
                        { resp = resp.Substring(0, resp.Length - 2); }
                        if (resp.EndsWith("\r"))
                        { resp = resp.Substring(0, resp.Length - 1); }
                        // Only the value of the matching line is parsed; an empty value leaves the
                        // result at 0.
                        value = DdriveCodec.ParseUInt32(resp);
                    }
                }
            }
            catch (FormatException ex)
            {
                throw BuildFormatException(query, ex);
            }
            return value;
        }

        /// <summary>
        /// Query a global device setting as string.
        /// </summary>
        /// <param name="id">the parameter's prefix such as umess</param>
        /// <returns>the value that is returned by the instrument</returns>
        protected string QueryString(string id)
        {
            string resp;
            string value = "";

            String parameters = id + Endstring;
            resp = SendCommandRecieveResponse(parameters, false);

            String[] parts = resp.Split(new string[] { "," }, StringSplitOptions.None);
            // Expects "id,value"; a value containing a comma, or any other shape, returns an empty
            // string.
            if (parts.Length == 2)
            {
                value = parts[1];
            }

            // Trims a trailing CRLF, though the exchange has normally removed it already.
            if (value.EndsWith(Endstring))
            {
                value = value.Substring(0, value.Length - 2);
            }

            return value;
        }

        protected void QueryLimitFloat32(string id, byte index, out float lowLimit, out float upperLimit)
        {
            lowLimit = 0;
            upperLimit = 0;

            // Sends "id,<index>\r\n" and expects "id,index,low,high".
            string ending = "," + DdriveCodec.BuildUInt8(index) + Endstring;
            string parameters = id + ending;
            string resp = SendCommandRecieveResponse(parameters, false);

            String[] parts = resp.Split(new string[] { "," }, StringSplitOptions.None);
            try
            {
                // Any reply without four fields leaves both limits at 0; the echoed index is not
                // compared with the requested one.
                if (parts.Length == 4)
                {
                    lowLimit = DdriveCodec.ParseFloat32(parts[2]);
                    upperLimit = DdriveCodec.ParseFloat32(parts[3]);
                }
            }
            catch (FormatException ex)
            {
                throw BuildFormatException(resp, ex);
            }
        }

        /// <summary>
        /// Reboots the DdrivePro device.
        /// </summary>
        public void Reboot()
        {
            string send = "reboot" + Endstring;
            // Command mode: waits for the echoed key and then for an OK or an empty line; the
            // reply itself is not used.
            SendCommandRecieveResponse(send, true);
        }

        /// <summary>
        /// Resets the DdrivePro device.
        /// </summary>
        public void Reset()
        {
            string send = "cinit" + Endstring;
            // Sends "cinit" in command mode; the result is not inspected.
            SendCommandRecieveResponse(send, true);
        }

        public string SendCommand(string command)
        {
            // Raw command with Endstring appended; nothing is checked before sending.
            SendLine(command + Endstring);

            string line = "";
            string result = "";
            StringBuilder builder = new StringBuilder();


            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            do
            {
                // Each read waits up to ProResponseTimeout, and the total budget is only checked
                // between reads.
                line = ReceiveLine(Endstring, ProResponseTimeout);
                if (line != string.Empty)
                {
                    // Lines are appended as received, so the result keeps any terminators that
                    // ReceiveLine returns and ends with the OK line when one came.
                    builder.Append(line);
                    result = builder.ToString();

                    if (TryMatchCommandOK(line))
                    { return result; }
                }
            } while (stopWatch.ElapsedMilliseconds < ProComanndRecieveTimeout);

            // On timeout whatever was collected is returned, which may be empty.
            return result; 
        }

        protected string SendCommandRecieveResponse(string command, bool cmd)
        {
            string str;
            string answer;
            // Shared budget of 20 reads: each empty read while waiting for the reply, and each
            // read while draining to an OK line, takes one, and the exchange gives up at zero.
            short noanswer = 20;

            // The echo key is the text before the first comma, with a trailing CRLF removed when
            // there is no comma: "status\r\n" gives "status" and "umess,2\r\n" gives "umess".
            string[] parts = command.Split(new string[] { "," }, StringSplitOptions.None);
            if (parts[0].EndsWith("\r\n"))
            {
                parts[0] = parts[0].Substring(0, parts[0].Length - 2);

            }

            SendLine(command);

            Stopwatch stopWatch = new Stopwatch();
            // The overall limit ProComanndRecieveTimeout is checked after each loop pass, so one
            // slow read can overrun it.
            stopWatch.Start();

            do
            {
                str = ReceiveLine(Endstring, ProResponseTimeout);
                // An empty line is treated as nothing received and only uses up the budget.
                if (str.Equals(string.Empty))
                {
                    noanswer--;
                    if (noanswer == 0)
                    {
                        break;
                    }
                    continue;
                }

                // Both terminator forms are trimmed before matching, so the key comparison sees
                // clean fields.
                if (str.EndsWith("\r\n"))
                {
                    str = str.Substring(0, str.Length - 2);
                }
                if (str.EndsWith("\r"))
                {
                    str = str.Substring(0, str.Length - 1);
                }

                string[] resp = str.Split(new string[] { "," }, StringSplitOptions.None);
                // The first field must equal the command's key exactly for the line to count as
                // the reply.
                if (parts[0].Equals(resp[0]))
                {
                    // Query mode returns the reply line itself.
                    if (!cmd)
                    {
                        // With OK messages on for this port, lines are read until an OK line or
                        // until the budget runs out; lines read here are not parsed as reports.
                        if (_S_OKCmd[_ConnType])
                        {
                            do
                            {
                                answer = ReceiveLine(Endstring, ResponseTimeout);
                                noanswer--;
                            } while ((noanswer != 0) && (!TryMatchCommandOK(answer)));
                        }

                        // Returns the trimmed reply, for example "umess,2,1.5", which callers then
                        // split on commas.
                        return str;
                    }
                    else
                    {
                        // Command mode reads one more line: OK or nothing ends the exchange. Any
                        // other line is consumed without parsing and the loop keeps reading.
                        answer = ReceiveLine(Endstring, ResponseTimeout);
                        if (answer.EndsWith("\r\n"))
                        {
                            answer = answer.Substring(0, answer.Length - 2);
                        }
                        if (answer.Equals("OK"))
                        {
                            return str;
                        }
                        else if (answer == string.Empty)
                        {
                            return str;
                        }
                    }
                }
                else if (TryMatchCommandOK(str))
                {
                    // A bare OK without an echo ends a command-mode exchange with an empty result;
                    // in query mode it is skipped.
                    if (cmd == true)
                    {
                        str = "";
                        return str;
                    }
                }
                else if (str == string.Empty)
                {
                    str = "";
                    return str;
                }
                else
                {
                    // Any other line is a report; ParseReport may throw, for example
                    // DdriveProCommandErrorException for a known command error code.
                    ParseReport(str);

                    // After a "cerror" line, if the cached main command error word has the channel
                    // bit set, the unit named in the command is reported as not present.
                    if (resp[0].Equals("cerror") && (Convert.ToInt16(_CErrorMain) & Convert.ToInt16(DdriveProCommandErrorBits.channel)) == Convert.ToInt16(DdriveProCommandErrorBits.channel))
                    {
                        // For the command "umess,2\r\n" the second field "2\r\n" becomes "2" and
                        // is parsed as the unit number.
                        if (parts[1].EndsWith("\r\n"))
                        { parts[1] = parts[1].Substring(0, 1); }
                        byte unit = DdriveCodec.ParseUInt8(parts[1]);
                        throw new DdriveUnitNotPresentException(unit);
                    }
                }


            } while (stopWatch.ElapsedMilliseconds < ProComanndRecieveTimeout);
            // An empty result means the time or read budget ran out without a matching line.
            str = "";
            return str;


        }

        #region Set main controller values

        /// <summary>
        /// Whether to execute automatically formatting after system start.
        /// </summary>
        /// <param name="slot">the actuator's number</param>
        /// <param name="fenable">flag, whether automatically formatting after system start is executed</param>
        public void SetActuatorFormattingOnStartUp(byte slot, bool fenable)
        {
            if (isDeviceReady)
            {
                // Sends "fenable,<slot>,<flag>" through ChangeString, so OK handling follows the
                // current port's flags.
                ChangeChannelBoolean("fenable", slot, fenable);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetArbitraryReadIndex(int index)
        {


            // The index is written with int.ToString(), and no range check is made.
            string send = "garbidx," + index.ToString() + Endstring;
            // Same two-way branch as ChangeString, but terminated with Endstring instead of a lone
            // carriage return.
            if (_S_OKCmd[_ConnType])
            { SendCommandRecieveResponse(send, true); }
            else
            {
                SendLine(send);
                // One line is read only when command error reporting is on for this port; a known
                // command error code in it throws.
                if (_S_CommandError[_ConnType])//if CMD ERROR
                { TryAutomaticResponse(); }
            }
        }

        /// <summary>
        /// Sets parameters of the specified arbitrary generator function.
        /// </summary>
        /// <param name="slot">the channel's number</param>
        /// <param name="gsarb">the starting value of the desired motion</param>
        /// <param name="gearb">the final value of the desired motion</param>
        /// <param name="gcarb">the number of generator  cycles</param>
        /// <param name="goarb">the final desired output position</param>
        /// <param name="gtarb">the duration of a vector entry  ms</param>
        public void SetArbitraryGeneratorParameters(byte slot, uint gsarb, uint gearb, uint gcarb, uint goarb, uint gtarb)
        {
            if (isDeviceReady)
            {

                // Five separate sends; an error on a later one leaves the earlier values already
                // applied on the device.
                ChangeChannelUInt32("gsarb", slot, gsarb);
                ChangeChannelUInt32("gearb", slot, gearb);
                ChangeChannelUInt32("gcarb", slot, gcarb);
                ChangeChannelUInt32("goarb", slot, goarb);
                ChangeChannelUInt32("gtarb", slot, gtarb);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetArbitraryLoadFile(string filename)
        {
            if (isDeviceReady)
            {
                // The file name is inserted as is, so a name containing a comma would split into
                // extra fields on the device.
                string send = "garbload," + filename + Endstring;
                if (_S_OKCmd[_ConnType])
                { SendCommandRecieveResponse(send, true); }
                else
                {
                    SendLine(send);
                    if (_S_CommandError[_ConnType])//if CMD ERROR
                    { TryAutomaticResponse(); }
                }
            }

            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetDatarecorderAutostart(bool recast)
        {
            if (isDeviceReady)
            {
                // Sent through the two-way branch with an Endstring terminator.
                string local = "recast," + DdriveCodec.BuildBoolean(recast) + Endstring;
                if (_S_OKCmd[_ConnType])
                { SendCommandRecieveResponse(local, true); }
                else
                {
                    SendLine(local);
                    if (_S_CommandError[_ConnType])//if CMD ERROR
                    { TryAutomaticResponse(); }
                }
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SeDatarecorderLength(byte ch, uint reclen)
        {

            if (isDeviceReady)
            {
                // Written through ChangeChannelUInt32, which checks the channel first.
                ChangeChannelUInt32("reclen", ch, reclen);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetDatarecorderReadIndex(uint ch1, uint ch2, uint ch3)
        {
            if (isDeviceReady)
            {
                // The unsigned indexes are concatenated as decimal text: "recrdidx3,a,b,c\r\n".
                string parameter = "recrdidx3," + ch1 + "," + ch2 + "," + ch3 + Endstring;
                if (_S_OKCmd[_ConnType])
                { SendCommandRecieveResponse(parameter, true); }
                else
                {
                    SendLine(parameter);
                    if (_S_CommandError[_ConnType])//if CMD ERROR
                    { TryAutomaticResponse(); }
                }
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }
        public void SetDatarecorderSource(DdriveProDatasource ch1, DdriveProDatasource ch2, DdriveProDatasource ch3)
        {
            if (isDeviceReady)
            {
                // Each enum value is cast to UInt32 and written as its decimal number, matching
                // what GetDatarecorderSource reads back.
                string parameter = "recsrc3," + (UInt32)ch1 + "," + (UInt32)ch2 + "," + (UInt32)ch3 + Endstring;
                if (_S_OKCmd[_ConnType])
                { SendCommandRecieveResponse(parameter, true); }
                else
                {
                    SendLine(parameter);
                    if (_S_CommandError[_ConnType])//if CMD ERROR
                    { TryAutomaticResponse(); }
                }
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetDatarecorderStride(uint recstr)
        {
            if (isDeviceReady)
            {

                // Written without a channel through ChangeString, so the line ends in a lone
                // carriage return.
                ChangeString("recstr", DdriveCodec.BuildUInt32(recstr));
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Sets the date and time.
        /// </summary>
        public void SetDatetime()
        {
            DateTime datetime = DateTime.Now;
            string datetime_cal;
            DdriveProConfigBits config;

            // Refreshes _Config because the timeformat bit decides between month-first and
            // day-first formatting.
            GetConfig(out config);

            if (((DdriveProConfigBits)_Config & DdriveProConfigBits.timeformat) != 0)
            {
                // In a custom format string '/' stands for the current culture's date separator,
                // so a culture that uses dots produces dots here.
                datetime_cal = string.Format("{0:MM/dd/yyyy,HH:mm:ss}", datetime);
                // Turns such dots back into slashes, so the US-style layout is sent whatever the
                // local culture.
                datetime_cal = datetime_cal.Replace('.', '/');
            }
            else
            {
                // Day-first with dots. The ':' time separator placeholder also follows the current
                // culture, which for common cultures is a colon.
                datetime_cal = string.Format("{0:dd.MM.yyyy,HH:mm:ss}", datetime);
            }

            string parameter = "datetime," + datetime_cal + Endstring;
            // Command mode; this can run from inside ParseReport when the device sends "!settime".
            SendCommandRecieveResponse(parameter, true);


        }

        /// <summary>
        /// Sets the date.
        /// </summary>
        /// <param name="day">the day</param>
        /// <param name="month">the month</param>
        /// <param name="year">the year</param>
        public void SetDate(int day, int month, int year)
        {
            // An invalid day, month or year makes the DateTime constructor throw
            // ArgumentOutOfRangeException before anything is sent.
            DateTime datetime = new DateTime(year, month, day);
            string date;
            CultureInfo provider;

            DdriveProConfigBits config;

            // The config is refreshed so the culture below matches the device's timeformat
            // setting.
            GetConfig(out config);

            if (((DdriveProConfigBits)_Config & DdriveProConfigBits.timeformat) != 0)
            { provider = new CultureInfo("en-US"); }
            else
            { provider = new CultureInfo("de-DE"); }
            // "d" is the short date pattern of the chosen culture, so the device receives the
            // layout it expects.
            date = datetime.ToString("d", provider);

            string parameter = "date," + date + Endstring;
            SendCommandRecieveResponse(parameter, true);
        }

        /// <summary>
        /// Sets the time.
        /// </summary>
        /// <param name="hours">the hours</param>
        /// <param name="minutes">the minutes</param>
        /// <param name="seconds">the seconds</param>
        public void SetTime(int hours, int minutes, int seconds)
        {
            // A fixed date of 1 January, year 1, only carries the time of day; it is never sent.
            int day = 1;
            int month = 1;
            int year = 1;
            // Hours, minutes or seconds out of range make the constructor throw before anything is
            // sent.
            DateTime datetime = new DateTime(year, month, day, hours, minutes, seconds);
            string time;
            CultureInfo provider;

            // German culture is used regardless of the timeformat bit, giving a 24-hour clock.
            provider = new CultureInfo("de-DE");
            // "T" is the long time pattern, which for de-DE is hours, minutes and seconds
            // separated by colons.
            time = datetime.ToString("T", provider);

            string parameter = "time," + time + Endstring;
            SendCommandRecieveResponse(parameter, true);
        }

        public void SetDeviceOnOff(bool onoff)
        {
            // Not guarded by isDeviceReady, so it can be sent while the device is not ready or in
            // standby.
            string send = "onoff," + DdriveCodec.BuildBoolean(onoff) + Endstring;
            if (_S_OKCmd[_ConnType])
            { SendCommandRecieveResponse(send, true); }
            else
            {
                SendLine(send);
                if (_S_CommandError[_ConnType])//if CMD ERROR
                { TryAutomaticResponse(); }
            }
        }

        public void SetCalenderSendTime(bool calsend)
        {
            // Command mode exchange; the flag is not cached locally.
            string send = "calsend," + DdriveCodec.BuildBoolean(calsend) + Endstring;
            SendCommandRecieveResponse(send, true);
        }

        public void SetCalenderRequestTime(bool calreq)
        {
            // Command mode exchange for the calendar request flag; the result is not inspected.
            string send = "calreq," + DdriveCodec.BuildBoolean(calreq) + Endstring;
            SendCommandRecieveResponse(send, true);
        }
        public void SetCalenderFormat(bool calfor)
        {
            // Command mode exchange for the calendar format flag; the result is not inspected.
            string send = "calfor," + DdriveCodec.BuildBoolean(calfor) + Endstring;
            SendCommandRecieveResponse(send, true);
        }

        public void SetClosedLoopControlled(byte slot, bool cl)
        {
            if (isDeviceReady)
            {
                // Channel flag sent through ChangeChannelBoolean, which checks the slot first.
                ChangeChannelBoolean("cl", slot, cl);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }
        public void SetScientificFormat(bool setg)
        {
            // Command mode exchange for the scientific format flag; the result is not inspected.
            string send = "setg," + DdriveCodec.BuildBoolean(setg) + Endstring;
            SendCommandRecieveResponse(send, true);
        }

        public void SetAutopowerOn(bool apon)
        {
            // Command mode exchange for the auto power on flag; the result is not inspected.
            string send = "apon," + DdriveCodec.BuildBoolean(apon) + Endstring;
            SendCommandRecieveResponse(send, true);
        }
        public void SetHexFormat(bool ssedh)
        {
            // Command mode exchange for the hex format flag; the result is not inspected.
            string send = "ssedh," + DdriveCodec.BuildBoolean(ssedh) + Endstring;
            SendCommandRecieveResponse(send, true);
        }

        public void SetIPAddress(string ipaddr)
        {
            // The address text is sent as given; SetTCPConfig, by contrast, parses it with
            // IPAddress.Parse first.
            string send = "ipaddr," + ipaddr + Endstring;
            string query = SendCommandRecieveResponse(send, true);
            if (query.Equals(string.Empty))
            {
                if (TryMatchCommandOK(query))
                { return; }
                else if (TryMatchCommandError(query))
                {
                    throw new Exception("CommandError. Check the string.");
                }
            }
        }

        public void SetSoftstart(bool fready)
        {
            string send = "fready," + DdriveCodec.BuildBoolean(fready) + Endstring;
            SendCommandRecieveResponse(send, true);
        }
        public void SetAutomeasure(byte slot, bool dprp)
        {

            // Uses its own accepted range of 0 to 3 instead of CheckSlot, so channel 0 is accepted
            // here regardless of the slot limits.
            if (slot >= 0 & slot <= 3)
            {
                string send = "dprp," + DdriveCodec.BuildUInt8(slot) + "," + DdriveCodec.BuildBoolean(dprp) + Endstring;
                SendCommandRecieveResponse(send, true);
            }
            else { throw new ArgumentOutOfRangeException("slot"); }
        }

        public void SetAutomeasureTime(uint mtime)
        {
            // Values below 50 raise ArgumentOutOfRangeException without sending.
            if (mtime >= 50)
            {
                string send = "mtime," + DdriveCodec.BuildUInt32(mtime) + Endstring;
                SendCommandRecieveResponse(send, true);
            }
            else { throw new ArgumentOutOfRangeException("mtime"); }
        }

        public void SetCommandError(bool cmderror)
        {
            // Changes only the local flag for the current port; nothing is sent, so the device's
            // own setting may differ.
            _S_CommandError[_ConnType] = cmderror;
        }

        public void SetError(bool error)
        {
            // Local flag only, like SetCommandError.
            _S_Error[_ConnType] = error;
        }

        public void SetFilterParameters(byte slot, float notchf, float notchb, float lpf)
        {
            // All three values are range-checked against DdriveProCodec.FilterMin and FilterMax
            // before readiness, so out-of-range arguments fail even on a ready device without
            // sending anything.
            if (notchf < DdriveProCodec.FilterMin || DdriveProCodec.FilterMax < notchf)
            {
                throw new ArgumentOutOfRangeException("notchf");
            }

            if (notchb < DdriveProCodec.FilterMin || DdriveProCodec.FilterMax < notchb)
            {
                throw new ArgumentOutOfRangeException("notchb");
            }

            if (lpf < DdriveProCodec.FilterMin || DdriveProCodec.FilterMax < lpf)
            {
                throw new ArgumentOutOfRangeException("lpf");
            }


            if (isDeviceReady)
            {
                // Three separate sends; if a later one fails, the earlier filter values are
                // already applied.
                ChangeChannelFloat32("notchf", slot, notchf);
                ChangeChannelFloat32("notchb", slot, notchb);
                ChangeChannelFloat32("lpf", slot, lpf);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetFilters(byte slot, DdriveFilters filters)
        {
            // Each filter is on exactly when its flag is present in the combined value.
            bool notch = (filters & DdriveFilters.Notch) != 0;
            bool lowpass = (filters & DdriveFilters.LowPass) != 0;


            if (isDeviceReady)
            {
                // Both switches are always sent, so a filter missing from the flags is turned off.
                ChangeChannelBoolean("notchon", slot, notch);
                ChangeChannelBoolean("lpon", slot, lowpass);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetFilterStandard(byte slot)
        {
            if (isDeviceReady)
            {
                // Sends "sstd,<slot>" without CheckSlot, so the slot range is left to the device.
                ChangeString("sstd", DdriveCodec.BuildUInt8(slot));
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetGenerator(byte slot, DdriveGenerator gfkt)
        {
            // Keeps only the low byte of the enum's underlying value: a value of 258 would be sent
            // as 2.
            byte atemp1 = (byte)(0xFF & (int)gfkt);

            if (isDeviceReady)
            {
                // Slot checking happens inside ChangeChannelString.
                ChangeChannelUInt8("gfkt", slot, atemp1);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetNoiseGeneratorParameters(byte slot, float ganoi, float gonoi)
        {

            if (isDeviceReady)
            {
                // Two sends: gain first, then offset.
                ChangeChannelFloat32("ganoi", slot, ganoi);
                ChangeChannelFloat32("gonoi", slot, gonoi);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }

        }

        public void SetPid(byte slot, float kp, float ki, float kd)
        {

            if (isDeviceReady)
            {
                // Three separate sends; the gains are applied one at a time.
                ChangeChannelFloat32("kp", slot, kp);
                ChangeChannelFloat32("ki", slot, ki);
                ChangeChannelFloat32("kd", slot, kd);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetDesiredOutput(byte slot, float set)
        {
            if (isDeviceReady)
            {
                // Writes the "set" id; GetDesiredOutput reads "mess".
                ChangeChannelFloat32("set", slot, set);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }


        public void SetModulating(byte slot, bool modon)
        {

            if (isDeviceReady)
            {
                // Modulation switch per channel, sent as a boolean.
                ChangeChannelBoolean("modon", slot, modon);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetMonitorSource(byte slot, DdriveProMonitorSource monsrc)
        {

            if (isDeviceReady)
            {
                // Low byte of the enum value, the same masking as SetGenerator.
                byte atemp2 = (byte)(0xFF & (int)monsrc);
                ChangeChannelUInt8("monsrc", slot, atemp2);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetMove(byte slot, float mov)
        {

            if (isDeviceReady)
            {
                // Float move value per channel through ChangeChannelFloat32.
                ChangeChannelFloat32("mov", slot, mov);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Sets flag for command error reporting each Portcom.
        /// </summary>
        /// <param name="rs232">flag for activating on rs232 port</param>
        /// <param name="usb">flag for activating on usb port</param>
        /// <param name="tcp">flag for activating tcp port</param>
        public void SetPropCommandError(bool rs232, bool usb, bool tcp)
        {
            // Sends the three port flags in RS-232, USB, TCP order as "s_cmderr,a,b,c\r\n".
            string send = "s_cmderr," + DdriveCodec.BuildBoolean(rs232) + "," + DdriveCodec.BuildBoolean(usb) + "," + DdriveCodec.BuildBoolean(tcp) + Endstring;
            SendCommandRecieveResponse(send, true);

            // The cache is updated after the exchange whatever the reply was; if ParseReport
            // throws during the exchange, this point is not reached and the cache keeps its old
            // values.
            _S_CommandError[0] = rs232;
            _S_CommandError[1] = usb;
            _S_CommandError[2] = tcp;
        }

        /// <summary>
        /// Sets flag for error reporting each Portcom.
        /// </summary>
        /// <param name="rs232">flag for activating error reporting on rs232 port</param>
        /// <param name="usb">flag for activating error reporting on usb port</param>
        /// <param name="tcp">flag for activating error reporting on tcp port</param>       
        public void SetPropError(bool rs232, bool usb, bool tcp)
        {
            // Same layout as SetPropCommandError with the s_error key.
            string send = "s_error," + DdriveCodec.BuildBoolean(rs232) + "," + DdriveCodec.BuildBoolean(usb) + "," + DdriveCodec.BuildBoolean(tcp) + Endstring;
            SendCommandRecieveResponse(send, true);

            _S_Error[0] = rs232;
            _S_Error[1] = usb;
            _S_Error[2] = tcp;
        }

        /// <summary>
        /// Sets the prompt their current status for rs232, usb and tcp.
        /// </summary>
        /// <param name="rs232">rs232 prompt flag</param>
        /// <param name="usb">usb prompt flag</param>
        /// <param name="tcp">tcp prompt flag</param>
        public void SetPropPrompt(bool rs232, bool usb, bool tcp)
        {
            string send = "s_prompt," + DdriveCodec.BuildBoolean(rs232) + "," + DdriveCodec.BuildBoolean(usb) + "," + DdriveCodec.BuildBoolean(tcp) + Endstring;
            // Unlike the other SetProp methods this uses query mode, so it waits for the echoed
            // "s_prompt" line and drains to OK only when OK messages are on.
            SendCommandRecieveResponse(send, false);

            _S_Prompt[0] = rs232;
            _S_Prompt[1] = usb;
            _S_Prompt[2] = tcp;
        }

        /// <summary>
        /// Sets the OK COMMAND Settings for rs232, usb and tcp.
        /// </summary>
        /// <param name="rs232">rs232  OK prompt flag</param>
        /// <param name="usb">usb  OK prompt flag</param>
        /// <param name="tcp">tcp  OK prompt flag</param>
        public void SetPropOKCommand(bool rs232, bool usb, bool tcp)
        {
            string send = "s_okmsg," + DdriveCodec.BuildBoolean(rs232) + "," + DdriveCodec.BuildBoolean(usb) + "," + DdriveCodec.BuildBoolean(tcp) + Endstring;
            // The exchange follows the old OK flag; the new values take effect for the next send.
            SendCommandRecieveResponse(send, true);
            _S_OKCmd[0] = rs232;
            _S_OKCmd[1] = usb;
            _S_OKCmd[2] = tcp;
        }

        /// <summary>
        /// Sets flag for status reporting for rs232, usb and tcp.
        /// </summary>
        /// <param name="rs232">rs232 status reporting flag</param>
        /// <param name="usb">usb status reporting flag</param>
        /// <param name="tcp">tcp status reporting flag</param>
        public void SetPropStatus(bool rs232, bool usb, bool tcp)
        {
            string send = "s_status," + DdriveCodec.BuildBoolean(rs232) + "," + DdriveCodec.BuildBoolean(usb) + "," + DdriveCodec.BuildBoolean(tcp) + Endstring;
            // Command mode; the local flags are set after the exchange ends.
            SendCommandRecieveResponse(send, true);
            _S_Status[0] = rs232;
            _S_Status[1] = usb;
            _S_Status[2] = tcp;
        }
        /// <summary>
        /// Sets parameters of the specified rectangle generator function.
        /// </summary>
        /// <param name="slot">the channel's number</param>
        /// <param name="gfrec">the signal frequency</param>
        /// <param name="garec">the signal amplitude</param>
        /// <param name="gorec">the DC offset</param>
        /// <param name="gsrec">the duty cycle</param>
        /// <param name="grrec">the generator time unit</param>
        /// <param name="gcrec">the number of generator cycles</param>
        public void SetRectangleGeneratorParameters(byte slot, float gfrec, float garec, float gorec, float gsrec, float grrec, uint gcrec)
        {
            if (isDeviceReady)
            {
                // Six separate sends in this order, so a failure part way leaves the earlier
                // parameters applied.
                ChangeChannelFloat32("gfrec", slot, gfrec);
                ChangeChannelFloat32("garec", slot, garec);
                ChangeChannelFloat32("gorec", slot, gorec);
                ChangeChannelFloat32("gsrec", slot, gsrec);
                ChangeChannelFloat32("grrec", slot, grrec);
                ChangeChannelUInt32("gcrec", slot, gcrec);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetAutoRunGenerator(byte slot, bool garun)
        {
            if (isDeviceReady)
            {
                // Auto-run flag per channel, sent as a boolean.
                ChangeChannelBoolean("garun", slot, garun);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Starts and stops waveform generation.
        /// </summary>
        /// <param name="ch1">bool wheter channel 1 runs</param>
        /// <param name="ch2">bool wheter channel 2 runs</param>
        /// <param name="ch3">bool wheter channel 3 runs</param>
        public void SetRunGenerator(bool ch1, bool ch2, bool ch3)
        {
            // Builds "a,b,c" from the three booleans; ChangeString then sends "grun,a,b,c\r".
            string parameter = "" + DdriveCodec.BuildBoolean(ch1) + "," + DdriveCodec.BuildBoolean(ch2) + "," + DdriveCodec.BuildBoolean(ch3);

            if (isDeviceReady)
            {
                // No channel number is added; one line sets all three generators.
                ChangeString("grun", parameter);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetSetInit(byte slot, float sinit)
        {
            if (isDeviceReady)
            {
                // Initial set value per channel through ChangeChannelFloat32.
                ChangeChannelFloat32("sinit", slot, sinit);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Sets parameters of the sine generator function.
        /// </summary>
        /// <param name="slot">the channel's number</param>
        /// <param name="gfsin">the signal frequency</param>
        /// <param name="gasin">the signal amplitude</param>
        /// <param name="gosin">the DC offset</param>
        /// <param name="grsin">the generator time unit</param>
        /// <param name="gcsin">the number of generator cycles</param>
        public void SetSineGeneratorParameters(byte slot, float gfsin, float gasin, float gosin, float grsin, uint gcsin)
        {
            if (isDeviceReady)
            {
                // Five separate sends, ending with the cycle count as an unsigned integer.
                ChangeChannelFloat32("gfsin", slot, gfsin);
                ChangeChannelFloat32("gasin", slot, gasin);
                ChangeChannelFloat32("gosin", slot, gosin);
                ChangeChannelFloat32("grsin", slot, grsin);
                ChangeChannelUInt32("gcsin", slot, gcsin);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetSlewRate(byte slot, float sr)
        {
            if (isDeviceReady)
            {
                // Slew rate per channel through ChangeChannelFloat32.
                ChangeChannelFloat32("sr", slot, sr);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetSweepGeneratorParameters(byte slot, float gaswe, float goswe, float gtswe, float gsswe, float geswe, float gmswe, float gnswe, uint gcswe)
        {
            if (isDeviceReady)
            {
                // Eight separate sends; each one checks the slot again.
                ChangeChannelFloat32("gaswe", slot, gaswe);
                ChangeChannelFloat32("goswe", slot, goswe);
                ChangeChannelFloat32("gtswe", slot, gtswe);
                ChangeChannelFloat32("gsswe", slot, gsswe);
                ChangeChannelFloat32("geswe", slot, geswe);
                ChangeChannelFloat32("gmswe", slot, gmswe);
                ChangeChannelFloat32("gnswe", slot, gnswe);
                ChangeChannelUInt32("gcswe", slot, gcswe);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Sets ip addess, port and DHCP status
        /// </summary>
        /// <param name="ipaddr">the ip address</param>
        /// <param name="port">the port</param>
        /// <param name="subnet">the sub net mask</param>
        /// <param name="gw">the gate way address</param>
        /// <param name="hostname">the host name</param>
        /// <param name="dhcp">the DHCP status</param>
        public void SetTCPConfig(string ipaddr, UInt32 port, string subnet, string gw, string hostname, bool dhcp)
        {
            try
            {
                // IPAddress.Parse throws FormatException for text that is not an IP address, and
                // the value sent is the parsed address's normalized string.
                ChangeString("ipaddr", IPAddress.Parse(ipaddr).ToString());
                ChangeString("port", DdriveCodec.BuildUInt32(port));
                // The subnet and gateway are parsed only after the address and port have been
                // sent, so an invalid subnet leaves the address and port already changed.
                ChangeString("submask", IPAddress.Parse(subnet).ToString());
                ChangeString("gwaddr", IPAddress.Parse(gw).ToString());
                // The host name is sent without validation.
                ChangeString("hostname", hostname);
                // DHCP flag last, so address settings are sent before the mode changes.
                ChangeString("dhcp", DdriveCodec.BuildBoolean(dhcp));
            }
            catch (Exception ex)
            {
                throw (ex);
            }

        }

        /// <summary>
        /// Set the TRIANGE generator parameters.
        /// </summary>
        /// <param name="slot">the channel's number</param>
        /// <param name="gftri">the frequency</param>
        /// <param name="gatri">the signal amplitude</param>
        /// <param name="gotri">the DC offset</param>
        /// <param name="grtri">the generator time unit</param>
        /// <param name="gctri">the number of generator cycles</param>
        public void SetTriangleGeneratorParameters(byte slot, float gftri, float gatri, float gotri, float gstri, float grtri, uint gctri)
        {
            if (isDeviceReady)
            {
                // Six separate sends, with gstri sent before the time unit and the cycle count
                // last.
                ChangeChannelFloat32("gftri", slot, gftri);
                ChangeChannelFloat32("gatri", slot, gatri);
                ChangeChannelFloat32("gotri", slot, gotri);
                ChangeChannelFloat32("gstri", slot, gstri);
                ChangeChannelFloat32("grtri", slot, grtri);
                ChangeChannelUInt32("gctri", slot, gctri);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetTriggerEdges(byte slot, DdriveTriggerEdges trgedge)
        {
            // Low byte of the edge flags' underlying value.
            byte atemp1 = (byte)(0xFF & (int)trgedge);

            if (isDeviceReady)
            {
                ChangeChannelUInt8("trgedge", slot, atemp1);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetTriggerParameters(byte slot, float trgss, float trgse, float trgsi, int trglen)
        {

            if (isDeviceReady)
            {
                ChangeChannelFloat32("trgss", slot, trgss);
                ChangeChannelFloat32("trgse", slot, trgse);
                ChangeChannelFloat32("trgsi", slot, trgsi);
                // DdriveCodec.MicrosecondsToCycles converts the requested pulse length in
                // microseconds to the byte cycle count the device stores.
                byte time = DdriveCodec.MicrosecondsToCycles(trglen);
                // Sent after the three float parameters, as a channel byte.
                ChangeChannelUInt8("trglen", slot, time);
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Writes to vector buffer.
        /// </summary>
        /// <param name="slot">the vector's number</param>
        /// <param name="index">the buffer</param>
        /// <param name="value">the new value</param>
        /// <param name="duration">the new duration</param>
        private void SetVectorBuffer(byte slot, int index, float value, float duration)
        {
            if (isDeviceReady)
            {
                switch (slot)
                {
                    // Accepts only slots 0, 1 and 2, its own set instead of CheckSlot; other
                    // values throw ArgumentOutOfRangeException.
                    case 0x00:
                    case 0x01:
                    case 0x02:
                        // The index is written as a plain int; value and duration go through the
                        // float codec.
                        string send3 = "gvecbuf," + DdriveCodec.BuildUInt8(slot) + "," + index + "," + DdriveCodec.BuildFloat32(value) + "," + DdriveCodec.BuildFloat32(duration) + Endstring;
                        // Command mode for each buffer entry, so every write waits for its echo
                        // and OK.
                        SendCommandRecieveResponse(send3, true);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("slot");
                }
                return;
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        /// <summary>
        /// Set the new agmnetation of the vector generator.
        /// </summary>
        /// <param name="slot">the vector's number</param>
        /// <param name="gcvec">the number of gen. cycles of a vector buffer</param>
        public void SetVectorGeneratorParameters(byte slot, uint gcvec)
        {
            if (isDeviceReady)
            {
                // Cycle count per vector slot through ChangeChannelUInt32.
                ChangeChannelUInt32("gcvec", slot, gcvec);
                return;

            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void SetVectorLoadFile(byte slot, string filename)
        {
            // The slot is checked before readiness, so a bad slot fails first.
            CheckSlot(slot);
            if (isDeviceReady)
            {
                // The file name is inserted as given after the slot.
                string send = "gvecload," + DdriveCodec.BuildUInt8(slot) + "," + filename + Endstring;
                if (_S_OKCmd[_ConnType])
                { SendCommandRecieveResponse(send, true); }
                else
                {
                    SendLine(send);
                    if (_S_CommandError[_ConnType])//if CMD ERROR
                    { TryAutomaticResponse(); }
                }
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void StartDatarecorder()
        {
            if (isDeviceReady)
            {
                // Command mode; the result is not inspected.
                SendCommandRecieveResponse("recstart" + Endstring, true);
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }

        public void StopDatarecorder()
        {
            if (isDeviceReady)
            {
                // Command mode; the result is not inspected.
                SendCommandRecieveResponse("recend" + Endstring, true);
            }
            else
            {
                throw new InvalidOperationException("Device is in not ready or in standby.");
            }
        }
        #endregion Set main controller values

        #region Matching commands

        protected bool TryMatchCommandOK(string response)
        {
            bool result = false;
            // A null response is not an OK and causes no error.
            if (response != null)
            {
                // Only a trailing CRLF is removed, so "OK\r" would not match; callers strip a lone
                // carriage return first where lines may end that way.
                if (response.EndsWith(Endstring))
                {
                    response = response.Substring(0, response.Length - 2);
                }
                string[] parts = response.Split(new string[] { "," }, StringSplitOptions.None);
                // Only a single-field line equal to "OK" counts.
                if (parts.Length == 1)
                {
                    result = parts[0].Equals("OK");
                }
            }
            return result;
        }

        protected bool TryMatchCommandError(string response)
        {
            bool result = false;
            if (response != null)
            {
                if (response.EndsWith(Endstring))
                {
                    response = response.Substring(0, response.Length - 2);
                }
                string[] parts = response.Split(new string[] { "," }, StringSplitOptions.None);
                // A "cerror" line with three or four fields, the forms that carry a controller ID,
                // counts as a command error.
                if (parts.Length == 3 | parts.Length == 4)
                {
                    result = parts[0].Equals("cerror");
                }
            }
            return result;
        }

        protected bool TryMatchError(string response)
        {
            bool result = false;
            if (response != null)
            {
                if (response.EndsWith(Endstring))
                {
                    response = response.Substring(0, response.Length - 2);
                }
                string[] parts = response.Split(new string[] { "," }, StringSplitOptions.None);
                if (parts.Length == 3)
                {
                    // Only a three-field line with key "error" matches.
                    result = parts[0].Equals("error");
                }
            }
            return result;
        }

        #endregion Matching commands

        protected bool TryAutomaticResponse()
        {

            // Reads one line with ResponseTimeout; an empty line means nothing arrived and returns
            // false.
            string line = ReceiveLine(Endstring, ResponseTimeout);
            if (line == string.Empty)
            {
                return false;
            }
            // Hands the line to ParseReport, which may update caches or throw for a known command
            // error code.
            ParseReport(line);
            return true;
        }



        #region Public members

        public UInt32 DeviceStatus
        {
            // Raw cached device status, as last set by GetStatus or a status report.
            get { return _Status; }
        }

        public UInt16 DeviceConfig
        {
            // Raw cached device config, as last set by GetConfig.
            get { return _Config; }
        }

        public UInt32 DeviceCerror
        {
            // Last device-wide command error code from a two-field "cerror" report.
            get { return _CError; }
        }

        public DdriveProMainConfigBits MainConfig
        {
            // Main controller config from the cache; no request is sent.
            get { return (DdriveProMainConfigBits)_ConfigMain; }
        }

        public DdriveProMainStatusBits MainStatus
        {
            // Main controller status from the cache; the connect bits used by the chunk methods
            // come from here.
            get { return (DdriveProMainStatusBits)_StatusMain; }
        }

        public DdriveProMainErrorBits MainError
        {
            // Main controller error word from the cache, set only by GetErrors.
            get { return (DdriveProMainErrorBits)_ErrorMain; }
        }

        public DdriveProFrontStatusBits FrontStatus
        {
            // Front controller status from the cache.
            get { return (DdriveProFrontStatusBits)_StatusFront; }
        }

        public DdriveProPowerStatusBits PowerStatus
        {
            get {
            // Power controller status from the cache, refreshed by GetStatusChunk.
            return (DdriveProPowerStatusBits)_StatusPower; 
            }
        }

        #endregion Public members

        /// <summary>
        /// Each controller has a distinct single-bit value, sent as decimal text: Main 1, Power 2,
        /// Front 4, Display 8, Communication 16, DSP 32.
        /// </summary>
        protected enum DriveProController
        {
            Main = 0x01,
            Power = 0x02,
            Front = 0x04,
            Display = 0x08,
            Communication = 0x10,
            DSP = 0x20
        }

        protected const String Voltage = "volt";
        protected const String VoltageON = "vonoff";
        protected const String Limit = "limit";
        protected const String Service = "*SetA";
        /// <summary>
        /// Upper bound checked against len in GetDatarecorderReadChannel before the request is
        /// sent.
        /// </summary>
        public const int DatarecorderSize = 500000;
        public const int ArbitarySize = 1000002;
        public const int VectorSize = 1000;
    }
}
