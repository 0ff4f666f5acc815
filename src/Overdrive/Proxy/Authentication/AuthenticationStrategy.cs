/*
 * Acquires an access token for the current user through the Graph authentication helper on a
 * thread-pool task and wraps it in an AuthenticationResponse.
 */
using Sage.Core.Api;
using Sage.Core.Common.Client.Security.OAuth;
using Sage.Core.Microsoft.Graph.Client;
using System;
using System.Threading.Tasks;

namespace Overdrive.Proxy.Authentication
{
    /// <summary>
    /// Authentication implements IAuthenticationStrategy interface
    /// </summary>
    public class AuthenticationStrategy : IAuthenticationStrategy
    {
        /// <summary>
        /// Authenticates this instance.
        /// </summary>
        /// <returns></returns>
        Task<IAuthenticationResponse> IAuthenticationStrategy.Authenticate()
        {

            return Task.Run<IAuthenticationResponse>(() =>
            {
                // A new helper is built on each call from GraphConfig values; the Uri constructor
                // throws if ClientIdRedirectUri is not a valid absolute URI.
                AuthenticationHelper helper = new AuthenticationHelper(GraphConfig.GraphApiUri, GraphConfig.AzureAdUri,
                                                                       GraphConfig.ClientId,
                                                                       new Uri(GraphConfig.ClientIdRedirectUri));

                // Blocking on Result inside Task.Run keeps the wait off the caller's thread; a
                // failed acquisition faults the returned task.
                var accessToken = helper.AcquireTokenAsyncForUser().Result;

                return new AuthenticationResponse(accessToken);
            });

        }
    }
}
