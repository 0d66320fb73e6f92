/*
 * Stores the catering allowance rules that apply from a given day, and the meal choices made
 * against them. The rules are a SQLite row of hour thresholds and euro amounts. Each amount is
 * kept as a NodaMoney `Money` that SQLite ignores, with a decimal twin that SQLite does store.
 * Setting the decimal twin rebuilds the `Money` in euro, and its getter reads the `Money` back.
 * `CateringOptions` pairs one rule set with the chosen meals, break minutes, travel segments and
 * resulting charges.
 */
using NodaMoney;
using System;
using System.Runtime.Serialization;
using SQLite;

namespace MisaNor.Core.Models.Reports
{
    [Table("catering_conditions")]
	public class CateringConditions
    {
		/// <summary>
		/// Holds only a calendar date in local time, because the setter removes the time part
		/// before storing.
		/// </summary>
		private DateTime _effectiveFrom;

		[PrimaryKey]
		[AutoIncrement]
		public int? Id { get; set; }

		public DateTime EffectiveFrom
		{
			get
			{
				return _effectiveFrom.Date;
			}
			set
			{
				// A UTC value is converted to local time before the time is cut off, so the stored
				// day is the local calendar day. For example, 2020-03-01T23:30Z in a UTC+1 zone
				// becomes 2020-03-02 00:30 local, which is stored as 2020-03-02. Local and
				// Unspecified values are kept as they are.
				_effectiveFrom = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
				_effectiveFrom = _effectiveFrom.Date;
			}
		}
		
		public int MinHours { get; set; }

        public int TwoDaysStartHour { get; set; }

        public int TwoDaysEndHour { get; set; }

        public int StartFullDayHour { get; set; }

		public int EndFullDayHour { get; set; }

        /// <summary>
        /// SQLite does not store the `Money` value itself. It is stored through
        /// `ZeroAllowanceValue`.
        /// </summary>
        [Ignore]
        public Money ZeroAllowance { get; set; }
		
		/// <summary>
		/// SQLite stores this decimal as the column, while `IgnoreDataMember` keeps it out of
		/// DataContract serialization. The setter always builds a euro amount.
		/// </summary>
		[IgnoreDataMember]
		public decimal ZeroAllowanceValue { get { return ZeroAllowance.Amount; } set { ZeroAllowance = Money.Euro(value); } }

        [Ignore]
        public Money MinAllowance { get; set; }
		
		[IgnoreDataMember]
		public decimal MinAllowanceValue { get { return MinAllowance.Amount; } set { MinAllowance = Money.Euro(value); } }

        [Ignore]
        public Money MaxAllowance { get; set; }
		
		[IgnoreDataMember]
		public decimal MaxAllowanceValue { get { return MaxAllowance.Amount; } set { MaxAllowance = Money.Euro(value); } }

        [Ignore]
        public Money AllowanceBreakfastAmount { get; set; }
		
		[IgnoreDataMember]
		public decimal AllowanceBreakfastAmountValue { get { return AllowanceBreakfastAmount.Amount; } set { AllowanceBreakfastAmount = Money.Euro(value); } }

        [Ignore]
        public Money AllowanceLunchAmount { get; set; }
		
		[IgnoreDataMember]
		public decimal AllowanceLunchAmountValue { get { return AllowanceLunchAmount.Amount; } set { AllowanceLunchAmount = Money.Euro(value); } }

        [Ignore]
        public Money AllowanceDinnerAmount { get; set; }
		
		[IgnoreDataMember]
		public decimal AllowanceDinnerAmountValue { get { return AllowanceDinnerAmount.Amount; } set { AllowanceDinnerAmount = Money.Euro(value); } }

        [Ignore]
        public Money BreakfastAmount { get; set; }
		
		[IgnoreDataMember]
		public decimal BreakfastAmountValue { get { return BreakfastAmount.Amount; } set { BreakfastAmount = Money.Euro(value); } }

        [Ignore]
        public Money LunchAmount { get; set; }
		
		[IgnoreDataMember]
		public decimal LunchAmountValue { get { return LunchAmount.Amount; } set { LunchAmount = Money.Euro(value); } }

        [Ignore]
        public Money DinnerAmount { get; set; }
		
		[IgnoreDataMember]
		public decimal DinnerAmountValue { get { return DinnerAmount.Amount; } set { DinnerAmount = Money.Euro(value); } }
    }

    /// <summary>
    /// Links one fixed rule set to the meal, break and segment choices for a report. `Conditions`
    /// can be set only through the constructor.
    /// </summary>
    public class CateringOptions
    {
        public CateringConditions Conditions { get; private set; }

        /// <summary>
        /// The conditions are stored exactly as passed, with no null check.
        /// </summary>
        public CateringOptions(CateringConditions conditions)
        {
            Conditions = conditions;
        }

        public bool Breakfast { get; set; }

        public bool Lunch { get; set; }

        public bool Dinner { get; set; }

        public int BreakMinutes { get; set; }

        public System.Collections.Generic.List<TravelSegment> Segments { get; set; }

        public Money Charges { get; set; }
    }

}
