using System;
using System.Net;
using System.Net.Sockets;
using Welreto.Protocols;
using Xunit;

namespace Welreto.Tests
{
    public class TransportTests
    {
        [Fact]
        public void TcpClientConnectionReadsExactCountsAndTimesOutOnShortRead()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var configuration = new SerialConfiguration { ReadTimeout = 200 };
            using (var connection = new SerialProtocolServices().CreateTcpClientConnection("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, configuration))
            using (var peer = listener.AcceptTcpClient())
            {
                connection.Write(new byte[] { 1, 2, 3 });
                var echoed = new byte[3];
                peer.GetStream().ReadExactly(echoed);
                peer.GetStream().Write(echoed);

                var received = new byte[3];
                connection.Read(received);
                Assert.Equal(new byte[] { 1, 2, 3 }, received);

                peer.GetStream().Write(new byte[] { 4 });
                Assert.Throws<TimeoutException>(() => connection.Read(new byte[2]));
            }
            listener.Stop();
        }
    }
}
