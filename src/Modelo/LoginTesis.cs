/*
 * Body of api/loginTesis and api/Registrologin. Login passes on only email, pass and
 * TokenFireBase, while registration passes the whole object.
 */
using System;

namespace AldeTec.Modelo
{
    public class LoginTesis
    {
        public String email { get; set; }
        public String nombre { get; set; }
        public String pass { get; set; }
        public int rol { get; set; }
        public Byte[] foto { get; set; }

        public string TokenFireBase { get; set; }
    }
}
