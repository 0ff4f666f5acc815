/*
 * Builds a Dataset engine on a fresh service provider. The app and connectivity adapters are
 * initialised with that provider and given to the core engine, whose sub-engine list stays empty.
 * The dataset engine wraps that core engine. The app adapter is passed to DataSourceHelper as its
 * dataset handler, and the helper casts it back to an app adapter.
 */
using Sage.Data.Exchange;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.FrAdapter;
using Sage.Data.Exchange.GraphExcelAPI;
using System.Collections.Generic;

namespace Overdrive.Proxy.DataSourceManagement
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
            DatasetEngine datasetEngine = new DatasetEngine(coreEngine);
            datasetEngine.Initialise(serviceProvider);
            return new Engine(new DataSourceHelper (FrAdapter,datasetEngine,ca),  serviceProvider);
        }

    }
}
