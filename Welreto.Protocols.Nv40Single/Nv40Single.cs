/*
 * Drives one amplifier over the connection held by the base class. Each exchange writes a command
 * built by Nv40SingleCodec and then reads bytes up to a terminator, either a '>' prompt or a
 * carriage return, with a 100 ms timeout. Identity and firmware come from parsing the prompt
 * reply, which Initialize checks after Purge has emptied the buffers. Mode changes and output
 * writes go through SendAndCheckCommandError, which follows each command with a prompt query and
 * treats a carriage return in that reply as a device error. Replies that do not parse become
 * exceptions built from the raw response, and 'err' replies become
 * Nv40SingleCommandErrorException.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Welreto.Protocols.Nv40Single
{
	// \file
	// \date 2010-09-15, 2011-02-28, 2011-03-18, 2011-09-30, 2015-04-12

	/// \class Nv40Single
	/// \version 1.0
	/// \since 2010-09-15
	///
	/// This class supports the communication with the NV 40/1 (CLE) with a serial protocol.
	/// In order to use a specific model, initialise this class with a serial connection (SerialConnection).
	/// Additionally, initialise the controller (Initialize()) in order to have a consistence state:
	/// You can control it with Purge(), SetRemoteControlled() and SetClosedLoopControlled().
	/// 
	/// In most cases, when an error occurs, the amplifier will await a communication timeout (if any)
	/// and send an ERR command to state the problem.
	/// If this is the case, either the connection or the protocol is not accurate (use Purge in this case).
	///
	/// Regarding the CLE model, the protocoll is NOT quite compatible with the manual.
	/// This is probably due to the fact that this amplifier has the firmware version 4.2,
	/// whereas the manual expects something like 4.3.
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class Nv40Single : SerialProtocol
	{
		/// \brief Gets the name of the controller.
		/// \version 1.0
		/// \since 2010-09-15
		/// \param identification The name of the controller.
		public void GetIdentification(out String identification)
		{
			// this is done with an empty query that is immediately terminated rigth after the greater-than sign
			Version firmware;
			// Only the identification is kept and the parsed firmware version is dropped.
			// GetPrompt throws if the reply cannot be parsed, so no partial name is returned.
			GetPrompt(out identification, out firmware);
		}

		/// \brief Gets the version of this device, which should be: major.minor.
		/// \version 1.0
		/// \since 2011-02-28
		/// \param major The major part of the version, which should be 4.
		/// \param minor The minor version of the version, which should be 2, 3 or 30.
		public void GetVersion(out Int32 major, out Int32 minor)
		{
			String identification;
			Version firmware;
			// The device is queried on every call and nothing is cached. A prompt version "4.30"
			// yields major 4 and minor 30, while "4.3" yields minor 3, because each side of the
			// dot is parsed as a whole number.
			GetPrompt(out identification, out firmware);
			major = firmware.Major;
			minor = firmware.Minor;
		}

		/// \brief Initialize and verify this instance.
		/// \version 1.0
		/// \since 2011-09-30
		///
		/// Call this method after setting an adequate serial connection.
		/// Set the base as well as this instance in order to provide correct state, especially 
		/// the extremely specific timeouts.
		/// In case the identifcation of the controller mismatches, an exception is thrown.
		public void Initialize()
		{
			// clear this controller
			Purge();

			String identification;
			Version firmware;
			// This runs after Purge, so leftovers from an earlier exchange have already been
			// discarded and are not mixed into this reply.
			this.GetPrompt(out identification, out firmware);
			// The comparison is exact and case-sensitive against the accepted names, so spaces
			// around the parsed identification also cause a mismatch. A reply that cannot be
			// parsed at all has already thrown inside GetPrompt.
			if (!this.ExpectedIdentifications.Contains(identification))
			{
				throw new IOException(string.Format("identification mismatch: \"{0}\".", identification));
			}
		}

		/// \brief Clears the input and output buffer of the serial connection to asure a consistent state.
		/// \version 1.0
		/// \since 2010-09-15
		///
		/// Call this in order to recover an unspecific state in which neither
		/// the controller nor this class knows about what the other side expects next.
		/// Without stopping the controller device only a limit amount of recovery
		/// procedures can be applied. In most cases, clearing the send buffer
		/// of the serial connection resolves the problem.
		///
		/// Timeouts and other values are not changed by this method, you can do this by yourself with setting
		/// the connection (SerialProtocol.Connection).
		public void Purge()
		{
			// Both buffers are emptied before anything is sent. Stale output is therefore not
			// transmitted, and stale input is not read as the answer to the query that follows.
			Connection.DiscardOutputBuffer();
			Connection.DiscardInputBuffer();
			// The identification query is sent, and its reply is read through the next '>' and
			// discarded. This consumes one whole prompt exchange before any further command.
			Connection.Write(Nv40SingleCodec.BuildCommand(Nv40SingleCommandIdentifier.Identification));
			ReceiveUntil(Nv40SingleCodec.GreaterThanByte, CommandResponseTimeout);
		}

		/// \brief Sets the specified value (0.0 .. 1.0 normalized) as desired output.
		/// \version 1.0
		/// \since 2010-09-15
		/// \param output The output which is to be applied (0.0 .. 1.0 normalized).
		public void SetDesiredOutput(Single output)
		{
			// The value is formatted to at most eight characters. For example, 0.123456789 is sent
			// as "wr,0.123457" plus a carriage return. No range check happens here; any rejection
			// is reported through the error check in SendAndCheckCommandError.
			this.SendAndCheckCommandError(Nv40SingleCommandIdentifier.WriteValue, Nv40SingleCodec.BuildFloat32(output));
		}

		/// \brief Enables (true) or disables (false) remote control via the serial connection.
		/// \version 1.0
		/// \since 2010-09-15
		/// \param active true in order to enable remote control (switches to Remote mode), 
		/// false in order to disable it (switches to Local mode).
		public void SetRemoteControlled(Boolean active)
		{
			if (active)
			{
				// Each branch costs at least the fixed 100 ms pause inside
				// SendAndCheckCommandError, plus the time to read the prompt.
				this.SendAndCheckCommandError(Nv40SingleCommandIdentifier.RemoteOn);
			}
			else
			{
				this.SendAndCheckCommandError(Nv40SingleCommandIdentifier.RemoteOff);
			}
		}

		/// \brief Enables (true) or disables (false) the closed loop control of the amplifier.
		/// \version 1.0
		/// \since 2010-09-15
		///
		/// This command has the same function as the button “Open Loop/Closed Loop” on the front panel.
		/// In open loop mode, the output has a predefined setting. In closed loop mode, the output voltage
		/// is continuously adapted to the respective strain value of the applied measurement signal.
		/// \param active true in order to switch to closed loop control, false in order to switch to open loop control.
		public void SetClosedLoopControlled(Boolean active)
		{
			if (active)
			{
				this.SendAndCheckCommandError(Nv40SingleCommandIdentifier.ClosedLoop);
			}
			else
			{
				this.SendAndCheckCommandError(Nv40SingleCommandIdentifier.OpenLoop);
			}
		}

		/// \brief Gets the currently measured value on the amplifier's front panel.
		/// \version 1.0
		/// \since 2010-09-15
		/// \param value The currently measured value on the amplifier's front panel.
		///
		/// This command uses the current output request from the Serial Interface in the "Close Loop" mode,
		/// assuming that the "CL" command was executed.
		/// This eliminates time delays due to data swapping.
		public void GetMeasuredValue(out Single value)
		{
			// Unlike the mode commands, this reads only up to the first carriage return and sends
			// no separate prompt query. An error is recognised from the content of this one line
			// instead.
			Connection.Write(Nv40SingleCodec.BuildCommand(Nv40SingleCommandIdentifier.ReadValue));
			var response = Nv40SingleCodec.TextEncoding.GetString(ReceiveUntil(Nv40SingleCodec.CarriageReturnByte, CommandResponseTimeout));
			String measure;
			// A valid reply has the form "rd,<number>": "rd,0.512\r" yields "0.512". A reply with
			// another command, no comma or more than one comma goes to the error branch.
			if (TryMatchValue(response, Nv40SingleCommandIdentifier.ReadValue, out measure))
			{
				try
				{
					// The number may carry a sign, a decimal point and an exponent, but no spaces
					// or thousands separators. A parse failure is reported together with the raw
					// response.
					value = Nv40SingleCodec.ParseFloat32(measure);
				}
				catch (FormatException exception)
				{
					throw BuildFormatException(response, exception);
				}
			}
			else
			{
				// This branch also covers device error replies such as "err,07", which become a
				// command error exception instead of an unknown-response one.
				throw BuildErroneousResponseException(response);
			}
		}

		/// \brief Initializes this instance.
		/// \version 1.0
		/// \since 2010-09-15
		/// \param connection The serial connection to use for communication.
		protected internal Nv40Single(SerialConnection connection)
			: base(connection)
		{
			// nothing to do
		}

		/// \brief Gets the names which are accepted during configuration.
		/// \version 1.0
		/// \since 2010-09-15
		/// \return The names which are accepted during configuration.
		protected ReadOnlyCollection<String> ExpectedIdentifications
		{
			get
			{
				// A new read-only array is created on each access. It holds one accepted name,
				// which Initialize compares exactly.
				return Array.AsReadOnly(new[] {"NV1CL"});
			}
		}

		/// \brief Builts an adequate exception regarding the erroneous response.
		/// \version 1.0
		/// \since 2011-09-29
		/// \param response The response which caused this exception.
		/// \returns The built exception.
		protected Exception BuildErroneousResponseException(String response)
		{
			Exception exception = null;

			if (response != null)
			{
				// Only the first line, up to the first carriage return, is examined, so any text
				// after the error entry is ignored.
				var tokens = response.Split(new[] {Nv40SingleCodec.CarriageReturnText}, StringSplitOptions.None);
				String value;
				// For example, "err,03" gives the value "03", which parses to 3 and maps to
				// TooManyCharactersInParameter. A code above 255 or with non-digit characters goes
				// to the format exception branch instead.
				if (TryMatchValue(tokens[0], Nv40SingleCommandIdentifier.Error, out value))
				{
					try
					{
						// valid command error decoded
						exception = new Nv40SingleCommandErrorException((Nv40SingleCommandError) Nv40SingleCodec.ParseUInt8(value));
					}
					catch (FormatException formatException)
					{
						// valid ERR command detected, but failed to parse error code properly
						exception = BuildFormatException(response, formatException);
					}
				}
			}

			// A null response, a first line that is not an 'err' entry, and any other unmatched
			// reply all fall back to the unknown-response exception.
			if (exception == null)
			{
				exception = BuildUnknownResponseException(response);
			}

			return exception;
		}

		/// \brief Performs the query which causes the prompt jungle.
		/// \version 1.0
		/// \since 2011-02-28
		/// \param identification The name of the controller.
		/// \param firmwareVersion The version of the firmware of the controller.
		///
		/// Sends an empty line.
		/// This is the only way in this protocol to get the identification and the version of the firmware at once.
		/// It is also possible to just receive the device identification, as the string of the complete prompt
		/// contains a number of spaces and other stuff that might irritate.
		protected void GetPrompt(out String identification, out Version firmwareVersion)
		{
			Connection.Write(Nv40SingleCodec.BuildCommand(Nv40SingleCommandIdentifier.Identification));
			// The parse below requires exactly one '>' in the decoded text, with nothing after it.
			var response = Nv40SingleCodec.TextEncoding.GetString(ReceiveUntil(Nv40SingleCodec.GreaterThanByte, CommandResponseTimeout));

			// These defaults only keep the out parameters assigned on the error paths. They are
			// never returned normally, because an unparsed reply throws below.
			identification = String.Empty;
			firmwareVersion = new Version(0, 0);

			var parsed = false;
			// The reply must contain the version separator exactly once. The text before it
			// becomes the identification as received, without trimming.
			var tokens = response.Split(new[] {Nv40SingleCommandIdentifier.Identification + " V"}, StringSplitOptions.None);
			if (tokens.Length == 2)
			{
				identification = tokens[0];
				tokens = tokens[1].Split(new[] {Nv40SingleCodec.GreaterThanText}, StringSplitOptions.None);
				// The remainder must hold exactly one '>' and end with it; otherwise parsed stays
				// false.
				if (tokens.Length == 2 && tokens[1].Length == 0)
				{
					tokens = tokens[0].Split(new[] {Nv40SingleCodec.DotText}, StringSplitOptions.None);
					// Exactly one dot is required: "4.2" gives Version(4, 2). Text such as "4.2.1"
					// or "42" is rejected as an unknown response, while non-numeric parts or parts
					// above 65535 raise a format exception instead.
					if (tokens.Length == 2)
					{
						try
						{
							firmwareVersion = new Version(Nv40SingleCodec.ParseUInt16(tokens[0]), Nv40SingleCodec.ParseUInt16(tokens[1]));
							parsed = true;
						}
						catch (FormatException exception)
						{
							throw BuildFormatException(response, exception);
						}
					}
				}
			}

			if (!parsed)
			{
				throw BuildUnknownResponseException(response);
			}
		}

		/// \brief Returns whether the specified byte is a control character other than carriage return (true), or not (false).
		/// \version 1.0
		/// \since 2010-09-15
		/// \param byteToTest A byte.
		/// \return True in case the specified byte denotes a control character other than carriage return, otherwise false.
		protected override Boolean IsTransparentByte(Byte byteToTest)
		{
			// For example, byte 10 counts as transparent, while 13 and 32 do not.
			return Nv40SingleCodec.IsTransparentByte(byteToTest);
		}

		/// \brief Sends the specified query and detects the controller specific error code (ERR##) on response.
		/// \version 1.0
		/// \since 2011-03-18
		/// \param id The identifier of the command to be sent.
		/// \param paramList The paramList of the command (if any).
		///
		/// In case of an error, the controller waits for the serial timeout, then returns an error number.
		/// This may result in quite a long time for the query to timeout (or to stop being responsive)..
		protected void SendAndCheckCommandError(String id, params String[] paramList)
		{
			// Parameters are joined after the command with commas, so ("wr", "0.5") becomes
			// "wr,0.5" plus a carriage return.
			Connection.Write(Nv40SingleCodec.BuildCommand(id, paramList));

			// here the device needs some preparations, otherwise the ERR command is not present
			Thread.Sleep(CommandResponseTimeout);

			// check for error
			Connection.Write(Nv40SingleCodec.BuildCommand(Nv40SingleCommandIdentifier.Identification));
			// A plain prompt counts as success. Any carriage return in this reply is treated as a
			// device error report, and the whole text goes to BuildErroneousResponseException,
			// which reads only its first line.
			var response = Nv40SingleCodec.TextEncoding.GetString(ReceiveUntil(Nv40SingleCodec.GreaterThanByte, CommandResponseTimeout));
			if (response.Contains(Nv40SingleCodec.CarriageReturnText))
			{
				throw BuildErroneousResponseException(response);
			}
		}

		/// \brief Tries to extract the value which follows the specified command identifier in the response.
		/// \param response The response of the controller.
		/// \param id The identifier of the expected command.
		/// \param value The extracted value without trailing carriage return, or an empty string.
		/// \return True in case the response matches the command identifier, otherwise false.
		protected Boolean TryMatchValue(String response, String id, out String value)
		{
			var matched = false;
			value = String.Empty;

			if (response != null)
			{
				// The text is split on commas and must give exactly two parts, the first equal to
				// the identifier. With id "rd", "rd,1.5\r" yields "1.5", while "rd,1,5" and
				// "wr,1.5" do not match; matching is case-sensitive.
				var tokens = response.Split(new[] {Nv40SingleCodec.CommaText}, StringSplitOptions.None);
				if (tokens.Length == 2 && tokens[0] == id)
				{
					value = tokens[1];
					// Only one trailing carriage return is removed. Other whitespace stays in the
					// value and then fails the strict number parsing.
					if (value.EndsWith(Nv40SingleCodec.CarriageReturnText))
					{
						value = value.Substring(0, value.Length - Nv40SingleCodec.CarriageReturnText.Length);
					}

					matched = true;
				}
			}

			return matched;
		}

		/// \var CommandResponseTimeout
		/// \brief Constant named "CommandResponseTimeout".
		/// \version 1.0
		/// \since 2011-10-06
		protected static readonly TimeSpan CommandResponseTimeout = TimeSpan.FromMilliseconds(100.0);
	}
}
