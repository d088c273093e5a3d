/*
 * Backs a publication-sharing service stored in PostgreSQL. Each public method opens a fresh
 * connection through conexionPosgresql, runs parameterized SQL, reports through the public fields
 * estado, descripcion and JSON, and closes the connection at the end. Write methods add
 * publications with their photo files, comments, likes and favorites, then push notifications
 * through Firebase Cloud Messaging using device tokens from recupera_tokens and an OAuth token
 * from GetAccessToken. Feed queries load publication rows and photo rows separately, turn both
 * into typed lists through JSON, and attach photos to publications by id in memory. Login stores a
 * new GUID in tokenv, which VALIDA_TOKEN and VALIDA_PROPIETARIO later match against.
 */
using AldeTec.Modelo;
using Google.Apis.Auth.OAuth2;
using Google.Cloud.Vision.V1;
using Microsoft.Extensions.Primitives;
using Npgsql;
using RestSharp;
using Swashbuckle.AspNetCore.SwaggerGen;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AldeTec.Procesos
{
    /// <summary>
    /// The private helpers and recupera_tokens use whatever connection is in conecta and never open
    /// one. They work only inside a public method after OPEN_CONEXION succeeded. Connection,
    /// command and results live in instance fields, so each call overwrites what the previous call
    /// left.
    /// </summary>
    public class clsProcesosProyectoTesis
    {
        /// <summary>
        /// Replaced at the start of each public database method and closed after its try/catch.
        /// Nothing here sets it back to null, so EnviaNotificacion's own-connection branch applies
        /// only on a new instance.
        /// </summary>
        private conexionPosgresql conecta;
        /// <summary>
        /// Command, reader, adapter and table are reassigned at each step and shared between a
        /// method and the helpers it calls. A helper call therefore replaces the caller's command
        /// and table.
        /// </summary>
        private NpgsqlCommand _sqlcommand;
        private NpgsqlDataReader _dataReader;
        private NpgsqlDataAdapter _dataadapter;
        private DataTable _data;
        private Google.Cloud.Vision.V1.Image _image;
        /// <summary>
        /// True once the main statement succeeds. Several methods set it before later steps run,
        /// and a later exception in the same call turns it back to false even though the earlier
        /// writes stay in the database.
        /// </summary>
        public bool estado;
        public string descripcion;
        public string nombre;
        public string foto;
        /// <summary>
        /// Login token: a new GUID on success. It is cleared to "" when account creation fails or
        /// when UPDATE_TOKEN fails.
        /// </summary>
        public string token;
        public string token_firebase;
        /// <summary>
        /// Holds the serialized result of the last query. EnviaNotificacion also writes each
        /// outgoing notification body here. After PUBLICACION or PUBLICACION_comentarios have sent
        /// any message, this field holds the last message rather than query data.
        /// </summary>
        public string JSON;
        private static readonly string MESSAGING_SCOPE = "https://www.googleapis.com/auth/firebase.messaging";
        /// <summary>
        /// Scope list passed to CreateScoped, so the access token is accepted by the FCM send call.
        /// </summary>
        private static readonly string[] SCOPES = { MESSAGING_SCOPE };
        private static readonly string INBOX_DEL_TOKEN = "select ide from inbox where ide = @ide and usr_id_inbox = (select ide from userstesis where tokenv = @token)";

        /// <summary>
        /// Reads google_service.json from the folder holding the Program assembly, scopes it for
        /// messaging and blocks on .Result until an access token comes back. A missing file or
        /// failed request throws, and EnviaNotificacion's catch then sends no notifications at all.
        /// </summary>
        public string GetAccessToken()
        {
            var dirPath = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            string fileName = "/google_service.json";
            using FileStream stream = new FileStream(dirPath + fileName, FileMode.Open);
            GoogleCredential credential = GoogleCredential.FromStream(stream).CreateScoped(SCOPES);
            return credential.UnderlyingCredential.GetAccessTokenForRequestAsync().Result;
        }

        /// <summary>
        /// Inserts a publication, finds its id, writes each photo to the profiles folder with a
        /// matching publicaciones_fotos row, calls INSERT_NOTIFICAION() and broadcasts a push. All
        /// steps share one connection. Any exception stops the remaining steps and leaves estado
        /// false with the exception message.
        /// </summary>
        public void PUBLICACION(PUBLICACION publi)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    // Category and author are resolved from their text names by subqueries, so a
                    // name with no match gives NULL for cat_id or usr_id. Fecha and hora come from
                    // the database server clock.
                    string sql = @"insert into publicaciones(titulo,texto,fotourl,cat_id,usr_id,ubicacion,fecha,hora,departamento) values(@titulo,@texto,@fotourl,(select ide from categoria where descrip =@categoria),(select ide from userstesis where nombre =@user),@ubicacion,current_date,current_time,@departamento)";
                    
                    _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                    AgregaParametro(_sqlcommand, "titulo", publi.titulo);
                    // A null texto throws here before anything is written, and the catch reports
                    // the NullReferenceException message.
                    AgregaParametro(_sqlcommand, "texto", publi.texto.Trim());
                    AgregaParametro(_sqlcommand, "fotourl", publi.foto?.ToString());
                    AgregaParametro(_sqlcommand, "categoria", publi.categoria);
                    AgregaParametro(_sqlcommand, "user", publi.user);
                    AgregaParametro(_sqlcommand, "ubicacion", publi.ubicacion);
                    AgregaParametro(_sqlcommand, "departamento", publi.departamento);
                    _sqlcommand.ExecuteNonQuery();
                    // Set before photos and notifications run. A failure after this point leaves
                    // the publication row in place while estado ends false.
                    estado = true;
                   

                    // Takes the user's highest ide as the id of the row just inserted. This is
                    // correct only while a user's newest publication has the largest ide.
                    _sqlcommand = new NpgsqlCommand("select max(ide) from publicaciones where usr_id = (select ide from userstesis where nombre =@user)", conecta._conexion);
                    AgregaParametro(_sqlcommand, "user", publi.user);
                    NpgsqlDataReader _datareader = _sqlcommand.ExecuteReader();
                    String url = "";
                    // max() returns one row even when the user has no publications, so this branch
                    // is entered anyway. A NULL max makes GetInt32 throw, and the catch takes
                    // over.
                    if (_datareader.Read())
                    {
                        Int32 id = _datareader.GetInt32(0);
                        // Closed before more commands run, since a connection cannot run a new
                        // command while a reader is still open on it.
                        _datareader.Close();
                        Int32 cont = 1;
                        var dirPath = System.IO.Path.GetDirectoryName(typeof(Program).Assembly.Location);
                        String folderPath = dirPath + "/profiles";
                        // Points at the first photo's name, id-1.jpeg. It goes out as the
                        // notification image even when no photos were sent.
                        url = "http://203.0.113.10:8080/img/" + id.ToString() + "-1.jpeg";

                        // A null photo list counts as empty. Photos are numbered from 1 in list
                        // order: publication 42 with two photos gives files 42-1.jpeg and
                        // 42-2.jpeg, plus two rows carrying those names in their URLs.
                        foreach (var item in publi.foto ?? new List<fotos>())
                        {
                            Stream stream = new MemoryStream(item.fot);
                            String filePath = System.IO.Path.Combine(folderPath, id.ToString() +"-"+ cont.ToString()+ ".jpeg");
                            // FileMode.Create overwrites an existing file of the same name. The
                            // file is written before its row is inserted, so a failed insert
                            // leaves the file on disk.
                            using (var fileStream = new FileStream(filePath, FileMode.Create))
                            {
                                stream.CopyTo(fileStream);
                            }

                            var urlFoto = "http://203.0.113.10:8080/img/" + id.ToString() + "-" + cont.ToString() + ".jpeg";
                            String sqlinsert = @"insert into publicaciones_fotos(id_fk,fotourl) values (" + id.ToString() + ",'" + urlFoto + "')";
                            _sqlcommand = new NpgsqlCommand(sqlinsert, conecta._conexion);
                            _sqlcommand.ExecuteNonQuery();
                            cont = cont + 1;
                        }
                    }

                    // Runs the INSERT_NOTIFICAION database function and discards whatever it
                    // returns.
                    string insert = @"SELECT * FROM INSERT_NOTIFICAION()";
                    _sqlcommand = new NpgsqlCommand(insert, conecta._conexion);
                    _sqlcommand.ExecuteNonQuery();

                    // Type "D" makes recupera_tokens read every token from tokenNewPublic(), so
                    // the category passed as the first argument is not used there. conecta is set,
                    // so EnviaNotificacion reuses this open connection and leaves it for the Close
                    // below.
                    EnviaNotificacion(publi.categoria, publi.titulo, "Hay una nueva publicacion que puede sea de tu interes.!", "D", url,"");
                    descripcion = "Publicado correctamente";
                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            // Runs after both success and failure. GC.Collect forces a full collection on every
            // call.
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Inserts a comment, reads the publication's image, title and owner id, and looks up the
        /// commenter's id. It then pushes a message to the owner and records an inbox entry. Both
        /// the push and the inbox entry skip the owner when the commenter wrote the publication.
        /// </summary>
        public void PUBLICACION_comentarios(PUBLICACION_COMENTARIOS publi)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    string sql = @"insert into publicaciones_det(id_fk,coment,usr_id,fecha,hora) values(@id_fk,@coment,(select ide from userstesis where nombre =@usr),current_date,current_time)";
                    _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                    AgregaParametro(_sqlcommand, "id_fk", publi.ID_FK);
                    AgregaParametro(_sqlcommand, "coment", publi.COMNENTARIO.Trim());
                    AgregaParametro(_sqlcommand, "usr", publi.USR);
                    _sqlcommand.ExecuteNonQuery();
                    estado = true;
                    // Reported as success before the lookups and notifications run. An exception
                    // in them replaces this with estado false while the comment stays stored.
                    descripcion = "Publicado correctamente";

                    _sqlcommand = new NpgsqlCommand("select fotourl,titulo,usr_id from publicaciones where ide =@id_fk", conecta._conexion);
                    AgregaParametro(_sqlcommand, "id_fk", publi.ID_FK);
                    _dataReader = _sqlcommand.ExecuteReader();
                    // The result of Read() is ignored. When no publication has this id, reading
                    // the columns throws and the catch reports it.
                    _dataReader.Read();
                    var foto = _dataReader["fotourl"].ToString();
                    var titulo = _dataReader["titulo"].ToString();
                    // Owner id is kept as text, and RegistraNotificacion compares it with the
                    // commenter's id as strings.
                    var user_public = _dataReader["usr_id"].ToString();
                    _dataReader.Close();

                    _sqlcommand = new NpgsqlCommand("select ide from userstesis where nombre =@usr", conecta._conexion);
                    AgregaParametro(_sqlcommand, "usr", publi.USR);
                    _dataReader = _sqlcommand.ExecuteReader();
                    _dataReader.Read();               
                    var user_comment = _dataReader["ide"].ToString();
                    _dataReader.Close();

                    // Type "U": recupera_tokens returns the owner's Firebase token unless the
                    // owner's name equals publi.USR. The message body is the commenter's name
                    // followed by the comment text.
                    EnviaNotificacion(publi.ID_FK, titulo, "💬 " + publi.USR +" ha comentado: "+ publi.COMNENTARIO, "U", foto, publi.USR);

                    // Inserts an unread inbox row for the owner unless the commenter owns the
                    // publication.
                    RegistraNotificacion(publi.ID_FK," Ha comentado tu publicación.!", user_public, user_comment);
                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// TIPO "I" adds a like for the user; any other value, including null, removes it. In both
        /// statements the user is resolved from nombre by subquery.
        /// </summary>
        public void PUBLICACION_MG(PUBLICACION_MG publi, string TIPO)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else if (TIPO == "I")
                {
                    // Whether a repeated like by the same user fails is decided by the database;
                    // an error surfaces as descripcion through the catch.
                    string sql = @"insert into publicacion_mg(id_fk,usr_id) values (@id_fk,(select ide from userstesis where nombre =@usr))";
                    _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                    AgregaParametro(_sqlcommand, "id_fk", publi.ID_FK);
                    AgregaParametro(_sqlcommand, "usr", publi.USR);
                    _sqlcommand.ExecuteNonQuery();
                    estado = true;
                    descripcion = "Insert Success";
                }
                else
                {
                    string sql = @"DELETE FROM publicacion_mg WHERE id_fk = @id_fk AND usr_id = (select ide from userstesis where nombre =@usr)";
                    _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                    AgregaParametro(_sqlcommand, "id_fk", publi.ID_FK);
                    AgregaParametro(_sqlcommand, "usr", publi.USR);
                    // Deleting a like that does not exist affects zero rows and still reports
                    // "Delete Success".
                    _sqlcommand.ExecuteNonQuery();
                    estado = true;
                    descripcion = "Delete Success";
                }

            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Applies the same insert-or-delete rule as PUBLICACION_MG to the favoritos table: "I"
        /// adds, anything else removes.
        /// </summary>
        public void POST_FAVORITO(PUBLICACION_MG publi, string TIPO)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else if (TIPO == "I")
                {
                    string sql = @"insert into favoritos(id_fk,usr_id) values (@id_fk,(select ide from userstesis where nombre =@usr))";
                    _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                    AgregaParametro(_sqlcommand, "id_fk", publi.ID_FK);
                    AgregaParametro(_sqlcommand, "usr", publi.USR);
                    _sqlcommand.ExecuteNonQuery();
                    estado = true;
                    descripcion = "Insert Success";
                }
                else
                {
                    string sql = @"DELETE FROM favoritos WHERE id_fk = @id_fk AND usr_id = (select ide from userstesis where nombre =@usr)";
                    _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                    AgregaParametro(_sqlcommand, "id_fk", publi.ID_FK);
                    AgregaParametro(_sqlcommand, "usr", publi.USR);
                    // The affected row count is not checked, so removing a missing favorite also
                    // reports success.
                    _sqlcommand.ExecuteNonQuery();
                    estado = true;
                    descripcion = "Delete Success";
                }

            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// For each category the user picked, likes the oldest publication in that category on the
        /// user's behalf. Each item has its own try, so a failing category is skipped silently.
        /// Only a successful insert sets estado and descripcion, so an empty list or all failures
        /// leave them as a previous call left them. A null list throws in foreach and reaches the
        /// outer catch.
        /// </summary>
        public void INSERT_GUSTOS_INICIAL(List<GUSTOS> publi,string usr)
        {

            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    foreach (GUSTOS item in publi)
                    {
                        try
                        {
                        // order by ide asc limit 1 picks the lowest ide in the category. A
                        // category without publications gives NULL for id_fk.
                        string sql = @"insert into publicacion_mg(id_fk,usr_id) values ((select ide  from publicaciones where cat_id = (select ide from categoria where descrip =@descrip) order by ide asc limit 1),(select ide from userstesis where nombre =@usr))";
                        _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                        AgregaParametro(_sqlcommand, "descrip", item.descrip);
                        AgregaParametro(_sqlcommand, "usr", usr);
                        _sqlcommand.ExecuteNonQuery();
                        estado = true;
                        descripcion = "Insert Success";
                    }
                    catch(Exception)
                    {
                    }
                    
                        
                    }

                 
            }

            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Loads the user's feed from public_actual, then loads every photo row. Each publication
        /// gets the photos whose id_fk equals its ide, and the combined list is serialized to JSON.
        /// </summary>
        public void consulta_PUBLICACION(string usr)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    string sql = @"SELECT titulo,texto,categoria,users,ubi,fecha,hora,foto_usr,ide,cont_com,cont_mg,color_mg,color_lb,para_ti,deslizamiento,departamento,sms_alerta,favorito FROM public_actual((select ide from userstesis where nombre =@usr))";
                    // conteo is a photo's position over its publication's total, and visibleconteo
                    // says whether the publication has more than one photo. Three photos give
                    // "1/3", "2/3", "3/3" with 'True'; one photo gives "1/1" with 'False'. This
                    // query has no filter, so it reads the whole table.
                    var sql2 = @"SELECT row_number() over (partition by a.id_fk)||'/'||count(a.ide) over (partition by a.id_fk) conteo,a.id_fk,a.fotourl foto,case when (select count(*) from publicaciones_fotos k where k.id_fk = a.id_fk ) > 1 then 'True' else 'False' end visibleconteo  FROM publicaciones_fotos a";

                    
                    _dataadapter = new NpgsqlDataAdapter(sql, conecta._conexion);
                    AgregaParametro(_dataadapter.SelectCommand, "usr", usr);
                    _data = new DataTable();
                    _dataadapter.Fill(_data);
                    estado = true;
                    // Going from DataTable to JSON to List<GET_PUBLICACIONES> maps columns onto
                    // properties by name. Columns without a matching property are dropped.
                    JSON =  Newtonsoft.Json.JsonConvert.SerializeObject(_data, Newtonsoft.Json.Formatting.Indented);
                    List<GET_PUBLICACIONES> response = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GET_PUBLICACIONES>>(JSON);

                    _dataadapter = new NpgsqlDataAdapter(sql2, conecta._conexion);
                    _data = new DataTable();
                    _dataadapter.Fill(_data);
                    estado = true;
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(_data, Newtonsoft.Json.Formatting.Indented);
                    List<imag> _images = Newtonsoft.Json.JsonConvert.DeserializeObject<List<imag>>(JSON);

                    foreach (var item in response)
                    {
                        // Publications with no photos get an empty list. The Where scans all photo
                        // rows for each publication, so work grows with publications times photos.
                        item.foto = _images.Where(w => w.id_fk == item.ide).ToList();
                    }

                    // Only this last assignment reaches the caller; the two earlier JSON values
                    // are intermediate.
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(response, Newtonsoft.Json.Formatting.Indented);

                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Same two-query merge as consulta_PUBLICACION, narrowed to the publication fk_ide through
        /// public_unique and a filtered photo query.
        /// </summary>
        public void consulta_PUBLICACION_unique(string usr, string fk_ide)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    string sql = @"SELECT titulo,texto,categoria,users,ubi,fecha,hora,foto_usr,ide,cont_com,cont_mg,color_mg,color_lb,para_ti,deslizamiento,departamento,sms_alerta,favorito FROM public_unique(@fk_ide,(select ide from userstesis where nombre =@usr))";
                    var sql2 = @"SELECT row_number() over (partition by a.id_fk)||'/'||count(a.ide) over (partition by a.id_fk) conteo,a.id_fk,a.fotourl foto,case when (select count(*) from publicaciones_fotos k where k.id_fk = a.id_fk ) > 1 then 'True' else 'False' end visibleconteo  FROM publicaciones_fotos a where a.id_fk = @fk_ide";


                    _dataadapter = new NpgsqlDataAdapter(sql, conecta._conexion);
                    // fk_ide arrives as a string. AgregaParametro sends it with unknown type, so
                    // the server converts it where the function or comparison needs a number.
                    AgregaParametro(_dataadapter.SelectCommand, "fk_ide", fk_ide);
                    AgregaParametro(_dataadapter.SelectCommand, "usr", usr);
                    _data = new DataTable();
                    _dataadapter.Fill(_data);
                    estado = true;
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(_data, Newtonsoft.Json.Formatting.Indented);
                    List<GET_PUBLICACIONES> response = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GET_PUBLICACIONES>>(JSON);

                    _dataadapter = new NpgsqlDataAdapter(sql2, conecta._conexion);
                    AgregaParametro(_dataadapter.SelectCommand, "fk_ide", fk_ide);
                    _data = new DataTable();
                    _dataadapter.Fill(_data);
                    estado = true;
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(_data, Newtonsoft.Json.Formatting.Indented);
                    List<imag> _images = Newtonsoft.Json.JsonConvert.DeserializeObject<List<imag>>(JSON);

                    foreach (var item in response)
                    {
                        item.foto = _images.Where(w => w.id_fk == item.ide).ToList();
                    }

                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(response, Newtonsoft.Json.Formatting.Indented);

                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Marked async but contains no await, so it runs to completion before returning and the
        /// caller can read JSON right after; exceptions are caught inside. It performs the same
        /// merge as consulta_PUBLICACION using tendencias(). Its column list has no para_ti.
        /// </summary>
        public async void consulta_tendencias(string usr)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    string sql = @"SELECT titulo,texto,categoria,users,ubi,fecha,hora,foto_usr,ide,cont_com,cont_mg,color_mg,color_lb,deslizamiento,departamento,sms_alerta,favorito FROM tendencias((select ide from userstesis where nombre =@usr))";
                    var sql2 = @"SELECT row_number() over (partition by a.id_fk)||'/'||count(a.ide) over (partition by a.id_fk) conteo,a.id_fk,a.fotourl foto,case when (select count(*) from publicaciones_fotos k where k.id_fk = a.id_fk ) > 1 then 'True' else 'False' end visibleconteo  FROM publicaciones_fotos a";


                    _dataadapter = new NpgsqlDataAdapter(sql, conecta._conexion);
                    AgregaParametro(_dataadapter.SelectCommand, "usr", usr);
                    _data = new DataTable();
                    _dataadapter.Fill(_data);
                    estado = true;
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(_data, Newtonsoft.Json.Formatting.Indented);
                    List<GET_PUBLICACIONES> response = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GET_PUBLICACIONES>>(JSON);

                    _dataadapter = new NpgsqlDataAdapter(sql2, conecta._conexion);
                    _data = new DataTable();
                    _dataadapter.Fill(_data);
                    estado = true;
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(_data, Newtonsoft.Json.Formatting.Indented);
                    List<imag> _images = Newtonsoft.Json.JsonConvert.DeserializeObject<List<imag>>(JSON);

                    foreach (var item in response)
                    {
                        item.foto = _images.Where(w => w.id_fk == item.ide).ToList();
                    }

                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(response, Newtonsoft.Json.Formatting.Indented);


                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Returns consulInbox's rows for the user as JSON without reshaping. It has no await, so
        /// it completes synchronously like consulta_tendencias.
        /// </summary>
        public async void consulta_inbox(string usr)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    string sql = @"SELECT * FROM consulInbox((select ide from userstesis where nombre =@usr))";

                    _dataadapter = new NpgsqlDataAdapter(sql, conecta._conexion);
                    AgregaParametro(_dataadapter.SelectCommand, "usr", usr);
                    _data = new DataTable();
                    _dataadapter.Fill(_data);
                    estado = true;
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(_data, Newtonsoft.Json.Formatting.Indented);


                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Lists the user's favorites in the order they were added (favoritos.ide). Each row
        /// carries its title, department, category name and one of its photo URLs as img, or null
        /// when it has none.
        /// </summary>
        public async void consulta_favoritos(string usr)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    string sql = @"select b.ide,b.titulo,departamento,(select fotourl from publicaciones_fotos x where x.id_fk = b.ide limit 1) img,cat.descrip categoria from favoritos a join publicaciones b on a.id_fk = b.ide JOIN categoria cat on b.cat_id = cat.ide where a.usr_id = (select ide from userstesis where nombre =@usr) order by a.ide";

                    _dataadapter = new NpgsqlDataAdapter(sql, conecta._conexion);
                    AgregaParametro(_dataadapter.SelectCommand, "usr", usr);
                    _data = new DataTable();
                    _dataadapter.Fill(_data);
                    estado = true;
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(_data, Newtonsoft.Json.Formatting.Indented);


                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Serializes the rows of consultaperfil for the user's id. An unknown name passes NULL to
        /// the function.
        /// </summary>
        public async void consulta_perfil(string usr)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    string sql = @"select * from consultaperfil((select ide from userstesis where nombre =@usr)) ";

                    _dataadapter = new NpgsqlDataAdapter(sql, conecta._conexion);
                    AgregaParametro(_dataadapter.SelectCommand, "usr", usr);
                    _data = new DataTable();
                    _dataadapter.Fill(_data);
                    estado = true;
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(_data, Newtonsoft.Json.Formatting.Indented);
                    

                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Takes no input and returns every row of categorias as JSON.
        /// </summary>
        public void consulta_categoria()
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    string sql = @"SELECT * FROM categorias";
                    _dataadapter = new NpgsqlDataAdapter(sql, conecta._conexion);
                    _data = new DataTable();
                    _dataadapter.Fill(_data);
                    estado = true;
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(_data, Newtonsoft.Json.Formatting.Indented);
                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Returns the public_detalles rows whose id_fk matches, as a JSON array that is empty when
        /// none match.
        /// </summary>
        public void consulta_comentario(string id_fk)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    string sql = @"SELECT * FROM public_detalles where id_fk = @id_fk";

                    _dataadapter = new NpgsqlDataAdapter(sql, conecta._conexion);
                    AgregaParametro(_dataadapter.SelectCommand, "id_fk", id_fk);
                    _data = new DataTable();
                    _dataadapter.Fill(_data);
                    estado = true;
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(_data, Newtonsoft.Json.Formatting.Indented);
                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Returns public_actual rows whose titulo or texto contains filtro, ignoring case, so
        /// "casa" matches "Mi CASA nueva". A null filtro becomes "", giving the pattern '%%', which
        /// matches every row with a non-null titulo or texto. % and _ typed in filtro act as LIKE
        /// wildcards. Photos are attached as in consulta_PUBLICACION.
        /// </summary>
        public void consulta_por_filtro(string usr, string filtro)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    string sql = @"SELECT titulo,texto,categoria,users,ubi,fecha,hora,foto_usr,ide,cont_com,cont_mg,color_mg,color_lb,para_ti,deslizamiento,departamento,favorito FROM public_actual((select ide from userstesis where nombre =@usr)) where (upper(titulo) like upper('%' || @filtro || '%') or upper(texto) like upper('%' || @filtro || '%'));";
                    var sql2 = @"SELECT row_number() over (partition by a.id_fk)||'/'||count(a.ide) over (partition by a.id_fk) conteo,a.id_fk,a.fotourl foto,case when (select count(*) from publicaciones_fotos k where k.id_fk = a.id_fk ) > 1 then 'True' else 'False' end visibleconteo  FROM publicaciones_fotos a";


                    _dataadapter = new NpgsqlDataAdapter(sql, conecta._conexion);
                    AgregaParametro(_dataadapter.SelectCommand, "usr", usr);
                    // Passed with AddWithValue, so filtro goes as text and || joins it into the
                    // LIKE pattern.
                    _dataadapter.SelectCommand.Parameters.AddWithValue("filtro", filtro ?? "");
                    _data = new DataTable();
                    _dataadapter.Fill(_data);
                    estado = true;
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(_data, Newtonsoft.Json.Formatting.Indented);
                    List<GET_PUBLICACIONES> response = Newtonsoft.Json.JsonConvert.DeserializeObject<List<GET_PUBLICACIONES>>(JSON);

                    _dataadapter = new NpgsqlDataAdapter(sql2, conecta._conexion);
                    _data = new DataTable();
                    _dataadapter.Fill(_data);
                    estado = true;
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(_data, Newtonsoft.Json.Formatting.Indented);
                    List<imag> _images = Newtonsoft.Json.JsonConvert.DeserializeObject<List<imag>>(JSON);

                    foreach (var item in response)
                    {
                        item.foto = _images.Where(w => w.id_fk == item.ide).ToList();
                    }

                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(response, Newtonsoft.Json.Formatting.Indented);

                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Creates an account in three steps. It first checks that the photo path stays inside
        /// profiles, then inserts the user with a bcrypt-hashed password. Only after the insert
        /// does it write the photo, named after the trimmed name with spaces removed.
        /// </summary>
        public void Crear_Cuenta(LoginTesis data)
        {
            try
            {
                var dirPath = System.IO.Path.GetDirectoryName(typeof(Program).Assembly.Location);
                String folderPath = dirPath + "/profiles";
                estado = false;

                conecta = new conexionPosgresql();

                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    token = "";
                    descripcion = "Error conexion a la Db";
                }
                else
                {

                    // Spaces are removed everywhere in the name, not only at the ends: "Mi Tienda
                    // " becomes MiTienda.jpeg. Two names differing only in spaces therefore share
                    // one file and URL.
                    var url = "http://203.0.113.10:8080/img/" + data.nombre.Trim().Replace(" ", "") + ".jpeg";

                    // A null foto throws here, before any insert.
                    Stream stream = new MemoryStream(data.foto);

                    String filePath = System.IO.Path.Combine(folderPath, data.nombre.Trim().Replace(" ", "") + ".jpeg");
                    // Normalizes the folder to end in exactly one separator, so the prefix test
                    // below cannot accept a sibling folder such as profiles2.
                    String baseFullPath = System.IO.Path.GetFullPath(folderPath).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                    String fileFullPath = System.IO.Path.GetFullPath(filePath);
                    // Rejects names whose resolved path leaves the profiles folder, for example
                    // one containing "../". The ArgumentException message becomes descripcion.
                    if (!fileFullPath.StartsWith(baseFullPath, StringComparison.Ordinal))
                    {
                        throw new ArgumentException("Nombre de usuario no valido");
                    }
                    filePath = fileFullPath;

                    // crypt(@pass, gen_salt('bf')) makes PostgreSQL store a bcrypt hash with a
                    // fresh salt. login_valid later matches it with crypt(@pass, pass).
                    string sql = @"insert into usersTesis(nombre,pass,email,id_rol,foto) values(@nombre,crypt(@pass, gen_salt('bf')),@email,@rol,@foto)";

                    _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                    AgregaParametro(_sqlcommand, "nombre", data.nombre.Trim());
                    // The password is trimmed; a null pass throws here before the insert runs.
                    _sqlcommand.Parameters.AddWithValue("pass", data.pass.Trim());
                    AgregaParametro(_sqlcommand, "email", data.email.Trim());
                    AgregaParametro(_sqlcommand, "rol", data.rol.ToString());
                    AgregaParametro(_sqlcommand, "foto", url);
                    _sqlcommand.ExecuteNonQuery();
                    // Written only after the insert succeeds. If the write fails, the account row
                    // stays while estado ends false.
                    using (var fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        stream.CopyTo(fileStream);
                    }
                    estado = true;
                }

            }
            catch (Exception ex)
            {
                estado = false;
                token = "";
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Checks email and password. On a match it fills nombre and foto, issues a new GUID token
        /// and stores it with the Firebase token through UPDATE_TOKEN. Unlike the other methods it
        /// does not call GC.Collect, and its catch only sets descripcion.
        /// </summary>
        public void login_valid(string email, string pass, string tokenFirebase)
        {
            try
            {
                estado = false;
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    token = "";
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    // Salted (bcrypt) hashes; rows stored before them keep their MD5.
                    string sql = @"select * from usersTesis where email = @email and (pass = crypt(@pass, pass) or pass = MD5(@pass))";
                    _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                    AgregaParametro(_sqlcommand, "email", email);
                    // A null password becomes "", which is then checked like any other input.
                    _sqlcommand.Parameters.AddWithValue("pass", pass ?? "");
                    _dataReader = _sqlcommand.ExecuteReader();
                    // The failure text is set first and replaced only if a row matches.
                    descripcion = "usuario o password incorrecto";
                    if (_dataReader.Read())
                    {
                        nombre = _dataReader["nombre"].ToString();
                        foto = _dataReader["foto"].ToString();
                        // Closed before UPDATE_TOKEN runs its own command on this connection.
                        _dataReader.Close();
                        estado = true;
                        // Each login replaces tokenv, so a token from an earlier login for the
                        // same email stops passing VALIDA_TOKEN and the ownership checks.
                        token =Guid.NewGuid().ToString();
                        token_firebase = tokenFirebase;
                        descripcion = "Acceso correcto";
                        // If the update fails, UPDATE_TOKEN sets estado false and clears token
                        // even though the password matched.
                        UPDATE_TOKEN(email);
                    }
                }
            }
            catch (Exception ex)
            {
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
        }

        /// <summary>
        /// Writes the Firebase token, the connection time and date, and the new tokenv for every
        /// row with this email. It needs the open connection left by login_valid.
        /// </summary>
        private void UPDATE_TOKEN(string user)
        {

            try
            {
                string sql = @"update UsersTesis set tokenfirebase = @tokenfirebase,timeconexion = current_time,dateconexion = current_date,tokenV = @token where email = @email";
                _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                AgregaParametro(_sqlcommand, "tokenfirebase", token_firebase);
                AgregaParametro(_sqlcommand, "token", token);
                AgregaParametro(_sqlcommand, "email", user);
                _sqlcommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                estado = false;
                token = "";
                descripcion = ex.Message;
            }

        }

        /// <summary>
        /// Returns "TRUE" when any user holds this tokenv. Otherwise it returns a DB error text, an
        /// exception message or "Token invalido"; only that last case sets estado and descripcion.
        /// </summary>
        public string VALIDA_TOKEN(string TOKEN)
        {
            try
            {

                conecta = new conexionPosgresql();
                if (conecta.OPEN_CONEXION())
                {
                    string sql = @"select * from UsersTesis where tokenv = @token";
                    _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                    AgregaParametro(_sqlcommand, "token", TOKEN);
                    _dataReader = _sqlcommand.ExecuteReader();
                    if (_dataReader.Read())
                    {
                        _dataReader.Close();
                        conecta._conexion.Close();
                        return "TRUE";
                    }
                }
                else
                {
                    return "Error de conexion a DB";
                }

            }
            catch (Exception ex)
            {
                conecta._conexion.Close();
                return ex.Message;
            }
            // Reached when the connection opened but no row matched.
            conecta._conexion.Close();
            estado = false;
            descripcion = "Token invalido, su usuario ha sido baneado por incumplimiento de normas..";
            return "Token invalido";
        }

        /// <summary>
        /// Runs Cloud Vision SafeSearch on the bytes and returns "TRUE" or a rejection message.
        /// Checks run in order and the first hit wins: adult Possible, adult Likely or VeryLikely,
        /// violence, then medical at Likely or above. Example: Adult Unlikely with Violence
        /// VeryLikely returns the violence message.
        /// </summary>
        public string valida_tipo_de_imagen(byte[] imagen)
        {
            try
            {
                var dirPath = System.IO.Path.GetDirectoryName(typeof(Program).Assembly.Location);
                string fileName = "/google_vision.json";

                // Sets a process-wide variable that ImageAnnotatorClient.Create reads for its
                // default credentials. It stays set for the rest of the process.
                Environment.SetEnvironmentVariable("GOOGLE_APPLICATION_CREDENTIALS", dirPath + fileName);

                var image = Google.Cloud.Vision.V1.Image.FromBytes(imagen);
          

                // A new client is created on every call.
                var client = ImageAnnotatorClient.Create();
                var response = client.DetectSafeSearch(image);

                // Likelihood values are compared by enum name. Racy and Spoof are not checked.
                if (response.Adult.ToString() == "Possible")
                {
                    return "Tu imagen parece ser de contenido Adulto, intente agregar otra imagen.";
                }

                if (response.Adult.ToString() == "Likely" || response.Adult.ToString() == "VeryLikely")
                {
                    return "Detectamos que tu imagen es de contenido Adulto, leer el reglamento en el apartado ayuda para evitar ser baneado.!";
                }
                if (response.Violence.ToString() == "Likely" || response.Violence.ToString() == "VeryLikely")
                {
                    return "Detectamos que tu imagen es de contenido Violento, leer el reglamento en el apartado ayuda para evitar ser baneado.!";
                }
                if (response.Medical.ToString() == "Likely" || response.Medical.ToString() == "VeryLikely")
                {
                    return "Imagen con contenido medico no esta permitido en esta App..!!";
                }

                return "TRUE";
            }
            catch (Exception ex)
            {
                // Errors return the exception message, which is not "TRUE". Callers that accept
                // only "TRUE" therefore treat a failed check as a rejected image.
                return ex.Message;
            }
        }

        /// <summary>
        /// Sends one FCM message per device token returned by recupera_tokens. Every exception is
        /// swallowed, so anything thrown while getting the access token, reading tokens or sending
        /// quietly stops the remaining sends.
        /// </summary>
        public void EnviaNotificacion(String pu_fk,String titulo, String cuerpo, String tipo, String imagen,String usr)
        {
            // Opens and later closes its own connection only when conecta has never been assigned.
            // Otherwise it uses the caller's connection and leaves it open.
            bool conexionPropia = conecta == null;
            try
            {
                if (conexionPropia) { conecta = new conexionPosgresql(); conecta.OPEN_CONEXION(); }
                string gt = GetAccessToken();
                // recupera_tokens returns null on error. The foreach then throws, and the empty
                // catch ends the method without sending.
                string[] tokenArray = recupera_tokens(pu_fk, tipo ,usr);

                foreach (var item in tokenArray)
                {
                    // Builds message.token and message.android.notification with title, body and
                    // image. JSON is overwritten with each payload.
                    NotificationUsers notificacion = new NotificationUsers();
                    datas data = new datas();
                    AndroidConfig android = new AndroidConfig();
                    body mensaje = new body();
                    mensaje.token = item;
                    notificacion.message = mensaje;
                    data.image = imagen;
                    data.title = titulo;
                    data.body = cuerpo;
                    android.notification = data;
                    notificacion.message.android = android;
                    JSON = Newtonsoft.Json.JsonConvert.SerializeObject(notificacion);
                    // The endpoint comes from the FCM_URL environment variable when set, otherwise
                    // from the built-in URL.
                    var client = new RestClient(Environment.GetEnvironmentVariable("FCM_URL") ?? "https://fcm.googleapis.com/v1/projects/YOUR_FIREBASE_PROJECT_ID/messages:send");
                    // Timeout of 15000 ms per request.
                    client.Timeout = 15000;
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("content-type", "application/json");
                    request.AddHeader("Authorization", "Bearer " + gt);

                    request.AddParameter("application/json", JSON, ParameterType.RequestBody);
                    // The response is not examined, so rejected tokens or HTTP errors change
                    // neither estado nor descripcion.
                    IRestResponse response = client.Execute(request);


                }
            }catch(Exception)
            {

            }
            // Closes only a connection this method opened itself.
            if (conexionPropia) conecta._conexion.Close();
        }

        /// <summary>
        /// Returns the device tokens to notify, using the open connection in conecta. Type "D"
        /// takes every row of tokenNewPublic() and ignores pu_fk and usr. Any other type returns
        /// the publication owner's tokenfirebase, or an empty array when the owner's name equals
        /// usr. Any error returns null.
        /// </summary>
        public string[] recupera_tokens(String pu_fk,String tipo,String usr)
        {
            try
            {
                String sql;
                if(tipo == "D")
                {
                    sql = @"select * from tokenNewPublic()";
                }
                else
                {
                    sql = @"select usr.tokenfirebase from publicaciones pu join userstesis usr on pu.usr_id = usr.ide where usr.nombre <> @usr and pu.ide = @pu_fk";
                }
               
                string[] tokenArray;
                Int32 cont = 0;
                _dataadapter = new NpgsqlDataAdapter(sql, conecta._conexion);
                // Parameters are added only for the owner query, since the "D" query takes none.
                if (tipo != "D")
                {
                    AgregaParametro(_dataadapter.SelectCommand, "usr", usr);
                    AgregaParametro(_dataadapter.SelectCommand, "pu_fk", pu_fk);
                }
                _data = new DataTable();
                _dataadapter.Fill(_data);
                Int32 conteo = _data.Rows.Count;
                tokenArray = new string[conteo];
                
                while (cont != conteo)
                {
                    DataRow row = _data.Rows[cont];
                    // Takes the first column as text. A NULL token becomes "" through DBNull's
                    // ToString, and EnviaNotificacion still sends a request for it.
                    tokenArray[cont] = row.ItemArray[0].ToString();
                    cont++;
                }

                return tokenArray;

            }catch(Exception)
            {
            }
            return null;

        }

        /// <summary>
        /// Adds an unread ('N') inbox row for usr_inbox about publication fk_id. There is no try
        /// here, so insert errors reach the caller's catch. When the ids are equal as strings, the
        /// sender is the owner and nothing is written.
        /// </summary>
        private void RegistraNotificacion(String fk_id, String texto, String usr_inbox, String usr_send)
        {

            if (usr_send != usr_inbox)
            {
                string sql = @"insert into inbox(id_fk,texto,usr_id_inbox,usr_id_Send,fecha,hora,leido)values(@fk_id, @texto, @usr_inbox, @usr_send, current_date, current_time, 'N')";
                _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                AgregaParametro(_sqlcommand, "fk_id", fk_id);
                AgregaParametro(_sqlcommand, "texto", texto);
                AgregaParametro(_sqlcommand, "usr_inbox", usr_inbox);
                AgregaParametro(_sqlcommand, "usr_send", usr_send);
                _sqlcommand.ExecuteNonQuery();
                estado = true;
                descripcion = "Insert Success";
            }
           
        }

        /// <summary>
        /// VALIDA_PROPIETARIO throws UnauthorizedAccessException when the message is not addressed
        /// to the token's user. The catch then sets estado false and descripcion "Token invalido"
        /// before the update runs.
        /// </summary>
        public void UpdateNotificacionLeido(String id_sms, String token)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    VALIDA_PROPIETARIO(INBOX_DEL_TOKEN, id_sms, token);
                    string sql = @"UPDATE inbox SET leido = 'S' WHERE ide = @id_sms";
                    _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                    AgregaParametro(_sqlcommand, "id_sms", id_sms);
                    _sqlcommand.ExecuteNonQuery();
                    estado = true;
                    descripcion = "Update Success";
                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Runs the same ownership check as UpdateNotificacionLeido, then deletes the inbox row. A
        /// nonexistent id also fails the check.
        /// </summary>
        public void removeNotifica(String id_sms, String token)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    VALIDA_PROPIETARIO(INBOX_DEL_TOKEN, id_sms, token);
                    string sql = @"delete from inbox WHERE ide = @id_sms";
                    _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                    AgregaParametro(_sqlcommand, "id_sms", id_sms);
                    _sqlcommand.ExecuteNonQuery();
                    estado = true;
                    descripcion = "delete Success";
                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        /// <summary>
        /// Deletes a publication owned by the token's user, together with its photo rows, comments,
        /// likes, inbox entries and favorites. Photo files on disk are not removed.
        /// </summary>
        public void removePublicacion(String ide, String token)
        {
            try
            {
                conecta = new conexionPosgresql();
                if (!conecta.OPEN_CONEXION())
                {
                    estado = false;
                    descripcion = "Error conexion a la Db";
                }
                else
                {
                    VALIDA_PROPIETARIO("select ide from publicaciones where ide = @ide and usr_id = (select ide from userstesis where tokenv = @token)", ide, token);
                    // Dependent rows in five tables are removed before the publication itself. One
                    // command sends all six statements together.
                    string sql = @" delete from publicaciones_fotos where id_fk = @ide; " +
                        

                        " delete from publicaciones_det where id_fk = @ide; " +

                      " delete from publicacion_mg where id_fk = @ide; " +

                       " delete from inbox where id_fk = @ide; " +

                        " delete from favoritos where id_fk = @ide; " +

                        "delete from publicaciones where ide = @ide;";


                    _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
                    // One @ide parameter serves all six statements.
                    AgregaParametro(_sqlcommand, "ide", ide);
                    _sqlcommand.ExecuteNonQuery();
                    estado = true;
                    descripcion = "delete Success";
                }
            }
            catch (Exception ex)
            {
                estado = false;
                descripcion = ex.Message;
            }
            conecta._conexion.Close();
            GC.Collect();
        }

        // Fails unless sql finds the row @ide owned by the user whose login token is @token.
        private void VALIDA_PROPIETARIO(string sql, string ide, string token)
        {
            _sqlcommand = new NpgsqlCommand(sql, conecta._conexion);
            AgregaParametro(_sqlcommand, "ide", ide);
            AgregaParametro(_sqlcommand, "token", token);
            // ExecuteScalar gives null when the query returns no row, and that is the only case
            // that throws here.
            if (_sqlcommand.ExecuteScalar() == null)
            {
                throw new UnauthorizedAccessException("Token invalido");
            }
        }

        /// <summary>
        /// Sends every value as text with unknown type, so PostgreSQL infers the type from where
        /// the parameter is used: "42" becomes an integer when compared with an integer column.
        /// Null becomes "", which fails where a number is expected.
        /// </summary>
        private static void AgregaParametro(NpgsqlCommand comando, string nombre, object valor)
        {
            comando.Parameters.Add(new NpgsqlParameter(nombre, NpgsqlTypes.NpgsqlDbType.Unknown) { Value = valor?.ToString() ?? "" });
        }

    }
}
