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
        /// Specified event is already enabled.
        /// </summary>
        SuccessEventEnabled = 0x3FFF0002,

        /// <summary>
        /// Specified event is already disabled.
        /// </summary>
        SuccessEventDisabled = 0x3FFF0003,

        /// <summary>
        /// Operation completed successfully, but the queue was already empty.
        /// </summary>
        SuccessQueueEmpty = 0x3FFF0004,

        /// <summary>
        /// The read operation ended because the termination character was read.
        /// </summary>
        SuccessTermChar = 0x3FFF0005,

        /// <summary>
        /// The number of bytes read equals the count requested.
        /// </summary>
        SuccessMaxCount = 0x3FFF0006,

        /// <summary>
        /// The specified buffer is not supported.
        /// </summary>
        WarningNotSupportedBuffer = 0x3FFF0088,

        /// <summary>
        /// Unknown system error.
        /// </summary>
        ErrorSystemError = unchecked((int)0xBFFF0000),

        /// <summary>
        /// The given session or object reference is invalid.
        /// </summary>
        ErrorInvalidObject = unchecked((int)0xBFFF000E),

        /// <summary>
        /// The resource is locked for the requested access.
        /// </summary>
        ErrorResourceLocked = unchecked((int)0xBFFF000F),

        /// <summary>
        /// Invalid expression specified for the search.
        /// </summary>
        ErrorInvalidExpression = unchecked((int)0xBFFF0010),

        /// <summary>
        /// Insufficient location information or the resource is not present.
        /// </summary>
        ERROR_RSRC_NFOUND = unchecked((int)0xBFFF0011),

        /// <summary>
        /// Invalid resource reference specified.
        /// </summary>
        ErrorInvalidResourceName = unchecked((int)0xBFFF0012),

        /// <summary>
        /// Invalid access mode.
        /// </summary>
        ErrorInvalidAccessMode = unchecked((int)0xBFFF0013),

        /// <summary>
        /// Timeout expired before the operation completed.
        /// </summary>
        ErrorTimeout = unchecked((int)0xBFFF0015),

        /// <summary>
        /// The specified attribute is not defined or not supported by the resource.
        /// </summary>
        ErrorNotSupportedAttribute = unchecked((int)0xBFFF001D),

        /// <summary>
        /// The specified state of the attribute is not valid or not supported.
        /// </summary>
        ErrorNotSupportedAttributeState = unchecked((int)0xBFFF001E),

        /// <summary>
        /// Insufficient system resources to perform the allocation.
        /// </summary>
        ErrorAllocation = unchecked((int)0xBFFF003C),

        /// <summary>
        /// Could not perform the operation because of an I/O error.
        /// </summary>
        ErrorIo = unchecked((int)0xBFFF003E),

        /// <summary>
        /// Invalid buffer mask specified.
        /// </summary>
        ErrorInvalidMask = unchecked((int)0xBFFF0041),

        /// <summary>
        /// Invalid buffer size specified.
        /// </summary>
        ErrorInvalidSize = unchecked((int)0xBFFF0044),

        /// <summary>
        /// The operation is not supported by the resource.
        /// </summary>
        ErrorNotSupportedOperation = unchecked((int)0xBFFF0067),

        /// <summary>
        /// The connection to the resource was lost.
        /// </summary>
        ErrorConnectionLost = unchecked((int)0xBFFF00A6),
    }
}
