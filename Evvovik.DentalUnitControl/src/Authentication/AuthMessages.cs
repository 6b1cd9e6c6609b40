namespace Evvovik.DentalUnitControl.Authentication
{
    /// <summary>
    /// Client to server: asks to log in as User.
    /// </summary>
    public struct AuthenticateMessage
    {
        public string User;
    }

    /// <summary>
    /// Server to client: the salt of the user's password hash and the challenge to answer.
    /// </summary>
    public struct ChallengeMessage
    {
        public byte Id;
        public byte[] Salt;
        public byte[] Challenge;
    }

    /// <summary>
    /// Client to server: the hash of the salted password hash followed by the challenge.
    /// </summary>
    public struct ResponseMessage
    {
        public byte Id;
        public byte[] Response;
    }

    /// <summary>
    /// Server to client: the outcome of the login with the challenge's id.
    /// </summary>
    public struct StatusMessage
    {
        public byte Id;
        public StatusCode Status;
    }
}
