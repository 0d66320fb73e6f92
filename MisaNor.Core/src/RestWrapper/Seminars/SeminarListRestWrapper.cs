/*
 * Uploads locally stored seminar orders to a REST endpoint during synchronization and writes the
 * server's reply back to the local SQLite database. SendItems loads the orders marked Inserted and
 * those marked Updated, then passes each list through SendSeminars. SendSeminars turns each order
 * into a SeminarOrderWrapper, sends it as JSON, stores the returned identifiers, and saves the
 * row. One progress counter runs across both lists against a shared total. The wrapper classes at
 * the end define the JSON shape through their JsonProperty names.
 */
using MisaNor.Core.CustomEventArgs;
using MisaNor.Core.Extensions;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.Models.Rest;
using MisaNor.Core.Models.Synchronization;
using MisaNor.Core.Services.Articles;
using MisaNor.Core.Services.Synchronization;
using Prinonor.Common.Debugging;
using Prinonor.Common.Sqlite.Database;
using MvvmCross;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLiteAsyncConnection = Prinonor.Common.Sqlite.Database.SQLiteAsyncConnection;

namespace MisaNor.Core.RestWrapper.Seminars
{
    public class SeminarListRestWrapper : BaseRestWrapper<OrderSeminar>
    {
        /// <summary>
        /// Values for the "type" field of each OrderEntryWrapper, which separate seminar entries
        /// from consultant entries.
        /// </summary>
        private const string Seminar = "seminar";
        private const string Consultant = "consultant";
        private const string Endpoint = "seminars";

        /// <summary>
        /// Returns true for a null list. Returns false if any order throws, but the loop still goes
        /// on through the rest of the list. start is the number of items already reported before
        /// this list, so progress for this list begins at start + 1.
        /// </summary>
        private async Task<bool> SendSeminars(SQLiteAsyncConnection connection, List<OrderSeminar> seminars, ISynchronizationService synchronizationService, ISeminarService seminarService, int start, int maxSteps)
        {
            if (seminars == null) return true;

            bool success = true;
            string endpoint = $"/{Endpoint}";

            foreach (OrderSeminar seminar in seminars)
            {
                // Declared outside the try so the catch block can log the JSON payload, which
                // stays empty if serialization itself failed.
                string json = string.Empty;

                try
                {
                    Logger.Info($"Sending Seminar[{seminar.Id}] with Status={seminar.SyncStatus}");
                    SeminarOrderWrapper seminarWrapper = GetSeminarWrapper(seminar);
                    json = JsonConvert.SerializeObject(seminarWrapper);

                    // An order with a non-blank ExternalId has already been created on the server.
                    // It is updated with PUT to /seminars/{ExternalId}, while a new order is
                    // created with POST to /seminars.
                    bool alreadySend = !string.IsNullOrWhiteSpace(seminar.ExternalId);
                    HttpMethod method;
                    string requestEndpoint = endpoint;

                    if (alreadySend)
                    {
                        method = HttpMethod.Put;
                        requestEndpoint = $"{endpoint}/{seminar.ExternalId}";
                    }
                    else
                    {
                        method = HttpMethod.Post;
                    }

                    SeminarOrderWrapper response = await synchronizationService.SendSyncItem<SeminarOrderWrapper>(seminarWrapper, requestEndpoint, method);
                    // The server's order number replaces the local ExternalId, so the next sync of
                    // this order takes the PUT branch.
                    seminar.ExternalId = response.ExternalId;
                    await HandleResponse(response, seminarWrapper, seminar, seminarService);
                    seminar.SyncError = null;
                    // Moving the order to Pending takes it out of the Inserted and Updated queries
                    // in SendItems, so it is not sent again.
                    seminar.SyncStatus = SynchronizationStatus.Pending;
                }
                catch (Exception e)
                {
                    success = false;
                    // On failure the status is left unchanged, so the order is retried on the next
                    // sync, and the error message is kept for display.
                    seminar.SyncError = e.Message;
                    Logger.Error(e.Message);
                    Logger.Error(e.StackTrace);
                    Logger.Error(json);
                }

                // The row is saved and progress is reported on both success and failure, so the
                // recorded SyncError persists and the progress count still advances.
                await connection.UpdateItem(seminar);
                synchronizationService.SendProgressNotification<SeminarListRestWrapper>(new SynchronizationEventArgs("Seminarbestellungen", ++start, maxSteps, true));
            }

            return success;
        }

        public override async Task<bool> SendItems(SQLiteAsyncConnection connection, ISynchronizationService synchronizationService, int step, int maxSteps)
        {
            ISeminarService seminarService = Mvx.IoCProvider.Resolve<ISeminarService>();
            List<OrderSeminar> inserted = await seminarService.GetAllOrderSeminars(item => item.SyncStatus == SynchronizationStatus.Inserted);
            List<OrderSeminar> updated = await seminarService.GetAllOrderSeminars(item => item.SyncStatus == SynchronizationStatus.Updated);

            int insertedCount = inserted.Count;
            int updatedCount = updated.Count;

            // For example, with 3 inserted and 2 updated orders the total is 5. The first list
            // reports steps 1 to 3, and the second starts at 3 and reports steps 4 and 5.
            int maxSubSteps = insertedCount + updatedCount;

            bool success = await SendSeminars(connection, inserted, synchronizationService, seminarService, 0, maxSubSteps);
            // Updated orders are sent only if every inserted order succeeded.
            if (success) success = await SendSeminars(connection, updated, synchronizationService, seminarService, insertedCount, maxSubSteps);

            return success;
        }

        /// <summary>
        /// Stores the id of the first seminar entry and the first consultant entry returned by the
        /// server, or null when a list is missing or empty. It then has the seminar service handle
        /// the PDF for the order. These ids are sent back in later PUT payloads through
        /// GetSeminarWrapper.
        /// </summary>
        private async Task<OrderSeminar> HandleResponse(SeminarOrderWrapper response, SeminarOrderWrapper sendItem, OrderSeminar seminar, ISeminarService seminarService)
        {
            if (response == null || sendItem == null)
            {
                Logger.Warning($"response={response}, sendItem={sendItem}");
                return seminar;
            }

            seminar.ExternalSeminarId = response.SeminarOrderEntries?.FirstOrDefault()?.Id;
            seminar.ExternalConsultantId = response.ConsultantOrderEntries?.FirstOrDefault()?.Id;

            await seminarService.SendSeminarPdf(response, seminar);
            return seminar;
        }

        /// <summary>
        /// The local order Id is sent as order_number. Address fields that are null become empty
        /// strings, but Customer, its Address and its Location must all be non-null.
        /// </summary>
        private SeminarOrderWrapper GetSeminarWrapper(OrderSeminar seminarOrder)
        {
            SeminarOrderWrapper seminarWrapper = new SeminarOrderWrapper
            {
                ExternalId = seminarOrder.Id,
                SeminarOrderEntries = CreateOrderEntriesForItems(Seminar, seminarOrder.ExternalSeminarId, seminarOrder.ShoppingCartItemSeminar),
                ConsultantOrderEntries = CreateOrderEntriesForItems(Consultant, seminarOrder.ExternalConsultantId, seminarOrder.ShoppingCartItemConsultantUse),
                CustomerNumber = seminarOrder.CustomerId,
                Address = new SeminarRestAddress
                {
                    Salutation = seminarOrder.Customer.Address.Salutation ?? string.Empty,
                    Name1 = seminarOrder.Customer.Address.Name1 ?? string.Empty,
                    Name2 = seminarOrder.Customer.Address.Name2 ?? string.Empty,
                    Street = seminarOrder.Customer.Address.Location.Street ?? string.Empty,
                    HouseNumber = seminarOrder.Customer.Address.Location.Number ?? string.Empty,
                    PostalCode = seminarOrder.Customer.Address.Location.PostalCode ?? string.Empty,
                    City = seminarOrder.Customer.Address.Location.City ?? string.Empty
                }
            };

            return seminarWrapper;
        }

        /// <summary>
        /// Builds one entry per cart item, and every entry carries the same type and stored
        /// external id, or an empty string when none exists yet. Each item's Seminar must be
        /// non-null. A null item list yields an empty list.
        /// </summary>
        private List<OrderEntryWrapper> CreateOrderEntriesForItems<T>(string type, string id, List<T> items) where T : BaseShoppingCartItemSeminar
        {
            List<OrderEntryWrapper> entries = new List<OrderEntryWrapper>();
            if (items == null) return entries;

            foreach (T item in items)
            {
                entries.Add(new OrderEntryWrapper
                {
                    Type = type,
                    Id = id ?? string.Empty,
                    SeminarNumber = item.SeminarId,
                    Label = item.Seminar.FullDescription ?? string.Empty
                });
            }
            return entries;
        }
    }

    /// <summary>
    /// One line of a seminar order in the request and response JSON.
    /// </summary>
    public class OrderEntryWrapper
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("seminar_number")]
        public string SeminarNumber { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }
    }

    public class SeminarRestAddress
    {
        [JsonProperty("salutation")]
        public string Salutation { get; set; }

        [JsonProperty("name1")]
        public string Name1 { get; set; }

        [JsonProperty("name2")]
        public string Name2 { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("house_no")]
        public string HouseNumber { get; set; }

        [JsonProperty("zipcode")]
        public string PostalCode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }
    }

    /// <summary>
    /// Top-level JSON body sent to and returned by the seminars endpoint. The SQLite Ignore
    /// attribute keeps these properties from being mapped to database columns.
    /// </summary>
    public class SeminarOrderWrapper
    {
        [Ignore]
        [JsonProperty("order_number")]
        public string ExternalId { get; set; }

        [Ignore]
        [JsonProperty("address")]
        public SeminarRestAddress Address { get; set; }

        [Ignore]
        [JsonProperty("customer_number")]
        public string CustomerNumber { get; set; }

        [Ignore]
        [JsonProperty("seminar_order_entries")]
        public List<OrderEntryWrapper> SeminarOrderEntries { get; set; }

        [Ignore]
        [JsonProperty("consultant_order_entries")]
        public List<OrderEntryWrapper> ConsultantOrderEntries { get; set; }
    }
}
