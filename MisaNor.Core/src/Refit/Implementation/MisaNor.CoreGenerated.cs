/*
 * Implements the authentication and sync REST interfaces by handing every call to Refit's request
 * builder. Each method packs its arguments into an object array in parameter order, asks the
 * builder for a function identified by the method's name and parameter types, runs that function
 * against the shared HttpClient, and casts the returned object to the declared task type. The
 * builder reads the route, header and body attributes declared on the interface methods, so the
 * HTTP shape of a call is set there, not here. Each method exists twice: a public one on the class
 * and an explicit interface one that callers holding the interface reach.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Refit;

using MisaNor.Core.Annotations;
using MisaNor.Core.Application;
using MisaNor.Core.CustomEventHandler;
using MisaNor.Core.Services.Rest;
using MisaNor.CoreRefitInternalGenerated;
namespace Refit.Implementation {
    /// <summary>
    /// Holds the implementation classes; the attributes keep them out of coverage reports, debugger
    /// stepping and editor completion, and Preserve marks them to be kept by linkers that trim
    /// unreferenced code.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [DebuggerNonUserCode]
    [Preserve]
    [Obfuscation(Exclude = true)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    static class Generated {
        /// <summary>
        /// Implements the authentication interface; an instance holds only the HttpClient and
        /// request builder passed to its constructor.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [DebuggerNonUserCode]
        [Preserve]
        [Obfuscation(Exclude = true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        class MisaNorCoreServicesRestIAuthenticationService : MisaNor.Core.Services.Rest.IAuthenticationService
        {
            /// <summary>
            /// Turns an interface method, identified by name and parameter types, into a function
            /// that sends the request; set once in the constructor and never replaced.
            /// </summary>
            readonly IRequestBuilder requestBuilder;
            
            /// <summary>
            /// Neither argument is checked here; a null builder throws on the first method call,
            /// not at construction.
            /// </summary>
            public MisaNorCoreServicesRestIAuthenticationService(HttpClient client, IRequestBuilder requestBuilder)
            {
                this.Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <summary>
            /// Every request goes through this client; its base address is what the relative routes
            /// on the interface resolve against.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// The login object is the sole argument; the name and the single-entry type list
            /// together pick which interface method's attributes shape the request.
            /// </summary>
            public Task<MisaNor.Core.Models.Users.AccessToken> Login(MisaNor.Core.RestWrapper.Login.Login login) {
                var arguments = new object[] { login };
                var func = requestBuilder.BuildRestResultFuncForMethod("Login", new Type[] { typeof(MisaNor.Core.RestWrapper.Login.Login) });
                return (Task<MisaNor.Core.Models.Users.AccessToken>)func(Client, arguments);
            }

            /// <summary>
            /// No parameters, so both the argument array and the type list are empty; the lookup is
            /// by name with an empty parameter list.
            /// </summary>
            public Task<string> Logout() {
                var arguments = new object[] {  };
                var func = requestBuilder.BuildRestResultFuncForMethod("Logout", new Type[] {  });
                return (Task<string>)func(Client, arguments);
            }

            /// <summary>
            /// Explicit interface implementation: calls made through IAuthenticationService land
            /// here, and it does the same work as the public Login above, so a change to one
            /// belongs in the other too.
            /// </summary>
            Task<MisaNor.Core.Models.Users.AccessToken> MisaNor.Core.Services.Rest.IAuthenticationService.Login(MisaNor.Core.RestWrapper.Login.Login login) {
                var arguments = new object[] { login };
                var func = requestBuilder.BuildRestResultFuncForMethod("Login", new Type[] { typeof(MisaNor.Core.RestWrapper.Login.Login) });
                return (Task<MisaNor.Core.Models.Users.AccessToken>)func(Client, arguments);
            }

            /// <summary>
            /// Same work as the public Logout, reached when the caller holds the interface.
            /// </summary>
            Task<string> MisaNor.Core.Services.Rest.IAuthenticationService.Logout() {
                var arguments = new object[] {  };
                var func = requestBuilder.BuildRestResultFuncForMethod("Logout", new Type[] {  });
                return (Task<string>)func(Client, arguments);
            }

        }

        /// <summary>
        /// Generic sync client; the class constraint mirrors the interface's, and T flows both into
        /// the type lists handed to the builder and into the casts on the results.
        /// </summary>
        [ExcludeFromCodeCoverage]
        [DebuggerNonUserCode]
        [Preserve]
        [Obfuscation(Exclude = true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        class MisaNorCoreServicesRestIRestSyncService<T> : MisaNor.Core.Services.Rest.IRestSyncService<T> where T : class
        {
            /// <summary>
            /// Shared by every operation below; each method asks it for a function again on every
            /// call.
            /// </summary>
            readonly IRequestBuilder requestBuilder;
            
            /// <summary>
            /// Stores the client and builder as given; nothing is sent until a method is called.
            /// </summary>
            public MisaNorCoreServicesRestIRestSyncService(HttpClient client, IRequestBuilder requestBuilder)
            {
                this.Client = client;
                this.requestBuilder = requestBuilder;
            }

            /// <summary>
            /// The base address and default headers of this client apply to every route below,
            /// while the Authorization header is supplied per call as an argument.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// typeof(T) yields the closed type argument at run time: with T bound to string the
            /// list is string, string, string, the same as SendNextPageGetRequestWithVersion, so
            /// only the method name tells the two apart.
            /// </summary>
            public Task<T> SendGetRequestWithParams(string endpoint, string authorization, T item) {
                var arguments = new object[] { endpoint, authorization, item };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendGetRequestWithParams", new Type[] { typeof(string), typeof(string), typeof(T) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Same arguments as SendGetRequest, but the result is the response body as text rather
            /// than a T.
            /// </summary>
            public Task<string> GetMultipartStreamAsString(string endpoint, string authorization) {
                var arguments = new object[] { endpoint, authorization };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetMultipartStreamAsString", new Type[] { typeof(string), typeof(string) });
                return (Task<string>)func(Client, arguments);
            }

            /// <summary>
            /// Returns the raw HttpResponseMessage, leaving status, headers and content for the
            /// caller to read.
            /// </summary>
            public Task<HttpResponseMessage> GetMultipartStreamAsHeader(string endpoint, string authorization) {
                var arguments = new object[] { endpoint, authorization };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetMultipartStreamAsHeader", new Type[] { typeof(string), typeof(string) });
                return (Task<HttpResponseMessage>)func(Client, arguments);
            }

            /// <summary>
            /// Same argument shape as SendGetRequest; the two differ only by name, so renaming
            /// either on the interface means changing the string here as well.
            /// </summary>
            public Task<T> SendNextPageGetRequest(string endpoint, string authorization) {
                var arguments = new object[] { endpoint, authorization };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendNextPageGetRequest", new Type[] { typeof(string), typeof(string) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// The version is the third argument; the order in the array must match the type list
            /// and the interface's parameter order, because values are matched to parameters by
            /// position.
            /// </summary>
            public Task<T> SendNextPageGetRequestWithVersion(string endpoint, string authorization, string version) {
                var arguments = new object[] { endpoint, authorization, version };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendNextPageGetRequestWithVersion", new Type[] { typeof(string), typeof(string), typeof(string) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// The cursor is the third argument, after endpoint and authorization.
            /// </summary>
            public Task<T> SendNextPageGetRequestWithCursor(string endpoint, string authorization, string cursor) {
                var arguments = new object[] { endpoint, authorization, cursor };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendNextPageGetRequestWithCursor", new Type[] { typeof(string), typeof(string), typeof(string) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Two arguments only; any further addressing has to be part of endpoint, since nothing
            /// else is passed.
            /// </summary>
            public Task<T> SendGetRequest(string endpoint, string authorization) {
                var arguments = new object[] { endpoint, authorization };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendGetRequest", new Type[] { typeof(string), typeof(string) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Four arguments in declaration order: endpoint, authorization, moved, version;
            /// swapping moved and version in the array would send each value under the other's
            /// name.
            /// </summary>
            public Task<T> SendGetRequestWithMovedFlag(string endpoint, string authorization, string moved, string version) {
                var arguments = new object[] { endpoint, authorization, moved, version };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendGetRequestWithMovedFlag", new Type[] { typeof(string), typeof(string), typeof(string), typeof(string) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Posts item as the body and expects a T back.
            /// </summary>
            public Task<T> SendPostRequesWithAuthorization(string endpoint, string authorization, T item) {
                var arguments = new object[] { endpoint, authorization, item };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendPostRequesWithAuthorization", new Type[] { typeof(string), typeof(string), typeof(T) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Same arguments as SendPostRequestWithAuthorization-style calls, but the raw response
            /// is returned, leaving status and body to the caller.
            /// </summary>
            public Task<HttpResponseMessage> SendPostRequestWithResult(string endpoint, string authorization, T item) {
                var arguments = new object[] { endpoint, authorization, item };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendPostRequestWithResult", new Type[] { typeof(string), typeof(string), typeof(T) });
                return (Task<HttpResponseMessage>)func(Client, arguments);
            }

            /// <summary>
            /// Cast to plain Task: the result signals only completion or failure, with no value.
            /// </summary>
            public Task SendPostRequest(string endpoint, string authorization, T item) {
                var arguments = new object[] { endpoint, authorization, item };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendPostRequest", new Type[] { typeof(string), typeof(string), typeof(T) });
                return (Task)func(Client, arguments);
            }

            /// <summary>
            /// Sends a stream instead of a T, yet still expects a T back.
            /// </summary>
            public Task<T> SendMultipartStream(string endpoint, string authorization, System.IO.Stream stream) {
                var arguments = new object[] { endpoint, authorization, stream };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendMultipartStream", new Type[] { typeof(string), typeof(string), typeof(System.IO.Stream) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Posts a string-keyed dictionary as the body; T plays no part in this request's
            /// arguments, only in the type of the client.
            /// </summary>
            public Task<HttpResponseMessage> SendPostDictionary(string endpoint, string authorization, System.Collections.Generic.Dictionary<string, object> data) {
                var arguments = new object[] { endpoint, authorization, data };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendPostDictionary", new Type[] { typeof(string), typeof(string), typeof(System.Collections.Generic.Dictionary<string, object>) });
                return (Task<HttpResponseMessage>)func(Client, arguments);
            }

            /// <summary>
            /// No endpoint parameter, so only two arguments are packed; the route comes entirely
            /// from the interface.
            /// </summary>
            public Task<HttpResponseMessage> SendLogFiles(string authorization, System.IO.Stream stream) {
                var arguments = new object[] { authorization, stream };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendLogFiles", new Type[] { typeof(string), typeof(System.IO.Stream) });
                return (Task<HttpResponseMessage>)func(Client, arguments);
            }

            /// <summary>
            /// Takes a list of strings and returns a list of RestLocation, whatever T is.
            /// </summary>
            public Task<System.Collections.Generic.List<MisaNor.Core.Models.Rest.RestLocation>> CalculateLocations(string authorization, System.Collections.Generic.List<string> locations) {
                var arguments = new object[] { authorization, locations };
                var func = requestBuilder.BuildRestResultFuncForMethod("CalculateLocations", new Type[] { typeof(string), typeof(System.Collections.Generic.List<string>) });
                return (Task<System.Collections.Generic.List<MisaNor.Core.Models.Rest.RestLocation>>)func(Client, arguments);
            }

            /// <summary>
            /// PUT counterpart of SendPostRequesWithAuthorization, with the same three arguments
            /// and a T result.
            /// </summary>
            public Task<T> SendPutRequesWithAuthorization(string endpoint, string authorization, T item) {
                var arguments = new object[] { endpoint, authorization, item };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendPutRequesWithAuthorization", new Type[] { typeof(string), typeof(string), typeof(T) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// PUT without a result value; the Task only reports completion or failure.
            /// </summary>
            public Task SendPutRequest(string endpoint, string authorization, T item) {
                var arguments = new object[] { endpoint, authorization, item };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendPutRequest", new Type[] { typeof(string), typeof(string), typeof(T) });
                return (Task)func(Client, arguments);
            }

            /// <summary>
            /// Two arguments, no body; the reply is still cast to Task&lt;T&gt;.
            /// </summary>
            public Task<T> SendDeleteRequest(string endpoint, string authorization) {
                var arguments = new object[] { endpoint, authorization };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendDeleteRequest", new Type[] { typeof(string), typeof(string) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Same lookup shape as SendDeleteRequest, but cast to plain Task since no value is
            /// returned.
            /// </summary>
            public Task SendDeleteRequestWithoutResult(string endpoint, string authorization) {
                var arguments = new object[] { endpoint, authorization };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendDeleteRequestWithoutResult", new Type[] { typeof(string), typeof(string) });
                return (Task)func(Client, arguments);
            }

            /// <summary>
            /// Reached through IRestSyncService&lt;T&gt;; mirrors the public
            /// SendGetRequestWithParams, so a change to one must be made to the other.
            /// </summary>
            Task<T> MisaNor.Core.Services.Rest.IRestSyncService<T>.SendGetRequestWithParams(string endpoint, string authorization, T item) {
                var arguments = new object[] { endpoint, authorization, item };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendGetRequestWithParams", new Type[] { typeof(string), typeof(string), typeof(T) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Interface copy of GetMultipartStreamAsString; the body comes back as text.
            /// </summary>
            Task<string> MisaNor.Core.Services.Rest.IRestSyncService<T>.GetMultipartStreamAsString(string endpoint, string authorization) {
                var arguments = new object[] { endpoint, authorization };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetMultipartStreamAsString", new Type[] { typeof(string), typeof(string) });
                return (Task<string>)func(Client, arguments);
            }

            /// <summary>
            /// Interface copy of GetMultipartStreamAsHeader; the response message is handed back
            /// untouched.
            /// </summary>
            Task<HttpResponseMessage> MisaNor.Core.Services.Rest.IRestSyncService<T>.GetMultipartStreamAsHeader(string endpoint, string authorization) {
                var arguments = new object[] { endpoint, authorization };
                var func = requestBuilder.BuildRestResultFuncForMethod("GetMultipartStreamAsHeader", new Type[] { typeof(string), typeof(string) });
                return (Task<HttpResponseMessage>)func(Client, arguments);
            }

            /// <summary>
            /// Interface callers reach this copy, not the public SendNextPageGetRequest above.
            /// </summary>
            Task<T> MisaNor.Core.Services.Rest.IRestSyncService<T>.SendNextPageGetRequest(string endpoint, string authorization) {
                var arguments = new object[] { endpoint, authorization };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendNextPageGetRequest", new Type[] { typeof(string), typeof(string) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Version travels third, after endpoint and authorization, as in the public copy.
            /// </summary>
            Task<T> MisaNor.Core.Services.Rest.IRestSyncService<T>.SendNextPageGetRequestWithVersion(string endpoint, string authorization, string version) {
                var arguments = new object[] { endpoint, authorization, version };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendNextPageGetRequestWithVersion", new Type[] { typeof(string), typeof(string), typeof(string) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Cursor travels third; the builder places it where the interface route names it.
            /// </summary>
            Task<T> MisaNor.Core.Services.Rest.IRestSyncService<T>.SendNextPageGetRequestWithCursor(string endpoint, string authorization, string cursor) {
                var arguments = new object[] { endpoint, authorization, cursor };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendNextPageGetRequestWithCursor", new Type[] { typeof(string), typeof(string), typeof(string) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Interface copy of SendGetRequest with the same two-string lookup.
            /// </summary>
            Task<T> MisaNor.Core.Services.Rest.IRestSyncService<T>.SendGetRequest(string endpoint, string authorization) {
                var arguments = new object[] { endpoint, authorization };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendGetRequest", new Type[] { typeof(string), typeof(string) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Four values; their position in the array decides which parameter each fills.
            /// </summary>
            Task<T> MisaNor.Core.Services.Rest.IRestSyncService<T>.SendGetRequestWithMovedFlag(string endpoint, string authorization, string moved, string version) {
                var arguments = new object[] { endpoint, authorization, moved, version };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendGetRequestWithMovedFlag", new Type[] { typeof(string), typeof(string), typeof(string), typeof(string) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// The builder's result is cast to Task&lt;T&gt;; if its runtime type differed, the
            /// cast would throw InvalidCastException.
            /// </summary>
            Task<T> MisaNor.Core.Services.Rest.IRestSyncService<T>.SendPostRequesWithAuthorization(string endpoint, string authorization, T item) {
                var arguments = new object[] { endpoint, authorization, item };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendPostRequesWithAuthorization", new Type[] { typeof(string), typeof(string), typeof(T) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Interface copy returning the raw response message.
            /// </summary>
            Task<HttpResponseMessage> MisaNor.Core.Services.Rest.IRestSyncService<T>.SendPostRequestWithResult(string endpoint, string authorization, T item) {
                var arguments = new object[] { endpoint, authorization, item };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendPostRequestWithResult", new Type[] { typeof(string), typeof(string), typeof(T) });
                return (Task<HttpResponseMessage>)func(Client, arguments);
            }

            /// <summary>
            /// Interface copy with no result value.
            /// </summary>
            Task MisaNor.Core.Services.Rest.IRestSyncService<T>.SendPostRequest(string endpoint, string authorization, T item) {
                var arguments = new object[] { endpoint, authorization, item };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendPostRequest", new Type[] { typeof(string), typeof(string), typeof(T) });
                return (Task)func(Client, arguments);
            }

            /// <summary>
            /// Interface copy of the stream upload; the stream is passed as the third argument.
            /// </summary>
            Task<T> MisaNor.Core.Services.Rest.IRestSyncService<T>.SendMultipartStream(string endpoint, string authorization, System.IO.Stream stream) {
                var arguments = new object[] { endpoint, authorization, stream };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendMultipartStream", new Type[] { typeof(string), typeof(string), typeof(System.IO.Stream) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Interface copy of the dictionary post; the dictionary is passed unchanged as the
            /// third argument.
            /// </summary>
            Task<HttpResponseMessage> MisaNor.Core.Services.Rest.IRestSyncService<T>.SendPostDictionary(string endpoint, string authorization, System.Collections.Generic.Dictionary<string, object> data) {
                var arguments = new object[] { endpoint, authorization, data };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendPostDictionary", new Type[] { typeof(string), typeof(string), typeof(System.Collections.Generic.Dictionary<string, object>) });
                return (Task<HttpResponseMessage>)func(Client, arguments);
            }

            /// <summary>
            /// Interface copy with authorization first and the stream second, matching the
            /// two-entry type list.
            /// </summary>
            Task<HttpResponseMessage> MisaNor.Core.Services.Rest.IRestSyncService<T>.SendLogFiles(string authorization, System.IO.Stream stream) {
                var arguments = new object[] { authorization, stream };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendLogFiles", new Type[] { typeof(string), typeof(System.IO.Stream) });
                return (Task<HttpResponseMessage>)func(Client, arguments);
            }

            /// <summary>
            /// Interface copy returning RestLocation objects regardless of T.
            /// </summary>
            Task<System.Collections.Generic.List<MisaNor.Core.Models.Rest.RestLocation>> MisaNor.Core.Services.Rest.IRestSyncService<T>.CalculateLocations(string authorization, System.Collections.Generic.List<string> locations) {
                var arguments = new object[] { authorization, locations };
                var func = requestBuilder.BuildRestResultFuncForMethod("CalculateLocations", new Type[] { typeof(string), typeof(System.Collections.Generic.List<string>) });
                return (Task<System.Collections.Generic.List<MisaNor.Core.Models.Rest.RestLocation>>)func(Client, arguments);
            }

            /// <summary>
            /// Interface copy of the authorized PUT with a T result.
            /// </summary>
            Task<T> MisaNor.Core.Services.Rest.IRestSyncService<T>.SendPutRequesWithAuthorization(string endpoint, string authorization, T item) {
                var arguments = new object[] { endpoint, authorization, item };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendPutRequesWithAuthorization", new Type[] { typeof(string), typeof(string), typeof(T) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Interface copy of the PUT without a result.
            /// </summary>
            Task MisaNor.Core.Services.Rest.IRestSyncService<T>.SendPutRequest(string endpoint, string authorization, T item) {
                var arguments = new object[] { endpoint, authorization, item };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendPutRequest", new Type[] { typeof(string), typeof(string), typeof(T) });
                return (Task)func(Client, arguments);
            }

            /// <summary>
            /// Interface copy of the DELETE that reads a T from the reply.
            /// </summary>
            Task<T> MisaNor.Core.Services.Rest.IRestSyncService<T>.SendDeleteRequest(string endpoint, string authorization) {
                var arguments = new object[] { endpoint, authorization };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendDeleteRequest", new Type[] { typeof(string), typeof(string) });
                return (Task<T>)func(Client, arguments);
            }

            /// <summary>
            /// Interface copy of the DELETE that returns no value.
            /// </summary>
            Task MisaNor.Core.Services.Rest.IRestSyncService<T>.SendDeleteRequestWithoutResult(string endpoint, string authorization) {
                var arguments = new object[] { endpoint, authorization };
                var func = requestBuilder.BuildRestResultFuncForMethod("SendDeleteRequestWithoutResult", new Type[] { typeof(string), typeof(string) });
                return (Task)func(Client, arguments);
            }

        }
    }
}
