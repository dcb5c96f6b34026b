using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Welreto.Protocols.Ddrive
{
  [ClassInterface(ClassInterfaceType.AutoDual)]
  [ComVisible(true)]
  public class Ddrive : DdriveCommon
  {
    /// <summary>
    /// Sent as a command by queryAmplifierVersion. ParseReport also accepts report lines whose
    /// first field equals this text even when they carry more than three comma-separated fields.
    /// </summary>
    private const string AmplifierVersion = "pres";
    /// <summary>
    /// ReadMemoryBlock sends this with no argument before the memory read. Its finally block sends
    /// it again with the argument 1.
    /// </summary>
    private const string ServiceMode = "*SetA";
    /// <summary>
    /// ReadMemoryBlock sends this with a slot and a position. ParseReport's default branch accepts
    /// any first field whose first four characters equal this text, so those lines do not raise
    /// OnUpdateUnknownReport.
    /// </summary>
    private const string ReadMemoryBlockCmd = "rdmb";

    public override string ExpectedIdentification
    {
      get
      {
        return "DSM";
      }
    }

    public
    void
    BreakActuatorFormatting(
      byte slot
    )
    {
      // Sends only the slot, checked to 0..5. Under XOffXOn any non-empty answer throws an
      // unknown-response exception.
      ChangeChannel("fbreak", slot, DdriveChannelChange.XOffXOn);
    }

    private
    bool
    CheckLine(
      string response,
      string id,
      byte slot
    )
    {
      // Returns true only for a line of exactly three comma fields whose first field equals id and
      // whose second parses to slot. For example, "?ERR,2,0" matches id "?ERR" and slot 2, and
      // "?ERR,3,0" does not.
      string[] values = response.Split(",".ToCharArray());
      if (values.Length == 3 && values[0] == id && DdriveCodec.ParseUInt8(values[1]) == slot)
        return true;

      // A non-matching, non-empty line is handed to ParseReport so that interleaved reports still
      // raise their events. Empty pieces, such as the one after a trailing \r, are dropped
      // silently.
      if (response != string.Empty)
        ParseReport(response);

      return false;
    }

    public
    void
    GetActuatorFormattingOnStartUp(
      byte slot,
      out bool formattingOnStartUp
    )
    {
      // With the unit-not-available spec, the reply "unit not available" becomes
      // DdriveUnitNotPresentException. Any other non-matching reply throws an unknown-response
      // exception.
      formattingOnStartUp = QueryChannelBoolean("fenable", slot, DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn);
    }

    public
    void
    GetActuatorOperatingTime(
      byte slot,
      out double days
    )
    {
      // The value arrives as a report after the handshake. A reply "actuator N not present" for
      // this slot throws DdriveUnitNotPresentException.
      double minutes = QueryChannelFloat32("rohm", slot, DdriveChannelQuery.XOffXOnValueOrXOffActuatorNotPresentXOn);
      // Divides by 1440 (60 × 24); for example, 2880 becomes 2.0 and 720 becomes 0.5.
      days = minutes / (60.0 * 24.0);
    }

    protected
    uint
    QueryChannelUInt32(
      string id,
      byte slot,
      DdriveChannelQuery spec
    )
    {
      string response;
      string value = QueryChannelString(id, slot, spec, out response);
      try
      {
        // Any parse failure is rethrown through BuildFormatException together with the whole raw
        // response, not only the extracted field.
        return DdriveCodec.ParseUInt32(value);
      }
      catch (FormatException e)
      {
        throw BuildFormatException(response, e);
      }
    }

    public
    void
    GetAmplifierVersion(
      byte slot,
      out int major,
      out int minor,
      out int build,
      out bool equipped
    )
    {
      major     = 0;
      minor     = 0;
      build     = 0;
      equipped  = false;
      // queryAmplifierVersion also sets all four outputs to zero and false before it parses, so a
      // slot whose line reports a flag other than 1 returns equipped false.
      queryAmplifierVersion(slot, out major, out minor, out build, out equipped);
    }

    protected
    void
    queryAmplifierVersion(
      byte slot,
      out int major,
      out int minor,
      out int build,
      out bool equipped
      )
    {
      // The reply is expected to hold one \r-terminated line per extended slot. The requested slot
      // only selects which line is parsed.
      string response      = SendReceiveReportsXOffResponseXOn(AmplifierVersion);
      major = 0;
      minor = 0;
      build = 0;
      equipped = false;
      bool success = false;
      // Extended slots run from 0 to 7. They cover the six channel slots checked by CheckSlot plus
      // slot 6, used by GetDisplayVersion, and slot 7, used by GetEdsVersion.
      CheckExtendedSlot(slot);

      // Eight \r-terminated lines split into nine pieces, the last being the empty text after the
      // final \r. lines[slot] is then the line for that slot.
      string[] lines = response.Split(new string[] { "\r" }, StringSplitOptions.None);
      if (lines.Length == 9)
      {
        // The line is split on both '.' and ','. For example, a line that splits into a, b, c, 1,
        // d, 2, 10, 305 gives equipped true and version 2.10.305. Field 3 must parse to 1 for
        // equipped.
        string[] values = lines[slot].Split(new string[] { ".", "," }, StringSplitOptions.None);
        if (values.Length == 8)
        {
          try
          {
            // Only the value 1 counts as equipped. Any other number that parses, such as 0 or 2,
            // gives false without an error.
            equipped      = 1      == DdriveCodec.ParseUInt8 (values[3]);
            major         = (int)  DdriveCodec.ParseUInt16(values[5]);
            minor         = (int)  DdriveCodec.ParseUInt16(values[6]);
            build         = (int)  DdriveCodec.ParseUInt16(values[7]);
            success = true;
          }

          catch (FormatException e)
          {
            // A field that does not parse throws a format exception. A reply with the wrong number
            // of lines or fields falls through to the unknown-response exception below instead.
            throw BuildFormatException(response, e);
          }
        }
      }

      if (!success)
        throw BuildUnknownResponseException(response);
    }

    public
    void
    GetEdsVersion(
          out int major,
          out int minor,
          out int build,
          out bool equipped
        )
    {
      // Slot 7 is passed to the extended-slot query, so this bypasses CheckSlot's 0..5 limit.
      queryAmplifierVersion(7, out major, out minor, out build, out equipped);
    }

    public
    void
    GetDisplayVersion(
          out int major,
          out int minor,
          out int build,
          out bool equipped
        )
    {
      // Slot 6 is passed to the extended-slot query.
      queryAmplifierVersion(6, out major, out minor, out build, out equipped);
    }


    protected
    bool
    ReadMemoryBlock(
      byte slot,
      byte position,
      out uint value
    )
    {
      // The result is true only when the slot reports equipped and the reply has the expected
      // four-piece shape. An unequipped slot returns false without entering service mode.
      bool success      = false;
      value             = 0;
      string response   = "";
      int useless;
      // The three numeric version outputs are all dumped into one variable. Only the equipped flag
      // is used, and it is stored in success.
      GetAmplifierVersion(slot, out useless, out useless, out useless, out success);
      if (success)
      {
        // The reply to entering service mode is discarded. Only the later memory read is parsed.
        SendReceiveReportsXOffResponseXOn(ServiceMode); //enter serviceMode
        // The finally block ensures the leave-service-mode command is sent even when a receive
        // times out or parsing throws.
        try
        {
          // The command is written directly rather than through a send-receive helper because its
          // reply is read in stages below. The text is "rdmb,<slot>,<position>" as built by
          // DdriveCodec.
          Connection.Write(DdriveCodec.BuildCommand(ReadMemoryBlockCmd + "," + DdriveCodec.BuildUInt8(slot) + "," + DdriveCodec.BuildUInt8(position)));

          TimeSpan timeout    = DdriveCommon.CommandStartTimeout;
          // This first read runs up to the XOff byte with the start timeout. Whatever arrives
          // before it is passed to ParseReportChunk so that pending reports still raise their
          // events.
          byte[] bytes        = ReceiveUntil(DdriveCodec.XOffByte, timeout);
          string echo         = DdriveCodec.TextEncoding.GetString(bytes);
          ParseReportChunk(echo);

          // Slot 7 answers up to the XOn byte. Every other slot is read up to a line feed. Both
          // reads use the response timeout.
          if (slot == 7)  //EDS control
          {
            bytes    = ReceiveUntil(DdriveCodec.XOnByte, DdriveCommon.CommandResponseTimeout);
            response = DdriveCodec.TextEncoding.GetString(bytes);
          }
          else
          {
            bytes    = ReceiveUntil(DdriveCodec.LineFeedByte, DdriveCommon.CommandResponseTimeout);
            response = DdriveCodec.TextEncoding.GetString(bytes);
          }
          // The reply is split on both ',' and '\r' and must give exactly four pieces, the third
          // being the value. For example, pieces x, 3, 1234 and a trailing remainder give value
          // 1234.
          string[] lines = response.Split(new string[] { ",", "\r" }, StringSplitOptions.None);
          // Reset so that a reply of the wrong shape returns false rather than throwing. Only a
          // value that fails to parse throws.
          success    = false;
          if (lines.Length == 4)
          {
            try
            {
              value      = DdriveCodec.ParseUInt32(lines[2]);
              success    = true;
            }
            catch (FormatException e)
            {
              throw BuildFormatException(response, e);
            }
          }
        }
        finally
        {
          // Leaving service mode sends the same command with the argument 1, encoded by
          // BuildUInt8.
          SendReceiveReportsXOffResponseXOn(ServiceMode, new string[]{DdriveCodec.BuildUInt8(1)});  //quit serviceMode
        }
      }
      // False here means either the slot was not equipped or the reply did not split into four
      // pieces.
      return success;
    }

    public
    void
    GetRevisionNumber(
      byte slot,
      out uint revision,
      out bool valid
    )
    {
      revision  = 0;
      // The revision is read from memory position 23. valid is false when the slot is not equipped
      // or the reply had an unexpected shape.
      valid     = ReadMemoryBlock(slot, 23, out revision);
    }

    public
    void
    GetSerialNumber(
      byte slot,
      out uint serial,
      out bool valid
    )
    {
      serial    = 0;
      // The serial number is read from memory position 0, with the same meaning for valid as the
      // revision read.
      valid     = ReadMemoryBlock(slot, 0, out serial);
    }

    public
    void
    GetClosedLoopControlled(
      byte slot,
      out bool active
    )
    {
      DdriveStatusBits statusBits;
      // GetStatusBits maps an absent unit to None instead of throwing, so an empty slot gives
      // active false.
      GetStatusBits(slot, out statusBits);
      // Tests the single ClosedLoopControlled bit. For example, SlotEquipped |
      // ClosedLoopControlled gives true, and SlotEquipped alone gives false.
      active = 0 != (DdriveStatusBits.ClosedLoopControlled & statusBits);
    }

    public
    void
    GetDspVersion(
      byte slot,
      out int dspVersion
    )
    {
      // With the XOffXOnValueOrXOffXOn spec the value comes as a later report. In non-XonXoff
      // mode, a timeout while waiting for it becomes DdriveUnitNotPresentException.
      dspVersion = QueryChannelUInt16("rgver", slot, DdriveChannelQuery.XOffXOnValueOrXOffXOn);
    }

    public
    void
    GetErrors(
      byte slot,
      out DdriveErrors errors
    )
    {
      // The 16-bit value is cast directly to the flags enum. A reply "unit N not present" for this
      // slot throws DdriveUnitNotPresentException.
      errors = (DdriveErrors) QueryChannelUInt16("?ERR", slot, DdriveChannelQuery.XOffValueXOnOrXOffChannelNotPresentXOn);
    }

    public
    void
    GetErrorsChunk(
      out DdriveErrors[] errorsChunk
    )
    {
      string response = "";
      StringBuilder sb = new StringBuilder();
      // Without XonXoff the first exchange is expected to return the whole block. With XonXoff the
      // first reply seeds the builder and further lines are collected by the loop below.
      if (!IsXonXoff())
      {
        response = SendReceiveReportsXOffResponseXOn("?ERR");
      }
      else
      {
        response  = SendReceiveResponse("?ERR");
        sb        = new StringBuilder(response);
      }

      // Eight slot lines ending in \r split into nine pieces, the ninth being empty.
      string[] lines = response.Split(new string[] { "\r" }, StringSplitOptions.None);

      // Each pass receives one more line, joins it to the kept text and rebuilds the block. A
      // piece is kept only if it is either "unit j not present" or "?ERR,j,…" for the next
      // expected slot j. Pieces starting with "mess" or "stat" are skipped, and other pieces go to
      // ParseReport through CheckLine.
      while (lines.Length != 9)
      {
        response = ReceiveLine("\r", DdriveCommon.CommandResponseTimeout);
        sb.Append(response);
        response = sb.ToString();
        lines = response.Split(new string[] { "\r" }, StringSplitOptions.None);
        sb = new StringBuilder();
        // j advances only when a piece is kept, so slot lines must arrive in order 0, 1, 2 and so
        // on. An out-of-order line is treated as a report and dropped from the block.
        byte j = 0;
        foreach (string line in lines)
        {
          if (!line.StartsWith("mess") && !line.StartsWith("stat"))
          {
            if (TryMatchChannelNotPresent(line, j))
            {
              sb.Append(line + "\r");
              j++;
            }
            else if (CheckLine(line, "?ERR", j))
            {
              sb.Append(line + "\r");
              j++;
            }
          }
        }
        lines = sb.ToString().Split(new string[] { "\r" }, StringSplitOptions.None);
      }
      bool success = false;
      // The array has SlotCount entries while the loop below stops at 8. The i < SlotCount check
      // keeps writes in range, and any further entries keep their default value.
      errorsChunk = new DdriveErrors[DdriveCodec.SlotCount];
      if (lines.Length == 9)
      {
        // The ninth piece must be empty, that is, the block must end with \r. Otherwise nothing is
        // parsed and the unknown-response exception is thrown.
        success = lines[8] == string.Empty;
        for (byte i = 0; success && i < 8; i++)
        {
          DdriveErrors value = DdriveErrors.None;
          string parsed;
          // A slot line is either a value or "unit i not present". A not-present slot stays at
          // DdriveErrors.None, and any other text stops the loop and throws the unknown-response
          // exception.
          if (TryMatchChannelValue(lines[i], "?ERR", i, out parsed))
          {
            try
            {
              value = (DdriveErrors)DdriveCodec.ParseUInt16(parsed);
            }
            catch (FormatException e)
            {
              throw BuildFormatException(response, e);
            }
          }
          else
          {
            success = TryMatchChannelNotPresent(lines[i], i);
          }

          if (success && i < DdriveCodec.SlotCount)
            errorsChunk[i] = value;
        }
      }

      if (!success)
        throw BuildUnknownResponseException(response);
    }

    public
    void
    GetFilterParameters(
      byte slot,
      out int notchFrequency,
      out int notchBandWidth,
      out int lowPassFrequency
    )
    {
      DdriveChannelQuery spec = DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn;
      // The three queries run in order. If one throws, the later ones are not sent and their
      // outputs are not returned.
      notchFrequency  = QueryChannelUInt16("notchf", slot, spec);
      notchBandWidth  = QueryChannelUInt16("notchb", slot, spec);
      lowPassFrequency = QueryChannelUInt16("lpf",    slot, spec);
    }

    public
    void
    GetFilters(
      byte slot,
      out DdriveFilters filters
    )
    {
      DdriveChannelQuery spec = DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn;
      bool   notch    = QueryChannelBoolean("notchon", slot, spec);
      bool   lowPass  = QueryChannelBoolean("lpon", slot, spec);

      // The two booleans are combined into flags. For example, notch true and low-pass false gives
      // Notch alone, and both false gives None.
      filters = DdriveFilters.None;

      if (notch)
        filters |= DdriveFilters.Notch;

      if (lowPass)
        filters |= DdriveFilters.LowPass;
    }

    public
    void
    GetGenerator(
      byte slot,
      out DdriveGenerator generator
    )
    {
      // The byte is cast straight to the enum. SetGenerator writes back only the low 8 bits of the
      // enum value.
      generator = (DdriveGenerator) QueryChannelUInt8("gfkt", slot, DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn);
    }

    public
    void
    GetMeasuredValue(
      byte slot,
      out float value
    )
    {
      // A reply "unit N not present" for this slot throws DdriveUnitNotPresentException rather
      // than returning a value.
      value = QueryChannelFloat32("mess", slot, DdriveChannelQuery.XOffValueXOnOrXOffChannelNotPresentXOn);
    }

    public
    void
    GetMeasuredValueChunk(
      out float[] valueChunk
    )
    {
      string response ="";
      StringBuilder sb = new StringBuilder();
      Stopwatch stopwatch = new Stopwatch();
      // maxElapsed is the response timeout plus the connection's read timeout, or
      // TimeSpan.MaxValue when the read timeout is infinite. An overflow in the addition is
      // wrapped by BuildTimeoutOverflowException.
      TimeSpan timeout = DdriveCommon.CommandResponseTimeout;
      TimeSpan maxElapsed = timeout;
      int responseTimeout = Connection.ReadTimeoutInMilliseconds;
      if (SerialConfiguration.IsInfiniteTimeout(responseTimeout))
        maxElapsed = TimeSpan.MaxValue;
      else
      {
        try
        {
          maxElapsed += TimeSpan.FromMilliseconds(responseTimeout);
        }
        catch (OverflowException e)
        {
          throw BuildTimeoutOverflowException(e);
        }
      }

      // Same collection scheme as GetErrorsChunk. Here interleaved "stat" and "?ERR" lines are
      // skipped, and only "mess,j,…" or "unit j not present" lines are kept in slot order.
      if (!IsXonXoff())
      {
        response = SendReceiveReportsXOffResponseXOn("mess");
      }
      else
      {
        response = SendReceiveResponse("mess");
        sb = new StringBuilder(response);
      }
      string[] lines = response.Split(new string[] { "\r" }, StringSplitOptions.None);

      stopwatch.Start();
      // The loop ends when the kept text splits into SlotCount + 1 pieces, that is, one
      // \r-terminated line per slot.
      while (lines.Length != DdriveCodec.SlotCount + 1)
      {        
        response = ReceiveLine("\r", DdriveCommon.CommandResponseTimeout);
        sb.Append(response);
        response = sb.ToString();
        lines = response.Split(new string[] { "\r" }, StringSplitOptions.None);
        sb = new StringBuilder();
        byte j = 0;
        foreach (string line in lines)
        {
          if (!line.StartsWith("stat") && !line.StartsWith("?ERR"))
          {
            if (TryMatchChannelNotPresent(line, j))
            {
              sb.Append(line+"\r");
              j++;
            }
            else if (CheckLine(line, "mess", j))
            {
              sb.Append(line+"\r");
              j++;
            }
          }
        }
        lines = sb.ToString().Split(new string[] { "\r" }, StringSplitOptions.None);
      }
      bool success = false;
      valueChunk = new float[DdriveCodec.SlotCount];
      if (lines.Length == DdriveCodec.SlotCount + 1)
      {
        success = lines[DdriveCodec.SlotCount] == string.Empty;
        for (byte i = 0; success && i < DdriveCodec.SlotCount; i++)
        {
          // Preset to NaN so that a slot answering "unit i not present" reads as NaN rather than
          // 0.
          valueChunk[i] = float.NaN;
          string value;
          if (TryMatchChannelValue(lines[i], "mess", i, out value))
          {
            try
            {
              valueChunk[i] = DdriveCodec.ParseFloat32(value);
            }
            catch (FormatException e)
            {
              throw BuildFormatException(response, e);
            }
          }
          else
          {
            // A line that is neither a value nor not-present for slot i ends the loop and throws
            // the unknown-response exception with the collected text.
            success = TryMatchChannelNotPresent(lines[i], i);
          }
        }
      }
      if (!success)
        throw BuildUnknownResponseException(response);
    }

    public
    void
    GetModulating(
      byte slot,
      out bool modulating
    )
    {
      // Throws DdriveUnitNotPresentException when the device answers "unit not available".
      modulating = QueryChannelBoolean("modon", slot, DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn);
    }

    public
    void
    GetMonitorSource(
      byte slot,
      out DdriveMonitorSource source
    )
    {
      // The byte is cast to the enum. SetMonitorSource writes only the low 8 bits.
      source = (DdriveMonitorSource) QueryChannelUInt8("monsrc", slot, DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn);
    }

    public
    void
    GetNoiseGeneratorParameters(
      byte slot,
      out float amplitude,
      out float offset
    )
    {
      DdriveChannelQuery spec = DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn;
      // The two values are read one after the other. A failure on the amplitude leaves the offset
      // unqueried.
      amplitude     = QueryChannelFloat32("ganoi", slot, spec);
      offset        = QueryChannelFloat32("gonoi", slot, spec);
    }

    public
    void
    GetPid(
      byte slot,
      out float proportional,
      out float integral,
      out float derivative
    )
    {
      DdriveChannelQuery spec = DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn;
      // Three separate queries in P, I, D order, each handled with the unit-not-available spec.
      proportional    = QueryChannelFloat32("kp", slot, spec);
      integral        = QueryChannelFloat32("ki", slot, spec);
      derivative      = QueryChannelFloat32("kd", slot, spec);
    }

    public
    void
    GetRectangleGeneratorParameters(
      byte slot,
      out float frequency,
      out float amplitude,
      out float offset,
      out float duty
    )
    {
      DdriveChannelQuery spec = DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn;
      // Four separate queries. The spec maps "unit not available" to DdriveUnitNotPresentException
      // for each of them.
      frequency       = QueryChannelFloat32("gfrec", slot, spec);
      amplitude       = QueryChannelFloat32("garec", slot, spec);
      offset          = QueryChannelFloat32("gorec", slot, spec);
      duty            = QueryChannelFloat32("gsrec", slot, spec);
    }

    public
    void
    GetScanning(
      byte slot,
      out bool scanning
    )
    {
      // The value is a report after the handshake. A reply "actuator N not present" throws
      // DdriveUnitNotPresentException.
      byte raw = QueryChannelUInt8("ss", slot, DdriveChannelQuery.XOffXOnValueOrXOffActuatorNotPresentXOn);
      // Any non-zero byte means scanning; for example, 2 gives true and 0 gives false.
      scanning = 0 < raw;
    }

    public
    void
    GetScanSource(
      byte slot,
      out DdriveScanSource source
    )
    {
      // Uses the same actuator-not-present handling as GetScanning, with the byte cast to the
      // enum.
      source = (DdriveScanSource) QueryChannelUInt8("sct", slot, DdriveChannelQuery.XOffXOnValueOrXOffActuatorNotPresentXOn);
    }

    public
    void
    GetSineGeneratorParameters(
      byte slot,
      out float frequency,
      out float amplitude,
      out float offset
    )
    {
      DdriveChannelQuery spec = DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn;
      // Three separate queries for frequency, amplitude and offset, in that order.
      frequency       = QueryChannelFloat32("gfsin", slot, spec);
      amplitude       = QueryChannelFloat32("gasin", slot, spec);
      offset          = QueryChannelFloat32("gosin", slot, spec);
    }

    public
    void
    GetSlewRate(
      byte slot,
      out float slewRate
    )
    {
      // A single float query with the unit-not-available spec.
      slewRate = QueryChannelFloat32("sr", slot, DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn);
    }

    public
    void
    GetStatusBits(
      byte slot,
      out DdriveStatusBits statusBits
    )
    {
      try
      {
        // SlotEquipped is OR-ed into every successful reply, so any answering slot is marked
        // equipped even when the device sends 0.
        statusBits = DdriveStatusBits.SlotEquipped | (DdriveStatusBits) QueryChannelUInt16("stat", slot, DdriveChannelQuery.XOffValueXOnOrXOffChannelNotPresentXOn);
      }
      catch (DdriveUnitNotPresentException)
      {
        // An absent unit is reported as None instead of an exception. Callers such as
        // GetClosedLoopControlled rely on this to return false for empty slots.
        statusBits = DdriveStatusBits.None;
      }
    }

    public
    void
    GetStatusBitsChunk(
      out DdriveStatusBits[] statusBitsChunk
    )
    {
      string response = "";
      StringBuilder sb = new StringBuilder();
      string[] lines;
      // Only the XonXoff path loops to collect lines. The other path expects the single exchange
      // to hold every slot line.
      if (!IsXonXoff())
      {
        response = SendReceiveReportsXOffResponseXOn("stat");
        lines = response.Split(new string[] { "\r" }, StringSplitOptions.None);
      }
      else
      {
        response   = SendReceiveResponse("stat");
        sb = new StringBuilder(response);
        lines = response.Split(new string[] { "\r" }, StringSplitOptions.None);
        while (lines.Length != DdriveCodec.SlotCount+1)
        {
          response = ReceiveLine("\r", DdriveCommon.CommandResponseTimeout);
          sb.Append(response);
          response = sb.ToString();
          lines = response.Split(new string[] { "\r" }, StringSplitOptions.None);
          sb = new StringBuilder();
          byte j = 0;
          foreach (string rawLine in lines)
          {
            string line = rawLine;
            //trimming new line at the beginning
            if (line.StartsWith("\n"))
            {
              // A line left after a \r\n terminator starts with \n, so that character is removed
              // before the prefix and slot checks.
              line = line.Remove(0, 1);
            }
            // Pieces starting with "mess" or "?ERR" are skipped. Only "stat,j,…" or "unit j not
            // present" for the next expected slot j is kept.
            if (!line.StartsWith("mess") && !line.StartsWith("?ERR"))
            {
              if (TryMatchChannelNotPresent(line, j))
              {
                sb.Append(line + "\r");
                j++;
              }
              else if (CheckLine(line, "stat", j))
              {
                sb.Append(line + "\r");
                j++;
              }
            }
          }
          lines = sb.ToString().Split(new string[] { "\r" }, StringSplitOptions.None);
        }
      }
      bool success = false;
      statusBitsChunk = new DdriveStatusBits[DdriveCodec.SlotCount];
      if (lines.Length == DdriveCodec.SlotCount + 1)
      {
        // When lines end in \r\n the last piece is "\n". It is treated like the empty remainder so
        // the block is still accepted.
        if (lines[DdriveCodec.SlotCount] == "\n")
          lines[DdriveCodec.SlotCount] = "";
        success = lines[DdriveCodec.SlotCount] == string.Empty;
        for (byte i = 0; success && i < DdriveCodec.SlotCount; i++)
        {
          // Strips the leading \n left by \r\n terminators; for example, "\nstat,1,5" becomes
          // "stat,1,5" before matching.
          if (lines[i].StartsWith("\n"))
            lines[i] = lines[i].Remove(0, 1);
          statusBitsChunk[i] = DdriveStatusBits.None;
          string value;
          if (TryMatchChannelValue(lines[i], "stat", i, out value))
          {
            try
            {
              // For example, value "5" gives SlotEquipped | (DdriveStatusBits)5. A not-present
              // slot stays None.
              statusBitsChunk[i] = DdriveStatusBits.SlotEquipped | (DdriveStatusBits)DdriveCodec.ParseUInt16(value);
            }
            catch (FormatException e)
            {
              throw BuildFormatException(response, e);
            }
          }
          else
          {
            success = TryMatchChannelNotPresent(lines[i], i);
          }
        }
      }
      if (!success)
        throw BuildUnknownResponseException(response);
    }

    public
    void
    GetSweepGeneratorParameters(
      byte slot,
      out float amplitude,
      out float offset,
      out float timeInSeconds
    )
    {
      DdriveChannelQuery spec = DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn;
      // Three separate queries for amplitude, offset and time, in that order.
      amplitude       = QueryChannelFloat32("gaswe", slot, spec);
      offset          = QueryChannelFloat32("goswe", slot, spec);
      timeInSeconds   = QueryChannelFloat32("gtswe", slot, spec);
    }

    public
    void
    GetTemperature(
      byte slot,
      out float temperature
    )
    {
      // The temperature arrives as a later report. In non-XonXoff mode, a timeout becomes
      // DdriveUnitNotPresentException.
      temperature = QueryChannelFloat32("ktemp", slot, DdriveChannelQuery.XOffXOnValueOrXOffXOn);
    }

    public
    void
    GetTriangleGeneratorParameters(
      byte slot,
      out float frequency,
      out float amplitude,
      out float offset,
      out float duty
    )
    {
      DdriveChannelQuery spec = DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn;
      // Four separate queries for frequency, amplitude, offset and duty.
      frequency     = QueryChannelFloat32("gftri", slot, spec);
      amplitude     = QueryChannelFloat32("gatri", slot, spec);
      offset        = QueryChannelFloat32("gotri", slot, spec);
      duty          = QueryChannelFloat32("gstri", slot, spec);
    }

    public
    void
    GetTriggerEdges(
      byte slot,
      out DdriveTriggerEdges edges
    )
    {
      // The byte is cast to the enum. SetTriggerEdges writes only the low 8 bits.
      edges = (DdriveTriggerEdges) QueryChannelUInt8("trgedge", slot, DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn);
    }

    public
    void
    GetTriggerParameters(
      byte slot,
      out float startPosition,
      out float endPosition,
      out float interval,
      out int lengthInMicroseconds
    )
    {
      DdriveChannelQuery spec = DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn;
      startPosition         = QueryChannelFloat32("trgss",   slot, spec);
      endPosition           = QueryChannelFloat32("trgse",   slot, spec);
      interval              = QueryChannelFloat32("trgsi",   slot, spec);
      // The length is stored as a byte count of cycles and converted by
      // DdriveCodec.CyclesToMicroseconds, so its range is bounded by that conversion of 0..255.
      byte cycles           = QueryChannelUInt8("trglen", slot, spec);
      lengthInMicroseconds  = DdriveCodec.CyclesToMicroseconds(cycles);
    }

    public
    override
    void
    Purge()
    {
      // Both local buffers are emptied first, so stale bytes are not mistaken for the answer to
      // the empty command below.
      Connection.DiscardOutputBuffer();

      Connection.DiscardInputBuffer();

      if (!IsXonXoff())
      {
        // In non-XonXoff mode an empty command is sent and everything up to XOn is read and
        // discarded. The wait covers both the start and the response timeout.
        byte[] line = DdriveCodec.BuildCommand("");
        Connection.Write(line);
        TimeSpan timeout = DdriveCommon.CommandStartTimeout + DdriveCommon.CommandResponseTimeout;
        ReceiveUntil(DdriveCodec.XOnByte, timeout);
      }
    }

    public
    void
    SetActuatorFormattingOnStartUp(
      byte slot,
      bool formattingOnStartUp
    )
    {
      // An empty reply is success. "unit not available" becomes DdriveUnitNotPresentException, and
      // any other text an unknown-response exception.
      ChangeChannelBoolean("fenable", slot, formattingOnStartUp, DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn);
    }

    public
    void
    SetClosedLoopControlled(
      byte slot,
      bool active
    )
    {
      // Under XOffXOn any non-empty reply throws an unknown-response exception. No not-present
      // text is recognised.
      ChangeChannelBoolean("cl", slot, active, DdriveChannelChange.XOffXOn);
    }

    public
    void
    SetDesiredOutput(
      byte slot,
      float output
    )
    {
      // Sends the float with the plain XOffXOn spec, so any non-empty reply is an unknown-response
      // exception.
      ChangeChannelFloat32("set", slot, output, DdriveChannelChange.XOffXOn);
    }

    public
    void
    SetFilterParameters(
      byte slot,
      int notchFrequency,
      int notchBandWidth,
      int lowPassFrequency
    )
    {
      // All three values are range-checked to 0..65535 before anything is sent. For example,
      // notchBandWidth 70000 throws before notchf is written.
      if (notchFrequency < 0 || ushort.MaxValue < notchFrequency)
        throw new ArgumentOutOfRangeException("notchFrequency");

      ushort frequency = (ushort)notchFrequency;

      if (notchBandWidth < 0 || ushort.MaxValue < notchBandWidth)
        throw new ArgumentOutOfRangeException("notchBandWidth");

      ushort bandWidth = (ushort)notchBandWidth;

      if (lowPassFrequency < 0 || ushort.MaxValue < lowPassFrequency)
        throw new ArgumentOutOfRangeException("lowPassFrequency");

      ushort lowPass = (ushort)lowPassFrequency;

      DdriveChannelChange spec = DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn;
      // Written in order notchf, notchb, lpf. A failure on one leaves the earlier ones already
      // applied on the device.
      ChangeChannelUInt16("notchf",   slot, frequency,  spec);
      ChangeChannelUInt16("notchb",   slot, bandWidth,  spec);
      ChangeChannelUInt16("lpf",      slot, lowPass,    spec);
    }

    public
    void
    SetFilters(
      byte slot,
      DdriveFilters filters
    )
    {
      // Each flag is tested separately, and both channels are written every time. For example,
      // LowPass alone sends notchon false and lpon true.
      bool notch      = (0 != (filters & DdriveFilters.Notch));
      bool lowPass    = (0 != (filters & DdriveFilters.LowPass));
      
      DdriveChannelChange spec = DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn;
      ChangeChannelBoolean("notchon", slot, notch,        spec);
      ChangeChannelBoolean("lpon",    slot, lowPass,      spec);
    }

    public
    void
    SetGenerator(
      byte slot,
      DdriveGenerator generator
    )
    {
      // Only the low 8 bits of the enum value are sent; for example, 0x105 would be sent as 0x05.
      byte raw = (byte) (0xFF & (int) generator);
     	ChangeChannelUInt8("gfkt", slot, raw, DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn);
    }

    public
    void
    SetModulating(
      byte slot,
      bool modulating
    )
    {
      ChangeChannelBoolean("modon", slot, modulating, DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn);
    }

    public
    void
    SetMonitorSource(
      byte slot,
      DdriveMonitorSource source
    )
    {
     	// Masked to the low 8 bits the same way as SetGenerator.
     	byte raw = (byte) (0xFF & (int) source);
	      ChangeChannelUInt8("monsrc", slot, raw, DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn);
    }

    public
    void
    SetNoiseGeneratorParameters(
      byte slot,
      float amplitude,
      float offset
    )
    {
      DdriveChannelChange spec = DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn;
      // Amplitude is written before offset, and a failure on the first stops the second.
      ChangeChannelFloat32("ganoi", slot, amplitude,    spec);
      ChangeChannelFloat32("gonoi", slot, offset,       spec);
    }

    public
    void
    SetPid(
      byte slot,
      float proportional,
      float integral,
      float derivative
    )
    {
      DdriveChannelChange spec = DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn;
      // Written in P, I, D order, each checked for an empty reply or "unit not available".
      ChangeChannelFloat32("kp", slot, proportional,   spec);
      ChangeChannelFloat32("ki", slot, integral,       spec);
      ChangeChannelFloat32("kd", slot, derivative,     spec);
    }

    public
    void
    SetPidToDefaults(
      byte slot
    )
    {
      // Sends only the slot, and any non-empty reply throws an unknown-response exception.
      ChangeChannel("sstd", slot, DdriveChannelChange.XOffXOn);
    }

    public
    void
    SetRectangleGeneratorParameters(
      byte slot,
      float frequency,
      float amplitude,
      float offset,
      float duty
    )
    {
      DdriveChannelChange spec = DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn;
      // Four writes in order. A failure on one leaves the earlier writes applied.
      ChangeChannelFloat32("gfrec", slot, frequency,  spec);
      ChangeChannelFloat32("garec", slot, amplitude,  spec);
      ChangeChannelFloat32("gorec", slot, offset,     spec);
      ChangeChannelFloat32("gsrec", slot, duty,       spec);
    }

    public
    void
    SetScanning(
      byte slot,
      bool scanning
    )
    {
      // "actuator N not present" for this slot becomes DdriveUnitNotPresentException. Any other
      // non-empty reply is an unknown-response exception.
      ChangeChannelBoolean("ss", slot, scanning, DdriveChannelChange.XOffXOn_XOffActuatorNotPresentXOn);
    }

    public
    void
    SetScanSource(
      byte slot,
      DdriveScanSource source
    )
    {
      // Masked to the low 8 bits and written with the actuator-not-present spec, like SetScanning.
      byte raw = (byte) (0xFF & (int) source);
	      ChangeChannelUInt8("sct", slot, raw, DdriveChannelChange.XOffXOn_XOffActuatorNotPresentXOn);
    }

    public
    void
    SetSineGeneratorParameters(
      byte slot,
      float frequency,
      float amplitude,
      float offset
    )
    {
      DdriveChannelChange spec = DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn;
      // Three writes for frequency, amplitude and offset, in that order.
      ChangeChannelFloat32("gfsin", slot, frequency,  spec);
      ChangeChannelFloat32("gasin", slot, amplitude,  spec);
      ChangeChannelFloat32("gosin", slot, offset,     spec);
    }

    public
    void
    SetSlewRate(
      byte slot,
      float slewRate
    )
    {
      // A single float write with the unit-not-available spec.
      ChangeChannelFloat32("sr", slot, slewRate, DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn);
    }

    public
    void
    SetSweepGeneratorParameters(
      byte slot,
      float amplitude,
      float offset,
      float timeInSeconds
    )
    {
      DdriveChannelChange spec = DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn;
      // Three writes for amplitude, offset and time, in that order.
      ChangeChannelFloat32("gaswe", slot, amplitude,      spec);
      ChangeChannelFloat32("goswe", slot, offset,         spec);
      ChangeChannelFloat32("gtswe", slot, timeInSeconds,  spec);
    }

    public
    void
    SetTriangleGeneratorParameters(
      byte slot,
      float frequency,
      float amplitude,
      float offset,
      float duty
    )
    {
      DdriveChannelChange spec = DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn;
      // Four writes for frequency, amplitude, offset and duty, in that order.
      ChangeChannelFloat32("gftri", slot, frequency,  spec);
      ChangeChannelFloat32("gatri", slot, amplitude,  spec);
      ChangeChannelFloat32("gotri", slot, offset,     spec);
      ChangeChannelFloat32("gstri", slot, duty,       spec);
    }

    public
    void
    SetTriggerEdges(
      byte slot,
      DdriveTriggerEdges mode
    )
    {
      // Masked to the low 8 bits before sending.
      byte raw = (byte) (0xFF & (int) mode);
      ChangeChannelUInt8("trgedge", slot, raw, DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn);
    }

    public
    void
    SetTriggerParameters(
      byte slot,
      float startPosition,
      float endPosition,
      float interval,
      int lengthInMicroseconds
    )
    {
      DdriveChannelChange spec = DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn;
      ChangeChannelFloat32("trgss",   slot, startPosition, spec);
      ChangeChannelFloat32("trgse",   slot, endPosition,   spec);
      ChangeChannelFloat32("trgsi",   slot, interval,      spec);
      // The length is converted to a byte count of cycles by DdriveCodec and written last, after
      // the three float parameters.
      byte cycles = DdriveCodec.MicrosecondsToCycles(lengthInMicroseconds);
      ChangeChannelUInt8("trglen",    slot, cycles,        spec);
    }

    /// <summary>
    /// The connection is handed to the base class. Every exchange in this class goes through the
    /// base's helpers or its Connection property.
    /// </summary>
    protected internal
    Ddrive(
      SerialConnection connection
    ) : base(connection)
    {
    }

    protected
    void
    ChangeChannel(
      string id,
      byte slot,
      DdriveChannelChange spec
    )
    {
      CheckSlot(slot);
      // Sends the id with only the slot argument. It always uses the XOff/XOn exchange helper,
      // unlike ChangeChannelString, which picks by IsXonXoff.
      string response = SendReceiveReportsXOffResponseXOn(id, new string[] { DdriveCodec.BuildUInt8(slot) });
      CheckChannelChangeResponse(response, slot, spec);
    }

    protected
    void
    ChangeChannelBoolean(
      string id,
      byte slot,
      bool value,
      DdriveChannelChange spec
    )
    {
      // Boolean, float and integer setters all convert their value to text via DdriveCodec and
      // funnel into ChangeChannelString.
      ChangeChannelString(id, slot, DdriveCodec.BuildBoolean(value), spec);
    }

    protected
    void
    ChangeChannelFloat32(
      string id,
      byte slot,
      float value,
      DdriveChannelChange spec
    )
    {
      ChangeChannelString(id, slot, DdriveCodec.BuildFloat32(value), spec);
    }

    protected
    void
    ChangeChannelString(
      string id,
      byte slot,
      string value,
      DdriveChannelChange spec
    )
    {
      string response = "";
      // The slot is validated to 0..5 before any bytes are sent. The command carries the slot and
      // the encoded value as its two arguments.
      CheckSlot(slot);
      if (!IsXonXoff())
      {
        response = SendReceiveReportsXOffResponseXOn(id, new string[] { DdriveCodec.BuildUInt8(slot), value });
      }
      else
      {
        response = SendReceiveResponse(id, new string[] { DdriveCodec.BuildUInt8(slot), value });
      }
      // In both modes success is signalled by an empty reply. The spec decides which non-empty
      // texts become DdriveUnitNotPresentException.
      CheckChannelChangeResponse(response, slot, spec);
    }

    protected
    void
    ChangeChannelUInt16(
      string id,
      byte slot,
      ushort value,
      DdriveChannelChange spec
    )
    {
      ChangeChannelString(id, slot, DdriveCodec.BuildUInt16(value), spec);
    }

    protected
    void
    ChangeChannelUInt8(
      string id,
      byte slot,
      byte value,
      DdriveChannelChange spec
    )
    {
      ChangeChannelString(id, slot, DdriveCodec.BuildUInt8(value), spec);
    }

    protected
    void
    CheckChannelChangeResponse(
      string response,
      byte slot,
      DdriveChannelChange spec
    )
    {
      // For every spec handled here an empty reply is success. A spec value not listed falls
      // through without any check.
      if (spec == DdriveChannelChange.XOffXOn)
      {
        if (response != string.Empty)
          throw BuildUnknownResponseException(response);
      }
      
      else if (spec == DdriveChannelChange.XOffXOn_XOffActuatorNotPresentXOn)
      {
        if (response != string.Empty)
        {
          // Only the actuator text naming this same slot counts as not present. "actuator 2 not
          // present" for slot 3 becomes an unknown-response exception.
          if (TryMatchActuatorNotPresent(response, slot))
            throw new DdriveUnitNotPresentException(slot);

          throw BuildUnknownResponseException(response);
        }
      }
      else if (spec == DdriveChannelChange.XOffXOn_XOffUnitNotAvailableXOn)
      {
        if (response != string.Empty)
        {
          // The unit-not-available text carries no slot number, so it is accepted for whichever
          // slot was sent.
          if (TryMatchUnitNotAvailable(response))
            throw new DdriveUnitNotPresentException(slot);

          throw BuildUnknownResponseException(response);
        }
      }
    }

    protected
    void
    CheckSlot(
      byte slot
    )
    {
      // Channel slots run from 0 to 5. The extended range in CheckExtendedSlot adds 6 and 7.
      if (slot < 0 || 5 < slot)
        throw new ArgumentOutOfRangeException("slot");
    }

    protected
    void
    CheckExtendedSlot(
      byte slot
    )
    {
      // Extended slots run from 0 to 7 and are used only by the amplifier-version query.
      if (slot < 0 || 7 < slot)
        throw new ArgumentOutOfRangeException("extended slot");
    }

    protected
    override
    void
    ParseReport(
      string report
    )
    {
      // Report lines are split on commas. Only three-field lines, or longer lines starting with
      // the AmplifierVersion text, are interpreted; everything else is an unknown report.
      string[] values   = report.Split(",".ToCharArray());
      bool   success    = false;
      byte   slot;
      DdriveErrors errors;
      float   value;
      DdriveStatusBits statusBits;

      if (values.Length == 3 || (values.Length > 3 && values[0] == AmplifierVersion))
      {
        // The terminator is stripped from the third field before parsing. For example,
        // "mess,2,1.5\r\n" yields values[2] = "1.5" and raises OnUpdateCyclicMeasurement(2, 1.5).
        if (values[2].EndsWith("\r\n"))
          values[2] = values[2].Remove(values[2].Length - 2, 2);
        // A lone \r or \n left after the \r\n check is removed as well.
        if (values[2].EndsWith("\n") || values[2].EndsWith("\r"))
          values[2] = values[2].Remove(values[2].Length - 1 ,1);
        try
        {
          switch (values[0])
          {
          case "?ERR":
            slot    = DdriveCodec.ParseUInt8(values[1]);
            errors  = (DdriveErrors) DdriveCodec.ParseUInt16(values[2]);
            success = true;
            OnUpdateError(slot, errors);
            break;
          case "mess":
            slot    = DdriveCodec.ParseUInt8(values[1]);
            value   = DdriveCodec.ParseFloat32(values[2]);
            success = true;
            OnUpdateCyclicMeasurement(slot, value);
            break;
          case "stat":
            slot        = DdriveCodec.ParseUInt8(values[1]);
            statusBits  = DdriveStatusBits.SlotEquipped | (DdriveStatusBits) DdriveCodec.ParseUInt16(values[2]);
            success     = true;
            OnUpdateStatus(slot, statusBits);
            break;
          // The slot is parsed only to validate the line. No event is raised for version lines.
          case AmplifierVersion:
            slot        = DdriveCodec.ParseUInt8(values[1]);
            success     = true;
            break;
          default:
            // Echoed memory-read lines are accepted silently. Any other three-field line falls
            // through with success false.
            if (values[0].Length >= 4 && values[0].Substring(0, 4) == ReadMemoryBlockCmd)
              success = true;
            break;
          }
        }
        catch (FormatException e)
        {
          // A field that fails to parse throws with the whole report rather than being treated as
          // an unknown report.
          throw BuildFormatException(report, e);
        }
      }

      // Lines that are not recognised are passed on through OnUpdateUnknownReport instead of being
      // dropped.
      if (!success)
        OnUpdateUnknownReport(report);
    }

    protected
    bool
    QueryChannelBoolean(
      string id,
      byte slot,
      DdriveChannelQuery spec
    )
    {
      string response;
      string value = QueryChannelString(id, slot, spec, out response);
      try
      {
        // The shared query returns the raw field text. Each typed wrapper parses it and rethrows
        // FormatException with the full response.
        return DdriveCodec.ParseBoolean(value);
      }
      catch (FormatException e)
      {
        throw BuildFormatException(response, e);
      }
    }

    protected
    float
    QueryChannelFloat32(
      string id,
      byte slot,
      DdriveChannelQuery spec
    )
    {
      string response;
      string value = QueryChannelString(id, slot, spec, out response);
      try
      {
        return DdriveCodec.ParseFloat32(value);
      }
      catch (FormatException e)
      {
        throw BuildFormatException(response, e);
      }
    }

    protected
    string
    QueryChannelString(
      string id,
      byte slot,
      DdriveChannelQuery spec,
      out string response
    )
    {
      CheckSlot(slot);

      bool xonxoff = IsXonXoff();
      if (!xonxoff)
      {
        // Without XonXoff the XOff/XOn exchange returns the text between the handshakes. With
        // XonXoff the command bytes are built, decoded to text and sent, and the reply is read up
        // to \r.
        response = SendReceiveReportsXOffResponseXOn(id, new string[] { DdriveCodec.BuildUInt8(slot) });
      }
      else
      {
        response = SendReceiveReport(DdriveCodec.TextEncoding.GetString(DdriveCodec.BuildCommand(id, new string[] { DdriveCodec.BuildUInt8(slot) })), "\r");
      }

      string value      = string.Empty;

      // The value is expected directly in the reply. "unit N not present" for this slot becomes
      // DdriveUnitNotPresentException.
      if (spec == DdriveChannelQuery.XOffValueXOnOrXOffChannelNotPresentXOn)
      {
        if (!TryMatchChannelValue(response, id, slot, out value))
        {
          if (TryMatchChannelNotPresent(response, slot))
            throw new DdriveUnitNotPresentException(slot);

          throw BuildUnknownResponseException(response);
        }
      }
      else if (spec == DdriveChannelQuery.XOffValueXOnOrXOffUnitNotAvailableXOn)
      {
        if (!TryMatchChannelValue(response, id, slot, out value))
        {
          if (TryMatchUnitNotAvailable(response))
            throw new DdriveUnitNotPresentException(slot);

          throw BuildUnknownResponseException(response);
        }
      }
      else if (spec == DdriveChannelQuery.XOffXOnValueOrXOffXOn)
      {
        // Without XonXoff the handshake reply must be empty, and the value is then awaited among
        // later reports. A timeout while waiting means the unit is not present.
        if (!xonxoff)
        {
          if (response != string.Empty)
            throw BuildUnknownResponseException(response);

          try
          {
            value = ReceiveReportsValue(id, slot, out response);
          }
          catch (TimeoutException)
          {
            throw new DdriveUnitNotPresentException(slot);
          }
        }
        else
        {
          // With XonXoff an empty reply means not present. Otherwise the reply is checked first,
          // then further lines are read until the value line appears.
          if (response == string.Empty)
            throw new DdriveUnitNotPresentException(slot);

          value = ReceiveReportsValue2(id, slot, response);
        }
      }
      else if (spec == DdriveChannelQuery.XOffXOnValueOrXOffActuatorNotPresentXOn)
      {
        if (!xonxoff)
        {
          // A non-empty handshake reply is either "actuator N not present" for this slot or an
          // unknown response. A TimeoutException from the wait below is not mapped here.
          if (response != string.Empty)
          {
            if (TryMatchActuatorNotPresent(response, slot))
              throw new DdriveUnitNotPresentException(slot);

            throw BuildUnknownResponseException(response);
          }
          value = ReceiveReportsValue(id, slot, out response);
        }
        else //xonxoff
        {
          // Scans the \r-separated lines for the value line of this id and slot. CheckLine hands
          // each non-matching, non-empty line to ParseReport.
          string[] responseLines = response.Split("\r".ToCharArray());
          foreach (string line in responseLines)
          {
            if (TryMatchActuatorNotPresent(response, slot))
              throw new DdriveUnitNotPresentException(slot);

            if (CheckLine(line, id, slot))
            {
              response = line;
              break;
            }
          }
          // If no line matched, response still holds the whole multi-line text. Its split yields
          // more than three comma fields, so the match fails and not-present is thrown.
          if (!TryMatchChannelValue(response, id, slot, out value))
            throw new DdriveUnitNotPresentException(slot);

        }
      }
      // For a spec value not handled above this is the empty string, which the typed wrappers then
      // try to parse.
      return value;
    }

    protected
    ushort
    QueryChannelUInt16(
      string id,
      byte slot,
      DdriveChannelQuery spec
    )
    {
      string response;
      string value = QueryChannelString(id, slot, spec, out response);
      try
      {
        return DdriveCodec.ParseUInt16(value);
      }
      catch (FormatException e)
      {
        throw BuildFormatException(response, e);
      }
    }

    protected
    byte
    QueryChannelUInt8(
      string id,
      byte slot,
      DdriveChannelQuery spec
    )
    {
      string response;
      string value = QueryChannelString(id, slot, spec, out response);
      try
      {
        return DdriveCodec.ParseUInt8(value);
      }
      catch (FormatException e)
      {
        throw BuildFormatException(response, e);
      }
    }

    protected
    string
    ReceiveReportsValue(
      string id,
      byte slot,
      out string response
    )
    {
      // success here means "keep reading". It turns false once the value line for this id and slot
      // is found.
      string value = string.Empty;
      response = string.Empty;
      bool success = true;
      Stopwatch stopwatch = Stopwatch.StartNew();
      TimeSpan timeout = DdriveCommon.CommandResponseTimeout;
      // The overall limit is CommandResponseTimeout plus the connection's read timeout. For
      // example, 0.5 s and 1000 ms give 1.5 s, and an infinite read timeout removes the overall
      // limit.
      TimeSpan maxElapsed = timeout;
      int responseTimeout = Connection.ReadTimeoutInMilliseconds;
      if (SerialConfiguration.IsInfiniteTimeout(responseTimeout))
      {
        maxElapsed = TimeSpan.MaxValue;
      }
      else
      {
        try
        {
          // TimeSpan.FromMilliseconds and the TimeSpan addition can both overflow, so both are
          // inside the try and wrapped by BuildTimeoutOverflowException.
          maxElapsed += TimeSpan.FromMilliseconds(responseTimeout);
        }
        catch (OverflowException e)
        {
          throw BuildTimeoutOverflowException(e);
        }
      }

      stopwatch.Start();
      while (success)
      {
        // Each chunk is read up to a carriage return with the per-read response timeout. A chunk
        // that is not the value is dispatched as a report.
        byte[] bytes = ReceiveUntil(DdriveCodec.CarriageReturnByte, timeout);
        response = DdriveCodec.TextEncoding.GetString(bytes);

        if (TryMatchChannelValue(response, id, slot, out value))
        {
          success = false;
        }
        else
        {
          ParseReport(response);
          // The elapsed time is checked only after a non-matching chunk, so the loop can overrun
          // maxElapsed by up to one read.
          if (stopwatch.Elapsed > maxElapsed)
          {
            throw new TimeoutException();
          }
        }
      }

      return value;
    }

    protected
    string
    ReceiveReportsValue2(
      string id,
      byte slot,
      string response
    )
    {
      // Same limit computation and loop as ReceiveReportsValue, but it reads whole lines with
      // ReceiveLine and never reads when the given response already holds the value.
      string value = string.Empty;
      Stopwatch stopwatch = Stopwatch.StartNew();
      TimeSpan timeout = DdriveCommon.CommandResponseTimeout;
      TimeSpan maxElapsed = timeout;
      int responseTimeout = Connection.ReadTimeoutInMilliseconds;
      if (SerialConfiguration.IsInfiniteTimeout(responseTimeout))
      {
        maxElapsed = TimeSpan.MaxValue;
      }
      else
      {
        try
        {
          maxElapsed += TimeSpan.FromMilliseconds(responseTimeout);
        }
        catch (OverflowException e)
        {
          throw BuildTimeoutOverflowException(e);
        }
      }

      stopwatch.Start();
      bool success = true;

      // The reply already received by QueryChannelString is tested first, so no further read
      // happens when it is the value line.
      if (TryMatchChannelValue(response, id, slot, out value))
        success = false;

      while (success)
      {
        response = ReceiveLine("\r", timeout);

        if (TryMatchChannelValue(response, id, slot, out value))
        {
          success = false;
        }
        else
        {
          // Non-matching lines go to ParseReport so interleaved status, measurement and error
          // reports still raise their events.
          ParseReport(response);
          if (stopwatch.Elapsed > maxElapsed)
          {
            throw new TimeoutException();
          }
        }
      }

      return value;
    }

    protected
    bool
    TryMatchActuatorNotPresent(
      string response,
      byte slot
    )
    {
      bool success      = false;
      if (response != null)
      {
        // Splits on single spaces and needs exactly four words. For example, "actuator 3 not
        // present\r" matches slot 3 but not slot 2, and a doubled space breaks the match.
        string[] values = response.Split(new string[] { " " }, StringSplitOptions.None);
        if (values.Length == 4)
        {
          try
          {
            success =   "actuator"             == values[0]
                    &&  slot                    == DdriveCodec.ParseUInt8(values[1])
                    &&  "not"                   == values[2]
                    &&  (   "present\r"                                     == values[3]
                        ||  "present\r\n"                                   == values[3]
                        ||  "present"                                        == values[3]
                        )
                        ;
          }
          catch (FormatException)
          {
          }
        }
      }
      // A null response or a slot word that fails to parse gives false rather than an exception.
      return success;
    }

    protected
    bool
    TryMatchChannelNotPresent(
      string response,
      byte slot
    )
    {
      bool success      = false;
      if (response != null)
      {
        // Same shape as the actuator check but with the first word "unit". For example, "unit 4
        // not present\r\n" matches slot 4.
        string[] values = response.Split(new string[] {" "}, StringSplitOptions.None);
        if (values.Length == 4)
        {
          try
          {
            success =   "unit"                   == values[0]
                    &&  slot                      == DdriveCodec.ParseUInt8(values[1])
                    &&  "not"                     == values[2]
                    &&  (   "present\r"                                     == values[3]
                        ||  "present\r\n"                                   == values[3]
                        ||  "present"                                        == values[3]
                        )
                        ;
          }
          catch (FormatException)
          {
          }
        }
      }
      return success;
    }

    protected
    bool
    TryMatchChannelValue(
      string response,
      string id,
      byte slot,
      out string value
    )
    {
      bool success = false;
      value = string.Empty;

      if (response != null)
      {
        // Needs exactly three comma fields, so a value containing a comma never matches. For
        // example, "kp,1,0.25\r\n" with id "kp" and slot 1 gives value "0.25".
        string[] values = response.Split(",".ToCharArray());
        if (values.Length == 3)
        {
          try
          {
            if (id == values[0] && slot == DdriveCodec.ParseUInt8(values[1]))
            {
              value = values[2];
              // \r\n is removed first, then a remaining lone \r. A trailing lone \n is left in
              // place.
              if (value.EndsWith("\r\n"))
                value = value.Remove(value.Length - "\r\n".Length);
              if (value.EndsWith("\r"))
                value = value.Remove(value.Length - "\r".Length);
              success = true;
            }
          }
          catch (FormatException)
          {
          }
        }
      }

      return success;
    }

    protected
    bool
    TryMatchUnitNotAvailable(
      string response
    )
    {
      bool success = false;
      if (response != null)
      {
        // Only these three exact texts match. The message carries no slot, and any extra spacing
        // or a different terminator fails.
        success =   response == "unit not available\r"
                ||  response == "unit not available\r\n"
                ||  response == "unit not available"
                    ;
      }
      return success;
    }

  }
}
