// The platform's stand-in for 007 StoreBillPdfService: bill PDFs in the data folder instead of the app's local folder.
using System.IO;
using MisaNor.Core;
using MisaNor.Core.Services;
using MisaNor.Core.Services.Orders;
using MisaNor.Core.Services.System;
using MisaNor.Core.Services.Users;
using MvvmCross.Plugin.Messenger;
using Prinonor.Common.Sqlite;
using Prinonor.MvvmCross.Plugins.NetworkConnection;

namespace MisaNor.Host.Services
{
    /// <summary>
    /// Bill PDFs go in a folder inside the data folder. Every other dependency is passed to the
    /// base service unchanged.
    /// </summary>
    public class HostBillPdfService : BillPdfService
    {
        private readonly string _dataFolder;

        public HostBillPdfService(string dataFolder, IDatabaseProvider connectionProvider, IMvxMessenger messenger, INetworkConnection networkConnection, IWebRequestService webRequestService, IUserService userService, IPdfService pdfService) : base(connectionProvider, messenger, networkConnection, webRequestService, userService, pdfService)
        {
            _dataFolder = dataFolder;
        }

        /// <summary>
        /// The full path is returned and nothing is created here. For example, the data folder
        /// "/home/u/.misanor" gives that folder combined with BillPdfFolderName.
        /// </summary>
        public override string GetPdfFolderName()
        {
            return Path.Combine(_dataFolder, GlobalConstants.BillPdfFolderName);
        }
    }
}
