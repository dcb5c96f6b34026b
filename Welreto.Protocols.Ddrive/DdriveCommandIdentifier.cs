/*
 * Holds the Ddrive command and answer tokens as compile-time constants, so each token is spelled
 * once and shared by every use of its name; many tokens share prefixes with others.
 */
#region Using Directives

using System;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// <para>This class manages the constants used as identifier (special tokens)
    /// in commands and answers of the Ddrive.</para>
    /// </summary>
    internal static class DDriveCommandIdentifier
    {
        // ----------------------------------------------------------------

        #region String Constants

        public const string ActuatorFormatting = "fenable";
        public const string ActuatorOperatingTime = "rohm";
        public const string BreakActuatorFormatting = "fbreak";
        public const string ClosedLoopControl = "cl";
        /// <summary>
        /// CommandList is the single letter "s", a prefix of ScanState, SlewRate, Status,
        /// DesiredOutput and others, so a StartsWith test on it matches those tokens too; "ss" is
        /// likewise a prefix of "sstd".
        /// </summary>
        public const string CommandList = "s";
        public const string DerivativeParameter = "kd";
        public const string DesiredOutput = "set";
        public const string DspVersion = "rgver";
        /// <summary>
        /// Unlike the lowercase command tokens, this one is uppercase and starts with "?", so an
        /// ordinal comparison matches only this exact spelling.
        /// </summary>
        public const string Error = "?ERR";
        /// <summary>
        /// Same string as DDriveProCommandIdentifier.Generator.
        /// </summary>
        public const string Generator = "gfkt";
        public const string Identification = "";
        public const string IntegralParameter = "ki";
        public const string LowPassFilterActive = "lpon";
        public const string LowPassFilterFrequency = "lpf";
        public const string Measurement = "mess";
        public const string MeasurementFormat = "setf";
        /// <summary>
        /// The report switches come in on/off pairs that differ only in their last two letters,
        /// "on" versus "of": "dprpon"/"dprpof" for measurements and "dprson"/"dprsof" for status.
        /// </summary>
        public const string MeasurementReportOff = "dprpof";
        public const string MeasurementReportOn = "dprpon";
        public const string Modulation = "modon";
        public const string Monitor = "monsrc";
        /// <summary>
        /// Generator tokens join a parameter prefix ("ga" amplitude, "go" offset, "gf" frequency,
        /// "gs" duty cycle, "gt" time) to a waveform suffix ("noi", "rec", "sin", "swe", "tri");
        /// for example SineGeneratorFrequency is "gf" + "sin".
        /// </summary>
        public const string NoiseGeneratorAmplitude = "ganoi";
        public const string NoiseGeneratorOffset = "gonoi";
        public const string NotchFilterActive = "notchon";
        public const string NotchFilterBandWidth = "notchb";
        public const string NotchFilterFrequency = "notchf";
        public const string ProportionalParameter = "kp";
        public const string RectangleGeneratorAmplitude = "garec";
        public const string RectangleGeneratorDutyCycle = "gsrec";
        public const string RectangleGeneratorFrequency = "gfrec";
        public const string RectangleGeneratorOffset = "gorec";
        public const string ResetClosedLoopControlParameters = "sstd";
        public const string ScanKind = "sct";
        public const string ScanState = "ss";
        public const string SlewRate = "sr";
        public const string SineGeneratorAmplitude = "gasin";
        public const string SineGeneratorFrequency = "gfsin";
        public const string SineGeneratorOffset = "gosin";
        public const string Status = "stat";
        public const string StatusReportOff = "dprsof";
        public const string StatusReportOn = "dprson";
        public const string SweepGeneratorAmplitude = "gaswe";
        public const string SweepGeneratorOffset = "goswe";
        public const string SweepGeneratorTime = "gtswe";
        public const string Temperature = "ktemp";
        public const string TriangleGeneratorAmplitude = "gatri";
        public const string TriangleGeneratorDutyCycle = "gstri";
        public const string TriangleGeneratorFrequency = "gftri";
        public const string TriangleGeneratorOffset = "gotri";
        /// <summary>
        /// Trigger tokens all start with "trg"; start and end position differ only in the last
        /// letter, "trgss" versus "trgse".
        /// </summary>
        public const string TriggerEdge = "trgedge";
        public const string TriggerEndPosition = "trgse";
        public const string TriggerImpulseLength = "trglen";
        public const string TriggerInterval = "trgsi";
        public const string TriggerStartPosition = "trgss";

        #endregion String Constants

        // ----------------------------------------------------------------
    }
}
