using Sage.Data.Exchange.Model;
using System.Collections.Generic;

namespace Overdrive.Proxy.Filesystem
{
    /// <summary>
    /// Filesystem Helper Interface.
    /// </summary>
    public interface IFilesystemHelper
    {
        /// <summary>
        /// Gets the children of the folder.
        /// </summary>
        /// <param name="dataSetId">The dataset identifier.</param>
        /// <param name="storeFilePath">Path to the remote folder in the Cloud</param>
        IList<IFileElement> GetChildren(string dataSetId, string storeFilePath);

        /// <summary>
        /// Gets the file.
        /// </summary>
        /// <param name="dataSetId">The dataset identifier.</param>
        /// <param name="storeFilePath">The path of the file in the store.</param>
        /// <returns>the content of the file</returns>
        byte[] GetFile(string dataSetId, string storeFilePath);

        /// <summary>
        /// Uploads the file from the local file path.
        /// </summary>
        /// <param name="dataSetId">The dataset identifier.</param>
        /// <param name="localFilePath">The local file path.</param>
        /// <param name="storeFilePath">The store file path.</param>
        void UploadFile(string dataSetId, string localFilePath, string storeFilePath);

        /// <summary>
        /// Deletes the file.
        /// </summary>
        /// <param name="dataSetId">The dataset identifier.</param>
        /// <param name="storeFilePath">The store file path.</param>
        void DeleteFile(string dataSetId, string storeFilePath);

        /// <summary>
        /// Adds a watch to the path, so the DXSchedule can listen to a change on that file
        /// </summary>
        /// <param name="dataSetId">The dataset identifier.</param>
        /// <param name="PID">The pid of the current process that is being executed under.</param>
        /// <param name="localFilePath">The local file path.</param>
        /// <param name="storeFilePath">The store file path.</param>
        void WatchFile(string dataSetId, string PID, string localFilePath, string storeFilePath);

    }
}
