/*
 * Builds Refit REST clients that all share one settings object, which serializes JSON with
 * Newtonsoft.Json using camel-cased property names.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Refit;

namespace MisaNor.Core.Services.Rest
{
    public static class RestClientCreationService
    {
        /// <summary>
        /// This is created once and reused by both overloads, so every client gets the same
        /// camelCase JSON contract.
        /// </summary>
        private static readonly RefitSettings refitSettings = new RefitSettings(
            new NewtonsoftJsonContentSerializer(
                new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                }));
        public static T GetRestService<T>(HttpClient httpClient)
        {
            
            return RestService.For<T>(httpClient, refitSettings);
        }

        public static T GetRestService<T>(string hostUrl)
        {
            return RestService.For<T>(hostUrl, refitSettings);
        }
    }
}
