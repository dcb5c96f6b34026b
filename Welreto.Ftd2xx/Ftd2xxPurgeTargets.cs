using System;

namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Defines bitwise-combined, possible targets for device buffer purge.
    /// </summary>
    /// <remarks>
    /// Some situations, e.g. when using the 232BM driver, also need to purge the Tx or Rx buffer manually.
    /// </remarks>
    [Flags]
    public enum Ftd2xxPurgeTargets : uint
    {
        /// <summary>
        /// Rx buffer.
        /// </summary>
        ReceiveQueue = 1,

        /// <summary>
        /// Tx buffer.
        /// </summary>
        TransmitQueue = 2,

        /// <summary>
        /// Both Rx and Tx buffers.
        /// </summary>
        Both = ReceiveQueue | TransmitQueue,
    }
}
