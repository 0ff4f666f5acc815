namespace Overdrive.Proxy
{
    /// <summary>
    /// The engines' return codes. ReturnCodes is its older version: the members they share keep their numbers.
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// All okay
        /// </summary>
        Success = 0,

        /// <summary>
        /// The command is not supported
        /// </summary>
        UnknownCommand = 2,

        /// <summary>
        /// Error logging in
        /// </summary>
        Error = 3,

        /// <summary>
        /// Error clearing the cache
        /// </summary>
        AuthenticationFailedCacheCleaning = 4,

        /// <summary>
        /// Error pulling for verbs
        /// </summary>
        VerbPullDataFailed = 5,

        /// <summary>
        /// Error publishing data
        /// </summary>
        VerbPushDataFailed = 6,

        /// <summary>
        /// Error updating the verb
        /// </summary>
        VerbUpdateVerbResultFailed = 7,

        /// <summary>
        /// Error resetting mapping
        /// </summary>
        VerbResetFailed = 8,

        /// <summary>
        /// Error hard resetting mapping
        /// </summary>
        VerbHardResetFailed = 9,

        /// <summary>
        /// The dataset command is not supported
        /// </summary>
        Fail = 10,

        /// <summary>
        /// Error creating a dataset
        /// </summary>
        DatasetCreateFailed = 11,
    }
}
