using System;
using System.Linq;
using System.Threading;
using Welreto.Protocols;
using Welreto.Protocols.Ddrive;
using Xunit;

namespace Welreto.Tests
{
    public class DdriveTests
    {
        private readonly DdriveServices _services = new DdriveServices();

        /// <summary>
        /// Runs StandIns.Ready ahead of each test, because xUnit builds one instance of the class
        /// per test.
        /// </summary>
        public DdriveTests()
        {
            StandIns.Ready();
        }

        [Fact]
        public void ConnectsOverSerialPortFtd2xxAndVisaAndIdentifies()
        {
            // A tty consumes the XON/XOFF framing under the XON/XOFF handshake of CreateConfiguration,
            // so over the pty the factory only opens and the exchange runs the XON/XOFF branch.
            _services.ConnectDdriveToSerialPort(StandIns.Pty("ddrive")).Dispose();
            // A separate configuration is created here, with XON/XOFF flow control set on it
            // before the serial connection is opened.
            var configuration = _services.CreateConfiguration();
            configuration.FlowControl = SerialFlowControls.XOnXOff;
            // There are three routes: the pty with that configuration, an FTD2XX device opened by
            // serial number "DD01", and a VISA resource.
            Ddrive[] controllers = {
                _services.ConnectDdrive(_services.CreateSerialPortConnection(StandIns.Pty("ddrive"), configuration)),
                _services.ConnectDdriveToFtd2xxDevice(new Ftd2xxDeviceOpenBySerialNumberMethod("DD01")),
                _services.ConnectDdriveToVisaSession("ASRL2::INSTR") };
            foreach (var ddrive in controllers)
            {
                using (ddrive)
                {
                    ddrive.Initialize();
                    // The buffers are purged after Initialize and before the first query.
                    ddrive.Purge();
                    string identification;
                    ddrive.GetIdentification(out identification);
                    Assert.Equal("DSM", identification);
                    int major, minor;
                    ddrive.GetVersion(out major, out minor);
                    Assert.Equal(new[] { 1, 2 }, new[] { major, minor });
                    string[] commands;
                    ddrive.GetCommandList(out commands);
                    // Only one entry of the command list is checked, as a sign that the whole list
                    // was parsed.
                    Assert.Contains("trgedge", commands);
                    ddrive.SetDesiredOutput(1, 2.5f);
                    float value;
                    // Slot 1 is written and then read back as a measured value.
                    ddrive.GetMeasuredValue(1, out value);
                    Assert.Equal(2.5f, value);
                }
            }
        }

        [Fact]
        public void Ddrive30Dv50ConnectsOverSerialPortAndVisa()
        {
            // As with the d-Drive above, the pty route through the factory is only opened and
            // disposed.
            _services.ConnectDdrive30Dv50ToSerialPort(StandIns.Pty("ddrive30dv50")).Dispose();
            var configuration = _services.CreateConfiguration();
            // This device gets RTS/CTS flow control, unlike the XON/XOFF used for the d-Drive.
            configuration.FlowControl = SerialFlowControls.RtsCts;
            Ddrive30Dv50[] controllers = {
                _services.ConnectDdrive30Dv50(_services.CreateSerialPortConnection(StandIns.Pty("ddrive30dv50"), configuration)),
                _services.ConnectDdrive30Dv50ToVisaSession("ASRL3::INSTR") };
            foreach (var dv50 in controllers)
            {
                using (dv50)
                {
                    dv50.Initialize();
                    string identification;
                    dv50.GetIdentification(out identification);
                    Assert.Equal("AP", identification);
                    dv50.SetDesiredOutput(7.25f);
                    float value;
                    dv50.GetMeasuredValue(out value);
                    Assert.Equal(7.25f, value);
                    dv50.SetFanActive(true);
                    bool active;
                    dv50.GetFanActive(out active);
                    Assert.True(active);
                    // Switching the global number format to scientific must not change the parsed
                    // value, so the measured value is read again below and compared with the same
                    // 7.25.
                    dv50.SetScientificGlobalFormat(true);
                    dv50.GetScientificGlobalFormat(out active);
                    Assert.True(active);
                    dv50.GetMeasuredValue(out value);
                    Assert.Equal(7.25f, value);
                }
            }
        }

        [Fact]
        public void ReadsChunksClosedLoopStatusAndErrors()
        {
            using (var ddrive = Connect())
            {
                // Closed loop is turned on for channel 0 only, and the read of channel 1 below
                // stays false.
                ddrive.SetClosedLoopControlled(0, true);
                bool active;
                ddrive.GetClosedLoopControlled(0, out active);
                Assert.True(active);
                ddrive.GetClosedLoopControlled(1, out active);
                Assert.False(active);
                DdriveStatusBits status;
                ddrive.GetStatusBits(0, out status);
                // The status is masked to the two bits under test, so any other bits that are set
                // do not affect the comparison.
                Assert.Equal(DdriveStatusBits.ClosedLoopControlled | DdriveStatusBits.ActuatorPluggedIn, status & (DdriveStatusBits.ClosedLoopControlled | DdriveStatusBits.ActuatorPluggedIn));
                DdriveStatusBits[] statusChunk;
                ddrive.GetStatusBitsChunk(out statusChunk);
                // Index 0 of the chunk must equal the single read of channel 0. Index 4 is None,
                // which matches slot 4 being absent in AbsentSlotThrowsUnitNotPresent.
                Assert.Equal(status, statusChunk[0]);
                Assert.Equal(DdriveStatusBits.None, statusChunk[4]);
                ddrive.SetDesiredOutput(1, 9f);
                float[] values;
                ddrive.GetMeasuredValueChunk(out values);
                // Chunk entries are indexed by slot, so values[1] is the output just set on slot
                // 1.
                Assert.Equal(9f, values[1]);
                DdriveErrors errors;
                ddrive.GetErrors(0, out errors);
                Assert.Equal(DdriveErrors.None, errors);
                DdriveErrors[] errorsChunk;
                ddrive.GetErrorsChunk(out errorsChunk);
                Assert.Equal(DdriveErrors.None, errorsChunk[0]);
            }
        }

        [Fact]
        public void ChangesControllerSettings()
        {
            using (var ddrive = Connect())
            {
                float p, i, d;
                ddrive.SetPid(0, 1.5f, 0.25f, 0.125f);
                ddrive.GetPid(0, out p, out i, out d);
                Assert.Equal(new[] { 1.5f, 0.25f, 0.125f }, new[] { p, i, d });
                // After the reset, the read-back gives the defaults 0.5, 0.1 and 0.
                ddrive.SetPidToDefaults(0);
                ddrive.GetPid(0, out p, out i, out d);
                Assert.Equal(new[] { 0.5f, 0.1f, 0f }, new[] { p, i, d });
                float slewRate;
                ddrive.SetSlewRate(0, 12.5f);
                ddrive.GetSlewRate(0, out slewRate);
                Assert.Equal(12.5f, slewRate);
                DdriveFilters filters;
                ddrive.SetFilters(0, DdriveFilters.LowPass);
                ddrive.GetFilters(0, out filters);
                Assert.Equal(DdriveFilters.LowPass, filters);
                int notch, bandWidth, lowPass;
                ddrive.SetFilterParameters(0, 600, 60, 2000);
                ddrive.GetFilterParameters(0, out notch, out bandWidth, out lowPass);
                Assert.Equal(new[] { 600, 60, 2000 }, new[] { notch, bandWidth, lowPass });
                bool formatting;
                ddrive.SetActuatorFormattingOnStartUp(0, true);
                ddrive.GetActuatorFormattingOnStartUp(0, out formatting);
                Assert.True(formatting);
                // Formatting is interrupted right after it is enabled for start-up; the test only
                // requires that the call does not throw.
                ddrive.BreakActuatorFormatting(0);
                double days;
                ddrive.GetActuatorOperatingTime(0, out days);
                // The operating time comes back in days, as a double.
                Assert.Equal(2.0, days);
                float temperature;
                ddrive.GetTemperature(0, out temperature);
                Assert.Equal(31.5f, temperature);
                int dsp;
                ddrive.GetDspVersion(0, out dsp);
                Assert.Equal(104, dsp);
            }
        }

        [Fact]
        public void DrivesGeneratorsModulationMonitorScanAndTrigger()
        {
            using (var ddrive = Connect())
            {
                float frequency, amplitude, offset, duty, time;
                ddrive.SetSineGeneratorParameters(0, 10f, 2f, 1f);
                ddrive.GetSineGeneratorParameters(0, out frequency, out amplitude, out offset);
                Assert.Equal(new[] { 10f, 2f, 1f }, new[] { frequency, amplitude, offset });
                ddrive.SetTriangleGeneratorParameters(0, 20f, 3f, 1.5f, 40f);
                ddrive.GetTriangleGeneratorParameters(0, out frequency, out amplitude, out offset, out duty);
                Assert.Equal(new[] { 20f, 3f, 1.5f, 40f }, new[] { frequency, amplitude, offset, duty });
                ddrive.SetRectangleGeneratorParameters(0, 30f, 4f, 2f, 60f);
                ddrive.GetRectangleGeneratorParameters(0, out frequency, out amplitude, out offset, out duty);
                Assert.Equal(new[] { 30f, 4f, 2f, 60f }, new[] { frequency, amplitude, offset, duty });
                ddrive.SetNoiseGeneratorParameters(0, 5f, 2.5f);
                ddrive.GetNoiseGeneratorParameters(0, out amplitude, out offset);
                Assert.Equal(new[] { 5f, 2.5f }, new[] { amplitude, offset });
                ddrive.SetSweepGeneratorParameters(0, 6f, 3f, 8f);
                ddrive.GetSweepGeneratorParameters(0, out amplitude, out offset, out time);
                Assert.Equal(new[] { 6f, 3f, 8f }, new[] { amplitude, offset, time });
                DdriveGenerator generator;
                ddrive.SetGenerator(0, DdriveGenerator.Sweep);
                ddrive.GetGenerator(0, out generator);
                Assert.Equal(DdriveGenerator.Sweep, generator);
                bool on;
                ddrive.SetModulating(0, true);
                ddrive.GetModulating(0, out on);
                Assert.True(on);
                DdriveMonitorSource monitor;
                ddrive.SetMonitorSource(0, DdriveMonitorSource.ActuatorVoltage);
                ddrive.GetMonitorSource(0, out monitor);
                Assert.Equal(DdriveMonitorSource.ActuatorVoltage, monitor);
                DdriveScanSource scanSource;
                // The scan source is set before scanning is turned on, and both are read back
                // afterwards.
                ddrive.SetScanSource(0, DdriveScanSource.TriangleGenerator);
                ddrive.SetScanning(0, true);
                ddrive.GetScanning(0, out on);
                Assert.True(on);
                ddrive.GetScanSource(0, out scanSource);
                Assert.Equal(DdriveScanSource.TriangleGenerator, scanSource);
                DdriveTriggerEdges edges;
                ddrive.SetTriggerEdges(0, DdriveTriggerEdges.Both);
                ddrive.GetTriggerEdges(0, out edges);
                Assert.Equal(DdriveTriggerEdges.Both, edges);
                float start, end, interval;
                int length;
                ddrive.SetTriggerParameters(0, 1f, 9f, 0.5f, 20);
                ddrive.GetTriggerParameters(0, out start, out end, out interval, out length);
                Assert.Equal(new[] { 1f, 9f, 0.5f, 20f }, new[] { start, end, interval, length });
            }
        }

        [Fact]
        public void ReportsReachTheObserversAndTheQueue()
        {
            using (var ddrive = Connect())
            {
                // One DdriveReportsQueue is attached as both the known-report observer and the
                // unknown-report observer.
                var queue = new DdriveReportsQueue();
                ddrive.AttachReportsObserver(queue);
                ddrive.AttachUnknownReportsObserver(queue);
                // Scientific measurement format is switched on before the reports start, so the
                // cyclic values must parse in that format to give back 4.5.
                ddrive.SetScientificMeasurementFormat(true);
                ddrive.SetDesiredOutput(1, 4.5f);
                ddrive.SetReports(DdriveReports.All);
                // 300 ms is left for reports to arrive before ConsumeReports moves them into the
                // queue.
                Thread.Sleep(300);
                ddrive.ConsumeReports();
                byte slot;
                float value;
                // At least three cyclic measurements are expected.
                Assert.True(queue.CyclicMeasurementCount >= 3);
                // Entries are dequeued until one for slot 1 turns up. If the queue runs out first,
                // the loop ends as well, and the assert below decides the result.
                while (queue.DequeueCyclicMeasurement(out slot, out value) && slot != 1)
                {
                }
                Assert.Equal(new object[] { (byte)1, 4.5f }, new object[] { slot, value });
                DdriveStatusBits status;
                Assert.True(queue.DequeueStatus(out slot, out status));
                // No unknown reports, which means every report line received was recognized.
                Assert.Equal(0, queue.UnknownReportCount);
                // Reports are cut back to errors only before disposal.
                ddrive.SetReports(DdriveReports.ErrorsOnly);
            }
        }

        [Fact]
        public void ReportsGoToTheTraceUntilAnObserverIsAttached()
        {
            // The trace listener is added before connecting, because reports that arrive with no
            // observer attached are written to the trace.
            var trace = new System.IO.StringWriter();
            var listener = new System.Diagnostics.TextWriterTraceListener(trace);
            System.Diagnostics.Trace.Listeners.Add(listener);
            using (var ddrive = Connect())
            {
                ddrive.SetReports(DdriveReports.StatusBits);
                Thread.Sleep(300);
                ddrive.ConsumeReports();
                ddrive.SetReports(DdriveReports.ErrorsOnly);
            }
            // The listener is removed only after the controller is disposed, so that it also
            // captures anything traced during disposal.
            System.Diagnostics.Trace.Listeners.Remove(listener);
            Assert.Contains(": statusBits[0] = ", trace.ToString());
        }

        [Fact]
        public void ReadsVersionsAndSerialAndRevisionNumbers()
        {
            using (var ddrive = Connect())
            {
                int major, minor, build;
                bool equipped;
                // Slot 1 has an amplifier fitted, and slot 4 reports that it is not fitted.
                ddrive.GetAmplifierVersion(1, out major, out minor, out build, out equipped);
                Assert.Equal(new[] { 2, 1, 17 }, new[] { major, minor, build });
                Assert.True(equipped);
                ddrive.GetAmplifierVersion(4, out major, out minor, out build, out equipped);
                Assert.False(equipped);
                ddrive.GetDisplayVersion(out major, out minor, out build, out equipped);
                Assert.Equal(6, minor);
                ddrive.GetEdsVersion(out major, out minor, out build, out equipped);
                Assert.Equal(7, minor);
                uint number;
                bool valid;
                // Slot 1 has serial number 100001 and revision 4, and the serial number of the
                // empty slot 4 is flagged as not valid.
                ddrive.GetSerialNumber(1, out number, out valid);
                Assert.Equal(100001u, number);
                ddrive.GetRevisionNumber(1, out number, out valid);
                Assert.Equal(4u, number);
                ddrive.GetSerialNumber(4, out number, out valid);
                Assert.False(valid);
            }
        }

        [Fact]
        public void CodecReadsHexAndInvariantNumbersAndRejectsSignsAndOverflow()
        {
            // A hex prefix is accepted with either a lower-case or an upper-case x: "0x1F" gives
            // 31.
            Assert.Equal(31, DdriveCodec.ParseUInt16("0x1F"));
            Assert.Equal(0xABCDu, DdriveCodec.ParseUInt32("0XABCD"));
            // Invariant culture reads the comma as a group separator, so "1,000.5" gives 1000.5;
            // an exponent works too, so "-1.5e3" gives -1500.
            Assert.Equal(1000.5f, DdriveCodec.ParseFloat32("1,000.5"));
            Assert.Equal(-1500f, DdriveCodec.ParseFloat32("-1.5e3"));
            // "2" reads as true, so a true value is not only "1".
            Assert.True(DdriveCodec.ParseBoolean("2"));
            // A leading sign or space gives a FormatException.
            Assert.Throws<FormatException>(() => DdriveCodec.ParseUInt16("+5"));
            Assert.Throws<FormatException>(() => DdriveCodec.ParseUInt32(" 5"));
            // Out-of-range values also give a FormatException rather than an overflow: 70000 is
            // above 65535, and 256 is above 255.
            Assert.Throws<FormatException>(() => DdriveCodec.ParseUInt16("70000"));
            Assert.Throws<FormatException>(() => DdriveCodec.ParseUInt8("256"));
            Assert.Throws<FormatException>(() => DdriveCodec.ParseFloat32(null));
            // The command name and its arguments are joined with commas and ended with CR, and the
            // float is written as "0.25".
            Assert.Equal("sr,1,0.25\r", DdriveCodec.TextEncoding.GetString(DdriveCodec.BuildCommand("sr", "1", DdriveCodec.BuildFloat32(0.25f))));
            // 0 µs gives 1 cycle, 30 µs gives 2 cycles, and 9999 µs gives 255, the largest byte
            // value.
            Assert.Equal(new byte[] { 1, 2, 255 }, new[] { DdriveCodec.MicrosecondsToCycles(0), DdriveCodec.MicrosecondsToCycles(30), DdriveCodec.MicrosecondsToCycles(9999) });
        }

        [Fact]
        public void AbsentSlotThrowsUnitNotPresent()
        {
            using (var ddrive = Connect())
            {
                float value;
                // Writing to the absent slot 4 does not throw, but reading from it does.
                ddrive.SetDesiredOutput(4, 1f);
                Assert.Throws<DdriveUnitNotPresentException>(() => ddrive.GetMeasuredValue(4, out value));
                // The same exception is raised for a slew rate on slot 5 and for scanning on slot
                // 2.
                Assert.Throws<DdriveUnitNotPresentException>(() => ddrive.SetSlewRate(5, 1f));
                Assert.Throws<DdriveUnitNotPresentException>(() => ddrive.SetScanning(2, true));
            }
        }

        [Fact]
        public void ConvertsStatusBits()
        {
            DdriveFilters filters;
            // The two filter bits together decode to All.
            _services.ConvertStatusBitsToFilters(DdriveStatusBits.Filters0 | DdriveStatusBits.Filters1, out filters);
            Assert.Equal(DdriveFilters.All, filters);
            DdriveMeasurementSystem system;
            _services.ConvertStatusBitsToMeasurementSystem(DdriveStatusBits.MeasurementSystem1, out system);
            Assert.Equal(DdriveMeasurementSystem.Capacitive, system);
            DdriveGenerator generator;
            DdriveScanSource scanSource;
            // The same generator-or-scan-source bits are decoded both ways. Bits 0 and 1 give
            // Rectangle as a generator and None as a scan source.
            var rectangle = DdriveStatusBits.GeneratorOrScanSource0 | DdriveStatusBits.GeneratorOrScanSource1;
            _services.ConvertStatusBitsToGenerator(rectangle, out generator);
            _services.ConvertStatusBitsToScanSource(rectangle, out scanSource);
            Assert.Equal(new object[] { DdriveGenerator.Rectangle, DdriveScanSource.None }, new object[] { generator, scanSource });
            // Bits 1 and 2 decode the other way round: None as a generator, and SineGenerator as a
            // scan source.
            var sineScan = DdriveStatusBits.GeneratorOrScanSource1 | DdriveStatusBits.GeneratorOrScanSource2;
            _services.ConvertStatusBitsToGenerator(sineScan, out generator);
            _services.ConvertStatusBitsToScanSource(sineScan, out scanSource);
            Assert.Equal(new object[] { DdriveGenerator.None, DdriveScanSource.SineGenerator }, new object[] { generator, scanSource });
        }

        /// <summary>
        /// Opens the FTD2XX device by its description "d-Drive" and initializes it, without the
        /// Purge used in the first test.
        /// </summary>
        private Ddrive Connect()
        {
            var ddrive = _services.ConnectDdriveToFtd2xxDevice(new Ftd2xxDeviceOpenByDescriptionMethod("d-Drive"));
            ddrive.Initialize();
            return ddrive;
        }
    }
}
