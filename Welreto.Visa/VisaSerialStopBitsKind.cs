namespace Welreto.Visa
{
    /// <summary>
    /// Number of stop bits, in tenths as VISA counts them.
    /// </summary>
    public enum VisaSerialStopBitsKind : ushort
    {
        /// <summary>
        /// One stop bit.
        /// </summary>
        One = 10,

        /// <summary>
        /// One and a half stop bits.
        /// </summary>
        OnePointFive = 15,

        /// <summary>
        /// Two stop bits.
        /// </summary>
        Two = 20,
    }
}
