/*
 * Per-district user settings stored in SQLite and exchanged with the backend as JSON, and the
 * endpoint attribute names a PUT to usersettings. Members carry two independent sets of
 * attributes: JsonIgnore keeps local preferences such as route option, automatic login and the
 * sync fields out of the JSON, while SQLite Ignore keeps the payment and valuta lists, the
 * mileages and the year strings out of the table, so those exist only in JSON.
 */
using System.Collections.Generic;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Tours;
using Prinonor.Common.MvvmCross.Converters;
using SQLite;
using Newtonsoft.Json;

namespace MisaNor.Core.Models.Users
{
	[Table("usersettings")]
	[Endpoint(HttpMethod.Put, "usersettings")]
	[Name("Benutzereinstellung")]
	public class UserSettings : ISynchronizable
	{
		/// <summary>
		/// District is both the table's primary key and the district JSON field, so each district
		/// has one settings row.
		/// </summary>
		[PrimaryKey]
		[JsonProperty("district")]
		public string District { get; set; }

		[JsonProperty("temp_customer_number")]
		public string CustomerNumber { get; set; }

		[JsonProperty("temp_order_number")]
		public string OrderNumber { get; set; }

		[JsonProperty("temp_interested_person_id")]
		public string InterestedPersonId { get; set; }

		[JsonProperty("temp_customer_condition_number")]
		public string ConditionNumber { get; set; }

		[JsonProperty("temp_contact_person_id")]
		public string ContactPersonNumber { get; set; }

		[JsonIgnore]
		public RouteOption RouteOption { get; set; }

		[JsonIgnore]
		public bool AutomaticLogin { get; set; }

		[JsonIgnore]
		public bool AutomaticReportCreation { get; set; }

		[JsonIgnore]
		public string LastVersionCheck { get; set; }

		[JsonProperty("max_receipt_money")]
		public decimal MaxReceiptMoney { get; set; }

		[JsonIgnore]
		public DataSyncViewModes DataSyncViewMode { get; set; }

		[Ignore]
		[JsonProperty("terms_of_payment_date_values")]
		public List<PaymentConditionEndDate> PaymentConditions { get; set; }

		[Ignore]
		[JsonProperty("terms_of_payment_valuta_date")]
		public List<ValutaEndDate> ValutaConditions { get; set; }

		[Ignore]
		[JsonProperty("mileages")]
		public List<Mileage> Mileages { get; set; }

		[JsonIgnore]
		public string DocNum { get; set; }

		[JsonIgnore]
		public string Cursor { get; set; }

		[JsonIgnore]
		public SynchronizationStatus SyncStatus { get; set; }

		[JsonIgnore]
		public string SyncError { get; set; }

		[Ignore]
		[JsonProperty("current_year")]
		public string CurrentYear { get; set; }

		[Ignore]
		[JsonProperty("current_bonus_year")]
		public string CurrentBonusYear { get; set; }

		/// <summary>
		/// DetectEndlessLoop is nullable, so a missing or null JSON value stays null rather than
		/// false, unlike ForceImport and ResetCustomers.
		/// </summary>
		[JsonProperty("detect_endless_loop")]
		public bool? DetectEndlessLoop { get; set; }

		[JsonProperty("force_import")]
		public bool ForceImport { get; set; }

		[JsonProperty("reset_customers")]
		public bool ResetCustomers { get; set; }
	}
}
