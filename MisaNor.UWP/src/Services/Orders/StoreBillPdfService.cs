/*
 * Builds the folder path for bill PDFs on the UWP platform, inside the app's local storage folder.
 * It passes all its dependencies unchanged to the shared base service and overrides only the
 * folder lookup.
 */
using System.IO;
using MvvmCross.Plugin.Messenger;
using Prinonor.Common.Sqlite;
using Prinonor.MvvmCross.Plugins.NetworkConnection;
using Windows.Storage;
using MisaNor.Core;
using MisaNor.Core.Services;
using MisaNor.Core.Services.System;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.Users;

namespace MisaNor.UWP.Services.Orders
{
    public class StoreBillPdfService : BillPdfService
    {
        /// <summary>
        /// This is the root of local storage, not the bill subfolder that GetPdfFolderName returns.
        /// </summary>
        public string PdfFolderPath { get => ApplicationData.Current.LocalFolder.Path; }

        public StoreBillPdfService(IDatabaseProvider connectionProvider, IMvxMessenger messenger, INetworkConnection networkConnection, IWebRequestService webRequestService, IUserService userService, IPdfService pdfService) : base(connectionProvider, messenger, networkConnection, webRequestService, userService, pdfService)
        {
        }

        public override string GetPdfFolderName()
        {
            // The bill subfolder name comes from GlobalConstants, giving a path like
            // LocalFolder\<BillPdfFolderName>.
            return Path.Combine(ApplicationData.Current.LocalFolder.Path, GlobalConstants.BillPdfFolderName);
        }
    }
}
