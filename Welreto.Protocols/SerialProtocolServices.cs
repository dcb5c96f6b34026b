/*
 * Factory methods that build ready-to-use serial connections over FTDI devices, serial ports, TCP
 * sockets and VISA sessions. Each path creates the underlying resource, opens or initializes it,
 * and wraps it in a connection that applies the SerialConfiguration. If the wrapping step throws,
 * the resource is disposed and the exception is rethrown. Driver and library errors become
 * IOException, and out-of-range serial port settings become NotSupportedException.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;

namespace Welreto.Protocols
{
    public class SerialProtocolServices
    {
        public Ftd2xxDeviceConnection CreateFtd2xxDeviceConnection(
            Ftd2xxDeviceOpenMethod openMethod, SerialConfiguration configuration)
        {
            // The device arrives opened and initialized. If the connection constructor's Configure
            // throws, the device is disposed before the exception is rethrown.
            Ftd2xx.Ftd2xxDevice Device = CreateOpenInitializeFtd2xxDevice(openMethod);
            
            try {
                return new Ftd2xxDeviceConnection(Device, configuration);
            } catch (Exception) {
                Device.Dispose();
                throw;
            }
        }

        public Visa.VisaSession CreateInitializeVisaSession(string resourceName)
        {
            // Creation and initialization are separate steps, so a session whose initialization
            // fails can be disposed here.
            Visa.VisaSession Session = CreateVisaSession(resourceName);
            try {
                InitializeVisaSession(Session);
            } catch (Exception) {
                Session.Dispose();
                throw;
            }

            return Session;
        }

        public Ftd2xx.Ftd2xxDevice CreateOpenInitializeFtd2xxDevice(
            Ftd2xxDeviceOpenMethod openMethod)
        {
            // The device is opened with the chosen strategy and then given fixed driver settings.
            // A failure in that second step disposes it.
            Ftd2xx.Ftd2xxDevice Device =
                new Ftd2xx.Ftd2xxServices().CreateDevice();

            OpenFtd2xxDevice(Device, openMethod);
           
            try {
                InitializeFtd2xxDevice(Device);
            } catch (Exception) {
                Device.Dispose();
                throw;
            }

            return Device;
        }

        public SerialPortConnection CreateSerialPortConnection(string portName,
            SerialConfiguration configuration)
        {
            if (portName == null) {
                throw new ArgumentNullException("portName");
            }

            SerialPort Port = new SerialPort(portName);
            SerialPortConnection Connection = new SerialPortConnection(Port,
                configuration);

            // Configure is applied once the port is open. If it throws, the port is disposed and
            // the exception propagates.
            OpenSerialPort(Port);

            try {
                Connection.Configure(configuration);
            } catch (Exception) {
                Port.Dispose();
                throw;
            }

            return Connection;
        }

        /// <summary>
        /// Connects a new client to host and port before Configure runs.
        /// </summary>
        public TcpClientConnection CreateTcpClientConnection(string hostName, int port,
            SerialConfiguration configuration)
        {
            TcpClient Client;

            try {
                // Only SocketException is wrapped. Argument errors from TcpClient, such as a null
                // host name, reach the caller unchanged.
                Client = new TcpClient(hostName, port);
            } catch (SocketException ex) {
                throw BuildIOException(ex);
            }

            return CreateTcpClientConnection(Client, configuration);
        }

        /// <summary>
        /// Wraps the connected client that it is handed.
        /// </summary>
        public TcpClientConnection CreateTcpClientConnection(TcpClient client,
            SerialConfiguration configuration)
        {
            // Takes ownership: the client is disposed if building or configuring the connection
            // fails.
            if (client == null) {
                throw new ArgumentNullException("client");
            }

            try {
                return new TcpClientConnection(client, configuration);
            } catch (Exception) {
                client.Dispose();
                throw;
            }
        }

        public VisaSessionConnection CreateVisaSessionConnection(string resourceName,
            SerialConfiguration configuration)
        {
            // The session comes back initialized, and it is disposed if the connection's Configure
            // throws.
            Visa.VisaSession Session = CreateInitializeVisaSession(resourceName);
          
            try {
                return new VisaSessionConnection(Session, configuration);
            } catch (Exception) {
                Session.Dispose();
                throw;
            }
        }
   
        public void OpenSerialPort(SerialPort port)
        {
            if (port == null) {
                throw new ArgumentNullException("port");
            }
            
            try {
                port.Open();
            } catch (InvalidOperationException ex) {
                throw BuildIOException(ex);
            } catch (ArgumentOutOfRangeException ex) {
                // ArgumentOutOfRangeException derives from ArgumentException, so it must be caught
                // first. Out-of-range settings then become NotSupportedException, while other
                // argument errors become IOException.
                throw new NotSupportedException(String.Empty, ex);
            } catch (ArgumentException ex) {
                throw BuildIOException(ex);
            } catch (UnauthorizedAccessException ex) {
                throw BuildIOException(ex);
            }
        }

        protected IOException BuildIOException(Exception ex)
        {
            // Same empty-message wrapper as SerialConnection.BuildIOException; the cause is kept
            // as the inner exception.
            return new IOException(String.Empty, ex);
        }

        protected Visa.VisaSession CreateVisaSession(string resourceName)
        {
            try {
                return new Visa.VisaSession(resourceName);
            } catch (Visa.VisaStatusException ex) {
                throw BuildIOException(ex);
            } catch (DllNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (EntryPointNotFoundException ex) {
                throw BuildIOException(ex);
            }
        }

        protected void InitializeFtd2xxDevice(Ftd2xx.Ftd2xxDevice device)
        {
            if (device == null) {
                throw new ArgumentNullException("device");
            }

            try {
                // Fixed driver settings applied to every FTDI device made here. These values are
                // not taken from SerialConfiguration.
                device.SetLatencyTimer(2);
                device.SetUsbParameters(128);
            } catch (Ftd2xx.Ftd2xxStatusException ex) {
                throw BuildIOException(ex);
            } catch (DllNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (EntryPointNotFoundException ex) {
                throw BuildIOException(ex);
            }
        }

        protected void InitializeVisaSession(Visa.VisaSession session)
        {
            if (session == null) {
                throw new ArgumentNullException("session");
            }

            try {
                // Both end modes are set to None for every VISA session this class creates.
                session.SetEndIn(Visa.VisaSerialEnd.None);
                session.SetEndOut(Visa.VisaSerialEnd.None);
            } catch (Visa.VisaStatusException ex) {
                throw BuildIOException(ex);
            } catch (DllNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (EntryPointNotFoundException ex) {
                throw BuildIOException(ex);
            }
        }

        protected void OpenFtd2xxDevice(Ftd2xx.Ftd2xxDevice device,
            Ftd2xxDeviceOpenMethod openMethod)
        {
            if (device == null) {
                throw new ArgumentNullException("device");
            }

            if (openMethod == null) {
                throw new ArgumentNullException("openMethod");
            }
            
            try {
                // ArgumentException from the strategy or the device is wrapped as IOException,
                // along with driver, library and invalid-state errors.
                openMethod.Invoke(device);
            } catch (Ftd2xx.Ftd2xxStatusException ex) {
                throw BuildIOException(ex);
            } catch (ArgumentException ex) {
                throw BuildIOException(ex);
            } catch (DllNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (EntryPointNotFoundException ex) {
                throw BuildIOException(ex);
            } catch (InvalidOperationException ex) {
                throw BuildIOException(ex);
            }
        }
    }
}
