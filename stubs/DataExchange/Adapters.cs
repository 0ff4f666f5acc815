// Stand-in for the application and connectivity adapters of the maker's data-exchange client
// libraries, which can't be had here. The local data sources and the connectivity config are
// files under the root (see Engine.cs).
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.Data.Exchange.FrAdapter
{
    public interface IDataSetHandler
    {
        void AddDataSource(DataSource dataSource);
    }

    public class DataSource : IDataset
    {
        public string Identifier { get; set; }
        public string GlobalIdentifier { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string DataSyncDbPath { get; set; }
    }

    /// <summary>
    /// Keeps the local data sources and serves them to the sync and backup engines.
    /// </summary>
    public class FrAppAdapter : IAppAdapter, IDataSetHandler, IDataSyncAppService, IBackupAppService
    {
        private string dataSourcesPath;

        public void Initialise(IServiceProvider provider)
        {
            dataSourcesPath = Path.Combine(provider.Root, "datasources.json");
        }

        private List<DataSource> DataSources => CloudStore.Read(dataSourcesPath, new List<DataSource>());

        /// <summary>
        /// Adds the data source, unless one with the same Identifier is there already.
        /// </summary>
        public void AddDataSource(DataSource dataSource)
        {
            var dataSources = DataSources;
            if (dataSources.All(ds => ds.Identifier != dataSource.Identifier))
            {
                dataSources.Add(dataSource);
                CloudStore.Write(dataSourcesPath, dataSources);
            }
        }

        public T GetService<T>() where T : class => this as T;

        public IEnumerable<IDataset> GetDatasets() => DataSources;
    }
}

namespace Sage.Data.Exchange.GraphExcelAPI
{
    public class ConnectivityAdapter : IConnectivityAdapter
    {
        private string configPath;
        private ConnectivityConfig config;

        public void Initialise(IServiceProvider provider)
        {
            configPath = Path.Combine(provider.Root, "connectivity.json");
            config = CloudStore.Read(configPath, new ConnectivityConfig());
        }

        public ConnectivityConfig GetConfig() => config;

        public void SaveConfig(ConnectivityConfig config)
        {
            this.config = config;
            CloudStore.Write(configPath, config);
        }
    }
}
