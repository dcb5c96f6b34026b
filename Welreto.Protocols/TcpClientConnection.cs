using System;
using System.Net.Sockets;

namespace Welreto.Protocols
{
    /// <summary>
    /// Adapts a connected TcpClient to SerialConnection. Only the timeouts of the configuration
    /// apply to a socket; the line settings are kept but have no effect. Disposing closes the
    /// socket.
    /// </summary>
    public class TcpClientConnection : SerialConnection
    {
        private TcpClient _client;

        public TcpClientConnection(TcpClient client, SerialConfiguration configuration)
        {
            _client = client;

            Configure(configuration);
        }

        public override void Configure(SerialConfiguration configuration)
        {
            base.Configure(configuration);

            try
            {
                CheckClient();

                _client.ReceiveTimeout = ToSocketTimeout(configuration.ReadTimeout);
                _client.SendTimeout = ToSocketTimeout(configuration.WriteTimeout);
            }
            catch (ObjectDisposedException e)
            {
                throw BuildIOException(e);
            }
            catch (InvalidOperationException e)
            {
                throw BuildIOException(e);
            }
        }

        /// <summary>
        /// Returns 0 instead of throwing when the socket is disposed or faulting, like
        /// SerialPortConnection.
        /// </summary>
        public override int CountBytesToRead()
        {
            int bytesToRead = 0;

            try
            {
                CheckClient();

                bytesToRead = _client.Available;
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (InvalidOperationException)
            {
            }

            return bytesToRead;
        }

        public override void DiscardInputBuffer()
        {
            int count = CountBytesToRead();

            if (count > 0)
            {
                Read(new byte[count], 0, count);
            }
        }

        /// <summary>
        /// A socket sends at once, so there is nothing left to discard.
        /// </summary>
        public override void DiscardOutputBuffer()
        {
        }

        /// <summary>
        /// Reads until count bytes arrived; a read timeout before that is reported as
        /// TimeoutException.
        /// </summary>
        public override void Read(byte[] buffer, int offset, int count)
        {
            Transfer(() =>
            {
                int bytesRead = 0;
                while (bytesRead < count)
                {
                    int received = _client.Client.Receive(buffer, offset + bytesRead, count - bytesRead, SocketFlags.None);
                    if (received == 0)
                    {
                        throw new InvalidOperationException("connection closed by the peer");
                    }

                    bytesRead += received;
                }
            });
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Transfer(() => _client.Client.Send(buffer, offset, count, SocketFlags.None));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _client != null)
            {
                _client.Dispose();
                _client = null;
            }

            base.Dispose(disposing);
        }

        private void CheckClient()
        {
            if (_client == null)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Runs one socket transfer: a socket timeout becomes TimeoutException, any other fault an
        /// IOException.
        /// </summary>
        private void Transfer(Action transfer)
        {
            try
            {
                CheckClient();

                transfer();
            }
            catch (SocketException e)
            {
                if (e.SocketErrorCode == SocketError.TimedOut)
                {
                    throw new TimeoutException(string.Empty, e);
                }

                throw BuildIOException(e);
            }
            catch (ObjectDisposedException e)
            {
                throw BuildIOException(e);
            }
            catch (InvalidOperationException e)
            {
                throw BuildIOException(e);
            }
        }

        /// <summary>
        /// A socket takes 0 as infinite, so a negative timeout becomes 0 and a finite 0 becomes the
        /// shortest finite wait.
        /// </summary>
        private static int ToSocketTimeout(int timeout)
        {
            if (SerialConfiguration.IsInfiniteTimeout(timeout))
            {
                return 0;
            }

            return Math.Max(timeout, 1);
        }
    }
}
