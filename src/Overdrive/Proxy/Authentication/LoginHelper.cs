using Sage.Core.Common.Client.Security.OAuth;
using Sage.Core.Security;
using Sage.Data.Exchange.GraphExcelAPI;
using System;
using System.Linq;

namespace Overdrive.Proxy.Authentication
{
    /// <summary>
    /// LoginHelper implements ILoginHelper interface
    /// </summary>
    public class LoginHelper : ILoginHelper
    {
        IAuthenticationHelper authenticationHelper;
        ConnectivityAdapter adapter;

        public LoginHelper(IAuthenticationHelper authHelper, ConnectivityAdapter adpt)
        {
            authenticationHelper = authHelper;
            adapter = adpt;
        }

        /// <summary>
        /// Clears the cache.
        /// </summary>
        public void ClearCache()
        {
            authenticationHelper.ClearTokenCache();
            // Both the helper's in-memory cache and the saved copy in config are cleared, so a
            // later run does not reload the old tokens.
            adapter.GetConfig().TokenCache = ""; //clear in config
            adapter.SaveConfig(adapter.GetConfig());
        }

        /// <summary>
        /// Logs in using the Graph API for the current user
        /// </summary>
        public void Login()
        {
            // Waits for sign-in to finish so the token cache read below already holds the new
            // token before it is saved to config.
            authenticationHelper.GetTokenForUser(false).Wait(); //Wait is important
            var oldConfig = adapter.GetConfig();
            // The secure cache is converted to a plain string because the config stores it as
            // text.
            oldConfig.TokenCache = SecureStringHelper.convertToUnSecureString(authenticationHelper.GetTokenCache());
            adapter.SaveConfig(oldConfig);
        }

        /// <summary>
        /// Determines whether this is the first time he has logged in.
        /// </summary>
        public bool IsFirstTime()
        {
            var tokenCache =
                Convert.FromBase64String(SecureStringHelper.convertToUnSecureString(authenticationHelper.GetTokenCache()));
            var emptyTokenCache = new byte[] { 3, 0, 0, 0, 0, 0, 0, 0 };
            // True only when the decoded cache bytes exactly match this fixed eight-byte value; an
            // invalid base64 string throws.
            return tokenCache.SequenceEqual(emptyTokenCache);
        }
    }
}
