namespace Welreto.Ftd2xx
{
    /// <summary>
    /// Defines possible parity bit mode settings.
    /// </summary>
    public enum Ftd2xxParityKind : byte
    {
        /// <summary>
        /// No parity bit.
        /// </summary>
        None = 0,

        /// <summary>
        /// Odd parity bit.
        /// </summary>
        Odd = 1,

        /// <summary>
        /// Even parity bit.
        /// </summary>
        Even = 2,

        /// <summary>
        /// Mark parity bit.
        /// </summary>
        Mark = 3,

        /// <summary>
        /// Space parity bit.
        /// </summary>
        Space = 4,
    }
}
