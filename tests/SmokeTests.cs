using System;
using DeviceStandIns;
using Welreto.Protocols;
using Welreto.Protocols.Ddrive;
using Xunit;

namespace Welreto.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void DdriveOverTcp()
        {
            var device = StandInDevice.Create("ddrive");
            int port = device.ListenTcp(0, 0);
            var services = new DdriveServices();
            using (var ddrive = services.ConnectDdrive(services.CreateTcpClientConnection("127.0.0.1", port, services.CreateConfiguration())))
            {
                ddrive.Initialize();
                ddrive.SetDesiredOutput(1, 3.5f);
                float value;
                ddrive.GetMeasuredValue(1, out value);
                Assert.Equal(3.5f, value);
                float[] chunk;
                ddrive.GetMeasuredValueChunk(out chunk);
                Assert.Equal(3.5f, chunk[1]);
                Assert.Throws<DdriveUnitNotPresentException>(() => ddrive.GetMeasuredValue(4, out value));
                int major, minor, build; bool equipped;
                ddrive.GetAmplifierVersion(1, out major, out minor, out build, out equipped);
                uint serial; bool valid;
                ddrive.GetSerialNumber(1, out serial, out valid);
                Assert.Equal(100001u, serial);
                double days;
                ddrive.GetActuatorOperatingTime(0, out days);
                Assert.Equal(2.0, days);
            }
        }

        [Fact]
        public void DdriveProOverTcp()
        {
            var device = StandInDevice.Create("ddrivepro");
            int port = device.ListenTcp(0, 2);
            using (var pro = new DdriveServices().ConnectDdriveProToTCPIPConnection("127.0.0.1", port))
            {
                pro.Initialize();
                DdriveProStatusBits status;
                pro.GetStatus(out status);
                pro.SetDesiredOutput(0, 4f);
                float position;
                pro.GetPosition(0, out position);
                Assert.Equal(4f, position);
            }
        }
    }
}
