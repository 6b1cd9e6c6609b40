namespace Evvovik.IO.Usb
{
    using System;

    /// <summary>
    /// Convenience method to test whether a <see cref="Guid"/> is either <see langword="null"/>
    /// or <see cref="Guid.Empty"/>.
    /// </summary>
    internal static class GuidExtensions
    {
        /// <summary>
        /// Determines whether the specified GUID is <see langword="null"/> or
        /// <see cref="Guid.Empty"/>.
        /// </summary>
        /// <param name="guid">A globally unique identifier.</param>
        /// <returns><see langword="true"/> if <c><paramref name="guid"/></c> is
        /// <see langword="null"/> or <see cref="Guid.Empty"/>, otherwise
        /// <see langword="false"/>.</returns>
        public static bool IsNullOrEmpty(Guid? guid)
        {
            // A null value and Guid.Empty are treated alike, so callers can use either to mean
            // "not specified". The Value access is reached only after HasValue has been confirmed.
            return !guid.HasValue || guid.Value == Guid.Empty;
        }
    }
}
