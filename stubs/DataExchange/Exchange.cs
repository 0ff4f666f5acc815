// Stand-in for the sync, log, service and backup engines of the maker's data-exchange client
// libraries and their cloud service, which can't be had here. The cloud is the folder that
// Engine.cs describes; the sync database is the SQLite file at the data source's DataSyncDbPath,
// with one table, Verbs (Id, State, Data).
using Newtonsoft.Json;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.Data.Exchange
{
    public static class JsonSerializerHelper
    {
        public static T Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }

    public class LogEngine : SubEngine
    {
        public LogEngine(DataExchangeCoreEngine coreEngine) : base(coreEngine)
        {
        }
    }

    public class ServiceEngine : SubEngine
    {
        public ServiceEngine(DataExchangeCoreEngine coreEngine) : base(coreEngine)
        {
        }
    }

    public class DataSyncEngine : SubEngine
    {
        private const string Schema = "CREATE TABLE IF NOT EXISTS Verbs (Id TEXT PRIMARY KEY, State TEXT NOT NULL, Data TEXT)";

        public DataSyncEngine(DataExchangeCoreEngine coreEngine) : base(coreEngine)
        {
        }

        /// <summary>
        /// With a query list, pulls the cloud's verbs that the sync database lacks into it; with a
        /// verb list, pushes the sync database's verb states to the cloud.
        /// </summary>
        public Task Run(IDataSyncAppService appService, IConnectivityAdapter connectivity, IProgress<string> progress,
            IEnumerable<IDataset> datasets, IEnumerable<IDataQuery> queries, IEnumerable<IVerbType> verbs)
        {
            return ForEach(connectivity, datasets, (dataset, db) =>
            {
                if (queries != null)
                {
                    Pull(dataset, db);
                }
                if (verbs != null)
                {
                    Push(dataset, db);
                }
            });
        }

        /// <summary>
        /// Makes the sync database's schema afresh, with no verbs.
        /// </summary>
        public Task Reset(IDataSyncAppService appService, IConnectivityAdapter connectivity, IProgress<string> progress,
            IEnumerable<IDataset> datasets, IEnumerable<IDataQuery> queries)
        {
            return ForEach(connectivity, datasets, (dataset, db) =>
            {
                Execute(db, "DROP TABLE Verbs");
                Execute(db, Schema);
            });
        }

        /// <summary>
        /// Deletes the sync database, makes it again and copies all the cloud's verbs into it.
        /// </summary>
        public Task HardReset(IDataSyncAppService appService, IConnectivityAdapter connectivity, IProgress<string> progress,
            IEnumerable<IDataset> datasets, IEnumerable<IDataQuery> queries)
        {
            return ForEach(connectivity, datasets, Pull, remake: true);
        }

        private Task ForEach(IConnectivityAdapter connectivity, IEnumerable<IDataset> datasets, Action<IDataset, SQLiteConnection> action, bool remake = false)
        {
            return Task.Run(() =>
            {
                CloudStore.RequireSignIn(connectivity);
                foreach (IDataset dataset in datasets)
                {
                    if (dataset == null)
                    {
                        throw new ArgumentNullException(nameof(datasets), "No such dataset.");
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dataset.DataSyncDbPath)));
                    if (remake)
                    {
                        File.Delete(dataset.DataSyncDbPath);
                    }
                    using (var db = new SQLiteConnection("Data Source=" + dataset.DataSyncDbPath))
                    {
                        db.Open();
                        Execute(db, Schema);
                        action(dataset, db);
                    }
                }
            });
        }

        private string VerbsPath(IDataset dataset) => Path.Combine(CloudStore.Folder(Provider.Root, dataset), "verbs.json");

        private void Pull(IDataset dataset, SQLiteConnection db)
        {
            foreach (CloudVerb verb in CloudStore.Read(VerbsPath(dataset), new List<CloudVerb>()))
            {
                Execute(db, "INSERT OR IGNORE INTO Verbs (Id, State, Data) VALUES (@id, @state, @data)",
                    new SQLiteParameter("@id", verb.Id), new SQLiteParameter("@state", verb.State), new SQLiteParameter("@data", verb.Data));
            }
        }

        private void Push(IDataset dataset, SQLiteConnection db)
        {
            var cloudVerbs = CloudStore.Read(VerbsPath(dataset), new List<CloudVerb>());
            using (var command = new SQLiteCommand("SELECT Id, State FROM Verbs", db))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    foreach (CloudVerb verb in cloudVerbs.Where(v => v.Id == reader.GetString(0)))
                    {
                        verb.State = reader.GetString(1);
                    }
                }
            }
            CloudStore.Write(VerbsPath(dataset), cloudVerbs);
        }

        private static void Execute(SQLiteConnection db, string sql, params SQLiteParameter[] parameters)
        {
            using (var command = new SQLiteCommand(sql, db))
            {
                command.Parameters.AddRange(parameters);
                command.ExecuteNonQuery();
            }
        }

        private class CloudVerb
        {
            public string Id { get; set; }
            public string State { get; set; }
            public string Data { get; set; }
        }
    }

    public class DataBackupEngine : IEngine
    {
        private IServiceProvider provider;

        public void Initialise(IServiceProvider provider)
        {
            this.provider = provider;
        }

        private string Backups(IDataset dataset) => Path.Combine(CloudStore.Folder(provider.Root, dataset), "backups");

        /// <summary>
        /// Copies each dataset's folder into a new cloud backup stamped with the time.
        /// </summary>
        public Task Run(IBackupAppService appService, IConnectivityAdapter connectivity, IProgress<string> progress, IEnumerable<IDataset> datasets)
        {
            return Task.Run(() =>
            {
                CloudStore.RequireSignIn(connectivity);
                string stamp = DateTime.UtcNow.Ticks.ToString();
                foreach (IDataset dataset in datasets)
                {
                    CloudStore.CopyFolder(dataset.Path ?? "", Path.Combine(Backups(dataset), stamp));
                }
            });
        }

        /// <summary>
        /// The JSON list of the datasets' backups, as BackupStatus.
        /// </summary>
        public Task<string> List(IBackupAppService appService, IConnectivityAdapter connectivity, IEnumerable<IDataset> datasets)
        {
            return Task.Run(() =>
            {
                CloudStore.RequireSignIn(connectivity);
                var backups = datasets.Where(d => Directory.Exists(Backups(d))).SelectMany(d => Directory.GetDirectories(Backups(d)));
                return JsonConvert.SerializeObject(backups.Select(b => new BackupStatus { BackupDate = new DateTime(long.Parse(Path.GetFileName(b)), DateTimeKind.Utc) }));
            });
        }

        /// <summary>
        /// Copies the dataset's backup of that date into a new folder under the root.
        /// </summary>
        public Task<string> Get(IBackupAppService appService, IConnectivityAdapter connectivity, IDataset dataset, DateTime date)
        {
            return Task.Run(() =>
            {
                CloudStore.RequireSignIn(connectivity);
                string target = Path.Combine(provider.Root, "restored", Guid.NewGuid().ToString("N"));
                CloudStore.CopyFolder(Path.Combine(Backups(dataset), date.ToUniversalTime().Ticks.ToString()), target);
                return target;
            });
        }
    }
}
