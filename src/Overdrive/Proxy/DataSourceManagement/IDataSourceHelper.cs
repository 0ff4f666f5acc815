using Sage.Core.Api;
using Sage.Data.Exchange.FrAdapter;
using System.Collections.Generic;

namespace Overdrive.Proxy.DataSourceManagement
{
    /// <summary>
    /// Data Source Management Interface
    /// </summary>
    public interface IDataSourceHelper
    {
        /// <summary>
        /// Creates the specified ds.
        /// </summary>
        /// <param name="ds">The ds.</param>
        void Create(DataSource ds);

        /// <summary>
        /// gets the data sets form the Cloud
        /// </summary>
        /// <returns>data sets</returns>
        IEnumerable<Dataset> CloudDataSets();

        /// <summary>
        /// Links the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        void Link(string id);

        /// <summary>
        /// Clears the data set owner.
        /// </summary>
        /// <param name="id">The identifier.</param>
        void ClearDataSetOwner(string id);

        /// <summary>
        /// Gets the owner status - No Owner, Owner, Not Owner or No Data set Found
        /// </summary>
        /// <param name="id">The DataSet identifier.</param>
        /// <returns>For more information - check the enum <see cref="OwnerStatus" /> </returns>
        OwnerStatus GetOwnerStatus(string id);

    }

    /// <summary>
    /// The Owner enum that is used by the public method GetOwnerStatus - [No Owner, Owner, Not Owner, No Data set Found]
    /// </summary>
    public enum OwnerStatus
    {
        /// <summary>
        /// Takes for Granted that No Owner means there is no device Id. The Data set maybe not be found or it is not linked. 
        /// </summary>
        NoOwner,

        /// <summary>
        /// You are the owner
        /// </summary>
        Owner,

        /// <summary>
        /// Not the owner
        /// </summary>
        NotOwner,

        /// <summary>
        /// Not linked or not found become not found status
        /// </summary>
        NotFound
    }
}
