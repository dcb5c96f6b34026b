/*
 * Reports that no unit is at a given slot, carrying the slot number and the DdriveHResult
 * unit-not-present code. GetObjectData writes the slot under SlotValueName and the protected
 * serialization constructor reads it back, so both must keep using that key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Welreto.Protocols.Ddrive
{
   [Serializable]
   [SuppressMessage("Microsoft.Usage", "CA2237:MarkISerializableTypesWithSerializable")]
   public class DdriveUnitNotPresentException : Exception, ISerializable
   {
      // Constants

      [NonSerialized]
      private const string SlotValueName = "_slot";

      // Fields

      private byte _slot;

      // Properties

      public byte Slot
      {
         get { return _slot; }
      }

      // Constructors

      public DdriveUnitNotPresentException(byte slot)
         : base(FormatMessage(slot))
      {
         _slot = slot;
         HResult = (int)DdriveHResult.Itf_E_UnitNotPresent;
      }

      // Methods

      public static string FormatMessage(byte slot)
      {
         string message = null;
         try
         {
            // Slot 3, for example, gives "Unit at slot 3 is not present.".
            message = string.Format("Unit at slot {0} is not present.", slot);
         }
         catch (FormatException)
         {
         }
         return message;
      }

      public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         base.GetObjectData(info, context);
         info.AddValue(SlotValueName, _slot);
      }

      // Constructors

      protected DdriveUnitNotPresentException(SerializationInfo info, StreamingContext context)
         : base(info, context)
      {
         // Restores the value GetObjectData stored, and SerializationInfo.GetByte throws if the
         // key is absent.
         _slot = info.GetByte(SlotValueName);
      }
   }
}
