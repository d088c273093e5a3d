/*
 * Holds the data for one publication entry: text fields for title, body, category, user, place,
 * date and time, a list of imag entries for photos, and several counters and flags.
 */
using System.Collections.Generic;

namespace AldeTec.Modelo
{
    public class GET_PUBLICACIONES
    {
        public string titulo { get; set; }
        
        public string texto { get; set; }
        public List<imag> foto { get; set; }
        
        public string categoria { get; set; }

        public string users { get; set; }
        public string ubi { get; set; }
        public string fecha { get; set; }
        public string hora { get; set; }
        public string foto_usr { get; set; }
        public int ide { get; set; }
        /// <summary>
        /// The comment count is a string while cont_mg is an int, so in JSON one counter is quoted
        /// and the other is a bare number.
        /// </summary>
        public string cont_com { get; set; }
        public int cont_mg { get; set; }
        public string color_mg { get; set; }
        public string color_lb { get; set; }
        public string para_ti { get; set; }
        public bool deslizamiento { get; set; }
        public string departamento { get; set; }
        public int sms_alerta { get; set; }
        public string favorito { get; set; }

    }
}
