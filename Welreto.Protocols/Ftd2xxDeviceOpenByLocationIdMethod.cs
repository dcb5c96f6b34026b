/*
 * An open strategy that selects an FTDI device by location ID. The ID defaults to 0 and is passed
 * to the device unchanged.
 */
namespace Welreto.Protocols
{
    public class Ftd2xxDeviceOpenByLocationIdMethod : Ftd2xxDeviceOpenMethod
    {
        private uint _locationId;

        public uint LocationId
        {
            get { return _locationId; }
            set { _locationId = value; }
        }

        public Ftd2xxDeviceOpenByLocationIdMethod()
        {
            _locationId = 0;
        }

        public Ftd2xxDeviceOpenByLocationIdMethod(uint locationId)
        {
            _locationId = locationId;
        }

        /// <summary>
        /// Checks the device for null, then opens it by the stored location ID.
        /// </summary>
        public override void Invoke(Ftd2xx.Ftd2xxDevice device)
        {
            CheckDevice(device);

            device.OpenByLocationId(_locationId);
        }
    }
}
