// Stand-in for the company backend: the data it holds in memory, seeded at start from the files in Data/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MisaNor.Backend
{
    /// <summary>
    /// One held item with the version the stand-in gave it. Moved items are also served to the
    /// "moved=1" re-get.
    /// </summary>
    public sealed class Entry
    {
        public JsonObject Body;
        public long Version;
        public bool Moved;
    }

    /// <summary>
    /// A list served by one GET endpoint: the root key of the answer, where an item carries its
    /// version and cursor (dotted paths, null when the item has none) and whether it is filtered
    /// by version and split into pages.
    /// </summary>
    public sealed class Collection
    {
        public string Root;
        public string VersionPath;
        public string CursorPath;
        public bool Versioned = true;
        public bool Paged = true;
        public bool TopVersion;
        public readonly List<Entry> Items = new List<Entry>();
    }

    /// <summary>
    /// A logged-in user: the token's owner and its expiry.
    /// </summary>
    public sealed class Session
    {
        public string District;
        public JsonObject User;
        public DateTime Expires;
    }

    /// <summary>
    /// Everything the stand-in holds. Callers lock Gate around reads and changes.
    /// </summary>
    public sealed class Store
    {
        private const string Idoc = "IDOC.EDI_DC40.DOCNUM";

        /// <summary>
        /// Versions start above the fixed first versions the app asks for (orders, keyfigures).
        /// </summary>
        private long _version = 30000000;

        public readonly object Gate = new object();
        public readonly string DataDir;
        public readonly Dictionary<string, Collection> Lists = new Dictionary<string, Collection>();
        public readonly Dictionary<string, string> Passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly Dictionary<string, JsonObject> Settings = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, JsonObject> Seminars = new Dictionary<string, JsonObject>();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<JsonObject> Received = new List<JsonObject>();
        public readonly JsonArray Locations;
        public readonly JsonObject Updates;

        public Store(string dataDir)
        {
            DataDir = dataDir;
            Define("customers", "customers", Idoc, "meta.cursor");
            Define("addresses", "addresses", Idoc, "cursor");
            Define("addresses2", "addresses2", Idoc, "cursor");
            Define("addresses3", "addresses3", Idoc, "cursor");
            Define("materials", "materials", Idoc, "meta.cursor");
            Define("customerconditions", "customer_conditions", Idoc, "cursor");
            Define("orders", "orders", Idoc, "cursor");
            Define("invoices", "invoices", Idoc, "cursor");
            Define("keyfigures", "keyfigures", Idoc, "cursor");
            Define("customerchanges", "customer_changes", "customer.version", "customer.cursor");
            Define("vacations", "vacations", "docNum", "cursor");
            Define("indications", "indications", "version", "cursor");
            Define("interestedpersons", "interested_persons", "version", "cursor");
            Define("dailyreports", "daily_reports", "version", "cursor");
            Define("tours", "tours", "version", "cursor");
            Define("extendedcustomerdatasets", "extended_customer_data_sets", "version", "cursor");
            Define("customerdeletereasons", "customer_delete_reasons", "version", "cursor").Paged = false;
            Define("customerchangereasons", "customer_change_reasons", "version", "cursor").Paged = false;
            Define("products", "products", null, "cursor").TopVersion = true;
            Collection hierarchy = Define("producthierarchy", "product_hierarchy", null, null);
            hierarchy.TopVersion = true;
            hierarchy.Paged = false;
            Define("bonus-references", "bonus_references", null, null, false);
            Define("users", "users", null, null, false);
            foreach (string kind in new[] { "aufsd", "katr1", "katr2", "katr3", "katr6", "katr7", "katr8", "katr10", "kdgrp", "vsart", "auftr", "zterm", "mvgr4", "matsec", "vsdkst", "rkart", "faktart" })
            {
                Define("references/" + kind, "references", null, null, false);
            }

            JsonObject references = Load("references.json") as JsonObject;
            foreach (KeyValuePair<string, Collection> list in Lists)
            {
                JsonArray items = (Load(list.Key + ".json") as JsonObject)?[list.Value.Root] as JsonArray
                                  ?? references?[list.Key.Split('/').Last()] as JsonArray
                                  ?? new JsonArray();
                foreach (JsonNode item in items)
                {
                    Add(list.Value, item.DeepClone().AsObject());
                }
            }

            foreach (Entry user in Lists["users"].Items)
            {
                Passwords[(string)user.Body["district"]] = (string)user.Body["password"];
                user.Body.Remove("password");
            }

            foreach (Entry vacation in Lists["vacations"].Items)
            {
                ExpandUser(vacation.Body, "employee");
                ExpandUser(vacation.Body, "decided_by");
                ExpandUser(vacation.Body["cancellation"] as JsonObject, "decided_by");
            }

            foreach (JsonNode setting in (Load("usersettings.json") as JsonArray) ?? new JsonArray())
            {
                Settings[(string)setting["district"]] = setting.DeepClone().AsObject();
            }

            Locations = Load("locations.json") as JsonArray ?? new JsonArray();
            Updates = Load("updates.json") as JsonObject ?? new JsonObject { ["binaries"] = new JsonArray() };
        }

        /// <summary>
        /// Versions and cursors are sent as 16 digits, so the app's MAX over its text column is the
        /// newest one.
        /// </summary>
        public static string Pad(long version) => version.ToString("D16");

        public static long Number(string text) => long.TryParse(text, out long value) ? value : 0;

        public static JsonNode Get(JsonNode node, string path)
        {
            foreach (string key in path.Split('.'))
            {
                node = (node as JsonObject)?[key];
            }

            return node;
        }

        public static string Str(JsonNode node, string path) => Get(node, path) is JsonValue value ? value.ToString() : null;

        public static void Set(JsonObject node, string path, JsonNode value)
        {
            string[] keys = path.Split('.');
            for (int i = 0; i < keys.Length - 1; i++)
            {
                if (!(node[keys[i]] is JsonObject next))
                {
                    next = new JsonObject();
                    node[keys[i]] = next;
                }

                node = next;
            }

            node[keys[keys.Length - 1]] = value;
        }

        /// <summary>
        /// IDoc segments come as an array, or as a single object when the writer had one item.
        /// </summary>
        public static IEnumerable<JsonObject> Segments(JsonNode node, string path)
        {
            JsonNode found = Get(node, path);
            return found is JsonArray array ? array.OfType<JsonObject>() : found is JsonObject single ? new[] { single } : Enumerable.Empty<JsonObject>();
        }

        /// <summary>
        /// Adds the item with a new version, or gives an existing entry the new body and version.
        /// </summary>
        public Entry Add(Collection list, JsonObject body, Entry existing = null)
        {
            Entry entry = existing ?? new Entry();
            if (body["moved"] is JsonValue moved)
            {
                entry.Moved = moved.GetValue<bool>();
                body.Remove("moved");
            }

            entry.Body = body;
            entry.Version = ++_version;
            if (list.VersionPath != null)
            {
                Set(body, list.VersionPath, Pad(entry.Version));
            }

            if (list.CursorPath != null)
            {
                Set(body, list.CursorPath, Pad(entry.Version));
            }

            if (existing == null)
            {
                list.Items.Add(entry);
            }

            return entry;
        }

        public Entry Find(string list, Func<JsonObject, bool> match) => Lists[list].Items.FirstOrDefault(item => match(item.Body));

        public JsonObject User(string district) => Find("users", user => string.Equals((string)user["district"], district, StringComparison.OrdinalIgnoreCase))?.Body;

        /// <summary>
        /// The usersettings of a district; a district without a held row gets the defaults.
        /// </summary>
        public JsonObject SettingsOf(string district)
        {
            if (!Settings.TryGetValue(district, out JsonObject settings))
            {
                string year = DateTime.Now.Year.ToString();
                settings = new JsonObject
                {
                    ["district"] = district, ["temp_customer_number"] = "0", ["temp_order_number"] = "0",
                    ["temp_interested_person_id"] = "0", ["temp_customer_condition_number"] = "0", ["temp_contact_person_id"] = "0",
                    ["max_receipt_money"] = 150.0, ["terms_of_payment_date_values"] = new JsonArray(), ["terms_of_payment_valuta_date"] = new JsonArray(),
                    ["mileages"] = new JsonArray(), ["current_year"] = year, ["current_bonus_year"] = year,
                    ["detect_endless_loop"] = true, ["force_import"] = false, ["reset_customers"] = false
                };
                Settings[district] = settings;
            }

            return settings;
        }

        /// <summary>
        /// Raises a district's number counter (temp_order_number, ...) to the running number of an
        /// id built as district + number, so the app never hands that number out again.
        /// </summary>
        public void Count(string id, string counter)
        {
            JsonObject owner = Lists["users"].Items.Select(user => user.Body).OrderByDescending(user => ((string)user["district"]).Length)
                .FirstOrDefault(user => id != null && id.StartsWith((string)user["district"], StringComparison.OrdinalIgnoreCase));
            if (owner == null)
            {
                return;
            }

            JsonObject settings = SettingsOf((string)owner["district"]);
            long used = Number(id.Substring(((string)owner["district"]).Length));
            if (used > Number((string)settings[counter]))
            {
                settings[counter] = used.ToString();
            }
        }

        private Collection Define(string name, string root, string versionPath, string cursorPath, bool versioned = true)
        {
            Collection list = new Collection { Root = root, VersionPath = versionPath, CursorPath = cursorPath, Versioned = versioned, Paged = versioned };
            Lists[name] = list;
            return list;
        }

        private JsonNode Load(string file)
        {
            string path = Path.Combine(DataDir, file);
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }) : null;
        }

        /// <summary>
        /// Data files name users by district only; the answer carries the full user as the users
        /// endpoint gives it.
        /// </summary>
        private void ExpandUser(JsonObject owner, string key)
        {
            if (owner?[key] is JsonObject stub && User((string)stub["district"]) is JsonObject user)
            {
                owner[key] = user.DeepClone();
            }
        }
    }
}
