// Stand-in for the maker's core cloud API client, which can't be had here: the dataset service
// reads the cloud datasets that Engine.cs describes, once the authentication strategy it is given
// yields an access token.
using Sage.Data.Exchange.Engine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Sage.Core.Api
{
    public interface IAuthenticationResponse
    {
        string AccessToken { get; }
    }

    public interface IAuthenticationStrategy
    {
        Task<IAuthenticationResponse> Authenticate();
    }

    public interface IAuthenticationService
    {
        IAuthenticationStrategy Strategy { get; set; }
    }

    public interface IDatasetService
    {
        Task<IEnumerable<Dataset>> Query();
    }

    public class DatasetMetadata
    {
        public string GlobalIdentifier { get; set; }
        public string SourceMachineIdentifier { get; set; }
    }

    public class Dataset
    {
        public string Name { get; set; }
        public DatasetMetadata Metadata { get; set; }
    }

    public class ServiceFactory
    {
        public System.IServiceProvider CreateProvider() => new CloudServices(new DataExchangeRealServiceProvider().Root);

        private class CloudServices : System.IServiceProvider, IAuthenticationService, IDatasetService
        {
            private readonly string root;

            public CloudServices(string root)
            {
                this.root = root;
            }

            public IAuthenticationStrategy Strategy { get; set; }

            public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

            public async Task<IEnumerable<Dataset>> Query()
            {
                IAuthenticationResponse response = await Strategy.Authenticate();
                if (string.IsNullOrEmpty(response?.AccessToken))
                {
                    throw new UnauthorizedAccessException("Not signed in.");
                }
                string cloud = Path.Combine(root, "cloud");
                return Directory.Exists(cloud)
                    ? Directory.GetDirectories(cloud).Select(d => Path.Combine(d, "dataset.json")).Where(File.Exists)
                        .Select(f => CloudStore.Read<Dataset>(f, null)).ToList()
                    : new List<Dataset>();
            }
        }
    }
}

namespace Sage.Core.Common
{
    public static class GroupMetadata
    {
        public static string CurrentMachineIdentifier { get; set; } = Environment.MachineName;
    }
}
