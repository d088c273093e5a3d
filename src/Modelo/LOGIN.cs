/*
 * Request body of api/login: user name and password as strings.
 */
using System;

namespace AldeTec.Modelo
{
    public class LOGIN
    {
        public String user { get; set; }
        public String pass { get; set; }
    }
}
