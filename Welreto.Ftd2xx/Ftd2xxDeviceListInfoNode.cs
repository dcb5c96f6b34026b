using System;
using System.Runtime.InteropServices;

namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Represents contents of FT_DEVICE_LIST_INFO_NODE structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Ftd2xxDeviceListInfoNode
    {
        /// <summary>
        /// Info about device state.
        /// </summary>
        public Ftd2xxInfoStates InfoStates;

        /// <summary>
        /// Type of device.
        /// </summary>
        public Ftd2xxDeviceType DeviceType;

        /// <summary>
        /// VID/PID/Type combined.
        /// </summary>
        public uint Id;

        /// <summary>
        /// Bus location ID.
        /// </summary>
        public uint LocationId;

        /// <summary>
        /// Null-terminated serial number.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Ftd2xxDll.SerialNumberLength, ArraySubType = UnmanagedType.U1)]
        public byte[] SerialNumber;

        /// <summary>
        /// Null-terminated description.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = Ftd2xxDll.DescriptionLength, ArraySubType = UnmanagedType.U1)]
        public byte[] Description;

        /// <summary>
        /// Native device instance handle - if device has been opened.
        /// </summary>
        public IntPtr Handle;
    }
}
