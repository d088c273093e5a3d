/*
 * Body of api/detectimg: a byte array, which JSON carries as a base64 string.
 */
namespace AldeTec.Modelo
{
    public class ImagenByte
    {
        public byte[] img { get; set; }
    }
}
