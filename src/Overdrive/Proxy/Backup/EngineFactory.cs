/*
 * Builds a Backup engine wired to a freshly created service provider, with every adapter and
 * engine initialised by that provider. The core engine receives the app and connectivity adapters
 * plus a list of sub-engines. That list is filled only after the log, service and sync engines
 * exist, because each of them needs the core engine in its constructor. Only the backup engine and
 * the two adapters are handed to BackupHelper.
 */
using Sage.Data.Exchange;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.FrAdapter;
using Sage.Data.Exchange.GraphExcelAPI;
using System.Collections.Generic;

namespace Overdrive.Proxy.Backup
{
    public class EngineFactory : IEngineFactory
    {
        public BaseEngine CreateEngine()
        {
            DataExchangeRealServiceProvider serviceProvider = new DataExchangeRealServiceProvider();

            DataBackupEngine bckEngn = new DataBackupEngine();
            bckEngn.Initialise(serviceProvider);

            FrAppAdapter FrAdapter = new FrAppAdapter();
            FrAdapter.Initialise(serviceProvider);

            ConnectivityAdapter ca = new ConnectivityAdapter();
            ca.Initialise(serviceProvider);

            var subEngines = new List<Sage.Data.Exchange.Model.IEngine>();

            DataExchangeCoreEngine coreEngine = new DataExchangeCoreEngine(serviceProvider, new[] { FrAdapter }, new[] { ca }, subEngines);

            DataSyncEngine datasyncEngine = new DataSyncEngine(coreEngine);
            datasyncEngine.Initialise(serviceProvider);

            LogEngine logEngine = new LogEngine(coreEngine);
            logEngine.Initialise(serviceProvider);

            ServiceEngine serviceEngine = new ServiceEngine(coreEngine);
            serviceEngine.Initialise(serviceProvider);

            subEngines.Add(logEngine);
            subEngines.Add(serviceEngine);
            subEngines.Add(datasyncEngine);
           
            return new Engine(new BackupHelper(bckEngn,FrAdapter,ca), serviceProvider);
        }

    }
}
