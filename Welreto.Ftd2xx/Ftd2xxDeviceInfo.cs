/*
 * Holds one read-only snapshot of a device's enumeration data, as built by
 * Ftd2xxServices.FetchDeviceInfoList from each native list node. Fields are set once in the
 * constructor and only read afterwards. The port and speed flags are not stored as booleans: the
 * properties work them out from the stored flag bits on every read.
 */
using System;

namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Stores various information about a FTDI device that may be connected to the computer.
    /// </summary>
    /// <remarks>This type corresponds to the FT_DEVICE_INFO_NODE</remarks>
    public class Ftd2xxDeviceInfo
    {
        #region Instance Fields

        private string _description;
        private Ftd2xxDeviceType _deviceType;
        private Ftd2xxDeviceId _id;
        /// <summary>
        /// Raw flag bits from the native node. PortIsOpen and IsHighSpeedUsbDevice each test one
        /// bit, so any other bits are kept here but not exposed.
        /// </summary>
        private Ftd2xxInfoStates _infoStates;
        private uint _locationId;
        private string _serialNumber;

        #endregion

        #region Instance Properties

        public string Description
        {
            get
            {
                return _description;
            }
        }

        public Ftd2xxDeviceType DeviceType
        {
            get
            {
                return _deviceType;
            }
        }

        public Ftd2xxDeviceId Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Defined purely as the negation of the high-speed bit, so any device without that flag
        /// reports true here.
        /// </summary>
        public bool IsFullSpeedUsbDevice
        {
            get
            {
                return (! IsHighSpeedUsbDevice);
            }
        }

        public bool IsHighSpeedUsbDevice
        {
            get
            {
                // Masks the stored flags with the high-speed bit, and any nonzero result means the
                // bit is set.
                return ! (0 == (this._infoStates & Ftd2xxInfoStates.HighSpeedUsbDevice));
            }
        }

        public uint LocationId
        {
            get
            {
                return _locationId;
            }
        }

        public bool PortIsOpen
        {
            get
            {
                return !(0 == (this._infoStates & Ftd2xxInfoStates.PortIsOpen));
            }
        }

        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
        }

        #endregion

        #region Constructors/Destructors

        public Ftd2xxDeviceInfo(Ftd2xxInfoStates infoStates, Ftd2xxDeviceType deviceType, Ftd2xxDeviceId id, uint locationId, string serialNumber, string description)
        {
            // Null strings are rejected so SerialNumber and Description never return null, but an
            // empty decoded string is still accepted.
            if (serialNumber == null)
            {
                throw new ArgumentNullException("serialNumber");
            }
            if (description == null)
            {
                throw new ArgumentNullException("description");
            }
            this._description = description;
            this._deviceType = deviceType;
            this._infoStates = infoStates;
            this._id = id;
            this._locationId = locationId;
            this._serialNumber = serialNumber;
        }

        #endregion
    }
}
