/*
 * Login request body; its two strings serialize under lowercase JSON keys.
 */
using Newtonsoft.Json;

namespace MisaNor.Core.RestWrapper.Login
{
    public class Login
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
