/*
 * Carries out data synchronisation for a single dataset, identified by a string. Each public
 * method resolves the dataset through the data sync app service. It then either calls the sync
 * engine with the shared connectivity adapter and blocks on the task, or, for verb results, writes
 * straight into the dataset's SQLite database. Push and pull differ only in their last two engine
 * arguments: one side passes null where the other passes an empty list.
 */
using Sage.Data.Exchange;
using System;
using System.Collections.Generic;
using System.Linq;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;


namespace Overdrive.Proxy.DataSync
{
    class DataSync : IDatasyncHelper
    {
        public Sage.Data.Exchange.Model.IAppAdapter AppAdapter { get; }

        private DataSyncEngine datasyncEngine;

        private Sage.Data.Exchange.Model.IConnectivityAdapter connectivityAdapter;
        public DataSync(DataSyncEngine dsEngine, Sage.Data.Exchange.Model.IAppAdapter appAdptr, Sage.Data.Exchange.Model.IConnectivityAdapter conAdptr)
        {
            this.datasyncEngine = dsEngine;
            this.connectivityAdapter = conAdptr;
            this.AppAdapter = appAdptr;
        }

        public void PushData(string identifier)
        {
            // Single throws for an unknown or duplicated identifier, so the engine is never called
            // in that case. Wait rethrows engine failures wrapped in an AggregateException.
            var appService = AppAdapter.GetService<Sage.Data.Exchange.Model.IDataSyncAppService>();
            // Getting the dataset
            Sage.Data.Exchange.Model.IDataset dataset = appService.GetDatasets().Single(ds => ds.Identifier == identifier);

            datasyncEngine.Run(
                appService,
                connectivityAdapter,
                null,
                new[] { dataset },
                null,
                new List<Sage.Data.Exchange.Model.IVerbType>()
            ).Wait();
        }

        public void PullVerbs(string identifier)
        {
            var appService = AppAdapter.GetService<Sage.Data.Exchange.Model.IDataSyncAppService>();
            // Getting the dataset
            Sage.Data.Exchange.Model.IDataset dataset = appService.GetDatasets().Single(ds => ds.Identifier == identifier);
            datasyncEngine.Run(
                appService,
                connectivityAdapter,
                null,
                new[] { dataset },
                new List<Sage.Data.Exchange.Model.IDataQuery>(),
                null
            ).Wait();
        }


        /// <summary>
        /// Builds an unnamed parameter that carries only a value, which matches the positional ?
        /// placeholders in the update below.
        /// </summary>
        private System.Data.SQLite.SQLiteParameter CreateParameter(object value)
        {
            return new System.Data.SQLite.SQLiteParameter() { Value = value };
        }


        public void UpdateVerbResult(string dataSetId, string verbId, string state)
        {
            var appService = AppAdapter.GetService<Sage.Data.Exchange.Model.IDataSyncAppService>();
            // Getting the dataset
            Sage.Data.Exchange.Model.IDataset dataset = appService.GetDatasets().Single(ds => ds.Identifier == dataSetId);
            // The database path comes from the dataset itself, and both using blocks close the
            // command and connection even when the update throws.
            using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + dataset.DataSyncDbPath))
            using (var command = new System.Data.SQLite.SQLiteCommand("UPDATE Verbs SET State = ? WHERE Id = ?", connection))
            {
                // The ? placeholders are positional, so state must be added before verbId to fill
                // SET and WHERE in that order.
                command.Parameters.Add(CreateParameter(state));
                command.Parameters.Add(CreateParameter(verbId));
                connection.Open();
                // ExecuteNonQuery returns the number of rows changed, and 0 means no verb has that
                // Id; this is turned into an exception so the engine reports a failure.
                if (command.ExecuteNonQuery() == 0)
                {
                    throw new InvalidOperationException("No verb '" + verbId + "' in dataset '" + dataSetId + "'");
                }
            }
        }

        public void Reset(string dataSetId)
        {
            var appService = AppAdapter.GetService<Sage.Data.Exchange.Model.IDataSyncAppService>();
            // Getting the dataset
            Sage.Data.Exchange.Model.IDataset dataset = appService.GetDatasets().SingleOrDefault(ds => ds.Identifier == dataSetId);
            datasyncEngine.Reset(
                appService,
                connectivityAdapter,
                null,
                new[] { dataset },
                null
            ).Wait();
        }

        public void HardReset(string dataSetId)
        {
            var appService = AppAdapter.GetService<Sage.Data.Exchange.Model.IDataSyncAppService>();
            // Getting the dataset
            Sage.Data.Exchange.Model.IDataset dataset = appService.GetDatasets().SingleOrDefault(ds => ds.Identifier == dataSetId);
            datasyncEngine.HardReset(
                appService,
                connectivityAdapter,
                null,
                new[] { dataset },
                null
            ).Wait();
        }
    }

}
