/*
 * Stop-bit lengths a serial configuration can request, each mapped onto StopBits by
 * SerialPortConnection.
 */
namespace Welreto.Protocols
{
    public enum SerialStopBitsKind
    {
        One = 0,
        OnePointFive = 1,
        Two = 2
    }
}
