// Stand-in for the company backend: host, log-in, downloads with version/cursor filtering and
// paging, and the calls outside the sync (documents, locations, update manifest, uploads of files).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace MisaNor.Backend
{
    /// <summary>
    /// Serves the calls of the app under /index.php/ on 127.0.0.1. Arguments: --port N (or
    /// --urls), --page-size N (items per page of the paged lists, default 2), --data DIR.
    /// </summary>
    public static partial class Program
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private static Store Data;
        private static int PageSize;

        public static void Main(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            string port = builder.Configuration["port"];
            if (port != null || builder.Configuration["urls"] == null)
            {
                builder.WebHost.UseUrls($"http://127.0.0.1:{port ?? "5080"}");
            }

            PageSize = Math.Max(1, int.Parse(builder.Configuration["page-size"] ?? "2"));
            string data = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "Data");
            Data = new Store(Directory.Exists(data) ? data : Path.Combine(builder.Environment.ContentRootPath, "Data"));

            WebApplication app = builder.Build();
            app.Use(async (ctx, next) =>
            {
                Normalize(ctx.Request);
                await next();
                Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
            });
            app.Use(async (ctx, next) =>
            {
                if (Authorize(ctx))
                {
                    await next();
                    return;
                }

                ctx.Response.StatusCode = 401;
                ctx.Response.ContentType = "application/json; charset=utf-8";
                await ctx.Response.WriteAsync(ErrorBody("unauthorized", "Kein gültiger Accesstoken.", "Authorization").ToJsonString(JsonOptions));
            });
            app.UseRouting();
            Map(app);
            MapUploads(app);
            app.Run();
        }

        /// <summary>
        /// Mends paths as clients send them: an escaped "/" (%2F) inside one segment, a "**" left
        /// before a segment, and an escaped "?" that put the query into the path.
        /// </summary>
        private static void Normalize(HttpRequest request)
        {
            string path = Regex.Replace(request.Path.Value ?? string.Empty, "%2F", "/", RegexOptions.IgnoreCase).Replace("/**", "/");
            int query = path.IndexOf('?');
            if (query >= 0)
            {
                string extra = path.Substring(query + 1);
                request.QueryString = new QueryString((request.QueryString.HasValue ? request.QueryString.Value + "&" : "?") + extra);
                path = path.Substring(0, query);
            }

            request.Path = path;
        }

        /// <summary>
        /// Every call under /index.php/ needs "Authorization: Accesstoken token="…"" with an issued
        /// token, except the log-in and the CSV export (token in the query).
        /// </summary>
        private static bool Authorize(HttpContext ctx)
        {
            string path = ctx.Request.Path.Value ?? string.Empty;
            if (!path.StartsWith("/index.php/") || path.EndsWith("/login") || path.StartsWith("/index.php/vacations/web/"))
            {
                return true;
            }

            Match token = Regex.Match(ctx.Request.Headers.Authorization.ToString(), "token=\"?([^\"\\s]+)");
            Session session = token.Success ? SessionOf(token.Groups[1].Value) : null;
            ctx.Items["session"] = session;
            return session != null;
        }

        private static Session SessionOf(string token)
        {
            lock (Data.Gate)
            {
                return Data.Sessions.TryGetValue(token, out Session session) && session.Expires > DateTime.UtcNow ? session : null;
            }
        }

        private static Session Me(HttpContext ctx) => (Session)ctx.Items["session"];

        private static JsonObject ErrorBody(string code, string message, params string[] fields) => new JsonObject
        {
            ["errorcode"] = code,
            ["errormessage"] = message,
            ["errorfields"] = new JsonArray(fields.Select(field => (JsonNode)field).ToArray()),
            ["errortrace"] = new JsonArray()
        };

        private static IResult Error(int status, string code, string message, params string[] fields) => Json(ErrorBody(code, message, fields), status);

        private static IResult Json(JsonNode node, int status = 200) => Results.Text(node?.ToJsonString(JsonOptions) ?? "null", "application/json; charset=utf-8", Encoding.UTF8, status);

        private static async Task<JsonObject> Body(HttpRequest request) => await Read(request) as JsonObject;

        private static async Task<JsonNode> Read(HttpRequest request)
        {
            try
            {
                return await JsonNode.ParseAsync(request.Body);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static void Map(WebApplication app)
        {
            app.MapPost("/index.php/auth/login", async (HttpContext ctx) =>
            {
                JsonObject body = await Body(ctx.Request);
                return Login((string)body?["username"], (string)body?["password"]);
            });
            app.MapPost("/index.php/login", async (HttpContext ctx) =>
            {
                IFormCollection form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
                return Login(form?["username"], form?["password"]);
            });
            app.MapPost("/index.php/auth/logout", Logout);
            app.MapPost("/index.php/logout", Logout);

            app.MapGet("/index.php/usersettings", (HttpContext ctx) =>
            {
                lock (Data.Gate)
                {
                    return Json(Data.SettingsOf(Me(ctx).District).DeepClone());
                }
            });
            app.MapPut("/index.php/usersettings", async (HttpContext ctx) =>
            {
                JsonObject body = await Body(ctx.Request);
                if (body == null)
                {
                    return Error(400, "invalid_body", "Benutzereinstellungen erwartet.");
                }

                lock (Data.Gate)
                {
                    JsonObject settings = Data.SettingsOf(Me(ctx).District);
                    foreach (string counter in new[] { "temp_customer_number", "temp_order_number", "temp_interested_person_id", "temp_customer_condition_number", "temp_contact_person_id" })
                    {
                        if (Store.Number((string)body[counter]) > Store.Number((string)settings[counter]))
                        {
                            settings[counter] = (string)body[counter];
                        }
                    }

                    if (body["mileages"] is JsonArray mileages)
                    {
                        settings["mileages"] = mileages.DeepClone();
                    }

                    return Json(settings.DeepClone());
                }
            });
            app.MapPut("/index.php/usersettings/{flag}", (HttpContext ctx, string flag) =>
            {
                string key = flag == "import_done" ? "force_import" : flag == "customers_resettet" ? "reset_customers" : null;
                if (key == null)
                {
                    return Error(404, "not_found", $"Unbekannte Einstellung {flag}.");
                }

                lock (Data.Gate)
                {
                    JsonObject settings = Data.SettingsOf(Me(ctx).District);
                    settings[key] = false;
                    settings[flag + "_at"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssK");
                    return Json(settings.DeepClone());
                }
            });

            app.MapGet("/index.php/invoices/{id}/documents", (string id) => File.Exists(InvoicePdf(id))
                ? Json(new JsonObject { ["pdf"] = Path.GetFileName(InvoicePdf(id)) })
                : Error(404, "not_found", $"Zur Rechnung {id} gibt es kein Dokument."));
            app.MapGet("/index.php/invoices/{id}/documents/pdf", (string id) => File.Exists(InvoicePdf(id))
                ? Results.File(File.ReadAllBytes(InvoicePdf(id)), "application/pdf", Path.GetFileName(InvoicePdf(id)))
                : Error(404, "not_found", $"Zur Rechnung {id} gibt es kein Dokument."));

            app.MapGet("/index.php/locations", (string location) =>
            {
                lock (Data.Gate)
                {
                    JsonNode found = FindLocation(location);
                    return found != null ? Json(found.DeepClone()) : Error(404, "not_found", $"Adresse {location} unbekannt.", "location");
                }
            });
            app.MapPost("/index.php/locations", async (HttpContext ctx) =>
            {
                JsonArray addresses = await Read(ctx.Request) as JsonArray;
                lock (Data.Gate)
                {
                    return Json(new JsonArray((addresses ?? new JsonArray()).Select(address => FindLocation((string)address)?.DeepClone()).ToArray()));
                }
            });

            app.MapGet("/app/updates", () =>
            {
                lock (Data.Gate)
                {
                    return Json(Data.Updates.DeepClone());
                }
            });

            app.MapPost("/index.php/applogs/{**kind}", async (HttpContext ctx, string kind) => Json(await Receive(ctx, "applogs/" + (kind ?? "app")), 201));
            app.MapPost("/index.php/bonusagreements", Handle(async ctx => Json(await Receive(ctx, "bonusagreements"), 201)));

            app.MapGet("/index.php/deletedcustomers", (HttpContext ctx) =>
            {
                lock (Data.Gate)
                {
                    Collection customers = Data.Lists["customers"];
                    Collection deleted = new Collection { Root = "customers", Versioned = false };
                    return Json(Page(ctx, "deletedcustomers", deleted, customers.Items.Where(item => !string.IsNullOrEmpty(Store.Str(item.Body, "IDOC.E1KNA1M.LOEVM")))));
                }
            });
            app.MapGet("/index.php/{**endpoint}", (HttpContext ctx, string endpoint) =>
            {
                lock (Data.Gate)
                {
                    return Data.Lists.TryGetValue(endpoint.TrimEnd('/'), out Collection list)
                        ? Json(Page(ctx, endpoint.TrimEnd('/'), list, list.Items))
                        : Error(404, "not_found", $"Unbekannter Endpunkt {endpoint}.");
                }
            });
        }

        private static IResult Login(string username, string password)
        {
            lock (Data.Gate)
            {
                if (username == null || !Data.Passwords.TryGetValue(username, out string expected) || expected != password)
                {
                    return Error(401, "invalid_credentials", "Benutzername oder Passwort falsch.", "username", "password");
                }

                JsonObject user = Data.User(username);
                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
                Session session = new Session { District = (string)user["district"], User = user, Expires = DateTime.UtcNow.AddHours(24) };
                Data.Sessions[token] = session;
                return Json(new JsonObject { ["accesstoken"] = token, ["expires_at"] = session.Expires.ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture) });
            }
        }

        private static IResult Logout(HttpContext ctx)
        {
            lock (Data.Gate)
            {
                string token = Data.Sessions.FirstOrDefault(item => item.Value == Me(ctx)).Key;
                Data.Sessions.Remove(token);
            }

            return Results.Text("logged out");
        }

        /// <summary>
        /// One page of a list. "?cursor=" or "?version=" keeps items newer than the value,
        /// "?moved=1" only moved ones, no query all. next_page repeats the query with the next page
        /// number, relative with a leading "/".
        /// </summary>
        private static JsonObject Page(HttpContext ctx, string name, Collection list, IEnumerable<Entry> items)
        {
            IQueryCollection query = ctx.Request.Query;
            long since = 0;
            if (list.Versioned)
            {
                since = Store.Number(query.ContainsKey("cursor") ? query["cursor"] : query["version"]);
                items = items.Where(item => item.Version > since && (query["moved"] != "1" || item.Moved));
            }

            List<Entry> all = items.OrderBy(item => item.Version).ToList();
            int size = list.Paged ? PageSize : Math.Max(1, all.Count);
            int pages = Math.Max(1, (all.Count + size - 1) / size);
            int page = Math.Clamp(int.TryParse(query["page"], out int asked) ? asked : 1, 1, pages);
            List<Entry> slice = all.Skip((page - 1) * size).Take(size).ToList();
            string rest = string.Join("&", query.Where(pair => pair.Key != "page").Select(pair => pair.Key + "=" + pair.Value));
            string Link(int number) => $"/index.php/{name}?{(rest.Length > 0 ? rest + "&" : string.Empty)}page={number}";
            JsonObject result = new JsonObject
            {
                [list.Root] = new JsonArray(slice.Select(item => item.Body.DeepClone()).ToArray()),
                ["total_number"] = all.Count,
                ["result_count"] = all.Count,
                ["page_number"] = page,
                ["page_count"] = slice.Count,
                ["num_pages"] = pages,
                ["total_pages"] = pages,
                ["result_pages"] = pages,
                ["next_page"] = page < pages ? Link(page + 1) : null,
                ["previous_page"] = page > 1 ? Link(page - 1) : null
            };
            if (list.TopVersion)
            {
                string version = Store.Pad(slice.Count > 0 ? slice.Max(item => item.Version) : since);
                result["version"] = version;
                result["cursor"] = version;
            }

            return result;
        }

        private static string InvoicePdf(string id) => Path.Combine(Data.DataDir, "Invoices", Path.GetFileName(id) + ".pdf");

        /// <summary>
        /// A held location whose search string is the address, or whose street, number and zip
        /// code all occur in it (compared without case, spaces and punctuation).
        /// </summary>
        private static JsonNode FindLocation(string address)
        {
            string Plain(string text) => Regex.Replace((text ?? string.Empty).ToLowerInvariant().Replace("ß", "ss"), "[^a-z0-9äöü]", string.Empty);
            string wanted = Plain(address);
            return wanted.Length == 0 ? null : Data.Locations.FirstOrDefault(location =>
                Plain((string)location["searchString"]) == wanted ||
                (wanted.Contains(Plain((string)location["streetName"] + (string)location["streetNumber"])) && wanted.Contains(Plain((string)location["zipcode"]))));
        }

        /// <summary>
        /// Keeps the files and fields of a multipart upload; the answer lists what was stored.
        /// </summary>
        private static async Task<JsonObject> Receive(HttpContext ctx, string kind)
        {
            IFormCollection form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : null;
            JsonObject stored = new JsonObject { ["kind"] = kind, ["district"] = Me(ctx).District, ["received_at"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssK") };
            JsonArray files = new JsonArray();
            foreach (IFormFile file in form?.Files ?? new FormFileCollection())
            {
                using MemoryStream bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                lock (Data.Gate)
                {
                    Data.Files[$"{kind}/{Data.Received.Count}/{file.FileName}"] = bytes.ToArray();
                }

                files.Add(new JsonObject { ["part"] = file.Name, ["name"] = file.FileName, ["size"] = bytes.Length });
            }

            foreach (string field in form?.Keys ?? new List<string>())
            {
                stored[field] = form[field].ToString();
            }

            stored["files"] = files;
            lock (Data.Gate)
            {
                Data.Received.Add(stored);
                return (JsonObject)stored.DeepClone();
            }
        }
    }
}
