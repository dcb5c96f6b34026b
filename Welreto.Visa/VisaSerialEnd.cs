namespace Welreto.Visa
{
    /// <summary>
    /// How a serial read or write ends.
    /// </summary>
    public enum VisaSerialEnd : ushort
    {
        /// <summary>
        /// Nothing ends the transfer but its count.
        /// </summary>
        None = 0,
    }
}
