using Sage.Data.Exchange.Engine;

namespace Overdrive.Proxy
{
    /// <summary>
    /// Factory interface creating the Data Exchange Engine.
    /// </summary>
    public interface IEngineFactory
    {
        /// <summary>
        /// Gets the instance of the engine.
        /// </summary>
        /// <returns>Sage Data Exchange Engine</returns>
        BaseEngine CreateEngine();
    }
}
