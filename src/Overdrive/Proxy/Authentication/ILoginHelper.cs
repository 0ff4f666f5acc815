namespace Overdrive.Proxy.Authentication
{
    /// <summary>
    /// Login Helper interface.
    /// </summary>
    public interface ILoginHelper
    {
        /// <summary>
        /// Logs in using the Graph API for the current user
        /// </summary>
        void Login();

        /// <summary>
        /// Clears the cache.
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Determines whether this is the first time that log in is used.
        /// </summary>
        bool IsFirstTime();
    }
}
