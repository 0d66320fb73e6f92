/*
 * Expense receipt stored in SQLite and serialized through `IdocJsonConverter`. Gasoline litres are
 * exchanged as text in `additional_info`. The amount is a euro `Money` carried by a decimal
 * column. Both dates are cut to local calendar days. The receipt type is linked by its rkart code,
 * and the currency is always reported as "Euro".
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using Newtonsoft.Json;
using NodaMoney;
using System;
using System.Globalization;
using SQLite;
using SQLiteNetExtensions.Attributes;
using MisaNor.Core.Models.Users;

namespace MisaNor.Core.Models.Reports
{
    [Table("receipts")]
    [JsonConverter(typeof(IdocJsonConverter))]
    public class Receipt
    {
        private DateTime _receiptDate;
        private DateTime _date;

        [PrimaryKey]
        [AutoIncrement]
        public int? Id { get; set; }

        public double GasolineLiters { get; set; } = 0;
        [Ignore]
        [IdocProperty("additional_info")]
        public string AdditionalInfo
        {
            // Formats with two decimals in the current culture. For example, 12.5 becomes "12.50"
            // under English and "12,50" under German.
            get => GasolineLiters.ToString("N2", CultureInfo.CurrentCulture);

            set
            {
                double x;
                // English parsing is tried first, then the current culture. For example, "12.5"
                // parses under English. "12,5" fails under English, because comma separators are
                // not allowed, and then parses as 12.5 under German. Only a decimal point is
                // allowed, so a sign or surrounding spaces fail. If both attempts fail, the
                // previous litres are kept.
                if (
                    double.TryParse(value, NumberStyles.AllowDecimalPoint, new CultureInfo("en"), out x) ||
                    double.TryParse(value, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out x))
                {
                    GasolineLiters = x;
                }
            }
        }

        /// <summary>
        /// Not a column. It is stored through `MoneyValueAmount`, whose setter always creates euro.
        /// </summary>
        [Ignore]
        public Money MoneyValue { get; set; }
        [IdocProperty("amount")]
        public decimal MoneyValueAmount
        {
            get => MoneyValue.Amount;
            set
            {
                MoneyValue = Money.Euro(value);
            }
        }

        /// <summary>
        /// Sent with a time and offset pattern, but the value is always local midnight because the
        /// setter drops the time.
        /// </summary>
        [IdocProperty("date", false, null, null, "yyyy-MM-ddTHH:mm:ssK")]
        public DateTime ReceiptDate
        {
            get
            {
                return _receiptDate.Date;
            }
            set
            {
                _receiptDate = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _receiptDate = _receiptDate.Date;
            }
        }
        /// <summary>
        /// A second date-only field, normalized in the same way as `ReceiptDate` but with no IDOC
        /// name.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return _date.Date;
            }
            set
            {
                _date = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _date = _date.Date;
            }
        }

        [ForeignKey(typeof(User))]
        public string UserId { get; set; }

        [ManyToOne]
        public User User { get; set; }

        [ForeignKey(typeof(ReceiptType))]
        [IdocProperty("rkart")]
        public string ReceiptTypeId { get; set; }

        [OneToOne]
        public ReceiptType ReceiptType { get; set; }

        /// <summary>
        /// A constant with no setter and no column, which matches the euro amounts built by
        /// `MoneyValueAmount`.
        /// </summary>
        [Ignore]
        [IdocProperty("currency")]
        public string Currency
        {
            get
            {
                return "Euro";
            }
        }
    }
}
