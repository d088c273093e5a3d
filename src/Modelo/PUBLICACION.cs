/*
 * Body of api/publicacion: text fields for a post plus a list of photos.
 */
using System;
using System.Collections.Generic;

namespace AldeTec.Modelo
{
    public class PUBLICACION
    {

        public String titulo { get; set; }
        public String texto { get; set; }
        public List<fotos> foto { get; set; }
        public String categoria { get; set; }
        public String user { get; set; }
        public String ubicacion { get; set; }
        public String departamento { get; set; }

    }
    /// <summary>
    /// Wraps a single image as bytes, sent as a base64 string in JSON, so that a post can carry
    /// several photos.
    /// </summary>
    public class fotos
    {
        public Byte[] fot { get; set; }
    }

}
