namespace Welreto.Visa
{
    /// <summary>
    /// Status codes returned by the VISA procedures; errors are negative, successes and warnings are not.
    /// </summary>
    public enum VisaStatus : int
    {
        /// <summary>
        /// Operation completed successfully.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The given session or object reference is invalid.
        /// </summary>
        ErrorInvalidObject = unchecked((int)0xBFFF000E),

        /// <summary>
        /// Insufficient location information or the resource is not present.
        /// </summary>
        ERROR_RSRC_NFOUND = unchecked((int)0xBFFF0011),

        /// <summary>
        /// Timeout expired before the operation completed.
        /// </summary>
        ErrorTimeout = unchecked((int)0xBFFF0015),

        /// <summary>
        /// The specified attribute is not defined or not supported by the resource.
        /// </summary>
        ErrorNotSupportedAttribute = unchecked((int)0xBFFF001D),

        /// <summary>
        /// Insufficient system resources to perform the allocation.
        /// </summary>
        ErrorAllocation = unchecked((int)0xBFFF003C),

        /// <summary>
        /// Could not perform the operation because of an I/O error.
        /// </summary>
        ErrorIo = unchecked((int)0xBFFF003E),
    }
}
