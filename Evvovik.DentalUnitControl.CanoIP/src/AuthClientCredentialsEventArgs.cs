using System;
using System.ComponentModel;
using Evvovik.DentalUnitControl.Authentication;

namespace Evvovik.DentalUnitControl.CanoIP
{
    /// <summary>
    /// Provides data for authentication events.
    /// </summary>
    [Serializable]
    public class AuthClientCredentialsEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public AuthClientCredentialsEventArgs(AuthClientCredentials credentials)
        {
            // Null is not rejected, so handlers may see null credentials.
            this.Credentials = credentials;
        }

        /// <summary>
        /// Gets the client credentials.
        /// </summary>
        public AuthClientCredentials Credentials { get; private set; }
    }
}
