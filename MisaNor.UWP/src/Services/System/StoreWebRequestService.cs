/*
 * Fetches HTTP content for the core layer with the Windows.Web.Http client, either as a whole
 * string or as a readable .NET stream. Each call builds its own client over a default protocol
 * filter.
 */
using System;
using MisaNor.Core.Services.System;
using System.IO;
using System.Threading.Tasks;
using Windows.Web.Http;
using Windows.Web.Http.Filters;

namespace MisaNor.UWP.Services.System
{
    class StoreWebRequestService : IWebRequestService
    {
        public async Task<string> GetStringAsync(global::System.Uri url)
        {
            var client = CreateHttpClient();
            return await client.GetStringAsync(url);
        }

        private HttpClient CreateHttpClient()
        {
            var httpClientHandler = new HttpBaseProtocolFilter();

            return new HttpClient(httpClientHandler);
        }

        public async Task<Stream> GetStreamAsync(global::System.Uri url)
        {
            var client = CreateHttpClient();
            var result = await client.GetInputStreamAsync(url);

            // This wraps the WinRT input stream so .NET readers can consume it, and a null result
            // passes through as null.
            return result?.AsStreamForRead();
        }
    }
}
