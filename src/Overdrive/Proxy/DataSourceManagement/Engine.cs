/*
 * Runs dataset-management commands from command-line flags: create a local dataset, ask whether
 * cloud datasets exist, clear or query a dataset's owner, and link a dataset to this machine. Run
 * lowercases the flag and dispatches to one wrapper per command. Each wrapper calls the dataset
 * helper, traces the outcome and turns an exception into a code. The helper sits in a public field
 * that the Backup engine also uses directly.
 */
using Overdrive.Proxy.Authentication;
using Sage.Data.Exchange.FrAdapter;
using System;
using System.Linq;

namespace Overdrive.Proxy.DataSourceManagement
{

    class Engine : BaseEngine
    {
        public IDataSourceHelper datasource;

        /// <summary>
        /// Maps positional arguments to a DataSource (0 identifier, 1 name, 2 path, 3 sync database
        /// path) and copies the identifier into GlobalIdentifier; fewer than four values throw
        /// IndexOutOfRangeException.
        /// </summary>
        private DataSource CreateDataSource(string[] args)
        {
            DataSource ds = new DataSource() { Identifier = args[0] , Name = args[1], Path = args[2], DataSyncDbPath = args[3] };
            ds.GlobalIdentifier = ds.Identifier;
            return ds;
        }

        public Engine(IDataSourceHelper ds, Sage.Data.Exchange.Model.IServiceProvider sp) : base("Dataset", sp) { datasource = ds; }


        public override int Run(string[] args)
        {
            args[0] = args[0].ToLower();
            switch (args[0])
            {
                case "-c":
                case "--create":
                    // Skip(1) drops the flag, so "-c id1 Name C:\data C:\sync.db" yields
                    // Identifier id1. A list that is too short throws here, outside Create's try
                    // block, so the exception leaves Run.
                    return Create(CreateDataSource(args.Skip(1).ToArray()));
                case "--has_remote":
                    return HasCloudDataSets();
                case "--clear_owner":
                    return ClearDataSetOwner(args[1]);
                case "--owner_status":
                    return GetOwnerStatus(args[1]);
                case "--link":
                    return Link(args[1]);

                default:
                    // An unknown flag returns ErrorCode.Fail without calling the helper.
                    return (int)ErrorCode.Fail;
            }
        }


        public int Create(DataSource ds)
        {
            try
            {
                datasource.Create(ds);
                TraceInformation(String.Format("Successed to create dataset '{0}'", ds.Identifier), ds.Identifier);
                return (int)ErrorCode.Success;
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to create dataset '{0}': {1}", ds.Identifier,e.Message), ds.Identifier);
                return (int)ErrorCode.DatasetCreateFailed;
            }
        }
        public int HasCloudDataSets()
        {
            try
            {
                // Convert.ToInt32 maps the answer to 1 when any cloud dataset exists and to 0 when
                // none do, while the catch below returns -1.
                bool res= datasource.CloudDataSets().Count() != 0;
                TraceInformation(String.Format("Successed to ask for cloud datasets '{0}'", res), "No data set");
                return Convert.ToInt32(res);
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to ask for cloud datasets '{0}'", e.Message), "No data set");
                return -1;
            }
        }
        public int Link(string id)
        {
            try
            {
                datasource.Link(id);
                TraceInformation(String.Format("Successed to link dataset to the current machine '{0}'", id), id);
                return (int)ErrorCode.Success;
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to link dataset to the current machine '{0}': {1}", id, e.Message), id);
                return -1;
            }
        }

        public int ClearDataSetOwner(string id)
        {
            try
            {
                datasource.ClearDataSetOwner(id);
                TraceInformation(String.Format("Successed to clear the owner of dataset '{0}'", id), id);
                return (int)ErrorCode.Success;
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to clear the owner of dataset '{0}': {1}", id, e.Message), id);
                return -1;
            }
        }
        public int GetOwnerStatus(string id)
        {
            try
            {
                // The OwnerStatus enum is returned as its integer value, and a failed query
                // returns -1 from the catch instead.
                int res=(int)datasource.GetOwnerStatus(id);
                TraceInformation(String.Format("Successed to ask for the dataset owner status '{0}'", id), id);
                return res;
            }
            catch (Exception e)
            {
                TraceError(String.Format("Failed to ask for the dataset owner status '{0}': {1}", id, e.Message), id);
                return -1;
            }
        }

    }

}
