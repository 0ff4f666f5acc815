/*
 * Wraps a data backup engine so a dataset can be saved, or its newest backup fetched, by
 * identifier. Both methods resolve the dataset through the backup app service, call the engine
 * with the shared connectivity adapter and block on the returned task. Restore lists the backups
 * as JSON, picks the latest date and fetches that backup. It hands back the backup's location and
 * its date encoded as a binary long.
 */
using Sage.Data.Exchange;
using Sage.Data.Exchange.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Overdrive.Proxy.Backup
{
    public class BackupHelper : IBackupHelper
    {
        public Sage.Data.Exchange.Model.IAppAdapter AppAdapter { get; }

        private DataBackupEngine backupEngine;

        private Sage.Data.Exchange.Model.IConnectivityAdapter connectivityAdapter;
        public BackupHelper( DataBackupEngine bckEngn, Sage.Data.Exchange.Model.IAppAdapter appAdptr, Sage.Data.Exchange.Model.IConnectivityAdapter conAdptr)
        {
            this.backupEngine = bckEngn;
            this.connectivityAdapter = conAdptr;
            this.AppAdapter = appAdptr;
        }
        public void Restore(string identifier, out string srcTarget, out long binDate)
        {

            // Single, used on the next line, throws when no dataset or more than one dataset
            // carries the identifier, so an unknown id fails before the engine is called.
            var appService = AppAdapter.GetService<Sage.Data.Exchange.Model.IBackupAppService>();
            
            // Getting the dataset
            Sage.Data.Exchange.Model.IDataset dataset = appService.GetDatasets().Single(ds => ds.Identifier == identifier);

           
            Sage.Data.Exchange.Model.IDataSyncAppService datasyncAppService = AppAdapter.GetService<Sage.Data.Exchange.Model.IDataSyncAppService>();
            
            // .Result blocks until the task ends, and an engine failure surfaces wrapped in an
            // AggregateException.
            string BackupStatusStr=backupEngine.List(
                appService,
                connectivityAdapter,
                new[] { dataset }
            ).Result;

            IList<BackupStatus> backuplist = JsonSerializerHelper.Deserialize<IList<BackupStatus>>(BackupStatusStr);

            // Max throws on an empty list, so a dataset with no backups fails here, before Get is
            // called.
            DateTime latest = backuplist.Max(bs => bs.BackupDate);

            srcTarget=backupEngine.Get(
                appService,
                connectivityAdapter,
                dataset,
                latest
            ).Result;
            // ToBinary packs the DateTime, including its Kind, into a long; the Backup engine uses
            // this value as a prefix for the restored folder name.
            binDate = latest.ToBinary();
        }
        public void Save(string identifier)
        {

            var appService = AppAdapter.GetService<Sage.Data.Exchange.Model.IBackupAppService>();
            // Getting the dataset
            Sage.Data.Exchange.Model.IDataset dataset = appService.GetDatasets().Single(ds => ds.Identifier == identifier);

            backupEngine.Run(
                appService,
                connectivityAdapter,
                null,
                new[] { dataset }
            ).Wait();
        }
    }
}
