/*
 * An open strategy that selects an FTDI device by serial number, with an empty string as the
 * default.
 */
using System;

namespace Welreto.Protocols
{
    public class Ftd2xxDeviceOpenBySerialNumberMethod : Ftd2xxDeviceOpenMethod
    {
        private string _serialNumber;

        /// <summary>
        /// Both this setter and the constructor reject null, so the stored value is never null.
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("value");
                }

                _serialNumber = value;
            }
        }

        public Ftd2xxDeviceOpenBySerialNumberMethod()
        {
            _serialNumber = string.Empty;
        }

        public Ftd2xxDeviceOpenBySerialNumberMethod(string serialNumber)
        {
            if (serialNumber == null) {
                throw new ArgumentNullException("serialNumber");
            }

            _serialNumber = serialNumber;
        }

        /// <summary>
        /// After the null check on the device, the open call receives the stored serial number
        /// unchanged.
        /// </summary>
        public override void Invoke(Ftd2xx.Ftd2xxDevice device)
        {
            CheckDevice(device);

            device.OpenBySerialNumber(_serialNumber);
        }
    }
}
