/*
 * Uploads one file from the app's local storage to a REST endpoint as a multipart form post,
 * authenticated with the current user's access token. It finds the file, gets the token, builds
 * the URL from global constants and the endpoint, and sends the file as an octet-stream part. Any
 * failure, including a missing file or token, is logged and returns false rather than throwing.
 */
using MisaNor.Core;
using MisaNor.Core.Services.Rest;
using MisaNor.Core.Services.System;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Windows.Storage;

namespace MisaNor.UWP.Services.Rest
{
    public class UploadService : IUploadService
    {
        private readonly IUserService _userService;
        private readonly ISystemService _systemService;

        public UploadService(IUserService userService, ISystemService systemService)
        {
            _userService = userService;
            _systemService = systemService;
        }
        public async Task<bool> UploadFile(string filename, string relativePath, string endpoint)
        {
            try
            {
                StorageFolder folder = ApplicationData.Current.LocalFolder;
                // The lookup key joins relativePath and filename with a backslash; for example
                // "Bills" and "a.pdf" give "Bills\a.pdf". A missing file throws, which the catch
                // turns into false.
                var file = await folder.GetFileAsync($"{relativePath}\\{filename}");
                var accessToken = await _userService.GetAccessToken();
                // An empty or whitespace token throws into the catch below, so the call logs the
                // message and returns false.
                if (string.IsNullOrWhiteSpace(accessToken))
                    throw new Exception("Der AccessToken ist nicht definiert.");
                // The quoted token becomes the parameter of the custom "Accesstoken" authorization
                // scheme set on the client.
                var accessTokenForHeader = $"token=\"{accessToken}\"";

                var url = $"{GlobalConstants.BaseUrl}/{GlobalConstants.IndexName}/{endpoint}";
                // The same fixed boundary is passed to the multipart content and written into the
                // replacement Content-Type header, so the two must match.
                var boundary = "12345";

                // The stream has to stay open until PostAsync finishes, because StreamContent
                // reads the file body from it while sending.
                using (var memoryStream = (await file.OpenStreamForReadAsync()))
                {
                    HttpContent content = new StreamContent(memoryStream);

                    using (HttpClient httpClient = new HttpClient())
                    {
                        //initialise Content type
                        using (MultipartFormDataContent formDataContent = new MultipartFormDataContent(boundary))
                        {
                            //Add the file
                            content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                            {
                                Name = "\"file\"",
                                FileName = "\"" + filename + "\""
                            };

                            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                            // This replaces the default multipart Content-Type header, which
                            // quotes the boundary, with one that carries the boundary unquoted.
                            formDataContent.Headers.Remove("Content-Type");
                            formDataContent.Headers.TryAddWithoutValidation("Content-Type", $"multipart/form-data; boundary={boundary}");
                            formDataContent.Add(content);

                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Accesstoken", accessTokenForHeader);
                            httpClient.Timeout = new TimeSpan(0, 2, 0);
                            var response = await httpClient.PostAsync(new Uri(url), formDataContent);
                            // Only 2xx responses count as success; any other status returns false
                            // without throwing.
                            return response.IsSuccessStatusCode;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Both the message and the stack trace are logged, and control then falls through
                // to return false.
                Logger.Log(ex.Message);
                Logger.Log(ex.StackTrace);
            }
            return false;
        }
    }
}
