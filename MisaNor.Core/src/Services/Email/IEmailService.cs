/*
 * Declares sending a bonus agreement mail for a customer id and a file name.
 */
using System.Threading.Tasks;
using MisaNor.Core.Models.Orders;

namespace MisaNor.Core.Services.Email
{
    public interface IEmailService
    {
        Task SendBonusAgreementMail(string customerId, string filename);
    }
}
