/*
 * Holds the COM HRESULT base for device command errors. Nv40SingleCommandErrorException ORs the
 * device's error code into its low byte.
 */
using System;
using System.Runtime.InteropServices;

namespace Welreto.Protocols.Nv40Single
{
	// \file
	// \date 2011-10-01

	/// \enum Nv40SingleHResult
	/// \version 1.0
	/// \since 2011-10-01
	/// 
	/// This enumeration denotes the HResults that are returned at the application interface.
	///
	/// In the event of an error, singular error values are fetched from the Nv40Single device - these errors
	/// are considered as Serial Interface's errors, as they are related to this amplifier's interface.
	[ComVisible(true)]
	public enum Nv40SingleHResult
	{
		Itf_E_CommandErrorBase = unchecked((Int32) 0x80040000),
	}
}
