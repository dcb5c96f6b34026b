/*
 * Converts between values and the text of the serial protocol. A command is built from an
 * identifier, comma-separated parameters and a carriage return, then encoded in code page 1252.
 * Numbers are formatted and parsed with the invariant culture, so the decimal point is a period
 * whatever the machine's locale. The class also converts delays between microseconds and
 * byte-sized counts of 20 µs cycles. It also decides which control bytes count as transparent and
 * are dropped from received text.
 */
using System;
using System.Globalization;
using System.Text;

namespace Welreto.Protocols.Ddrive
{
    public static class DdriveCodec
    {
        // [ const

        public const byte BooleanFalse =
            0;
        public const byte BooleanTrue =
            1;

        public const byte CarriageReturnByte =
            13; // '\r'
        public const string CarriageReturnText =
            "\r";

        public const string CRLFText =
            CarriageReturnText + LineFeedText;

        public const string ColonText =
            ":";
        public const string CommaText =
            ",";

        /// <summary>
        /// Largest delay a byte count of cycles can express: 255 × 20 = 5100 µs.
        /// MicrosecondsToCycles clamps to it so its result fits in a byte.
        /// </summary>
        public const int CyclesInMicrosecondsMaximum =
            MicrosecondsPerCycle * byte.MaxValue;
        /// <summary>
        /// Smallest accepted delay is one cycle (20 µs). Shorter requests are raised to it, so a
        /// cycle count of zero is never produced.
        /// </summary>
        public const int CyclesInMicrosecondsMinimum =
            MicrosecondsPerCycle;

        /// <summary>
        /// Accepts a sign, a period, the comma group separator and an exponent, but no surrounding
        /// white space. So "-1.5e3" parses to -1500, while " 1.5" fails.
        /// </summary>
        public const NumberStyles FloatStyles =
            NumberStyles.AllowLeadingSign |
            NumberStyles.AllowDecimalPoint |
            NumberStyles.AllowThousands |
            NumberStyles.AllowExponent;

        public const byte LineFeedByte =
            10; // '\n'
        public const string LineFeedText =
            "\n";

        public const int MicrosecondsPerCycle =
            20;

        public const string PeriodText =
            ".";

        public const byte SlotMaximum =
            5;

        public const byte ExtendedSlotMaximum =
            7;

        public const byte SlotMinimum =
            0;

        public const string SlashText =
            "/";

        public const byte SpaceByte =
            32; // ' '
        public const string SpaceText =
            " ";

        public const byte TabByte =
            9; // '\t'
        public const string TabText =
            "\t";

        /// <summary>
        /// No sign, separator or white space is accepted, so decimal input must be digits only.
        /// </summary>
        public const NumberStyles UIntStyles =
            NumberStyles.None;

        /// <summary>
        /// Hex digits with optional surrounding white space; the Parse methods strip a
        /// two-character prefix before using it.
        /// </summary>
        public const NumberStyles HexStyles =
            NumberStyles.HexNumber;

        /// <summary>
        /// Flow-control bytes (ASCII DC3 and DC1). When the port is not in XOn/XOff mode,
        /// DdriveCommon reads reports up to XOff and a command's response up to XOn.
        /// </summary>
        public const byte XOffByte =
            19;
        public const byte XOnByte =
            17;

        // ] const


        public static int SlotCount
        {
            // Slots run from SlotMinimum to SlotMaximum inclusive, so the count is 6.
            get { return SlotMaximum + 1; }
        }

        /// <summary>
        /// The invariant culture keeps number text independent of the local settings; for example,
        /// 1.5f is built as "1.5".
        /// </summary>
        public static readonly CultureInfo Formatter =
            CultureInfo.InvariantCulture;
        /// <summary>
        /// Single-byte code page used for both building commands and decoding received bytes.
        /// </summary>
        public static readonly Encoding TextEncoding =
            CodePagesEncodingProvider.Instance.GetEncoding(1252); // win-1252

        /// <summary>
        /// Booleans travel as the digits 0 or 1.
        /// </summary>
        public static string BuildBoolean(bool value)
        {
            byte byteValue = BooleanFalse;
            if (value)
            {
                byteValue = BooleanTrue;
            }
            return BuildUInt8(byteValue);
        }

        /// <summary>
        /// Builds the wire form of a command: id "setf" with parameter "1" becomes "setf,1\r". With
        /// no parameters only the carriage return is added, so an empty id yields a lone "\r". An
        /// ArgumentOutOfRangeException raised while building is rethrown as OutOfMemoryException,
        /// with the original as its inner exception.
        /// </summary>
        public static byte[] BuildCommand(string id, params string[] paramList)
        {
            byte[] commandBuffer;
            try
            {
                StringBuilder commandText = new StringBuilder(id);
                foreach (string paramItem in paramList)
                {
                    commandText.Append(CommaText);
                    commandText.Append(paramItem);
                }
                commandText.Append(CarriageReturnText);
                commandBuffer =
                    TextEncoding.GetBytes(commandText.ToString());
            }
            catch (ArgumentOutOfRangeException exception)
            {
                throw new OutOfMemoryException(string.Empty, exception);
            }
            return commandBuffer;
        }

        public static string BuildFloat32(float value)
        {
            return value.ToString(Formatter);
        }

        public static string BuildUInt32(uint value)
        {
            return value.ToString(Formatter);
        }

        public static string BuildUInt16(ushort value)
        {
            return value.ToString(Formatter);
        }

        public static string BuildUInt8(byte value)
        {
            return value.ToString(Formatter);
        }

        /// <summary>
        /// Inverse of MicrosecondsToCycles; for example, 255 cycles give 5100 µs.
        /// </summary>
        public static int CyclesToMicroseconds(byte cycles)
        {
            return cycles * MicrosecondsPerCycle;
        }

        /// <summary>
        /// Bytes below space are treated as transparent, except the carriage return, which
        /// separates reports. So tab, line feed, XOn and XOff are all filtered out of report text.
        /// </summary>
        public static bool IsTransparentByte(byte byteToTest)
        {
            return (byteToTest != CarriageReturnByte) &&
                (byteToTest < SpaceByte);
        }

        /// <summary>
        /// Clamps to 20–5100 µs, then divides by 20 and rounds half up. For example, 35 µs gives 1
        /// remainder 15, so 2 cycles; 29 µs gives 1 remainder 9, so 1. The clamp keeps the
        /// increment from passing 255: 5099 gives 254 + 1, and 5100 gives 255 remainder 0.
        /// </summary>
        public static byte MicrosecondsToCycles(int microseconds)
        {
            int span =
                Math.Max(microseconds, CyclesInMicrosecondsMinimum);
            span =
                Math.Min(span, CyclesInMicrosecondsMaximum);
            byte cycles =
                (byte)(span / MicrosecondsPerCycle);

            if ((span % MicrosecondsPerCycle) >=
                MicrosecondsPerCycle / 2)
            {
                ++cycles;
            }
            return cycles;
        }

        /// <summary>
        /// Any nonzero number counts as true, so "2" parses to true. Text that is not a byte raises
        /// FormatException.
        /// </summary>
        public static bool ParseBoolean(string input)
        {
            byte value = ParseUInt8(input);
            return (value != BooleanFalse);
        }

        /// <summary>
        /// An ArgumentNullException from float.Parse is rethrown as FormatException; other parse
        /// failures come straight from float.Parse.
        /// </summary>
        public static float ParseFloat32(string input)
        {
            try
            {
                return float.Parse(
                    input,
                    FloatStyles,
                    Formatter);
            }
            catch (ArgumentNullException exception)
            {
                throw new FormatException(string.Empty, exception);
            }
        }

        public static ushort ParseUInt16(string input)
        {
            try
            {
                // An 'x' anywhere in the input selects hex, and the first two characters are
                // skipped as a prefix, so "0x1F" gives 31.
                if (input.Contains("x") | input.Contains("X"))
                {
                    return ushort.Parse(
                        input.Substring(2),
                        HexStyles,
                        Formatter);
                }
                    
                return ushort.Parse(
                    input,
                    UIntStyles,
                    Formatter);
            }
            catch (ArgumentNullException exception)
            {
                // Overflow, such as "70000", is also reported as FormatException, so callers only
                // need to catch that one type.
                throw new FormatException(input, exception);
            }
            catch (OverflowException exception)
            {
                throw new FormatException(input, exception);
            }
        }
        /// <summary>
        /// Same hex and decimal rules as ParseUInt16, for 32-bit values.
        /// </summary>
        public static uint ParseUInt32(string input)
        {
            try
            {
                if (input.Contains("x") | input.Contains("X"))
                {
                    return uint.Parse(
                        input.Substring(2),
                        HexStyles,
                        Formatter);
                }
                
                return uint.Parse(
                    input,
                    UIntStyles,
                    Formatter);
            }
            catch (ArgumentNullException exception)
            {
                throw new FormatException(input, exception);
            }
            catch (OverflowException exception)
            {
                throw new FormatException(string.Empty, exception);
            }
        }
        /// <summary>
        /// Same hex and decimal rules as ParseUInt16, for 64-bit values.
        /// </summary>
        public static ulong ParseUInt64(string input)
        {
            try
            {
                if (input.Contains("x") | input.Contains("X"))
                {
                    return ulong.Parse(
                        input.Substring(2),
                        HexStyles,
                        Formatter);
                }
                
                return ulong.Parse(
                    input,
                    UIntStyles,
                    Formatter);
            }
            catch (ArgumentNullException exception)
            {
                throw new FormatException(string.Empty, exception);
            }
            catch (OverflowException exception)
            {
                throw new FormatException(string.Empty, exception);
            }
        }
        /// <summary>
        /// Same hex and decimal rules as ParseUInt16, for byte values; ParseBoolean builds on it.
        /// </summary>
        public static byte ParseUInt8(string input)
        {
            try
            {
                if (input.Contains("x") | input.Contains("X"))
                {
                    return byte.Parse(
                        input.Substring(2),
                        HexStyles,
                        Formatter);
                }

                return byte.Parse(
                    input,
                    UIntStyles,
                    Formatter);
            }
            catch (ArgumentNullException exception)
            {
                throw new FormatException(string.Empty, exception);
            }
            catch (OverflowException exception)
            {
                throw new FormatException(string.Empty, exception);
            }
        }
    }
}
