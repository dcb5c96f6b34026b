/*
 * Exception for a command the device rejected, holding the command text and a numeric error parsed
 * from the error string given to the constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Welreto.Protocols.Ddrive
{
   [Serializable]
   [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable")]
   public class DdriveProCommandErrorException : Exception, ISerializable
   {
      private string _cmd = null;
      private uint _error = 0;

      // Constructors

      public DdriveProCommandErrorException()
      {

      }

      public DdriveProCommandErrorException(string error, string cmd)
         : base(FormatMessage(error, cmd))
      {
         // Is this a hex-value?
         if (error.Contains("x") | error.Contains("X"))
         {
            // An error string with x or X has its first two characters skipped and the rest read
            // as hexadecimal, so "0x1F" gives 31; otherwise it is parsed as decimal.
            _error = uint.Parse(error.Substring(2), System.Globalization.NumberStyles.HexNumber);
         }
         else
         {
            // A non-numeric string makes uint.Parse throw from the constructor.
            _error = uint.Parse(error);
         }
         _cmd = cmd;
      }

      // Properties

      public UInt32 Error
      {
         get { return _error; }
      }

      // Methods

      public static string FormatMessage(string error, string cmd)
      {
         string message = null;
         try
         {
            message = string.Format("Command error {0}: {1}.", error, cmd);
         }
         catch (FormatException)
         {
         }
         return message;
      }
   }
}
