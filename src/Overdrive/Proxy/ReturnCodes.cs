namespace Overdrive.Proxy
{
    /// <summary>
    /// The return codes for the different exceptions scenario
    /// </summary>
    public enum ReturnCodes
    {
        /// <summary>
        /// All okay
        /// </summary>
        OK = 0,

        /// <summary>
        /// Unable to properly parse the number of arguments and map them to their correct parameters & values
        /// </summary>
        WrongArgNumber=1,

        /// <summary>
        /// The operation is not supported
        /// </summary>
        ArgNotManaged = 2,

        /// <summary>
        /// Error logging in
        /// </summary>
        LoginFailed = 3,

        /// <summary>
        /// Error clearing the cache
        /// </summary>
        ClearCacheFailed = 4,

        /// <summary>
        /// Error pulling for verbs
        /// </summary>
        PullVerbsFailed = 5,

        /// <summary>
        /// Error publishing data
        /// </summary>
        PushDataFailed = 6,

        /// <summary>
        /// Error updating the verb
        /// </summary>
        UpdateVerbResultFailed = 7,

        /// <summary>
        /// Error resetting mapping
        /// </summary>
        ResetFailed = 8,

        /// <summary>
        /// Error hard resetting mapping
        /// </summary>
        HardResetFailed = 9,

    }
}
