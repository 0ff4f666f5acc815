/*
 * Builds a DataSync engine on a fresh service provider. The app and connectivity adapters are
 * initialised with that provider and passed to the core engine, together with a sub-engine list.
 * That list is filled only after the sync, log and service engines exist, because each of them is
 * constructed from the core engine. Only the sync engine and the two adapters go to the DataSync
 * helper.
 */
using Sage.Data.Exchange;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.FrAdapter;
using Sage.Data.Exchange.GraphExcelAPI;
using System.Collections.Generic;

namespace Overdrive.Proxy.DataSync
{
    class EngineFactory : IEngineFactory
    {
        public BaseEngine CreateEngine()
        {
            DataExchangeRealServiceProvider serviceProvider = new DataExchangeRealServiceProvider();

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

            return new Engine(new DataSync(datasyncEngine, FrAdapter, ca), serviceProvider);
        }
    }
}
