using System;
 using System.Globalization;
 
namespace Welreto.Ftd2xx
{
    /// <summary>
    /// USB vendor and product id pair as packed by the driver into one 32-bit value.
    /// </summary>
    public struct Ftd2xxDeviceId
    {
        #region Instance Fields

        /// <summary>
        /// Stores the USB product id of the device.
        /// The least significant word (least significant 16 bits) from the 32bit ID value.
        /// </summary>
        private ushort _productId;

        /// <summary>
        /// Stores the USB vendor id of the device.
        /// The most significant word (most significant 16 bits) from the 32bit ID value.
        /// </summary>
        private ushort _vendorId;

        #endregion

        #region Instance Properties

        public ushort ProductId
        {
            get
            {
                return this._productId;
            }
        }

        public ushort VendorId
        {
            get
            {
                return this._vendorId;
            }
        }

        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// Splits the packed value: e.g. 0x04036001 gives vendor 0x0403 and product 0x6001.
        /// </summary>
        public Ftd2xxDeviceId(uint id)
        {
            this._productId = (ushort)(id & 0xFFFF);
            this._vendorId = (ushort)((id >> Ftd2xxDll.IdVendorWordPosition) & 0xFFFF);
        }

        /// <summary>
        /// Parameter order is vendor then product, the reverse of the packed layout.
        /// </summary>
        public Ftd2xxDeviceId(ushort vendor, ushort product)
        {
            this._vendorId = vendor;
            this._productId = product;
        }

        #endregion

        #region Instance Methods

        public override string ToString()
        {
            // Invariant culture and four uppercase hex digits give the Windows hardware-id form,
            // e.g. "VID_0403&PID_6001", regardless of locale.
            return String.Format(CultureInfo.InvariantCulture, "VID_{0:X4}&PID_{1:X4}", VendorId, ProductId);
        }

        #endregion    
    }
}
