/*
 * Body of api/publicacionDET: target id, comment text and user, all as strings.
 */
namespace AldeTec.Modelo
{
    public class PUBLICACION_COMENTARIOS
    {
        public string ID_FK { get; set; }
        public string COMNENTARIO { get; set; }
        public string USR { get; set; }

    }
}
