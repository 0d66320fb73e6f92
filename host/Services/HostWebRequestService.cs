// The platform's stand-in for 007 StoreWebRequestService: the same GETs with .NET's HttpClient instead of WinRT's.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using MisaNor.Core.Services.System;

namespace MisaNor.Host.Services
{
    public class HostWebRequestService : IWebRequestService
    {
        private static readonly HttpClient Client = new HttpClient();

        public Task<string> GetStringAsync(Uri url)
        {
            return Client.GetStringAsync(url);
        }

        public Task<Stream> GetStreamAsync(Uri url)
        {
            return Client.GetStreamAsync(url);
        }
    }
}
