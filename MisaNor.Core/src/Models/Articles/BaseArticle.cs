/*
 * Holds an article master record whose IdocProperty attributes map it from E1MARAM segment fields.
 * It keeps foreign keys to product, material group and sales state. It also implements the
 * product, material and generic tree member interfaces. A UTC date is converted to local time on
 * assignment. SalesStateDate is further cut to the calendar day, while CreationDate and
 * LastModificationDate keep their time of day. MtArt is read from the IDoc but is not stored in
 * SQLite, so it is empty on rows loaded from the database.
 */
using System;
using System.Runtime.Serialization;
using MisaNor.Core.Annotations;
using MisaNor.Core.Converter;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Tree;
using Prinonor.Common.ObjectModel;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace MisaNor.Core.Models.Articles
{
    [JsonConverter(typeof(IdocJsonConverter))]
    public class BaseArticle : IArticle, IIdentifiable<string>, IProductTreeMember, ITreeMember, IMaterialTreeMember, ISynchronizable
    {
        private DateTime _creationDateTime;
        private DateTime _lastModificationDateTime;
        private DateTime _salesStateDate;

        [PrimaryKey]
        [SQLite.MaxLength(6)]
        [IdocProperty("IDOC.E1MARAM.MATNR")]
        public string Id { get; set; }

        [ForeignKey(typeof(Product))]
        [IdocProperty("IDOC.E1MARAM.PRDHA")]
        public string ProductId { get; set; }

        [IgnoreDataMember]
        [ManyToOne]
        public Product Product { get; set; }

        [Ignore]
        [IdocProperty("IDOC.E1MARAM.MTART")]
        public string MtArt { get; set; }

        public string MtPos { get; set; }
        public string MaterialIdentifier { get; set; }

        [ForeignKey(typeof(MaterialGroup))]
        public string MaterialGroupId { get; set; }

        [IgnoreDataMember]
        [ManyToOne]
        public MaterialGroup MaterialGroup { get; set; }

        /// <summary>
        /// Name only mirrors Description and is not a column of its own.
        /// </summary>
        [Ignore]
        public string Name => Description;

        public string Description { get; set; }
        public string Unit { get; set; }
        public int DeliveryUnit { get; set; }

        [IdocProperty("IDOC.E1MARAM.MEINS")]
        public string BaseUnit { get; set; }

        public string MaterialPositionNumberString { get; set; }

        [Ignore]
        public int? MaterialPositionNumber
        {
            // A null, empty or non-numeric string yields null. Otherwise the parse uses integer
            // rules, so " 7 " gives 7 and "7a" gives null.
            get
            {
                if (!int.TryParse(MaterialPositionNumberString, out var resultValue))
                {
                    return null;
                }

                return resultValue;
            }
        }

        [IdocProperty("IDOC.E1MARAM.EAN11")]
        public string Ean { get; set; }

        [IdocProperty("IDOC.E1MARAM.ERSDA")]
        public DateTime CreationDate
        {
            get => _creationDateTime;
            // Only UTC values are converted; local and unspecified values are kept unchanged,
            // including their time of day.
            set => _creationDateTime = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
        }

        [IdocProperty("IDOC.E1MARAM.LAEDA")]
        public DateTime LastModificationDate
        {
            get => _lastModificationDateTime;
            set => _lastModificationDateTime = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
        }

        public string Longteaser { get; set; }
        public string CountryCode { get; set; }
        public string Subline { get; set; }
        public string Body { get; set; }
        public string Ingredients { get; set; }
        public string Usage { get; set; }
        public string Inci { get; set; }
        public string Intro { get; set; }
        public string PackagingText { get; set; }
        public string HeadMaterial { get; set; }
        public string Special { get; set; }

        [IdocProperty("IDOC.E1MARAM.MSTDV")]
        public DateTime SalesStateDate
        {
            get => _salesStateDate.Date;
            // Conversion happens before truncation, so the local day is kept rather than the UTC
            // day.
            set
            {
                _salesStateDate = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
                _salesStateDate = _salesStateDate.Date;
            }
        }

        [ForeignKey(typeof(SalesState))]
        [IdocProperty("IDOC.E1MARAM.MSTAV")]
        public string SalesStateId { get; set; }

        [ManyToOne]
        public SalesState SalesState { get; set; }

        /// <summary>
        /// DocNum comes from the IDoc control record and Cursor from the meta section.
        /// </summary>
        [IdocProperty("IDOC.EDI_DC40.DOCNUM")]
        public string DocNum { get; set; }

        [IdocProperty("meta.cursor")]
        public string Cursor { get; set; }

        public SynchronizationStatus SyncStatus { get; set; }
        public string SyncError { get; set; }
    }
}
