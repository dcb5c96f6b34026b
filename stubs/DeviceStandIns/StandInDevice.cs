// Stand-in for the hardware: the base of the simulated devices. It cuts the incoming bytes into
// command lines, lets the device compute each reply from its state, and serves any number of
// links (TCP loopback clients, a pseudo-terminal) at once, each with its own medium.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIns
{
    public abstract class StandInDevice
    {
        public static readonly Encoding Text = Encoding.Latin1;
        protected readonly object Gate = new object();
        private readonly List<Link> _links = new List<Link>();

        /// <summary>True for a byte that ends a command line; CR by default.</summary>
        protected virtual bool IsLineEnd(byte b) { return b == 13; }

        /// <summary>Reply to one command line, without its terminator, received over medium.</summary>
        protected abstract string Reply(string line, int medium);

        /// <summary>Report lines sent by the device on its own, or null.</summary>
        protected virtual string Reports(int medium) { return null; }

        public static StandInDevice Create(string kind)
        {
            switch (kind)
            {
                case "nv40": return new Nv40StandIn();
                case "ddrive": return new DdriveStandIn();
                case "ddrive30dv50": return new Ddrive30Dv50StandIn();
                case "ddrivepro": return new DdriveProStandIn();
                default: throw new ArgumentException("unknown device kind: " + kind);
            }
        }

        /// <summary>Listens on the loopback port (0 picks a free one) and returns the port.</summary>
        public int ListenTcp(int port, int medium)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Start(() =>
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    socket.NoDelay = true;
                    Serve(new Link(b => socket.Send(b), buffer => socket.Receive(buffer), medium));
                }
            });
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>Opens a pseudo-terminal pair, serves its master side and returns the slave path.</summary>
        public string OpenPty(int medium)
        {
            var pty = new Pty();
            Serve(new Link(pty.Write, pty.Read, medium));
            return pty.SlavePath;
        }

        private void Serve(Link link)
        {
            lock (_links) { _links.Add(link); }
            Start(() =>
            {
                var line = new List<byte>();
                var buffer = new byte[4096];
                try
                {
                    int count;
                    while ((count = link.Receive(buffer)) > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            if (!IsLineEnd(buffer[i]))
                            {
                                line.Add(buffer[i]);
                                continue;
                            }
                            string command = Text.GetString(line.ToArray()).Trim('\r', '\n');
                            line.Clear();
                            if (command.Length == 0 && IsLineEnd(10)) continue;
                            string reply;
                            lock (Gate) { reply = Reply(command, link.Medium); }
                            link.Send(reply);
                        }
                    }
                }
                catch (Exception)
                {
                }
                lock (_links) { _links.Remove(link); }
            });
        }

        /// <summary>Sends the device's own reports to every link, every 100 ms.</summary>
        protected void StartReports()
        {
            Start(() =>
            {
                while (true)
                {
                    Thread.Sleep(100);
                    Link[] links;
                    lock (_links) { links = _links.ToArray(); }
                    foreach (var link in links)
                    {
                        string reports;
                        lock (Gate) { reports = Reports(link.Medium); }
                        try { link.Send(reports); } catch (Exception) { }
                    }
                }
            });
        }

        private static void Start(Action action)
        {
            new Thread(() => action()) { IsBackground = true }.Start();
        }

        private sealed class Link
        {
            private readonly Action<byte[]> _send;
            public readonly Func<byte[], int> Receive;
            public readonly int Medium;

            public Link(Action<byte[]> send, Func<byte[], int> receive, int medium)
            {
                _send = send;
                Receive = receive;
                Medium = medium;
            }

            public void Send(string text)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    lock (this) { _send(Text.GetBytes(text)); }
                }
            }
        }
    }
}
