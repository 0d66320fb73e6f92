/*
 * Imports one page of customer-condition records from a synchronization payload into the local
 * SQLite database. Migrate opens a transaction and sends each record, by its condition type, to
 * one of four handlers. Depending on the handler, records are either written to the connection at
 * once or collected in buffer fields. The buffers are flushed and the transaction committed only
 * if no record threw; otherwise everything is rolled back. GetLastDocNum and GetLastCursor report
 * the greatest stored value across four of the stored condition types, so synchronization can
 * resume from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Articles;
using MisaNor.Core.Models.CustomerConditions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Products;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using NodaMoney;
using Newtonsoft.Json;
using SQLite;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.RestWrapper.CustomerConditions
{
    /// <summary>
    /// Although several condition kinds are stored, the base class is typed on PercentalDiscount.
    /// GetLastDocNum and GetLastCursor are overridden so that they also look at the other stored
    /// types.
    /// </summary>
    [Endpoint("customerconditions")]
    [Name("Kundenkonditionen")]
    public class CustomerConditionListRestWrapper : BaseRestWrapper<PercentalDiscount>
    {
        #region private fields
        /// <summary>
        /// These buffers hold records built during one Migrate call. They are recreated at its
        /// start and written in one batch per list only after every record was processed without an
        /// exception.
        /// </summary>
        private List<RecommendedRetailPriceDuration> _recommendedPrices;
        private List<GrossPriceDuration> _grossPrices;
        /// <summary>
        /// Net discount headers and their tiers are buffered separately; a tier belongs to a header
        /// through DiscountId equal to the header's ConditionNumber.
        /// </summary>
        private List<NetPriceDiscount> _netDiscounts;
        private List<NetPriceDiscountTier> _netDiscountTiers;
        /// <summary>
        /// Percentage discount headers and tiers follow the same linking rule, DiscountId equal to
        /// ConditionNumber.
        /// </summary>
        private List<PercentalDiscount> _percentalDiscounts;
        private List<PercentalDiscountTier> _percentalDiscountTiers;
        #endregion

        #region qualifiers
        /// <summary>
        /// These values are matched against each record's ConditionType in Migrate to pick a
        /// handler; any other value is skipped with a debug log.
        /// </summary>
        private const string RecommendedRetailPriceQualifier = "ZUPE";
        private const string GrossPriceQualifier = "PR00";
        private const string NetPriceQualifier = "ZNET";
        private const string GrossPriceDiscountQualifier = "ZSP1";

        /// <summary>
        /// These table numbers are matched against ConditionTable; only these tables are imported
        /// for the recommended and gross price types.
        /// </summary>
        private const string ZupeTableQualifier = "004";
        private const string Pr00TableQualifier = "904";

        /// <summary>
        /// Table numbers for the net price type; HandleNetPrice routes the customer and
        /// customer-group tables to HandleNetDiscount.
        /// </summary>
        private const string ZnetVkoMaterialQualifier = "904";
        private const string ZnetCustomerMaterialQualifier = "905";
        private const string ZnetCustomerGroupQualifier = "995";

        /// <summary>
        /// Table numbers for the gross price discount type; each one decides whether the discount
        /// belongs to a customer, a group or a subgroup, and which locator part it is expected to
        /// have.
        /// </summary>
        private const string Zsp1CustomerPbQualifier = "907";
        private const string Zsp1CustomerProductGroupQualifier = "912";
        private const string Zsp1CustomerGroupProductGroupQualifier = "911";
        private const string Zsp1CustomerProductQualifier = "913";
        private const string Zsp1CustomerGroupProductSectionQualifier = "997";
        private const string Zsp1CustomerSubGroupProductSectionQualifier = "998";
        #endregion
        /// <summary>
        /// Records of one page as deserialized from the payload's customer_conditions array.
        /// Migrate iterates it outside the per-record try block, so it must be set before Migrate
        /// runs.
        /// </summary>
        [JsonProperty(PropertyName = "customer_conditions")]
        public List<CustomerConditionRestWrapper> Conditions
        {
            get;
            set;
        }

        /// <summary>
        /// Collects the last stored DocNum of four condition types and returns the greatest under
        /// the default string ordering, ignoring null or blank values. Returns null if none is
        /// present.
        /// </summary>
        public override async Task<string> GetLastDocNum(SQLiteAsyncConnection connection, SQLiteConnectionWithLock synchronConnection)
        {
            var lastPercental = await GetLastDocNum<PercentalDiscount>(connection, synchronConnection);
            var lastNetPrice = await GetLastDocNum<NetPriceDuration>(connection, synchronConnection);
            var lastRecommended = await GetLastDocNum<RecommendedRetailPriceDuration>(connection, synchronConnection);
            var lastGrossPrice = await GetLastDocNum<GrossPriceDuration>(connection, synchronConnection);
            var versions = new List<string>
            {
                lastPercental,
                lastNetPrice,
                lastRecommended,
                lastGrossPrice
            };

            // The values are compared as text, not as numbers; the first non-blank entry in
            // descending order is returned.
            var ordered = from item in versions orderby item descending select item;
            return ordered.FirstOrDefault(item => !string.IsNullOrWhiteSpace(item));
        }

        /// <summary>
        /// Uses the same selection as GetLastDocNum, applied to the stored cursors of the same four
        /// types.
        /// </summary>
        public override async Task<string> GetLastCursor(SQLiteAsyncConnection connection, SQLiteConnectionWithLock synchronConnection)
        {
            var lastPercental = await GetLastCursor<PercentalDiscount>(connection, synchronConnection);
            var lastNetPrice = await GetLastCursor<NetPriceDuration>(connection, synchronConnection);
            var lastRecommended = await GetLastCursor<RecommendedRetailPriceDuration>(connection, synchronConnection);
            var lastGrossPrice = await GetLastCursor<GrossPriceDuration>(connection, synchronConnection);
            var versions = new List<string>
            {
                lastPercental,
                lastNetPrice,
                lastRecommended,
                lastGrossPrice
            };
            var ordered = from item in versions orderby item descending select item;
            return ordered.FirstOrDefault(item => !string.IsNullOrWhiteSpace(item));
        }

        /// <summary>
        /// Imports all records in Conditions inside one transaction and returns whether every
        /// record was handled without an exception. The flush of the buffer fields and the commit
        /// happen only on success; otherwise everything done since BeginTransaction is rolled back.
        /// </summary>
        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt");
            bool success = true;

            var totalWatch = Stopwatch.StartNew();
            var watch = Stopwatch.StartNew();
            // The progress counter starts from the page-dependent value of GetFirstStep and is
            // raised once per record, including records that are skipped later.
            var step = GetFirstStep(pageNumber);
            await connection.BeginTransaction();
            // The buffers are recreated on every call, so records of an earlier page are never
            // flushed twice.
            _recommendedPrices = new List<RecommendedRetailPriceDuration>();
            _grossPrices = new List<GrossPriceDuration>();
            _netDiscounts = new List<NetPriceDiscount>();
            _netDiscountTiers = new List<NetPriceDiscountTier>();
            _percentalDiscounts = new List<PercentalDiscount>();
            _percentalDiscountTiers = new List<PercentalDiscountTier>();
            foreach (var wrapper in Conditions)
            {
                try
                {
                    // On cancellation the transaction is committed with the writes the handlers
                    // already made directly. The buffer fields are not flushed, and the current
                    // success value is returned.
                    if (SynchronizationService.CancelSync)
                    {
                        Logger.Log("CancelSync == true; Migrate wird abgebrochen");
                        await connection.Commit();
                        return success;
                    }

                    var type = string.Empty;
                    synchronizationService.SendProgressNotification<CustomerConditionListRestWrapper>(new SynchronizationEventArgs("Kundenkonditionen", ++step, GetActResultCount(), true));
                    // A record without a condition header has no validity range, id or position,
                    // which every handler reads. It is skipped with a warning and does not count
                    // as a failure.
                    if (wrapper.ConditionWrapper == null)
                    {
                        Logger.Log($"Achtung! Kondition Serial={wrapper.Serial}, DocNum={wrapper.DocNum}, Cursor={wrapper.Cursor}  hat keinen Eintrag in IDOC.E1KOMG.E1KONH", Severity.Warning);
                        continue;
                    }
                    // Dispatches by condition type. The type variable only names the branch for
                    // the timing log and stays empty for unknown types.
                    switch (wrapper.ConditionType)
                    {
                        case RecommendedRetailPriceQualifier:
                        {
                            type = "RecommendedPrice";
                            await HandleRecommendedPrice(wrapper, connection);
                            break;
                        }
                        case GrossPriceQualifier:
                        {
                            type = "GrossPrice";
                            await HandleGrossPrice(wrapper, connection);
                            break;
                        }
                        case NetPriceQualifier:
                        {
                            type = "NetPrice";
                            await HandleNetPrice(wrapper, connection);
                            break;
                        }
                        case GrossPriceDiscountQualifier:
                        {
                            type = "GrossPriceDiscount";
                            await HandleGrossPriceDiscount(wrapper, connection);
                            break;
                        }
                        default:
                        {
                            Logger.Log($"[{wrapper.DocNum}]: KSCHL={wrapper.ConditionType} nicht bekannt. Datensatz wird übersprungen", Severity.Debug);
                            break;
                        }
                    }
                    // Timing is logged once per handled record; a record skipped by continue
                    // leaves the watch running into the next one.
                    watch.Log($"Sync von {type}");
                    watch.Restart();
                }
                catch(Exception e)
                {
                    // An exception in one record does not stop the loop, but it marks the page as
                    // failed. That makes the whole transaction roll back after the loop.
                    Logger.Log($"wrapper.Serial={wrapper.Serial}, wrapper.DocNum={wrapper.DocNum}", Severity.Error);
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                    success = false;
                }
            }

            // Headers are flushed before their tiers, for both percentage and net discounts. All
            // buffers are written through the same transaction the handlers used.
            if (success)
            {
                if (_percentalDiscounts.Any())
                    await connection.UpdateItems(_percentalDiscounts, false, false, true, false);
                if(_percentalDiscountTiers.Any())
                    await connection.UpdateItems(_percentalDiscountTiers, false, false, true, false);
                if(_netDiscounts.Any())
                    await connection.UpdateItems(_netDiscounts, false, false, true, false);
                if(_netDiscountTiers.Any())
                    await connection.UpdateItems(_netDiscountTiers, false, false, true, false);
                if (_grossPrices.Any())
                    await connection.UpdateItems(_grossPrices, false, false, true, false);
                if (_recommendedPrices.Any())
                    await connection.UpdateItems(_recommendedPrices, false, false, true, false);
                await connection.Commit();
            }
            else
            {
                // The rollback also discards the deletions and net price durations that the
                // handlers wrote directly.
                await connection.Rollback();
            }
            totalWatch.Stop();
            totalWatch.Log();
            return success;
        }

        /// <summary>
        /// Returns true only when the position's delete flag is x or X. A missing header, position
        /// or flag counts as no deletion.
        /// </summary>
        private bool DeleteCondition(CustomerConditionRestWrapper wrapper)
        {
            var flag = wrapper.ConditionWrapper?.Position?.DeleteFlag ?? string.Empty;
            return flag.ToLower() == "x";
        }

        /// <summary>
        /// Builds a percentage discount with tiers from a gross price discount record. The product
        /// locator is taken from VarKey after the customer number or group, and the owner comes
        /// from the condition table. An invalid key or locator skips the record with a warning
        /// instead of throwing.
        /// </summary>
        private async Task HandleGrossPriceDiscount(CustomerConditionRestWrapper wrapper, SQLiteAsyncConnection connection)
        {
            if (string.IsNullOrWhiteSpace(wrapper.VarKey))
            {
                Logger.Log($"Achtung, VarKey \"IDOC.E1KOMG.VAKEY\" == null. Serial={wrapper.Serial}; DocNum={wrapper.DocNum}", Severity.Warning);
                return;
            }
            // Splitting on single spaces leaves empty entries where spaces repeat; those entries
            // are dropped before counting tokens, and a key with more than two tokens is rejected.
            var splitted = wrapper.VarKey.Split(' ');
            var noWhitespaces = splitted.Where(item => !string.IsNullOrWhiteSpace(item)).ToList();
            if (noWhitespaces.Count > 2)
            {
                Logger.Log($"DOCNUM={wrapper.DocNum}: Achtung. VarKey={wrapper.VarKey} ist ungültig. noWhitespaces.Count={noWhitespaces.Count}", Severity.Warning);
                return;
            }
            var percentalDiscount = new PercentalDiscount(wrapper.ConditionWrapper.From, wrapper.ConditionWrapper.Until)
            {
                ConditionNumber = wrapper.ConditionWrapper.Id,
                DocNum = wrapper.DocNum,
                Cursor = wrapper.Cursor,
                Tiers = new List<PercentalDiscountTier>()
            };
            // With two tokens the second one is the key, e.g. "A1 B2" gives "B2". Otherwise the
            // raw first split entry is used, so a VarKey that starts with a space yields an empty
            // key and the record is skipped below.
            var key = noWhitespaces.Count == 2 ? noWhitespaces[1] : splitted[0];
            if (string.IsNullOrWhiteSpace(key))
            {
                Logger.Log($"DOCNUM={wrapper.DocNum}: key ist leer", Severity.Warning);
                return;
            }
            // The customer number is preferred; the customer group is used only when the number is
            // null.
            var replacement = wrapper.CustomerNumber ?? wrapper.CustomerGroup;
            if (replacement == null)
            {
                Logger.Log($"DOCNUM={wrapper.DocNum}: weder Kundennummer noch Kundengruppe vorhanden", Severity.Warning);
                return;
            }
            // The locator is the rest of the key after the first occurrence of the replacement.
            // For example, key "0012345P7" with customer number "12345" gives index 2, position 7
            // and locator "P7". If the replacement is missing or empty, position is 0 and the
            // whole key is used. If the replacement ends the key, the locator is empty and the
            // record is skipped.
            var index = key.IndexOf(replacement, StringComparison.CurrentCulture);
            var length = replacement?.Length ?? 0;
            var position = index >= 0 ? index + length : 0;
            var locatorValue = position > 0 ? key.Substring(position) : key;

            if (string.IsNullOrWhiteSpace(locatorValue))
            {
                Logger.Log($"Discount [MaterialNumber={wrapper.MaterialNumber}; IDOC={wrapper.DocNum}]: locatorValue ist leer", Severity.Warning);
                return;
            }
            ProductLocator locator;
            // Constructing a ProductLocator serves as validation. A value it rejects by throwing
            // skips the record, and ProductLocatorValue is set only when construction succeeds.
            try
            {
                locator = new ProductLocator(locatorValue);
                percentalDiscount.ProductLocatorValue = locatorValue;
            }
            catch (Exception e)
            {
                Logger.Log($"DOCNUM={wrapper.DocNum}, VAKEY={wrapper.VarKey}; REPLACEMENT={replacement}; LOCATORVALUE={locatorValue}", Severity.Warning);
                Logger.Log(e.Message, Severity.Warning);
                Logger.Log(e.StackTrace, Severity.Warning);
                return;
            }

            // The table decides whose discount this is: the customer number for customer tables,
            // the group for group tables, and the group value as a subgroup for the subgroup
            // table. A locator that lacks the expected part only logs a warning, and the discount
            // is still imported.
            switch (wrapper.ConditionTable)
            {
                case Zsp1CustomerPbQualifier:
                {
                    percentalDiscount.IndividualsId = wrapper.CustomerNumber;
                    percentalDiscount.IndividualsKind = CustomerTreeMemberKind.Customer;
                    if (!locator.HasSection)
                        Logger.Log($"Achtung! Tabellenschlüssel KOTABNR={wrapper.ConditionTable} definiert, aber locator [{locatorValue}] hat keinen Produktbereich.", Severity.Warning);
                    break;
                }
                case Zsp1CustomerGroupProductGroupQualifier:
                {
                    percentalDiscount.IndividualsId = wrapper.CustomerGroup;
                    percentalDiscount.IndividualsKind = CustomerTreeMemberKind.Group;
                    if (!locator.HasGroup)
                        Logger.Log($"Achtung! Tabellenschlüssel KOTABNR={wrapper.ConditionTable} definiert, aber locator [{locatorValue}] hat keine Produktgruppe.", Severity.Warning);
                    break;
                }
                case Zsp1CustomerProductGroupQualifier:
                {
                    percentalDiscount.IndividualsId = wrapper.CustomerNumber;
                    percentalDiscount.IndividualsKind = CustomerTreeMemberKind.Customer;
                    if(!locator.HasGroup)
                        Logger.Log($"Achtung! Tabellenschlüssel KOTABNR={wrapper.ConditionTable} definiert, aber locator [{locatorValue}] hat keine Produktgruppe.", Severity.Warning);
                    break;
                }
                case Zsp1CustomerProductQualifier:
                {
                    percentalDiscount.IndividualsId = wrapper.CustomerNumber;
                    percentalDiscount.IndividualsKind = CustomerTreeMemberKind.Customer;
                    if(!locator.HasProduct)
                        Logger.Log($"Achtung! Tabellenschlüssel KOTABNR={wrapper.ConditionTable} definiert, aber locator [{locatorValue}] hat kein Produkt.", Severity.Warning);
                    break;
                }
                case Zsp1CustomerGroupProductSectionQualifier:
                {
                    percentalDiscount.IndividualsId = wrapper.CustomerGroup;
                    percentalDiscount.IndividualsKind = CustomerTreeMemberKind.Group;
                    if(!locator.HasSection)
                        Logger.Log($"Achtung! Tabellenschlüssel KOTABNR={wrapper.ConditionTable} definiert, aber locator [{locatorValue}] hat keinen Produktbereich.", Severity.Warning);
                    break;
                }
                case Zsp1CustomerSubGroupProductSectionQualifier:
                {
                    percentalDiscount.IndividualsId = wrapper.CustomerGroup;
                    percentalDiscount.IndividualsKind = CustomerTreeMemberKind.SubGroup;
                    if(!locator.HasSection)
                        Logger.Log($"Achtung! Tabellenschlüssel KOTABNR={wrapper.ConditionTable} definiert, aber locator [{locatorValue}] hat keinen Produktbereicht.", Severity.Warning);
                    break;
                }
                // An unknown table is logged, but the discount is still kept, without
                // IndividualsId or IndividualsKind being set here.
                default:
                {
                    Logger.Log($"KOTABNR={wrapper.ConditionTable} nicht bekannt", Severity.Warning);
                    break;
                }
            }

            // Scaled positions give one tier per scale entry, each with its minimum summed price
            // and percentage, so an empty scale list gives no tiers. Without scales, a single tier
            // from 0 carries the position's condition amount.
            if (wrapper.ConditionWrapper.Position.GrossScaledWrappers != null)
            {
                foreach (var grossConditionScaledWrapper in wrapper.ConditionWrapper.Position.GrossScaledWrappers)
                {
                    percentalDiscount.Tiers.Add(new PercentalDiscountTier
                    {
                        DiscountId = percentalDiscount.ConditionNumber,
                        MinSummedPrice = grossConditionScaledWrapper.MinValue,
                        Discount = grossConditionScaledWrapper.Percent
                    });
                }
            }
            else
            {
                percentalDiscount.Tiers.Add(new PercentalDiscountTier
                {
                    DiscountId = percentalDiscount.ConditionNumber,
                    MinSummedPrice = 0,
                    Discount = wrapper.ConditionWrapper.Position.ConditionAmount
                });
            }

           // Stored tiers of a local discount with the same condition number are deleted right
           // away, on both the update path and the delete path. The new tier set therefore
           // replaces them instead of adding to them.
           var localDiscount = await connection.GetItem<PercentalDiscount>(item => item.ConditionNumber == percentalDiscount.ConditionNumber) ;
           if (localDiscount != null)
           {
               var localTiers = await connection.GetTable<PercentalDiscountTier>(item => item.DiscountId == localDiscount.ConditionNumber);
               await connection.DeleteItems(localTiers, false, false);
           }
           // Pending entries with the same condition number from earlier records of this page are
           // dropped, so the last record in the page wins.
           _percentalDiscountTiers.RemoveAll(item => item.DiscountId == percentalDiscount.ConditionNumber);
           _percentalDiscounts.RemoveAll(item => item.ConditionNumber == percentalDiscount.ConditionNumber);

            // A flagged record removes the stored header and is not buffered, so nothing is added
            // back on flush.
            if(DeleteCondition(wrapper))
            {
                Logger.Log($"DOCNUM={wrapper.DocNum} hat Lösch-Flag. Wird gelöscht, wenn lokal vorhanden");
                if (localDiscount != null)
                    await connection.DeleteItem(localDiscount);
                return;
            }
            _percentalDiscounts.Add(percentalDiscount);
            _percentalDiscountTiers.AddRange(percentalDiscount.Tiers);
        }

        /// <summary>
        /// Routes net price records by table. The table equal to Pr00TableQualifier becomes a net
        /// price duration, the customer table a customer discount, and the customer-group table a
        /// group discount; any other table is skipped with a debug log.
        /// </summary>
        private async Task HandleNetPrice(CustomerConditionRestWrapper wrapper, SQLiteAsyncConnection connection)
        {
            switch (wrapper.ConditionTable)
            {
                case Pr00TableQualifier:
                {
                    await HandleNetPriceDuration(wrapper, connection);
                    break;
                }
                case ZnetCustomerMaterialQualifier:
                {
                    await HandleNetDiscount(wrapper.CustomerNumber, CustomerTreeMemberKind.Customer, wrapper, connection);
                    break;
                }
                case ZnetCustomerGroupQualifier:
                {
                    await HandleNetDiscount(wrapper.CustomerGroup, CustomerTreeMemberKind.Group, wrapper, connection);
                    break;
                }
                default:
                {
                    Logger.Log($"IDOC [{wrapper.DocNum}]: Tabellenschlüssel={wrapper.ConditionTable} nicht bekannt.", Severity.Debug);
                    break;
                }
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one writes its result straight to the connection instead
        /// of buffering it. It is therefore not subject to the success check before the flush,
        /// although a rollback still undoes it. A stored row is matched by article and exact
        /// validity range, not by condition number.
        /// </summary>
        private async Task HandleNetPriceDuration(CustomerConditionRestWrapper wrapper, SQLiteAsyncConnection connection)
        {
            var netPrice = new NetPriceDuration(wrapper.ConditionWrapper.Position.ConditionAmount, wrapper.ConditionWrapper.From,
                wrapper.ConditionWrapper.Until)
            {
                ConditionNumber = wrapper.ConditionWrapper.Id,
                DocNum = wrapper.DocNum,
                Cursor = wrapper.Cursor,
                BaseArticleId = wrapper.MaterialNumber
            };

           var localNetPrice =  await connection.GetItem<NetPriceDuration>(item => item.ValidFrom == netPrice.ValidFrom &&
                item.ValidUntil == netPrice.ValidUntil && item.BaseArticleId == netPrice.BaseArticleId);

          // The delete path runs before the merge and uses the match found above.
          if(DeleteCondition(wrapper))
          {
              Logger.Log($"DOCNUM={wrapper.DocNum} hat Lösch-Flag. Wird gelöscht, wenn lokal vorhanden");
              await connection.DeleteItem(localNetPrice);
              return;
          }

          // Taking the stored Id makes the update target the existing row; DocNum keeps the higher
          // of the two numbers.
          if (localNetPrice != null)
          {
              netPrice.Id = localNetPrice.Id;
              netPrice.DocNum = GetHigherDocNum(netPrice.DocNum, localNetPrice.DocNum);
          }
            await connection.UpdateItem(netPrice, false, false, false, false);
        }

        /// <summary>
        /// Builds a net price discount for the given owner with quantity tiers and buffers it. Any
        /// stored tiers and any pending entry with the same condition number are replaced.
        /// </summary>
        private async Task HandleNetDiscount(string individualsId, CustomerTreeMemberKind individualsKind, CustomerConditionRestWrapper wrapper, SQLiteAsyncConnection connection)
        {
            var netDiscount = new NetPriceDiscount(wrapper.ConditionWrapper.From, wrapper.ConditionWrapper.Until)
            {
                ArticleId = wrapper.MaterialNumber,
                ConditionNumber = wrapper.ConditionWrapper.Id,
                IndividualsId = individualsId,
                IndividualsKind = individualsKind,
                Tiers = new List<NetPriceDiscountTier>(),
                DocNum = wrapper.DocNum,
                Cursor = wrapper.Cursor
            };

            // The (int) cast drops any fractional part of the minimum amount. Without scales, a
            // single tier from quantity 0 holds the position's condition amount.
            if (wrapper.ConditionWrapper.Position.NetScaledWrappers != null)
            {
                foreach (var netTierWrapper in wrapper.ConditionWrapper.Position.NetScaledWrappers)
                {
                    netDiscount.Tiers.Add(new NetPriceDiscountTier
                    {
                        DiscountId = netDiscount.ConditionNumber,
                        MinItemCount = (int) netTierWrapper.MinAmount,
                        PriceValue = netTierWrapper.DiscountAmount
                    });
                }
            }
            else
            {
                netDiscount.Tiers.Add(new NetPriceDiscountTier
                {
                    DiscountId = netDiscount.ConditionNumber,
                    MinItemCount = 0,
                    PriceValue = wrapper.ConditionWrapper.Position.ConditionAmount
                });
            }

          // The stored discount is matched by condition number. Its DocNum is merged through
          // GetHigherDocNum, and its tiers are deleted at once, before the delete-flag check.
          var localNetDiscount = await connection.GetItem<NetPriceDiscount>(item => item.ConditionNumber == netDiscount.ConditionNumber);
          if (localNetDiscount != null)
          {
              netDiscount.ConditionNumber = localNetDiscount.ConditionNumber;
              netDiscount.DocNum = GetHigherDocNum(netDiscount.DocNum, localNetDiscount.DocNum);
              var netPriceTiers = await connection.GetTable<NetPriceDiscountTier>(item => item.DiscountId == netDiscount.ConditionNumber);
              await connection.DeleteItems(netPriceTiers, false, true);
          }
          // As with percentage discounts, the latest record of the page for a condition number
          // replaces earlier pending ones, header and tiers alike.
          _netDiscounts.RemoveAll(item => item.ConditionNumber == netDiscount.ConditionNumber);
          _netDiscountTiers.RemoveAll(item => item.DiscountId == netDiscount.ConditionNumber);

          if (DeleteCondition(wrapper))
          {
              Logger.Log($"DOCNUM={wrapper.DocNum} hat Lösch-Flag. Wird gelöscht, wenn lokal vorhanden");
              await connection.DeleteItem(localNetDiscount);
              return;
          }
          _netDiscounts.Add(netDiscount);
          _netDiscountTiers.AddRange(netDiscount.Tiers);
        }

        /// <summary>
        /// Returns whichever argument parses to the larger int, as its original string; on a tie
        /// the second one is returned. If only one parses, that one is returned, and if neither
        /// parses the result is null. E.g. ("120", "99") gives "120", and ("abc", "7") gives "7".
        /// </summary>
        private string GetHigherDocNum(string first, string second)
        {
            var firstSuccess = int.TryParse(first, out var localValue);
            var secondSuccess = int.TryParse(second, out var customerValue);
            if (firstSuccess && secondSuccess)
            {
                return localValue > customerValue ? first : second;
            }
            if (firstSuccess)
            {
                return first;
            }
            if (secondSuccess)
            {
                return second;
            }
            return null;
        }


        /// <summary>
        /// Imports gross prices only from the table equal to Pr00TableQualifier. A stored row is
        /// found by article and exact validity range, and the result is buffered for the flush in
        /// Migrate.
        /// </summary>
        private async Task HandleGrossPrice(CustomerConditionRestWrapper wrapper, SQLiteAsyncConnection connection)
        {
            if (wrapper.ConditionTable != Pr00TableQualifier)
            {
                Logger.Log($"[{wrapper.DocNum}] Tabellenschlüssel [{wrapper.ConditionTable}] nicht bekannt. Wird übersprungen.", Severity.Debug);
                return;
            }
            var grossPrice = new GrossPriceDuration
            {
                BaseArticleId = wrapper.MaterialNumber,
                DocNum =  wrapper.DocNum,
                Cursor = wrapper.Cursor,
                ValidFrom = wrapper.ConditionWrapper.From,
                ValidUntil = wrapper.ConditionWrapper.Until,
                AmountValue = wrapper.ConditionWrapper.Position.ConditionAmount,
                ConditionNumber = wrapper.ConditionWrapper.Id,
            };

            var localGrossPrice = await connection.GetItem<GrossPriceDuration>(item => item.ValidFrom == grossPrice.ValidFrom &&
                 item.ValidUntil == grossPrice.ValidUntil && item.BaseArticleId == grossPrice.BaseArticleId);
            // An earlier record of this page for the same article and validity range is replaced.
            _grossPrices.RemoveAll(item => item.ValidFrom == grossPrice.ValidFrom &&
                                           item.ValidUntil == grossPrice.ValidUntil && item.BaseArticleId == grossPrice.BaseArticleId);

            // A flagged record removes the stored match and leaves nothing buffered, so a pending
            // entry removed just above is not restored.
            if (DeleteCondition(wrapper))
            {
                Logger.Log($"DOCNUM={wrapper.DocNum} hat Lösch-Flag. Wird gelöscht, wenn lokal vorhanden");
                await connection.DeleteItem(localGrossPrice);
                return;
            }

            // Carrying over the stored Id points the buffered price at the existing row; DocNum
            // becomes the higher of the new and stored values.
            if (localGrossPrice != null)
            {
                grossPrice.Id = localGrossPrice.Id;
                grossPrice.DocNum = GetHigherDocNum(grossPrice.DocNum, localGrossPrice.DocNum);
            }
            _grossPrices.Add(grossPrice);
        }
        
        /// <summary>
        /// Only table 004 is imported for ZUPE. The handling otherwise matches HandleGrossPrice,
        /// including the later record within the page replacing an earlier one.
        /// </summary>
        private async Task HandleRecommendedPrice(CustomerConditionRestWrapper wrapper, SQLiteAsyncConnection connection)
        {
            if (wrapper.ConditionTable != ZupeTableQualifier)
            {
                Logger.Log($"[{wrapper.DocNum}] Tabellenschlüssel [{wrapper.ConditionTable}] nicht bekannt. Wird übersprungen.");
                return;
            }
            var recommendedPrice = new RecommendedRetailPriceDuration(wrapper.ConditionWrapper.Position.ConditionAmount, wrapper.ConditionWrapper.From,
                wrapper.ConditionWrapper.Until)
            {
                BaseArticleId = wrapper.MaterialNumber,
                DocNum = wrapper.DocNum,
                Cursor = wrapper.Cursor,
                ConditionNumber = wrapper.ConditionWrapper.Id
            };

            // Matching uses article and exact validity range, so a record whose range has changed
            // finds no stored match and keeps no stored Id.
            var localRecommendedPrice = await connection.GetItem<RecommendedRetailPriceDuration>(item => item.ValidFrom == recommendedPrice.ValidFrom &&
                item.ValidUntil == recommendedPrice.ValidUntil && item.BaseArticleId == recommendedPrice.BaseArticleId);
            _recommendedPrices.RemoveAll(item => item.ValidFrom == recommendedPrice.ValidFrom &&
                                                 item.ValidUntil == recommendedPrice.ValidUntil && item.BaseArticleId == recommendedPrice.BaseArticleId);

            if (DeleteCondition(wrapper))
            {
                Logger.Log($"DOCNUM={wrapper.DocNum} hat Lösch-Flag. Wird gelöscht, wenn lokal vorhanden");
                await connection.DeleteItem(localRecommendedPrice);
                return;
            }

            if (localRecommendedPrice != null)
            {
                recommendedPrice.Id = localRecommendedPrice.Id;
                recommendedPrice.DocNum = GetHigherDocNum(recommendedPrice.DocNum, localRecommendedPrice.DocNum);
            }
            _recommendedPrices.Add(recommendedPrice);
        }
    }
}
