// Stand-in for the sign-in server (OAuth2 authorization code with PKCE) and its player API, as
// AuthManager and AuthBasedPlayerWebServices call them: /connect/authorize, /connect/token,
// /user/info and /player/progress. Plain http on 127.0.0.1, one fixed test user. Tokens and
// progress are kept in a file, read back when it starts, as a real server outlives the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public sealed class SignInStandIn
    {
        public const string UserId = "1001";
        public const string UserEmail = "test.player@example.test";
        public const string UserDisplayName = "Test Player";

        readonly Dictionary<string, (string challenge, string redirect_uri)> m_codes = new Dictionary<string, (string, string)>();
        Dictionary<string, string> m_access_tokens = new Dictionary<string, string>();   // token -> user
        Dictionary<string, string> m_refresh_tokens = new Dictionary<string, string>();  // token -> user
        Dictionary<string, Dictionary<string, JsonNode>> m_progress = new Dictionary<string, Dictionary<string, JsonNode>>(); // user -> levelId -> item
        string m_file;
        static readonly JsonSerializerOptions Fields = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Starts the stand-in on http://127.0.0.1:port, with the tokens and progress kept in file;
        /// set AuthManager's authServerUrl and apiUrl to its Url.
        /// </summary>
        public static StandInServer Start(int port, string file)
        {
            var server = new SignInStandIn { m_file = file };
            if (File.Exists(file))
                (server.m_access_tokens, server.m_refresh_tokens, server.m_progress) = JsonSerializer.Deserialize<(Dictionary<string, string>, Dictionary<string, string>, Dictionary<string, Dictionary<string, JsonNode>>)>(File.ReadAllText(file), Fields);
            return new StandInServer(port, false, server.Handle);
        }

        void Save() => File.WriteAllText(m_file, JsonSerializer.Serialize((m_access_tokens, m_refresh_tokens, m_progress), Fields));

        async Task Handle(HttpContext ctx)
        {
            var request = ctx.Request;
            IFormCollection form = request.HasFormContentType ? await request.ReadFormAsync() : null;
            string body = request.Method == "POST" && form == null ? await new StreamReader(request.Body).ReadToEndAsync() : null;
            string bearer = ((string)request.Headers.Authorization ?? "").StartsWith("Bearer ") ? ((string)request.Headers.Authorization).Substring(7) : "";

            int status = 200;
            JsonNode reply;
            lock (this)
            {
                string user = m_access_tokens.GetValueOrDefault(bearer);
                switch ((request.Method, request.Path.Value))
                {
                    case ("GET", "/connect/authorize"):
                        var q = request.Query;
                        if (q["response_type"] != "code" || q["code_challenge_method"] != "S256" || string.IsNullOrEmpty(q["code_challenge"]) || string.IsNullOrEmpty(q["redirect_uri"]))
                        {
                            status = 400; reply = new JsonObject { ["error"] = "invalid_request" }; break;
                        }
                        // A code is given at once, with no user signed in and client_id never
                        // looked at; an OAuth2 server first authenticates the user before it
                        // issues a code.
                        string code = NewToken();
                        m_codes[code] = (q["code_challenge"], q["redirect_uri"]);
                        ctx.Response.Redirect($"{q["redirect_uri"]}?code={code}&state={Uri.EscapeDataString(q["state"].ToString())}");
                        return;
                    case ("POST", "/connect/token"):
                        reply = Token(form);
                        if (reply == null) { status = 400; reply = new JsonObject { ["error"] = "invalid_grant" }; }
                        else Save();
                        break;
                    case ("GET", "/user/info") when user != null:
                        reply = new JsonObject { ["lPlayerId"] = user, ["email"] = UserEmail, ["displayName"] = UserDisplayName };
                        break;
                    case ("POST", "/player/progress") when user != null:
                        var item = JsonNode.Parse(body);
                        Progress(user)[(string)item["levelId"]] = item;
                        Save();
                        reply = new JsonArray(Progress(user).Values.Select(v => v.DeepClone()).ToArray());
                        break;
                    case ("GET", "/player/progress") when user != null:
                        reply = new JsonArray(Progress(user).Values.Select(v => v.DeepClone()).ToArray());
                        break;
                    case (_, "/user/info"):
                    case (_, "/player/progress"):
                        status = 401; reply = new JsonObject { ["error"] = "invalid_token" };
                        break;
                    default:
                        ctx.Response.StatusCode = 404; return;
                }
            }
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            await ctx.Response.WriteAsync(reply.ToJsonString());
        }

        /// <summary>
        /// authorization_code: a code given once by /connect/authorize, the same redirect_uri, and a
        /// code_verifier whose S256 is the code_challenge. refresh_token: a refresh token given before.
        /// Returns null when the grant is refused.
        /// </summary>
        JsonNode Token(IFormCollection form)
        {
            if (form == null) return null;
            string user;
            if (form["grant_type"] == "authorization_code")
            {
                if (!m_codes.Remove(form["code"], out var pending) || pending.redirect_uri != form["redirect_uri"]) return null;
                string verifier = form["code_verifier"];
                string challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier ?? ""))).Replace('+', '-').Replace('/', '_').TrimEnd('=');
                if (challenge != pending.challenge) return null;
                user = UserId;
            }
            else if (form["grant_type"] != "refresh_token" || !m_refresh_tokens.Remove(form["refresh_token"], out user))
                return null;

            string access_token = NewToken(), refresh_token = NewToken();
            // Access tokens are never dropped here, even across restarts, though the reply says
            // expires_in 3600; an OAuth2 server stops accepting one after that many seconds.
            m_access_tokens[access_token] = user;
            m_refresh_tokens[refresh_token] = user;
            return new JsonObject
            {
                ["access_token"] = access_token, ["refresh_token"] = refresh_token, ["expires_in"] = 3600,
                ["token_type"] = "Bearer", ["scope"] = "openid profile offline_access pianopatrolapi",
            };
        }

        Dictionary<string, JsonNode> Progress(string user)
        {
            if (!m_progress.TryGetValue(user, out var items)) m_progress[user] = items = new Dictionary<string, JsonNode>();
            return items;
        }

        static string NewToken() => Guid.NewGuid().ToString("N");
    }
}
