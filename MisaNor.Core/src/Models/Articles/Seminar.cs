/*
 * Seminar article model stored in the seminars table. Its three date properties turn UTC input
 * into local time and keep only the date part, so their getters always return midnight. Duration,
 * FullText and FilteredFullDescription are computed on each read and are not columns. Duration and
 * FullText both come from a fixed set of Id codes. The constructor creates an empty
 * consultant-item list, so callers can add to it before anything is loaded from the database.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using Refit;
using System;
using System.Collections.Generic;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Annotations;

namespace MisaNor.Core.Models.Articles
{
    [Table("seminars"), Name("Seminar")]
    public class Seminar : BaseArticle
    {
        /// <summary>
        /// Backing fields for From, Until and Storno1; each setter stores only the date part, and
        /// the getters apply .Date again.
        /// </summary>
        DateTime _from, _until, _storno1;

        public DateTime From
        {
            get => _from.Date;
            set
            {
                // Only UTC values are shifted to local time; Local and Unspecified values are kept
                // as they are. A UTC value at 23:30, read in a zone one hour ahead, becomes 00:30
                // on the next day, so the stored date moves forward by one day.
                _from = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                // Cuts the value to midnight; .Date keeps the Kind, so a Local value stays Local.
                _from = _from.Date;
            }
        }
        public DateTime Until
        {
            get => _until.Date;
            set
            {
                // Same conversion as From: UTC is turned into local time, then only the date is
                // kept.
                _until = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _until = _until.Date;
            }
        }
        public DateTime Storno1
        {
            get => _storno1.Date;
            set
            {
                // Same conversion as From: UTC is turned into local time, then only the date is
                // kept.
                _storno1 = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _storno1 = _storno1.Date;
            }
        }

		/// <summary>
		/// Linked through the ArticleConsultantUseItemAllocation join table; the cascade flags make
		/// recursive inserts and deletes of a seminar carry through to these items.
		/// </summary>
		[ManyToMany(typeof(ArticleConsultantUseItemAllocation), CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeDelete)]
		public List<SingleConsultantUseItem> SingleConsultantUseItems { get; set; }

		public bool Coupon { get; set; }
        public string ClerkKey { get; set; }
        public int MinPersons { get; set; }
        public int MaxPersons { get; set; }
        public DateTime SeminarDeadline { get; set; }
        public string SeminarEarlyBirdFlag { get; set; }
        public DateTime SeminarEarlyBirdDate { get; set; }
        public string SeminarCanceled { get; set; }
        public string ZzKomZiel1 { get; set; }

        public string FullDescription { get; set; }

        /// <summary>
        /// Not stored. The text changes only when it starts with "MWM "; Replace then drops every
        /// occurrence of it, so "MWM A MWM B" becomes "A B".
        /// </summary>
        [Ignore]
        public string FilteredFullDescription
        {
            get
            {
                if (FullDescription.StartsWith("MWM "))
                {
                    return FullDescription.Replace("MWM ", string.Empty);

                }
                else
                    return FullDescription;
            }
        }

        /// <summary>
        /// Not a column; it is computed from Id each time it is read.
        /// </summary>
        [Ignore]
        public TimeSpan Duration => CalculateDuration(this);

        /// <summary>
        /// Picks the duration by an exact, case-sensitive Id match. TimeSpan arguments are days,
        /// hours, minutes and seconds, so S00024 gives 30 minutes and S00012 gives 3 hours.
        /// </summary>
        private TimeSpan CalculateDuration(Seminar seminar)
        {
            if (seminar == null)
                return new TimeSpan();

            if (seminar.Id.Equals("S00011"))
                return new TimeSpan(0, 2, 30, 0);
            if (seminar.Id.Equals("S00012"))
                return new TimeSpan(0, 3, 00, 0);
            if (seminar.Id.Equals("S00013"))
                return new TimeSpan(0, 1, 30, 0);
            if (seminar.Id.Equals("S00014"))
                return new TimeSpan(0, 1, 00, 0);
            if (seminar.Id.Equals("S00015"))
                return new TimeSpan(0, 1, 30, 0);
            if (seminar.Id.Equals("S00016"))
                return new TimeSpan(0, 2, 00, 0);
            if (seminar.Id.Equals("S00017"))
                return new TimeSpan(0, 1, 00, 0);
            if (seminar.Id.Equals("S00021"))
                return new TimeSpan(0, 1, 00, 0);
            if (seminar.Id.Equals("S00022"))
                return new TimeSpan(0, 1, 00, 0);
            if (seminar.Id.Equals("S00023"))
                return new TimeSpan(0, 1, 00, 0);
            if (seminar.Id.Equals("S00024"))
                return new TimeSpan(0, 0, 30, 0);
            if (seminar.Id.Equals("S00025"))
                return new TimeSpan(0, 1, 00, 0);
            if (seminar.Id.Equals("S00026"))
                return new TimeSpan(0, 1, 00, 0);
            if (seminar.Id.Equals("S00027"))
                return new TimeSpan(0, 1, 00, 0);
            if (seminar.Id.Equals("S00028"))
                return new TimeSpan(0, 1, 00, 0);
            if (seminar.Id.Equals("S00029"))
                return new TimeSpan(0, 1, 00, 0);

            // Default for any Id not listed above: 1 hour 30 minutes.
            return new TimeSpan(0, 1, 30, 0);
    }

        [Ignore]
        public string FullText => GetFullText(this);

        /// <summary>
        /// Maps the same Id codes used by CalculateDuration to German display titles; any other Id
        /// yields an empty string.
        /// </summary>
        private string GetFullText(Seminar seminar)
        {
            if (seminar == null)
                return "";

            if (seminar.Id.Equals("S00011"))
                return "Schöne Augen";
            if (seminar.Id.Equals("S00012"))
                return "Die perfekte Augenbraue";
            if (seminar.Id.Equals("S00013"))
                return "Schöne Hände";
            if (seminar.Id.Equals("S00014"))
                return "Schöne Haut/Wedding Spezial (3 Std.Th + WS 6 Std)";
            if (seminar.Id.Equals("S00015"))
                return "Schöne Lippen";
            if (seminar.Id.Equals("S00016"))
                return "Anti Age";
            if (seminar.Id.Equals("S00017"))
                return "Hyaluron-Power";

            if (seminar.Id.Equals("S00021"))
                return "Aufbau für blondiertes & hellergefärbtes Haar";
            if (seminar.Id.Equals("S00022"))
                return "Haar Therapie für schwaches Haar & unruhige Kopfh.";
            if (seminar.Id.Equals("S00023"))
                return "Pflege & Glanz für coloriertes Haar";
            if (seminar.Id.Equals("S00024"))
                return "Feuchtigkeits-Pflege";
            if (seminar.Id.Equals("S00025"))
                return "Royal - Der Königsweg zu schönem Haar";
            if (seminar.Id.Equals("S00026"))
                return "Haarpflege in kalter Jahreszeit";
            if (seminar.Id.Equals("S00027"))
                return "Schutz der Haare & Coloration im Sommer";
            if (seminar.Id.Equals("S00028"))
                return "Sichtbar mehr Volumen & Fülle für feines Haar";
            if (seminar.Id.Equals("S00029"))
                return "Augenbrauen & Wimpernfärben";

            return "";
        }

        /// <summary>
        /// Nullable, so a seminar can be saved without an address; this key links the row to
        /// Address.
        /// </summary>
        [ForeignKey(typeof(Address))]
        public int? AddressId { get; set; }

        /// <summary>
        /// Not a column; it is resolved from AddressId when relationships are loaded.
        /// </summary>
        [ManyToOne]
        public Address Address { get; set; }

        /// <summary>
        /// Starts the many-to-many list empty, so adding items never meets a null list.
        /// </summary>
        public Seminar()
        {
            SingleConsultantUseItems = new List<SingleConsultantUseItem>();
        }
    }
}
