/*
 * Declares fetching bill media by bill id with an optional access token, downloading missing or
 * single media, deleting the PDFs of bills, and downloading all bills with an optional progress
 * command.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using MisaNor.Core.Models.Orders;

namespace MisaNor.Core.Services.Orders
{
    public interface IBillPdfService
    {
        /// <summary>
        /// The method is marked obsolete and its message points to GetBillMedia, which returns one
        /// BillMedia instead of a list.
        /// </summary>
        [global::System.Obsolete("Use GetBillMedia instead!")]
        Task<List<BillMedia>> GetBillMediaeForBill(string id);

        Task<BillMedia> GetBillMedia(string billId, string accessToken = null);
        Task DownloadMissingMediae();
        Task<bool> DownloadBillMedia(BillMedia media);
        string GetPdfFolderName();
        Task DeletePdfs(List<Bill> bills);

        Task DownloadAllBills(ICommand progressCommand = null);
    }
}
