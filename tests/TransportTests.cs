/*
 * Checks the two plain transports: a TCP client connection against a loopback listener, and a
 * SerialPortConnection on a pseudo-terminal. Both tests expect Read to fill the whole buffer,
 * waiting for data that arrives in pieces, and to throw TimeoutException when too few bytes come.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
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
            // The client connects before AcceptTcpClient runs, and the listener's backlog holds
            // the connection until it is accepted.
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
                // Only one of the two requested bytes arrives, so Read throws at 200 ms instead of
                // returning a short count.
                Assert.Throws<TimeoutException>(() => connection.Read(new byte[2]));
            }
            listener.Stop();
        }

        [Fact]
        public void SerialPortConnectionConfiguredBeforeOpenKeepsFlowControlAndReadsMessagesArrivingInPieces()
        {
            var port = new SerialPort(StandIns.Pty("ddrivepro"));
            var configuration = new SerialConfiguration { ReadTimeout = 500, FlowControl = SerialFlowControls.RtsCts };
            using (var connection = new SerialPortConnection(port, configuration))
            {
                // The constructor applies the configuration to the still-closed port, so RtsCts
                // already shows as RequestToSend before Open.
                Assert.Equal(Handshake.RequestToSend, port.Handshake);
                port.Open();
                // The d-Drive Pro stand-in reports the position every 100 ms, so two reports come apart.
                connection.Write(Encoding.ASCII.GetBytes("dprp,0,1\r\n"));
                // Eighteen bytes are two 9-byte pos,0,0 reports, and Read keeps waiting until both
                // have arrived within 500 ms.
                var reports = new byte[18];
                connection.Read(reports);
                Assert.Equal("pos,0,0\r\npos,0,0\r\n", Encoding.ASCII.GetString(reports));
            }
        }
    }
}
