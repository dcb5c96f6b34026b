using System;

namespace Welreto.Visa
{
    /// <summary>
    /// Mechanisms by which VISA delivers events.
    /// </summary>
    [Flags()]
    public enum VisaEventMechanisms : ushort
    {
    }
}
