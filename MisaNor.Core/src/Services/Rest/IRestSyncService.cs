/*
 * Declares the HTTP shape of every sync call for Refit: verb, route template, which argument
 * becomes the Authorization header, the body or a multipart part, and what comes back. Most routes
 * are a catch-all endpoint path relative to the client's base address, so one interface serves any
 * resource path, with T as the body or result type. SendLogFiles and CalculateLocations use fixed
 * routes and take no endpoint.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using Refit;
using System.Collections.Generic;
using System.Net.Http;

namespace MisaNor.Core.Services.Rest
{
    /// <summary>
    /// T must be a reference type; for most methods it is both the posted body and the deserialized
    /// reply.
    /// </summary>
    public interface IRestSyncService<T> where T : class
    {
        /// <summary>
        /// item is neither named in the route nor marked as Body, so Refit sends its properties as
        /// query parameters.
        /// </summary>
        [Refit.Get("/{**endpoint}")]
        Task<T> SendGetRequestWithParams(string endpoint, [Refit.Header("Authorization")] string authorization, T item);

        [Refit.Get("/{**endpoint}")]
        Task<string> GetMultipartStreamAsString(string endpoint, [Refit.Header("Authorization")] string authorization);

        [Refit.Get("/{**endpoint}")]
        Task<HttpResponseMessage> GetMultipartStreamAsHeader(string endpoint, [Refit.Header("Authorization")] string authorization);


        [Refit.Get("/{**endpoint}")]
        Task<T> SendNextPageGetRequest(string endpoint, [Refit.Header("Authorization")] string authorization);

        /// <summary>
        /// version is appended as a query parameter, and the Unescaped format leaves the query text
        /// unencoded.
        /// </summary>
        [Refit.Get("/{**endpoint}")]
        [Refit.QueryUriFormat(UriFormat.Unescaped)]
        Task<T> SendNextPageGetRequestWithVersion(string endpoint, [Refit.Header("Authorization")] string authorization, [Refit.Query] string version);

        /// <summary>
        /// The cursor is filled into the query part of the route template itself, after cursor=,
        /// instead of through a Query attribute.
        /// </summary>
        [Refit.Get("/{**endpoint}?cursor={**cursor}")]
        Task<T> SendNextPageGetRequestWithCursor(string endpoint, [Refit.Header("Authorization")] string authorization, string cursor);

        [Refit.Get("/{**endpoint}")]
        [Refit.QueryUriFormat(UriFormat.Unescaped)]
        Task<T> SendGetRequest(string endpoint, [Refit.Header("Authorization")] string authorization);

        /// <summary>
        /// moved and version are not named in the route, so Refit adds them to the query string.
        /// </summary>
        [Refit.Get("/{**endpoint}")]
        Task<T> SendGetRequestWithMovedFlag(string endpoint, [Refit.Header("Authorization")] string authorization, string moved, string version);

        [Refit.Post("/{**endpoint}")]
        Task<T> SendPostRequesWithAuthorization (string endpoint, [Refit.Header("Authorization")] string authorization, [Body] T item);

        [Refit.Post("/{**endpoint}")]
        Task<HttpResponseMessage> SendPostRequestWithResult(string endpoint, [Refit.Header("Authorization")] string authorization, [Body] T item);

        [Refit.Post("/{**endpoint}")]
        Task SendPostRequest(string endpoint, [Refit.Header("Authorization")] string authorization, [Body] T item);

        /// <summary>
        /// Sends the stream as a multipart part named file, separated by the boundary given here.
        /// </summary>
        [Refit.Multipart("----MyGreatBoundary")]
        [Refit.Post("/{**endpoint}")]
        Task<T> SendMultipartStream(string endpoint, [Refit.Header("Authorization")] string authorization, [AttachmentName("file")] Stream stream);

        [Refit.Post("/{**endpoint}")]
        Task<HttpResponseMessage> SendPostDictionary(string endpoint, [Refit.Header("Authorization")] string authorization, [Body] Dictionary<string, object> data);

        /// <summary>
        /// Fixed route with no endpoint parameter; the stream goes as a part named test.
        /// </summary>
        [Refit.Multipart("----MyGreatBoundary")]
        [Refit.Post("/**applogs")]
        Task<HttpResponseMessage> SendLogFiles([Refit.Header("Authorization")] string authorization, [AttachmentName("test")] Stream stream);

        /// <summary>
        /// The list of strings is serialized as the request body; the reply is a list of
        /// RestLocation whatever T is.
        /// </summary>
        [Refit.Post("/**locations")]
        Task<List<RestLocation>> CalculateLocations([Refit.Header("Authorization")] string authorization, [Body] List<string> locations);

        /// <summary>
        /// PUT counterpart of SendPostRequesWithAuthorization, sending item as the body and reading
        /// a T back.
        /// </summary>
        [Refit.Put("/{**endpoint}")]
        Task<T> SendPutRequesWithAuthorization(string endpoint, [Refit.Header("Authorization")] string authorization, [Body] T item);

        [Refit.Put("/{**endpoint}")]
        Task SendPutRequest(string endpoint, [Refit.Header("Authorization")] string authorization, [Body] T item);

        /// <summary>
        /// Delete routes use the catch-all {**endpoint} like the other routes, so slashes inside
        /// endpoint stay path separators.
        /// </summary>
        [Refit.Delete("/{**endpoint}")]
        Task<T> SendDeleteRequest(string endpoint, [Refit.Header("Authorization")] string authorization);

        /// <summary>
        /// Same route as SendDeleteRequest, but the reply is not read into a value.
        /// </summary>
        [Refit.Delete("/{**endpoint}")]
        Task SendDeleteRequestWithoutResult(string endpoint, [Refit.Header("Authorization")] string authorization);
    }
}
