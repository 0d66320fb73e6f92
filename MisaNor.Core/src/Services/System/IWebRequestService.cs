/*
 * Declares async fetching of a URI's content as a string or a Stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.System
{
    public interface IWebRequestService
    {
        Task<string> GetStringAsync(Uri url);

        Task<Stream> GetStreamAsync(Uri url);
    }
} 
