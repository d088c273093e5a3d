/*
 * Shared test fixture that starts the PushStandIn server on a free port and points FCM_URL at its
 * send route. Only after that does it create the client, which starts the program. Tests go
 * through the Post and Get helpers, which send JSON with one optional header. NewUser and Publish
 * build fresh data on top of those helpers, and Sent reads back every push message accepted so
 * far.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PushServer;
using Xunit;

namespace AldeTec.Tests
{
    // One program for all the tests, which share one database and so run one at a time; the push
    // stand-in runs beside it, its google_service.json beside the program, and FCM_URL points at it.
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }

    public class AppFixture : IDisposable
    {
        public readonly WebApplicationFactory<Program> Factory = new WebApplicationFactory<Program>();
        public readonly HttpClient Client;
        private readonly WebApplication push;

        public AppFixture()
        {
            // Port 0 lets the system choose a free port; after Start, Urls holds the bound
            // address, which both FCM_URL and Sent build on.
            push = PushStandIn.Start(Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "google_service.json"), "http://127.0.0.1:0");
            Environment.SetEnvironmentVariable("FCM_URL", push.Urls.First() + "/v1/projects/stand-in/messages:send");
            Client = Factory.CreateClient();
        }

        // The messages that the push stand-in has accepted.
        public async Task<JArray> Sent()
        {
            using var http = new HttpClient();
            // The list holds messages from every test run so far, so callers filter it by their
            // own push tokens.
            return JArray.Parse(await http.GetStringAsync(push.Urls.First() + "/v1/projects/stand-in/messages"));
        }

        public async Task<(HttpStatusCode Status, string Body)> Post(string url, object body = null, string header = null, string value = null)
        {
            // A null body is sent as {}, so each POST carries a JSON object.
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body ?? new { }), Encoding.UTF8, "application/json")
            };
            if (header != null) request.Headers.Add(header, value);
            var response = await Client.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        public async Task<JArray> Get(string url, string header = null, string value = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (header != null) request.Headers.Add(header, value);
            var response = await Client.SendAsync(request);
            // Any status but 200 fails here, before the body is parsed as a JSON array.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JArray.Parse(await response.Content.ReadAsStringAsync());
        }

        // Registers a new user and logs in; answers its nombre and its login answer.
        public async Task<(string Nombre, JObject Login)> NewUser(string pushToken = "")
        {
            // Twelve hex characters of a GUID give each user a name unlikely to clash in the
            // shared database, and the email is built from that name.
            var nombre = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var made = await Post("api/Registrologin", new { email = nombre + "@test", nombre, pass = "clave", rol = 1, foto = new byte[] { 1, 2, 3 } });
            Assert.Equal(HttpStatusCode.OK, made.Status);
            var login = await Post("api/loginTesis", new { email = nombre + "@test", pass = "clave", TokenFireBase = pushToken });
            Assert.Equal(HttpStatusCode.OK, login.Status);
            return (nombre, JObject.Parse(login.Body));
        }

        // Publishes with the given photos; answers the publication's ide.
        public async Task<int> Publish(string user, string titulo, string categoria = "Deportes", params byte[][] photos)
        {
            var posted = await Post("api/publicacion", new
            {
                titulo, texto = "texto de " + titulo, categoria, user, ubicacion = "Plaza", departamento = "La Paz",
                foto = photos.Select(p => new { fot = p })
            });
            Assert.Equal(HttpStatusCode.OK, posted.Status);
            var feed = await Get("api/consulta/publicaciones/" + user);
            // The ide is found by title in the author's feed, so titles must be unique there;
            // First throws when none matches.
            return (int)feed.First(p => (string)p["titulo"] == titulo)["ide"];
        }

        /// <summary>
        /// Single fails unless the route answers exactly one publication for this ide.
        /// </summary>
        public async Task<JToken> One(int ide, string user) =>
            (await Get("api/consulta/publicaciones_unique/" + ide, "usr", user)).Single();

        public void Dispose()
        {
            Factory.Dispose();
            push.StopAsync().Wait();
        }
    }
}
