using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs a program's Main in this process as a user runs it: arguments in, exit code and the
    /// lines written to standard output and standard error out.
    /// </summary>
    public class ProgramRun
    {
        public int ExitCode { get; private set; }
        public string Out { get; private set; }
        public string Error { get; private set; }

        public static ProgramRun Main(Assembly program, params string[] args)
        {
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            var output = new StringWriter();
            var error = new StringWriter();
            Console.SetOut(output);
            Console.SetError(error);
            try
            {
                int exitCode = (int)program.EntryPoint.Invoke(null, new object[] { args });
                return new ProgramRun { ExitCode = exitCode, Out = output.ToString(), Error = error.ToString() };
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
            }
        }
    }
}
