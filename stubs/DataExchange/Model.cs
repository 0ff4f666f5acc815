// Stand-in for the model of the maker's data-exchange client libraries, which can't be had here:
// only the types and members that src/Overdrive/Proxy calls, plus where the stand-in keeps its
// state (IServiceProvider.Root).
using System;
using System.Collections.Generic;

namespace Sage.Data.Exchange.Model
{
    /// <summary>
    /// The services the engines and adapters are initialised with.
    /// </summary>
    public interface IServiceProvider
    {
        /// <summary>
        /// The folder that holds the stand-in's local state and its cloud.
        /// </summary>
        string Root { get; }
    }

    public interface IEngine
    {
        void Initialise(IServiceProvider provider);
    }

    public interface IDataset
    {
        string Identifier { get; }
        string GlobalIdentifier { get; }
        string Name { get; }
        string Path { get; }
        string DataSyncDbPath { get; }
    }

    public interface IAppService
    {
        IEnumerable<IDataset> GetDatasets();
    }

    public interface IDataSyncAppService : IAppService
    {
    }

    public interface IBackupAppService : IAppService
    {
    }

    public interface IAppAdapter
    {
        T GetService<T>() where T : class;
    }

    public class ConnectivityConfig
    {
        /// <summary>
        /// The signed-in user's token cache, as text; empty when nobody is signed in.
        /// </summary>
        public string TokenCache { get; set; } = "";
    }

    public interface IConnectivityAdapter
    {
        ConnectivityConfig GetConfig();
    }

    public interface IDataQuery
    {
    }

    public interface IVerbType
    {
    }

    public interface IFileElement
    {
    }

    public class BackupStatus
    {
        public DateTime BackupDate { get; set; }
    }
}
