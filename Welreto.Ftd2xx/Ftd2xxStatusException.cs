/*
 * Turns an Ftd2xxStatusKind into an exception whose message gives the numeric code and a short
 * text, and keeps the raw status for callers. The status survives binary serialization:
 * GetObjectData writes it as a uint under a fixed key and the protected constructor reads that key
 * back, so both must agree on name and type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Welreto.Ftd2xx
{
    [Serializable]
    public class Ftd2xxStatusException : Exception
    {
        #region Constant Fields

        /// <summary>
        /// Key shared by GetObjectData and the serialization constructor; renaming it breaks
        /// deserialization of exceptions stored earlier.
        /// </summary>
        private const string StatusStateParameterName = "statusState";

        #endregion

        #region Instance Fields

        private Ftd2xxStatusKind statusState;

        #endregion

        #region Instance Properties

        public Ftd2xxStatusKind Status
        {
            get
            {
                return statusState;
            }
        }

        #endregion

        #region Instance Methods

        public static string FormatMessage(Ftd2xxStatusKind status)
        {
            String middlePart;
            // The lookup table is rebuilt on every call, and Add throws on a duplicate key, so
            // each status may appear only once below.
            var knownErrorStates = new Dictionary<Ftd2xxStatusKind, string>();
            knownErrorStates.Add(Ftd2xxStatusKind.OK, "ok");
            knownErrorStates.Add(Ftd2xxStatusKind.InvalidHandle, "invalid handle");
            knownErrorStates.Add(Ftd2xxStatusKind.DeviceNotFound, "device not found");
            knownErrorStates.Add(Ftd2xxStatusKind.DeviceNotOpened, "device not opened");
            knownErrorStates.Add(Ftd2xxStatusKind.IOError, "I/O error");
            knownErrorStates.Add(Ftd2xxStatusKind.InsufficientResources, "insufficient resources");
            knownErrorStates.Add(Ftd2xxStatusKind.InvalidParameter, "invalid parameter");
            knownErrorStates.Add(Ftd2xxStatusKind.InvalidBaudRate, "invalid baud rate");
            knownErrorStates.Add(Ftd2xxStatusKind.DeviceNotOpenedForErase, "not opened for erase");
            knownErrorStates.Add(Ftd2xxStatusKind.DeviceNotOpenedForWrite, "not opened for write");
            knownErrorStates.Add(Ftd2xxStatusKind.FailedToWriteDevice, "failed to write device");
            knownErrorStates.Add(Ftd2xxStatusKind.EepromReadFailed, "EEPROM read failed");
            knownErrorStates.Add(Ftd2xxStatusKind.EepromWriteFailed, "EEPROM write failed");
            knownErrorStates.Add(Ftd2xxStatusKind.EepromEraseFailed, "EEPROM erase failed");
            knownErrorStates.Add(Ftd2xxStatusKind.EepromNotPresent, "EEPROM not present");
            knownErrorStates.Add(Ftd2xxStatusKind.EepromNotProgrammed, "EEPROM not programmed");
            knownErrorStates.Add(Ftd2xxStatusKind.InvalidArguments, "invalid args");
            knownErrorStates.Add(Ftd2xxStatusKind.NotSupported, "not supported");
            knownErrorStates.Add(Ftd2xxStatusKind.OtherError, "other error");
            // Any value outside the table, including values the enum does not name, falls back to
            // unknown error instead of throwing.
            if (! knownErrorStates.TryGetValue(status, out middlePart))
            {
                middlePart = "unknown error";
            }
            try
            {
                // The numeric value is printed as uint whatever the text. For example, an unlisted
                // status cast from 42 yields ftd2xx.dll returns status 42 - "unknown error".
                return String.Format("ftd2xx.dll returns status {0} - \"{1}\".", (uint)status, middlePart);
            }
            catch (FormatException)
            {
                return middlePart;
            }
        }

        /// <summary>
        /// Transfers the <see cref="P:Ftd2xxStatusException.Status"/> to the serialization related fields.
        /// </summary>
        /// <param name="info">
        /// The serialization container to which our internal state should be stored.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The argument <paramref name="info"/> is a null reference (Nothing in Visual Basic).
        /// </exception>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, and base.GetObjectData rejects a null info with
            // ArgumentNullException before the status is added.
            base.GetObjectData(info, context);
            info.AddValue(Ftd2xxStatusException.StatusStateParameterName, (uint)this.statusState);
        }

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// The message is computed from the status before the field is set, so FormatMessage must
        /// stay static and must not rely on instance state.
        /// </summary>
        public Ftd2xxStatusException(Ftd2xxStatusKind status)
            : base(FormatMessage(status))
        {
            this.statusState = status;
        }

        protected Ftd2xxStatusException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads back the uint written by GetObjectData and casts it to the enum; a missing key
            // makes GetUInt32 throw SerializationException.
            this.statusState = (Ftd2xxStatusKind)info.GetUInt32(Ftd2xxStatusException.StatusStateParameterName);
        }

        #endregion
    }
}
