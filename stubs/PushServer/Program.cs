// STAND-IN for the two servers that EnviaNotificacion (src/Procesos/clsProcesosProyectoTesis.cs) talks to:
// the OAuth token server named by token_uri in google_service.json, and the push service's v1 send endpoint.
// It delivers nothing to any device: it records each message it accepts, and a GET lists them.
// At start it writes a google_service.json of a service account with a fresh RSA key and a token_uri
// pointing at itself. Usage: dotnet PushServer.dll <path of google_service.json> [url, default http://127.0.0.1:8090]
using System;
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace PushServer
{
    public static class PushStandIn
    {
        public static WebApplication Start(string credentialsPath, string url)
        {
            var key = RSA.Create(2048);
            var issued = new ConcurrentDictionary<string, bool>();
            var sent = new ConcurrentQueue<JsonNode>();
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();

            app.MapPost("/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (form["grant_type"] != "urn:ietf:params:oauth:grant-type:jwt-bearer" || !SignedBy(key, form["assertion"]))
                    return Results.BadRequest(new { error = "invalid_grant" });
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
                issued[token] = true;
                return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
            });

            app.MapPost("/v1/projects/{project}/messages:send", async (string project, HttpRequest request) =>
            {
                var bearer = request.Headers.Authorization.ToString();
                if (!bearer.StartsWith("Bearer ") || !issued.ContainsKey(bearer.Substring(7)))
                    return Results.StatusCode(StatusCodes.Status401Unauthorized);
                var message = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync())?["message"];
                if (string.IsNullOrEmpty((string)message?["token"]))
                    return Results.BadRequest(new { error = "message.token is required" });
                sent.Enqueue(message);
                return Results.Json(new { name = $"projects/{project}/messages/{sent.Count}" });
            });

            app.MapGet("/v1/projects/{project}/messages", () => Results.Text(new JsonArray(sent.Select(m => m.DeepClone()).ToArray()).ToJsonString(), "application/json"));

            app.Start();
            File.WriteAllText(credentialsPath, JsonSerializer.Serialize(new
            {
                type = "service_account",
                project_id = "stand-in",
                private_key_id = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)),
                private_key = key.ExportPkcs8PrivateKeyPem(),
                client_email = "push@stand-in.local",
                client_id = "0",
                token_uri = app.Urls.First() + "/token"
            }));
            return app;
        }

        // A JWT whose RS256 signature was made with this stand-in's key.
        private static bool SignedBy(RSA key, string jwt)
        {
            var parts = jwt?.Split('.');
            return parts?.Length == 3 && key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]),
                Base64Url.DecodeFromChars(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
    }

    public class Program
    {
        public static void Main(string[] args) =>
            PushStandIn.Start(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:8090").WaitForShutdown();
    }
}
