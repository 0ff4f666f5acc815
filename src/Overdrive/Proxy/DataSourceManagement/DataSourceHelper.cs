/*
 * Manages local and cloud datasets for the dataset-management engine. Create and Link work through
 * the app adapter, and Link hands the matched dataset to the dataset engine and blocks until it
 * finishes. CloudDataSets and GetOwnerStatus build a fresh service provider on each call, set an
 * authentication strategy and then query the dataset service. Ownership is compared through the
 * process-wide machine identifier, which ClearDataSetOwner sets to a "NotSet" marker before
 * linking.
 */
using Sage.Core.Api;
using Sage.Core.Common;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.FrAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Overdrive.Proxy.DataSourceManagement
{
    class DataSourceHelper : IDataSourceHelper
    {
        public Sage.Data.Exchange.Model.IAppAdapter AppAdapter { get; }

        private DatasetEngine datasetEngine;

        private Sage.Data.Exchange.Model.IConnectivityAdapter connectivityAdapter;
        public DataSourceHelper(IDataSetHandler appAdptr, DatasetEngine dsEgn, Sage.Data.Exchange.Model.IConnectivityAdapter conAdaptr)
        {
            datasetEngine = dsEgn;
            connectivityAdapter = conAdaptr;
            // The handler is stored as an app adapter through an "as" cast, so AppAdapter is null
            // if the object does not implement both interfaces.
            AppAdapter= appAdptr as Sage.Data.Exchange.Model.IAppAdapter;
        }
 
        public void Create(DataSource newds)
        {
            (AppAdapter as IDataSetHandler).AddDataSource(newds);
        }
        
        public IEnumerable<Dataset> CloudDataSets()
        {
            ServiceFactory factory = new ServiceFactory();
            System.IServiceProvider provider = factory.CreateProvider();
            IAuthenticationService authenticationService = provider.GetService(typeof(IAuthenticationService)) as IAuthenticationService;
            // The strategy is assigned before Query is called, and .Result then blocks until the
            // query completes.
            authenticationService.Strategy = new Authentication.AuthenticationStrategy();
            return (provider.GetService(typeof(IDatasetService)) as IDatasetService).Query().Result;
        }

        public void Link(string id)
        { 
            Sage.Data.Exchange.Model.IDataset dataset = AppAdapter.GetService<Sage.Data.Exchange.Model.IDataSyncAppService>().GetDatasets().Single(ds => ds.Identifier == id);
            var appService = AppAdapter.GetService<Sage.Data.Exchange.Model.IDataSyncAppService>();
            datasetEngine.Link(appService, connectivityAdapter, dataset).Wait();
        }

        public void ClearDataSetOwner(string id)
        {
            // This static assignment is never undone, so it holds for the rest of the process and
            // for every later owner comparison.
            GroupMetadata.CurrentMachineIdentifier = "NotSet";
            Link(id);
        }

        public OwnerStatus GetOwnerStatus(string id)
        {
            ServiceFactory factory = new ServiceFactory();
            System.IServiceProvider provider = factory.CreateProvider();
            IAuthenticationService authenticationService = provider.GetService(typeof(IAuthenticationService)) as IAuthenticationService;
            authenticationService.Strategy = new Authentication.AuthenticationStrategy();
            // SingleOrDefault yields null for an unknown id but throws if two cloud datasets share
            // the same global identifier.
            Dataset dataset = (provider.GetService(typeof(IDatasetService)) as IDatasetService).Query().Result.SingleOrDefault(ds => ds.Metadata.GlobalIdentifier == id);
            if (dataset == null)
            {
                return OwnerStatus.NotFound;
            }
            // This check runs first. After ClearDataSetOwner, both the stored owner and the
            // current machine identifier are "NotSet", and the order makes that case report
            // NoOwner rather than Owner.
            if (dataset.Metadata.SourceMachineIdentifier =="NotSet")
            {
                return OwnerStatus.NoOwner;
            }
            if (dataset.Metadata.SourceMachineIdentifier == GroupMetadata.CurrentMachineIdentifier)
            {
                return OwnerStatus.Owner;
            }
            return OwnerStatus.NotOwner;
        }
   }

}
