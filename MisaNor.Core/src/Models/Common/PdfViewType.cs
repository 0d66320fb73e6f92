/*
 * Two PDF kinds; Vacation is value 0, so an unset field holds it.
 */
namespace MisaNor.Core.Models.Common
{
    public enum PdfViewType
    {
        Vacation,
        BonusAgreement

    }
}
