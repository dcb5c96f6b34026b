using System;

namespace Welreto.Protocols.Nv40Single
{
	// \file
	// \date 2011-09-30, 2011-10-02

	/// \class Nv40SingleCommandIdentifier
	/// \version 1.0
	/// \since 2011-09-30
	///
	/// This class represents all available commands for NV 40/1 (CLE) with a serial protocol.
	internal static class Nv40SingleCommandIdentifier
	{
		/// \var ClosedLoop
		/// \brief Constant named "ClosedLoop".
		public const String ClosedLoop = "cl";

		/// \var Error
		/// \brief Constant named "Error".
		public const String Error = "err";

		/// \var Identification
		/// \brief Constant named "Identification".
		public const String Identification = "";

		/// \var OpenLoop
		/// \brief Constant named "OpenLoop".
		public const String OpenLoop = "ol";

		/// \var ReadValue
		/// \brief Constant named "ReadValue".
		public const String ReadValue = "rd";

		/// \var RemoteOff
		/// \brief Constant named "RemoteOff".
		public const String RemoteOff = "i0";

		/// \var RemoteOn
		/// \brief Constant named "RemoteOn".
		public const String RemoteOn = "i1";

		/// \var WriteValue
		/// \brief Constant named "WriteValue".
		public const String WriteValue = "wr";
	}
}
