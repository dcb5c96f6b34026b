/*
 * Base for the strategies that open an FTDI device. Each subclass's Invoke calls CheckDevice
 * before touching the device.
 */
using System;

namespace Welreto.Protocols
{
    public abstract class Ftd2xxDeviceOpenMethod
    {
        public abstract void Invoke(Ftd2xx.Ftd2xxDevice device);

        protected void CheckDevice(Ftd2xx.Ftd2xxDevice device)
        {
            if (device == null) {
                throw new ArgumentNullException("device");
            }
        }
    }
}
