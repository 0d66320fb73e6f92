/*
 * Holds a bonus agreement for a customer. It is stored in the bonus_agreement table, gives the
 * agreement data explicit JSON names, and carries sync fields. CreateNewRequest builds a fresh
 * record marked Inserted. The [Ignore] paging fields exist only in memory and are never written to
 * the table.
 */
using System;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Synchronization;
using Newtonsoft.Json;
using SQLite;

namespace MisaNor.Core.Models.BonusAgreements
{
    [Table("bonus_agreement")]
    [Endpoint("bonusagreements"), Name("Bonusvereinbarung")]
    public class BonusAgreementRequest : ISynchronizable, IPaginable
    {
        /// <summary>
        /// This is a local key only: it is null until SQLite assigns it on insert, and it is kept
        /// out of JSON.
        /// </summary>
        [PrimaryKey, AutoIncrement, JsonIgnore]
        public int? Id { get; set; }

        [Ignore]
        public int TotalNumber { get; set; }

        [Ignore]
        public string NextPage { get; set; }

        [Ignore]
        public string PrevPage { get; set; }

        [Ignore]
        public int? PageNumber { get; set; }

        [Ignore]
        public int? NumPages { get; set; }

        [Ignore]
        public int? ResultCount { get; set; }

        [Ignore]
        public int? PageCount { get; set; }

        [Ignore]
        public int? TotalPages { get; set; }

        [Ignore]
        public int? ResultPages { get; set; }

        public string DocNum { get; set; }
        public string Cursor { get; set; }
        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }
        [JsonIgnore]
        public string Filename { get; set; }

        [JsonIgnore]
        public bool IsCurrent { get; set; }

        [JsonProperty("annualSales")]
        public decimal AnnualSales { get; set; }

        [JsonProperty("percentage")]
        public decimal Percentage { get; set; }

        [JsonProperty("agreementDate")]
        public DateTime AgreementDate { get; set; }

        /// <summary>
        /// Sent under the JSON name customerNumber, although the property is called CustomerId.
        /// </summary>
        [JsonProperty("customerNumber")]
        public string CustomerId { get; set; }

        [JsonIgnore]
        public bool PdfUploaded { get; set; }

        /// <summary>
        /// Id is left null and PdfUploaded false. AgreementDate is the current UTC time, so two
        /// calls with the same inputs differ only in that time.
        /// </summary>
        public static BonusAgreementRequest CreateNewRequest(string customer, decimal annualSales, decimal percentage, string filename)
        {
            return new BonusAgreementRequest
            {
                CustomerId = customer,
                AnnualSales = annualSales,
                Percentage = percentage,
                AgreementDate = DateTime.UtcNow,
                Filename = filename,
                SyncStatus = SynchronizationStatus.Inserted
            };
        }
    }
}
