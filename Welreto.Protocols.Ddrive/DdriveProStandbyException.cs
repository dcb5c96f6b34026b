/*
 * Signals that a device is in standby and sets HResult to the standby code. FormatMessage builds
 * text asking for power on for a named command, returning null if string.Format throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Welreto.Protocols.Ddrive
{
   [Serializable]
   [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable")]
   public class DdriveProStandbyException : Exception, ISerializable
   {
      // Constructors

      public DdriveProStandbyException()
      {
         HResult = (int)DdriveProHResult.Itf_E_Standby;
      }

      // Methods

      public static string FormatMessage(string cmd)
      {
         string message = null;
         try
         {
            message = string.Format("Device is in Standby mode. For {0} turn power on.", cmd);
         }
         catch (FormatException)
         {
         }
         return message;
      }
   }
}
