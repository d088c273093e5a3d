/*
 * Exercises the database routes through the shared program, with each test making users under
 * fresh random names so that runs do not see each other's rows. Results are checked by calling the
 * read routes afterwards. A few tests also open conexionPosgresql directly, either to inspect a
 * stored password or to seed a row in users. Any change that shares state between tests must keep
 * that isolation, since they all use one database.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AldeTec.Procesos;
using Npgsql;
using Xunit;

namespace AldeTec.Tests
{
    // The routes that work on the database jahamina (db/schema.sql), each test with its own users and data.
    [Collection("app")]
    public class DatabaseTests
    {
        /// <summary>
        /// Two distinct byte arrays, so a served image can be matched to the position it was
        /// uploaded in.
        /// </summary>
        private static readonly byte[] Photo1 = { 1, 2, 3, 4 };
        private static readonly byte[] Photo2 = { 5, 6, 7 };
        private readonly AppFixture app;

        public DatabaseTests(AppFixture app) => this.app = app;

        [Fact]
        public async Task AccountAndLogin()
        {
            var (nombre, login) = await app.NewUser();
            Assert.Equal(nombre, (string)login["nombre"]);
            Assert.False(string.IsNullOrEmpty((string)login["token"]));

            var conexion = new conexionPosgresql();
            Assert.True(conexion.OPEN_CONEXION());
            // The query is true when the stored pass differs from the bare MD5 hex of clave, so
            // the password is not kept in that form.
            using (var stored = new NpgsqlCommand("select pass <> md5('clave') from usersTesis where nombre = @nombre", conexion._conexion))
            {
                stored.Parameters.AddWithValue("nombre", nombre);
                Assert.True((bool)stored.ExecuteScalar());
            }
            conexion._conexion.Close();

            // A wrong password for an existing email answers 400 with the error text.
            var wrong = await app.Post("api/loginTesis", new { email = nombre + "@test", pass = "otra" });
            Assert.Equal(HttpStatusCode.BadRequest, wrong.Status);
            Assert.Contains("usuario o password incorrecto", wrong.Body);

            // The same nombre under a new email is refused. The first user's photo file still
            // holds bytes 1, 2, 3, which shows the refused call did not overwrite it.
            var taken = await app.Post("api/Registrologin", new { email = "y" + nombre + "@test", nombre, pass = "clave", rol = 1, foto = new byte[] { 9 } });
            Assert.Equal(HttpStatusCode.BadRequest, taken.Status);
            Assert.Equal(new byte[] { 1, 2, 3 }, await app.Client.GetByteArrayAsync("/img/" + nombre + ".jpeg"));

            // Without foto the registration is refused.
            var noPhoto = await app.Post("api/Registrologin", new { email = "x" + nombre + "@test", nombre = "x" + nombre, pass = "clave", rol = 1 });
            Assert.Equal(HttpStatusCode.BadRequest, noPhoto.Status);
        }

        [Fact]
        public async Task PublicationWithPhotosInFeed()
        {
            var (user, _) = await app.NewUser();
            var titulo = "Bici " + user;
            var ide = await app.Publish(user, titulo, "Deportes", Photo1, Photo2);

            var entry = (await app.Get("api/consulta/publicaciones/" + user)).Single(p => (int)p["ide"] == ide);
            // With two photos, foto has two entries and deslizamiento is true.
            Assert.Equal(2, entry["foto"].Count());
            Assert.True((bool)entry["deslizamiento"]);
            Assert.Equal("Deportes", (string)entry["categoria"]);
            Assert.Equal(user, (string)entry["users"]);

            // The photo URL is absolute, so only its path and query are requested, through the
            // in-memory client.
            var url = new Uri((string)entry["foto"][0]["foto"]);
            // The first foto entry serves Photo1, so the upload order is kept.
            Assert.Equal(Photo1, await app.Client.GetByteArrayAsync(url.PathAndQuery));

            // A publication with no foto list is accepted.
            var noPhotos = await app.Post("api/publicacion", new { titulo = "Sin fotos " + user, texto = "t", categoria = "Deportes", user });
            Assert.Equal(HttpStatusCode.OK, noPhotos.Status);

            // An unknown categoria is refused even when a photo is sent.
            var unknown = await app.Post("api/publicacion", new { titulo, texto = "t", categoria = "NoExiste", user, foto = new[] { new { fot = Photo1 } } });
            Assert.Equal(HttpStatusCode.BadRequest, unknown.Status);
        }

        [Fact]
        public async Task CommentShowsAndReachesTheAuthorsInbox()
        {
            var (author, _) = await app.NewUser();
            var (reader, _) = await app.NewUser();
            var ide = await app.Publish(author, "Comentada " + author, "Musica", Photo1);

            // The field names are sent exactly as spelled, with ID_FK as a string.
            var comment = await app.Post("api/publicacionDET", new { ID_FK = ide.ToString(), COMNENTARIO = "Me interesa", USR = reader });
            Assert.Equal(HttpStatusCode.OK, comment.Status);

            var comments = await app.Get("api/consulta/comentario/" + ide);
            Assert.Equal("Me interesa", (string)comments.Single()["coment"]);
            Assert.Equal(reader, (string)comments.Single()["nombre"]);

            var inbox = await app.Get("api/consulta/inbox/" + author);
            // The comment adds a row to the author's inbox that names the reader and the
            // publication, with texto containing comentado.
            Assert.Contains(inbox, r => (int)r["id_fk"] == ide && (string)r["nombre"] == reader && ((string)r["texto"]).Contains("comentado"));
        }

        [Fact]
        public async Task LikeThenUnlike()
        {
            var (author, _) = await app.NewUser();
            var (fan, _) = await app.NewUser();
            var ide = await app.Publish(author, "Gusta " + author, "Comida", Photo1);
            // color_mg is read before liking so the test can check that it changes and then
            // returns.
            var colorBefore = (string)(await app.One(ide, fan))["color_mg"];

            await app.Post("api/publicacionMG", new { ID_FK = ide.ToString(), USR = fan }, "TIPO", "I");
            var liked = await app.One(ide, fan);
            // One like from fan makes cont_mg 1 and changes color_mg for that viewer; D brings
            // them back to 0 and the first color.
            Assert.Equal(1, (int)liked["cont_mg"]);
            Assert.NotEqual(colorBefore, (string)liked["color_mg"]);

            await app.Post("api/publicacionMG", new { ID_FK = ide.ToString(), USR = fan }, "TIPO", "D");
            var unliked = await app.One(ide, fan);
            Assert.Equal(0, (int)unliked["cont_mg"]);
            Assert.Equal(colorBefore, (string)unliked["color_mg"]);
        }

        [Fact]
        public async Task FavouriteThenLeave()
        {
            var (author, _) = await app.NewUser();
            var ide = await app.Publish(author, "Favorita " + author, "Turismo", Photo1);

            // The author marks their own publication as a favourite; Getfavoritos then lists
            // exactly that publication, and favorito reads the string True.
            await app.Post("api/PostFavorito", new { ID_FK = ide.ToString(), USR = author }, "TIPO", "I");
            Assert.Equal(ide, (int)(await app.Get("api/consulta/Getfavoritos/" + author)).Single()["ide"]);
            Assert.Equal("True", (string)(await app.One(ide, author))["favorito"]);

            await app.Post("api/PostFavorito", new { ID_FK = ide.ToString(), USR = author }, "TIPO", "D");
            // D removes it, leaving no favourites.
            Assert.Empty(await app.Get("api/consulta/Getfavoritos/" + author));
        }

        [Fact]
        public async Task InboxReadThenRemoved()
        {
            var (author, login) = await app.NewUser();
            var (reader, readerLogin) = await app.NewUser();
            var ide = await app.Publish(author, "Inbox " + author, "Eventos", Photo1);
            await app.Post("api/publicacionDET", new { ID_FK = ide.ToString(), COMNENTARIO = "hola", USR = reader });
            var row = (await app.Get("api/consulta/inbox/" + author)).First(r => (int)r["id_fk"] == ide);
            // A new comment's inbox row starts unread, with leido N.
            Assert.Equal("N", (string)row["leido"]);
            // sms_alerta is kept as the count to compare against after each step.
            var unread = (int)(await app.One(ide, author))["sms_alerta"];

            // Only the inbox's owner, by their login token, marks or removes its rows.
            Assert.Equal(HttpStatusCode.BadRequest, (await app.Post("api/inboxupdate/" + row["ide"], null, "token", (string)readerLogin["token"])).Status);
            Assert.Equal(HttpStatusCode.BadRequest, (await app.Post("api/removeinbox/" + row["ide"], null, "token", (string)readerLogin["token"])).Status);
            // The refused calls leave the unread count as it was.
            Assert.Equal(unread, (int)(await app.One(ide, author))["sms_alerta"]);

            Assert.Equal(HttpStatusCode.OK, (await app.Post("api/inboxupdate/" + row["ide"], null, "token", (string)login["token"])).Status);
            Assert.Equal("S", (string)(await app.Get("api/consulta/inbox/" + author)).First(r => (int)r["ide"] == (int)row["ide"])["leido"]);
            // Marking the row read lowers sms_alerta by one, for example from 1 to 0.
            Assert.Equal(unread - 1, (int)(await app.One(ide, author))["sms_alerta"]);

            Assert.Equal(HttpStatusCode.OK, (await app.Post("api/removeinbox/" + row["ide"], null, "token", (string)login["token"])).Status);
            // Removal takes the row out of the inbox list.
            Assert.DoesNotContain(await app.Get("api/consulta/inbox/" + author), r => (int)r["ide"] == (int)row["ide"]);
        }

        [Fact]
        public async Task RemovePublicationWithItsRows()
        {
            var (author, login) = await app.NewUser();
            var (fan, fanLogin) = await app.NewUser();
            var ide = await app.Publish(author, "Borrar " + author, "Otros", Photo1, Photo2);
            // A comment, a like and a favourite by fan give the publication rows that removal must
            // take with it.
            await app.Post("api/publicacionDET", new { ID_FK = ide.ToString(), COMNENTARIO = "x", USR = fan });
            await app.Post("api/publicacionMG", new { ID_FK = ide.ToString(), USR = fan }, "TIPO", "I");
            await app.Post("api/PostFavorito", new { ID_FK = ide.ToString(), USR = fan }, "TIPO", "I");

            // Only the author, by their login token, removes it.
            Assert.Equal(HttpStatusCode.BadRequest, (await app.Post("api/removepublicacion/" + ide, null, "token", (string)fanLogin["token"])).Status);
            // After the refused call the publication still answers.
            Assert.Equal(ide, (int)(await app.One(ide, author))["ide"]);

            Assert.Equal(HttpStatusCode.OK, (await app.Post("api/removepublicacion/" + ide, null, "token", (string)login["token"])).Status);
            Assert.DoesNotContain(await app.Get("api/consulta/publicaciones/" + author), p => (int)p["ide"] == ide);
            // Removal also leaves no comments, no favourite for fan and no inbox row for this
            // publication.
            Assert.Empty(await app.Get("api/consulta/comentario/" + ide));
            Assert.Empty(await app.Get("api/consulta/Getfavoritos/" + fan));
            Assert.DoesNotContain(await app.Get("api/consulta/inbox/" + author), r => (int)r["id_fk"] == ide);
        }

        [Fact]
        public async Task GustosMakeItForYou()
        {
            var (author, _) = await app.NewUser();
            var (fan, _) = await app.NewUser();
            var ide = await app.Publish(author, "Para ti " + author, "Tecnologia", Photo1);
            // Before fan names any gustos, para_ti reads False for a Tecnologia publication.
            Assert.Equal("False", (string)(await app.One(ide, fan))["para_ti"]);

            // Any status other than 400 passes; the gustos list is posted as objects with descrip.
            Assert.NotEqual(HttpStatusCode.BadRequest, (await app.Post("api/gustos/" + fan, new[] { new { descrip = "Tecnologia" } })).Status);
            // Once fan's gustos include Tecnologia, para_ti reads True.
            Assert.Equal("True", (string)(await app.One(ide, fan))["para_ti"]);
        }

        [Fact]
        public async Task PublicacionesUniqueAnswersThatOne()
        {
            var (author, _) = await app.NewUser();
            var ide = await app.Publish(author, "Unica " + author, "Deportes", Photo1);
            await app.Publish(author, "Otra " + author, "Deportes", Photo2);

            // The usr header names the viewer, and the second publication must not appear.
            var one = await app.Get("api/consulta/publicaciones_unique/" + ide, "usr", author);
            Assert.Equal(ide, (int)one.Single()["ide"]);
            // Only its one photo comes back, tied to it by id_fk.
            Assert.Equal(ide, (int)one.Single()["foto"].Single()["id_fk"]);
        }

        [Fact]
        public async Task TendenciasPutMostLikedFirst()
        {
            var (author, _) = await app.NewUser();
            var (fan, _) = await app.NewUser();
            var older = await app.Publish(author, "Vieja " + author, "Musica", Photo1);
            var newer = await app.Publish(author, "Nueva " + author, "Musica", Photo1);
            // Two likes go on the older publication and none on the newer.
            await app.Post("api/publicacionMG", new { ID_FK = older.ToString(), USR = fan }, "TIPO", "I");
            await app.Post("api/publicacionMG", new { ID_FK = older.ToString(), USR = author }, "TIPO", "I");

            var ides = (await app.Get("api/consulta/tendencias/" + fan)).Select(p => (int)p["ide"]).ToList();
            // tendencias puts the older, liked one first.
            Assert.True(ides.IndexOf(older) < ides.IndexOf(newer));
            var feed = (await app.Get("api/consulta/publicaciones/" + fan)).Select(p => (int)p["ide"]).ToList();
            // The plain feed, by contrast, puts the newer one first.
            Assert.True(feed.IndexOf(newer) < feed.IndexOf(older));
        }

        [Fact]
        public async Task BusquedaByAWordOfTheTitle()
        {
            var (author, _) = await app.NewUser();
            var word = "Palabra" + author;
            var ide = await app.Publish(author, "Busca " + word, "Comida", Photo1);

            // The filter is sent in lower case and still finds the capitalised title word, and
            // nothing else.
            Assert.Equal(ide, (int)(await app.Get("api/consulta/busqueda/" + author, "filtro", word.ToLower())).Single()["ide"]);
            // A word that appears in no title finds nothing.
            Assert.Empty(await app.Get("api/consulta/busqueda/" + author, "filtro", "Ausente" + author));
        }

        [Fact]
        public async Task PerfilAndCategorias()
        {
            var (author, _) = await app.NewUser();
            await app.Publish(author, "Perfil " + author, "Turismo", Photo1);

            var perfil = (await app.Get("api/consulta/GetPerfil/" + author)).Single();
            Assert.Equal(author + "@test", (string)perfil["email"]);
            // publicaciones counts the one publication made here.
            Assert.Equal(1, (int)perfil["publicaciones"]);

            // The category list includes Turismo.
            Assert.Contains(await app.Get("api/consulta/categoria"), c => (string)c["descrip"] == "Turismo");
        }

        [Fact]
        public void ConnectionFromTheSetting()
        {
            // Points the connection at a database named ninguna, where OPEN_CONEXION must answer
            // false rather than throw.
            Environment.SetEnvironmentVariable("JAHAMINA_CONNECTION", "Username = postgres; Host = localhost; Port = 5432; Database = ninguna;");
            try
            {
                Assert.False(new conexionPosgresql().OPEN_CONEXION());
            }
            finally
            {
                // The variable is process-wide and every test shares the program, so it is cleared
                // even when the assert fails.
                Environment.SetEnvironmentVariable("JAHAMINA_CONNECTION", null);
            }
        }

        [Fact]
        public async Task TokensAreValidated()
        {
            // A fresh usuario, so the insert cannot hit an existing row.
            var usuario = "v" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var conexion = new conexionPosgresql();
            Assert.True(conexion.OPEN_CONEXION());
            // crypt with gen_salt('bf') stores a bcrypt hash through pgcrypto.
            using (var insert = new NpgsqlCommand("insert into users(usuario, pass) values (@usuario, crypt(@pass, gen_salt('bf')))", conexion._conexion))
            {
                insert.Parameters.AddWithValue("usuario", usuario);
                insert.Parameters.AddWithValue("pass", "clave");
                insert.ExecuteNonQuery();
            }
            conexion._conexion.Close();

            var acces = new valid_acces();
            // login_valid sets estado false for a wrong password, and sets it true with a token
            // for the right one.
            acces.login_valid(usuario, "otra");
            Assert.False(acces.estado);
            acces.login_valid(usuario, "clave");
            Assert.True(acces.estado);
            // VALIDA_TOKEN answers the string TRUE for the issued token and Token invalido for a
            // random GUID.
            Assert.Equal("TRUE", new valid_acces().VALIDA_TOKEN(acces.token));
            Assert.Equal("Token invalido", new valid_acces().VALIDA_TOKEN(Guid.NewGuid().ToString()));

            var (_, login) = await app.NewUser();
            // clsProcesosProyectoTesis checks login tokens from api/loginTesis in the same way.
            Assert.Equal("TRUE", new clsProcesosProyectoTesis().VALIDA_TOKEN((string)login["token"]));
            Assert.Equal("Token invalido", new clsProcesosProyectoTesis().VALIDA_TOKEN(Guid.NewGuid().ToString()));
        }
    }
}
