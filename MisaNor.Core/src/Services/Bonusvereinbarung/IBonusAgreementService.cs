/*
 * Declares the bonus agreement service. It creates a bonus agreement PDF for a customer and sends
 * it, adds and updates agreement requests, and lists a customer's agreements either as requests or
 * as templates. It also reports the file name and PDF folder name it uses and whether a request's
 * file exists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MisaNor.Core.Models.BonusAgreements;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Wrapper.BonusAgreement;

namespace MisaNor.Core.Services.Bonusvereinbarung
{
    public interface IBonusAgreementService
    {
        Task<string> CreateBonusAgreementPdf(Customer customer);
      
        string GetFileName();
        
        Task<bool> SendPdf(BonusAgreementRequest request);
     
        Task UpdateBonusAgreement(BonusAgreementRequest bonus);
 
        Task AddBonusAgreement(BonusAgreementRequest bonus);
     
        Task<List<BonusAgreementRequest>> GetBonusAgreement(string customerId);

        
        Task<List<BonusAgreementTemplate>> GetBonusAgreementAsTemplate(string customerId);
    
        Task<bool> CheckIfFileExit(BonusAgreementRequest bonus);
 
        string GetPdfFolderName();
    }
}
