namespace Evvovik.DentalUnitControl.Authentication
{
    using System;
    using System.Security.Cryptography;
    using System.Threading;

    /// <summary>
    /// Common part of the challenge–response login: the state of the handshake and its error,
    /// the challenge timeout and the hash of the response. Every message to send goes out
    /// through the Message event.
    /// </summary>
    public abstract class AuthBase
    {
        /// <summary>
        /// How long a challenge waits for its response when ChallengeResponseTimeout is not set.
        /// </summary>
        public static readonly TimeSpan DefaultChallengeResponseTimeout = TimeSpan.FromSeconds(30);

        private AuthClientState _AuthenticationState;
        private Exception _AuthenticationError;

        /// <summary>
        /// The hash of the response when HashAlgorithm is not set: SHA-256, a new instance each
        /// time, as instances are not safe to share between threads.
        /// </summary>
        public static HashAlgorithm DefaultHashAlgorithm
        {
            get { return SHA256.Create(); }
        }

        public HashAlgorithm HashAlgorithm { get; set; }

        /// <summary>
        /// Set whenever a pending challenge ends (a state other than Authenticating, or an error),
        /// so its timeout watcher stops waiting.
        /// </summary>
        protected internal ManualResetEvent TimeoutEvent { get; } = new ManualResetEvent(false);

        public event AuthClientStateChangedEventHandler AuthenticationStateChanged;

        public AuthClientState AuthenticationState
        {
            get { return _AuthenticationState; }
            protected set
            {
                if (value != _AuthenticationState)
                {
                    _AuthenticationState = value;
                    _AuthenticationError = null;
                    OnAuthenticationStateChanged(new AuthClientStateChangedEventArgs(value));
                }
            }
        }

        /// <summary>
        /// The reason of the last failure; setting it puts the state to AuthenticationFailed.
        /// </summary>
        public Exception AuthenticationError
        {
            get { return _AuthenticationError; }
            protected set
            {
                _AuthenticationError = value;
                _AuthenticationState = AuthClientState.AuthenticationFailed;
                OnAuthenticationStateChanged(new AuthClientStateChangedEventArgs(value));
            }
        }

        protected virtual void OnAuthenticationStateChanged(AuthClientStateChangedEventArgs e)
        {
            if (e.AuthenticationState != AuthClientState.Authenticating)
            {
                TimeoutEvent.Set();
            }
            var handler = AuthenticationStateChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised with each message to send to the other side.
        /// </summary>
        public event EventHandler<AuthMessageEventArgs> Message;

        protected virtual void OnMessage(AuthMessageEventArgs e)
        {
            var handler = Message;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
