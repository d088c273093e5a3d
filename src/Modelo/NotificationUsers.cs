/*
 * The classes nest as message.token and message.android.notification with image, title and body,
 * and their property names, serialized as written, set the JSON shape.
 */
namespace AldeTec.Modelo
{
    public class NotificationUsers
    {
        public body message { get; set; }
    }
    public class body
    {
        public string token { get; set; }
        public AndroidConfig android { get; set; }
    }

    public class datas
    {
        public string image { get; set; }
        public string title { get; set; }
        public string body { get; set; }
    }

    public class AndroidConfig
    {
        public datas notification { get; set; }

    }
}
