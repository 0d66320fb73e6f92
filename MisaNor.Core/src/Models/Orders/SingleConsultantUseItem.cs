using System;
using System.Collections.Generic;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Wrapper.Seminars;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Orders
{
    /// <summary>
    /// One dated entry of consultant use inside a cart item. InfoText and ShowSingleItems read
    /// ShoppingCartItemConsultantUse, so both throw unless that parent and its SeminarId are set.
    /// </summary>
    [Table("single_consultant_use_item")]
    public class SingleConsultantUseItem
    {
        private DateTime _date;

        [PrimaryKey] [AutoIncrement] public int? Id { get; set; }

        /// <summary>
        /// Always holds a local calendar date with no time part. Time of day is kept separately in
        /// Time.
        /// </summary>
        public DateTime Date
        {
            get { return _date.Date;} 
            set
            {
                // A UTC value is converted to local time before truncation, so the stored day is
                // the local day. Truncating first could give the previous or next day.
                _date = value.Kind==DateTimeKind.Utc ? value.ToLocalTime():value;
                _date = _date.Date;
            }  
        }

        public TimeSpan Time { get; set; }
        public bool Uncalculated { get; set; }
        public string ConsultantName { get; set; }
        public string Annotation { get; set; }

        /// <summary>
        /// this property is ONLY true for seminarhnummer S00010 AND S00020
        /// </summary>
        [Ignore]
        public bool ShowSingleItems
        {
            get
            {
                // Exact, case-sensitive comparison. Any other id, including lowercase, gives
                // false.
                if (ShoppingCartItemConsultantUse.SeminarId.Equals("S00010") ||
                    ShoppingCartItemConsultantUse.SeminarId.Equals("S00020")) return true;
                else return false;
            }
        }

        /// <summary>
        /// a infotext that tells the consultant the number of articles and the maximum of time that is allowed for
        /// a single adherence to the single print group. This property ONLY works for the seminar with the ids
        /// S00010 und S00020!
        /// </summary>
        [Ignore]
        public string InfoText
        {
            get
            {
                return SeminarIdToInfoText();
            }
        }

        /// <summary>
        /// Inserting or deleting this item cascades to its allocation rows in
        /// ArticleConsultantUseItemAllocation.
        /// </summary>
        [ManyToMany(typeof(ArticleConsultantUseItemAllocation), CascadeOperations = CascadeOperation.CascadeInsert|CascadeOperation.CascadeDelete)]
        public List<Seminar> Articles { get; set; }

        [Ignore]
        public List<ConsultantUseArticleWrapper> ArticleWrappers { get; set; }

        [ForeignKey(typeof(ShoppingCartItemConsultantUse))] 
        public int? ShoppingCartItemConsultantUseId { get; set; }

        [ManyToOne(CascadeOperations = CascadeOperation.CascadeInsert|CascadeOperation.CascadeRead|CascadeOperation.CascadeDelete)] public ShoppingCartItemConsultantUse ShoppingCartItemConsultantUse { get; set; }

        /// <summary>
        /// Both lists start empty, so callers can add items without a null check.
        /// </summary>
        public SingleConsultantUseItem()
        {
            ArticleWrappers = new List<ConsultantUseArticleWrapper>();
            Articles =new List<Seminar>();
        }

        private string SeminarIdToInfoText()
        {
            //max. 3 Stück oder 6 Stunden
            if (ShoppingCartItemConsultantUse.SeminarId.Equals("S00010"))
            {
                return "max. 3 Stück oder 6 Stunden";
            }

            //max. 4 Stück oder 6 Stunden
            else if (ShoppingCartItemConsultantUse.SeminarId.Equals("S00020"))
            {
                return "max. 4 Stück oder 6 Stunden";
            }
            // Every seminar except the two above gets an empty info text.
            return "";
        }


    }
}
