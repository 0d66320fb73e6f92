/*
 * Maps IDoc-shaped data for articles. DistributionWrapper ties distribution and seminar fields to
 * IDoc field names. ArticleSalesStatisticRestWrapper receives pages of key figures, each an
 * ArticleSalesStatisticWrapper read through IdocJsonConverter. Its Migrate method copies each
 * wrapper's document number and cursor onto the statistics, writes them to SQLite in one
 * transaction and reports progress once per wrapper. On success it marks the monthly
 * SalesStatisticsPersistence rows that cover those billing dates as dirty.
 */
using MisaNor.Core.Annotations;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using Newtonsoft.Json;
using SQLite;

using System;
using System.Collections.Generic;
using System.Linq;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.RestWrapper.Articles
{
    public class DistributionWrapper
    {
        /// <summary>
        /// Every property here is marked Ignore, so none becomes a SQLite column. Each property
        /// carries only its IDoc field name through IdocProperty.
        /// </summary>
        [Ignore]
        [IdocProperty("VTWEG")]
        public string ChainOfDistribution { get; set; }
        [Ignore]
        [IdocProperty("ZZSEMVON")]
        public DateTime From { get; set; }
        [Ignore]
        [IdocProperty("ZZSEMBIS")]
        public DateTime Until { get; set; }
        [Ignore]
        [IdocProperty("MVGR3")]
        public string MaterialIdentifier { get; set; }
        [Ignore]
        [IdocProperty("MVGR4")] // Softm-Stoffgruppe
        public string SoftMMaterialGroup { get; set; }
        [Ignore]
        [IdocProperty("ZZKOPFMAT")]
        public string HeaderMaterial { get; set; }
        [Ignore]
        [IdocProperty("ZE1MVKE.ZZKOMZIEL1")]
        public string ZzKomZiel1 { get; set; }
        [Ignore]
        [IdocProperty("VMSTA")]
        public string InternMaterialState { get; set; }
        [Ignore]
        [IdocProperty("SCHME")]
        public string Unit { get; set; }
        [Ignore]
        [IdocProperty("SCMNG")]
        public decimal DeliveryUnit { get; set; }
        [Ignore]
        [IdocProperty("MTPOS")]
        public string MtPos { get; set; }
        [Ignore]
        [IdocProperty("MVGR5")]
        public string MaterialPositionNumber { get; set; }
        [Ignore]
        [IdocProperty("ZZLANDKZ")]
        public string CountryCode { get; set; }
        [Ignore]
        [IdocProperty("ZZSACHBS")]
        public string ClerkKey { get; set; }
        [Ignore]
        [IdocProperty("ZZSEMPLZ")]
        public string SeminarPostalCode { get; set; }
        [Ignore]
        [IdocProperty("ZZSEMORT")]
        public string SeminarCity { get; set; }
        [Ignore]
        [IdocProperty("ZZMINTEIL")]
        public int SeminarMinPersons { get; set; }
        [Ignore]
        [IdocProperty("ZZMAXTEIL")]
        public int SeminarMaxPersons { get; set; }
        [Ignore]
        [IdocProperty("ZZANSCHL")]
        public DateTime SeminarDeadline { get; set; }
        [Ignore]
        [IdocProperty("ZZFLFRBT")]
        public string SeminarEarlyBirdFlag { get; set; }
        [Ignore]
        [IdocProperty("ZZDTFRBT")]
        public DateTime SeminarEarlyBirdDate { get; set; }
        [Ignore]
        [IdocProperty("ZZSTORN1")]
        public DateTime DateStorno1 { get; set; }
        [Ignore]
        [IdocProperty("ZZSTORN2")]
        public DateTime DateStorno2 { get; set; }
        [Ignore]
        [IdocProperty("ZZGUTSCH")]
        public string CouponFlag { get; set; }
        [Ignore]
        [IdocProperty("ZZABSAGE")]
        public string SeminarCanceled { get; set; }
    }

    [Endpoint("keyfigures")]
    [Name("Statistiken")]
    public class ArticleSalesStatisticRestWrapper : BaseRestWrapper<ArticleSalesStatistic>
    {
        /// <summary>
        /// Migrate enumerates this list without a null check, so it must be filled before Migrate
        /// runs.
        /// </summary>
        [JsonProperty("keyfigures")]
        public List<ArticleSalesStatisticWrapper> ArticleSalesStatistics { get; set; }


        public override System.Threading.Tasks.Task<bool> SendItems(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection connection, Services.Synchronization.ISynchronizationService synchronizationService, int step, int maxSteps)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Collects every statistic from all wrappers into one list, then writes the list in a
        /// single UpdateItems call inside the transaction opened at the start. Returns true on
        /// success or cancellation. Returns false if any statistic raised an exception, and in that
        /// case the transaction is rolled back.
        /// </summary>
        public override async System.Threading.Tasks.Task<bool> Migrate(Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection connection, Services.Synchronization.ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Prinonor.Common.Debugging.Logger.Log($"Migrate von Type: {Type} wird ausgeführt");
            bool success = true;
            var totalWatch = Prinonor.Common.Debugging.Stopwatch.StartNew();
            // The step counter starts at the value GetFirstStep derives from pageNumber and is
            // advanced once per wrapper.
            int step = GetFirstStep(pageNumber);
            var statsWithDocnum = new List<ArticleSalesStatistic>();
            await connection.BeginTransaction();

            foreach (var articleSalesStatistic in ArticleSalesStatistics)
            {
                foreach (var statistic in articleSalesStatistic.Wrappers)
                {
                    try
                    {
                        // Cancelling commits and returns true before UpdateItems runs, so
                        // statistics gathered from this page are not written.
                        if (Services.Synchronization.SynchronizationService.CancelSync)
                        {
                            Prinonor.Common.Debugging.Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                            await connection.Commit();
                            return true;
                        }
                        statistic.DocNum = articleSalesStatistic.DocNum;
                        statistic.Cursor = articleSalesStatistic.Cursor;

                        statsWithDocnum.Add(statistic);
                    }
                    catch (Exception e)                        
                    {
                        success = false;
                        Prinonor.Common.Debugging.Logger.Log(e.Message, Prinonor.Common.Debugging.Severity.Error);
                        Prinonor.Common.Debugging.Logger.Log(e.StackTrace, Prinonor.Common.Debugging.Severity.Error);
                    }
                }
                // Progress is reported per wrapper, not per statistic. Because of the
                // pre-increment, the first report shows GetFirstStep's value plus one.
                synchronizationService.SendProgressNotification<ArticleSalesStatistic>(new CustomEventArgs.SynchronizationEventArgs("Statistik", ++step, GetActResultCount(), true));
            }

            // Dirty marking happens only after a successful commit. If any item failed, everything
            // since BeginTransaction is rolled back instead.
            if (success)
            {
                await connection.UpdateItems(statsWithDocnum);
                await connection.Commit();

                var watch = Prinonor.Common.Debugging.Stopwatch.StartNew();
                var group = statsWithDocnum.GroupBy(item => item.BillingDate);
                // Every billing date is reduced to the 10th of its month, and Distinct removes
                // repeats. Two billing dates in the same month therefore produce one lookup for
                // that month.
                var dates = group.Select(item => new DateTime(item.Key.Year, item.Key.Month, 10)).Distinct();
                foreach (var dateTime in dates)
                {
                    // Loads only persistence rows whose Start to End range contains that day and
                    // that are not already dirty, then flags them dirty and saves them. These
                    // updates run after Commit, outside the transaction.
                    var persistObjects = await connection.GetTable<Models.Articles.SalesStatisticsPersistence>(item => dateTime >= item.Start && dateTime <= item.End && !item.IsDirty);
                    foreach (var salesStatisticsPersistence in persistObjects)
                    {
                        salesStatisticsPersistence.IsDirty = true;
                    }
                    await connection.UpdateItems(persistObjects);
                }

                watch.Log("CleanUp");
            }
            else
                await connection.Rollback();
            totalWatch.Stop();
            totalWatch.Log();
            return success;
        }
    }

    /// <summary>
    /// Holds one IDoc document's statistics together with its document number and cursor. Migrate
    /// copies DocNum and Cursor onto each element of Wrappers.
    /// </summary>
    [SynchronizableIgnore()]
    [Newtonsoft.Json.JsonConverter(typeof(Converter.IdocJsonConverter))]
    public class ArticleSalesStatisticWrapper
    {
        /// <summary>
        /// Wrappers is filled from the E1LIPM0 path and is not a SQLite column.
        /// </summary>
        [IdocProperty("IDOC.E1LIPM0", true)]
        [Ignore]
        public List<ArticleSalesStatistic> Wrappers { get; set; }

        [IdocProperty("IDOC.EDI_DC40.DOCNUM")]
        public string DocNum { get; set; }

        [IdocProperty("cursor")]
        public string Cursor { get; set; }
    }
}
