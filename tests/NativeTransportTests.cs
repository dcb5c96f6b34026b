/*
 * Exercises the native FTDI and VISA wrappers, and the SerialProtocolServices connections built on
 * them, against the devices and resources that StandIns puts in the environment. Each path writes
 * a CR to the device registered as NV01 or ASRL1 and takes back its 12-byte prompt. It then checks
 * what an empty read does: the raw FTDI read returns 0, the raw VISA read throws a timeout status,
 * and both protocol connections throw TimeoutException.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Welreto.Ftd2xx;
using Welreto.Protocols;
using Welreto.Visa;
using Xunit;

namespace Welreto.Tests
{
    public class NativeTransportTests
    {
        public NativeTransportTests()
        {
            // This must run before the first native call, because the libraries read their device
            // lists from the environment only on first use.
            StandIns.Ready();
        }

        [Fact]
        public void Ftd2xxListsOpensAndRelaysBytes()
        {
            var services = new Ftd2xxServices();
            var devices = services.FetchDeviceInfoList();
            Assert.Equal(2, devices.Count);
            Assert.True(services.GetLibraryVersion() > new Version(0, 0));
            using (var device = services.CreateDevice())
            {
                device.OpenBySerialNumber("NV01");
                device.SetBaudRate(9600);
                device.SetTimeouts(200, 200);
                var info = device.GetDeviceInfo();
                Assert.Equal(new[] { "NV01", "NV40" }, new[] { info.SerialNumber, info.Description });
                Assert.Equal(Ftd2xxModemStates.ClearToSend | Ftd2xxModemStates.DataSetReady | Ftd2xxModemStates.DataCarrierDetect, device.GetModemStatus());
                device.SetRequestToSend(false);
                // Clearing RTS drops ClearToSend while DSR and DCD stay, so this device's CTS
                // follows its own RTS.
                Assert.Equal(Ftd2xxModemStates.DataSetReady | Ftd2xxModemStates.DataCarrierDetect, device.GetModemStatus());
                device.Write(Encoding.ASCII.GetBytes("\r"), 0, 1);
                var prompt = new byte[12];
                Assert.Equal(12, device.Read(prompt, 0, 12));
                Assert.Equal("NV1CL V4.30>", Encoding.ASCII.GetString(prompt));
                // With no data left, the raw read returns 0 after the 200 ms timeout instead of
                // throwing.
                Assert.Equal(0, device.Read(prompt, 0, 1));
            }
            using (var device = services.CreateDevice())
            {
                // The raw wrapper reports an unknown serial as Ftd2xxStatusException, while
                // SerialProtocolServices turns the same case into IOException.
                Assert.Throws<Ftd2xxStatusException>(() => device.OpenBySerialNumber("missing"));
            }
        }

        [Fact]
        public void VisaFindsOpensAndRelaysBytes()
        {
            // Only the four ASRL resources exist, listed in registration order, so the GPIB
            // pattern yields an empty sequence.
            Assert.Equal(new[] { "ASRL1::INSTR", "ASRL2::INSTR", "ASRL3::INSTR", "ASRL4::INSTR" }, new VisaServices().FindResources("ASRL?*::INSTR").ToArray());
            Assert.Empty(new VisaServices().FindResources("GPIB?*::INSTR"));
            using (var session = new VisaSession("ASRL1::INSTR"))
            {
                session.SetTimeout(200);
                session.Write(Encoding.ASCII.GetBytes("\r"), 0, 1);
                System.Threading.Thread.Sleep(100);
                Assert.Equal(12, session.CountAvailableBytes());
                session.Flush(VisaBufs.Read | VisaBufs.IoInBuffer);
                Assert.Equal(0, session.CountAvailableBytes());
                // The input buffer was flushed, so this read waits the full 200 ms and throws,
                // unlike the FTDI read that returns 0.
                var status = Assert.Throws<VisaStatusException>(() => session.Read(new byte[1], 0, 1));
                Assert.Equal(VisaStatus.ErrorTimeout, status.Status);
            }
        }

        [Fact]
        public void SerialProtocolServicesOpenFtd2xxByEveryMethodAndVisa()
        {
            var services = new SerialProtocolServices();
            var configuration = new SerialConfiguration { ReadTimeout = 200, WriteTimeout = 200 };
            // All four methods reach the same device: index 1 is the second entry, NV01, whose
            // description is NV40 and location 0x1012.
            Ftd2xxDeviceOpenMethod[] methods = {
                new Ftd2xxDeviceOpenByIndexMethod(1), new Ftd2xxDeviceOpenByDescriptionMethod("NV40"),
                new Ftd2xxDeviceOpenBySerialNumberMethod("NV01"), new Ftd2xxDeviceOpenByLocationIdMethod(0x1012) };
            foreach (var method in methods)
            {
                using (var connection = services.CreateFtd2xxDeviceConnection(method, configuration))
                {
                    connection.Write(new byte[] { 13 });
                    connection.Read(new byte[12]);
                    Assert.Throws<TimeoutException>(() => connection.Read(new byte[1]));
                }
            }
            Assert.Throws<IOException>(() => services.CreateOpenInitializeFtd2xxDevice(new Ftd2xxDeviceOpenBySerialNumberMethod("missing")));
            using (var connection = services.CreateVisaSessionConnection("ASRL1::INSTR", configuration))
            {
                connection.Write(new byte[] { 13 });
                connection.Read(new byte[12]);
                Assert.Throws<TimeoutException>(() => connection.Read(new byte[1]));
            }
            // The configuration is changed in place, so DataBits goes back to 8 before the VISA
            // check and that check fails only on the timeout.
            configuration.DataBits = 6;
            Assert.Throws<NotSupportedException>(() => services.CreateFtd2xxDeviceConnection(methods[2], configuration));
            configuration.DataBits = 8;
            configuration.WriteTimeout = 300;
            // Read and write timeouts now differ, 200 against 300, and the VISA connection is
            // expected to refuse that.
            Assert.Throws<NotSupportedException>(() => services.CreateVisaSessionConnection("ASRL1::INSTR", configuration));
            Assert.Throws<IOException>(() => services.CreateInitializeVisaSession("ASRL9::INSTR"));
        }
    }
}
