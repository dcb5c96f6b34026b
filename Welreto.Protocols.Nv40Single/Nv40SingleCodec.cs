/*
 * Converts between .NET values and the device's text protocol. A command is an identifier,
 * comma-separated parameters and a closing carriage return, encoded as code page 1252 bytes.
 * Numbers are formatted and parsed with the invariant culture. The parse helpers turn null and
 * overflow failures into FormatException, so callers only have to catch one exception type.
 */
using System;
using System.Globalization;
using System.Text;

namespace Welreto.Protocols.Nv40Single
{
	/// \class Nv40SingleCodec
	///
	/// Encodes commands and parameters and decodes values of the NV 40/1 (CLE) serial protocol.
	internal static class Nv40SingleCodec
	{
		/// \var CarriageReturnByte
		/// \brief Constant named "CarriageReturnByte".
		public const Byte CarriageReturnByte = 13;

		/// \var CarriageReturnText
		/// \brief Constant named "CarriageReturnText".
		public const String CarriageReturnText = "\r";

		/// \var CommaText
		/// \brief Constant named "CommaText".
		public const String CommaText = ",";

		/// \var DotText
		/// \brief Constant named "DotText".
		public const String DotText = ".";

		/// \var GreaterThanByte
		/// \brief Constant named "GreaterThanByte".
		public const Byte GreaterThanByte = 62;

		/// \var GreaterThanText
		/// \brief Constant named "GreaterThanText".
		public const String GreaterThanText = ">";

		/// \var ParameterLengthMaximum
		/// \brief Constant named "ParameterLengthMaximum".
		public const Int32 ParameterLengthMaximum = 8;

		/// \var SpaceByte
		/// \brief Constant named "SpaceByte".
		public const Byte SpaceByte = 32;

		/// \brief Builds the encoded command with its parameters, separated by commas and terminated by a carriage return.
		/// \param id The identifier of the command.
		/// \param paramList The parameters of the command (if any).
		/// \return The encoded command.
		public static Byte[] BuildCommand(String id, params String[] paramList)
		{
			// A command with no parameters is just the identifier plus a carriage return, e.g.
			// "ol\r".
			var command = new StringBuilder(id);
			Byte[] bytes;
			try
			{
				foreach (var parameter in paramList)
				{
					command.Append(CommaText);
					command.Append(parameter);
				}

				command.Append(CarriageReturnText);
				bytes = TextEncoding.GetBytes(command.ToString());
			}
			catch (ArgumentOutOfRangeException exception)
			{
				// StringBuilder reports exceeding its maximum capacity with
				// ArgumentOutOfRangeException. That exception is rethrown as OutOfMemoryException,
				// with the original kept as the inner exception.
				throw new OutOfMemoryException(String.Empty, exception);
			}

			return bytes;
		}

		/// \brief Formats the specified value with the highest precision that fits into a parameter.
		/// \param input The value to format.
		/// \return The formatted value.
		public static String BuildFloat32(Single input)
		{
			var tooLong = true;
			var text = Formatter.NumberFormat.NaNSymbol;
			// Starts at 7 significant digits and drops one at a time until the text fits in 8
			// characters. For 0.123456789, G7 gives "0.1234568" (9 characters) and G6 gives
			// "0.123457" (8). The sign of a negative value costs one more digit: -0.1234567 ends
			// at "-0.12346" with G5.
			for (var digits = 7; tooLong && digits > -1; digits--)
			{
				var format = String.Format("G{0}", digits.ToString(CultureInfo.InvariantCulture));
				text = input.ToString(format, Formatter);
				tooLong = text.Length > ParameterLengthMaximum;
			}

			return text;
		}

		/// \brief Formats the specified unsigned 16 bit value.
		public static String BuildUInt16(UInt16 input)
		{
			// The output is digits only with no grouping separators, so 1000 gives "1000".
			return input.ToString(Formatter);
		}

		/// \brief Formats the specified unsigned 8 bit value.
		public static String BuildUInt8(Byte input)
		{
			return input.ToString(Formatter);
		}

		/// \brief Returns whether the specified byte is a control character other than carriage return.
		public static Boolean IsTransparentByte(Byte aByte)
		{
			// Bytes 0 to 31 count as transparent except 13. For example, 10 yields true, while 13
			// and 32 yield false.
			return aByte < SpaceByte && aByte != CarriageReturnByte;
		}

		/// \brief Parses a floating point value.
		/// \exception FormatException The input could not be parsed.
		public static Single ParseFloat32(String input)
		{
			try
			{
				// FloatStyles admits a sign, a decimal point and an exponent, as in "-1.5E-3". It
				// rejects leading or trailing spaces and thousands separators.
				return Single.Parse(input, FloatStyles, Formatter);
			}
			catch (ArgumentNullException exception)
			{
				throw new FormatException(String.Empty, exception);
			}
		}

		/// \brief Parses an unsigned 16 bit value.
		/// \exception FormatException The input could not be parsed.
		public static UInt16 ParseUInt16(String input)
		{
			try
			{
				// NumberStyles.None accepts digits only: "042" parses to 42. "+4" and " 4" fail as
				// FormatException, and "65536" ends as FormatException through the overflow
				// handler.
				return UInt16.Parse(input, UIntStyles, Formatter);
			}
			catch (ArgumentNullException exception)
			{
				throw new FormatException(String.Empty, exception);
			}
			catch (OverflowException exception)
			{
				throw new FormatException(String.Empty, exception);
			}
		}

		/// \brief Parses an unsigned 8 bit value.
		/// \exception FormatException The input could not be parsed.
		public static Byte ParseUInt8(String input)
		{
			try
			{
				// The same digits-only rule applies with a range of 0 to 255: "07" gives 7, and
				// "256" becomes a FormatException.
				return Byte.Parse(input, UIntStyles, Formatter);
			}
			catch (ArgumentNullException exception)
			{
				throw new FormatException(String.Empty, exception);
			}
			catch (OverflowException exception)
			{
				throw new FormatException(String.Empty, exception);
			}
		}

		/// \var FloatStyles
		/// \brief Constant named "FloatStyles".
		public static readonly NumberStyles FloatStyles = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent;

		/// \var Formatter
		/// \brief Constant named "Formatter".
		public static readonly CultureInfo Formatter = CultureInfo.InvariantCulture;

		/// \var TextEncoding
		/// \brief Constant named "TextEncoding".
		public static readonly Encoding TextEncoding = CodePagesEncodingProvider.Instance.GetEncoding(1252);

		/// \var UIntStyles
		/// \brief Constant named "UIntStyles".
		public static readonly NumberStyles UIntStyles = NumberStyles.None;
	}
}
