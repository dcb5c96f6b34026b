namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Defines possible stop bit count modes.
    /// </summary>
    public enum Ftd2xxStopBitsKind : byte
    {
        /// <summary>
        /// One stop bit.
        /// </summary>
        One = 0,

        /// <summary>
        /// Two stop bits.
        /// </summary>
        Two = 2,
    }
}
