using System;

namespace Overdrive.Proxy
{
    /// <summary>
    /// An engine of the command line: its name selects it, and Run's result is the exit code.
    /// </summary>
    public abstract class BaseEngine
    {
        protected BaseEngine(string name, Sage.Data.Exchange.Model.IServiceProvider serviceProvider)
        {
            Name = name;
            ServiceProvider = serviceProvider;
        }

        public string Name { get; }

        public Sage.Data.Exchange.Model.IServiceProvider ServiceProvider { get; }

        public abstract int Run(string[] args);

        protected void TraceInformation(string message, string dataset)
        {
            Console.Out.WriteLine("{0} [{1}] {2}", Name, dataset, message);
        }

        protected void TraceError(string message, string dataset)
        {
            Console.Error.WriteLine("{0} [{1}] {2}", Name, dataset, message);
        }
    }
}
