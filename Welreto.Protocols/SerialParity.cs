/*
 * Parity modes a serial configuration can request, one value per mode.
 */
namespace Welreto.Protocols
{
    public enum SerialParity
    {
        None = 0,
        Odd = 1,
        Even = 2,
        Mark = 3,
        Space = 4
    }
}
