/*
 * Drives Nv40Single over a pseudo-terminal, a VISA session and an FTDI device, each reaching an
 * NV40 device started by StandIns, and over scripted TCP peers that send bad prompts. The tests
 * cover reading identification and version from the prompt, setting and reading back the output in
 * open and closed loop, and turning a device error into Nv40SingleCommandErrorException. They also
 * cover each way Initialize rejects a missing, foreign or malformed prompt.
 */
using System;
using System.IO;
using Welreto.Ftd2xx;
using Welreto.Protocols;
using Welreto.Protocols.Nv40Single;
using Xunit;

namespace Welreto.Tests
{
    public class Nv40Tests
    {
        private readonly Nv40SingleServices _services = new Nv40SingleServices();

        public Nv40Tests()
        {
            StandIns.Ready();
        }

        [Fact]
        public void ConnectsOverSerialPortVisaAndFtd2xxAndIdentifies()
        {
            Nv40Single[] amplifiers = {
                _services.ConnectToSerialPort(StandIns.Pty("nv40")),
                _services.ConnectToVisaSession("ASRL1::INSTR"),
                _services.Connect(_services.CreateFtd2xxDeviceConnection(new Ftd2xxDeviceOpenBySerialNumberMethod("NV01"), _services.CreateConfiguration())) };
            foreach (var nv40 in amplifiers)
            {
                using (nv40)
                {
                    nv40.Initialize();
                    string identification;
                    nv40.GetIdentification(out identification);
                    // Both values come from the prompt NV1CL V4.30>: the text before the space is
                    // the identification, and 4.30 gives major 4 and minor 30.
                    Assert.Equal("NV1CL", identification);
                    int major, minor;
                    nv40.GetVersion(out major, out minor);
                    Assert.Equal(new[] { 4, 30 }, new[] { major, minor });
                }
            }
        }

        [Fact]
        public void SetsOutputThatIsMeasuredInBothLoopModes()
        {
            using (var nv40 = _services.ConnectToSerialPort(StandIns.Pty("nv40")))
            {
                nv40.Initialize();
                nv40.SetRemoteControlled(true);
                nv40.SetClosedLoopControlled(false);
                nv40.SetDesiredOutput(-12.345678f);
                float value;
                nv40.GetMeasuredValue(out value);
                // The readback has three decimals, so -12.345678 comes back as -12.346.
                Assert.Equal(-12.346f, value);
                nv40.SetClosedLoopControlled(true);
                nv40.SetDesiredOutput(0.123456789f);
                nv40.GetMeasuredValue(out value);
                Assert.Equal(0.123f, value);
                nv40.SetRemoteControlled(false);
            }
        }

        [Fact]
        public void DeviceErrorBecomesCommandErrorWithItsHResult()
        {
            using (var nv40 = _services.ConnectToSerialPort(StandIns.Pty("nv40")))
            {
                nv40.Initialize();
                nv40.SetClosedLoopControlled(true);
                // In closed loop 100 is refused with RangeViolation while 80 is accepted, and the
                // same instance stays usable after the error.
                var error = Assert.Throws<Nv40SingleCommandErrorException>(() => nv40.SetDesiredOutput(100f));
                Assert.Equal(Nv40SingleCommandError.RangeViolation, error.CommandError);
                Assert.Equal(unchecked((int)0x80040007), error.HResult);
                nv40.SetDesiredOutput(80f);
            }
        }

        [Fact]
        public void InitializeRejectsSilentForeignAndMalformedPrompts()
        {
            // A null prompt keeps the peer silent, so Initialize times out after the 50 ms read
            // timeout.
            Assert.Throws<TimeoutException>(() => InitializeAgainst(null));
            Assert.Contains("identification mismatch", Assert.Throws<IOException>(() => InitializeAgainst("NV2 V4.30>")).Message);
            // A version with two dots does not fit the expected major.minor form.
            Assert.Contains("unknown response", Assert.Throws<IOException>(() => InitializeAgainst("NV1CL V4.3.0>")).Message);
            // Digits that fail to parse reach the caller as an IOException wrapping the
            // FormatException.
            Assert.IsType<FormatException>(Assert.Throws<IOException>(() => InitializeAgainst("NV1CL V4.x>")).InnerException);
        }

        /// <summary>Initializes an NV40/1 whose peer answers every line with prompt, or stays silent.</summary>
        private void InitializeAgainst(string prompt)
        {
            // The short read timeout keeps the silent case fast.
            var configuration = new SerialConfiguration { ReadTimeout = 50 };
            using (var nv40 = _services.Connect(_services.CreateTcpClientConnection("127.0.0.1", StandIns.Peer(line => prompt), configuration)))
            {
                nv40.Initialize();
            }
        }
    }
}
