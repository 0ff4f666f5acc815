// Stand-in for the maker's sign-in libraries (OAuth helper, Graph configuration, token cache and
// secure strings), which can't be had here. No network: signing in adds a new access token to a
// token cache kept in the root as tokencache.bin, serialised as a 32-bit version (3), a 32-bit
// count of tokens, then each token as a length-prefixed UTF-8 string.
using Sage.Core.Microsoft.Graph.Client.Callback;
using Sage.Data.Exchange.Engine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;

namespace Sage.Core.Microsoft.Graph.Client
{
    public static class GraphConfig
    {
        public const string GraphApiUri = "urn:stand-in:graph-api";
        public const string AzureAdUri = "urn:stand-in:sign-in";
        public const string ClientId = "overdrive-proxy";
        public const string ClientIdRedirectUri = "urn:ietf:wg:oauth:2.0:oob";
    }
}

namespace Sage.Core.Microsoft.Graph.Client.Callback
{
    public class TokenCache
    {
        private const int Version = 3;
        private readonly string path;

        public TokenCache(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                using (var reader = new BinaryReader(File.OpenRead(path)))
                {
                    reader.ReadInt32();
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        Tokens.Add(reader.ReadString());
                    }
                }
            }
        }

        public List<string> Tokens { get; } = new List<string>();

        public byte[] Serialize()
        {
            var bytes = new MemoryStream();
            using (var writer = new BinaryWriter(bytes))
            {
                writer.Write(Version);
                writer.Write(Tokens.Count);
                Tokens.ForEach(writer.Write);
            }
            return bytes.ToArray();
        }

        public void Save() => File.WriteAllBytes(path, Serialize());
    }
}

namespace Sage.Core.Common.Client.Security.OAuth
{
    public interface IAuthenticationHelper
    {
        Task<string> GetTokenForUser(bool forcePrompt);
        SecureString GetTokenCache();
        void ClearTokenCache();
    }

    public class AuthenticationHelper : IAuthenticationHelper
    {
        private readonly TokenCache cache;

        /// <summary>
        /// The stand-in signs in locally, so the Graph and sign-in endpoints are not used.
        /// </summary>
        public AuthenticationHelper(string graphApiUri, string azureAdUri, string clientId, Uri redirectUri)
        {
            string root = new DataExchangeRealServiceProvider().Root;
            Directory.CreateDirectory(root);
            cache = new TokenCache(Path.Combine(root, "tokencache.bin"));
        }

        /// <summary>
        /// Signs the current user in: a new access token goes into the cache, which is saved.
        /// </summary>
        public Task<string> GetTokenForUser(bool forcePrompt)
        {
            string token = Guid.NewGuid().ToString("N");
            cache.Tokens.Add(token);
            cache.Save();
            return Task.FromResult(token);
        }

        public SecureString GetTokenCache() => new NetworkCredential("", Convert.ToBase64String(cache.Serialize())).SecurePassword;

        public void ClearTokenCache()
        {
            cache.Tokens.Clear();
            cache.Save();
        }

        public Task<string> AcquireTokenAsyncForUser()
        {
            return cache.Tokens.Count == 0
                ? Task.FromException<string>(new InvalidOperationException("Nobody is signed in."))
                : Task.FromResult(cache.Tokens.Last());
        }
    }
}

namespace Sage.Core.Security
{
    public static class SecureStringHelper
    {
        public static string convertToUnSecureString(SecureString secure) => new NetworkCredential("", secure).Password;
    }
}
