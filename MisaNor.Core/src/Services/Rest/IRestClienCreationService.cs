/*
 * Declares how to create an IRestSyncService for a reference type T, either from an existing
 * service instance or from a host URL string.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace MisaNor.Core.Services.Rest
{
    public interface IRestClienCreationService<T> where T : class
    {
        IRestSyncService<T> GetRestService(IRestSyncService<T> httpClient);

        IRestSyncService<T> GetRestService(string hostUrl);
    }
}
