// The platform's stand-in for the downloads of 007 StorePdfService: a backend PDF is fetched with the access token and
// saved as <data>/<folders>/<filename> with System.IO instead of under the app's local folder. Making and showing PDFs
// is pdftron's and stays with WindowsOnlyServices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MisaNor.Core.Exceptions;
using MisaNor.Core.Services;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using static MisaNor.Core.GlobalConstants;

namespace MisaNor.Host.Services
{
    public class HostPdfService : WindowsOnlyServices, IPdfService
    {
        private static readonly HttpClient Client = new HttpClient();

        private readonly string _dataFolder;
        private readonly IUserService _userService;
        private readonly INetworkConnection _networkConnection;

        public HostPdfService(string dataFolder, IUserService userService, INetworkConnection networkConnection)
        {
            _dataFolder = dataFolder;
            _userService = userService;
            _networkConnection = networkConnection;
        }

        public new Task<bool> DownloadPdf(string endpoint, string filename, string folder, bool throwsHttpException = false)
        {
            return DownloadPdf(endpoint, filename, new List<string> { folder }, throwsHttpException);
        }

        public new Task<bool> DownloadPdf(string endpoint, string filename, List<string> folders, bool throwsHttpException = false)
        {
            if (!endpoint.Contains(IndexName))
            {
                endpoint = $"{IndexName}/{endpoint}";
            }

            return DownloadPdf(new Uri($"{BaseUrl}/{endpoint}"), filename, folders, throwsHttpException);
        }

        public new Task<bool> DownloadPdf(Uri uri, string filename, string folder, bool throwsHttpException = false)
        {
            return DownloadPdf(uri, filename, new List<string> { folder }, throwsHttpException);
        }

        /// <summary>
        /// As on UWP: true once a request was sent, also when its status was an error and nothing
        /// was saved (unless throwsHttpException); false without network or after another error.
        /// </summary>
        public new async Task<bool> DownloadPdf(Uri uri, string filename, List<string> folders, bool throwsHttpException = false)
        {
            try
            {
                var accessToken = await _userService.GetAccessToken();
                if (string.IsNullOrWhiteSpace(accessToken))
                    throw new Exception("Der AccessToken ist nicht definiert.");

                if (_networkConnection.IsConnectedToNetwork())
                {
                    using var request = new HttpRequestMessage(HttpMethod.Get, uri);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Accesstoken", $"token=\"{accessToken}\"");
                    using var response = await Client.SendAsync(request);
                    try
                    {
                        response.EnsureSuccessStatusCode();
                        var folder = Path.Combine(new[] { _dataFolder }.Concat(folders).ToArray());
                        Directory.CreateDirectory(folder);
                        await File.WriteAllBytesAsync(Path.Combine(folder, filename), await response.Content.ReadAsByteArrayAsync());
                    }
                    catch (HttpRequestException exception) when (throwsHttpException)
                    {
                        throw new PdfDownloadException(response.StatusCode, exception);
                    }
                    catch (HttpRequestException exception)
                    {
                        Logger.Log(exception.Message, Severity.Warning);
                    }

                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.Log(exception.Message, Severity.Error);
                if (throwsHttpException)
                {
                    throw;
                }
            }

            return false;
        }
    }
}
