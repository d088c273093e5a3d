/*
 * Holds an id and a description; api/gustos binds a list of these.
 */
namespace AldeTec.Modelo
{
    public class GUSTOS
    {
        public int ide { get;set;}
        public string descrip{ get;set;}
    }
}
