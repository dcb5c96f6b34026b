namespace Welreto.Visa
{
    /// <summary>
    /// Event types passed to the VISA event procedures.
    /// </summary>
    public enum VisaEventTypes : uint
    {
    }
}
