/*
 * Severity thresholds, Off (0) to Verbose (4); an entry passes when its type number does not
 * exceed the threshold.
 */
namespace Evvovik.Diagnostics
{
#pragma warning disable 1591

    using System.Diagnostics.CodeAnalysis;

    [SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames", Justification = "Reviewed.")]
    public enum AppLogEntryLevel
    {
        Off = 0x0,
        Error = 0x1,
        Warning = 0x2,
        Info = 0x3,
        Verbose = 0x4
    }
}
