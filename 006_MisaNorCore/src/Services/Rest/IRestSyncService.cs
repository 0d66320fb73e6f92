using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Prinonor.MvvmCross.Plugins.Network;
using MisaNor.Core.Models.Merchandise;
using Refit;

namespace MisaNor.Core.Services.Rest
{
    /// <summary>
    /// Refit contract for sync calls, where T is the form or response model. The parameter named
    /// endpoint goes into the Authorization header and the one named authorization goes into
    /// X-Requested-With, so callers must pass them in that order.
    /// </summary>
    public interface IRestSyncService<T> where T : class
    {
        [Post("/synceasyprojectpost")]
        Task<T> SendGetRequestWithParams([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization, [Body(BodySerializationMethod.UrlEncoded)] T item);

        [Headers("Content-Type: application/json; charset=UTF-8")]
        [Get("/synceasyproject")]
        Task<string> GetMultipartStreamAsString([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization);

        [Headers("Content-Type: application/json; charset=UTF-8")]
        [Get("/synceasyproject")]
        Task<HttpResponseMessage> GetMultipartStreamAsHeader([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization);

        /// <summary>
        /// The route holds a {fileName} placeholder but no parameter carries that name, so Refit
        /// will not fill it from the arguments.
        /// </summary>
        [Get("/download/{fileName}/next")]
        Task<T> SendNextPageGetRequest([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization);

        /// <summary>
        /// The version argument fills the {version} route segment through AliasAs.
        /// </summary>
        [Get("/download/{fileName}/{version}/next")]
        Task<T> SendNextPageGetRequestWithVersion([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization, [AliasAs("version")] string version);

        /// <summary>
        /// The cursor argument fills the {cursor} route segment. Pass the cursor returned by the
        /// previous page to fetch the next one.
        /// </summary>
        [Get("/download/{fileName}/{cursor}/next")]
        Task<T> SendNextPageGetRequestWithCursor([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization, [AliasAs("cursor")]string cursor);

        [Get("/synceasyproject")]
        Task<T> SendGetRequest([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization);

        /// <summary>
        /// This method has two parameters marked as Body, although Refit uses a single request
        /// body.
        /// </summary>
        [Post("/synceasyprojectpost")]
        Task<T> SendGetRequestWithMovedFlag([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization, [Body(BodySerializationMethod.UrlEncoded)] string moved, [Body(BodySerializationMethod.UrlEncoded)] string version);

        [Post("/synceasyprojectpost")]
        Task<T> SendPostRequesWithAuthorization([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization, [Body(BodySerializationMethod.UrlEncoded)] T item);

        [Post("/synceasyprojectpost")]
        Task<HttpResponseMessage> SendPostRequestWithResult([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization, [Body(BodySerializationMethod.UrlEncoded)] T item);

        /// <summary>
        /// Task without a result, so only a failed status code surfaces, as an exception.
        /// </summary>
        [Headers("Content-Type: application/x-www-form-urlencoded")]
        [Post("/synceasyprojectpost")]
        Task SendPostRequest([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization, [Body(BodySerializationMethod.UrlEncoded)] T item);

        [Headers("Content-Type:multipart/form-data")]
        [Post("/synceasyprojectpost")]
        Task<T> SendMultipartStream([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization, [Body(BodySerializationMethod.UrlEncoded)] Stream stream);

        /// <summary>
        /// The dictionary values are form-encoded as the request body, and the raw response is
        /// returned so callers can check the status themselves.
        /// </summary>
        [Post("/synceasyprojectpost")]
        Task<HttpResponseMessage> SendPostDictionary([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization, [Body(BodySerializationMethod.UrlEncoded)] System.Collections.Generic.Dictionary<string, object> data);

        /// <summary>
        /// The stream is sent as a multipart part named "file". This call sends no Authorization
        /// header.
        /// </summary>
        [Headers("Content-Type: multipart/form-data")]
        [Post("/logs")]
        Task<HttpResponseMessage> SendLogFiles([Header("X-Requested-With")] string authorization, [AttachmentName("file")] Stream stream);

        /// <summary>
        /// Posts the location strings and returns the locations the server computes for them.
        /// </summary>
        [Post("/calculate/locations")]
        Task<System.Collections.Generic.List<MisaNor.Core.Models.Rest.RestLocation>> CalculateLocations([Header("X-Requested-With")] string authorization, [Body(BodySerializationMethod.UrlEncoded)] System.Collections.Generic.List<string> locations);

        [Put("/synceasyprojectpost")]
        Task<T> SendPutRequesWithAuthorization([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization, [Body(BodySerializationMethod.UrlEncoded)] T item);

        [Put("/synceasyprojectput")]
        Task SendPutRequest([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization, [Body(BodySerializationMethod.UrlEncoded)] T item);

        [Delete("/synceasyprojectpost")]
        Task<T> SendDeleteRequest([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization);

        [Delete("/synceasyprojectpost")]
        Task SendDeleteRequestWithoutResult([Header("Authorization")] string endpoint, [Header("X-Requested-With")] string authorization);
    }
}
