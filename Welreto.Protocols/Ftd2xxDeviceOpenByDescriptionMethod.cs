/*
 * An open strategy that selects an FTDI device by its description string.
 */
using System;

namespace Welreto.Protocols
{
    public class Ftd2xxDeviceOpenByDescriptionMethod : Ftd2xxDeviceOpenMethod
    {
        private string _description;

        /// <summary>
        /// Rejects null, so Invoke never passes null on. An empty string is allowed and is the
        /// default.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set {
                if (value == null) {
                    throw new ArgumentNullException("value");
                }

                _description = value;
            }
        }

        public Ftd2xxDeviceOpenByDescriptionMethod()
        {
            _description = string.Empty;
        }

        public Ftd2xxDeviceOpenByDescriptionMethod(string description)
        {
            if (description == null) {
                throw new ArgumentNullException("description");
            }

            _description = description;
        }

        /// <summary>
        /// Validates the device argument through the base class, then opens it by the stored
        /// description.
        /// </summary>
        public override void Invoke(Ftd2xx.Ftd2xxDevice device)
        {
            CheckDevice(device);

            device.OpenByDescription(_description);
        }
    }
}
