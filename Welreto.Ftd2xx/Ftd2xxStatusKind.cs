namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Defines possible operational result codes for the library.
    /// </summary>
    /// <remarks>
    /// Status values from ftd2xx.h.
    /// </remarks>
    public enum Ftd2xxStatusKind : uint
    {
        /// <summary>
        /// No errors.
        /// </summary>
        OK,

        /// <summary>
        /// An invalid handle was passed in to a library function.
        /// </summary>
        InvalidHandle,

        /// <summary>
        /// Library was unable to locate the specified device.
        /// </summary>
        DeviceNotFound,

        /// <summary>
        /// Specified device exists but is not in an open state yet.
        /// </summary>
        DeviceNotOpened,

        /// <summary>
        /// An error happened whilst the library was trying to communicate with the device.
        /// </summary>
        IOError,

        /// <summary>
        /// Used if, during in-task non-blocking I/O, an out request fills the USB output buffer.
        /// </summary>
        InsufficientResources,

        /// <summary>
        /// An invalid parameter was passed in to a library function.
        /// </summary>
        InvalidParameter,

        /// <summary>
        /// Library was unable to set the device baud rate. The baud rate is invalid for the device.
        /// </summary>
        InvalidBaudRate,

        /// <summary>
        /// Device is not in an open state for an erase operation.
        /// </summary>
        DeviceNotOpenedForErase,

        /// <summary>
        /// Device is not in an open state for write.
        /// </summary>
        DeviceNotOpenedForWrite,

        /// <summary>
        /// Device is not in an open state for the operation, or the length of the data to be written is bigger than the internal EEPROM size.
        /// </summary>
        FailedToWriteDevice,

        /// <summary>
        /// Library was unable to read the EEPROM in the device, or the device may not have an EEPROM.
        /// </summary>
        EepromReadFailed,

        /// <summary>
        /// Library was unable to write to the EEPROM in the device, or the device may not have an EEPROM.
        /// </summary>
        EepromWriteFailed,

        /// <summary>
        /// Library was unable to erase the EEPROM in the device, or the device may not be have an EEPROM.
        /// </summary>
        EepromEraseFailed,

        /// <summary>
        /// EEPROM not present in the device.
        /// </summary>
        EepromNotPresent,

        /// <summary>
        /// EEPROM not programmed for the device, or supplied data is invalid.
        /// </summary>
        EepromNotProgrammed,

        /// <summary>
        /// Invalid arguments for the device operation.
        /// </summary>
        InvalidArguments,

        /// <summary>
        /// Device operation not supported. May be due to loading older library function on a later device.
        /// </summary>
        NotSupported,

        /// <summary>
        /// Unknown error.
        /// </summary>
        OtherError,
    }
}
