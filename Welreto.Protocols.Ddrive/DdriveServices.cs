/*
 * Creates driver objects and decodes fields packed into DdriveStatusBits. Each ConnectXToY method
 * builds a connection through a SerialProtocolServices factory using CreateConfiguration, then
 * hands it to the matching Connect overload, which wraps it in Ddrive, Ddrive30Dv50 or DdrivePro;
 * the USB and TCP variants also pass the medium. The Convert methods read chosen flags through
 * ExtractStatusBits, which packs them into an integer in list order. Generator and scan source
 * share one three-bit field, split at StatusBitsGeneratorMaximum.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Welreto.Protocols.Ddrive
{
   [ComVisible(true)]
   [ClassInterface(ClassInterfaceType.AutoDual)]
   public class DdriveServices : SerialProtocolServices
   {
      /// <summary>
      /// Field values 0 to 5 name a generator, and values above 5 a scan source.
      /// </summary>
      private const int StatusBitsGeneratorMaximum = 5;

      public Ddrive ConnectDdrive(SerialConnection connection)
      {
         return new Ddrive(connection);
      }

      public Ddrive30Dv50 ConnectDdrive30Dv50(SerialConnection connection)
      {
         return new Ddrive30Dv50(connection);
      }

      public Ddrive30Dv50 ConnectDdrive30Dv50ToSerialPort(string portName)
      {
         return ConnectDdrive30Dv50(CreateSerialPortConnection(portName, CreateConfiguration()));
      }

      public Ddrive30Dv50 ConnectDdrive30Dv50ToVisaSession(string resourceName)
      {
         return ConnectDdrive30Dv50(CreateVisaSessionConnection(resourceName, CreateConfiguration()));
      }

      public DdrivePro ConnectDdrivePro(SerialConnection connection)
      {
         return new DdrivePro(connection);
      }

      public DdrivePro ConnectDdriveProUSB(SerialConnection connection)
      {
          return new DdrivePro(connection, DdriveProControllerCommunicationMedium.USB);
      }

      public DdrivePro ConnectDdriveProTCP(SerialConnection connection)
      {
          return new DdrivePro(connection, DdriveProControllerCommunicationMedium.TCP);
      }

      public DdrivePro ConnectDdriveProToSerialPort(string portName)
      {
         return ConnectDdrivePro(CreateSerialPortConnection(portName, CreateConfiguration()));
      }

      public DdrivePro ConnectDdriveProToUSB(string portName)
      {
          return ConnectDdriveProUSB(CreateSerialPortConnection(portName, CreateConfiguration()));
      }

      public DdrivePro ConnectDdriveProToTCPHostConnection(string hostName, int port)
      {
          return ConnectDdriveProTCP(CreateTcpClientConnection(hostName, port, CreateConfiguration()));
      }

      public DdrivePro ConnectDdriveProToTCPIPConnection(string ipString, int port)
      {
          IPAddress ipAddress;
          IPEndPoint ipEndPoint;
          TcpClient tcpClient;
          try
          {
              // IPAddress.Parse throws FormatException on a malformed string, and IPEndPoint
              // throws ArgumentOutOfRangeException for a port outside 0..65535; these are rethrown
              // to the caller.
              ipAddress = IPAddress.Parse(ipString);

              ipEndPoint = new IPEndPoint(ipAddress, port);

              // The client connects to the parsed endpoint, the d-Drive Pro's address.
              tcpClient = new TcpClient();
              // The socket connects here, before CreateTcpClientConnection wraps the already open
              // client.
              tcpClient.Connect(ipEndPoint);
          }
          catch (ArgumentNullException ex)
          {
              throw ex;
          }
          catch (ArgumentOutOfRangeException ex)
          {
              throw ex;
          }
          catch (FormatException ex)
          {
              throw ex;
          }
          return ConnectDdriveProTCP(CreateTcpClientConnection(tcpClient, CreateConfiguration()));
      }

      public DdrivePro ConnectDdriveProToVisaSession(string resourceName)
      {
         return ConnectDdrivePro(CreateVisaSessionConnection(resourceName, CreateConfiguration()));
      }

      public Ddrive ConnectDdriveToFtd2xxDevice(Ftd2xxDeviceOpenMethod openMethod)
      {
         return ConnectDdrive(CreateFtd2xxDeviceConnection(openMethod, CreateConfiguration()));
      }

      public Ddrive ConnectDdriveToSerialPort(string portName)
      {
         return ConnectDdrive(CreateSerialPortConnection(portName, CreateConfiguration()));
      }

      public Ddrive ConnectDdriveToVisaSession(string resourceName)
      {
         return ConnectDdrive(CreateVisaSessionConnection(resourceName, CreateConfiguration()));
      }

      public void ConvertStatusBitsToFilters(DdriveStatusBits statusBits, out DdriveFilters filters)
      {
         // Filters0 becomes bit 0 and Filters1 bit 1, so both set gives 3, cast to DdriveFilters.
         filters = (DdriveFilters)ExtractStatusBits(statusBits, new DdriveStatusBits[] {DdriveStatusBits.Filters0, DdriveStatusBits.Filters1});
      }

      public void ConvertStatusBitsToGenerator(DdriveStatusBits statusBits, out DdriveGenerator generator)
      {
         int generatorValue = ExtractStatusBitsGeneratorOrScanSource(statusBits);
         // Field values 0..5 map directly to a generator, while 6 or 7 give None here and a scan
         // source in ConvertStatusBitsToScanSource.
         if (generatorValue <= StatusBitsGeneratorMaximum)
         {
            generator = (DdriveGenerator)generatorValue;
         }
         else
         {
            generator = DdriveGenerator.None;
         }
      }

      public void ConvertStatusBitsToMeasurementSystem(DdriveStatusBits statusBits, out DdriveMeasurementSystem system)
      {
         system = (DdriveMeasurementSystem)ExtractStatusBits(statusBits, new DdriveStatusBits[] {DdriveStatusBits.MeasurementSystem0, DdriveStatusBits.MeasurementSystem1});
      }

      public void ConvertStatusBitsToScanSource(DdriveStatusBits statusBits, out DdriveScanSource scanSource)
      {
         int scanSourceValue = ExtractStatusBitsGeneratorOrScanSource(statusBits);
         if (scanSourceValue > StatusBitsGeneratorMaximum)
         {
            // Subtracting 5 makes field 6 scan source 1 and field 7 scan source 2; fields up to 5
            // give None.
            scanSource = (DdriveScanSource)(scanSourceValue - StatusBitsGeneratorMaximum);
         }
         else
         {
            scanSource = DdriveScanSource.None;
         }
      }

      public SerialConfiguration CreateConfiguration()
      {
         SerialConfiguration configuration = new SerialConfiguration();
         // 115200 baud with both RTS/CTS hardware and XOn/XOff software flow control.
         configuration.BaudRate = 115200;
         configuration.FlowControl = SerialFlowControls.RtsCts | SerialFlowControls.XOnXOff;
         return configuration;
      }

      private static int ExtractStatusBits(DdriveStatusBits statusBits, DdriveStatusBits[] sequence)
      {
         int value = 0;
         // A null sequence yields 0.
         if (sequence != null)
         {
            for (int i = 0; i < sequence.Length; i++)
            {
               if ((statusBits & sequence[i]) != 0)
               {
                  // The i-th listed flag sets bit i, so with three flags and only the first and
                  // third set the result is 5.
                  value |= 1 << i;
               }
            }
         }
         return value;
      }

      private static int ExtractStatusBitsGeneratorOrScanSource(DdriveStatusBits statusBits)
      {
         // Three flags give a field value from 0 to 7.
         return ExtractStatusBits(statusBits, new DdriveStatusBits[] {DdriveStatusBits.GeneratorOrScanSource0, DdriveStatusBits.GeneratorOrScanSource1, DdriveStatusBits.GeneratorOrScanSource2});
      }
   }
}
