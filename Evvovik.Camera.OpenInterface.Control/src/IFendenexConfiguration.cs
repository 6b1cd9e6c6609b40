using System.Collections.Specialized;

namespace Evvovik.Camera.OpenInterface.Control
{
    /// <summary>
    /// Interface for device specific configuration
    /// </summary>
    public interface IFendenexConfiguration
    {
        /// <summary>
        /// Configures the specified device settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        void Configure(NameValueCollection settings);
    }
}
