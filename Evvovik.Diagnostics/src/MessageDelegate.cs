namespace Evvovik.Diagnostics
{
    /// <returns>The string to be logged.</returns>
    public delegate string MessageDelegate();
}
