using MisaNor.Core.Models.PdfTree;
using MisaNor.Core.Models.Users;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace MisaNor.Core.Services
{
    /// <summary>
    /// Each overload pair takes either one folder name or a list of nested folders under
    /// application data.
    /// </summary>
    public interface IPdfService
    {
        /// <summary>
        /// Creates the PDF document and time signature
        /// </summary>
        /// <param name="root">The PdfRoot Element to be created.</param>
        /// <param name="foldername">The name of the folder to be created in application data</param>
        /// <returns>Returns the filename where the pdf will be saved</returns>
        Task<string> CreatePdf(PdfTreeRoot root, string foldername);

        /// <summary>
        /// Creates the PDF inside a folder with the given partial paths and time signature
        /// </summary>
        /// <param name="root">The PdfRoot Element to be created.</param>
        /// <param name="folders">The folders to be created in application data</param>
        /// <returns>Returns the filename where the pdf will be saved</returns>
        Task<string> CreatePdf(PdfTreeRoot root, List<string> folders);

        /// <summary>
        /// Takes the same inputs as CreatePdf(root, folders) but is a separate operation for bonus
        /// agreements.
        /// </summary>
        Task<string> CreatePdfForBonusAgreement(PdfTreeRoot root, List<string> folders);

        /// <summary>
        /// downloads a PDF document at the specified endpoint and saves it to a file.
        /// </summary>
        /// <param name="endpoint">The URL suffix to be appended after the APIs base URL.</param>
        /// <param name="filename">The full path and name of the file you want to save.</param>
        /// <param name="folder">the parent folder in the application path.</param>
        /// <param name="throwsHttpException">It specifies whether exceptions are thrown for unsuccessful responses.</param>
        /// <returns>true if download operation was successful, otherwise false</returns>
        Task<bool> DownloadPdf(string endpoint, string filename, string folder, bool throwsHttpException = false);

        /// <summary>
        /// downloads a PDF document at the specified endpoint and saves it to a file.
        /// </summary>
        /// <param name="endpoint">The URL suffix to be appended after the APIs base URL.</param>
        /// <param name="filename">The full path and name of the file you want to save.</param>
        /// <param name="folders">The folders to be created in application data</param>
        /// <param name="throwsHttpException">It specifies whether exceptions are thrown for unsuccessful responses.</param>
        /// <returns>true if download operation was successful, otherwise false</returns>
        Task<bool> DownloadPdf(string endpoint, string filename, List<string> folders, bool throwsHttpException = false);

        /// <summary>
        /// downloads a PDF document at the specified uri and saves it to a file.
        /// </summary>
        /// <param name="uri">The absolute URI you wish to send the GET request to</param>
        /// <param name="filename">The full path and name of the file you want to save.</param>
        /// <param name="folder">the parent folder in the application path.</param>
        /// <param name="throwsHttpException">It specifies whether exceptions are thrown for unsuccessful responses.</param>
        /// <returns>true if download operation was successful, otherwise false</returns>
        Task<bool> DownloadPdf(Uri uri, string filename, string folder, bool throwsHttpException = false);

        /// <summary>
        /// downloads a PDF document at the specified uri and saves it to a file.
        /// </summary>
        /// <param name="uri">The absolute URI you wish to send the GET request to</param>
        /// <param name="filename">The full path and name of the file you want to save.</param>
        /// <param name="folders">The folders to be created in application data</param>
        /// <param name="throwsHttpException">It specifies whether exceptions are thrown for unsuccessful responses.</param>
        /// <returns>true if download operation was successful, otherwise false</returns>
        Task<bool> DownloadPdf(Uri uri, string filename, List<string> folders, bool throwsHttpException = false);

        /// <summary>
        /// Deletes a local PDF.
        /// </summary>
        /// <param name="filename">The file name of the pdf you want to delete</param>
        /// <param name="folder">The folder in which the pdf is saved.</param>
        /// <returns>True if delete operation was successful, otherwise false</returns>
        Task<bool> DeletePdf(string filename, string folder);

        /// <summary>
        /// Deletes a local PDF.
        /// </summary>
        /// <param name="filename">The file name of the pdf you want to delete</param>
        /// <param name="folders">the folders in which the pdf is saved.</param>
        /// <returns>True if delete operation was successful, otherwise false</returns>
        Task<bool> DeletePdf(string filename, List<string> folders);
    }
}
