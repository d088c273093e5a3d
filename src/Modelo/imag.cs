/*
 * One image entry inside GET_PUBLICACIONES.foto: an owner id, the image as a string, a count and a
 * flag for showing that count.
 */
namespace AldeTec.Modelo
{
    public class imag
    {
        public int id_fk { get; set; }
        public string foto { get; set; }
        public string conteo { get; set; }
        public bool visibleconteo { get; set; }


    }
}
