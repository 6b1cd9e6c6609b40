/*
 * Drives AuthServer's challenge-response login directly, with no network: Process takes client
 * messages, and replies come out through the Message event, which Create collects into a list.
 * Authenticating a known user yields a ChallengeMessage with that user's salt. The client's answer
 * is the hash of the salted password hash followed by the challenge bytes. A ResponseMessage
 * carrying the challenge's Id then settles the state as authenticated or failed. A challenge left
 * unanswered past ChallengeResponseTimeout fails with TimeoutException.
 */
namespace Evvovik.Tests.DentalUnitControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Authentication;
    using System.Text;
    using System.Threading;
    using Evvovik.DentalUnitControl.Authentication;
    using Xunit;

    public class AuthServerTests
    {
        private static readonly byte[] Salt = { 1, 2, 3, 4 };
        /// <summary>
        /// Answer builds the expected response from these same stored bytes, so no plain password
        /// is needed anywhere in the tests.
        /// </summary>
        private static readonly byte[] SaltedPasswordHash = Encoding.UTF8.GetBytes("salted password hash");

        private static AuthServer Create(List<object> sent)
        {
            var server = new AuthServer
            {
                Credentials = new Dictionary<string, AuthServerCredentials> { { "dentist", new AuthServerCredentials("dentist", Salt, SaltedPasswordHash) } }
            };
            server.Message += (sender, e) => sent.Add(e.Message);
            return server;
        }

        /// <summary>
        /// Sends Authenticate for "dentist" and expects exactly one reply, a ChallengeMessage. It
        /// then clears the list so later assertions see only what follows.
        /// </summary>
        private static ChallengeMessage Challenge(AuthServer server, List<object> sent)
        {
            server.Process(new AuthenticateMessage { User = "dentist" });
            var challenge = (ChallengeMessage)Assert.Single(sent);
            sent.Clear();
            return challenge;
        }

        private static byte[] Answer(ChallengeMessage challenge)
        {
            // The salted hash comes first and the challenge second, hashed with the server's
            // default algorithm.
            return AuthBase.DefaultHashAlgorithm.ComputeHash(SaltedPasswordHash.Concat(challenge.Challenge).ToArray());
        }

        [Fact]
        public void RightResponseToTheChallengeAuthenticates()
        {
            var sent = new List<object>();
            var server = Create(sent);

            var challenge = Challenge(server, sent);
            Assert.Equal(Salt, challenge.Salt);
            Assert.Equal(AuthClientState.Authenticating, server.AuthenticationState);
            server.Process(new ResponseMessage { Id = challenge.Id, Response = Answer(challenge) });

            Assert.Equal(new StatusMessage { Id = challenge.Id, Status = StatusCode.Success }, Assert.Single(sent));
            Assert.Equal(AuthClientState.Authenticated, server.AuthenticationState);
        }

        [Fact]
        public void WrongResponseOrUnknownUserFails()
        {
            var sent = new List<object>();
            var server = Create(sent);

            var challenge = Challenge(server, sent);
            var wrong = Answer(challenge);
            // XOR with 0xFF flips every bit of the first byte, so the response no longer matches
            // the expected hash.
            wrong[0] ^= 0xFF;
            server.Process(new ResponseMessage { Id = challenge.Id, Response = wrong });
            Assert.Equal(new StatusMessage { Id = challenge.Id, Status = StatusCode.Failure }, Assert.Single(sent));
            Assert.IsType<InvalidCredentialException>(server.AuthenticationError);
            Assert.Equal(AuthClientState.AuthenticationFailed, server.AuthenticationState);
            // Once the challenge has failed it cannot be answered again, even correctly: the
            // server throws ArgumentException.
            Assert.Throws<ArgumentException>(() => server.Process(new ResponseMessage { Id = challenge.Id, Response = Answer(challenge) }));

            sent.Clear();
            server.Process(new AuthenticateMessage { User = "nobody" });
            // An unknown user gets no challenge, only an immediate failure under InvalidId.
            Assert.Equal(new StatusMessage { Id = AuthServer.InvalidId, Status = StatusCode.Failure }, Assert.Single(sent));
        }

        [Fact]
        public void ResponseToAStaleChallengeTimesOut()
        {
            var sent = new List<object>();
            var server = Create(sent);
            server.ChallengeResponseTimeout = TimeSpan.FromMilliseconds(50);

            var challenge = Challenge(server, sent);
            // Polls for up to 2 s (100 × 20 ms) until the 50 ms timeout moves the state off
            // Authenticating.
            for (var i = 0; i < 100 && server.AuthenticationState == AuthClientState.Authenticating; i++)
            {
                Thread.Sleep(20);
            }
            Assert.IsType<TimeoutException>(server.AuthenticationError);
            server.Process(new ResponseMessage { Id = challenge.Id, Response = Answer(challenge) });

            // The late response is refused with both the Failure and Timeout flags set, and it
            // does not authenticate.
            Assert.Equal(new StatusMessage { Id = challenge.Id, Status = StatusCode.Failure | StatusCode.Timeout }, Assert.Single(sent));
            Assert.NotEqual(AuthClientState.Authenticated, server.AuthenticationState);
        }

        [Fact]
        public void ChallengeLeftToTimeOutDoesNotBlockTheNextAuthentication()
        {
            var sent = new List<object>();
            var server = Create(sent);
            server.ChallengeResponseTimeout = TimeSpan.FromMilliseconds(50);

            Challenge(server, sent);
            for (var i = 0; i < 100 && server.AuthenticationState == AuthClientState.Authenticating; i++)
            {
                Thread.Sleep(20);
            }
            Assert.IsType<TimeoutException>(server.AuthenticationError);

            // A null timeout switches the timer off. The earlier expired challenge must not keep
            // the new one from authenticating.
            server.ChallengeResponseTimeout = null;
            var challenge = Challenge(server, sent);
            server.Process(new ResponseMessage { Id = challenge.Id, Response = Answer(challenge) });
            Assert.Equal(AuthClientState.Authenticated, server.AuthenticationState);
        }
    }
}
