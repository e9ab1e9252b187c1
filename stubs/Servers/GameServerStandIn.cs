// Stand-in for the game's web server (LevelManager.m_servers, LocalDevelopment = https://localhost:44309):
// lesson programs (SyncProducts, GetProductsDescription), announcements, the log sink (SendLogMsg),
// the licence check (UnlockProductKey, which always refuses) and the backing-track files, answered
// from its own data (data/data.json and the files beside it) with JSON shaped as the client reads it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public sealed class GameServerStandIn
    {
        readonly JsonArray m_products;
        readonly JsonArray m_announcements;
        readonly HashSet<string> m_tracks = new HashSet<string>();                               // backing-track file names
        readonly Dictionary<string, int> m_players = new Dictionary<string, int>();          // UAUserId -> PlayerId given
        readonly Dictionary<string, int> m_announcements_shown = new Dictionary<string, int>(); // "player/announcement" -> times

        /// <summary>Starts the stand-in on https://127.0.0.1:port with a self-signed certificate made now.</summary>
        public static StandInServer Start(int port = 44309)
        {
            var server = new GameServerStandIn();
            return new StandInServer(port, true, server.Handle);
        }

        GameServerStandIn()
        {
            var data = JsonNode.Parse(ReadData("data.json"));
            m_products = data["products"].AsArray();
            m_announcements = data["announcements"].AsArray();
            // A level's Xml names a MusicXML file, a backing track gets its file's content hash.
            foreach (var level in m_products.SelectMany(p => p["Courses"].AsArray()).SelectMany(c => c["Levels"].AsArray()))
            {
                level["Xml"] = ReadData((string)level["Xml"]);
                foreach (var track in level["bg_music"]?.AsArray() ?? new JsonArray())
                {
                    m_tracks.Add((string)track["Saved_Filename"]);
                    track["MD5"] = ContentHash(ReadBytes((string)track["Saved_Filename"])).ToString();
                }
            }
        }

        async Task Handle(HttpContext ctx)
        {
            var q = ctx.Request.Query;
            string path = ctx.Request.Path.Value;
            if (path.StartsWith("/Library/"))   // Product_data.VideoLibraryUrl + "/Audios/" + "/" + file name
            {
                if (!m_tracks.Contains(Path.GetFileName(path))) { ctx.Response.StatusCode = 404; return; }
                ctx.Response.ContentType = "audio/wav";
                await ctx.Response.Body.WriteAsync(ReadBytes(Path.GetFileName(path)));
                return;
            }
            JsonNode reply;
            lock (this)
            {
                switch (path)
                {
                    case "/PianoPatrol/SyncProducts": reply = SyncProducts(q, $"{ctx.Request.Scheme}://{ctx.Request.Host}/Library"); break;
                    case "/JaldeRix/GetProductsDescription": reply = GetProductsDescription(q); break;
                    case "/Players/GetAnnouncements": reply = GetAnnouncements(q); break;
                    case "/Players/SendLogMsg": reply = SendLogMsg(q); break;
                    case "/PianoPatrol/UnlockProductKey": reply = UnlockProductKey(q); break;
                    default: ctx.Response.StatusCode = 404; return;
                }
            }
            ctx.Response.ContentType = "application/json";
            await ctx.Response.WriteAsync(reply.ToJsonString());
        }

        /// <summary>
        /// client_products is "id,version,x,id,version,x,…". defaultProductGroup -1: the player asked
        /// for these programs (Downloads); otherwise (start of the game) the built-in programs the
        /// player lacks and newer versions of the ones it has. Paid programs need a product key, and
        /// the licence stand-in accepts none, so only free programs are sent.
        /// </summary>
        JsonNode SyncProducts(IQueryCollection q, string library_url)
        {
            var fields = ((string)q["client_products"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
            var client = new Dictionary<int, int>();
            for (int i = 0; i + 1 < fields.Length; i += 3)
                client[int.Parse(fields[i])] = int.Parse(fields[i + 1]);
            int group = int.TryParse(q["defaultProductGroup"], out int g) ? g : 1;

            var packages = new JsonArray();
            foreach (var p in m_products)
            {
                int id = (int)p["ProductId"];
                bool has = client.TryGetValue(id, out int version);
                bool wanted = group == -1 ? has : has ? version < (int)p["Version"] : (bool)p["is_default_product"];
                if (!wanted || !IsFree(p)) continue;
                var product = p.DeepClone();
                product["VideoLibraryUrl"] = library_url;
                product["jic"] = Jic(product);
                packages.Add(new JsonObject { ["ProductJson"] = product.ToJsonString(), ["Title"] = (string)p["Title"], ["ProductId"] = id, ["is_default_product"] = (bool)p["is_default_product"] });
            }
            return new JsonObject
            {
                ["error"] = null, ["icon"] = null, ["PlayerId"] = Player(q), ["defaultGroupId"] = group,
                ["productPackages"] = packages, ["productIDs_to_remove"] = new JsonArray(),
                ["client_log_configuration"] = LogConfiguration(), ["remote_parameters"] = "",
            };
        }

        /// <summary>The programs the player does not have, narrowed by text_filter (title or description) and get_only_free_products.</summary>
        JsonNode GetProductsDescription(IQueryCollection q)
        {
            var not_to_send = ((string)q["productIds_not_to_send_str"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToHashSet();
            bool only_free = bool.TryParse(q["get_only_free_products"], out bool f) && f;
            string text = ((string)q["text_filter"] ?? "").ToLowerInvariant();

            var descriptions = new JsonArray();
            foreach (var p in m_products)
            {
                if (not_to_send.Contains((int)p["ProductId"]) || (only_free && !IsFree(p))) continue;
                if (text != "" && !((string)p["Title"]).ToLowerInvariant().Contains(text) && !((string)p["Description"]).ToLowerInvariant().Contains(text)) continue;
                descriptions.Add(new JsonObject
                {
                    ["ProductId"] = (int)p["ProductId"], ["Title"] = (string)p["Title"], ["Description"] = (string)p["Description"],
                    ["IsFree"] = (int)p["IsFree"], ["ProductImage"] = "", ["Version"] = (int)p["Version"],
                    ["NumOfLevels"] = p["Courses"].AsArray().Sum(c => c["Levels"].AsArray().Count),
                    ["is_default_product"] = (bool)p["is_default_product"],
                });
            }
            var defaults = new JsonArray(m_products.Where(p => (bool)p["is_default_product"]).Select(p => (JsonNode)(int)p["ProductId"]).ToArray());
            return new JsonObject { ["error"] = null, ["icon"] = null, ["PlayerId"] = Player(q), ["products_desc"] = descriptions, ["default_products_hs"] = defaults };
        }

        /// <summary>Announcements not yet expired, each shown to a player at most num_of_times_to_show times.</summary>
        JsonNode GetAnnouncements(IQueryCollection q)
        {
            var list = new JsonArray();
            foreach (var a in m_announcements)
            {
                string key = $"{Player(q)}/{a["Id"]}";
                m_announcements_shown.TryGetValue(key, out int shown);
                if ((DateTime)a["ExpireDate"] < DateTime.UtcNow || shown >= (int)a["num_of_times_to_show"]) continue;
                m_announcements_shown[key] = shown + 1;
                list.Add(a.DeepClone());
            }
            return new JsonObject { ["announcements"] = list };
        }

        static JsonNode SendLogMsg(IQueryCollection q)
        {
            Console.WriteLine($"[game server] log player={q["PlayerId"]} level={q["WarningLevel"]} category={q["Category"]}: {q["text"]}");
            return new JsonObject { ["msg"] = "ok", ["icon"] = null, ["client_log_configuration"] = LogConfiguration() };
        }

        /// <summary>The licence server stand-in: no product key is ever accepted.</summary>
        static JsonNode UnlockProductKey(IQueryCollection q) => new JsonObject
        {
            ["error"] = "This product key is not valid.", ["icon"] = null, ["is_productKey_valid"] = false,
            ["productKey"] = (string)q["ProductKey"], ["ack_check"] = 0, ["ProductKey_CheckCycle_inDays"] = 7, ["internal_error_try_later"] = false,
        };

        /// <summary>PlayerId as sent; a new player (PlayerId ≤ 0) gets one per UAUserId.</summary>
        long Player(IQueryCollection q)
        {
            if (long.TryParse(q["PlayerId"], out long id) && id > 0) return id;
            string ua = (string)q["UAUserId"] ?? "";
            if (!m_players.TryGetValue(ua, out int given)) m_players[ua] = given = 1001 + m_players.Count;
            return given;
        }

        static bool IsFree(JsonNode product) => (int)product["IsFree"] == 0;

        /// <summary>
        /// The product's integrity value as LevelManager.check_product_data_integrity reads it:
        /// characters 10..len-7 hold 179 + 7 × NumOfFreeLevels; the rest is a hash of the product's content.
        /// </summary>
        static string Jic(JsonNode product)
        {
            string hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(product.ToJsonString())));
            return hash.Substring(0, 10) + (179 + 7 * (int)product["NumOfFreeLevels"]) + hash.Substring(10, 7);
        }

        static JsonNode LogConfiguration() => new JsonObject
        {
            ["seconds_to_send_system_msg"] = 60, ["log_mode"] = 4 /* LogAll */, ["number_of_errors_per_minute_allowed"] = 10,
            ["number_of_warning_per_minute_allowed"] = 10, ["number_of_comments_per_minute_allowed"] = 100,
            ["number_of_msgs_allowed_per_session"] = 10000, ["analytics_num_of_messages_per_session"] = 10000,
        };

        /// <summary>A file's content hash as the client keeps it (Audio_data.MD5, a long in text).</summary>
        static long ContentHash(byte[] bytes) => BitConverter.ToInt64(MD5.HashData(bytes), 0) & long.MaxValue;

        static byte[] ReadBytes(string name)
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name);
            if (stream == null) return null;
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }

        static string ReadData(string name) => Encoding.UTF8.GetString(ReadBytes(name));
    }
}
