using Sage.Core.Common.Client.Security.OAuth;
using Sage.Core.Microsoft.Graph.Client;
using Sage.Core.Microsoft.Graph.Client.Callback;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.GraphExcelAPI;
using System;

namespace Overdrive.Proxy.Authentication
{
    /// <summary>
    /// Factory class to abstract dependancies, creating the Data Exchange Engine.
    /// </summary>
    public class EngineFactory :IEngineFactory
    {
        /// <summary>
        /// Gets the instance of the engine.
        /// </summary>
        /// <returns>Sage Data Exchange Engine</returns>
        public BaseEngine CreateEngine()
        {
            // The provider is shared: the adapter is initialised with it and the engine receives
            // it, so both work against the same instance.
            var provider = new DataExchangeRealServiceProvider();


            AuthenticationHelper ah = new AuthenticationHelper(GraphConfig.GraphApiUri, GraphConfig.AzureAdUri,
                                                GraphConfig.ClientId, new Uri(GraphConfig.ClientIdRedirectUri));
            // The adapter must be initialised before it is handed to the login helper, which reads
            // and saves its config.
            var adapter = new ConnectivityAdapter();
            adapter.Initialise(provider);

            return new Engine(new LoginHelper(ah, adapter), provider);
        }
    }
}
