namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Defines possible data bit counts for serial communication.
    /// </summary>
    public enum Ftd2xxDataBitsKind : byte
    {
        /// <summary>
        /// Seven data bits.
        /// </summary>
        Seven = 7,

        /// <summary>
        /// Eight data bits.
        /// </summary>
        Eight = 8,
    }
}
