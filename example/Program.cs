// Example: connects to one device through the Services factories, initializes it, prints its
// identification and version, sets a desired output and prints the measured value, the closed-loop
// state and the status.
// Usage: Example <nv40|ddrive|ddrive30dv50|ddrivepro> <serial PORT|ftdi SERIAL|visa RESOURCE|tcp HOST PORT>
using System;
using Welreto.Protocols;
using Welreto.Protocols.Ddrive;
using Welreto.Protocols.Nv40Single;

namespace Example
{
    /// <summary>
    /// Runs one device session from the command line: args[0] picks the device family and args[1]
    /// to args[3] pick the transport. The NV40 path and the d-Drive paths each use their own
    /// services object.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Channel number passed to the multi-channel d-Drive and d-Drive Pro calls; the 30DV50 and
        /// NV40 calls take no channel.
        /// </summary>
        private const byte Slot = 1;
        /// <summary>
        /// The same setpoint of 5 is sent to every device kind.
        /// </summary>
        private const float Output = 5f;

        public static void Main(string[] args)
        {
            string identification;
            int major, minor;
            float value;
            // The NV40 path builds its connection with its own services and configuration, then
            // returns before any d-Drive services are created.
            if (args[0] == "nv40")
            {
                var services = new Nv40SingleServices();
                using (var nv40 = services.Connect(Open(services, services.CreateConfiguration(), args)))
                {
                    nv40.Initialize();
                    nv40.GetIdentification(out identification);
                    nv40.GetVersion(out major, out minor);
                    Console.WriteLine(identification + " version " + major + "." + minor);
                    // Remote control is switched on before closed-loop control and the setpoint
                    // are sent.
                    nv40.SetRemoteControlled(true);
                    nv40.SetClosedLoopControlled(true);
                    nv40.SetDesiredOutput(Output);
                    nv40.GetMeasuredValue(out value);
                    Console.WriteLine("measured " + value);
                }
                return;
            }
            var ddriveServices = new DdriveServices();
            // The connection is opened before the device kind is resolved, so all three d-Drive
            // kinds share the same transport choice.
            SerialConnection connection = Open(ddriveServices, ddriveServices.CreateConfiguration(), args);
            // Any args[0] other than "ddrive" or "ddrive30dv50" falls through to a d-Drive Pro;
            // with "tcp" as the medium, ConnectDdriveProTCP is used instead. The cast on the last
            // branch gives the conditional a common type.
            DdriveCommon device = args[0] == "ddrive" ? ddriveServices.ConnectDdrive(connection)
                : args[0] == "ddrive30dv50" ? ddriveServices.ConnectDdrive30Dv50(connection)
                : args[1] == "tcp" ? ddriveServices.ConnectDdriveProTCP(connection)
                : (DdriveCommon)ddriveServices.ConnectDdrivePro(connection);
            using (device)
            {
                device.Initialize();
                device.GetIdentification(out identification);
                device.GetVersion(out major, out minor);
                Console.WriteLine(identification + " version " + major + "." + minor);
                bool closedLoop;
                // Held as object because the classic and Pro status bits are different types; it
                // is printed through ToString.
                object status;
                if (device is Ddrive ddrive)
                {
                    ddrive.SetDesiredOutput(Slot, Output);
                    ddrive.GetMeasuredValue(Slot, out value);
                    ddrive.GetClosedLoopControlled(Slot, out closedLoop);
                    DdriveStatusBits statusBits;
                    ddrive.GetStatusBits(Slot, out statusBits);
                    status = statusBits;
                }
                else if (device is Ddrive30Dv50 dv50)
                {
                    dv50.SetDesiredOutput(Output);
                    dv50.GetMeasuredValue(out value);
                    dv50.GetClosedLoopControlled(out closedLoop);
                    DdriveStatusBits statusBits;
                    dv50.GetStatusBits(out statusBits);
                    status = statusBits;
                }
                else
                {
                    // Any device that is not one of the two classic kinds is cast to DdrivePro,
                    // and the cast throws if it is something else.
                    var pro = (DdrivePro)device;
                    // The d-Drive Pro takes channel commands once a status query has found it ready.
                    DdriveProStatusBits statusBits;
                    pro.GetStatus(out statusBits);
                    status = statusBits;
                    pro.SetDesiredOutput(Slot, Output);
                    // The Pro reads its value with GetPosition rather than GetMeasuredValue.
                    pro.GetPosition(Slot, out value);
                    pro.GetClosedLoopControlled(Slot, out closedLoop);
                }
                Console.WriteLine("measured " + value + ", closed loop " + closedLoop + ", status " + status);
            }
        }

        /// <summary>
        /// args[2] is the port name, FTDI serial number, VISA resource or host, depending on
        /// args[1]. Every other word, "tcp" included, takes the TCP branch, which parses args[3] as
        /// the port; for example, "tcp HOST 5001" connects to port 5001.
        /// </summary>
        private static SerialConnection Open(SerialProtocolServices services, SerialConfiguration configuration, string[] args)
        {
            switch (args[1])
            {
                case "serial": return services.CreateSerialPortConnection(args[2], configuration);
                case "ftdi": return services.CreateFtd2xxDeviceConnection(new Ftd2xxDeviceOpenBySerialNumberMethod(args[2]), configuration);
                case "visa": return services.CreateVisaSessionConnection(args[2], configuration);
                default: return services.CreateTcpClientConnection(args[2], int.Parse(args[3]), configuration);
            }
        }
    }
}
