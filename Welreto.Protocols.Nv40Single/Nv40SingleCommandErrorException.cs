/*
 * Defines the device's numeric error codes and the exception that carries one. The code is stored
 * in the low byte of HResult, on top of Itf_E_CommandErrorBase, and CommandError reads it back
 * from there. Because HResult is part of the base Exception state, the code survives serialization
 * without an extra field.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;


namespace Welreto.Protocols.Nv40Single
{
	// \file
	// \date 2011-09-30, 2011-10-05

	/// \enum Nv40SingleCommandError
	/// \version 1.0
	/// \since 2011-10-05
	[ComVisible(true)]
	public enum Nv40SingleCommandError
	{
		/// <summary>
		/// Zero carries no error meaning, yet a reply of "err,00" still produces an exception
		/// carrying None.
		/// </summary>
		None = 0,

		/// \var UnknownCommand
		/// \brief The value 01 - UnknownCommand.
		UnknownCommand = 1,

		/// \var TooManyCharactersInCommand
		/// \brief The value 02 - TooManyCharactersInCommand.
		TooManyCharactersInCommand = 2,

		/// \var TooManyCharactersInParameter
		/// \brief The value 03 - TooManyCharactersInParameter.
		TooManyCharactersInParameter = 3,

		/// \var TooManyParameters
		/// \brief The value 04 - TooManyParameters.
		TooManyParameters = 4,

		/// \var WrongCharacterInParameter
		/// \brief The value 05 - WrongCharacterInParameter.
		WrongCharacterInParameter = 5,

		/// \var WrongSeperator
		/// \brief The value 06 - WrongSeperator.
		WrongSeperator = 6,

		/// \var RangeViolation
		/// \brief The value 07 - RangeViolation.
		RangeViolation = 7,
	}

	/// \class Nv40SingleCommandErrorException
	/// \version 1.0
	/// \since 2011-09-30
	///
	/// If the device responds with an error code after a command timeout the controller doesn't accept the specific command.
	/// This class states the additional information about the error.
	[Serializable]
	public class Nv40SingleCommandErrorException : Exception
	{
		/// \brief Gets the error received by the serial interface.
		/// \version 1.0
		/// \since 2011-10-05
		/// \return The error received by the serial interface.
		public Nv40SingleCommandError CommandError
		{
			get
			{
				// Masks the low byte. For RangeViolation the HResult is 0x80040007, and 0x80040007
				// & 0xff gives 7.
				return (Nv40SingleCommandError) (HResult & 0xff);
			}
		}

		/// \brief Initializes this instance.
		/// \version 1.0
		/// \since 2011-09-30
		/// \param commandError The error which is fetched from the device.
		public Nv40SingleCommandErrorException(Nv40SingleCommandError commandError)
			: base(FormatMessage(commandError))
		{
			// Codes arrive as byte values from ParseUInt8, so they fit in the low byte that
			// CommandError reads.
			HResult = unchecked((Int32) Nv40SingleHResult.Itf_E_CommandErrorBase | (Int32) commandError);
		}

		/// \brief Formats a message with the specified error.
		/// \version 1.0
		/// \since 2011-10-05
		/// \param commandError The error which is fetched from the device.
		/// \return The formatted message.
		public static String FormatMessage(Nv40SingleCommandError commandError)
		{
			String message = null;
			try
			{
				// The message shows the number and the enum name, e.g. error 3 -
				// "TooManyCharactersInParameter". For a code without a named member, the number
				// appears in both places.
				message = String.Format("NV 40/1 (CLE) responses with command error {0} - \"{1}\".", (Int32) commandError, commandError);
			}
			catch (FormatException)
			{
			}

			return message;
		}

		/// \brief Initializes this instance.
		/// \version 1.0
		/// \since 2011-09-30
		/// \param info Used as parameter for the the base constructor.
		/// \param context Used as parameter for the the base constructor.
		protected Nv40SingleCommandErrorException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// nothing to do
		}
	}
}
