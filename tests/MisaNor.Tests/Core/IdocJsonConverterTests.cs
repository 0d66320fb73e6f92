/*
 * Checks the JSON mapping between the REST wrappers and nested IDOC documents in both directions.
 * Reading goes through the same camel-case settings Refit is given, and writing through
 * JsonConvert's default settings. The cases cover nested segments that are flattened into wrapper
 * properties and nested again on output, dates in two formats, an unknown partner function, paths
 * missing from the document, a key that is the start of a longer key, and nulls left out rather
 * than written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MisaNor.Core.Models.Common;
using MisaNor.Core.Models.Customers;
using MisaNor.Core.Models.Orders;
using MisaNor.Core.RestWrapper.Orders;
using MisaNor.Core.RestWrapper.Customers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Xunit;

namespace MisaNor.Tests.Core
{
    public class IdocJsonConverterTests
    {
        /// <summary>
        /// The settings RestClientCreationService hands to Refit for every response body.
        /// </summary>
        private static readonly JsonSerializerSettings RefitSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        [Fact]
        public void ReadsCustomerPageFromIdoc()
        {
            // The customer's fields sit several segments deep, e.g. KUNNR under IDOC.E1KNA1M and
            // the partner functions under E1KNVVM.E1KNVPM, while the paging cursor sits under meta
            // beside IDOC.
            const string json = @"{""customers"": [{
                ""IDOC"": {
                    ""EDI_DC40"": {""DOCNUM"": ""0000000031000001"", ""CREDAT"": ""20240307""},
                    ""E1KNA1M"": {
                        ""KUNNR"": ""4711"", ""NAME1"": ""Anna"", ""NAME2"": ""Muster"", ""ORT01"": ""Berlin"",
                        ""PSTLZ"": ""10115"", ""STRAS"": ""Hauptstr. 5"", ""GBDAT"": ""19800215"",
                        ""E1KNVVM"": {""KONDA"": ""51"", ""E1KNVPM"": [
                            {""PARVW"": ""AG"", ""KUNN2"": ""0000004711""},
                            {""PARVW"": ""XX"", ""KUNN2"": ""0000004712""}]}}},
                ""meta"": {""cursor"": ""c-17""}}]}";

            // The checks below only pass if the upper-case IDOC keys are still found under the
            // camel-case resolver.
            CustomerListRestWrapper page = JsonConvert.DeserializeObject<CustomerListRestWrapper>(json, RefitSettings);

            CustomerAndDepedenciesRestWrapper item = Assert.Single(page.Customers);
            CustomerRestWrapper customer = item.Customer;
            Assert.Equal("c-17", item.Cursor);
            Assert.Equal("4711", customer.Id);
            Assert.Equal("0000000031000001", customer.DocNum);
            // CREDAT is read as a yyyyMMdd string and becomes a DateTime at midnight.
            Assert.Equal(new DateTime(2024, 3, 7), customer.CreationDate);
            Assert.True(customer.LoanCustomer);
            // Name is NAME1 and NAME2 joined by one space.
            Assert.Equal("Anna Muster", customer.Name);
            Assert.Equal(new DateTime(1980, 2, 15), customer.Address.Birthday);
            Assert.Equal(("Hauptstr. 5", "10115", "Berlin"),
                (customer.Address.Location.Street, customer.Address.Location.PostalCode, customer.Address.Location.City));
            // An unlisted partner function falls back to Unknown.
            Assert.Equal(new[] { CustomerPartnerrole.Purchaser, CustomerPartnerrole.Unknown },
                customer.PartnerRoles.Select(role => role.Role));
            // The second entry has the unknown XX function, yet it keeps its partner number with
            // every leading zero.
            Assert.Equal("0000004712", customer.PartnerRoles[1].AssignedCustomerId);
            // Paths missing from the document stay unset.
            Assert.Null(customer.DeleteFlag);
            Assert.Null(item.Dependencies);
        }

        [Fact]
        public void WritesCustomerChangeUnderCustomerRoot()
        {
            CustomerRestWrapper customer = new CustomerRestWrapper
            {
                Id = "0000004711",
                ChangeType = "update",
                MwCustomerNumber = "0000004711",
                CreationDate = new DateTime(2024, 3, 7),
                Address = new Address
                {
                    Name1 = "Anna",
                    Birthday = new DateTime(1980, 2, 15),
                    Location = new Location { Street = "Hauptstr. 5", PostalCode = "10115" }
                },
                PartnerRoles = new List<CustomerPartnerroleAssignment>
                {
                    new CustomerPartnerroleAssignment { Role = CustomerPartnerrole.Consignee, AssignedCustomerId = "0000004712" }
                }
            };

            // The customer is written with default settings and parsed back so that paths can be
            // queried; the whole customer sits under one top-level customer key.
            JObject sent = JObject.Parse(JsonConvert.SerializeObject(customer));

            JToken root = sent["customer"];
            // change_type and customer_number are snake-case keys beside IDOC, not inside it.
            Assert.Equal("update", (string)root["change_type"]);
            Assert.Equal("0000004711", (string)root["customer_number"]);
            // Each date has its own output format: CREDAT is written as yyyyMMdd, GBDAT as
            // yyyy-MM-dd.
            Assert.Equal("20240307", (string)root.SelectToken("IDOC.EDI_DC40.CREDAT"));
            Assert.Equal("0000004711", (string)root.SelectToken("IDOC.E1KNA1M.KUNNR"));
            Assert.Equal("Anna", (string)root.SelectToken("IDOC.E1KNA1M.NAME1"));
            Assert.Equal("Hauptstr. 5", (string)root.SelectToken("IDOC.E1KNA1M.STRAS"));
            Assert.Equal("1980-02-15", (string)root.SelectToken("IDOC.E1KNA1M.GBDAT"));
            JToken roles = root.SelectToken("IDOC.E1KNA1M.E1KNVVM.E1KNVPM");
            // The Consignee role goes out as partner function WE, as the first element of the
            // array under E1KNVVM.E1KNVPM.
            Assert.Equal("WE", (string)roles[0]["PARVW"]);
            Assert.Equal("0000004712", (string)roles[0]["KUNN2"]);
        }

        [Fact]
        public void LeavesMissingFieldUnsetBesideLongerKey()
        {
            // A customer without fashion attribute KATR1 but with sales stop KATR10.
            const string json = @"{""customers"": [{""IDOC"": {""E1KNA1M"": {""KUNNR"": ""4711"", ""KATR10"": ""01""}}}]}";

            CustomerListRestWrapper page = JsonConvert.DeserializeObject<CustomerListRestWrapper>(json, RefitSettings);

            // KATR10 begins with KATR1, so matching by the start of a key would also fill
            // AttributeFashion; only the exact key may fill it.
            Assert.Equal("01", page.Customers[0].Customer.AttributeState);
            Assert.Null(page.Customers[0].Customer.AttributeFashion);
        }

        [Theory]
        [InlineData(FreeType.None, null, null)]
        [InlineData(FreeType.FreeGood, "ZNRA", "Bitte vormittags liefern")]
        public void WritesOrderLeavingOutIgnoredNulls(FreeType freeType, string itemCategory, string text)
        {
            // One cart line of amount 2, whose FreeType decides the item category: FreeGood is
            // expected to give ZNRA, and None is expected to give no PSTYV key at all.
            OrderRestWrapper order = new OrderRestWrapper
            {
                ShoppingCartRestWrappers = new List<ShoppingCartRestWrapper<ShoppingCartItem>>
                {
                    new ShoppingCartRestWrapper<ShoppingCartItem> { Base = new ShoppingCartItem { FreeType = freeType }, Amount = 2 }
                },
                TextWrapper = text == null ? null : new OrderTextRestWrapper
                {
                    Id = "0001",
                    TextLineWrappers = new List<OrderTextLineRestWrapper> { new OrderTextLineRestWrapper { Line = text } }
                }
            };

            JObject sent = JObject.Parse(JsonConvert.SerializeObject(order));

            JToken position = sent.SelectToken("IDOC.E1EDP01[0]");
            Assert.Equal(2m, (decimal)position["MENGE"]);
            Assert.Equal(itemCategory, (string)position["PSTYV"]);
            // ContainsKey tells a missing key from a JSON null; the string cast above reads both
            // as null and cannot tell them apart.
            Assert.Equal(itemCategory != null, ((JObject)position).ContainsKey("PSTYV"));
            Assert.Equal(text, (string)sent.SelectToken("IDOC.E1EDKT1.E1EDKT2[0].TDLINE"));
            // The text segment must likewise be missing, not null, when there is no text.
            Assert.Equal(text != null, sent.SelectToken("IDOC.E1EDKT1") != null);
        }
    }
}
