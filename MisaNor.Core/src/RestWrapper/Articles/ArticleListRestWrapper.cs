/*
 * Converts a page of material records from the server into local articles and seminars inside one
 * SQLite transaction. Migrate walks the deserialized list, skips records with a short product id
 * or pending local changes, and merges locally kept text fields. It then lets HandleDistribution
 * and HandleDescription fill fields from the nested lists before HandleSeminar decides whether the
 * record becomes a Seminar or an Article. Referenced products, material groups and seminar
 * addresses are written during the loop, articles and seminars in one batch at the end, and any
 * exception rolls back the whole page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using MisaNor.Core.Annotations;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.Materials;
using MisaNor.Core.Models.Products;
using MisaNor.Core.CustomEventArgs;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Services.Synchronization;
using Newtonsoft.Json;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.RestWrapper.Articles
{
    [Endpoint("materials")]
    [Name("Artikel")]
    public class ArticleListRestWrapper : BaseRestWrapper<BaseArticle>
    {
        /// <summary>
        /// Descriptions are split at this index: the first 32 characters become the article
        /// description and the rest becomes the unit (see HandleDescription).
        /// </summary>
        private const int UnitStartPos = 32;
        /// <summary>
        /// Only the distribution entry whose ChainOfDistribution equals this value is used, both
        /// for general article fields and for seminar data.
        /// </summary>
        private const string DistributionDetailQualifier = "10";
        private const string FertQualifier = "FERT";
        /// <summary>
        /// Records whose MtArt equals this value are stored as Seminar instead of Article.
        /// </summary>
        private const string SeminarQualifier = "ZSEM";
        private const string LogiQualifier = "LOGI";
        /// <summary>
        /// Description lists prefer the entry with this language and otherwise fall back to their
        /// first entry.
        /// </summary>
        private const string GermanQualifier = "DE";
        private const string EnglishQualifier = "EN";
        /// <summary>
        /// A SalesStateId equal to this value sets Special to rabatt in Migrate.
        /// </summary>
        private const string SalesStateSpecialDiscountId = "SV";
        [JsonProperty("materials")]
        public List<ArticleRestWrapper> Articles { get; set; }
        
        /// <summary>
        /// Both tables are queried because records of this endpoint end up either as Article or as
        /// Seminar. The values are sorted descending by current-culture string comparison and the
        /// first non-blank one is returned, so a blank or null from one table is ignored and two
        /// blanks give null. The comparison is textual, so 9 sorts above 10.
        /// </summary>
        public override async Task<string> GetLastDocNum(SQLiteAsyncConnection connection, SQLiteConnectionWithLock synchronConnection)
        {
            var lastArticle = await this.GetLastDocNum<Article>(connection, synchronConnection);
            var lastSeminar = await this.GetLastDocNum<Seminar>(connection, synchronConnection);

            var versions = new List<string> {lastArticle, lastSeminar};
            var ordered = versions.OrderByDescending(item => item, StringComparer.CurrentCulture);
            return ordered.FirstOrDefault(item => !String.IsNullOrWhiteSpace(item));
        }

		/// <summary>
		/// Chooses the cursor the same way as GetLastDocNum: the larger non-blank value of the
		/// Article and Seminar tables, or null.
		/// </summary>
		public override async Task<string> GetLastCursor(SQLiteAsyncConnection connection, SQLiteConnectionWithLock synchronConnection)
		{
			var lastArticle = await this.GetLastCursor<Article>(connection, synchronConnection);
            var lastSeminar = await this.GetLastCursor<Seminar>(connection, synchronConnection);

            var versions = new List<string> {lastArticle, lastSeminar};
            var ordered = versions.OrderByDescending(item => item, StringComparer.CurrentCulture);
            return ordered.FirstOrDefault(item => !String.IsNullOrWhiteSpace(item));
        }

        /// <summary>
        /// Returns true only when no record threw; pageNumber is passed to GetFirstStep to get the
        /// starting progress count.
        /// </summary>
        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {this.Type} wird ausgeführt");

            // watch times each processed record and is restarted after logging it; totalWatch
            // times the whole call.
            Stopwatch watch = new Stopwatch();
            Stopwatch totalWatch = Stopwatch.StartNew();
            var articles = new List<Article>();
            var seminars = new List<Seminar>();
            watch.Start();
            var step = this.GetFirstStep(pageNumber);
            var success = true;

            // Everything written below, including placeholder products, material groups and
            // seminar addresses, belongs to this transaction and is undone together by the
            // rollback at the end.
            await connection.BeginTransaction();
            foreach (ArticleRestWrapper articleWrapper in Articles)
            {
                try
                {
                    // Records without a product id, or with one shorter than
                    // ProductLocator.ProductLocatorLength, are skipped without affecting success.
                    if (articleWrapper.ProductId == null || articleWrapper.ProductId.Length < ProductLocator.ProductLocatorLength)
                    {
                        Logger.Log($"DOCNUM={articleWrapper.DocNum}: Artikel mit ID={articleWrapper.Id} wird übersprungen. ProduktId={articleWrapper.ProductId}");
                        continue;
                    }

                    // On cancel the transaction is committed with what was written so far; the
                    // collected articles and seminars lists are only stored after the loop, so
                    // this path does not write them.
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                        await connection.Commit();
                        return success;
                    }

                    var localArticle = await connection.GetItem<Article>(item => item.Id == articleWrapper.Id);
                    // A local article whose SyncStatus is not Ok is left untouched so the server
                    // record does not overwrite it.
                    if (localArticle != null && localArticle.SyncStatus != Models.Synchronization.SynchronizationStatus.Ok)
                    {
                        Logger.Log($"Artikel mit Id={localArticle.Id} hat SyncState={localArticle.SyncStatus}. Wird ignoriert");
                        continue;
                    }
                    
                    // baseArticle refers to the same object as articleWrapper, so changes through
                    // either name affect both.
                    BaseArticle baseArticle = articleWrapper;
                    // Fields the payload does not carry keep their local values; HeadMaterial and
                    // CountryCode are overwritten again by HandleDistribution, and Longteaser by
                    // HandleDescription, when the payload supplies them.
                    if (localArticle != null)
                    {
                        baseArticle.Ean = localArticle.Ean;
                        baseArticle.Longteaser = localArticle.Longteaser;
                        baseArticle.CountryCode = localArticle.CountryCode;
                        baseArticle.Subline = localArticle.Subline;
                        baseArticle.Body = localArticle.Body;
                        baseArticle.Ingredients = localArticle.Ingredients;
                        baseArticle.Usage = localArticle.Usage;
                        baseArticle.Inci = localArticle.Inci;
                        baseArticle.Intro = localArticle.Intro;
                        baseArticle.PackagingText = localArticle.PackagingText;
                        baseArticle.HeadMaterial = localArticle.HeadMaterial;
                    }

                    articleWrapper.SalesStateId = articleWrapper.SalesStateId ?? String.Empty;
                    if (!String.IsNullOrWhiteSpace(articleWrapper.SalesStateId) && articleWrapper.SalesStateId == SalesStateSpecialDiscountId)
                    {
                        articleWrapper.Special = @"rabatt";
                    }

                    // Both run before HandleSeminar so the seminar copy already contains the
                    // distribution and description fields.
                    HandleDistribution(articleWrapper, baseArticle);
                    HandleDescription(articleWrapper, baseArticle);

                    // A null result means the record is not a seminar and is stored as an Article
                    // copy instead.
                    var seminar = await HandleSeminar(articleWrapper, baseArticle, connection);
                    if (seminar != null)
                    {
                        seminars.Add(seminar);
                    }
                    else
                    {
                        var newArticle = baseArticle.Copy<Article>();
                        articles.Add(newArticle);
                    }
                    
                    // Makes sure the referenced product row exists; a missing one is created with
                    // an empty second constructor argument so later lookups find it.
                    if (articleWrapper.ProductId != null)
                    {
                        var localProduct = await connection.GetItem<Product>(item => item.Id == articleWrapper.ProductId);
                        if (localProduct == null)
                        {
                            localProduct = new Product(articleWrapper.ProductId, String.Empty);
                            await connection.UpdateItem(localProduct, withChildren: false);
                        }

                        articleWrapper.Product = localProduct;
                    }
                    
                    
                    // Same for the material group, whose id HandleDistribution may have set from
                    // the distribution entry.
                    if (articleWrapper.MaterialGroupId != null)
                    {
                        var localMaterialGroup = await connection.GetItem<MaterialGroup>(item => item.Id == articleWrapper.MaterialGroupId);
                        if (localMaterialGroup == null)
                        {
                            localMaterialGroup = new MaterialGroup(articleWrapper.MaterialGroupId, "");
                            await connection.UpdateItem(localMaterialGroup, withChildren: false);
                        }

                        articleWrapper.MaterialGroup = localMaterialGroup;
                    }

                    watch.Log("Sync eines Artikels/Seminars");
                    watch.Restart();
                    // step advances only for records that reach this point; skipped and failed
                    // records do not count.
                    synchronizationService.SendProgressNotification<ArticleListRestWrapper>(new SynchronizationEventArgs("Artikel", ++step, this.TotalNumber));
                }
                catch (Exception e)
                {
                    // The loop continues after a failure, but success stays false so the whole
                    // page is rolled back below; the message is kept on the wrapper in SyncError.
                    success = false;
                    articleWrapper.SyncError = e.Message;
                    Logger.Log(e.Message);
                    Logger.Log(e.StackTrace);
                }
            }

            // Articles and seminars are written in one batch each and then committed; empty lists
            // are skipped.
            if (success)
            {
                if (articles != null && articles.Any())
                    await connection.UpdateItems(articles, withChildren: false);
                if (seminars != null && seminars.Any())
                    await connection.UpdateItems(seminars, withChildren: false);
                await connection.Commit();
            }
            else
            {
                await connection.Rollback();
            }

            totalWatch.Stop();
            totalWatch.Log();
            return success;
        }

        /// <summary>
        /// Returns a Seminar only when the record has a chain-10 distribution entry and MtArt
        /// equals SeminarQualifier, otherwise null; the dates, person limits and flags come from
        /// that entry.
        /// </summary>
        private async Task<Seminar> HandleSeminar(ArticleRestWrapper article, BaseArticle baseArticle, SQLiteAsyncConnection connection)
        {
            if (article.DistributionWrappers == null)
                return null;

            var wrapper = article.DistributionWrappers.FirstOrDefault(item => item.ChainOfDistribution == DistributionDetailQualifier);
            if (wrapper == null)
            {
                Logger.Log($"Artikel mit ID={article.Id} hat keinen DistributionWrapper");
                return null;
            }

            if (article.MtArt != SeminarQualifier)
                return null;

            var seminar = baseArticle.Copy<Seminar>();
            seminar.ClerkKey = wrapper.ClerkKey;
            seminar.From = wrapper.From;
            seminar.Until = wrapper.Until;
            // When Until fails IsValid, the start date is used, making it a one-day seminar.
            if (!seminar.Until.IsValid())
            {
                seminar.Until = seminar.From;
            }
            seminar.Storno1 = wrapper.DateStorno1;
            // Only the value X sets Coupon; any other value, including null, gives false.
            seminar.Coupon = wrapper.CouponFlag == "X";
            seminar.MinPersons = wrapper.SeminarMinPersons;
            seminar.MaxPersons = wrapper.SeminarMaxPersons;
            seminar.SeminarDeadline = wrapper.SeminarDeadline;
            seminar.SeminarEarlyBirdFlag = wrapper.SeminarEarlyBirdFlag;
            seminar.SeminarEarlyBirdDate = wrapper.SeminarEarlyBirdDate;
            seminar.SeminarCanceled = wrapper.SeminarCanceled;
            seminar.ZzKomZiel1 = wrapper.ZzKomZiel1;

            if (article.DescriptionWrappers != null)
            {
                // Unlike HandleDescription, the seminar keeps the full, unsplit description text.
                var descWrapper = article.DescriptionWrappers.FirstOrDefault(item => item.Language == GermanQualifier) ?? article.DescriptionWrappers.FirstOrDefault();
                if (descWrapper != null)
                {
                    seminar.FullDescription = descWrapper.Description;
                }
            }

            // Runs only when city or postal code is present, and each call stores a new Location
            // and Address; the location is written before the address that refers to its Id.
            if (wrapper.SeminarCity != null || wrapper.SeminarPostalCode != null)
            {
                var location = new Location
                {
                    City = wrapper.SeminarCity,
                    PostalCode = wrapper.SeminarPostalCode
                };
                await connection.UpdateItem(location, withChildren: false);

                var address = new Address
                {
                    Location = location,
                    LocationId = location.Id
                };
                await connection.UpdateItem(address, withChildren: false);

                seminar.Address = address;
                seminar.AddressId = address.Id;
            }

            return seminar;
        }

        
        /// <summary>
        /// Copies delivery unit, material identifiers, group, MtPos, header material and country
        /// code from the chain-10 distribution entry; without such an entry the article fields stay
        /// as they were.
        /// </summary>
        private void HandleDistribution(ArticleRestWrapper article, BaseArticle baseArticle)
        {
            if (article.DistributionWrappers == null)
                return;

            var wrapper = article.DistributionWrappers.FirstOrDefault(item => item.ChainOfDistribution == DistributionDetailQualifier);
            if (wrapper == null)
            {
                Logger.Log($"Artikel mit ID={article.Id} hat keinen DistributionWrapper");
                return;
            }

            baseArticle.DeliveryUnit = (Int32)wrapper.DeliveryUnit;
            baseArticle.MaterialIdentifier = wrapper.MaterialIdentifier;
            baseArticle.MaterialPositionNumberString = wrapper.MaterialPositionNumber;
            baseArticle.MaterialGroupId = wrapper.SoftMMaterialGroup;
            baseArticle.MtPos = wrapper.MtPos;
            baseArticle.HeadMaterial = wrapper.HeaderMaterial;
            baseArticle.CountryCode = wrapper.CountryCode;
        }

        /// <summary>
        /// Fills Description, Unit and Longteaser from the German description entry, or the first
        /// entry when no German one exists.
        /// </summary>
        private void HandleDescription(ArticleRestWrapper article, BaseArticle baseArticle)
        {
            if (article.DescriptionWrappers == null)
                return;

            var descWrapper = article.DescriptionWrappers.FirstOrDefault(item => item.Language == GermanQualifier) ?? article.DescriptionWrappers.FirstOrDefault();
            if (descWrapper == null)
            {
                Logger.Log($"Artikel mit ID={article.Id} hat keinen DescriptionWrapper");
                return;
            }

            if (descWrapper.Description != null)
            {
                // Example: a 40-character text gives Description from characters 0 to 31 and Unit
                // from 32 to 39, both trimmed; a 20-character text stays untrimmed as Description
                // with an empty Unit; exactly 32 characters give an empty Unit.
                baseArticle.Unit = descWrapper.Description.Length < UnitStartPos ? String.Empty : descWrapper.Description.Substring(UnitStartPos).Trim();
                baseArticle.Description = descWrapper.Description.Length < UnitStartPos ? descWrapper.Description : descWrapper.Description.Substring(0, UnitStartPos).Trim();
            }

            if (descWrapper.ExtendedDescriptionWrapper == null)
                return;

            var extDescWrapper = descWrapper.ExtendedDescriptionWrapper.FirstOrDefault(item => item.Language == GermanQualifier) ?? descWrapper.ExtendedDescriptionWrapper.FirstOrDefault();
            if (extDescWrapper == null)
            {
                Logger.Log($"Artikel mit ID={article.Id} hat keinen ExtendedDescriptionWrapper");
                return;
            }

            // The assignment is unconditional, so a null extended text here replaces a locally
            // kept Longteaser.
            baseArticle.Longteaser = extDescWrapper.Description;
        }
    }

    /// <summary>
    /// One deserialized material record: the BaseArticle fields plus nested description and
    /// distribution lists. [Ignore] keeps the lists out of SQLite table mapping, and IdocProperty
    /// names the IDoc segment each list is read from.
    /// </summary>
    [SynchronizableIgnore]
    public class ArticleRestWrapper : BaseArticle
    {
        [Ignore]
        [IdocProperty("IDOC.E1MARAM.E1MAKTM", fromParentIdoc: true)]
        public List<DescriptionWrapper> DescriptionWrappers { get; set; }
        [Ignore]
        [IdocProperty("IDOC.E1MARAM.E1MVKEM", fromParentIdoc: true)]
        public List<DistributionWrapper> DistributionWrappers { get; set; }
    }

    /// <summary>
    /// One description entry with its language code, short text and nested extended texts; the code
    /// picks the entry whose Language is DE, or the first.
    /// </summary>
    public class DescriptionWrapper
    {
        [Ignore]
        [IdocProperty("SPRAS_ISO")]
        public String Language { get; set; }

        [Ignore]
        [IdocProperty("MAKTX")]
        public String Description { get; set; }

        [Ignore]
        [IdocProperty("ZE1MAKT1", fromParentIdoc: true)] 
        public List<ExtendedDescriptionWrapper> ExtendedDescriptionWrapper { get; set; }
    }

    /// <summary>
    /// Extended text per language; only its Description is used, as the Longteaser.
    /// </summary>
    public class ExtendedDescriptionWrapper
    {
        [Ignore]
        [IdocProperty("SPRAS_ISO")]    
        public String Language { get; set; }

        [Ignore]
        [IdocProperty("ZZMAKTL")]
        public String Description { get; set; }
    }
}
