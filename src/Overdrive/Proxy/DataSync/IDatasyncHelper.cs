namespace Overdrive.Proxy.DataSync
{
    /// <summary>
    /// The interface that manages the datasynchronization between a Dataset and the local SQLite
    /// </summary>
    public interface IDatasyncHelper
    {
        /// <summary>
        /// Executes the pull and push cycles to the server. A pull to check if there are some verbs to execute and a push to publish records to the server
        /// </summary>
        /// <param name="id">The DataSet identifier</param>
        void PushData(string id);

        /// <summary>
        /// Pulls the verbs.
        /// </summary>
        /// <param name="dataSet">The data set.</param>
        void PullVerbs(string dataSet);

        /// <summary>
        /// Updates the state of the verb. Available states are: Working, Complete, Error
        /// </summary>
        /// <param name="dataSetId">The data set identifier.</param>
        /// <param name="verbId">The verb identifier.</param>
        /// <param name="state">The state.</param>
        void UpdateVerbResult(string dataSetId, string verbId, string state);

        /// <summary>
        /// Resets an empty database file to apply verbs (Columns and SQLite schema changes applied) 
        /// </summary>
        /// <param name="dataSetId">The data set identifier.</param>
        void Reset(string dataSetId);

        /// <summary>
        /// Does a full hard reset. Deletes SQLite file. Recopy all records from Cloud Dataset. Download all files. etc...
        /// </summary>
        /// <param name="dataSetId">The data set identifier.</param>
        void HardReset(string dataSetId);
    }
}
