// Stand-in for the engine part of the maker's data-exchange client libraries and its cloud
// service, which can't be had here. All state lives in files under one folder, the root, that
// DataExchangeRealServiceProvider takes from the environment variable DATAEXCHANGE_HOME:
//   connectivity.json            the connectivity config (the signed-in token cache)
//   tokencache.bin               the sign-in token cache
//   datasources.json             the local data sources
//   cloud/<id>/dataset.json      a cloud dataset: {"Name":…,"Metadata":{"GlobalIdentifier":…,"SourceMachineIdentifier":…}}
//   cloud/<id>/verbs.json        its verbs: [{"Id":"v1","State":"New","Data":"…"}]
//   cloud/<id>/backups/<ticks>/  its backups, one folder each, named by the UTC time's ticks
//   restored/<guid>/             backups fetched back from the cloud
using Newtonsoft.Json;
using Sage.Core.Api;
using Sage.Core.Common;
using Sage.Data.Exchange.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.Data.Exchange.Engine
{
    public class DataExchangeRealServiceProvider : IServiceProvider
    {
        public string Root { get; } = Environment.GetEnvironmentVariable("DATAEXCHANGE_HOME")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DataExchange");
    }

    public class DataExchangeCoreEngine
    {
        public DataExchangeCoreEngine(IServiceProvider provider, IEnumerable<IAppAdapter> appAdapters,
            IEnumerable<IConnectivityAdapter> connectivityAdapters, IList<IEngine> engines)
        {
            Provider = provider;
            AppAdapters = appAdapters;
            ConnectivityAdapters = connectivityAdapters;
            Engines = engines;
        }

        public IServiceProvider Provider { get; }
        public IEnumerable<IAppAdapter> AppAdapters { get; }
        public IEnumerable<IConnectivityAdapter> ConnectivityAdapters { get; }
        public IList<IEngine> Engines { get; }
    }

    /// <summary>
    /// An engine of the core engine: it holds the core engine and the provider it is initialised with.
    /// </summary>
    public abstract class SubEngine : IEngine
    {
        protected SubEngine(DataExchangeCoreEngine coreEngine)
        {
            CoreEngine = coreEngine;
        }

        public DataExchangeCoreEngine CoreEngine { get; }

        protected IServiceProvider Provider { get; private set; }

        public void Initialise(IServiceProvider provider)
        {
            Provider = provider;
        }
    }

    public class DatasetEngine : SubEngine
    {
        public DatasetEngine(DataExchangeCoreEngine coreEngine) : base(coreEngine)
        {
        }

        /// <summary>
        /// Writes the dataset to the cloud, owned by the machine that GroupMetadata names now.
        /// </summary>
        public Task Link(IDataSyncAppService appService, IConnectivityAdapter connectivity, IDataset dataset)
        {
            string machine = GroupMetadata.CurrentMachineIdentifier;
            return Task.Run(() =>
            {
                CloudStore.RequireSignIn(connectivity);
                var cloudDataset = new Dataset
                {
                    Name = dataset.Name,
                    Metadata = new DatasetMetadata { GlobalIdentifier = CloudStore.GlobalIdentifier(dataset), SourceMachineIdentifier = machine }
                };
                CloudStore.Write(Path.Combine(CloudStore.Folder(Provider.Root, dataset), "dataset.json"), cloudDataset);
            });
        }
    }

    /// <summary>
    /// The files of the stand-in's cloud and local state.
    /// </summary>
    internal static class CloudStore
    {
        public static string GlobalIdentifier(IDataset dataset) =>
            string.IsNullOrEmpty(dataset.GlobalIdentifier) ? dataset.Identifier : dataset.GlobalIdentifier;

        public static string Folder(string root, IDataset dataset) => Path.Combine(root, "cloud", GlobalIdentifier(dataset));

        public static void RequireSignIn(IConnectivityAdapter connectivity)
        {
            if (string.IsNullOrEmpty(connectivity.GetConfig().TokenCache))
            {
                throw new UnauthorizedAccessException("Not signed in.");
            }
        }

        public static T Read<T>(string path, T empty) =>
            File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : empty;

        public static void Write(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        public static void CopyFolder(string source, string target)
        {
            if (!Directory.Exists(source))
            {
                throw new DirectoryNotFoundException("No folder " + source);
            }
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }
    }
}
