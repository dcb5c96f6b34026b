/*
 * Names the text tokens for commands and answers of the Ddrive+ as constants, grouped by prefix:
 * "ac_" for actuator properties, "rec" for the data recorder, "s_" for send and prompt settings,
 * "cal" for the calendar, and "g" plus a parameter letter and waveform suffix for generator
 * settings. Several tokens end in "3" and otherwise equal a single-value token, such as "pos" and
 * "pos3". Some strings repeat across names or across the other identifier classes, so a string
 * alone does not always tell which name produced it.
 */
#region Using Directives

using System;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>This class manages the constants used as identifier (special tokens)
    /// in commands and answers of the Ddrive+.</para>
    /// </summary>
    internal static class DDriveProCommandIdentifier
    {
        /// <summary>
        /// ActuatorInit is "acinit" without the underscore, so a test for the "ac_" prefix does not
        /// match it.
        /// </summary>
        public const string ActuatorCoordinate              = "ac_coor";
        /// <summary>
        /// Limit tokens end in "mi" for minimum and "ma" for maximum, after "dcl" for closed loop
        /// or "dol" for open loop.
        /// </summary>
        public const string ActuatorCloseLoopLimitMin       = "ac_dclmi";
        public const string ActuatorCloseLoopLimitMax       = "ac_dclma";
        public const string ActuatorCloseLoopUnit           = "ac_ucl";
        public const string ActuatorDescription             = "ac_des";
        public const string ActuatorInit                    = "acinit";
        /// <summary>
        /// Softstart below has the same string "fready", so the two names cannot both be case
        /// labels in one switch, and an answer carrying this token cannot tell them apart.
        /// </summary>
        public const string ActuatorFormattingGlobal        = "fready";
        public const string ActuatorMeasuresystem           = "ac_meas";
        public const string ActuatorMode                    = "ac_mode";
        public const string ActuatorOpenLoopLimitMax        = "ac_dolma";
        public const string ActuatorOpenLoopLimitMin        = "ac_dolmi";
        public const string ActuatorOpenLoopUnit            = "ac_uol";
        public const string ActuatorSerialNumber            = "ac_serno";
        public const string ActuatorVoltage                 = "upa";
        /// <summary>
        /// Chunk and all-channel tokens are the single-value token plus "3": "upa3", "umess3",
        /// "mod3", "pos3", "gfkt3", "set3".
        /// </summary>
        public const string ActuatorVoltageChunk            = "upa3";
        /// <summary>
        /// Arbitrary generator tokens carry "arb"; start and end index differ only in the second
        /// letter, "gsarb" versus "gearb".
        /// </summary>
        public const string ArbitraryGeneratorIndex         = "garbidx";
        public const string ArbitraryGeneratorLoad          = "garbload";
        public const string ArbitraryGeneratorStartIndex    = "gsarb";
        public const string ArbitraryGeneratorEndIndex      = "gearb";
        public const string ArbitraryGeneratorNCycles       = "gcarb";
        public const string ArbitraryGeneratorSampleOffset  = "goarb";
        public const string ArbitraryGeneratorOutputDivisor = "gtarb";
        public const string ArbitraryGeneratorBuffer        = "garbuf";
        public const string ArbitraryGeneratorBufferFast    = "garbfast";
        /// <summary>
        /// "dprp" is the start of DDriveCommandIdentifier's "dprpon" and "dprpof", so a prefix test
        /// on it matches those too.
        /// </summary>
        public const string AutoMeasure                     = "dprp";
        public const string AutoPowerOn                     = "apon";
        public const string CalenderSendTime                = "calsend";
        public const string CalenderRequestTime             = "calreq";
        public const string CalenderFormat                  = "calfor";
        /// <summary>
        /// "error" (Error) is the end of "cerror", so EndsWith or Contains on "error" matches both.
        /// </summary>
        public const string CommandoError                   = "cerror";
        /// <summary>
        /// OK and ID are the only uppercase tokens here; an ordinal comparison does not match "ok"
        /// or "id".
        /// </summary>
        public const string CommandOK                       = "OK";
        public const string Configuration                   = "config";
        /// <summary>
        /// "datetime" contains both "date" and "time", so Contains tests on either also match it.
        /// </summary>
        public const string Date                            = "date";
        public const string DataRecorderAutoStart           = "recast";
        public const string DataRecorderEnd                 = "recend";
        public const string DataRecorderLength              = "reclen";
        public const string DataRecorderRead                = "recrd";
        /// <summary>
        /// These two end in "3" but have no base token in this class.
        /// </summary>
        public const string DataRecorderReadIndex           = "recrdidx3";
        public const string DataRecorderSource              = "recsrc3";
        public const string DataRecorderStart               = "recstart";
        public const string DataRecorderStride              = "recstr";
        public const string DataRecorderWriteIndex          = "recwridx";
        public const string DateTime                        = "datetime";
        public const string DeviceOnOff                     = "onoff";
        public const string DHCP                            = "dhcp";
        public const string Identification                  = "ID";
        public const string IPAdresse                       = "ipaddr";
        public const string IPPort                          = "port";
        public const string Error                           = "error";
        public const string GatewayAdresse                   = "gwaddr";
        /// <summary>
        /// Same string as DDriveCommandIdentifier.Generator.
        /// </summary>
        public const string Generator                       = "gfkt";
        public const string GeneratorAll                    = "gfkt3";
        public const string GeneratorAutoRun                = "garun";
        public const string GeneratorRun                    = "grun";
        public const string HexFormat                       = "ssedh";
        public const string Hostname                        = "hostname";
        public const string MacAdresse                      = "macaddr";
        /// <summary>
        /// The measurement tokens build on the "mess" stem of DDriveCommandIdentifier.Measurement:
        /// "mess3", "mess%", "umess", "umess3".
        /// </summary>
        public const string MesurementChunk                 = "mess3";
        public const string MesurementPercent               = "mess%";
        public const string MesurementVoltage               = "umess";
        public const string MesurementVoltageChunk          = "umess3";
        public const string Mesuretime                      = "mtime";
        public const string ModulationInput                 = "mod";
        public const string ModulationInputChunk            = "mod3";
        public const string Modus                           = "mode";
        public const string Move                            = "mov";
        public const string Percent                         = "percent";
        public const string Position                        = "pos";
        public const string PositionChunk                   = "pos3";
        /// <summary>
        /// Prompt and send settings share the "s_" prefix; the prompt tokens end in the interface:
        /// "rs2", "tcp", "usb".
        /// </summary>
        public const string PromptRS232                     = "s_rs2";
        public const string PromptTCP                       = "s_tcp";
        public const string PromptUSB                       = "s_usb";
        public const string Reboot                          = "reboot";
        /// <summary>
        /// "cinit", "sinit" and "acinit" all end in "init".
        /// </summary>
        public const string Reset                           = "cinit";
        /// <summary>
        /// Cycle-count tokens use the "gc" prefix and start-angle tokens "gr", followed by the
        /// waveform suffix, as in "gcrec" and "grrec".
        /// </summary>
        public const string RectangleGeneratorNCycles       = "gcrec";
        public const string RectangleGeneratorStartAngle    = "grrec";
        /// <summary>
        /// Same string "setg" as DDrive30Dv50CommandIdentifier.GlobalFormat.
        /// </summary>
        public const string ScientificFormat                = "setg";
        public const string Serialnumber                    = "serno";
        public const string SendCommandError                = "s_cmderr";
        public const string SendDeviceError                 = "s_deverr";
        public const string SendDeviceStatus                = "s_devstat";
        public const string SendError                       = "s_error";
        public const string SendPrompt                      = "s_prompt";
        public const string SendOKCommand                   = "s_okmsg";
        public const string SendStatus                      = "s_status";
        public const string SetInit                         = "sinit";
        /// <summary>
        /// The only token here that starts with a non-letter, "!".
        /// </summary>
        public const string SetTime                         = "!settime";
        /// <summary>
        /// "set" (DDriveCommandIdentifier.DesiredOutput) is the start of "set3", "setf" and "setg".
        /// </summary>
        public const string SetValueAll                     = "set3";
        public const string SineGeneratorNCycles            = "gcsin";
        public const string SineGeneratorStartAngle         = "grsin";
        public const string Softstart                       = "fready";
        /// <summary>
        /// DDriveCommandIdentifier.Status "stat" is a prefix of this "status".
        /// </summary>
        public const string Status                          = "status";
        public const string SubnetMask                      = "submask";
        /// <summary>
        /// Sweep start and end frequency use "gs" and "ge"; the marker pair uses "gm" and "gn".
        /// </summary>
        public const string SweepGeneratorStartFrequency    = "gsswe";
        public const string SweepGeneratorEndFrequency      = "geswe";
        public const string SweepGeneratorMarkerStartFrequency      = "gmswe";
        public const string SweepGeneratorMarkerEndFrequency      = "gnswe";
        public const string SweepGeneratorNCycles           = "gcswe";
        public const string Time                            = "time";
        public const string TriangleGeneratorNCycles        = "gctri";
        public const string TriangleGeneratorStartAngle     = "grtri";
        /// <summary>
        /// Vector generator tokens carry "vec".
        /// </summary>
        public const string VectorGeneratorAmplitude        = "gavec";
        public const string VectorGeneratorOffset           = "govec";
        public const string VectorGeneratorNCycles          = "gcvec";
        public const string VectorGeneratorLoad             = "gvecload";
        public const string VectorGeneratorBuffer           = "gvecbuf";
        public const string VerionsDate                     = "vdate";
        public const string Versionsnumber                  = "version";

    }
}
