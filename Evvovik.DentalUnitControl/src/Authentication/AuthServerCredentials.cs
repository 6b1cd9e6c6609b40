namespace Evvovik.DentalUnitControl.Authentication {
    using System.ComponentModel;

    /// <summary>
    /// Provides a registry for authorized users (referred to as a credentials database).
    /// </summary>
    public class AuthServerCredentials {
        /// <summary>
        /// One instance holds a single user, not a list, despite the registry wording in the
        /// summary.
        /// </summary>
        private string _user;
        /// <summary>
        /// The salt is stored beside the hash so the server can send it during the handshake; the
        /// arrays are kept by reference, not copied.
        /// </summary>
        private byte[] _salt;
        private byte[] _saltedPassword;

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthServerCredentials"/> class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public AuthServerCredentials() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthServerCredentials"/> class using the specified username and salted password.
        /// </summary>
        /// <param name="user">The username, which must match the username provided by clients.</param>
        /// <param name="salt">The salt value which was used to salt the clients' hashed passwords.</param>
        /// <param name="saltedPasswordHash">The clients' password, after hashing and salting. The server itself never sees the cleartext password.</param>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public AuthServerCredentials(string user, byte[] salt, byte[] saltedPasswordHash) {
            // No argument is checked, so any field may be null or empty until it is used in the
            // handshake.
            this.User = user;
            this.Salt = salt;
            this.SaltedPasswordHash = saltedPasswordHash;
        }

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string User {
            get { return this._user; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set { this._user = value; }
        }

        /// <summary>
        /// Gets or sets the salt value which was used to salt the clients' hashed passwords.
        /// </summary>
        public byte[] Salt {
            get { return this._salt; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set { this._salt = value; }
        }

        /// <summary>
        /// Gets or sets the salted password.
        /// </summary>
        public byte[] SaltedPasswordHash {
            // Holds the hash supplied by the caller; this class never computes or compares it.
            get { return this._saltedPassword; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set { this._saltedPassword = value; }
        }
    }
}
