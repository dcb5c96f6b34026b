/*
 * Bit flags naming serial flow-control methods; values combine with bitwise OR.
 */
namespace Welreto.Protocols
{
    [System.Flags]
    public enum SerialFlowControls
    {
        None = 0,
        DtrDsr = 1,
        RtsCts = 2,
        XOnXOff = 4
    }
}
