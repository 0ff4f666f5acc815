/*
 * Chooses an engine by comparing the first argument with each engine's Name, ignoring case, and
 * runs it on the remaining arguments; Run's result becomes the exit code. Too few arguments, an
 * unknown name, or an IndexOutOfRangeException or ArgumentException from Run is reported on stderr
 * and mapped to a ReturnCodes value. Any other exception is left to propagate.
 */
using System;
using System.Linq;

namespace Overdrive.Proxy
{
    class Program
    {
        private static readonly IEngineFactory[] EngineFactories =
        {
            new Authentication.EngineFactory(),
            new DataSourceManagement.EngineFactory(),
            new DataSync.EngineFactory(),
            new Backup.EngineFactory()
        };

        /// <summary>
        /// Overdrive.Proxy &lt;engine&gt; &lt;verb&gt; [arguments...]: runs the engine of that name
        /// on the verb and its arguments, and returns its result.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: Overdrive.Proxy <Authentication|Dataset|DataSync|Backup> <verb> [arguments...]");
                return (int)ReturnCodes.WrongArgNumber;
            }

            // Select is lazy, so FirstOrDefault stops at the first match and factories after it
            // create no engine; for "backup list" the engine named Backup is chosen.
            BaseEngine engine = EngineFactories.Select(f => f.CreateEngine())
                .FirstOrDefault(e => string.Equals(e.Name, args[0], StringComparison.OrdinalIgnoreCase));
            if (engine == null)
            {
                Console.Error.WriteLine("Unknown engine: " + args[0]);
                return (int)ReturnCodes.ArgNotManaged;
            }

            try
            {
                // The engine gets the verb as its args[0]; for example {"backup","list"} becomes
                // {"list"}.
                return engine.Run(args.Skip(1).ToArray());
            }
            catch (IndexOutOfRangeException)
            {
                // An engine that indexes past the arguments it was given ends up here.
                Console.Error.WriteLine("Missing arguments for " + string.Join(" ", args));
                return (int)ReturnCodes.WrongArgNumber;
            }
            catch (ArgumentException e)
            {
                // This catch also takes ArgumentNullException and ArgumentOutOfRangeException,
                // since both derive from ArgumentException.
                Console.Error.WriteLine(e.Message);
                return (int)ReturnCodes.ArgNotManaged;
            }
        }
    }
}
