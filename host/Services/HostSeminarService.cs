// The platform's stand-in for 007 StoreSeminarService: seminar and consultant PDFs under <data>/Seminare with
// System.IO instead of the app's local folder; the same uploads to the backend.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core;
using MisaNor.Core.Models.Exceptions;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.RestWrapper.Seminars;
using MisaNor.Core.Services;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.CustomerConditions;
using MisaNor.Core.Services.ExceptionHandling;
using MisaNor.Core.Services.Rest;
using MisaNor.Core.Services.Users;
using MvvmCross;
using Prinonor.Common;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Services;

namespace MisaNor.Host.Services
{
    public class HostSeminarService : SeminarService
    {
        /// <summary>
        /// This key and ConsultantPdfEndpointKey form the last segment of the upload path
        /// seminars/{ExternalId}/{key}.
        /// </summary>
        public const string SeminarPdfEndpointKey = "seminarpdf";

        public const string ConsultantPdfEndpointKey = "consultantpdf";

        private readonly string _dataFolder;

        public HostSeminarService(string dataFolder, IDatabaseConnectionService connectionProvider, ICustomerConditionService customerConditionService, IArticleService articleService, IUserService userService, IPdfService pdfService)
            : base(connectionProvider, customerConditionService, articleService, userService, pdfService)
        {
            _dataFolder = dataFolder;
        }

        public override Task DeleteLocalPdf(OrderSeminar orderSeminar)
        {
            // A file is deleted only for a part the order contains; a missing file throws and stops
            // the remaining deletion, as on UWP.
            if (orderSeminar.ShoppingCartItemConsultantUse != null && orderSeminar.ShoppingCartItemConsultantUse.Any())
            {
                File.Delete(GetExistingFile(orderSeminar, Consultant));
            }

            if (orderSeminar.ShoppingCartItemSeminar != null && orderSeminar.ShoppingCartItemSeminar.Any())
            {
                File.Delete(GetExistingFile(orderSeminar, Seminar));
            }

            return Task.CompletedTask;
        }

        public override async Task<OrderSeminar> SendSeminarPdf(SeminarOrderWrapper seminar, OrderSeminar order)
        {
            var seminarPdf = seminar.SeminarOrderEntries?.Any() ?? false;
            var consultantPdf = seminar.ConsultantOrderEntries?.Any() ?? false;
            var accessToken = $"Accesstoken token=\"{await UserService.GetAccessToken()}\"";

            if (seminarPdf && !order.SeminarPdfSend)
            {
                // The flag is set only after the upload returns without throwing.
                await SendPdf(order, Seminar, $"seminars/{seminar.ExternalId}/{SeminarPdfEndpointKey}", accessToken);
                order.SeminarPdfSend = true;
            }
            else
                Logger.Info(
                    $"SeminarId={order.Id}::Entweder kein Seminar oder wurde schon gesendet! seminarPdf={seminarPdf}; order.SeminarPdfSend={order.SeminarPdfSend}",
                    member: nameof(SendSeminarPdf));

            if (consultantPdf && !order.ConsultantPdfSend)
            {
                await SendPdf(order, Consultant, $"seminars/{seminar.ExternalId}/{ConsultantPdfEndpointKey}", accessToken);
                order.ConsultantPdfSend = true;
            }
            else
                Logger.Info(
                    $"SeminarId={order.Id}::Entweder kein Facharbeitereinsatz oder wurde schon gesendet! consultantPdf={consultantPdf}; order.ConsultantPdfSend={order.ConsultantPdfSend}",
                    member: nameof(SendSeminarPdf));

            // The caller has to persist the changed flags, or the PDFs will be sent again next time.
            return order;
        }

        private async Task SendPdf(OrderSeminar order, string type, string endpoint, string accessToken)
        {
            SimpleContracts.RequiresNotNull(order, nameof(order));
            SimpleContracts.RequiresNotNull(endpoint, nameof(endpoint));
            SimpleContracts.RequiresNotNull(accessToken, nameof(accessToken));

            var uri = $"{GlobalConstants.BaseUrl}/{GlobalConstants.IndexName}";
            var restService = RestClientCreationService.GetRestService<IRestSyncService<SeminarOrderWrapper>>(uri);

            using (var stream = File.OpenRead(GetExistingFile(order, type)))
            {
                try
                {
                    await restService.SendMultipartStream(endpoint, accessToken, stream);
                }
                catch (Exception exception)
                {
                    Logger.Error(exception.Message, member: nameof(SendPdf));
                    Logger.Error(exception.StackTrace, member: nameof(SendPdf));

                    // Reported with the creating user, then rethrown so the PDF is not marked as sent.
                    await Mvx.IoCProvider.Resolve<IExceptionService>().HandleException(new HandledException(order.CreatingUserId, exception));
                    throw;
                }
            }
        }

        /// <summary>
        /// The stored PDF of that part in the seminar folder (created when missing); throws when the file is absent.
        /// </summary>
        private string GetExistingFile(OrderSeminar order, string type)
        {
            var folder = Path.Combine(_dataFolder, GlobalConstants.SeminarFolderName);
            Directory.CreateDirectory(folder);

            var filename = GetFilename(order, type);
            var file = Path.Combine(folder, filename);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException($"File[{filename}] not found");
            }

            return file;
        }
    }
}
