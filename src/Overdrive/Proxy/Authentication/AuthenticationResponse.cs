using Sage.Core.Api;

namespace Overdrive.Proxy.Authentication
{
    /// <summary>
    /// Authentication Response implements IAuthenticationResponse Interface
    /// </summary>
    public class AuthenticationResponse : IAuthenticationResponse
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationResponse"/> class.
        /// </summary>
        /// <param name="access">The access.</param>
        public AuthenticationResponse(string access)
        {
            // Stored as given, with no null or empty check.
            AccessToken = access;
        }

        /// <summary>
        /// Gets access token.
        /// </summary>
        /// <value>
        /// The access token.
        /// </value>
        public string AccessToken { get; }
    }
}
