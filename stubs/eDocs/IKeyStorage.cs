// Stand-in for the key-storage interface of the maker's authentication client library, which
// can't be had here: only the members that the invoicing program calls.
namespace Sage.AuthService.Client.Library.Common.Interfaces
{
    /// <summary>
    /// Where the API client reads the signing key it signs its requests with.
    /// </summary>
    public interface IKeyStorage
    {
        string ReadKey();

        void WriteKey(string key);
    }
}
