/*
 * Factory for Nv40Single instances. The port and VISA variants create a connection with a default
 * SerialConfiguration and pass it to Connect, which only constructs the driver; none of these
 * methods calls Initialize.
 */
using System.Runtime.InteropServices;
using Welreto.Protocols;

namespace Welreto.Protocols.Nv40Single
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class Nv40SingleServices : SerialProtocolServices
	{
		public Nv40Single Connect(SerialConnection connection)
		{
			return new Nv40Single(connection);
		}

		public Nv40Single ConnectToSerialPort(string portName)
		{
			return Connect(CreateSerialPortConnection(portName, CreateConfiguration()));
		}

		public Nv40Single ConnectToVisaSession(string resourceName)
		{
			return Connect(CreateVisaSessionConnection(resourceName, CreateConfiguration()));
		}

		public SerialConfiguration CreateConfiguration()
		{
			return new SerialConfiguration();
		}
	}
}
