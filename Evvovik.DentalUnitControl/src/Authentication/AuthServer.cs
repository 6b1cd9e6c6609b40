/*
 * Runs the server side of a challenge–response login. An authenticate request leads to a challenge
 * carrying the user's salt and fresh bytes. The client's response is checked against a hash of the
 * stored salted password hash and that challenge, and a status message ends the exchange. Pending
 * exchanges live in the static Processes table, keyed by a one-byte id and shared by every
 * AuthServer instance. A response is accepted only for an id that a challenge put there. Outgoing
 * challenge and status messages leave through OnMessage, and a thread-pool wait turns an
 * unanswered challenge into a timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Threading;

namespace Evvovik.DentalUnitControl.Authentication
{
    public class AuthServer : AuthBase
    {
        #region Data Members

        /// <summary>
        /// Id for status messages that belong to no pending exchange; Status skips the table lookup
        /// for it, and CreateChallengeMessage never draws it.
        /// </summary>
        public static readonly byte InvalidId = 0xFF;
        /// <summary>
        /// Per-instance generator used here only to pick challenge ids, not for the challenge
        /// bytes.
        /// </summary>
        protected internal readonly Random Random = new Random();
        /// <summary>
        /// A key mapped to null marks a challenge that timed out, so a late response still finds
        /// its id and gets Failure|Timeout; Status removes the key.
        /// </summary>
        protected internal static readonly IDictionary<int, Tuple<AuthServer, ChallengeMessage>> Processes = new Dictionary<int, Tuple<AuthServer, ChallengeMessage>>();

        private string _CurrentUser;

        #endregion

        public string CurrentUser
        {
            get { return _CurrentUser; }
            // Switching to a different user resets the state to Indeterminate; assigning the same
            // user leaves the state untouched.
            protected set
            {
                if (value != _CurrentUser)
                {
                    AuthenticationState = AuthClientState.Indeterminate;
                    _CurrentUser = value;
                }
            }
        }

        public IDictionary<string, AuthServerCredentials> Credentials { get; set; }

        /// <summary>
        /// A missing table or unknown user throws ArgumentException, which OnAuthenticate answers
        /// with a plain Failure status.
        /// </summary>
        protected AuthServerCredentials GetCredentials(string user)
        {
            if (ReferenceEquals(Credentials, null) ||
                !Credentials.ContainsKey(user))
            {
                throw new ArgumentException();
            }

            return Credentials[user];
        }

        /// <summary>
        /// When null, the timeout wait falls back to DefaultChallengeResponseTimeout.
        /// </summary>
        public TimeSpan? ChallengeResponseTimeout { get; set; }

        #region Lifecycle Phase Authentication

        public event EventHandler<AuthenticateEventArgs> Authenticate;

        /// <summary>
        /// Subscribers run first and may set Handled to take over, or supply their own
        /// ChallengeMessage. Otherwise an ArgumentException (unknown user, id collision, missing
        /// salt) becomes a Failure status with InvalidId, and any other error becomes
        /// Failure|Internal.
        /// </summary>
        protected virtual void OnAuthenticate(AuthenticateEventArgs e)
        {
            var eventHandler = Authenticate;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }

            //
            // Default behavior if event not handled: Challenge...
            //
            if (!e.Handled)
            {
                try
                {
                    var challengeMessage = e.ChallengeMessage ??
                                           CreateChallengeMessage(e.AuthenticateMessage.User);
                    Challenge(e.AuthenticateMessage.User, challengeMessage);
                }
                catch (ArgumentException)
                {
                    Status(new StatusMessage { Id = InvalidId, Status = StatusCode.Failure });
                }
                catch (Exception)
                {
                    Status(new StatusMessage { Id = InvalidId, Status = StatusCode.Failure | StatusCode.Internal });
                }
            }
        }

        /// <summary>
        /// Bytes 0 to 15 come from a cryptographic generator; bytes 16 to 23 are overwritten with
        /// the current UTC tick count, which CreateStatusMessage reads back to enforce its
        /// five-minute limit.
        /// </summary>
        protected virtual byte[] GetChallenge(string user)
        {
            byte[] challenge = new byte[24];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(challenge);
            }
            BitConverter.GetBytes(DateTime.UtcNow.Ticks).CopyTo(challenge, 16);
            return (challenge);
        }

        protected virtual ChallengeMessage CreateChallengeMessage(string user)
        {
            var id = (byte)Random.Next(InvalidId);
            // Next(InvalidId) yields 0..254, so InvalidId (0xFF) is never drawn; the loop retries
            // until the id is not already in Processes.
            while (Processes.ContainsKey(id) && (id != InvalidId))
            {
                id = (byte)Random.Next(InvalidId);
            }
            // For an unknown user GetCredentials throws here, after an id was chosen but before
            // anything is stored.
            var challengeMessage = new ChallengeMessage
                {
                    Id = id,
                    Salt = GetCredentials(user).Salt,
                    Challenge = GetChallenge(user)
                };
            return (challengeMessage);
        }

        public void Challenge(string user)
        {
            Challenge(user, CreateChallengeMessage(user));
        }

        /// <summary>
        /// The id is checked again inside the lock because another thread may have taken it after
        /// the first check.
        /// </summary>
        public void Challenge(string user, ChallengeMessage challengeMessage)
        {
            if (Processes.ContainsKey(challengeMessage.Id))
            {
                throw new ArgumentException("challengeMessage.Id");
            }
            if (ReferenceEquals(challengeMessage.Salt, null))
            {
                throw new ArgumentException("challengeMessage.Salt");
            }
            if (ReferenceEquals(challengeMessage.Challenge, null))
            {
                throw new ArgumentException("challengeMessage.Challenge");
            }

            var id = challengeMessage.Id;
            lock (Processes)
            {
                if (Processes.ContainsKey(id))
                {
                    throw new ArgumentException("challengeMessage.Id");
                }

                // An earlier pending challenge of this server is dropped and reported as cancelled
                // through AuthenticationError before the new one is stored.
                var kvp = Processes.FirstOrDefault(item => item.Value != null && ReferenceEquals(item.Value.Item1, this));
                if (kvp.Value != null)
                {
                    Processes.Remove(kvp.Key);
                    AuthenticationError = new OperationCanceledException();
                }

                // Setting CurrentUser may reset the state to Indeterminate, so Authenticating must
                // be set after it.
                CurrentUser = user;
                AuthenticationState = AuthClientState.Authenticating;
                Processes[id] = Tuple.Create(this, challengeMessage);
            }

            // Resets the owning server's TimeoutEvent so an earlier signal does not count, then
            // waits on it. If the wait expires while this server is still Authenticating, the
            // entry is set to null rather than removed and a TimeoutException is recorded.
            WaitCallback timeoutDelegate = delegate(object challengeId)
                {
                    var tuple = Processes.ContainsKey((byte)challengeId)
                                    ? Processes[(byte)challengeId]
                                    : null;
                    if (tuple != null)
                    {
                        var authServer = tuple.Item1;
                        var manualResetEvent = authServer == null ? null : authServer.TimeoutEvent;
                        manualResetEvent.Reset();
                        if (!manualResetEvent.WaitOne(authServer.ChallengeResponseTimeout ?? DefaultChallengeResponseTimeout))
                        {
                            if (AuthenticationState == AuthClientState.Authenticating)
                            {
                                lock (Processes)
                                {
                                    Processes[(byte)challengeId] = null;
                                }
                                AuthenticationError = new TimeoutException();
                            }
                        }
                    }
                };
            var queued = false;
            // The 10 ms sleep runs after every try, including a successful one, so this step takes
            // at least 10 ms.
            for (var attempt = 0; (attempt < 10) && !queued; ++attempt)
            {
                queued = ThreadPool.QueueUserWorkItem(timeoutDelegate, id);
                Thread.Sleep(10);
            }

            // The challenge goes out only after its entry exists, so a fast response finds its id.
            OnMessage(new AuthMessageEventArgs(challengeMessage));
        }

        #endregion

        #region Lifecycle Phase Response

        public event EventHandler<ResponseEventArgs> Response;

        /// <summary>
        /// Subscribers may set Handled, or put a StatusMessage in the args to be sent instead of
        /// the computed one.
        /// </summary>
        protected virtual void OnResponse(ResponseEventArgs e)
        {
            var eventHandler = Response;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }

            //
            // Default behavior if event not handled: Response...
            //
            if (!e.Handled)
            {
                Status(
                    e.StatusMessage.HasValue
                    ? e.StatusMessage.Value
                    : CreateStatusMessage(e.ResponseMessage));
            }
        }

        protected virtual StatusMessage CreateStatusMessage(ResponseMessage responseMessage)
        {
            if (!Processes.ContainsKey(responseMessage.Id))
            {
                throw new ArgumentException("responseMessage.Id");
            }

            var id = responseMessage.Id;
            var entry = Processes[id];
            try
            {
                // A null entry means the timeout wait expired before this response arrived.
                if (entry == null)
                {
                    return (new StatusMessage { Id = responseMessage.Id, Status = StatusCode.Failure | StatusCode.Timeout });
                }
                var pending = new
                    {
                        User = entry.Item1.CurrentUser,
                        Challenge = entry.Item2.Challenge
                    };
                {
                    // A challenge issued 301 seconds earlier exceeds the fixed five-minute limit
                    // and gets Failure|Timeout, whatever ChallengeResponseTimeout says.
                    var issuedAt = new DateTime(BitConverter.ToInt64(pending.Challenge, 16), DateTimeKind.Utc);
                    if ((DateTime.UtcNow - issuedAt) > TimeSpan.FromMinutes(5))
                    {
                        return (new StatusMessage { Id = responseMessage.Id, Status = StatusCode.Failure | StatusCode.Timeout });
                    }


                    var response = responseMessage.Response;
                    var saltedPasswordHash = GetCredentials(pending.User).SaltedPasswordHash;
                    // With a 32-byte stored hash the input is 56 bytes, the challenge starting at
                    // offset 32.
                    var hashInput = new byte[saltedPasswordHash.Length + pending.Challenge.Length];
                    saltedPasswordHash.CopyTo(hashInput, 0);
                    pending.Challenge.CopyTo(hashInput, saltedPasswordHash.Length);

                    var hashAlgorithm = HashAlgorithm ?? DefaultHashAlgorithm;
                    var expected = hashAlgorithm.ComputeHash(hashInput);

                    // A mismatch gives plain Failure, which Status turns into
                    // InvalidCredentialException.
                    return (new StatusMessage { Id = responseMessage.Id, Status = response.Equal(expected) ? StatusCode.Success : StatusCode.Failure });
                }
            }
            catch
            {
                // Errors such as an unknown user or a challenge shorter than 24 bytes end up here
                // as Failure|Internal.
                return (new StatusMessage { Id = responseMessage.Id, Status = StatusCode.Failure | StatusCode.Internal });
            }
        }

        #endregion

        #region Lifecycle Phase Status 

        /// <summary>
        /// For a real id the entry is removed before the state changes, so a second status for the
        /// same id throws. InvalidId skips both steps and only forwards the message.
        /// </summary>
        public void Status(StatusMessage statusMessage)
        {
            if ((statusMessage.Id != InvalidId) &&
                !Processes.ContainsKey(statusMessage.Id))
            {
                throw new ArgumentException("statusMessage.Id");
            }
            if (statusMessage.Id != InvalidId)
            {
                lock (Processes)
                {
                    Processes.Remove(statusMessage.Id);
                }

                // Other flag combinations, such as Timeout alone or Failure|Timeout|Internal, are
                // forwarded without changing AuthenticationState or AuthenticationError.
                switch (statusMessage.Status)
                {
                    case StatusCode.Success:
                        AuthenticationState = AuthClientState.Authenticated;
                        break;

                    case (StatusCode.Failure | StatusCode.Internal):
                        AuthenticationError = new AuthenticationException();
                        break;

                    case (StatusCode.Failure | StatusCode.Timeout):
                        AuthenticationError = new TimeoutException();
                        break;

                    case StatusCode.Failure:
                        AuthenticationError = new InvalidCredentialException();
                        break;
                }
            }

            OnMessage(new AuthMessageEventArgs(statusMessage));
        }

        #endregion

        #region Functional API

        public void Process(AuthenticateMessage authenticateMessage)
        {
            OnAuthenticate(new AuthenticateEventArgs(authenticateMessage));
        }

        /// <summary>
        /// A timed-out id is still present with a null entry and passes this check; an id already
        /// closed by Status does not.
        /// </summary>
        public void Process(ResponseMessage responseMessage)
        {
            if (!Processes.ContainsKey(responseMessage.Id))
            {
                throw new ArgumentException("responseMessage.Id");
            }

            OnResponse(new ResponseEventArgs(responseMessage));
        }

        #endregion
    }
}
