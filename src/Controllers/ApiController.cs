/*
 * Exposes the HTTP endpoints and hands nearly all work to clsProcesosProyectoTesis. Apart from
 * api/login, which answers a fixed text, each action creates a fresh process object per request
 * and calls one of its methods with route, header and body values. Most actions then read its
 * estado flag to choose between 200 and 400. The login, account and write actions put the whole
 * object, serialized with Newtonsoft.Json, into the body for either outcome. api/gustos and the
 * api/consulta routes return its JSON property on success and the plain text FALSE on failure. The
 * controller holds no fields, so nothing carries over between requests.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using AldeTec.Modelo;
using Newtonsoft.Json;
using AldeTec.Procesos;

namespace AldeTec.Controllers
{
    /// <summary>
    /// There is no class-level route: every action carries its own full api/ path, and
    /// [ApiController] requires attribute routing for all of them.
    /// </summary>
    [ApiController]
    public class ApiController : ControllerBase
    {
        /// <summary>
        /// Returns 200 with a fixed text and does no lookup, unlike api/loginTesis.
        /// </summary>
        [Route("api/login")]
        [HttpPost]
        public IActionResult LOGIN([FromBody] LOGIN valor)
        {
            return Ok("OK TEST");
        }

        /// <summary>
        /// Only email, pass and TokenFireBase go to login_valid. The reply body is the serialized
        /// process object for both 200 and 400, so a client reads estado and any other public
        /// members from the same JSON whatever the status.
        /// </summary>
        [Route("api/loginTesis")]
        [HttpPost]
        public IActionResult LOGINTESIS([FromBody] LoginTesis valor)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.login_valid(valor.email, valor.pass, valor.TokenFireBase);

            if (tesis.estado == true)
            {
                // Serializing first hands Ok a string, so the body is the JSON text as
                // Newtonsoft.Json produced it rather than the object formatted again by the
                // framework.
                return Ok(JsonConvert.SerializeObject(tesis));
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(tesis));
            }
        }

        /// <summary>
        /// Registration passes the whole LoginTesis, including nombre, rol and the foto bytes, and
        /// replies in the same style as api/loginTesis.
        /// </summary>
        [Route("api/Registrologin")]
        [HttpPost]
        public IActionResult Registrologin([FromBody] LoginTesis valor)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.Crear_Cuenta(valor);

            if (tesis.estado == true)
            {
                return Ok(JsonConvert.SerializeObject(tesis));
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(tesis));
            }
        }

        /// <summary>
        /// Creates a publication from the body; each photo arrives as a base64 string in the JSON
        /// and binds to a fotos byte array.
        /// </summary>
        [Route("api/publicacion")]
        [HttpPost]
        public IActionResult publicacion([FromBody] PUBLICACION pub)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.PUBLICACION(pub);

            if (tesis.estado == true)
            {
                return Ok(JsonConvert.SerializeObject(tesis));
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(tesis));
            }
        }

        /// <summary>
        /// Adds a comment described by PUBLICACION_COMENTARIOS and replies like the other write
        /// actions.
        /// </summary>
        [Route("api/publicacionDET")]
        [HttpPost]
        public IActionResult publicacionDET([FromBody] PUBLICACION_COMENTARIOS pub)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.PUBLICACION_comentarios(pub);

            if (tesis.estado == true)
            {
                return Ok(JsonConvert.SerializeObject(tesis));
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(tesis));
            }
        }

        /// <summary>
        /// TIPO is read from a request header, not the body, and goes to PUBLICACION_MG together
        /// with the body's target id and user.
        /// </summary>
        [Route("api/publicacionMG")]
        [HttpPost]
        public IActionResult publicacionMG([FromHeader] String TIPO, [FromBody] PUBLICACION_MG pub)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.PUBLICACION_MG(pub, TIPO);

            if (tesis.estado == true)
            {
                return Ok(JsonConvert.SerializeObject(tesis));
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(tesis));
            }
        }

        /// <summary>
        /// Takes the same TIPO header and PUBLICACION_MG body as api/publicacionMG, but calls
        /// POST_FAVORITO.
        /// </summary>
        [Route("api/PostFavorito")]
        [HttpPost]
        public IActionResult PostFavorito([FromHeader] String TIPO, [FromBody] PUBLICACION_MG pub)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.POST_FAVORITO(pub, TIPO);

            if (tesis.estado == true)
            {
                return Ok(JsonConvert.SerializeObject(tesis));
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(tesis));
            }
        }

        /// <summary>
        /// The message id comes from the route, and the token header is passed along with it to
        /// UpdateNotificacionLeido.
        /// </summary>
        [Route("api/inboxupdate/{id_sms}")]
        [HttpPost]
        public IActionResult inboxupdate(string id_sms, [FromHeader] String token)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.UpdateNotificacionLeido(id_sms, token);
            if (tesis.estado == true)
            {
                return Ok(JsonConvert.SerializeObject(tesis));
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(tesis));
            }
        }

        /// <summary>
        /// Takes the same inputs as api/inboxupdate, but calls removeNotifica.
        /// </summary>
        [Route("api/removeinbox/{id_sms}")]
        [HttpPost]
        public IActionResult removeinbox(string id_sms, [FromHeader] String token)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.removeNotifica(id_sms, token);
            if (tesis.estado == true)
            {
                return Ok(JsonConvert.SerializeObject(tesis));
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(tesis));
            }
        }


        /// <summary>
        /// The route value ide and the token header both go to removePublicacion.
        /// </summary>
        [Route("api/removepublicacion/{ide}")]
        [HttpPost]
        public IActionResult removepublicacion(string ide, [FromHeader] String token)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.removePublicacion(ide, token);
            if (tesis.estado == true)
            {
                return Ok(JsonConvert.SerializeObject(tesis));
            }
            else
            {
                return BadRequest(JsonConvert.SerializeObject(tesis));
            }
        }
        
        /// <summary>
        /// Binds a JSON array of GUSTOS from the body and the user id from the route. On failure
        /// only the text FALSE comes back, so no error detail reaches the client.
        /// </summary>
        [Route("api/gustos/{id_usr}")]
        [HttpPost]
        public IActionResult INSERT_GUSTOS_INICIAL([FromBody]List<GUSTOS> gus, string id_usr)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.INSERT_GUSTOS_INICIAL(gus,id_usr);

            if (tesis.estado == true)
            {
                return Ok(tesis.JSON);
            }
            else
            {
                return BadRequest("FALSE");
            }
        }


        /// <summary>
        /// Passes only the route user to consulta_PUBLICACION and returns the JSON text it
        /// produced.
        /// </summary>
        [Route("api/consulta/publicaciones/{usr}")]
        [HttpGet]
        public IActionResult consulPublic( string usr, [FromHeader] String token)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.consulta_PUBLICACION( usr);

            if (tesis.estado == true)
            {
                return Ok(tesis.JSON);
            }
            else
            {
                return BadRequest("FALSE");
            }
        }

        /// <summary>
        /// Overloads consulPublic on a separate route. Here the user comes from a header and the
        /// publication id from the route, and the process call takes them in the order user, then
        /// id.
        /// </summary>
        [Route("api/consulta/publicaciones_unique/{fk_id}")]
        [HttpGet]
        public IActionResult consulPublic(string fk_id,[FromHeader] String usr , [FromHeader] String token)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.consulta_PUBLICACION_unique(usr, fk_id);

            if (tesis.estado == true)
            {
                return Ok(tesis.JSON);
            }
            else
            {
                return BadRequest("FALSE");
            }
        }

        [Route("api/consulta/tendencias/{usr}")]
        [HttpGet]
        public IActionResult tendencias(string usr, [FromHeader] String token)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.consulta_tendencias(usr);

            if (tesis.estado == true)
            {
                return Ok(tesis.JSON);
            }
            else
            {
                return BadRequest("FALSE");
            }
        }


        /// <summary>
        /// The search filter is read from a filtro header, not the query string, and is passed
        /// along with the route user.
        /// </summary>
        [Route("api/consulta/busqueda/{usr}")]
        [HttpGet]
        public IActionResult busqueda(string usr, [FromHeader] String token, [FromHeader] String filtro)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.consulta_por_filtro(usr, filtro);

            if (tesis.estado == true)
            {
                return Ok(tesis.JSON);
            }
            else
            {
                return BadRequest("FALSE");
            }
        }

        [Route("api/consulta/inbox/{usr}")]
        [HttpGet]
        public IActionResult Inbox(string usr, [FromHeader] String token)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.consulta_inbox(usr);

            if (tesis.estado == true)
            {
                return Ok(tesis.JSON);
            }
            else
            {
                return BadRequest("FALSE");
            }
        }

        [Route("api/consulta/Getfavoritos/{usr}")]
        [HttpGet]
        public IActionResult Getfavoritos(string usr, [FromHeader] String token)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.consulta_favoritos(usr);

            if (tesis.estado == true)
            {
                return Ok(tesis.JSON);
            }
            else
            {
                return BadRequest("FALSE");
            }
        }

        [Route("api/consulta/GetPerfil/{usr}")]
        [HttpGet]
        public IActionResult GetPerfil(string usr, [FromHeader] String token)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.consulta_perfil(usr);

            if (tesis.estado == true)
            {
                return Ok(tesis.JSON);
            }
            else
            {
                return BadRequest("FALSE");
            }
        }

        /// <summary>
        /// Needs no user: consulta_categoria runs without arguments.
        /// </summary>
        [Route("api/consulta/categoria")]
        [HttpGet]
        public IActionResult categoria([FromHeader] String token)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.consulta_categoria();

            if (tesis.estado == true)
            {
                return Ok(tesis.JSON);
            }
            else
            {
                return BadRequest("FALSE");
            }
        }

        
        /// <summary>
        /// Unlike the other consulta routes, this one binds no header; only the route id reaches
        /// consulta_comentario.
        /// </summary>
        [Route("api/consulta/comentario/{id_fk}")]
        [HttpGet]
        public IActionResult consult_comentario( string id_fk)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.consulta_comentario(id_fk);

            if (tesis.estado == true)
            {
                return Ok(tesis.JSON);
            }
            else
            {
                return BadRequest("FALSE");
            }
        }

        /// <summary>
        /// Here the status is decided by the string that valida_tipo_de_imagen returns, not by
        /// estado. Only exactly TRUE gives 200, so a result of "true" would still go out as a 400
        /// with that text as the body.
        /// </summary>
        [Route("api/detectimg")]
        [HttpPost]
        public IActionResult SafeSearchDetection([FromBody] ImagenByte imagen)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            String estado = tesis.valida_tipo_de_imagen(imagen.img);
            if (estado == "TRUE")
            {
                return Ok("TRUE");
            }
            else
            {
                return BadRequest(estado);
            }
        }
        /// <summary>
        /// A void action, so ASP.NET Core answers with an empty 200 unless EnviaNotificacion
        /// throws. It sends a fixed title, text and image URL to the token given in the header.
        /// </summary>
        [Route("api/testnoti")]
        [HttpPost]
        public void testnoti([FromHeader] String token)
        {
            clsProcesosProyectoTesis tesis = new clsProcesosProyectoTesis();
            tesis.EnviaNotificacion(token,"test", "testando", "a", "https://miro.medium.com/v2/resize:fit:2388/1*tx_i-gUBMCYHLazhisEdjQ.png", "usuario_demo");
        }

        
    }
}
