/*
 * Public fields rather than properties: one status flag and two text values.
 */
using System;

namespace AldeTec.Modelo
{
    public class RESULTADO
    {
        public bool estado;
        public String descripcion;
        public String nro_factura;
    }

}
