/*
 * Body shared by api/publicacionMG and api/PostFavorito: a target id and a user.
 */
namespace AldeTec.Modelo
{
    public class PUBLICACION_MG
    {
        public string ID_FK { get; set; }
        public string USR { get; set; }

    }
}
