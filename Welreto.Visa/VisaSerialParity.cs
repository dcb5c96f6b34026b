namespace Welreto.Visa
{
    /// <summary>
    /// Parity of the serial frames.
    /// </summary>
    public enum VisaSerialParity : ushort
    {
        /// <summary>
        /// No parity bit.
        /// </summary>
        None = 0,

        /// <summary>
        /// Odd parity.
        /// </summary>
        Odd = 1,

        /// <summary>
        /// Even parity.
        /// </summary>
        Even = 2,

        /// <summary>
        /// Parity bit always set.
        /// </summary>
        Mark = 3,

        /// <summary>
        /// Parity bit always clear.
        /// </summary>
        Space = 4,
    }
}
