/*
 * Numbers 33 data sources 0 to 32 in groups, one entry per channel 1 to 3.
 */
#region Using Directives

using System.Runtime.InteropServices;

#endregion Using Directives

namespace Welreto.Protocols.Ddrive
{
    /// <summary>
    /// Enumeration type DdriveProDatasource
    /// </summary>
    [ComVisible(true)]
    public enum DdriveProDatasource
    {
        mess1       = 0,
        mess2       = 1,
        mess3       = 2,
        mod1        = 3,
        mod2        = 4,
        mod3        = 5,
        /// <summary>
        /// The voltage and current groups put a nanoX entry after each channel, so upa n = 6 + 2(n
        /// − 1) and ipa n = 12 + 2(n − 1); for example upa2 = 8 and ipananoX2 = 15.
        /// </summary>
        upa1        = 6,
        upananoX1   = 7,
        upa2        = 8,
        upananoX2   = 9,
        upa3        = 10,
        upananoX3   = 11,
        ipa1        = 12,
        ipananoX1   = 13,
        ipa2        = 14,
        ipananoX2   = 15,
        ipa3        = 16,
        ipananoX3   = 17,
        /// <summary>
        /// The remaining groups step by one: stell n = 18 + n − 1, so stell3 = 20.
        /// </summary>
        stell1      = 18,
        stell2      = 19,
        stell3      = 20,
        soll1       = 21,
        soll2       = 22,
        soll3       = 23,
        set1        = 24,
        set2        = 25,
        set3        = 26,
        err1        = 27,
        err2        = 28,
        err3        = 29,
        mon1        = 30,
        mon2        = 31,
        mon3        = 32,
    }
}
