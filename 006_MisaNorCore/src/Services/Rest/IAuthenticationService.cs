using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Prinonor.MvvmCross.Plugins.Network;
using MisaNor.Core.Models.Merchandise;
using MisaNor.Core.Services.Rest;
using Refit;

namespace MisaNor.Core.Services.Rest
{
    /// <summary>
    /// Refit sends this fixed User-Agent header with every login and logout request made through
    /// this interface.
    /// </summary>
    [Headers("User-Agent: MisaNor, UserAgent X")]
    public interface IAuthenticationService
    {
        /// <summary>
        /// The login object is sent as a URL-encoded form body, and the response is deserialized
        /// into an access token.
        /// </summary>
        [Post("/login")]
        Task<MisaNor.Core.Models.Users.AccessToken> Login([Body(BodySerializationMethod.UrlEncoded)]MisaNor.Core.RestWrapper.Login.Login login);

        /// <summary>
        /// The logout response body is returned as a raw string and not deserialized.
        /// </summary>
        [Post("/logout")]
        Task<string> Logout();
    }
}
