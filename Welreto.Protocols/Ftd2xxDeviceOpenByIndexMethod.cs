/*
 * An open strategy that selects an FTDI device by index. The index is stored as given, with no
 * range check, and defaults to 0.
 */
using System;

namespace Welreto.Protocols
{
    public class Ftd2xxDeviceOpenByIndexMethod : Ftd2xxDeviceOpenMethod
    {
        private int _index;

        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }

        public Ftd2xxDeviceOpenByIndexMethod()
        {
            _index = 0;
        }

        public Ftd2xxDeviceOpenByIndexMethod(int index)
        {
            _index = index;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null device before opening.
        /// </summary>
        public override void Invoke(Ftd2xx.Ftd2xxDevice device)
        {
            CheckDevice(device);

            device.OpenByIndex(_index);
        }
    }
}
