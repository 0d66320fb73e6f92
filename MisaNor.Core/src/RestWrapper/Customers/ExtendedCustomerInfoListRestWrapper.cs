/*
 * Pushes locally changed extended customer infos to the server and merges downloaded ones into the
 * local customers. SendItems picks records marked Inserted or Updated, builds a wrapper for each
 * through GetExtendedInfoWrapper, sends it by POST or PUT and stores the outcome. Migrate walks
 * the deserialized Wrappers, finds the customer by customer number, resets its bonus fields and
 * fills them from up to three year entries, then writes wrappers and customers in bulk. Both
 * directions use the bonus year from IUserService, so Year strings written as actYear, actYear-1
 * and actYear-2 on send are the ones Migrate matches on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MisaNor.Core.Annotations;
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Models.Users;
using MisaNor.Core.Services.Synchronization;
using MisaNor.Core.Services.Users;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MvvmCross;
using MvvmCross.Base;
using Newtonsoft.Json;
using Refit;

namespace MisaNor.Core.RestWrapper.Customers
{
    /// <summary>
    /// Diese Wrapperklasse repräsentiert die "interessanteren" Eigenschaften des <see cref="ExtendedCustomerInfo"/>-Datensatzes für die Prinero App
    /// Zudem kann hier die Synchronisation geregelt werden.
    /// </summary>
    [Endpoint("extendedcustomerdatasets")]
    public class ExtendedCustomerInfoListRestWrapper : BaseRestWrapper<ExtendedCustomerInfo>
    {
        /// <summary>
        /// Die erweiterten Kundeninfos
        /// </summary>
        [JsonProperty("extended_customer_data_sets")]
        public List<ExtendedCustomerInfoRestWrapper> Wrappers { get; set; }

        /// <inheritdoc cref="SendItems"/>
        public override async Task<bool> SendItems(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService,
            int step, int maxSteps)
        {
            // Only records with status Inserted or Updated are sent, so a record set to Ok after a
            // successful send is not picked up again.
            var customerService = Mvx.IoCProvider.Resolve<Services.Customers.ICustomerService>();
            var extendedInfos = await customerService.GetAllExtendedCustomerInfos(item => item.SyncStatus == SynchronizationStatus.Updated || item.SyncStatus == SynchronizationStatus.Inserted);
            var success = true;
            // Nothing to send counts as success, and no progress notification is raised.
            if (extendedInfos == null || !extendedInfos.Any()) return success;
            var subStep = 0;
            // The progress counter is pre-incremented after each record, so three records report
            // 1/3, 2/3 and 3/3, failed ones included.
            var maxSubSteps = extendedInfos.Count;
            foreach (var extendedCustomerInfo in extendedInfos)
            {
                // Reset on each iteration because the PUT branch appends the external id to it.
                var endpoint = "/extendedcustomerdatasets";
                var extendedWrapper = await GetExtendedInfoWrapper(extendedCustomerInfo, customerService);
                // Serialized before the try block so the payload can be logged if sending throws.
                var json = JsonConvert.SerializeObject(extendedWrapper);
                try
                {
                    var method = HttpMethod.Post;
                    // A record without ExternalId (null is turned into an empty string by
                    // GetExtendedInfoWrapper) goes to the collection by POST; otherwise it goes by
                    // PUT to its own resource, e.g. ExternalId "42" gives
                    // "/extendedcustomerdatasets/42".
                    if (string.IsNullOrWhiteSpace(extendedWrapper.ExternalId))
                    {
                        method = HttpMethod.Post;
                    }
                    else
                    {
                        method = HttpMethod.Put;
                        endpoint = $"/extendedcustomerdatasets/{extendedWrapper.ExternalId}";
                    }
                    var response = await synchronizationService.SendSyncItem<ExtendedCustomerInfoRestWrapper>(
                        extendedWrapper, endpoint, method);
                    if (response != null)
                    {
                        // Takes over the server's ExternalId, so the next send of the same record
                        // uses PUT.
                        extendedWrapper.ExternalId = response.ExternalId;
                    }
                    // Reached whenever SendSyncItem does not throw, so a null response still marks
                    // the record Ok.
                    extendedWrapper.SyncStatus = SynchronizationStatus.Ok;
                }
                catch (Exception e)
                {
                    // One failed record makes the whole result false, but the loop goes on; the
                    // record keeps its Inserted or Updated status and is picked up again on the
                    // next run, with the message kept in SyncError.
                    success = false;
                    extendedWrapper.SyncError = e.Message;
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                    Logger.Log(json, Severity.Error);
                }

                // Written back in both cases, persisting either the Ok status and ExternalId or
                // the error text.
                await connection.UpdateItem(extendedWrapper);
                // Progress is reported after every record, whatever its outcome.
                synchronizationService.SendProgressNotification<CustomerListRestWrapper>(
                    new SynchronizationEventArgs("Erweiterte Kundendaten", ++subStep, maxSubSteps, true));

            }

            return success;
        }

        /// <summary>
        /// Method which gets the extended customer info rest wrapper asynchronously.
        /// </summary>
        /// <param name="extendedCustomerInfo">Information about the extended customer.</param>
        /// <param name="customerService">The customer service.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
        private async Task<ExtendedCustomerInfoRestWrapper> GetExtendedInfoWrapper(ExtendedCustomerInfo extendedCustomerInfo, Services.Customers.ICustomerService customerService)
        {
            // Each text field falls back from the local main customer to the stored info and
            // finally to an empty string, so the sent JSON never carries null for them.
            var customer = await customerService.GetCustomerAssortmentByCustomerId(extendedCustomerInfo.CustomerNumber);
            var wrapper = new ExtendedCustomerInfoRestWrapper()
            {
                Id = extendedCustomerInfo.Id,
                ExternalId = extendedCustomerInfo.ExternalId ?? string.Empty,
                CustomerBonusRestWrappers = new List<CustomerBonusRestWrapper>(),
                Notice = customer?.MainCustomer?.Note ?? extendedCustomerInfo?.Notice ?? string.Empty,
                BonusNotice = customer?.MainCustomer?.NoteBonusAgreement ?? extendedCustomerInfo?.BonusNotice ?? string.Empty,
                CustomerNumber = customer?.MainCustomer?.Id ?? extendedCustomerInfo?.CustomerNumber ?? string.Empty,
                MatchCode = customer?.MainCustomer?.MatchCode ?? string.Empty,
                DocNum = extendedCustomerInfo.DocNum ?? string.Empty
            };
            // Without a local customer the bonus list stays empty and the server receives no bonus
            // entries.
            if (customer?.MainCustomer == null)
            {
                Logger.Log(extendedCustomerInfo.CustomerNumber + " lokal kein Kunde vorhanden");
                return wrapper;
            }

            var userService = Mvx.IoCProvider.Resolve<IUserService>();
            // This year anchors the three entries below; Migrate reads the same year to match them
            // back.
            var actYear = await userService.GetActualYear(ActYearType.Bonus);
            
            // An entry is added only for a year whose sum has a value, and a missing percentage is
            // sent as "0"; with actual year Y and sums for Y and Y-1 only, the list holds the
            // years "Y" and "Y-1".
            if (customer.MainCustomer.BonusSum.HasValue)
            {
                wrapper.CustomerBonusRestWrappers.Add(new CustomerBonusRestWrapper
                {
                    Percentage = customer.MainCustomer.BonusPercentage?.ToString() ?? "0",
                    Sum = customer.MainCustomer.BonusSum.Value.ToString(),
                    Year = actYear.ToString()
                });
            }
            if (customer.MainCustomer.BonusSumPreviousYear.HasValue)
            {
                wrapper.CustomerBonusRestWrappers.Add(new CustomerBonusRestWrapper
                {
                    Percentage = customer.MainCustomer.BonusPercentagePreviousYear?.ToString() ?? "0",
                    Sum = customer.MainCustomer.BonusSumPreviousYear.Value.ToString(),
                    Year = (actYear - 1).ToString()
                });
            }
            if (customer.MainCustomer.BonusSumBeforeLastYear.HasValue)
            {
                wrapper.CustomerBonusRestWrappers.Add(new CustomerBonusRestWrapper
                {
                    Percentage = customer.MainCustomer.BonusPercentageBeforeLast?.ToString() ?? "0",
                    Sum = customer.MainCustomer.BonusSumBeforeLastYear.Value.ToString(),
                    Year = (actYear - 2).ToString()
                });
            }

            return wrapper;
        }

        /// <inheritdoc cref="Migrate(SQLiteAsyncConnection,ISynchronizationService,int)"/>>
        public override async Task<bool> Migrate(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int pageNumber = -1)
        {
            Logger.Log($"Migrate von Type: {Type} wird ausgeführt");
            var watch = Stopwatch.StartNew();
            var success = true;
            // A response without the list counts as success and writes nothing.
            if (Wrappers == null)
            {
                Logger.Log("Wrappers == null", Severity.Warning);
                return true;
            }
            // Changed customers are collected here and written in one batch after the loop.
            var updatedCustomers = new List<Models.Customers.Customer>();
            var userService = Mvx.IoCProvider.Resolve<IUserService>();
            var actYear = await userService.GetActualYear(ActYearType.Bonus);
            foreach (var extendedCustomerInfoRestWrapper in Wrappers)
            {
                try
                {
                    var customer = await connection.GetItem<Models.Customers.Customer>(item => item.Id == extendedCustomerInfoRestWrapper.CustomerNumber);
                    // An unknown customer number is skipped with a warning and does not make the
                    // result false.
                    if (customer == null)
                    {
                        Logger.Log($"ACHTUNG! ExtendedCustomerInfo mit ID=" +
                                   $"{extendedCustomerInfoRestWrapper.ExternalId} " +
                                   $"und CustomerId={extendedCustomerInfoRestWrapper.CustomerNumber}. " +
                                   $"Kunde konnte nicht gefunden werden.", Severity.Warning);
                        continue;
                    }

                    #region Bonushandling

                    // An entry without bonus list is skipped entirely, so matchcode and notes are
                    // not updated either.
                    if (extendedCustomerInfoRestWrapper.CustomerBonusRestWrappers == null)
                    {
                        Logger.Log($"ACHTUNG! ExtendedCustomerInfo mit ID=" +
                                   $"{extendedCustomerInfoRestWrapper.ExternalId} hat keine CustomerBonusRestWrappers.", Severity.Warning);
                        continue;
                    }

                    // The Year strings are compared exactly; entries for other years are ignored,
                    // and of duplicate years the first one wins.
                    var thisYear = actYear.ToString();
                    var lastYear = (actYear - 1).ToString();
                    var beforeLastYear = (actYear - 2).ToString();
                    var thisYearObj = extendedCustomerInfoRestWrapper.CustomerBonusRestWrappers.FirstOrDefault(item =>
                        item.Year == thisYear);
                    var lastYearObj = extendedCustomerInfoRestWrapper.CustomerBonusRestWrappers.FirstOrDefault(item =>
                        item.Year == lastYear);
                    var beforeLastYearObj = extendedCustomerInfoRestWrapper.CustomerBonusRestWrappers.FirstOrDefault(
                        item => item.Year == beforeLastYear);
                    // All six bonus fields are zeroed first, so a year missing from the payload or
                    // a value that does not parse ends as zero instead of keeping its old value.
                    customer.BonusPercentage = 0;
                    customer.BonusSum = 0;
                    customer.BonusPercentagePreviousYear = 0;
                    customer.BonusSumPreviousYearValue = 0;
                    customer.BonusPercentageBeforeLast = 0;
                    customer.BonusSumBeforeLastYear = 0;
                    if (thisYearObj != null)
                    {
                        double percentage = 0;
                        decimal sum = default;

                        // TryParse uses the current culture, so the decimal separator in the
                        // payload must match the device setting; a failed parse leaves the zero
                        // from above.
                        if (double.TryParse(thisYearObj.Percentage, out percentage))
                        {
                            customer.BonusPercentage = percentage;
                        }

                        // Strips the euro sign so "1500€" parses as 1500; a null Sum throws here,
                        // the catch below marks the run failed and the customer is not collected.
                        thisYearObj.Sum = thisYearObj.Sum.Replace("€", "");
                        if (decimal.TryParse(thisYearObj.Sum, out sum))
                        {
                            customer.BonusSum = sum;
                        }
                    }
                    if (lastYearObj != null)
                    {
                        double percentage = 0;
                        decimal sum = default;

                        if (double.TryParse(lastYearObj.Percentage, out percentage))
                        {
                            customer.BonusPercentagePreviousYear = percentage;
                        }

                        lastYearObj.Sum = lastYearObj.Sum.Replace("€", "");
                        if (decimal.TryParse(lastYearObj.Sum, out sum))
                        {
                            customer.BonusSumPreviousYearValue = sum;
                        }
                    }
                    if (beforeLastYearObj != null)
                    {
                        double percentage = 0;
                        decimal sum = default;

                        if (double.TryParse(beforeLastYearObj.Percentage, out percentage))
                        {
                            customer.BonusPercentageBeforeLast = percentage;
                        }

                        beforeLastYearObj.Sum = beforeLastYearObj.Sum.Replace("€", "");
                        if (decimal.TryParse(beforeLastYearObj.Sum, out sum))
                        {
                            customer.BonusSumBeforeLastYear = sum;
                        }
                    }

                    // Copied without checks, so null values in the payload overwrite the local
                    // ones.
                    customer.MatchCode = extendedCustomerInfoRestWrapper.MatchCode;
                    customer.Note = extendedCustomerInfoRestWrapper.Notice;
                    customer.NoteBonusAgreement = extendedCustomerInfoRestWrapper.BonusNotice;
                    
                    #endregion Bonushandling

                    var wrapper = extendedCustomerInfoRestWrapper;
                    // Gives the wrapper the Id of the locally stored info with the same customer
                    // number before the bulk write below.
                    var localInfo = await connection.GetItem<ExtendedCustomerInfo>(ext => ext.CustomerNumber == wrapper.CustomerNumber);
                    if (localInfo != null)
                    {
                        extendedCustomerInfoRestWrapper.Id = localInfo.Id;
                    }
                    updatedCustomers.Add(customer);
                }
                catch (Exception e)
                {
                    // An exception only drops the current entry; the loop continues and the
                    // overall result becomes false.
                    success = false;
                    Logger.Log(e.Message, Severity.Error);
                    Logger.Log(e.StackTrace, Severity.Error);
                }
            }
            // The whole Wrappers list is written, including entries skipped above; customers only
            // when at least one was collected.
            await connection.UpdateItems(Wrappers);
            if (updatedCustomers.Any()) await connection.UpdateItems(updatedCustomers);
            watch.Stop();
            watch.Log();
            return success;
        }
    }
    /// <summary>
    /// Wrapperklasse für Bonus-Informationen
    /// </summary>
    [SynchronizableIgnore]
    [SQLite.Table("extended_customer_info")]
    public class ExtendedCustomerInfoRestWrapper : ExtendedCustomerInfo
    {
        /// <summary>
        /// Die zugehörenden Bonuswrapper
        /// </summary>
        [SQLite.Ignore]
        [JsonProperty("bonus")]
        public List<CustomerBonusRestWrapper> CustomerBonusRestWrappers { get; set; }
    }

    /// <summary>
    /// JSON form of one bonus year, all values as strings; SendItems fills it from the customer and
    /// Migrate parses it back after removing "€" from Sum.
    /// </summary>
    public class CustomerBonusRestWrapper
    {
        [JsonProperty("year")]
        public string Year { get; set; }
        [JsonProperty("sum")]
        public string Sum { get; set; }
        [JsonProperty("percentage")]
        public string Percentage { get; set; }
    }
}
