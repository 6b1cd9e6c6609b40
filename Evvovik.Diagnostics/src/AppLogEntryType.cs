namespace Evvovik.Diagnostics
{
#pragma warning disable 1591

    /// <summary>
    /// Numbering matches AppLogEntryLevel and TraceLevel, which the code relies on for its casts
    /// and comparisons. The further names share the number of the level they belong to.
    /// </summary>
    public enum AppLogEntryType : int
    {
        Error = 1,
        Warning = 2,
        Information = 3,
        Verbose = 4,
        Critical = Error,
        Exception = Error,
        Info = Information,
        Debug = Verbose,
        Trace = Verbose,
        Test = Verbose,
    }
}
