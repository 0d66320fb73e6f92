/*
 * Declares a Refit HTTP client. Login posts the Login object as the body to /auth/login and
 * returns an AccessToken. Logout posts to /auth/logout and returns the response as a string.
 */
using MisaNor.Core.Models.Users;
using MisaNor.Core.RestWrapper.Login;
using Refit;
using System.Threading.Tasks;

namespace MisaNor.Core.Services.Rest
{
    public interface IAuthenticationService
    {
        [Post("/auth/login")]
        Task<AccessToken> Login([Body]Login login);

        [Post("/auth/logout")]
        Task<string> Logout();
    }
}
