// Stand-in console program: starts one simulated device.
// Usage: DeviceStandIns <nv40|ddrive|ddrive30dv50|ddrivepro> [--tcp PORT[:MEDIUM]]... [--pty[:MEDIUM]]
// MEDIUM is the d-Drive Pro medium index (0 RS-232, 1 USB, 2 TCP/IP); TCP defaults to 2, the pty to 0.
using System;
using System.Threading;

namespace DeviceStandIns
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            StandInDevice device = StandInDevice.Create(args[0]);
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--tcp")
                {
                    string[] port = args[++i].Split(':');
                    int medium = port.Length > 1 ? int.Parse(port[1]) : 2;
                    Console.WriteLine("tcp 127.0.0.1:" + device.ListenTcp(int.Parse(port[0]), medium));
                }
                else if (args[i].StartsWith("--pty"))
                {
                    string[] option = args[i].Split(':');
                    Console.WriteLine("pty " + device.OpenPty(option.Length > 1 ? int.Parse(option[1]) : 0));
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
