using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using DeviceStandIns;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welreto.Tests
{
    /// <summary>
    /// Starts the device stand-ins that the native FTDI and VISA stand-ins relay to, and names them
    /// in the native environment that those libraries read on first use.
    /// </summary>
    public static class StandIns
    {
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        static StandIns()
        {
            string nv40 = Address("nv40"), ddrive = Address("ddrive"), dv50 = Address("ddrive30dv50"), pro = Address("ddrivepro");
            setenv("FTD2XX_STANDIN_DEVICES", "DD01,d-Drive,0x1011," + ddrive + ";NV01,NV40,0x1012," + nv40, 1);
            setenv("VISA_STANDIN_RESOURCES", "ASRL1::INSTR=" + nv40 + ";ASRL2::INSTR=" + ddrive + ";ASRL3::INSTR=" + dv50 + ";ASRL4::INSTR=" + pro, 1);
        }

        /// <summary>Touching this runs the static constructor before a native library loads.</summary>
        public static void Ready()
        {
        }

        public static int Tcp(string kind, int medium = 2)
        {
            return StandInDevice.Create(kind).ListenTcp(0, medium);
        }

        public static string Pty(string kind, int medium = 0)
        {
            return StandInDevice.Create(kind).OpenPty(medium);
        }

        /// <summary>
        /// Starts a scripted peer on its own thread, so a busy thread pool cannot make it answer
        /// late, and returns its loopback port. It answers each line, ended by CR or CRLF, with
        /// answer(line), or stays silent where that is null.
        /// </summary>
        public static int Peer(Func<string, string> answer)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Factory.StartNew(() =>
            {
                using (var client = listener.AcceptTcpClient())
                {
                    listener.Stop();
                    var stream = client.GetStream();
                    var line = new StringBuilder();
                    while (stream.ReadByte() is int b && b >= 0)
                    {
                        if (b == '\n') continue;
                        if (b != '\r')
                        {
                            line.Append((char)b);
                            continue;
                        }
                        string reply = answer(line.ToString());
                        line.Clear();
                        if (reply != null) stream.Write(Encoding.ASCII.GetBytes(reply));
                    }
                }
            }, TaskCreationOptions.LongRunning);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static string Address(string kind)
        {
            return "127.0.0.1:" + Tcp(kind, 0);
        }
    }
}
