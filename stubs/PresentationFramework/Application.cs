// Stand-in for WPF's PresentationFramework, which isn't on this machine: only the host
// application object that the client framework shuts down.
namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        /// <summary>
        /// Ends the host process, as a WPF application ends when it is shut down.
        /// </summary>
        public void Shutdown()
        {
            Environment.Exit(0);
        }
    }
}
