using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Welreto.Protocols;
using Welreto.Protocols.Ddrive;
using Xunit;

namespace Welreto.Tests
{
    public class DdriveProTests
    {
        /// <summary>
        /// A fresh DdriveServices for every test, since xUnit builds a new instance of the class
        /// for each test method.
        /// </summary>
        private readonly DdriveServices _services = new DdriveServices();

        public DdriveProTests()
        {
            // Called in the constructor so that it runs ahead of every test method.
            StandIns.Ready();
        }

        [Fact]
        public void ConnectsOverEveryMediumAndBecomesReady()
        {
            int port = StandIns.Tcp("ddrivepro");
            DdrivePro[] controllers = {
                _services.ConnectDdrivePro(_services.CreateTcpClientConnection("127.0.0.1", StandIns.Tcp("ddrivepro", 0), _services.CreateConfiguration())),
                _services.ConnectDdriveProUSB(_services.CreateTcpClientConnection("127.0.0.1", StandIns.Tcp("ddrivepro", 1), _services.CreateConfiguration())),
                _services.ConnectDdriveProTCP(_services.CreateTcpClientConnection("127.0.0.1", port, _services.CreateConfiguration())),
                _services.ConnectDdriveProToSerialPort(StandIns.Pty("ddrivepro", 0)),
                _services.ConnectDdriveProToUSB(StandIns.Pty("ddrivepro", 1)),
                _services.ConnectDdriveProToTCPHostConnection("localhost", port),
                _services.ConnectDdriveProToTCPIPConnection("127.0.0.1", port),
                _services.ConnectDdriveProToVisaSession("ASRL4::INSTR") };
            foreach (var pro in controllers)
            {
                using (pro)
                {
                    // Every connection goes through the same order as the Ready helper:
                    // Initialize, GetProperties, then GetStatus.
                    pro.Initialize();
                    pro.GetProperties();
                    // GetProperties alone leaves the controller not ready; only the GetStatus call
                    // below sets isDeviceReady.
                    Assert.False(pro.isDeviceReady);
                    DdriveProStatusBits status;
                    pro.GetStatus(out status);
                    Assert.True(pro.isDeviceReady);
                    // Channel 1 is written and then read back as a position, so the value must
                    // come back unchanged through each medium.
                    pro.SetDesiredOutput(1, 3.5f);
                    float position;
                    pro.GetPosition(1, out position);
                    Assert.Equal(3.5f, position);
                }
            }
        }

        [Fact]
        public void IdentifiesAndRefusesChannelCallsUntilReady()
        {
            // Connect stops before GetStatus, so this test starts with queries that do not address
            // a channel.
            using (var pro = Connect())
            {
                string identification;
                pro.GetIdentification(out identification);
                Assert.Equal("dDrive pro", identification);
                int major, minor, build;
                pro.GetVersion(out major, out minor);
                Assert.Equal(new[] { 1, 1 }, new[] { major, minor });
                pro.GetVersionFront(out major, out minor, out build);
                Assert.Equal(new[] { 1, 4, 7 }, new[] { major, minor, build });
                DateTime date;
                pro.GetVDateMain(out date);
                Assert.Equal(new DateTime(2026, 12, 24, 12, 0, 0), date);
                uint main, front, power;
                pro.GetControllerSerialNumbers(out main, out front, out power);
                // Of the three serial numbers, only the main one is checked.
                Assert.Equal(4712u, main);
                float position;
                // Switching the device off and then refreshing the status leaves it not ready, so
                // the channel read and write below throw InvalidOperationException.
                pro.SetDeviceOnOff(false);
                DdriveProStatusBits status;
                pro.GetStatus(out status);
                Assert.Throws<InvalidOperationException>(() => pro.GetPosition(0, out position));
                Assert.Throws<InvalidOperationException>(() => pro.SetDesiredOutput(0, 1f));
            }
        }

        [Fact]
        public void ChangesChannelAndControllerSettings()
        {
            // Ready adds the GetStatus call, which the channel calls in this test need.
            using (var pro = Ready())
            {
                bool on;
                pro.SetClosedLoopControlled(0, true);
                pro.GetClosedLoopControlled(0, out on);
                Assert.True(on);
                string text;
                pro.GetActuatorDescription(0, out text);
                Assert.Equal("PSH 15 SG", text);
                float closedMin, closedMax, openMin, openMax;
                pro.GetActuatorLimits(0, out closedMin, out closedMax, out openMin, out openMax);
                // The limits come back in the order closed-loop minimum, closed-loop maximum,
                // open-loop minimum, open-loop maximum.
                Assert.Equal(new[] { 0f, 15f, -20f, 130f }, new[] { closedMin, closedMax, openMin, openMax });
                float kp, ki, kd, notch, bandWidth, lowPass;
                pro.SetPid(1, 2f, 0.5f, 0.25f);
                pro.GetPid(1, out kp, out ki, out kd);
                Assert.Equal(new[] { 2f, 0.5f, 0.25f }, new[] { kp, ki, kd });
                pro.SetFilterParameters(1, 600f, 60f, 2000f);
                pro.GetFilterParameters(1, out notch, out bandWidth, out lowPass);
                Assert.Equal(new[] { 600f, 60f, 2000f }, new[] { notch, bandWidth, lowPass });
                DdriveFilters filters;
                pro.SetFilters(1, DdriveFilters.All);
                pro.GetFilters(1, out filters);
                Assert.Equal(DdriveFilters.All, filters);
                string ip, subnet, gateway, mac, host;
                uint port;
                bool dhcp;
                pro.GetTCPConfig(out ip, out port, out subnet, out gateway, out mac, out host, out dhcp);
                Assert.Equal("127.0.0.1", ip);
                // Only the year is checked in the returned text, so the order of the first two
                // arguments and the text layout are not pinned down.
                pro.SetDate(1, 2, 2027);
                pro.GetDate(out text);
                Assert.Contains("2027", text);
                int dspVersion;
                pro.GetDspVersion(out dspVersion, out text);
                Assert.Equal(new object[] { 3, "24.12.2026" }, new object[] { dspVersion, text });
                pro.SetSoftstart(true);
                pro.GetSoftstart(out on);
                Assert.True(on);
                float percent;
                // Channel 0 is in closed loop (set above) with a closed-loop maximum of 15. An
                // output of 7.5 is therefore consistent with the expected 7.5 / 15 × 100 = 50
                // percent.
                pro.SetDesiredOutput(0, 7.5f);
                pro.GetMeasurementPercent(0, out percent);
                Assert.Equal(50f, percent);
            }
        }

        [Fact]
        public void DrivesGeneratorsTriggerAndDataRecorder()
        {
            using (var pro = Ready())
            {
                float frequency, amplitude, offset, symmetry, rate;
                uint cycles;
                pro.SetSineGeneratorParameters(0, 10f, 2f, 1f, 0.5f, 3);
                pro.GetSineGeneratorParameters(0, out frequency, out amplitude, out offset, out rate, out cycles);
                // The uint cycle count is widened to float so that it fits the same array as the
                // other values, so 3u is compared as 3f.
                Assert.Equal(new[] { 10f, 2f, 1f, 0.5f, 3f }, new[] { frequency, amplitude, offset, rate, cycles });
                pro.SetTriangleGeneratorParameters(0, 20f, 3f, 1.5f, 40f, 0.5f, 2);
                pro.GetTriangleGeneratorParameters(0, out frequency, out amplitude, out offset, out symmetry, out rate, out cycles);
                Assert.Equal(40f, symmetry);
                uint start, end, count, arbitraryOffset, time;
                // The arguments are read back in the order of the out names: start, end, count,
                // offset, time.
                pro.SetArbitraryGeneratorParameters(0, 1, 100, 2, 0, 10);
                pro.GetArbitraryGeneratorParameters(0, out start, out end, out count, out arbitraryOffset, out time);
                Assert.Equal(new[] { 1u, 100u, 2u, 0u, 10u }, new[] { start, end, count, arbitraryOffset, time });
                pro.SetVectorGeneratorParameters(0, 5);
                pro.GetVectorGeneratorParameters(0, out cycles);
                Assert.Equal(5u, cycles);
                DdriveGenerator generator;
                pro.SetGenerator(0, DdriveGenerator.Triangle);
                pro.GetGenerator(0, out generator);
                Assert.Equal(DdriveGenerator.Triangle, generator);
                bool run1, run2, run3;
                // Three run flags go out and come back in the same order.
                pro.SetRunGenerator(true, false, true);
                pro.GetRunGenerator(out run1, out run2, out run3);
                Assert.Equal(new[] { true, false, true }, new[] { run1, run2, run3 });
                DdriveTriggerEdges edges;
                pro.SetTriggerEdges(0, DdriveTriggerEdges.Falling);
                pro.GetTriggerEdges(0, out edges);
                Assert.Equal(DdriveTriggerEdges.Falling, edges);
                float triggerStart, triggerEnd, interval;
                int length;
                pro.SetTriggerParameters(0, 1f, 9f, 0.5f, 20);
                pro.GetTriggerParameters(0, out triggerStart, out triggerEnd, out interval, out length);
                Assert.Equal(new[] { 1f, 9f, 0.5f, 20f }, new[] { triggerStart, triggerEnd, interval, length });

                // Channel 0 is set to 6 before recording, so every sample read from the recorder
                // below is expected to be 6.
                pro.SetDesiredOutput(0, 6f);
                // The recorder length of 3 matches the three samples requested from each read
                // below.
                pro.SeDatarecorderLength(0, 3);
                uint recorderLength;
                pro.GetDatarecorderLength(0, out recorderLength);
                Assert.Equal(3u, recorderLength);
                // The recorder is stopped right after it starts, and the reads below still return
                // three samples.
                pro.StartDatarecorder();
                pro.StopDatarecorder();
                uint index1, index2, index3;
                // The three read indices come back in the order they were set.
                pro.SetDatarecorderReadIndex(5, 6, 7);
                pro.GetDatarecorderReadIndex(out index1, out index2, out index3);
                Assert.Equal(new[] { 5u, 6u, 7u }, new[] { index1, index2, index3 });
                float[] recorded;
                // With OK messages off the read ends when no more samples come; with them on, at OK.
                pro.GetDatarecorderReadChannel(0, out recorded, 3);
                Assert.Equal(new[] { 6f, 6f, 6f }, recorded);
                // This turns on OK messages through the third of the three flags. The same read is
                // then repeated, so that both ways a read can end are covered.
                pro.SetPropOKCommand(false, false, true);
                pro.GetDatarecorderReadChannel(0, out recorded, 3);
                Assert.Equal(new[] { 6f, 6f, 6f }, recorded);
                // A query ends at its OK (about one 200 ms read each) and does not wait out another
                // line after it.
                var watch = Stopwatch.StartNew();
                for (int i = 0; i < 5; i++) pro.GetDatarecorderLength(0, out recorderLength);
                // At about 200 ms per query, five queries take roughly 1000 ms. If each also
                // waited out one more 200 ms read, they would take about 2000 ms, which is past
                // the 1500 ms bound.
                Assert.InRange(watch.ElapsedMilliseconds, 0, 1500);
            }
        }

        [Fact]
        public void RejectedCommandThrowsCommandErrorAndReportsReachTheObserver()
        {
            using (var pro = Ready())
            {
                // Turning on command errors through the third flag makes a rejected command throw
                // instead of passing silently.
                pro.SetPropCommandError(false, false, true);
                // Channel 2 is rejected here, and the exception carries the device error code
                // 0x400.
                var error = Assert.Throws<DdriveProCommandErrorException>(() => pro.SetClosedLoopControlled(2, true));
                Assert.Equal(0x400u, error.Error);
                uint lastError;
                // GetCError returns the same code after the throw.
                pro.GetCError(out lastError);
                Assert.Equal(0x400u, lastError);
                var observer = new ProObserver();
                // The observer is attached before reports are switched on, so it receives every
                // report that ConsumeReports hands over.
                pro.AttachProReportsObserver(observer);
                pro.SetDesiredOutput(1, 2.5f);
                pro.SetAutomeasure(1, true);
                pro.SetPropStatus(false, false, true);
                // If reports come every 100 ms, as StandInDevice.StartReports sends them, 300 ms
                // allows for about three rounds.
                Thread.Sleep(300);
                // The asserts follow ConsumeReports, which is what passes the received reports on
                // to the attached observer.
                pro.ConsumeReports();
                Assert.Contains(2.5f, observer.Positions);
                Assert.Contains(0x20000000u, observer.Statuses);
            }
        }

        [Fact]
        public void UnmatchedControllerReplyAndUnfinishedTrailingTextEndAtTheTimeout()
        {
            // The peer answers "ID" with the identification followed by an unterminated "sta". It
            // answers any other line with the first comma field of that line plus ",4711"; for
            // example, "XY,1" gets "XY,4711\r\n".
            using (var pro = _services.ConnectDdriveProToTCPIPConnection("127.0.0.1",
                StandIns.Peer(line => line == "ID" ? "dDrive pro\r\nsta" : line.Split(',')[0] + ",4711\r\n")))
            {
                // LongRunning gives the calls a thread of their own, so reads that block until
                // their timeout do not hold a pool thread.
                var calls = Task.Factory.StartNew(() =>
                {
                    uint main, front, power;
                    pro.GetControllerSerialNumbers(out main, out front, out power);
                    // Main stays 0, so the echoed ",4711" reply is not taken as the serial-number
                    // answer, and the call ends at its timeout instead.
                    Assert.Equal(0u, main);
                    string identification;
                    pro.GetIdentification(out identification);
                    // The identification still parses, even though the trailing "sta" is never
                    // finished.
                    Assert.Equal("dDrive pro", identification);
                }, TaskCreationOptions.LongRunning);
                // Wait returns false if the calls have not finished within 5 s. An assertion that
                // fails inside the task instead makes Wait throw an AggregateException that wraps
                // it.
                Assert.True(calls.Wait(5000));
            }
        }

        /// <summary>
        /// Leaves the controller initialized with its properties read but not yet ready; GetStatus
        /// is still needed before channel calls.
        /// </summary>
        private DdrivePro Connect()
        {
            var pro = _services.ConnectDdriveProToTCPIPConnection("127.0.0.1", StandIns.Tcp("ddrivepro"));
            pro.Initialize();
            pro.GetProperties();
            return pro;
        }

        /// <summary>
        /// Connect plus GetStatus, which sets isDeviceReady so that the channel calls no longer
        /// throw.
        /// </summary>
        private DdrivePro Ready()
        {
            var pro = Connect();
            DdriveProStatusBits status;
            pro.GetStatus(out status);
            return pro;
        }

        /// <summary>
        /// Records the positions and statuses it is given; percent updates are ignored.
        /// </summary>
        private sealed class ProObserver : IDriveProReportsObserver
        {
            public readonly List<float> Positions = new List<float>();
            public readonly List<uint> Statuses = new List<uint>();

            public void UpdatePosition(object sender, byte slot, float value) { Positions.Add(value); }

            public void UpdatePercent(object sender, ushort percent) { }

            public void UpdateStatus(object sender, uint status) { Statuses.Add(status); }
        }
    }
}
