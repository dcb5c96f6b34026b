/*
 * Drives a device over a SerialConnection with a text protocol in which each parameter has a short
 * identifier. Getters call QueryString, which sends the identifier and expects the echo
 * "id,value", then decode the value with DdriveCodec. Setters encode a value and pass it to
 * ChangeString or Change from DdriveCommon. Unsolicited lines arrive through ParseReport, which
 * turns error, measurement and status reports into OnUpdate callbacks for slot 0 and forwards
 * anything else as an unknown report. Multi-value getters and setters exchange one identifier at a
 * time in the order written, so a failure part way leaves earlier values already read or sent.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;

namespace Welreto.Protocols.Ddrive
{
   [ClassInterface(ClassInterfaceType.AutoDual)]
   [ComVisible(true)]
   public class Ddrive30Dv50 : DdriveCommon
   {
      /// <summary>
      /// Returned to DdriveCommon as the identification this driver expects from the device.
      /// </summary>
      public override string ExpectedIdentification
      {
         get { return "AP"; }
      }

      public void BreakActuatorFormatting()
      {
         Change("fbreak");
      }

      public void GetActuatorFormattingOnStartUp(out bool formattingOnStartUp)
      {
         formattingOnStartUp = QueryBoolean("fenable");
      }

      public void GetActuatorOperatingTime(out double days)
      {
         var minutes = QueryFloat32("rohm");
         // The device reports minutes, and dividing by 24 * 60 = 1440 gives days, so 2880 minutes
         // become 2.0 days.
         days        = minutes / (24f * 60);
      }

      public void GetClosedLoopControlled(out bool active)
      {
         DdriveStatusBits statusBits;

         GetStatusBits(out statusBits);
         // True only when every bit of the ClosedLoopControlled flag is set in the polled status
         // word.
         active = (DdriveStatusBits.ClosedLoopControlled == (DdriveStatusBits.ClosedLoopControlled & statusBits));
      }

      public void GetDspVersion(out int dspVersion)
      {
         dspVersion = QueryUInt16("rgver");
      }

      public void GetFanActive(out bool active)
      {
         DdriveStatusBits statusBits;

         GetStatusBits(out statusBits);
         // Unlike the closed-loop test, any set bit of FanActive counts as active.
         active = (0 != (statusBits & DdriveStatusBits.FanActive));
      }

      public void GetFilterParameters(out int notchFrequency, out int notchBandWidth, out int lowPassFrequency)
      {
         notchFrequency = QueryUInt16("notchf");
         notchBandWidth = QueryUInt16("notchb");
         lowPassFrequency = QueryUInt16("lpf");
      }

      public void GetFilters(out DdriveFilters filters)
      {
         // Two separate queries, notchon then lpon, are merged into flags, and both off yields
         // DdriveFilters.None.
         bool notchOn = QueryBoolean("notchon");
         bool lowPassOn = QueryBoolean("lpon");
         filters = DdriveFilters.None;
         if (notchOn) { filters |= DdriveFilters.Notch; }
         if (lowPassOn) { filters |= DdriveFilters.LowPass; }
      }

      public void GetGenerator(out DdriveGenerator generator)
      {
         // The device byte is cast straight to the enum, so a value with no named member comes
         // through unchanged; the monitor source, scan source and trigger edge getters work the
         // same way.
         generator = (DdriveGenerator)QueryUInt8("gfkt");
      }

      public void GetMeasuredValue(out float value)
      {
          value = QueryFloat32("mess");
      }

      public void GetModulating(out bool modulating)
      {
         modulating = QueryBoolean("modon");
      }

      public void GetMonitorSource(out DdriveMonitorSource source)
      {
         source = (DdriveMonitorSource)QueryUInt8("monsrc");
      }

      public void GetNoiseGeneratorParameters(out float amplitude, out float offset)
      {
         amplitude = QueryFloat32("ganoi");
         offset = QueryFloat32("gonoi");
      }

      public void GetPid(out float proportional, out float integral, out float derivative)
      {
         proportional = QueryFloat32("kp");
         integral = QueryFloat32("ki");
         derivative = QueryFloat32("kd");
      }

      public void GetRectangleGeneratorParameters(out float frequency, out float amplitude, out float offset, out float duty)
      {
         frequency = QueryFloat32("gfrec");
         amplitude = QueryFloat32("garec");
         offset = QueryFloat32("gorec");
         duty = QueryFloat32("gsrec");
      }

      public void GetScanning(out bool scanning)
      {
         scanning = QueryBoolean("ss");
      }

      public void GetScanSource(out DdriveScanSource source)
      {
         source = (DdriveScanSource)QueryUInt8("sct");
      }

      public void GetScientificGlobalFormat(out bool active)
      {
         active = QueryBoolean("setg");
      }

      public void GetScientificMeasurementFormat(out bool active)
      {
         active = QueryBoolean("setf");
      }

      public void GetSineGeneratorParameters(out float frequency, out float amplitude, out float offset)
      {
         frequency = QueryFloat32("gfsin");
         amplitude = QueryFloat32("gasin");
         offset = QueryFloat32("gosin");
      }

      public void GetSlewRate(out float slewRate)
      {
         slewRate = QueryFloat32("sr");
      }

      public void GetStatusBits(out DdriveStatusBits statusBits)
      {
         const int StandardBits = 0x10000;

         // Bit 16 is forced on above the 16-bit device word, so a reply of 0x0003 becomes 0x10003.
         // ParseReport applies the same mask to pushed stat reports, so both paths give equal
         // values.
         statusBits = (DdriveStatusBits)(StandardBits | QueryUInt16("stat"));
      }

      public void GetSweepGeneratorParameters(out float amplitude, out float offset, out float timeInSeconds)
      {
         amplitude = QueryFloat32("gaswe");
         offset = QueryFloat32("goswe");
         timeInSeconds = QueryFloat32("gtswe");
      }

      public void GetTemperature(out float temperature)
      {
         temperature = QueryFloat32("ktemp");
      }

      public void GetTriangleGeneratorParameters(out float frequency, out float amplitude, out float offset, out float duty)
      {
         frequency = QueryFloat32("gftri");
         amplitude = QueryFloat32("gatri");
         offset = QueryFloat32("gotri");
         duty = QueryFloat32("gstri");
      }

      public void GetTriggerEdges(out DdriveTriggerEdges edges)
      {
         edges = (DdriveTriggerEdges)QueryUInt8("trgedge");
      }

      public void GetTriggerParameters(out float startPosition, out float endPosition, out float interval, out int lengthInMicroseconds)
      {
         startPosition = QueryFloat32("trgss");
         endPosition = QueryFloat32("trgse");
         interval = QueryFloat32("trgsi");
         var cycleLength = QueryUInt8("trglen");
         // The device stores the trigger length as an 8-bit cycle count, and DdriveCodec turns it
         // into microseconds, the reverse of the conversion in SetTriggerParameters.
         lengthInMicroseconds = DdriveCodec.CyclesToMicroseconds(cycleLength);
      }

      public override void Purge()
      {
         Connection.DiscardOutputBuffer();
         Connection.DiscardInputBuffer();
         // An empty command is sent and input is read up to the XOn byte, allowing both the
         // command-start and the response timeouts, so the next exchange begins after that byte.
         Connection.Write(DdriveCodec.BuildCommand(string.Empty));
         var timeout = DdriveCommon.CommandResponseTimeout + DdriveCommon.CommandStartTimeout;
         ReceiveUntil(DdriveCodec.XOnByte, timeout);
      }

      public void SetActuatorFormattingOnStartUp(bool formattingOnStartUp)
      {
         ChangeBoolean("fenable", formattingOnStartUp);
      }

      public void SetClosedLoopControlled(bool active)
      {
         ChangeBoolean("cl", active);
      }

      public void SetDesiredOutput(float output)
      {
         ChangeFloat32("set", output);
      }

      public void SetFanActive(bool active)
      {
         ChangeBoolean("fan", active);
      }

      public void SetFilterParameters(int notchFrequency, int notchBandWidth, int lowPassFrequency)
      {
         // All three values are checked against 0..65535 before any is sent, so an out-of-range
         // argument such as 70000 throws without changing the device.
         if ((notchFrequency < 0) || (notchFrequency > 65535)) throw new ArgumentOutOfRangeException("notchFrequency");
         var newNotchFrequency = (UInt16)notchFrequency;
         if ((notchBandWidth < 0) || (notchBandWidth > 65535)) throw new ArgumentOutOfRangeException("notchBandWidth");
         var newNotchBandWidth = (UInt16)notchBandWidth;
         if ((lowPassFrequency < 0) || (lowPassFrequency > 65535)) throw new ArgumentOutOfRangeException("lowPassFrequency");
         var newLowPassFrequency = (UInt16)lowPassFrequency;
         ChangeUInt16("notchf", newNotchFrequency);
         ChangeUInt16("notchb", newNotchBandWidth);
         ChangeUInt16("lpf", newLowPassFrequency);
      }

      public void SetFilters(DdriveFilters filters)
      {
         // Both flags are always written, so passing None switches both filters off.
         bool notchOn = (filters & DdriveFilters.Notch) != 0;
         bool lowPassOn = (filters & DdriveFilters.LowPass) != 0;
         ChangeBoolean("notchon", notchOn);
         ChangeBoolean("lpon", lowPassOn);
      }

      public void SetGenerator(DdriveGenerator generator)
      {
         // Only the low byte of the enum value is sent, so 0x105 would go out as 0x05; the monitor
         // source, scan source and trigger edge setters mask the same way.
         var newGenerator = (byte)((int)generator & 0xff);
         ChangeUInt8("gfkt", newGenerator);
      }

      public void SetModulating(bool modulating)
      {
         ChangeBoolean("modon", modulating);
      }

      public void SetMonitorSource(DdriveMonitorSource source)
      {
         var newSource = (byte)((int)source & 0xff);
         ChangeUInt8("monsrc", newSource);
      }

      public void SetNoiseGeneratorParameters(float amplitude, float offset)
      {
         ChangeFloat32("ganoi", amplitude);
         ChangeFloat32("gonoi", offset);
      }

      public void SetPid(float proportional, float integral, float derivative)
      {
         ChangeFloat32("kp", proportional);
         ChangeFloat32("ki", integral);
         ChangeFloat32("kd", derivative);
      }

      public void SetPidToDefaults()
      {
         // Change receives an explicit 1500 ms timeout for this command.
         var timeout = TimeSpan.FromMilliseconds(1500);
         Change("sstd", timeout);
      }

      public void SetRectangleGeneratorParameters(float frequency, float amplitude, float offset, float duty)
      {
         ChangeFloat32("gfrec", frequency);
         ChangeFloat32("garec", amplitude);
         ChangeFloat32("gorec", offset);
         ChangeFloat32("gsrec", duty);
      }

      public void SetScanning(bool scanning)
      {
         ChangeBoolean("ss", scanning);
      }

      public void SetScanSource(DdriveScanSource source)
      {
         var newSource = (byte)((int)source & 0xff);
         ChangeUInt8("sct", newSource);
      }

      public void SetScientificGlobalFormat(bool active)
      {
         ChangeBoolean("setg", active);
      }

      public void SetSineGeneratorParameters(float frequency, float amplitude, float offset)
      {
         ChangeFloat32("gfsin", frequency);
         ChangeFloat32("gasin", amplitude);
         ChangeFloat32("gosin", offset);
      }

      public void SetSlewRate(float slewRate)
      {
         ChangeFloat32("sr", slewRate);
      }

      public void SetSweepGeneratorParameters(float amplitude, float offset, float timeInSeconds)
      {
         ChangeFloat32("gaswe", amplitude);
         ChangeFloat32("goswe", offset);
         ChangeFloat32("gtswe", timeInSeconds);
      }

      public void SetTriangleGeneratorParameters(float frequency, float amplitude, float offset, float duty)
      {
         ChangeFloat32("gftri", frequency);
         ChangeFloat32("gatri", amplitude);
         ChangeFloat32("gotri", offset);
         ChangeFloat32("gstri", duty);
      }

      public void SetTriggerEdges(DdriveTriggerEdges mode)
      {
         var newMode = (byte)((int)mode & 0xff);
         ChangeUInt8("trgedge", newMode);
      }

      public void SetTriggerParameters(float startPosition, float endPosition, float interval, int lengthInMicroseconds)
      {
         ChangeFloat32("trgss", startPosition);
         ChangeFloat32("trgse", endPosition);
         ChangeFloat32("trgsi", interval);
         // Microseconds are converted to the 8-bit cycle count the device stores, mirroring
         // GetTriggerParameters.
         var cycleLength = DdriveCodec.MicrosecondsToCycles(lengthInMicroseconds);
         ChangeUInt8("trglen", cycleLength);
      }

      // Constructors

      protected internal Ddrive30Dv50(SerialConnection connection)
         : base(connection)
      {
      }

      // Methods

      protected void ChangeFloat32(string id, float value)
      {
         // Each typed change encodes the value as text with DdriveCodec and delegates to
         // ChangeString from DdriveCommon.
         ChangeString(id, DdriveCodec.BuildFloat32(value));
      }

      protected void ChangeUInt16(string id, ushort value)
      {
         ChangeString(id, DdriveCodec.BuildUInt16(value));
      }

      protected void ChangeUInt8(string id, byte value)
      {
         ChangeString(id, DdriveCodec.BuildUInt8(value));
      }

      protected override void ParseReport(string report)
      {
         // Reports are split on every comma, so only lines with exactly two fields are decoded. A
         // value that holds a comma, or a line with none, falls through to OnUpdateUnknownReport.
         var reportContent = report.Split(new string[] { "," }, StringSplitOptions.None);
         bool reportProcessed = false;
         if (reportContent.Length == 2)
         { // Set, Query, or Report

            try
            {
#pragma warning disable 219
               // The tag picks the handler, and any other two-field tag leaves reportProcessed
               // false.
               switch (reportContent[0])
               {
                  case "?ERR":
                     {
                        // The 16-bit error code is cast to DdriveErrors and reported for slot 0.
                        DdriveErrors error = (DdriveErrors)DdriveCodec.ParseUInt16(reportContent[1]);
                        reportProcessed = true;
                        OnUpdateError(0, error);
                     }
                     break;

                  case "mess":
                     {
                        float measurement = DdriveCodec.ParseFloat32(reportContent[1]);
                        reportProcessed = true;
                        OnUpdateCyclicMeasurement(0, measurement);
                     }
                     break;

                  case "stat":
                     {
                        const int StandardBits = 0x10000;

                        // Same bit-16 mask as GetStatusBits, so polled and pushed status values
                        // match.
                        DdriveStatusBits statusBits = (DdriveStatusBits)(StandardBits | DdriveCodec.ParseUInt16(reportContent[1]));
                        reportProcessed = true;
                        OnUpdateStatus(0, statusBits);
                     }
                     break;
               }
#pragma warning restore 219
            }
            catch (FormatException exception)
            {
               // A recognized tag whose value fails to parse is rethrown with the whole report
               // attached, not treated as unknown.
               throw BuildFormatException(report, exception);
            }
         }

         if (!reportProcessed)
         {
            OnUpdateUnknownReport(report);
         }
      }

      protected bool QueryBoolean(string id)
      {
         string response;
         // QueryString also hands back the raw response, so a parse failure can be reported with
         // the full text.
         var    content = QueryString(id, out response);

         try
         {
            return DdriveCodec.ParseBoolean(content);
         }
         catch (FormatException exception)
         {
            throw BuildFormatException(response, exception);
         }
      }

      protected float QueryFloat32(string id)
      {
         string response;
         var    content = QueryString(id, out response);

         try
         {
             return DdriveCodec.ParseFloat32(content);
         }
         catch (FormatException exception)
         {
            throw BuildFormatException(response, exception);
         }
      }

      protected string QueryString(string id, out string response)
      {
         // The base exchange returns the device's answer, which may be null and is checked below.
         response = SendReceiveReportsXOffResponseXOn(id);

         var content = string.Empty;
         bool responseOkay = false;
         if (response != null)
         {
            var contents = response.Split(new string[] { "," }, StringSplitOptions.None);
            if (contents.Length == 2)
            {
               // The first field must echo the queried identifier exactly, so a reply for another
               // identifier is rejected.
               if (id == contents[0])
               {
                  content = contents[1];
                  // A trailing carriage return is stripped, so "kp,<value>\r" yields "<value>".
                  if (content.EndsWith("\r")) content = content.Remove(content.Length - "\r".Length);
                  responseOkay = true;
               }
            }
         }
         // A null reply, a wrong field count and a mismatched identifier all end in this
         // exception.
         if (!responseOkay) throw BuildUnknownResponseException(response);

         return content;
      }

      /// <summary>
      /// Same pattern as QueryBoolean; only the parser differs.
      /// </summary>
      protected UInt16 QueryUInt16(string id)
      {
         string response;
         var    content = QueryString(id, out response);

         try
         {
            return DdriveCodec.ParseUInt16(content);
         }
         catch (FormatException exception)
         {
            throw BuildFormatException(response, exception);
         }
      }

      protected byte QueryUInt8(string id)
      {
         string response;
         var    content = QueryString(id, out response);

         try
         {
            return DdriveCodec.ParseUInt8(content);
         }
         catch (FormatException exception)
         {
            throw BuildFormatException(response, exception);
         }
      }
   }
}
