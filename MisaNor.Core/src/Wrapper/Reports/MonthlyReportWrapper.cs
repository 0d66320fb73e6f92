using MisaNor.Core.Commands;
using MisaNor.Core.Models.Reports;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MvvmCross.ViewModels;
using NodaMoney;

namespace MisaNor.Core.Wrapper.Reports
{
    #region using directives

    

    #endregion

    /// <summary>
    /// The month report wrapper that stores the additional information
    /// of the <see cref="MonthlyReport"/> model.
    /// </summary>
    public class MonthlyReportWrapper
    {
        #region properties

        /// <summary>
        /// Gets the object to display the date.
        /// </summary>
        public string DisplayDate => Month.ToString() + " " + Year;

        /// <summary>
        /// Gets the number for the export-order.
        /// </summary>
        public string OrderNumber
        {
            // The number is the year followed by a two-digit month, so March 2024 gives "202403".
            // Only the listed month values get that shape.
            get
            {
                switch (Month)
                {
                    case Month.Januar:
                        return Year + "01";
                    case Month.Februar:
                        return Year + "02";
                    case Month.März:
                        return Year + "03";
                    case Month.April:
                        return Year + "04";
                    case Month.Mai:
                        return Year + "05";
                    case Month.Juni:
                        return Year + "06";
                    case Month.Juli:
                        return Year + "07";
                    case Month.August:
                        return Year + "08";
                    case Month.September:
                        return Year + "09";
                    case Month.Oktober:
                        return Year + "10";
                    case Month.November:
                        return Year + "11";
                    case Month.Dezember:
                        return Year + "12";
                    // A month value outside the listed cases yields "00" with no year, so callers
                    // cannot rely on a fixed length here.
                    default:
                        return "00";
                }
            }
        }

        /// <summary>
        /// Gets or sets the month.
        /// </summary>
        public Month Month { get; set; }

        /// <summary>
        /// Gets or sets the year.
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// Gets or sets the amount of all attached receipts.
        /// </summary>
        public int AmountReceipts { get; set; }

        /// <summary>
        /// Gets or sets the property <see cref="ExpenditureValue"/> in EURO-Money shape.
        /// </summary>
        public Money Expenditure { get; set; }

        /// <summary>
        /// Gets or sets the property <see cref="CateringExpenditureValue"/> in EURO-Money shape.
        /// </summary>
        public Money CateringExpenditure { get; set; }

        /// <summary>
        /// Gets or sets the property <see cref="AdditionalExpenditureValue"/> in EURO-Money shape.
        /// </summary>
        public Money AdditionalExpenditure { get; set; }

        /// <summary>
        /// Gets or sets the property <see cref="CarExpenditureValue"/> in EURO-Money shape.
        /// </summary>
        public Money CarExpenditure { get; set; }

        /// <summary>
        /// Gets or sets the property <see cref="OverNightExpenditureValue"/> in EURO-Money shape.
        /// </summary>
        public Money OverNightExpenditure { get; set; }

        /// <summary>
        /// Gets or sets the property <see cref="User"/> to describe the relation to the report.
        /// </summary>
        public User User { get; set; }


        /// <summary>
        /// Gets or sets the total expenditure value in EURO.
        /// </summary>
        public decimal ExpenditureValue
        {
            // The getter reads the Money backing property, so Expenditure must be set before this
            // is read.
            get => Expenditure.Amount;
            // Setting the decimal always rebuilds the value as euro, whatever currency Expenditure
            // held before.
            set => Expenditure = Money.Euro(value);
        }

        /// <summary>
        /// Gets or sets the total catering expenditure value in EURO.
        /// </summary>
        public decimal CateringExpenditureValue
        {
            // Same pairing as the expenditure value: the decimal view reads and writes the euro
            // Money property.
            get => CateringExpenditure.Amount;
            set => CateringExpenditure = Money.Euro(value);
        }

        /// <summary>
        /// Gets or sets the total additional expenditure value in EURO.
        /// </summary>
        public decimal AdditionalExpenditureValue
        {
            get => AdditionalExpenditure.Amount;
            set => AdditionalExpenditure = Money.Euro(value);
        }

        /// <summary>
        /// Gets or sets the total car expenditure value in EURO.
        /// </summary>
        public decimal CarExpenditureValue
        {
            get => CarExpenditure.Amount;
            set => CarExpenditure = Money.Euro(value);
        }

        /// <summary>
        /// Gets or sets the total over night expenditure value in EURO.
        /// </summary>
        public decimal OverNightExpenditureValue
        {
            // Same pairing as the other values: reading needs the Money property set first, and
            // writing always yields euro.
            get => OverNightExpenditure.Amount;
            set => OverNightExpenditure = Money.Euro(value);
        }

        /// <summary>
        /// Gets or sets the total kilometre-value of all travel reports.
        /// </summary>
        public int TotalKilometres { get; set; }

        /// <summary>
        /// Gets or sets the month report id. <para/>
        /// This value will be set by resolving the sync-status from a
        /// <see cref="GetMonthlyReportsCountCommand"/>-Command.
        /// </summary>
        public int? MonthlyReportId { get; set; }
        #endregion

    }
}
