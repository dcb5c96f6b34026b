using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Entry point for enumerating devices and creating device objects; every string read from the
    /// driver is decoded with CurrentEncoding.
    /// </summary>
    public class Ftd2xxServices
    {
        #region Instance Fields

        private Encoding _currentEncoding;

        #endregion

        #region Instance Properties

        /// <summary>
        /// A new getter call always returns ASCII, independent of CurrentEncoding.
        /// </summary>
        public Encoding DefaultEncoding
        {
            // Retrieves the default encoding.
            get
            {
                return Encoding.ASCII;
            }
        }

        public Encoding CurrentEncoding
        {
            // Retrieves the currently stored encoding.
            get
            {
                return this._currentEncoding;
            }
            // Sets the encoding that should be used to convert the FTD2XX library methods.
            set
            {
                // Null is rejected so decoding in FetchDeviceInfoList and CreateDevice always has
                // an encoding.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                this._currentEncoding = value;
            }
        }

        #endregion

        #region Constructors/Destructors

        public Ftd2xxServices()
        {
            // Goes through the setter, so CurrentEncoding starts as ASCII and is never null.
            this.CurrentEncoding = this.DefaultEncoding;
        }

        #endregion

        #region Instance Methods

        public Ftd2xxDevice CreateDevice()
        {
            // The device receives the encoding current at creation; later changes here do not
            // reach it.
            return new Ftd2xxDevice(this.CurrentEncoding);
        }

        /// <summary>
        /// Fetches information about FTDI devices that are connected to the computer.
        /// </summary>
        /// <exception cref="Ftd2xxStatusException"/>
        public List<Ftd2xxDeviceInfo> FetchDeviceInfoList()
        {
            // Stores the returning list.
            var returningList = new List<Ftd2xxDeviceInfo>();
            uint deviceCount = 0;
            // Obtain a number of connected FTDI devices.
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_CreateDeviceInfoList(
                ref deviceCount));
            // FT_GetDeviceInfoList may lower the count passed in, so the loop uses the count it
            // writes back, not the first one.
            uint verifiedDeviceCount = deviceCount;
            Type structType = typeof(Ftd2xxDeviceListInfoNode);
            // Size of one native node; the buffer is an array of these laid out back to back.
            int structSize = Marshal.SizeOf(structType);
            // Allocate storage for the array of device info nodes. This storage gets freed at the end of this instance method.
            IntPtr buffer = Marshal.AllocHGlobal((int)verifiedDeviceCount * structSize);
            try
            {   
                // The buffer holds deviceCount nodes; with zero devices AllocHGlobal gets a size
                // of 0 and the loop does not run.
                Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_GetDeviceInfoList(buffer, ref verifiedDeviceCount));
                for (uint i = 0; i < verifiedDeviceCount; i++)
                {
                    // Address of node i, e.g. with a 60-byte node, node 2 starts 120 bytes past
                    // buffer.
                    IntPtr offsetPosition = new IntPtr(buffer.ToInt64() + (i * structSize));
                    Ftd2xxDeviceListInfoNode node = 
                        (Ftd2xxDeviceListInfoNode)Marshal.PtrToStructure(offsetPosition, structType);
                    // Each node is copied into a managed object before the buffer is freed, so
                    // nothing in the result points into unmanaged memory.
                    returningList.Add(new Ftd2xxDeviceInfo(
                        node.InfoStates,
                        node.DeviceType,
                        new Ftd2xxDeviceId(node.Id),
                        node.LocationId,
                        Ftd2xxHelpers.DecodeNullTerminatedString(node.SerialNumber, this.CurrentEncoding),
                        Ftd2xxHelpers.DecodeNullTerminatedString(node.Description, this.CurrentEncoding)
                        ));
                }
            }
            finally
            {
                // Free the allocated array of device info nodes.
                Marshal.FreeHGlobal(buffer);
            }
            return returningList;
        }

        /// <summary>
        /// Returns the version of ftd2xx.dll itself; it needs no open device.
        /// </summary>
        public Version GetLibraryVersion()
        {
            uint version = 0;
            // Throws Ftd2xxStatusException if the driver reports anything other than OK.
            Ftd2xxHelpers.CheckStatus(Ftd2xxDll.FT_GetLibraryVersion(ref version));
            // The packed uint is split into parts at the byte positions defined in Ftd2xxDll.
            return Ftd2xxHelpers.UInt32ToVersion(version);
        }

        #endregion
    }
}
