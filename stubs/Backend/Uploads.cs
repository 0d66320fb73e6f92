// Stand-in for the company backend: the uploads of the sync (POST/PUT/DELETE). Each one changes
// what the stand-in holds, so the next download delivers it, and answers with the ids it gave.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace MisaNor.Backend
{
    public static partial class Program
    {
        /// <summary>
        /// Fields the app serializes along with its own models that the backend does not keep.
        /// </summary>
        private static readonly string[] LocalFields = { "syncStatus", "syncError", "page_number", "total_number", "num_pages", "result_count", "page_count", "total_pages", "result_pages", "next_page", "previous_page" };

        private static void MapUploads(WebApplication app)
        {
            app.MapPost("/index.php/orders", Handle(PostOrder));
            app.MapPost("/index.php/customerchanges", Handle(PostCustomerChange));
            app.MapPost("/index.php/interestedpersons", Handle(ctx => SaveInterestedPerson(ctx, null)));
            app.MapPut("/index.php/interestedpersons/{id}", (HttpContext ctx, string id) => SaveInterestedPerson(ctx, id));
            app.MapDelete("/index.php/interestedpersons/{id}", (HttpContext ctx, string id) => Remove(ctx, "interestedpersons", "id", id));
            app.MapPost("/index.php/dailyreports", Handle(PostDailyReport));
            app.MapPost("/index.php/customerconditions", Handle(PostCondition));
            app.MapPost("/index.php/extendedcustomerdatasets", Handle(ctx => SaveExtended(ctx, null)));
            app.MapPut("/index.php/extendedcustomerdatasets/{id}", (HttpContext ctx, string id) => SaveExtended(ctx, id));
            app.MapPost("/index.php/seminars", Handle(ctx => SaveSeminar(ctx, null)));
            app.MapPut("/index.php/seminars/{id}", (HttpContext ctx, string id) => SaveSeminar(ctx, id));
            app.MapPost("/index.php/seminars/{id}/{kind}", (HttpContext ctx, string id, string kind) => kind == "seminarpdf" || kind == "consultantpdf"
                ? StoreFile(ctx, $"seminars/{id}/{kind}", () => Data.Seminars.ContainsKey(id))
                : Task.FromResult(Error(404, "not_found", $"Unbekanntes Dokument {kind}.")));
            app.MapPost("/index.php/tours", Handle(ctx => SaveTour(ctx, null)));
            app.MapPut("/index.php/tours/{id}", (HttpContext ctx, string id) => SaveTour(ctx, id));
            app.MapDelete("/index.php/tours/{id}", (HttpContext ctx, string id) => Remove(ctx, "tours", "id", id));
            app.MapPost("/index.php/vacations", Handle(PostVacation));
            app.MapPut("/index.php/vacations/{id}/status", (HttpContext ctx, string id) => DecideVacation(ctx, id, false));
            app.MapPost("/index.php/vacations/{id}/cancellation", (HttpContext ctx, string id) => Cancel(ctx, id));
            app.MapPut("/index.php/vacations/{id}/cancellation/status", (HttpContext ctx, string id) => DecideVacation(ctx, id, true));
            app.MapPost("/index.php/vacations/{id}/pdf", (HttpContext ctx, string id) => StoreFile(ctx, $"vacations/{id}/pdf", () => Vacation(id) != null));
            app.MapGet("/index.php/vacations/{id}/pdf", (string id) => VacationPdf(id));
            app.MapGet("/index.php/vacations/web/export", (string month, string year, string access_token) => Export(month, year, access_token));
        }

        /// <summary>
        /// Handlers taking only the HttpContext would bind as RequestDelegate and lose their result.
        /// </summary>
        private static Delegate Handle(Func<HttpContext, Task<IResult>> handler) => handler;

        /// <summary>
        /// A copy without the app's local fields and without nulls: the app's reader cannot take
        /// a null where it expects an IDoc-read object (a user's personalCustomer, for example).
        /// </summary>
        private static JsonObject Clean(JsonObject body)
        {
            JsonObject clean = (JsonObject)body.DeepClone();
            foreach (string field in LocalFields)
            {
                clean.Remove(field);
            }

            DropNulls(clean);
            return clean;
        }

        private static void DropNulls(JsonNode node)
        {
            if (node is JsonObject item)
            {
                foreach (string key in item.Where(pair => pair.Value == null).Select(pair => pair.Key).ToList())
                {
                    item.Remove(key);
                }
            }

            foreach (JsonNode child in node is JsonObject owner ? owner.Select(pair => pair.Value) : node is JsonArray array ? array : Enumerable.Empty<JsonNode>())
            {
                DropNulls(child);
            }
        }

        /// <summary>
        /// The held user named by the app's user object (by district), else the caller.
        /// </summary>
        private static JsonNode UserOf(HttpContext ctx, JsonNode named) => (Data.User(Store.Str(named, "district")) ?? Me(ctx).User).DeepClone();

        private static string Now() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);

        private static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>
        /// Reads IDoc and app numbers: "12.50", "-5", "5.00-" (SAP minus) and "5,00" (German).
        /// </summary>
        private static decimal Dec(JsonNode node)
        {
            string text = node is JsonValue ? node.ToString().Trim() : string.Empty;
            text = text.Contains(',') ? text.Replace(".", string.Empty).Replace(',', '.') : text;
            bool negative = text.EndsWith("-");
            decimal.TryParse(text.TrimEnd('-'), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal value);
            return negative ? -value : value;
        }

        /// <summary>
        /// The segment list under key, made an array if the writer sent a single object.
        /// </summary>
        private static JsonArray List(JsonObject parent, string key)
        {
            if (parent[key] is JsonArray array)
            {
                return array;
            }

            JsonArray list = new JsonArray();
            if (parent[key] is JsonObject single)
            {
                parent.Remove(key);
                list.Add(single);
            }

            parent[key] = list;
            return list;
        }

        private static JsonObject Segment(IEnumerable<JsonObject> segments, string key, string value) => segments.FirstOrDefault(segment => Store.Str(segment, key) == value);

        private static string Reference(JsonNode idoc, string qualifier) => Store.Str(Segment(Store.Segments(idoc, "E1EDK02"), "QUALF", qualifier), "BELNR");

        private static int NextId(string list) => Data.Lists[list].Items.Select(item => (int)Store.Number(Store.Str(item.Body, "id"))).DefaultIfEmpty().Max() + 1;

        /// <summary>
        /// POST orders: an order number the stand-in already holds is refused with
        /// order_number_already_exists; otherwise the order is kept as the backend would deliver it.
        /// </summary>
        private static async Task<IResult> PostOrder(HttpContext ctx)
        {
            JsonObject body = await Body(ctx.Request);
            JsonObject idoc = body?["IDOC"] as JsonObject ?? body;
            string number = Reference(idoc, "007") ?? Reference(idoc, "002");
            if (number == null)
            {
                return Error(400, "order_number_missing", "Auftrag ohne Auftragsnummer (E1EDK02, QUALF 007).", "E1EDK02");
            }

            lock (Data.Gate)
            {
                if (Data.Find("orders", order => Reference(order["IDOC"], "007") == number || Reference(order["IDOC"], "002") == number) != null)
                {
                    return Error(409, "order_number_already_exists", $"Die Auftragsnummer {number} ist bereits vergeben.", "E1EDK02.BELNR");
                }

                JsonObject order = new JsonObject { ["IDOC"] = Complete(Clean(idoc)) };
                Data.Add(Data.Lists["orders"], order);
                Data.Count(number, "temp_order_number");
                return Json(order.DeepClone(), 201);
            }
        }

        /// <summary>
        /// What the backend adds to an order it takes in: the consignee (the buyer unless another
        /// is named), the creation date, the gross price of each position from the held PR00
        /// conditions, and the totals (E1EDS01: 001 gross, 002 net).
        /// </summary>
        private static JsonObject Complete(JsonObject idoc)
        {
            JsonArray partners = List(idoc, "E1EDKA1");
            JsonObject buyer = Segment(partners.OfType<JsonObject>(), "PARVW", "AG");
            if (buyer != null && Segment(partners.OfType<JsonObject>(), "PARVW", "WE") == null)
            {
                partners.Add(new JsonObject { ["PARVW"] = "WE", ["PARTN"] = Store.Str(buyer, "PARTN") ?? Store.Str(buyer, "KUNN2") });
            }

            JsonArray dates = List(idoc, "E1EDK03");
            if (Segment(dates.OfType<JsonObject>(), "IDDAT", "012") == null)
            {
                string created = Store.Str(Segment(dates.OfType<JsonObject>(), "IDDAT", "029"), "DATUM");
                dates.Add(new JsonObject { ["IDDAT"] = "012", ["DATUM"] = created ?? DateTime.Now.ToString("yyyy-MM-dd") });
            }

            decimal gross = 0;
            decimal net = 0;
            foreach (JsonObject position in List(idoc, "E1EDP01").OfType<JsonObject>())
            {
                string material = Store.Str(Segment(Store.Segments(position, "E1EDP19"), "QUALF", "002"), "IDTNR");
                JsonObject unitPrice = Data.Lists["customerconditions"].Items.Select(item => item.Body).LastOrDefault(item =>
                    Store.Str(item, "IDOC.E1KOMG.KSCHL") == "PR00" && Store.Str(item, "IDOC.E1KOMG.MATNR") == material);
                decimal price = Dec(position["MENGE"]) * Dec(Store.Get(unitPrice, "IDOC.E1KOMG.E1KONH.E1KONP.KBETR"));
                position["PSTYV"] ??= "TAN";
                JsonArray conditions = List(position, "E1EDP05");
                if (Segment(conditions.OfType<JsonObject>(), "KSCHL", "PR00") == null)
                {
                    conditions.Add(new JsonObject { ["KSCHL"] = "PR00", ["BETRG"] = Money(price) });
                }

                JsonObject fixedNet = Segment(conditions.OfType<JsonObject>(), "KSCHL", "ZNET");
                JsonObject discount = Segment(conditions.OfType<JsonObject>(), "KSCHL", "ZSP1");
                bool free = Store.Str(position, "PSTYV") != "TAN";
                gross += price;
                net += free ? 0 : fixedNet?["BETRG"] != null ? Dec(fixedNet["BETRG"]) : price * (1 + Dec(discount?["KPERC"]) / 100);
            }

            idoc["E1EDS01"] = new JsonArray(new JsonObject { ["SUMID"] = "001", ["SUMME"] = Money(gross) }, new JsonObject { ["SUMID"] = "002", ["SUMME"] = Money(net) });
            return idoc;
        }

        /// <summary>
        /// POST customerchanges: kept as a pending change (customer_changes) with the sent customer
        /// IDoc, until the office decides it.
        /// </summary>
        private static async Task<IResult> PostCustomerChange(HttpContext ctx)
        {
            JsonObject body = await Body(ctx.Request);
            JsonObject customer = body?["customer"] as JsonObject ?? body;
            customer = customer == null ? null : Clean(customer);
            string number = Store.Str(customer, "customer_number") ?? Store.Str(customer, "IDOC.E1KNA1M.KUNNR");
            string type = Store.Str(customer, "change_type");
            if (number == null || (type != "insert" && type != "update" && type != "delete"))
            {
                return Error(400, "invalid_customer_change", "Kundennummer und Änderungsart (insert, update, delete) erwartet.", "customer_number", "change_type");
            }

            lock (Data.Gate)
            {
                Collection changes = Data.Lists["customerchanges"];
                JsonObject change = new JsonObject
                {
                    ["id"] = (changes.Items.Count + 1).ToString(),
                    ["changed_by"] = Me(ctx).District,
                    ["state"] = "pending",
                    ["customer_number"] = number,
                    ["change_type"] = type,
                    ["reason"] = customer["reason"]?.DeepClone(),
                    ["opt_reason"] = customer["opt_reason"]?.DeepClone(),
                    ["IDOC"] = customer["IDOC"]?.DeepClone(),
                    ["address2"] = customer["address2"]?.DeepClone()
                };
                Data.Add(changes, new JsonObject { ["customer"] = change });
                Data.Count(number, "temp_customer_number");
                foreach (JsonObject person in Store.Segments(customer, "IDOC.E1KNA1M.E1KNVKM"))
                {
                    Data.Count(Store.Str(person, "PARNR"), "temp_contact_person_id");
                }

                return Json(change.DeepClone(), 201);
            }
        }

        /// <summary>
        /// POST interestedpersons refuses a held id with interested_person_id_already_exists;
        /// PUT interestedpersons/{id} replaces a held one.
        /// </summary>
        private static async Task<IResult> SaveInterestedPerson(HttpContext ctx, string id)
        {
            JsonObject body = await Body(ctx.Request);
            JsonObject person = body != null && body["id"] == null && body.Count == 1 && body.First().Value is JsonObject inner ? inner : body;
            string personId = id ?? Store.Str(person, "id");
            if (personId == null)
            {
                return Error(400, "id_missing", "Interessent ohne id.", "id");
            }

            lock (Data.Gate)
            {
                Entry held = Data.Find("interestedpersons", item => Store.Str(item, "id") == personId);
                if (id == null && held != null && held.Body["deleted_at"] == null)
                {
                    return Error(409, "interested_person_id_already_exists", $"Die Interessenten-Id {personId} ist bereits vergeben.", "id");
                }

                if (id != null && held == null)
                {
                    return Error(404, "not_found", $"Interessent {id} unbekannt.");
                }

                person = Clean(person);
                person["id"] = personId;
                person.Remove("deleted_at");
                person["created_by"] ??= Me(ctx).District;
                Data.Add(Data.Lists["interestedpersons"], person, held);
                Data.Count(personId, "temp_interested_person_id");
                return Json(person.DeepClone(), id == null ? 201 : 200);
            }
        }

        /// <summary>
        /// DELETE of a tour or interested person: kept with deleted_at, so other devices learn of it.
        /// </summary>
        private static IResult Remove(HttpContext ctx, string list, string key, string id)
        {
            lock (Data.Gate)
            {
                Entry held = Data.Find(list, item => Store.Str(item, key) == id);
                if (held == null)
                {
                    return Error(404, "not_found", $"{id} unbekannt.");
                }

                held.Body["deleted_at"] = Now();
                Data.Add(Data.Lists[list], held.Body, held);
                return Json(held.Body.DeepClone());
            }
        }

        /// <summary>
        /// POST dailyreports: one report per employee and day; a second one for that day replaces it.
        /// </summary>
        private static async Task<IResult> PostDailyReport(HttpContext ctx)
        {
            JsonObject report = await Body(ctx.Request);
            if (report == null || report["year"] == null || report["month"] == null || report["day"] == null)
            {
                return Error(400, "invalid_daily_report", "Tagesbericht ohne Datum.", "year", "month", "day");
            }

            lock (Data.Gate)
            {
                report = Clean(report);
                report["employee"] ??= Me(ctx).District;
                string Day(JsonObject item) => $"{Store.Str(item, "employee")}/{Store.Number(Store.Str(item, "year"))}/{Store.Number(Store.Str(item, "month"))}/{Store.Number(Store.Str(item, "day"))}";
                Entry held = Data.Find("dailyreports", item => Day(item) == Day(report));
                Data.Add(Data.Lists["dailyreports"], report, held);
                return Json(report.DeepClone(), 201);
            }
        }

        /// <summary>
        /// POST customerconditions: the app's percentage discount becomes a ZSP1 condition IDoc;
        /// its condition table follows from customer or customer group and the product level.
        /// </summary>
        private static async Task<IResult> PostCondition(HttpContext ctx)
        {
            JsonObject discount = await Body(ctx.Request);
            string number = Store.Str(discount, "customer_condition_number");
            string owner = Store.Str(discount, "customer_number");
            string locator = Store.Str(discount, "product_hierarchy");
            if (number == null || owner == null || locator == null)
            {
                return Error(400, "invalid_condition", "Kondition ohne Nummer, Kunde oder Produkthierarchie.", "customer_condition_number", "customer_number", "product_hierarchy");
            }

            bool group = owner.Length <= 2;
            string table = group ? (locator.Length <= 2 ? "997" : "911") : locator.Length <= 2 ? "907" : locator.Length >= 9 ? "913" : "912";
            JsonObject header = new JsonObject
            {
                ["KSCHL"] = "ZSP1", ["KOTABNR"] = table, [group ? "KDGRP" : "KUNNR"] = owner, ["VAKEY"] = owner + locator,
                ["E1KONH"] = new JsonObject
                {
                    ["KNUMH"] = number,
                    ["DATAB"] = Store.Str(discount, "start_date")?.Substring(0, 10),
                    ["DATBI"] = Store.Str(discount, "end_date")?.Substring(0, 10),
                    ["E1KONP"] = new JsonObject { ["KBETR"] = Money(Math.Abs(Dec(discount["discount"]))), ["KONWA"] = "%", ["LOEVM_KO"] = Store.Str(discount, "type") == "delete" ? "X" : string.Empty }
                }
            };
            lock (Data.Gate)
            {
                Entry held = Data.Find("customerconditions", item => Store.Str(item, "IDOC.E1KOMG.E1KONH.KNUMH") == number);
                Data.Add(Data.Lists["customerconditions"], new JsonObject { ["IDOC"] = new JsonObject { ["E1KOMG"] = header } }, held);
                Data.Count(number, "temp_customer_condition_number");
                return Json(discount.DeepClone(), 201);
            }
        }

        /// <summary>
        /// POST extendedcustomerdatasets gives the data set of a customer an id (one per customer);
        /// PUT extendedcustomerdatasets/{id} replaces it.
        /// </summary>
        private static async Task<IResult> SaveExtended(HttpContext ctx, string id)
        {
            JsonObject body = await Body(ctx.Request);
            if (body == null || Store.Str(body, "customer_number") == null)
            {
                return Error(400, "invalid_data_set", "Datensatz ohne Kundennummer.", "customer_number");
            }

            lock (Data.Gate)
            {
                Entry held = Data.Find("extendedcustomerdatasets", item => id != null ? Store.Str(item, "id") == id : Store.Str(item, "customer_number") == Store.Str(body, "customer_number"));
                if (id != null && held == null)
                {
                    return Error(404, "not_found", $"Datensatz {id} unbekannt.");
                }

                JsonObject data = Clean(body);
                data["id"] = held != null ? Store.Str(held.Body, "id") : NextId("extendedcustomerdatasets").ToString();
                Data.Add(Data.Lists["extendedcustomerdatasets"], data, held);
                return Json(data.DeepClone(), held == null ? 201 : 200);
            }
        }

        /// <summary>
        /// POST seminars / PUT seminars/{id}: keeps the seminar order, gives its entry lists ids
        /// and delivers it as an order (seminar positions) in the orders download.
        /// </summary>
        private static async Task<IResult> SaveSeminar(HttpContext ctx, string id)
        {
            JsonObject seminar = await Body(ctx.Request);
            string number = id ?? Store.Str(seminar, "order_number");
            if (string.IsNullOrEmpty(number) || Store.Str(seminar, "customer_number") == null)
            {
                return Error(400, "invalid_seminar_order", "Seminarauftrag ohne Auftrags- oder Kundennummer.", "order_number", "customer_number");
            }

            lock (Data.Gate)
            {
                if (id != null && !Data.Seminars.ContainsKey(id))
                {
                    return Error(404, "not_found", $"Seminarauftrag {id} unbekannt.");
                }

                seminar = Clean(seminar);
                seminar["order_number"] = number;
                foreach ((string key, string suffix) in new[] { ("seminar_order_entries", "S"), ("consultant_order_entries", "B") })
                {
                    foreach (JsonObject entry in Store.Segments(seminar, key).Where(entry => string.IsNullOrEmpty(Store.Str(entry, "id"))))
                    {
                        entry["id"] = $"{number}-{suffix}";
                    }
                }

                Data.Seminars[number] = seminar;
                string customer = Store.Str(seminar, "customer_number");
                JsonObject idoc = new JsonObject
                {
                    ["E1EDK14"] = new JsonArray(new JsonObject { ["QUALF"] = "012", ["ORGID"] = "ZTAA" }),
                    ["E1EDKA1"] = new JsonArray(new JsonObject { ["PARVW"] = "AG", ["PARTN"] = customer }),
                    ["E1EDK02"] = new JsonArray(new JsonObject { ["QUALF"] = "007", ["BELNR"] = number }),
                    ["E1EDP01"] = new JsonArray(Store.Segments(seminar, "seminar_order_entries").Select(entry => (JsonNode)new JsonObject
                    {
                        ["MENGE"] = "1",
                        ["E1EDP19"] = new JsonArray(new JsonObject { ["QUALF"] = "002", ["IDTNR"] = Store.Str(entry, "seminar_number"), ["KTEXT"] = Store.Str(entry, "label") })
                    }).ToArray())
                };
                Entry order = Data.Find("orders", item => Reference(item["IDOC"], "007") == number);
                Data.Add(Data.Lists["orders"], new JsonObject { ["IDOC"] = Complete(idoc) }, order);
                Data.Count(number, "temp_order_number");
                return Json(seminar.DeepClone(), id == null ? 201 : 200);
            }
        }

        /// <summary>
        /// POST tours / PUT tours/{id}: the tour belongs to the district of its customers (the
        /// caller's district when it has none); customers keep the order they were sent in.
        /// </summary>
        private static async Task<IResult> SaveTour(HttpContext ctx, string id)
        {
            JsonObject body = await Body(ctx.Request);
            string identifier = Store.Str(body, "tour_identifier");
            if (identifier == null)
            {
                return Error(400, "invalid_tour", "Tour ohne Kennung.", "tour_identifier");
            }

            lock (Data.Gate)
            {
                Entry held = id != null ? Data.Find("tours", item => Store.Str(item, "id") == id) : null;
                if (id != null && held == null)
                {
                    return Error(404, "not_found", $"Tour {id} unbekannt.");
                }

                List<string> customers = (body["customer_numbers"] as JsonArray ?? new JsonArray())
                    .Select(item => item is JsonObject entry ? Store.Str(entry, "customer_number") : item?.ToString()).ToList();
                string district = Store.Str(held?.Body, "district")
                                  ?? customers.Select(customer => Store.Str(Data.Find("customers", item => Store.Str(item, "IDOC.E1KNA1M.KUNNR") == customer)?.Body, "IDOC.E1KNA1M.E1KNVVM.BZIRK")).FirstOrDefault(item => item != null)
                                  ?? Me(ctx).District;
                held ??= Data.Find("tours", item => Store.Str(item, "district") == district && Store.Str(item, "tour_identifier") == identifier && item["deleted_at"] == null);
                JsonObject tour = new JsonObject
                {
                    ["id"] = held != null ? (int)Store.Number(Store.Str(held.Body, "id")) : NextId("tours"),
                    ["tour_identifier"] = identifier,
                    ["district"] = district,
                    ["description"] = Store.Str(body, "description"),
                    ["customer_numbers"] = new JsonArray(customers.Select((customer, index) => (JsonNode)new JsonObject { ["customer_number"] = customer, ["position"] = index + 1 }).ToArray())
                };
                Data.Add(Data.Lists["tours"], tour, held);
                return Json(tour.DeepClone(), id == null ? 201 : 200);
            }
        }

        private static Entry Vacation(string id) => Data.Find("vacations", item => Store.Str(item, "id") == id);

        /// <summary>
        /// POST vacations: the request gets its id and waits for the decider ("undecided").
        /// </summary>
        private static async Task<IResult> PostVacation(HttpContext ctx)
        {
            JsonObject body = await Body(ctx.Request);
            if (!(body?["periods"] is JsonArray periods) || periods.Count == 0)
            {
                return Error(400, "invalid_vacation", "Urlaubsantrag ohne Zeiträume.", "periods");
            }

            lock (Data.Gate)
            {
                JsonObject request = Clean(body);
                request["id"] = NextId("vacations");
                request["status"] = "undecided";
                request["submitted_at"] = Now();
                request["decided_by"] = null;
                request["employee"] = UserOf(ctx, request["employee"]);

                Data.Add(Data.Lists["vacations"], request);
                return Json(request.DeepClone(), 201);
            }
        }

        /// <summary>
        /// POST vacations/{id}/cancellation: the request gets a cancellation waiting for decision.
        /// </summary>
        private static async Task<IResult> Cancel(HttpContext ctx, string id)
        {
            JsonObject body = await Body(ctx.Request) ?? new JsonObject();
            lock (Data.Gate)
            {
                Entry held = Vacation(id);
                if (held == null)
                {
                    return Error(404, "not_found", $"Urlaubsantrag {id} unbekannt.");
                }

                JsonObject cancellation = Clean(body);
                cancellation["id"] = held.Body["id"]?.DeepClone();
                cancellation["status"] = "undecided";
                cancellation["submitted_at"] = Now();
                held.Body["cancellation"] = cancellation;
                Data.Add(Data.Lists["vacations"], held.Body, held);
                return Json(cancellation.DeepClone(), 201);
            }
        }

        /// <summary>
        /// PUT vacations/{id}/status and …/cancellation/status: the decider's answer (status,
        /// decider_note); the caller is the decider unless decided_by names one.
        /// </summary>
        private static async Task<IResult> DecideVacation(HttpContext ctx, string id, bool cancellation)
        {
            JsonObject body = await Body(ctx.Request) ?? new JsonObject();
            string status = Store.Str(body, "status");
            if (status != "accepted" && status != "rejected" && status != "undecided" && status != "cancelled")
            {
                return Error(400, "invalid_status", "Status accepted, rejected, undecided oder cancelled erwartet.", "status");
            }

            lock (Data.Gate)
            {
                Entry held = Vacation(id);
                JsonObject target = cancellation ? held?.Body["cancellation"] as JsonObject : held?.Body;
                if (target == null)
                {
                    return Error(404, "not_found", $"Urlaubsantrag {id} oder seine Stornierung unbekannt.");
                }

                target["status"] = status;
                target["decider_note"] = Store.Str(body, "decider_note");
                target["decided_by"] = UserOf(ctx, body["decided_by"]);
                Data.Add(Data.Lists["vacations"], held.Body, held);
                return Json(target.DeepClone());
            }
        }

        /// <summary>
        /// Keeps the file of a multipart upload (first file part) under key if exists() holds.
        /// </summary>
        private static async Task<IResult> StoreFile(HttpContext ctx, string key, Func<bool> exists)
        {
            IFormFile file = ctx.Request.HasFormContentType ? (await ctx.Request.ReadFormAsync()).Files.FirstOrDefault() : null;
            if (file == null)
            {
                return Error(400, "file_missing", "Multipart-Upload mit Datei erwartet.", "file");
            }

            using MemoryStream bytes = new MemoryStream();
            await file.CopyToAsync(bytes);
            lock (Data.Gate)
            {
                if (!exists())
                {
                    return Error(404, "not_found", $"{key} gehört zu keinem bekannten Objekt.");
                }

                Data.Files[key] = bytes.ToArray();
                return Json(new JsonObject { ["file"] = key, ["name"] = file.FileName, ["size"] = bytes.Length }, 201);
            }
        }

        /// <summary>
        /// The uploaded (signed) PDF of a vacation request, else the one the backend makes from it.
        /// </summary>
        private static IResult VacationPdf(string id)
        {
            lock (Data.Gate)
            {
                if (Data.Files.TryGetValue($"vacations/{id}/pdf", out byte[] uploaded))
                {
                    return Results.File(uploaded, "application/pdf", $"{id}.pdf");
                }

                JsonObject request = Vacation(id)?.Body;
                if (request == null)
                {
                    return Error(404, "not_found", $"Urlaubsantrag {id} unbekannt.");
                }

                List<string> lines = new List<string>
                {
                    $"Urlaubsantrag {id}",
                    $"Mitarbeiter: {Store.Str(request, "employee.district")} ({Store.Str(request, "employee.personnelNumber")})",
                    $"Eingereicht: {Store.Str(request, "submitted_at")}",
                    $"Status: {Store.Str(request, "status")}"
                };
                lines.AddRange(Store.Segments(request, "periods").Select(period => $"{Store.Str(period, "type")}: {Store.Str(period, "begin")} bis {Store.Str(period, "end")} {Store.Str(period, "notice")}"));
                lines.Add($"Entschieden von: {Store.Str(request, "decided_by.district")} {Store.Str(request, "decider_note")}");
                return Results.File(Pdf(lines), "application/pdf", $"{id}.pdf");
            }
        }

        /// <summary>
        /// GET vacations/web/export: the periods of the month as CSV (";"-separated), token in the query.
        /// </summary>
        private static IResult Export(string month, string year, string token)
        {
            if (SessionOf(token ?? string.Empty) == null)
            {
                return Error(401, "unauthorized", "Kein gültiger access_token.", "access_token");
            }

            string prefix = $"{Store.Number(year):D4}-{Store.Number(month):D2}";
            StringBuilder csv = new StringBuilder("Bezirk;Personalnummer;Art;Beginn;Ende;Status;Bemerkung\n");
            lock (Data.Gate)
            {
                foreach (JsonObject request in Data.Lists["vacations"].Items.Select(item => item.Body))
                {
                    foreach (JsonObject period in Store.Segments(request, "periods").Where(period =>
                        string.CompareOrdinal(Store.Str(period, "begin"), prefix + "-31") <= 0 && string.CompareOrdinal(Store.Str(period, "end"), prefix + "-01") >= 0))
                    {
                        csv.AppendJoin(';', Store.Str(request, "employee.district"), Store.Str(request, "employee.personnelNumber"), Store.Str(period, "type"),
                            Store.Str(period, "begin"), Store.Str(period, "end"), Store.Str(request, "status"), Store.Str(period, "notice")).Append('\n');
                    }
                }
            }

            return Results.Text(csv.ToString(), "text/csv; charset=utf-8", Encoding.UTF8);
        }

        /// <summary>
        /// A one-page PDF (A4, Helvetica, WinAnsi) with the lines as text.
        /// </summary>
        private static byte[] Pdf(IEnumerable<string> lines)
        {
            string text = "BT /F1 11 Tf 14 TL 50 800 Td" + string.Concat(lines.Select(line => " (" + line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '")) + " ET";
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {Encoding.Latin1.GetByteCount(text)} >>\nstream\n{text}\nendstream"
            };
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }

            int table = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            offsets.ForEach(offset => pdf.Append($"{offset:D10} 00000 n \n"));
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{table}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
