namespace Overdrive.Proxy.Backup
{
    /// <summary>
    /// The Backup/Restore Interface that manages dummy files to ensure that Data Exchange as all the required DataSource settings backed up when ran by CI Schedule
    /// </summary>
    public interface IBackupHelper
    {
        /// <summary>
        /// Saves the state of Dataexchange at that point in time by saving a dummy file
        /// </summary>
        /// <param name="identifier">DataSet Id string</param>
        void Save(string identifier);

        /// <summary>
        /// Restores Dataexchange by comparing when it was ran the last time manually
        /// </summary>
        /// <param name="identifier">The data set identifier.</param>
        /// <param name="srcTarget">Src Target</param>
        /// <param name="binDate">Date of the Bin</param>
        void Restore(string identifier, out string srcTarget, out long binDate);
    }
}
