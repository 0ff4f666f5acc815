using System;

namespace Evvitor.CaltaRex.Client.Framework.Object
{
    /// <summary>
    /// Who sends a request: the application and the channel it listens on.
    /// </summary>
    [Serializable]
    public class Credential
    {
        public static readonly Credential Empty = new Credential(string.Empty, string.Empty);

        public Credential(string applicationName, string channelName)
        {
            ApplicationName = applicationName;
            ChannelName = channelName;
        }

        public string ApplicationName { get; }

        public string ChannelName { get; }
    }

    /// <summary>
    /// The application's name; the IPC URL of its business facade and its mutex are named after it.
    /// </summary>
    [Serializable]
    public class ApplicationName
    {
        private readonly string name;

        public ApplicationName(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }
}
