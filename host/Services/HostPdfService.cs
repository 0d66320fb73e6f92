// The platform's stand-in for 007 StorePdfService: a backend PDF is fetched with the access token and saved as
// <data>/<folders>/<filename> with System.IO instead of under the app's local folder, and deleted from there. Making a
// PDF is pdftron's rendering and is not rebuilt: CreatePdf writes a placeholder where StorePdfService writes the PDF
// (<data>/<folders>/<root.Filename>, for bonus agreements <data>/Documents/<folders>/… for the Documents library),
// holding the texts of the tree one per line, and returns its path. Showing and signing PDFs stays with the views.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MisaNor.Core.Exceptions;
using MisaNor.Core.Models.PdfTree;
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

        public new Task<string> CreatePdf(PdfTreeRoot root, string foldername)
        {
            return CreatePdf(root, new List<string> { foldername });
        }

        public new Task<string> CreatePdf(PdfTreeRoot root, List<string> folders)
        {
            return WritePlaceholder(root, new[] { _dataFolder }.Concat(folders));
        }

        public new Task<string> CreatePdfForBonusAgreement(PdfTreeRoot root, List<string> folders)
        {
            return WritePlaceholder(root, new[] { _dataFolder, "Documents" }.Concat(folders));
        }

        /// <summary>
        /// An existing file is opened and written over, as OpenIfExists there; the path is returned.
        /// </summary>
        private static async Task<string> WritePlaceholder(PdfTreeRoot root, IEnumerable<string> folders)
        {
            var folder = Path.Combine(folders.ToArray());
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, root.Filename);
            await File.WriteAllLinesAsync(file, Texts(root));
            return file;
        }

        private static IEnumerable<string> Texts(IPdfTreeMember member) => member switch
        {
            PdfTreeText text => new[] { text.Text },
            PdfTreeRoot root => root.Children.SelectMany(Texts),
            PdfTreeTable table => Enumerable.Range(0, table.Rows).SelectMany(row => Enumerable.Range(0, table.Columns).SelectMany(col => Texts(table.GetChild(row, col)))),
            PdfTreeColumn column => Texts(column.Content),
            _ => Enumerable.Empty<string>()
        };

        public new Task<bool> DeletePdf(string filename, string folder)
        {
            return DeletePdf(filename, new List<string> { folder });
        }

        /// <summary>
        /// As on UWP: true only when the file existed and was deleted.
        /// </summary>
        public new Task<bool> DeletePdf(string filename, List<string> folders)
        {
            var file = Path.Combine(new[] { _dataFolder }.Concat(folders).Append(filename).ToArray());
            if (!File.Exists(file))
            {
                return Task.FromResult(false);
            }

            File.Delete(file);
            return Task.FromResult(true);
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
        /// As on UWP: true once the file was saved; false when the status was an error (unless
        /// throwsHttpException), without network or after another error.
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
                        return false;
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
