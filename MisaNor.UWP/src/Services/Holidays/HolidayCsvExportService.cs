/*
 * Exports one month's holiday requests as a CSV file. It checks connectivity, downloads the export
 * from the server using the current user's access token, then lets the user choose a save location
 * and writes the downloaded bytes there. The download finishes before the save picker opens. Each
 * handled outcome (offline, cancelled, completed or not completed) is reported through an alert.
 */
using MisaNor.Core;
using MisaNor.Core.Services.Holidays;
using MisaNor.Core.Services.Users;
using MisaNor.Core.ViewModels.Holidays.Models;
using Prinonor.Common.Net.Http;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using Prinonor.MvvmCross.Plugins.Popup;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Provider;

namespace MisaNor.UWP.Services.Holidays
{
    public class HolidayCsvExportService : IHolidayCsvExportService
    {
        private readonly INetworkConnection _networkConnection;
        private readonly IPopupCreator _popupCreator;
        private readonly IUserService _userService;

        public HolidayCsvExportService(INetworkConnection networkConnection, IPopupCreator popupCreator, IUserService userService)
        {
            _networkConnection = networkConnection;
            _popupCreator = popupCreator;
            _userService = userService;
        }

        public async Task DownloadAndSavePdf(MonthAndYearForCsvExport monthAndYear)
        {
            // The offline check runs first, so no request is sent and no picker opens without a
            // connection.
            if (!_networkConnection.IsConnectedToNetwork())
            {
                _popupCreator.Alert("Fehler", "Der Export funktioniert nicht im Offline-Modus! Überprüfen Sie ihre Internetverbindung und versuchen Sie es nochmal");
                return;
            }

            var stream = await DownloadCSVStream(monthAndYear);
            await SaveStreamToFile(stream, monthAndYear);
        }

        private async Task SaveStreamToFile(Stream stream, MonthAndYearForCsvExport monthAndYear)
        {
            var savePicker = new FileSavePicker
            {
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary
            };

            savePicker.FileTypeChoices.Add("Plain Text", new List<string> { ".csv" });
            var date = DateTimeOffset.Now.LocalDateTime;
            // Day and month are not zero-padded. For example, day 5 of month 6 produces "_5_6_"
            // before the requested month and year are appended.
            savePicker.SuggestedFileName = $"Urlaubsexport_{date.Day}_{date.Month}_{date.Year}_für_{monthAndYear.Month}_{monthAndYear.Year}";
            StorageFile file = await savePicker.PickSaveFileAsync();

            // A null file means the user dismissed the picker without choosing a location.
            if (file != null)
            { 
                // Deferring updates keeps other apps from updating the file until
                // CompleteUpdatesAsync runs, and its status decides which alert is shown.
                CachedFileManager.DeferUpdates(file);
                // The whole response is buffered in memory so it can be written with a single
                // WriteBytesAsync call.
                MemoryStream ms = new MemoryStream();
                await stream.CopyToAsync(ms);
                await FileIO.WriteBytesAsync(file, ms.ToArray());
                var updateStatus = await CachedFileManager.CompleteUpdatesAsync(file);
                if (updateStatus == FileUpdateStatus.Complete)
                    _popupCreator.Alert("Erfolg", "Urlaubsanträge erfolgreich exportiert!");

                else
                    _popupCreator.Alert("Fehler", "Urlaubsanträge konnten nicht exportiert!");
            }
            else
            {
                _popupCreator.Alert(string.Empty, "Export wurde abgebrochen");
            }
        }

        private async Task<Stream> DownloadCSVStream(MonthAndYearForCsvExport monthAndYear)
        {
            var httpClient = HttpClientProvider.DefaultProvider.Client;
            var baseUrl = GlobalConstants.BaseUrl;
            
            var accessToken = await _userService.GetAccessToken();
            var parameterString = $"export?month={monthAndYear.Month}&year={monthAndYear.Year}&access_token={accessToken}";
            // The request URL is the base URL, then the fixed vacations path, then the export
            // query with month, year and access token.
            Uri url = new Uri(baseUrl + "/index.php/vacations/web/" + parameterString);

            return await httpClient.GetStreamAsync(url);
        }

        /// <summary>
        /// Export is allowed for sales managers and for users whose district id begins with "Z".
        /// </summary>
        public bool CanExportData() => _userService.CurrentUser.IsSalesManager || _userService.CurrentUser.DistrictId.StartsWith("Z");
    }
}
