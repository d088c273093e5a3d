/*
 * Checks push messages by reading what the PushStandIn server recorded. That record grows across
 * all tests, so each user here gets a fresh push token from NewToken, and To keeps only the
 * messages sent to that token.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AldeTec.Tests
{
    // Push notifications, read from what the push stand-in recorded.
    [Collection("app")]
    public class PushTests
    {
        private readonly AppFixture app;

        public PushTests(AppFixture app) => this.app = app;

        private static string NewToken() => "push-" + Guid.NewGuid().ToString("N");

        private static JToken[] To(JArray sent, string token) => sent.Where(m => (string)m["token"] == token).ToArray();

        [Fact]
        public async Task NewPublicationNotifiesEveryOtherUser()
        {
            string authorToken = NewToken(), otherToken = NewToken();
            var (author, _) = await app.NewUser(authorToken);
            await app.NewUser(otherToken);
            var titulo = "Nueva " + author;
            var ide = await app.Publish(author, titulo, "Eventos", new byte[] { 1 }, new byte[] { 2 });

            var sent = await app.Sent();
            // Single requires that the other user got exactly one message, whose notification
            // carries the title, a fixed body and an image.
            var notification = To(sent, otherToken).Single()["android"]["notification"];
            Assert.Equal(titulo, (string)notification["title"]);
            Assert.Equal("Hay una nueva publicacion que puede sea de tu interes.!", (string)notification["body"]);
            // The image URL names the first photo as the ide followed by -1.jpeg under /img.
            Assert.EndsWith("/img/" + ide + "-1.jpeg", (string)notification["image"]);
            // The author gets nothing for their own publication.
            Assert.Empty(To(sent, authorToken));
        }

        [Fact]
        public async Task CommentNotifiesTheAuthorButNotOnTheirOwn()
        {
            var authorToken = NewToken();
            var (author, _) = await app.NewUser(authorToken);
            var (reader, _) = await app.NewUser(NewToken());
            var ide = await app.Publish(author, "Comentario " + author, "Musica", new byte[] { 1 });

            await app.Post("api/publicacionDET", new { ID_FK = ide.ToString(), COMNENTARIO = "Me gusta", USR = reader });
            // The author's own comment sends nothing, so the single message to them is the
            // reader's.
            await app.Post("api/publicacionDET", new { ID_FK = ide.ToString(), COMNENTARIO = "Gracias", USR = author });

            var body = (string)To(await app.Sent(), authorToken).Single()["android"]["notification"]["body"];
            // The body is the emoji, the commenter's nombre, ha comentado and then the comment
            // text.
            Assert.Equal("💬 " + reader + " ha comentado: Me gusta", body);
        }

        [Fact]
        public async Task TestnotiNotifiesThePublicationsAuthor()
        {
            var authorToken = NewToken();
            var (author, _) = await app.NewUser(authorToken);
            var ide = await app.Publish(author, "Prueba " + author, "Otros", new byte[] { 1 });

            // testnoti takes the publication's ide in the token header and messages that
            // publication's author with the title test.
            await app.Post("api/testnoti", null, "token", ide.ToString());

            Assert.Equal("test", (string)To(await app.Sent(), authorToken).Single()["android"]["notification"]["title"]);
        }
    }
}
