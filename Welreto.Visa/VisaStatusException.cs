/*
 * Defines the exception raised for negative VISA status codes. It carries the status and a message
 * built from both the status's number and its enum text. For serialization, the status is stored
 * as an int under one fixed key, which GetObjectData writes and the protected constructor reads
 * back.
 */
using System;
using System.Runtime.Serialization;

namespace Welreto.Visa
{
    /// <summary>
    /// An exception representing a VISA error.
    /// </summary>
    [Serializable]
    public class VisaStatusException : Exception, ISerializable
    {
        /// <summary>
        /// Key shared by GetObjectData and the deserializing constructor; both must use the same
        /// name or the status cannot be read back.
        /// </summary>
        private const string StatusStateValueName = "statusState";

        /// <summary>
        /// Set once by either constructor and exposed read-only through Status.
        /// </summary>
        private VisaStatus statusState;
        
        /// <summary>
        /// Gets the VISA status state.
        /// </summary>
        public VisaStatus Status
        {
            get { return this.statusState; }
        }
        
        /// <summary>
        /// Initializes a new instance of the VisaStatusException class with the specified status state.
        /// </summary>
        /// <param name="status">The VISA status state.</param>
        public VisaStatusException(VisaStatus status): base(FormatMessage(status))
        {
            this.statusState = status;
        }
        
        /// <summary>
        /// Formats an informational message based on the specified status state.
        /// </summary>
        /// <param name="status">The VISA status state.</param>
        /// <returns>The requested message.</returns>
        public static string FormatMessage(VisaStatus status)
        {
            // Fallback text returned only if string.Format throws a FormatException, which the
            // empty catch below swallows.
            string message = "unknown error";

            try
            {
                // {0} shows the numeric code through the int cast and {1} shows the enum's own
                // text form of the same status.
                message = string.Format("VISA returns status {0} - \"{1}\".", (int)status, status);
            }
            catch (FormatException)
            {
            }
            
            return message;
        }

        /// <summary>
        /// Set the specified SerializationInfo with information about the exception.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Stored as an int rather than as the enum, which is why the protected constructor
            // reads it with GetInt32.
            info.AddValue(StatusStateValueName, (int)this.statusState);
        }

        /// <summary>
        /// Initializes a new instance of the VisaStatusException class using the specified SerializationInfo and StreamingContext.
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected VisaStatusException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Casts the stored int back to VisaStatus; GetInt32 throws a SerializationException if
            // the key is absent.
            this.statusState = (VisaStatus)info.GetInt32(StatusStateValueName);
        }
    }
}
