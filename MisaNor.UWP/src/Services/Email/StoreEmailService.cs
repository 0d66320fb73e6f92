/*
 * Prepares a German-language bonus agreement email for a customer and opens it in the system mail
 * composer for the user to review and send. It looks up the customer and the current user's bonus
 * year. It addresses the mail to the customer, with the user in copy. It attaches a named file
 * from the bonus agreements folder in the documents library.
 */
using MisaNor.Core;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Customers;
using MisaNor.Core.Services.Database;
using MisaNor.Core.Services.Email;
using MisaNor.Core.Services.Users;
using MisaNor.UWP.Services.Database;
using System;
using System.Net.Mail;
using System.Threading.Tasks;
using Windows.ApplicationModel.Email;
using Windows.Storage;
using Windows.Storage.Streams;

namespace MisaNor.UWP.Services.Email
{
    public class StoreEmailService : IEmailService
    {
        #region Fields
        private readonly IUserService _userService;
        private readonly ICustomerService _customerService;
        #endregion

        #region CTOR
        /// <summary>
        /// Both services are injected here and used only by SendBonusAgreementMail.
        /// </summary>
        public StoreEmailService(IUserService userService, ICustomerService customerService)
        {
            _userService = userService;
            _customerService = customerService;
        }
        #endregion

        public async Task SendBonusAgreementMail(string customerId, string filename)
        {
            var customer = await _customerService.GetCustomerById(customerId);

            var currentUser = _userService.CurrentUser;
            // The bonus year from the user service appears in both the subject and the body.
            var currentYear = await _userService.GetActualYear(ActYearType.Bonus);

            var body = $"Sehr geehrte Geschäftspartnerin,\nsehr geehrter Geschäftspartner,\n\n" +
                   $"unser für Sie zuständige Verkaufsberater, {currentUser.Name}, hat gemeinsam mit Ihnen eine Bonusvereinbarung für {currentYear} getroffen. Diese übermitteln wir Ihnen beigefügt für Ihre Unterlagen.\n\n" +
                   $"Sollten Sie Rückfragen haben, steht Ihnen {currentUser.Name} jederzeit gerne zur Verfügung.\n\n" +
                   $"Wir freuen uns auf eine weiterhin partnerschaftliche sowie erfolgreiche Zusammenarbeit.\n\n" +
                   $"Mit freundlichen Grüßen,\n{currentUser.Name}";

            var message = new EmailMessage();
            // The customer receives the mail, and the signed-in user gets a copy at their own
            // address.
            message.To.Add(new EmailRecipient(customer.Address.EMail));
            message.CC.Add(new EmailRecipient(currentUser.Address.EMail));
            message.Subject = $"Bonusvereinbarung {currentYear}";
            message.Body = body;

            var localFolder = KnownFolders.DocumentsLibrary;
            // The file must sit in this subfolder of the documents library, under the name passed
            // in as filename.
            localFolder = await localFolder.GetFolderAsync(GlobalConstants.BonusAgreementsFolderName);

            var storageFile = await localFolder.GetFileAsync(filename);
            if(storageFile != null)
            {
                // The attachment holds a reference to the file rather than its contents, so the
                // file is opened when the composer reads it.
                var stream = RandomAccessStreamReference.CreateFromFile(storageFile);
                var attachment = new EmailAttachment(storageFile.Name, stream);
                message.Attachments.Add(attachment);
            }

            // The method completes once the compose window is shown; it does not send the mail, so
            // delivery depends on the user.
            await EmailManager.ShowComposeNewEmailAsync(message);
        }
    }
}
