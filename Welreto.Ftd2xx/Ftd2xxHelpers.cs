using System;
using System.Text;

namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Provides helper methods for the FTD2XX framework library.
    /// </summary>
    public static class Ftd2xxHelpers
    {
        /// <summary>
        /// The null byte value.
        /// </summary>
        public const byte NullByte = (byte)'\0';

        /// <summary>
        /// Checks the status code and raises an exception, if needed.
        /// </summary>
        public static void CheckStatus(Ftd2xxStatusKind status)
        {
            // Every status other than OK becomes an Ftd2xxStatusException carrying the code, so
            // callers never see a raw status.
            if (status != Ftd2xxStatusKind.OK)
            {
                throw new Ftd2xxStatusException(status);
            }
        }

        /// <summary>
        /// Decodes a string from a null-terminated byte array.
        /// </summary>
        /// <param name="source">A byte array containing an encoded string.</param>
        /// <param name="textEncoding">An object that controls the decoding process.</param>
        /// <returns>A decoded string.</returns>
        public static string DecodeNullTerminatedString(byte[] source, Encoding textEncoding)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (textEncoding == null)
            {
                throw new ArgumentNullException(nameof(textEncoding));
            }

            // Only bytes before the first null are decoded; anything after it in a fixed-size
            // driver buffer is ignored.
            int nullIndex = Array.IndexOf(source, NullByte);
            if (nullIndex < 0)
            {
                throw new ArgumentException("Encoded string is not null-terminated.", nameof(source));
            }

            try
            {
                // Decoding only throws when the encoding uses an exception fallback; that case is
                // reported as an ArgumentException on source.
                return textEncoding.GetString(source, 0, nullIndex);
            }
            catch (DecoderFallbackException ex)
            {
                throw new ArgumentException("Decoding failed.", nameof(source), ex);
            }
        }

        /// <summary>
        /// Encodes a string into a null-terminated byte array.
        /// </summary>
        /// <param name="source">A string to encode.</param>
        /// <param name="textEncoding">An object that controls the encoding process.</param>
        /// <param name="maxLength">The maximum length of the null-terminated string.</param>
        /// <returns>An encoded null-terminated byte array.</returns>
        public static byte[] EncodeStringNullTerminated(string source, Encoding textEncoding, int maxLength)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (textEncoding == null)
            {
                throw new ArgumentNullException(nameof(textEncoding));
            }
            // At least one byte is needed for the terminator.
            if (maxLength < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(maxLength));
            }

            byte[] textBytes;
            try
            {
                textBytes = textEncoding.GetBytes(source);
            }
            catch (EncoderFallbackException ex)
            {
                throw new ArgumentException("Encoding failed.", nameof(source), ex);
            }

            int length = textBytes.Length;
            // The encoded text must leave room for the terminator: with maxLength 16, 15 bytes
            // pass and become a 16-byte array, while 16 bytes throw. An empty string gives a
            // one-byte array holding only the null.
            if (length >= maxLength)
            {
                throw new ArgumentOutOfRangeException(nameof(source));
            }
            // An embedded null would end the string early on the native side, so it is rejected
            // rather than silently truncated.
            if (Array.IndexOf(textBytes, NullByte) > -1)
            {
                throw new ArgumentException("Encoded string contains null byte.", nameof(source));
            }

            Array.Resize(ref textBytes, length + 1);
            textBytes[length] = NullByte;
            return textBytes;
        }

        /// <summary>
        /// Converts an unsigned 32-bit integer to a <see cref="Version"/> instance.
        /// </summary>
        /// <param name="ver">32-bit unsigned integer value to convert.</param>
        /// <returns>Converted version.</returns>
        public static Version UInt32ToVersion(uint ver)
        {
            // Bits 16-23, 8-15 and 0-7 become major, minor and build, and the top byte is dropped;
            // for example, 0x00021204 gives 2.18.4.
            return new Version((int)((ver >> Ftd2xxDll.VersionMajorBytePosition) & 0xff), (int)((ver >> Ftd2xxDll.VersionMinorBytePosition) & 0xff), (int)((ver >> Ftd2xxDll.VersionBuildBytePosition) & 0xff));
        }
    }
}
